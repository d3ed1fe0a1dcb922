/*
 * Lists the NuGet package kinds and a version's lifecycle states, where Deleted is -1.
 */
using System.Runtime.InteropServices.Marshalling;
using System.Xml.Serialization;

namespace OBRIVIA.Utilities.Updater.Models {
    public enum AvailableNuGetPackages { 
        BACKEND,
        DATABASE,
        FRONTEND,
        LIBRARY,
        UPDATER,
    }

    public enum VersionStates { 
        Deleted = -1,
        Downloaded = 0,
        Installed = 1,
        Available = 2,
    }
}
