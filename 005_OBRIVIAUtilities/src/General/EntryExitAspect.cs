using PostSharp.Aspects;
using PostSharp.Serialization;

namespace OBRIVIA.Utilities.General
{
    /// <summary>
    /// Marks a method whose entry and exit an aspect weaver traces. Nothing weaves it here (see
    /// stubs/PostSharp), so it only marks the method.
    /// </summary>
    [PSerializable]
    public class EntryExitAspect : OnMethodBoundaryAspect
    {
    }
}
