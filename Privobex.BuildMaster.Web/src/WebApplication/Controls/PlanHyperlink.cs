/*
 * Shows a plan reference either as a popup link to the plan editor or as an information or warning
 * block. The private constructor resolves the plan step by step. Names beginning with "$" are left
 * unresolved. Otherwise an item id is taken from the load results or parsed from the name, and the
 * item is then read from already-loaded data if needed. Each failure adds a block and returns
 * without creating the link. On success it adds both a link and a hidden span with the same text,
 * and Enabled switches which one is visible.
 */
using System;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.WebApplication.Pages.Plans.Editor;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class PlanHyperlink : SimpleVirtualCompositeControl
    {
        /// <summary>
        /// Stays null whenever the constructor exits early, so Enabled checks it before touching
        /// either field.
        /// </summary>
        private readonly Element planLink;
        private readonly Element planName;

        private PlanHyperlink(RaftItemLoadResults? loadResults, string planName, ApplicationId? appContext)
        {
            RaftItemLoadResults getItemNoFetch(RaftItemId raftItemId)
            {
                using (var source = new RaftItemSource(false)) // don't need information about where it came from; no fetching from server, only already loaded data
                    return source.GetItem(raftItemId);
            }

            if (planName?.StartsWith("$") == true)
            {
                base.Controls.Add(new InfoBlock(planName)
                {
                    BlockType = InfoBlockType.Information,
                    Attributes = { { "title", "plan will be resolved at runtime" } }
                });

                return;
            }

            // Falls back from the given context to the load results' application and then to
            // global, so the parse below always has a value.
            appContext ??= loadResults?.ApplicationId ?? ApplicationId.Global;
            RaftItemId raftItemId = loadResults?.RaftItemId ?? RaftItemId.TryParse(RaftItemType.Plan, appContext.Value, planName);

            // make the name relative when possible
            string displayName = raftItemId?.ToAppRelativeId(appContext) ?? planName;

            if (raftItemId == null)
            {
                base.Controls.Add(new InfoBlock(displayName ?? "UNKNOWN")
                {
                    BlockType = InfoBlockType.Warning,
                    Attributes = { { "title", "invalid name" } }
                });
                return;
            }

            // Only loads when the caller supplied a name rather than load results.
            loadResults ??= getItemNoFetch(raftItemId);
            if (loadResults?.Exists != true)
            {
                base.Controls.Add(new InfoBlock(loadResults?.Name ?? "UNKNOWN")
                {
                    BlockType = InfoBlockType.Warning,
                    Attributes = { { "title", loadResults?.Error ?? "not found" } }
                });
                return;
            }

            this.planLink = new PopupHyperlink
            {
                Href = PlanEditorPage.BuildUrl(raftItemId),
                InnerText = displayName,
                Visible = true
            };
            this.planName = new Span(displayName)
            {
                Visible = false
            };

            base.Controls.Add(this.planLink, this.planName);
        }

        public PlanHyperlink(string planName, ApplicationId? applicationContext)
            : this(null, planName, applicationContext)
        {
        }
        public PlanHyperlink(RaftItemLoadResults item, ApplicationId? applicationContext = null)
            : this(item, null, null)
		{
		}

        public bool Enabled
        {
            // Reports true when no link was built, such as for a "$" name or a plan that could not
            // be found.
            get => this.planLink?.Visible ?? true;
            set
            {
                if (this.planLink == null)
                    return;

                this.planLink.Visible = value;
                this.planName.Visible = !value;
            }
        }
    }
}
