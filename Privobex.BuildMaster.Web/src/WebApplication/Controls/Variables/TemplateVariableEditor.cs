/*
 * A client-side editor for template variables. Initialize adds a Knockout container whose script
 * entry point receives the control's ID, the variables, optional stage names, the application id
 * and the name of a result field. After a postback, GetTemplateVariables reads the JSON posted
 * under that result name and deserializes it. The control's ID ties the script's list and result
 * field back to the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.BuildMaster.Applications;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Variables
{
    internal sealed class TemplateVariableEditor : Div
    {
        private IEnumerable<TemplateVariable> variables;
        private ApplicationId applicationId;

        public TemplateVariableEditor(ApplicationId applicationId, IEnumerable<TemplateVariable> variables, IEnumerable<string> stageNames = null)
        {
            // Null variables become an empty sequence, so the script receives an empty array.
            this.variables = variables ?? Enumerable.Empty<TemplateVariable>();
            // An ID is required because both the script's list id and the result field name are
            // built from it.
            this.IsIdRequired = true;

            this.StageNames = stageNames;
            this.applicationId = applicationId;
        }

        private bool ShowStageName => StageNames != null;
        private IEnumerable<string> StageNames { get; }

        public TemplateVariable[] GetTemplateVariables()
        {
            // With ID "vars" the posted field is "vars_result", the same name passed to the script
            // as resultId.
            var resultName = this.ID + "_result";
            var json = this.Context.Request.Form[resultName];

            // A missing or empty field throws; a posted "[]" is not empty and yields an empty
            // array.
            if (string.IsNullOrEmpty(json))
            {
                throw new InvalidOperationException("No variables were POSTed from ID: " + resultName);
            }

            return JsonConvert.DeserializeObject<TemplateVariable[]>(json);
        }

        protected override IEnumerable<Privobex.Web.ClientResources.ClientResource> GetClientResources()
        {
            // The only client resource this control requests.
            yield return ControlResources.ko_select2;
        }
        protected override void Initialize()
        {
            base.Initialize();

            // GetInputArguments is a lambda evaluated later, so it uses the ID and values current
            // at that time.
            var container = new KnockoutContainer(typeof(TemplateVariableEditor))
            {
                EntryPoint = "TemplateVariableEditor.Init",
                GetInputArguments = c => new
                {
                    varListId = ID,
                    variables,
                    stageNames = StageNames,
                    resultId = ID + "_result",
                    applicationId = applicationId.Id
                }
            };

            Controls.Add(container);
        }
    }
}
