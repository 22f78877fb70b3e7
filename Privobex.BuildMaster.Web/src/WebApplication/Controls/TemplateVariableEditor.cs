using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.SimpleHtml;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// Template variable editor control.
    /// </summary>
    internal sealed class TemplateVariableEditor : Div
    {
        private IEnumerable<TemplateVariable> variables;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateVariableEditor"/> class.
        /// </summary>
        /// <param name="variables">The variables.</param>
        public TemplateVariableEditor(IEnumerable<TemplateVariable> variables = null)
        {
            // A null argument becomes an empty sequence, so the client always receives a list for
            // initialVariables.
            this.variables = variables ?? Enumerable.Empty<TemplateVariable>();
            // The ID is required because the result field name and the client containerId are both
            // built from it.
            this.IsIdRequired = true;
        }
        /// <summary>
        /// Gets or sets a value indicating whether [show stage name].
        /// </summary>
        public bool ShowStageName { get; set; }
        /// <summary>
        /// Gets the template variables.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException">No variables were POSTed from ID: + resultInputId</exception>
        public TemplateVariable[] GetTemplateVariables()
        {
            // The hidden result field is named from the control ID plus "_result", and this must
            // match resultInputId passed to the client in Initialize, or the posted JSON is never
            // found.
            var resultInputId = this.ID + "_result";
            var json = this.Context.Request.Form[resultInputId];
            // A missing or empty field means the client script never wrote the result, so this
            // throws rather than returning an empty array.
            if (string.IsNullOrEmpty(json))
                throw new InvalidOperationException("No variables were POSTed from ID: " + resultInputId);

            return JsonConvert.DeserializeObject<TemplateVariable[]>(json);
        }
        /// <summary>
        /// Gets the client resources.
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return PrivobexLibWebCR.ah_koautocomplete;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // Stage names are loaded from the database only when ShowStageName is set; otherwise
            // inputIds is sent as null.
            var container = new KnockoutContainer(typeof(TemplateVariableEditor))
            {
                EntryPoint = "TemplateVariableEditor.Init",
                GetInputArguments = c => new
                {
                    containerId = this.ID,
                    initialVariables = this.variables,
                    inputIds = this.ShowStageName ? DB.BuildExecutions_GetPipelineStageNames().Select(s => s.PipelineStage_Name) : null,
                    resultInputId = this.ID + "_result"
                }
            };
            this.Controls.Add(container);
        }
    }
}
