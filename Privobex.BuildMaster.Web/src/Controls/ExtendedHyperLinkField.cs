/*
 * Replaces the plain link that HyperLinkField puts in each grid data cell with a decorated link
 * (image-text, modal, popup or secured), chosen by HyperlinkType. InitializeCell builds and
 * configures the replacement. When the field has bound text or URL fields, InitializeCell also
 * hooks OnDataBindField to the replacement's DataBinding event. That handler reads the row's data
 * item, fills Text and NavigateUrl, and sends the URL values through FormatDataNavigateUrlValue.
 * When EncodeUrlParameters is on, that method URL-encodes string values before formatting them.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using System.ComponentModel;
using System.Globalization;
using System.Web;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Hyperlink field type that allows you to use ModalHyperLinks or PopupHyperLinks in a GridView.
    /// </summary>
    public class ExtendedHyperlinkField : HyperLinkField
    {
        public ExtendedHyperlinkField()
        {
            // Defaults are a secured link with the image left of the text, and URL values passed
            // to the format string without encoding.
            HyperlinkType = HyperlinkTypes.SecureLink;
            ImageLocation = ImageTextHyperLink.ImageLocations.Left;
            EncodeUrlParameters = false;
        }

        public HyperlinkTypes HyperlinkType { get; set; }

        public ImageTextHyperLink.ImageLocations ImageLocation { get; set; }

        public string ImageUrl { get; set; }

        public string AlternateText { get; set; }

        public string OnClientClick { get; set; }

        public int EnvironmentId { get; set; }

        /// <summary>
        /// TaskArrayConverter is used when Tasks is given as a string, such as a markup attribute.
        /// </summary>
        [TypeConverter(typeof(TaskArrayConverter))]
        public SecuredTask[] Tasks { get; set; }

        public string TableName { get; set; }
        public bool EncodeUrlParameters { get; set; }

        /// <summary>
        /// Initializes the specified cell.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <param name="cellType">Type of the cell.</param>
        /// <param name="rowState">State of the row.</param>
        /// <param name="rowIndex">Index of the row.</param>
        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            // The base call builds the standard link; everything after it swaps that link out, so
            // the Hyperlink type keeps the base link as it is.
            base.InitializeCell(cell, cellType, rowState, rowIndex);

            if (this.HyperlinkType == HyperlinkTypes.Hyperlink)
                return;

            // Only one child of cell is ever a link.
            if (cellType == DataControlCellType.DataCell && cell.Controls.Count > 0)
            {
                // If the first child isn't a HyperLink, the cell stays as the base built it.
                HyperLink link = cell.Controls[0] as HyperLink;
                if (link != null)
                {
                    // Create decorated hyperlink and ...
                    var imageTextLink = Util.Decode<ImageTextHyperLink>(
                        this.HyperlinkType,
                        HyperlinkTypes.ImageTextHyperLink, new ImageTextHyperLink(),
                        HyperlinkTypes.ModalHyperlink, new ModalHyperLink(),
                        HyperlinkTypes.PopupHyperlink, new PopupHyperlink(),
                        HyperlinkTypes.SecureLink, new SecuredLink()
                    );

                    // ... add the onclick handler if we need to
                    if (!string.IsNullOrEmpty(this.OnClientClick))
                        imageTextLink.Attributes["onclick"] = this.OnClientClick;

                    // ... configure it, then make sure to transfer
                    // bound property settings to the new control.
                    imageTextLink.Text = link.Text;
                    // All four candidate controls are constructed on each call and passed to
                    // Util.Decode next to their HyperlinkTypes values, and only the returned one
                    // is configured. Text, NavigateUrl and Target copy what the base link holds
                    // now; bound values arrive later through OnDataBindField.
                    imageTextLink.NavigateUrl = link.NavigateUrl;
                    imageTextLink.Target = link.Target;
                    imageTextLink.ImageLocation = this.ImageLocation;
                    imageTextLink.ImageUrl = this.ImageUrl;
                    imageTextLink.AlternateText = this.AlternateText;

                    // ... configure SecuredLink-specific properties
                    if (imageTextLink is SecuredLink)
                    {
                        ((SecuredLink)imageTextLink).EnvironmentId = this.EnvironmentId;
                        ((SecuredLink)imageTextLink).Tasks = this.Tasks;
                    }

                    // Databind this new control (if need be) and ...
                    if ((rowState & DataControlRowState.Insert) == 0 && this.Visible)
                    {
                        // The handler is attached only when a text or URL field is bound;
                        // otherwise the values copied above are final.
                        if (this.DataNavigateUrlFields.Length > 0 || this.DataTextField.Length > 0)
                            imageTextLink.DataBinding += new EventHandler(OnDataBindField);

                        // ... repalce old control
                        cell.Controls.Remove(link);
                        // For insert rows, or when the field isn't visible, this swap is skipped
                        // and the base link stays in the cell.
                        cell.Controls.Add(imageTextLink);
                    }
                }
            }
        }
        
        private void OnDataBindField(object sender, EventArgs e)
        {
            // The sender is the replacement link, and its naming container supplies the data item
            // for the row.
            HyperLink link = (HyperLink)sender;
            Control container = link.NamingContainer;

            if (container == null)
                throw new HttpException("DataControlField_NoContainer");

            object dataItem = DataBinder.GetDataItem((Object)container);

            // Outside design mode, a missing data item and each missing field below throw an
            // HttpException.
            if (dataItem == null && !this.DesignMode)
                throw new HttpException("DataItem_Not_Found");

            PropertyDescriptor textDescriptor = null;
            if (!string.IsNullOrEmpty(this.DataTextField))
            {
                // Find is called with ignoreCase true, so the field name matches a property
                // regardless of case.
                textDescriptor = TypeDescriptor.GetProperties(dataItem).Find(this.DataTextField, true);
                if (textDescriptor == null && !this.DesignMode)
                    throw new HttpException("Field_Not_Found: " + this.DataTextField);
            }
            // There is one descriptor per URL field, in the same order as DataNavigateUrlFields,
            // so each value lands at the matching format index.
            PropertyDescriptor[] navigateDescriptors = new PropertyDescriptor[this.DataNavigateUrlFields.Length];
            for (int idx = 0; idx < navigateDescriptors.Length; idx++)
            {
                navigateDescriptors[idx] = TypeDescriptor.GetProperties(dataItem).Find(this.DataNavigateUrlFields[idx], true);
                if ((navigateDescriptors[idx] == null) && !this.DesignMode)
                    throw new HttpException("Field_Not_Found: " + this.DataNavigateUrlFields[idx]);

            }

            if (textDescriptor != null)
                link.Text = this.FormatDataTextValue(textDescriptor.GetValue(dataItem));

            // A field whose descriptor is null (possible only in design mode) leaves null in its
            // slot.
            object[] dataUrlValues = new object[navigateDescriptors.Length];
            for (int idx = 0; idx < dataUrlValues.Length; idx++)
                if (navigateDescriptors[idx] != null)
                    dataUrlValues[idx] = navigateDescriptors[idx].GetValue(dataItem);

            // This calls the override below, so encoding also applies to bound URLs.
            link.NavigateUrl = this.FormatDataNavigateUrlValue(dataUrlValues);
        }

        protected override string FormatDataNavigateUrlValue(object[] dataUrlValues)
        {
            // With encoding off, the base formatting is used unchanged.
            if (!EncodeUrlParameters)
                return base.FormatDataNavigateUrlValue(dataUrlValues);

            string url = String.Empty;

            if (dataUrlValues == null)
            {
                return url;
            }

            string urlFormatString = DataNavigateUrlFormatString;

            // if no format string is specified, then the first
            // param is assumed to be the full URL.
            //
            if (urlFormatString.Length == 0)
            {
                // For example, with no format string and values {"Page.aspx?id=5"} the result is
                // that string. A null or DBNull first value gives an empty URL, and nothing is
                // encoded on this path.
                if (dataUrlValues.Length > 0 &&
                    dataUrlValues[0] != null &&
                    !Convert.IsDBNull(dataUrlValues[0]))
                {
                    url = dataUrlValues[0].ToString();
                }
                return url;
            }

            // The caller's array is changed in place. For example, format
            // "Edit.aspx?name={0}&id={1}" with {"a b&c", 7} gives "Edit.aspx?name=a+b%26c&id=7",
            // because only the string is encoded.
            for (int i = 0; i < dataUrlValues.Length; i++)
            {
                // only encode if the object is a string;
                // we must preserve pass-thru of original type for objects
                // such as enums, etc
                if (dataUrlValues[i] is string)
                    dataUrlValues[i] = HttpUtility.UrlEncode((string)dataUrlValues[i]);
            }

            // Formatting uses the current culture, so numbers and dates in the URL follow it.
            return String.Format(CultureInfo.CurrentCulture, urlFormatString, dataUrlValues);
        }

        /// <summary>
        /// Picks which link control InitializeCell puts in the cell; Hyperlink keeps the base link.
        /// </summary>
        public enum HyperlinkTypes
        {
            Hyperlink,
            ModalHyperlink,
            ImageTextHyperLink,
            PopupHyperlink,
            SecureLink
        }
    }
}
