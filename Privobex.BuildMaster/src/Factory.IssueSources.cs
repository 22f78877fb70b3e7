using System;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility.IssueSources;
using Privobex.Serialization;

namespace Privobex.BuildMaster
{
    public static partial class Factory
    {
        /// <summary>The issue source a stored row describes (its configuration is the persisted instance).</summary>
        public static IssueSource CreateIssueSource(IssueSources_Extended d)
        {
            if (d == null)
                throw new ArgumentNullException(nameof(d));

            return Persistence.DeserializeFromPersistedObjectXml<IssueSource>(d.IssueSource_Configuration, true);
        }
    }
}
