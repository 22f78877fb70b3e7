using System.Web.UI;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// A group of form fields beside its name and description (the description is HTML); the group that ends a
    /// form (<see cref="EndGroup"/>) closes it with no divider after.
    /// </summary>
    public class FormFieldGroup : Div
    {
        public FormFieldGroup(string name, string description, bool endGroup, params Control[] fields)
            : base(new Div(fields) { Class = "fields" })
        {
            this.Name = name;
            this.Description = description;
            this.EndGroup = endGroup;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public bool EndGroup { get; set; }
        /// <summary>Draws the group in the narrow layout of the older pop-up pages.</summary>
        public bool Narrow { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            this.Classes.Add("formFieldGroup");
            if (this.EndGroup)
                this.Classes.Add("endGroup");
            if (this.Narrow)
                this.Classes.Add("narrow");
            this.Controls.AddAt(0, new Div(new H3(this.Name ?? string.Empty), new LiteralHtml(this.Description ?? string.Empty)) { Class = "info" });
        }
    }
}
