/*
 * Supplies a dynamic list variable with the names of feeds from every ProGet server whose
 * credentials are stored, optionally limited to one feed type. Stored credentials of other kinds
 * are skipped. Each client's feeds are streamed in turn, so names from several servers are
 * concatenated in credential order, and a name present on two servers appears twice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.VariableTemplates;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableTemplates;
using Privobex.Extensions.Credentials;
using Privobex.ProGet;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.VariableTemplates
{
    [DisplayName("Feeds")]
    [Description("Feeds available in ProGet, optionally filtered by type")]
    [Category("ProGet")]
    public sealed class ProGetFeedListVariableType : BuildMasterDynamicListVariableType
    {
        /// <summary>
        /// Offers feed types as suggestions by reusing the feed type list variable type; the
        /// configuration and cancellation token are ignored.
        /// </summary>
        private class ProGetFeedTypeSuggestionProvider : ISuggestionProvider
        {
            public IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, CancellationToken cancellationToken)
            {
                return new ProGetFeedTypeListVariableType().EnumerateListValuesAsync(null);
            }
        }

        [Persistent]
        [DisplayName("Feed type")]
        [SuggestableValue(typeof(ProGetFeedTypeSuggestionProvider))]
        [PlaceholderText("All feed types")]
        public string FeedTypeFilter { get; set; }

        public override async IAsyncEnumerable<string> EnumerateListValuesAsync(VariableTemplateContext context)
        {
            foreach (var credentials in DB.Credentials_GetCredentials())
            {
                if (credentials.SecureCredentials is not ProGetServiceCredentials credentials2)
                    continue;

                var client = credentials2.GetClient();
                await foreach (var progetFeed in client.ListFeedsAsync())
                {
                    // The filter uses case-sensitive ordinal equality, and an empty filter lets
                    // every feed through.
                    if (!string.IsNullOrEmpty(this.FeedTypeFilter) && this.FeedTypeFilter != progetFeed.FeedType)
                        continue;

                    yield return progetFeed.Name;
                }
            }
        }

        /// <summary>
        /// With no filter the description reads "All feeds"; with "nuget" it reads "nuget feeds".
        /// </summary>
        public override RichDescription GetDescription() => new RichDescription($"{AH.CoalesceString(this.FeedTypeFilter, "All")} feeds");
    }
}
