/*
 * Builds a web control for choosing a release's deployables, each either included or referenced
 * from a release of some application. The constructors load the application's own and imported
 * deployables from the database and turn an existing release, a release template or an earlier
 * release into initial selections. InitializeCommon hands all of this to a client script as
 * deferred input arguments, along with dependency links and the releases of every application
 * involved. After postback, GetReleaseDeployables reads the XML in the hidden field back into
 * ReleaseDeployable values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Xml.Linq;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Releases
{
    internal sealed class ReleaseDeployablesPicker : Div
    {
#pragma warning disable CS0618 // Type or member is obsolete
        /// <summary>
        /// The ID is required because "#" plus this ID is passed to the client script as the hidden
        /// state field, and its value is parsed as XML in GetReleaseDeployables.
        /// </summary>
        private readonly SimpleHiddenField ctlDeployablesXml = new SimpleHiddenField { IsIdRequired = true };
#pragma warning restore CS0618 // Type or member is obsolete
        /// <summary>
        /// Runs the client entry point ReleaseDeployablesPicker.Init with the object built by
        /// GetInputArguments in InitializeCommon.
        /// </summary>
        private readonly KnockoutContainer dp = new KnockoutContainer(typeof(ReleaseDeployablesPicker)) { EntryPoint = "ReleaseDeployablesPicker.Init" };

        /// <summary>
        /// Used for an existing release: its current release deployables become the initial
        /// selections.
        /// </summary>
        public ReleaseDeployablesPicker(Releases_Slim release, IEnumerable<ReleaseDeployables_Extended> releaseDeployables)
        {
            using (var context = new DB.Context())
            {
                // ToList loads the rows before the context is disposed, because InitializeCommon's
                // argument lambda reads these lists later.
                var deployables = context.Applications_GetDeployables(release.Application_Id).ToList();
                var importedDeployables = context.Applications_GetImportedDeployables(release.Application_Id).ToList();
                this.InitializeCommon(release.Application_Id, releaseDeployables.Select(ReleaseDeployableData.Create), deployables, importedDeployables);
            }
        }
        /// <summary>
        /// Used when no release exists yet; the template's DefaultDeployableOption decides where
        /// the initial selections come from, and a null template falls to the last branch.
        /// </summary>
        public ReleaseDeployablesPicker(int applicationId, ReleaseTemplate template = null)
        {
            using (var context = new DB.Context())
            {
                var deployables = context.Applications_GetDeployables(applicationId).ToList();
                var importedDeployables = context.Applications_GetImportedDeployables(applicationId).ToList();

                if (template?.DefaultDeployableOption == DefaultDeployableOption.SpecificVersions)
                {
                    // A template entry whose name matches no known deployable gives null from
                    // Create and is dropped here.
                    var releaseDeployables = template.Deployables.Select(d => ReleaseDeployableData.Create(d, deployables, importedDeployables)).Where(d => d != null).ToList();
                    this.InitializeCommon(applicationId, releaseDeployables, deployables, importedDeployables);
                }
                else if (template?.DefaultDeployableOption == DefaultDeployableOption.PreviousReleaseSameTemplate)
                {
                    // Takes the first returned release whose template name matches
                    // case-insensitively; if none matches, release is null and a null release ID
                    // is passed on.
                    var release = context.Releases_GetReleasesSlim(applicationId, null, null).FirstOrDefault(r => string.Equals(r.ReleaseTemplate_Name, template.Name, StringComparison.OrdinalIgnoreCase));
                    var releaseDeployables = context.Releases_GetReleaseDeployables(applicationId, release?.Release_Id).Select(d => ReleaseDeployableData.Create(d)).ToList();
                    this.InitializeCommon(applicationId, releaseDeployables, deployables, importedDeployables);
                }
                else
                {
                    // Any other option: copies the deployables of the first release returned for
                    // the application; release may be null here too.
                    var release = context.Releases_GetReleasesSlim(applicationId, null, 1).FirstOrDefault();
                    var releaseDeployables = context.Releases_GetReleaseDeployables(applicationId, release?.Release_Id).Select(d => ReleaseDeployableData.Create(d)).ToList();
                    this.InitializeCommon(applicationId, releaseDeployables, deployables, importedDeployables);
                }
            }
        }

        /// <summary>
        /// Shared setup for both constructors; the argument lambda runs later with the container as
        /// c, so it captures the lists rather than querying again.
        /// </summary>
        private void InitializeCommon(int applicationId, IEnumerable<ReleaseDeployableData> releaseDeployables, IList<Deployables> deployables, IList<DeployablesImported_Extended> importedDeployables)
        {
            this.Class = "release-deployables-container";

            // Loaded once here and shared by every DeployableData built in the lambda below.
            var dependencies = DB.Applications_GetDeployableDependencies(applicationId, null);

            // Property names are what the client script receives; own deployables come first, then
            // imported ones. Applications are the distinct source applications of imported
            // deployables plus this application, and each ApplicationReleaseData queries its
            // releases.
            this.dp.GetInputArguments = c =>
                new
                {
                    vueRootCssClass = c.ID,
                    hiddenStateField = "#" + this.ctlDeployablesXml.ID,
                    applicationId,
                    deployables = (deployables.Select(dep => new DeployableData(dep, releaseDeployables, dependencies)) as IEnumerable<DeployableData>)
                        .Concat(importedDeployables.Select(importedDep => new DeployableData(importedDep, releaseDeployables, dependencies))),
                    applications = importedDeployables.Select(dep => dep.ImportedFrom_Application_Id).Distinct().Concat(new[] { applicationId })
                        .Select(id => new ApplicationReleaseData(id))
                };

            // Adds the script container and then the hidden field whose value the script's state
            // is read from.
            this.Controls.Add(this.dp, this.ctlDeployablesXml);
        }

        /// <summary>
        /// Returns nothing when the field is empty or whitespace; otherwise Parse throws on
        /// malformed XML. Every ReleaseDeployable element anywhere in the document becomes one
        /// result, and the explicit int cast throws if Deployable_Id is missing. The optional
        /// attributes become null, so &lt;ReleaseDeployable Deployable_Id="5"/&gt; yields (5, null,
        /// null). The Select is lazy over the parsed document.
        /// </summary>
        public IEnumerable<ReleaseDeployable> GetReleaseDeployables()
        {
            if (string.IsNullOrWhiteSpace(this.ctlDeployablesXml.Value))
                return Enumerable.Empty<ReleaseDeployable>();

            var doc = XDocument.Parse(this.ctlDeployablesXml.Value);
            return doc.Descendants("ReleaseDeployable")
                .Select(
                    d => new ReleaseDeployable(
                        (int)d.Attribute("Deployable_Id"),
                        (int?)d.Attribute("Referenced_Application_Id"),
                        (string)d.Attribute("Referenced_Release_Number"))
                );
        }

        /// <summary>
        /// Delegates to the container so the script it starts is registered with the page.
        /// </summary>
        protected override IEnumerable<Privobex.Web.ClientResources.ClientResource> GetClientResources()
        {
            return ((ISimpleClientResourceConsumer)this.dp).GetClientResources();
        }

        /// <summary>
        /// One release offered to the client; text joins name and status, so name "Spring" with
        /// status "Active" gives "Spring (Active)".
        /// </summary>
        private sealed class ReleaseData
        {
            public ReleaseData(Releases_Slim release)
            {
                this.number = release.Release_Number;
                this.name = release.Release_Name;
                this.applicationId = release.Application_Id;
                this.status = release.ReleaseStatus_Name;
                this.text = $"{this.name} ({this.status})";
            }
            public string number { get; }
            public string name { get; }
            public int applicationId { get; }
            public string status { get; }
            public string text { get; }
        }
        /// <summary>
        /// All releases of one application, loaded in the constructor with one database call per
        /// instance.
        /// </summary>
        private sealed class ApplicationReleaseData
        {
            public ApplicationReleaseData(int applicationId)
            {
                this.applicationId = applicationId;
                this.releases = DB.Releases_GetReleasesSlim(applicationId, null, null).Select(rel => new ReleaseData(rel)).ToList();
            }
            public int applicationId { get; }
            public List<ReleaseData> releases { get; }
        }

        /// <summary>
        /// One deployable row for the client, with its dependents and any initial selection; the
        /// two constructors differ only in where the application fields come from.
        /// </summary>
        private sealed class DeployableData
        {
            public DeployableData(DeployablesImported_Extended deployable, IEnumerable<ReleaseDeployableData> releaseDeployables, IEnumerable<DeployableDependencies> dependencies)
            {
                this.id = deployable.Deployable_Id;
                this.name = deployable.Deployable_Name;
                // Imported deployables report the application they were imported from, not the
                // current one.
                this.applicationId = deployable.ImportedFrom_Application_Id;
                this.applicationName = deployable.ImportedFrom_Application_Name;
                this.InitializeCommon(this.id, releaseDeployables, dependencies);
            }
            public DeployableData(Deployables deployable, IEnumerable<ReleaseDeployableData> releaseDeployables, IEnumerable<DeployableDependencies> dependencies)
            {
                this.id = deployable.Deployable_Id;
                this.name = deployable.Deployable_Name;
                this.applicationId = deployable.Application_Id;
                // The name comes from the application cache and is null if the cache returns no
                // application.
                this.applicationName = ApplicationCache.GetApplication(deployable.Application_Id)?.Application_Name;
                this.InitializeCommon(this.id, releaseDeployables, dependencies);
            }
            /// <summary>
            /// Collects the deployables that depend on this one: rows (7 depends on 3) and (9
            /// depends on 3) give [7, 9] for deployable 3. If no selection matches the ID, the
            /// inclusion fields stay null.
            /// </summary>
            private void InitializeCommon(int deployableId, IEnumerable<ReleaseDeployableData> releaseDeployables, IEnumerable<DeployableDependencies> dependencies)
            {
                this.dependentDeployableIds = dependencies.Where(d => d.DependsOn_Deployable_Id == deployableId).Select(d => d.Deployable_Id).ToList();

                var releaseDeployable = releaseDeployables.FirstOrDefault(rd => rd.DeployableId == deployableId);
                if (releaseDeployable != null)
                {
                    this.inclusionTypeCode = releaseDeployable.InclusionTypeCode;
                    this.referencedReleaseNumber = releaseDeployable.ReferencedReleaseNumber;
                    this.referencedApplicationId = releaseDeployable.ReferencedApplicationId;
                }
            }

            public int id { get; }
            public string name { get; }
            public int applicationId { get; }
            public string applicationName { get; }
            public List<int> dependentDeployableIds { get; private set; }
            public string inclusionTypeCode { get; private set; }
            public string referencedReleaseNumber { get; private set; }
            public int? referencedApplicationId { get; private set; }
        }

        /// <summary>
        /// Normalizes an initial selection from a release row, an imported deployable or a template
        /// entry; the private constructor leaves the static Create methods as the only way to build
        /// one.
        /// </summary>
        private sealed class ReleaseDeployableData
        {
            public static ReleaseDeployableData Create(ReleaseDeployables_Extended rd)
            {
                return new ReleaseDeployableData
                {
                    DeployableId = rd.Deployable_Id,
                    InclusionTypeCode = rd.InclusionType_Code,
                    ReferencedReleaseNumber = rd.Referenced_Release_Number,
                    ReferencedApplicationId = rd.Referenced_Application_Id
                };
            }
            /// <summary>
            /// Always marks the imported deployable as referenced from its source application at
            /// the given release number.
            /// </summary>
            public static ReleaseDeployableData Create(DeployablesImported_Extended d, string referencedReleaseNumber)
            {
                return new ReleaseDeployableData
                {
                    DeployableId = d.Deployable_Id,
                    InclusionTypeCode = DeployableInclusionTypes.Referenced,
                    ReferencedReleaseNumber = referencedReleaseNumber,
                    ReferencedApplicationId = d.ImportedFrom_Application_Id
                };
            }

            /// <summary>
            /// The name is split at the first "::" only, so "Shared::Lib" looks up imported
            /// deployable "Lib" from application "Shared", and "A::B::C" looks for "B::C" in "A". A
            /// name without "::" is matched against the application's own deployables, and the
            /// result is null when nothing matches.
            /// </summary>
            public static ReleaseDeployableData Create(ReleaseDeployableTemplate t, IList<Deployables> deployables, IList<DeployablesImported_Extended> imported)
            {
                var parts = t.Name.Split(new[] { "::" }, 2, StringSplitOptions.None);
                if (parts.Length == 2)
                {
                    var d = imported.FirstOrDefault(i => i.ImportedFrom_Application_Name.Equals(parts[0], StringComparison.OrdinalIgnoreCase) && i.Deployable_Name.Equals(parts[1], StringComparison.OrdinalIgnoreCase));
                    if (d == null)
                        return null;

                    return new ReleaseDeployableData
                    {
                        DeployableId = d.Deployable_Id,
                        ReferencedApplicationId = d.ImportedFrom_Application_Id,
                        InclusionTypeCode = DeployableInclusionTypes.Referenced,
                        ReferencedReleaseNumber = t.ReferencedReleaseNumber
                    };
                }
                else
                {
                    var d = deployables.FirstOrDefault(p => p.Deployable_Name.Equals(t.Name, StringComparison.OrdinalIgnoreCase));
                    if (d == null)
                        return null;

                    return new ReleaseDeployableData
                    {
                        DeployableId = d.Deployable_Id,
                        ReferencedApplicationId = null,
                        InclusionTypeCode = t.ReferencedReleaseNumber == null ? DeployableInclusionTypes.Included : DeployableInclusionTypes.Referenced,
                        ReferencedReleaseNumber = t.ReferencedReleaseNumber
                    };
                }
            }

            /// <summary>
            /// Private so that only the Create factories can set the fields.
            /// </summary>
            private ReleaseDeployableData()
            {
            }

            public int DeployableId { get; private set; }
            public string InclusionTypeCode { get; private set; }
            public string ReferencedReleaseNumber { get; private set; }
            public int? ReferencedApplicationId { get; private set; }
        }
    }
}
