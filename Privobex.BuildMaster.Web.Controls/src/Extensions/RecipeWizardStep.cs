using System;
using System.Web.UI;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Represents a wizard step that easily by for Recipes that have multiple options.
    /// </summary>
    public class RecipeWizardStep : System.Web.UI.WebControls.WebControl, IEquatable<RecipeWizardStep>
    {
        /// <summary>
        /// Creates a new by containing the title of the step.
        /// </summary>
        /// <param name="title">The title of the step.</param>
        public RecipeWizardStep(string title)
        {
            this.Title = title;
        }

        /// <summary>
        /// Steps compare by Title alone, so two separate step controls with the same title are
        /// equal. A null step is equal only to null.
        /// </summary>
        public static bool operator ==(RecipeWizardStep lhs, RecipeWizardStep rhs)
        {
            return (object)lhs == null ? (object)rhs == null : lhs.Equals(rhs);
        }

        public static bool operator !=(RecipeWizardStep lhs, RecipeWizardStep rhs)
        {
            // Because of the null handling in ==, "null != null" is false.
            return !(lhs == rhs);
        }

        /// <summary>
        /// Retrieves the title of the step.
        /// </summary>
        public string Title
        {
            get;
            private set;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as RecipeWizardStep);
        }

        public override int GetHashCode()
        {
            // The hash uses Title, the same field Equals compares, so equal steps hash the same.
            return this.Title != null ? this.Title.GetHashCode() : 0;
        }

        public bool Equals(RecipeWizardStep other)
        {
            return (object)other != null && this.Title == other.Title;
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }
    }
}
