using System.Collections.Generic;
using System.Threading;
using Sitecore.DevEx.Configuration.Models;

namespace SYMENIA.VSIX.Models
{
    /// <summary>
    /// Options for a role sync task; Include and Exclude may be null when not set.
    /// </summary>
    public class SyncTaskOptions
    {
        /// <summary>
        /// Sitecore instance name, featured in the sitecore.json file.
        /// </summary>
        public string EnvironmentName { get; set; }

        /// <summary>
        /// List of Roles to include into synchronization.
        /// </summary>
        public List<string> Include { get; set; }

        /// <summary>
        /// List of Roles to exclude from synchronization.
        /// </summary>
        public List<string> Exclude { get; set; }

        /// <summary>
        /// Bidirectional property to define synchronization direction.
        /// Available values are defined in Sitecore.DevEx.Configuration.Models.SyncDirection.
        /// </summary>
        public SyncDirection Direction { get; set; }

        /// <summary>
        /// Shows the list of actions on items, that are going to be sent or received, depends on selected direction of execution.
        ///True -- shows the list of changes.
        /// </summary>
        public bool WhatIf { get; set; }

        /// <summary>
        /// Defines if the task will save debug serialization signatures for received items.
        ///True -- for debug serialization signature creation.
        /// </summary>
        public bool UseDebugSignatures { get; set; }

        /// <summary>
        /// Used to cancel asynchronous functions. More details at https://docs.microsoft.com/en-us/dotnet/api/system.threading.cancellationtoken
        /// </summary>
        public CancellationToken CancellationToken { get; set; }
    }
}
