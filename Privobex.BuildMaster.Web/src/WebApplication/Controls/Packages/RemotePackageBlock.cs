/*
 * Renders a package's name and version either as an inline block with an icon picked from its
 * source type, or as a warning block that carries an error text. Create maps fields from a package
 * row, and the private constructor chooses between the two renderings by whether an error is
 * given.
 */
using System;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Context;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Effects;
using Privobex.Web.Handlers;
using Privobex.Web.Plugins;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Packages
{
    internal sealed class RemotePackageBlock : SimpleVirtualCompositeControl
    {
        public static RemotePackageBlock Create(Packages_Extended p)
        {
            // The null check runs before any field is read for the constructor arguments.
            if (p == null)
                throw new ArgumentNullException(nameof(p));

            return new RemotePackageBlock(
                name: p.Package_Name,
                version: p.Version_Text,
                error: null,
                type: p.PackageSourceType_Code
            );
        }

        private RemotePackageBlock(string name, string version, string error, string type)
        {
            if (error != null)
            {
                // The name, a space and the version are shown as a warning block, with the error
                // text as its hover title.
                this.Controls.Add(
                    new InfoBlock(name, " ", version)
                    {
                        Attributes =
                        {
                            { "title", error }
                        },
                        BlockType = InfoBlockType.Warning
                    }
                );
            }
            else
            {
                // For example, a type matching PackageSourceTypes.NuGet gives
                // "/Resources/Images/Icons/package-nuget.svg"; any other type gives
                // "package-upack.svg".
                this.Controls.Add(
                    new Span(
                        new Img("/Resources/Images/Icons/package-" + GetIcon(type) + ".svg"),
                        new Span(name + " " + version)
                    )
                    {
                        Class = "remote-package-block"
                    }
                );
            }
        }

        private static string GetIcon(string type)
        {
            // The match ignores case and uses ordinal comparison, so "nuget" and "NUGET" both
            // select the nuget icon.
            return AH.Switch<string, string>(type, StringComparer.OrdinalIgnoreCase)
                .Case(PackageSourceTypes.NuGet, "nuget")
                .Default("upack")
                .End();
        }
    }
}
