/*
 * Wraps content in a div holding left and right child divs and a clearing div, then locks its own
 * child collection so that further content must go through LeftContent or RightContent.
 */
using System;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// Two column container
    /// </summary>
    internal sealed class SHIM__TwoColumnContainer : Div
    {
        private Div left;
        private Div right;
        /// <summary>
        /// Set to true once the constructor has added its three fixed children; after that,
        /// AddedControl rejects any direct addition.
        /// </summary>
        private bool uninclused;

        /// <summary>
        /// Throws for any control added straight to this container after construction; additions to
        /// the left or right div go to those divs' own collections and pass.
        /// </summary>
        protected override void AddedControl(System.Web.UI.Control control, int index)
        {
            if (this.uninclused)
            {
                throw new InvalidOperationException("You can only add controls to the LeftContent and RightContent containers");
            }
            base.AddedControl(control, index);
        }

        public SHIM__TwoColumnContainer(object leftContent, object rightContent)
        {
            this.Class = "two-column-container";
            // A null content argument yields an empty div rather than a div wrapping null.
            this.left = leftContent == null ? new Div() : new Div(leftContent);
            this.left.Class = "left";
            this.right = rightContent == null ? new Div() : new Div(rightContent);
            this.right.Class = "right";
            this.Controls.Add(
                left,
                right,
                new Div()
                {
                    Style = "clear:both;"
                }
            );
            // Set only after the fixed children are added, so the constructor's own additions pass
            // the check.
            this.uninclused = true;
        }

        public SHIM__TwoColumnContainer()
            : this(null, null)
        {
        }

        public System.Web.UI.ControlCollection LeftContent
        {
            get { return this.left.Controls; }
        }

        public System.Web.UI.ControlCollection RightContent
        {
            get { return this.right.Controls; }
        }
    }
}
