/*
 * A control that shows one Windows service's name and state, with a start/stop button. Setting
 * ServiceName binds the ServiceController and, outside design mode, starts a 500 ms poll. Each
 * tick refreshes the controller and assigns Status, whose setter redraws and raises
 * ServiceStatusChanged only on a real change. A null Status means the query failed, and it is
 * shown as "Not Installed". The button only issues Start or Stop, and the new state arrives
 * through later polls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.ServiceProcess;
using Privobex.BuildMaster.Configuration.AdminTool.Properties;

namespace Privobex.BuildMaster.Configuration.AdminTool.Controls
{
    public sealed partial class ServiceStatus : UserControl
    {
        /// <summary>
        /// Null before the first successful poll and after any poll that throws.
        /// </summary>
        private ServiceControllerStatus? currentStatus = null;

        public ServiceStatus()
        {
            this.InitializeComponent();
        }

        public event EventHandler ServiceNameChanged;
        public event EventHandler ServiceStatusChanged;

        [Browsable(false)]
        public ServiceControllerStatus? Status
        {
            get
            {
                return this.currentStatus;
            }
            // The setter only acts on a change, so repeated ticks with the same state do no work.
            // ServiceStatusChanged fires once per transition, including transitions to and from
            // null.
            private set
            {
                if (value != this.currentStatus)
                {
                    this.currentStatus = value;
                    this.UpdateStatus();
                    this.OnServiceStatusChanged(EventArgs.Empty);
                }
            }
        }
        [DefaultValue("")]
        [Description("The name of the service to monitor.")]
        public string ServiceName
        {
            get
            {
                return this.scmService.ServiceName;
            }
            set
            {
                if (value != this.scmService.ServiceName)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        try
                        {
                            // Inside the try: Mono's ServiceController keeps the name, then throws from Close().
                            this.scmService.ServiceName = value;
                            // If the service cannot be found, reading DisplayName throws, and the
                            // catch shows the raw name instead.
                            lblServiceName.Text = this.scmService.DisplayName + ":";
                        }
                        catch
                        {
                            lblServiceName.Text = value + ":";
                        }
                        // In the designer the control neither queries the service nor runs the
                        // timer.
                        if (!this.DesignMode)
                        {
                            // Status still holds its earlier value (null on first binding), so
                            // this redraw shows "Not Installed" until the first tick, 500 ms
                            // later, assigns a real state.
                            this.UpdateStatus();
                            this.tmrPoll.Start();
                        }
                    }
                    else
                    {
                        this.scmService.ServiceName = "";
                        this.lblServiceName.Text = "";
                        if (!this.DesignMode)
                        {
                            this.tmrPoll.Stop();
                        }
                    }
                    // Raised after the label and timer are updated, for both a new name and a
                    // cleared one.
                    this.OnServiceNameChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Running maps to success, Stopped and Paused to warning, and any pending state to the
        /// spinner. Any other value maps to fail.
        /// </summary>
        private static Image GetStatusImage(ServiceControllerStatus status)
        {
            switch (status)
            {
                case ServiceControllerStatus.Running:
                    return Resources.status_success;
                case ServiceControllerStatus.Stopped:
                case ServiceControllerStatus.Paused:
                    return Resources.status_warning;
                case ServiceControllerStatus.StartPending:
                case ServiceControllerStatus.StopPending:
                case ServiceControllerStatus.ContinuePending:
                case ServiceControllerStatus.PausePending:
                    return Resources.status_spinner;
                default:
                    return Resources.status_fail;
            }
        }

        private void OnServiceNameChanged(EventArgs e)
        {
            // Copying the delegate means a handler removed between the null check and the call
            // cannot cause a null invocation.
            var handler = this.ServiceNameChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        private void OnServiceStatusChanged(EventArgs e)
        {
            var handler = this.ServiceStatusChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// The button is visible only when a state is known, and enabled only in Stopped or
        /// Running. Its image shows the action it will take. For example, StartPending gives the
        /// spinner, the text "StartPending" and a visible but disabled button.
        /// </summary>
        private void UpdateStatus()
        {
            var currentStatus = this.Status;
            if (currentStatus == null)
            {
                this.imgStatus.Image = Resources.status_fail;
                this.lblStatus.Text = "Not Installed";
                this.btnStartStop.Visible = false;
            }
            else
            {
                this.imgStatus.Image = ServiceStatus.GetStatusImage(currentStatus.GetValueOrDefault());
                this.lblStatus.Text = currentStatus.ToString();
                this.btnStartStop.Visible = true;
                if (currentStatus == ServiceControllerStatus.Stopped || currentStatus == ServiceControllerStatus.Running)
                {
                    this.btnStartStop.Enabled = true;
                    this.btnStartStop.Image = (currentStatus == ServiceControllerStatus.Running) ? Resources.StopHS : Resources.PlayHS;
                }
                else
                {
                    this.btnStartStop.Enabled = false;
                }
            }
        }
        private void tmrPoll_Tick(object sender, EventArgs e)
        {
            try
            {
                // ServiceController caches status, so without Refresh the display would never
                // change. Any exception, such as a missing service, becomes null.
                this.scmService.Refresh();
                this.Status = this.scmService.Status;
            }
            catch
            {
                this.Status = null;
            }
        }
        /// <summary>
        /// Start and Stop return without waiting, so the label moves through the pending states on
        /// later ticks. Any exception is swallowed, and the display then stays at whatever the next
        /// poll reads.
        /// </summary>
        private void btnStartStop_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.Status == ServiceControllerStatus.Running)
                {
                    this.scmService.Stop();
                }
                else if (this.Status == ServiceControllerStatus.Stopped)
                {
                    this.scmService.Start();
                }
            }
            catch
            {
            }
        }
    }
}
