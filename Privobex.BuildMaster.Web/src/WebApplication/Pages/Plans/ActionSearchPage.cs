/*
 * Serves a modal picker of installed action components. Building the page hands a client-side
 * container the installed tags, the most-used action types and a data URL bound to SearchActions,
 * which the client calls with a free-text query. SearchActions strips bracketed tags out of that
 * query, filters components by the tags and then by the leftover text, and returns the same object
 * shape used for the most-used list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [ModalPage(Width = 800, Height = 600)]
    [CanonicalUrl("/plans/search-actions")]
    [Tag("actions")]
    [Tag("deployment-plans")]
    [PageTitle("Add Action")]
    internal sealed class ActionSearchPage : PlanActionGroupPageBase
    {
        /// <summary>
        /// Captures the text between one pair of square brackets. For "[iis] deploy" it yields the
        /// tag "iis", and the whole match "[iis]" spans index 0 with length 5.
        /// </summary>
        private static readonly Regex ActionQueryRegex = new Regex(@"\[(?<1>[^\]]*)\]", RegexOptions.Compiled | RegexOptions.ExplicitCapture);

        public static string BuildUrl(int planActionGroupId)
        {
            return BuildBaseUrl<ActionSearchPage>(
                Arg("PlanActionGroupId", planActionGroupId)
            );
        }

        protected override void CreateChildControls()
        {
            // Materialized once so the tag list and the join below enumerate the same component
            // list.
            var components = ExtensionsManager.GetComponentsByBaseClass<ActionBase>().ToList();

            // Tags are collapsed to one entry per name, ignoring case. Most-common action types
            // survive the join only when an installed component has the same type name, so
            // uninstalled types never appear.
            this.MainContent.Add(
                new KnockoutContainer(this)
                {
                    InputArguments = new
                    {
                        InstalledTags = components.SelectMany(a => a.Tags.Select(t => new { name = t, installed = true }))
                                        .OrderByDescending(t => t.installed).ThenBy(t => t.name).Distinct(t => t.name, StringComparer.OrdinalIgnoreCase),
                        MostCommonActions = from a in DB.Plans_GetMostCommonActions(10)
                                            join c in components on a.Action_Type equals c.ComponentTypeNameAndAssembly
                                            select new
                                            {
                                                // This shape matches the one SearchActions returns,
                                                // so the client can render both lists the same way.
                                                name = c.Name,
                                                description = c.Description,
                                                type = c.ComponentTypeNameAndAssembly,
                                                installed = true,
                                                extensionName = c.ExtensionName,
                                                tags = c.Tags.OrderBy(t => t)
                                            },
                        SearchUrl = DynamicHttpHandling.GetJavascriptDataUrl((Func<string, object>)SearchActions),
                        Id = this.PlanActionGroupId
                    }
                },
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }

        [AjaxMethod]
        private static object SearchActions(string query)
        {
            var tags = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Matches are taken right to left, so removing a later bracket never shifts the index
            // of an earlier one. For "[a] x [b]" the span at 6 is removed first, then the one at
            // 0, leaving " x ".
            var matches = ActionQueryRegex.Matches(query)
                .Cast<Match>()
                .Select(m => new { Index = m.Index, Length = m.Length, Tag = m.Groups[1].Value })
                .OrderByDescending(m => m.Index);
            var sb = new System.Text.StringBuilder(query);
            foreach(var tag in matches)
            {
                // Empty or blank brackets add no tag, but their text is still stripped from the
                // query.
                if (!string.IsNullOrWhiteSpace(tag.Tag)) tags.Add(tag.Tag.Trim());
                sb.Remove(tag.Index, tag.Length);
            }

            IEnumerable<ExtensionComponent> components = ExtensionsManager.GetComponentsByBaseClass<ActionBase>();
            if (tags.Count > 0)
            {
                // A component qualifies only if it carries every requested tag, compared ignoring
                // case.
                components = components.Where(a => tags.IsSubsetOf(a.Tags));
            }

            // The remainder is treated as one phrase, not split into words. "copy file" matches
            // only where those words sit together in the name or description.
            var searchTerms = sb.ToString().Trim();
            if (!string.IsNullOrEmpty(searchTerms))
            {
                // With no tags and no text left, no filter applies and every installed action is
                // returned.
                components = components.Where(a => a.Name.IndexOf(searchTerms, StringComparison.OrdinalIgnoreCase) >= 0 || a.Description.IndexOf(searchTerms, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            return components.Select(a => new
            {
                name = a.Name,
                description = a.Description,
                type = a.ComponentTypeNameAndAssembly,
                installed = true,
                extensionName = a.ExtensionName,
                tags = a.Tags.OrderBy(t => t)
            });
        }
    }
}
