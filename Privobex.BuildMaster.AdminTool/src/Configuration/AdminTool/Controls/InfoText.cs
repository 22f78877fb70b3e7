/*
 * Shows one status message: success text turns dark green and is cleared by the 5000 ms timer's
 * first tick, while failure text turns red and stays until the next call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Privobex.BuildMaster.Configuration.AdminTool.Controls
{
    public sealed partial class InfoText : UserControl
    {
        public InfoText()
        {
            this.InitializeComponent();
        }

        public void DisplayMessage(string message, bool success)
        {
            // Stopping first resets the countdown, so a pending tick from an earlier success
            // cannot blank a newer message.
            this.tmrHide.Stop();
            this.lblText.Text = message;

            if (success)
            {
                this.lblText.ForeColor = Color.DarkGreen;
                this.tmrHide.Start();
            }
            else
            {
                this.lblText.ForeColor = Color.Red;
            }
        }

        private void tmrHide_Tick(object sender, EventArgs e)
        {
            this.lblText.Text = "";
            this.tmrHide.Stop();
        }
    }
}
