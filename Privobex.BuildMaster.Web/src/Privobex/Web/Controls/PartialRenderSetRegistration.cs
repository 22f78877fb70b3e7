/*
 * Writes a script that passes the IDs of a set of elements, as a JSON array, to
 * AhWeb.RegisterPartialRenderSet, and declares the AHWeb resource that provides that function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Web.ClientResources;
using Newtonsoft.Json;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// Used internally to register has ajax regions for partial rendering.
    /// </summary>
    public sealed class PartialRenderSetRegistration : Element
    {
        private readonly Element[] elements;

        public PartialRenderSetRegistration(params Element[] elements)
            : base("script")
        {
            this.elements = elements ?? throw new ArgumentNullException("elements");

            // IDs are required so that every element gets one to be listed in the registration
            // script.
            foreach (var element in this.elements)
                element.IsIdRequired = true;
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return WebResources.AHWeb;
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            // The markup is written directly here rather than through the base script element.
            writer.Write("<script type=\"text/javascript\">$(function(){");
            writer.Write("AhWeb.RegisterPartialRenderSet(" + JsonConvert.SerializeObject(this.elements.Select(t => t.ID)) + ");");
            writer.WriteLine("});</script>");
        }
    }
}
