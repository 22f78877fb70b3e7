/*
 * Renders an input element bound through DpBind. When the validation JSON that DpUtil builds from
 * this control and ValidationType has content, it is attached as a dp-validator attribute before
 * the base attributes.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Web.DP;

namespace Privobex.Web.Controls
{
    public class DpInput : Controls.SimpleHtml.Element, IDpValidator
    {
        public DpInput(object bindingExpression) : base("input", DpBind.DP(bindingExpression)) { }

        public Type ValidationType { get; set; }
        public Type ServerValidatorType { get; set; }

        public bool Required { get; set; }
        public int MaximumLength { get; set; }
        public string Pattern { get; set; }

        public string DefaultText { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            var validationJson = DpUtil.GetJsonDpValidator(this, this.ValidationType);
            // A null result is read as "{}", so neither null nor an empty object adds the
            // attribute.
            if ((validationJson ?? "{}") != "{}")
            {
                writer.AddAttribute("dp-validator", validationJson);
            }

            base.AddAttributesToRender(writer);
        }
    }
}
