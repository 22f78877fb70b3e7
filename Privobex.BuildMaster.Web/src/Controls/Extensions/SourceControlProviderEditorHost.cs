/*
 * Adds a repositories field for providers that implement IMultipleRepositoryProvider and turn on
 * DisplayEditor. The field is inserted after the type's own editor when controls are built. Its
 * repositories are copied onto every provider built from the form, so both the connection test and
 * the save see them.
 */
using System;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Extensibility.Providers.SourceControl;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    public sealed class SourceControlProviderEditorHost : ProviderEditorHost
    {
        /// <summary>
        /// Stays null when the type does not implement IMultipleRepositoryProvider or its
        /// DisplayEditor is false.
        /// </summary>
        private MultipleRepositoryEditor ctlRepositories;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // When Extension is null there is no instance to read from, so a throwaway instance of
            // the type is created to supply the label, the default repositories and the
            // DisplayEditor flag. This needs a public parameterless constructor.
            var provider = this.Extension as IMultipleRepositoryProvider;
            if (provider == null)
            {
                if (!typeof(IMultipleRepositoryProvider).IsAssignableFrom(this.ExtensionType))
                    return;

                provider = (IMultipleRepositoryProvider)Activator.CreateInstance(this.ExtensionType);
            }

            if (!provider.DisplayEditor)
                return;

            this.ctlRepositories = new MultipleRepositoryEditor
            {
                RepositoryUrlLabelText = provider.LabelText,
                Repositories = provider.Repositories
            };

            // Placed right after the extension editor, ahead of the options field that the base
            // class adds after it.
            this.Controls.AddAt(
                this.Controls.IndexOf(this.ExtensionEditor) + 1,
                new SlimFormField(
                    "Repositories:",
                    this.ctlRepositories
                )
                {
                    HelpText = new LiteralHtml(
                        @"A BuildMaster source control repository can represent a relative path to the root URL (for Subversion), or a separate remote URL for a distributed system (e.g. Git, Mercurial) that each share the same connection credentials. <a target=""_blank"" href=""http://docs.example/support/documentation/buildmaster/buildmaster-administration/toolset-integration/source-control"">Learn more...</a>"
                    )
                }
            );
        }
        protected override ProviderBase CreateExtensionFromExtensionEditor()
        {
            var provider = base.CreateExtensionFromExtensionEditor();
            var multiProvider = provider as IMultipleRepositoryProvider;
            // This DisplayEditor check mirrors CreateChildControls, which creates ctlRepositories
            // only when the flag is true.
            if (multiProvider == null || !multiProvider.DisplayEditor)
                return provider;

            multiProvider.Repositories = this.ctlRepositories.Repositories;
            return provider;
        }
    }
}
