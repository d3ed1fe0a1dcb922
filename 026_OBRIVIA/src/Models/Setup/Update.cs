/*
 * Data shapes for an update view and a commit request that adds an action to its base request.
 */
using System;

namespace OBRIVIA.Models.Setup
{
    public class UpdateViewModel
    {
        public AppVersionStatus VersionStatus { get; set; }
        public bool RequireInitialization = true;

        public UpdaterMode Mode { get; set; } = UpdaterMode.fullscreen;
    }

    public class BackCommitRequest : BackUpdaterUpdateRequest
    {
        /// <summary>
        /// Required, so every object initializer must set it.
        /// </summary>
        public required UpdaterAction Action { get; set; }
    }
}
