using System;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;

namespace Privobex.BuildMaster.Applications
{
    /// <summary>
    /// Hold the results of attempting to load a release template.
    /// </summary>
    public readonly struct ReleaseTemplateLoadResults
    {
        /// <summary>
        /// Holds either the loaded raft item or, for a failed load, the error string; Exists and
        /// Error tell the two apart by type.
        /// </summary>
        private readonly object data;
        /// <summary>
        /// Holds either the parsed template or an error message; only a ReleaseTemplate instance
        /// makes Valid true, and null means no template was parsed.
        /// </summary>
        private readonly object releaseTemplate;

        /// <summary>
        /// Initializes a new instance of the ReleaseTemplateLoadResults structure.
        /// </summary>
        /// <param name="loadResults">Load results.</param>
        /// <param name="templateOrError">Release template or error message.</param>
        public ReleaseTemplateLoadResults(RaftItemLoadResults loadResults, object templateOrError)
        {
            // Item may be null here, in which case Exists is false and Error falls back to the
            // template argument if it is a string.
            this.data = loadResults.Item;
            this.releaseTemplate = templateOrError;
            // Unlike the other constructors, nothing is null-checked here, so ReleaseTemplateId
            // may be null; ApplicationId and ScopedName tolerate that, but Name does not when no
            // template loaded.
            this.ReleaseTemplateId = loadResults.RaftItemId;
        }
        /// <summary>
        /// Initializes a new instance of the ReleaseTemplateLoadResults structure.
        /// </summary>
        /// <param name="raft">Raft that contains the release template.</param>
        /// <param name="applicationId">Application ID</param>
        /// <param name="raftItem">Raft item containing release template.</param>
        /// <param name="templateOrError">Release template or error message.</param>
        public ReleaseTemplateLoadResults(RaftRepository2 raft, ApplicationId applicationId, RaftItem2 raftItem, object templateOrError)
        {
            if (raft == null) throw new ArgumentNullException(nameof(raft));
            if (raftItem == null) throw new ArgumentNullException(nameof(raftItem));
            if (templateOrError == null) throw new ArgumentNullException(nameof(templateOrError));

            this.data = raftItem;
            this.releaseTemplate = templateOrError;
            // The raft's ID and name are combined with the application so the resulting ID
            // identifies the item within that specific raft and application.
            this.ReleaseTemplateId = RaftItemId.FromRaftItem(raftItem, new RaftId(raft.RaftId, raft.RaftName), applicationId);
        }
        /// <summary>
        /// Initializes a new instance of the ReleaseTemplateLoadResults structure for a release template that
        /// was not loaded because of an error.
        /// </summary>
        /// <param name="raftItemId">Release Template ID</param>
        /// <param name="loadError">Load error.</param>
        public ReleaseTemplateLoadResults(RaftItemId raftItemId, string loadError)
        {
            if (raftItemId == null) throw new ArgumentNullException(nameof(raftItemId));
            if (loadError == null) throw new ArgumentNullException(nameof(loadError));
            this.ReleaseTemplateId = raftItemId;
            // The error goes into the data slot rather than the template slot, so Exists is false
            // and Error returns this message.
            this.data = loadError;
            // Leaving the template null keeps Valid false and makes Name fall back to the item
            // name in the ID.
            this.releaseTemplate = null;
        }

        /// <summary>
        /// Gets the Release Template ID.
        /// </summary>
        public RaftItemId ReleaseTemplateId { get; }

        /// <summary>
        /// Gets the Application ID.
        /// </summary>
        public ApplicationId ApplicationId => this.ReleaseTemplateId?.ApplicationId ?? default;

        /// <summary>
        /// Gets the release template.
        /// </summary>
        public ReleaseTemplate ReleaseTemplate => this.releaseTemplate as ReleaseTemplate;
        /// <summary>
        /// Gets the raft item.
        /// </summary>
        public RaftItem2 Item => this.data as RaftItem2;
        /// <summary>
        /// Gets the name of the release template.
        /// </summary>
        public string Name => this.ReleaseTemplate?.Name ?? this.ReleaseTemplateId.ItemName;
        /// <summary>
        /// Get the release template's scoped name, which is the value found in configuration.
        /// </summary>
        public string ScopedName => this.ReleaseTemplateId?.ToAppRelativeId(default);
        /// <summary>
        /// Gets any errors that were thrown while loading the raft item.
        /// </summary>
        public string Error => this.data as string ?? this.releaseTemplate as string;
        /// <summary>
        /// Gets whether the release template was able to load successfully.
        /// </summary>
        public bool Valid => this.releaseTemplate is ReleaseTemplate;
        /// <summary>
        /// Gets whether the release template exists.
        /// </summary>
        public bool Exists => this.data is RaftItem2;
        /// <summary>
        /// Gets when the release template was last modified.
        /// </summary>
        public DateTimeOffset LastWriteTime => this.Item?.LastWriteTime ?? default;
        /// <summary>
        /// Gets the user that last modified the raft item.
        /// </summary>
        public string ModifiedByUser => this.Item?.ModifiedByUser;
        /// <summary>
        /// Gets the raft item version.
        /// </summary>
        public string Version => this.Item?.ItemVersion;
    }
}
