// Stand-in for PostSharp's aspect types (PostSharp.Aspects / PostSharp.Serialization /
// PostSharp.Patterns.Diagnostics), which no registry serves here. Plain types only: nothing
// weaves the aspects into the methods they mark, so OnEntry/OnExit run only where code calls them.
using System.Reflection;

namespace PostSharp.Aspects
{
    public class MethodExecutionArgs
    {
        public MethodBase Method { get; set; }
        public object[] Arguments { get; set; } = System.Array.Empty<object>();
        public object MethodExecutionTag { get; set; }
    }

    [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Class | System.AttributeTargets.Constructor, AllowMultiple = true)]
    public abstract class OnMethodBoundaryAspect : System.Attribute
    {
        public virtual void OnEntry(MethodExecutionArgs args) { }
        public virtual void OnExit(MethodExecutionArgs args) { }

        /// <summary>
        /// Takes the marked member out of an aspect applied to its class or assembly.
        /// </summary>
        public bool AttributeExclude { get; set; }
    }
}

namespace PostSharp.Patterns.Diagnostics
{
    /// <summary>
    /// PostSharp Logging's aspect that traces the methods it marks.
    /// </summary>
    public class LogAttribute : PostSharp.Aspects.OnMethodBoundaryAspect
    {
    }
}

namespace PostSharp.Serialization
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class PSerializableAttribute : System.Attribute
    {
    }
}
