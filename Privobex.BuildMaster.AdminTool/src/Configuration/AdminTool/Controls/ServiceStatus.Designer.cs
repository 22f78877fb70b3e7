namespace Privobex.BuildMaster.Configuration.AdminTool.Controls
{
    partial class ServiceStatus
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblServiceName;
        private System.Windows.Forms.PictureBox imgStatus;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Timer tmrPoll;
        private System.ServiceProcess.ServiceController scmService;
        private System.Windows.Forms.Button btnStartStop;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblServiceName = new System.Windows.Forms.Label();
            this.imgStatus = new System.Windows.Forms.PictureBox();
            this.btnStartStop = new System.Windows.Forms.Button();
            this.tmrPoll = new System.Windows.Forms.Timer(this.components);
            this.scmService = new System.ServiceProcess.ServiceController();
            System.Windows.Forms.TableLayoutPanel tblLayout = new System.Windows.Forms.TableLayoutPanel();
            tblLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgStatus)).BeginInit();
            this.SuspendLayout();
            // 
            // tblLayout
            // 
            tblLayout.ColumnCount = 4;
            tblLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tblLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tblLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tblLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tblLayout.Controls.Add(this.lblStatus, 2, 0);
            tblLayout.Controls.Add(this.lblServiceName, 0, 0);
            tblLayout.Controls.Add(this.imgStatus, 1, 0);
            tblLayout.Controls.Add(this.btnStartStop, 3, 0);
            tblLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            tblLayout.Location = new System.Drawing.Point(0, 0);
            tblLayout.Name = "tblLayout";
            tblLayout.RowCount = 1;
            tblLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tblLayout.Size = new System.Drawing.Size(257, 24);
            tblLayout.TabIndex = 4;
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(134, 5);
            this.lblStatus.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(94, 13);
            this.lblStatus.TabIndex = 2;
            this.lblStatus.Text = "Checking Status...";
            // 
            // lblServiceName
            // 
            this.lblServiceName.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblServiceName.AutoSize = true;
            this.lblServiceName.Location = new System.Drawing.Point(3, 5);
            this.lblServiceName.Name = "lblServiceName";
            this.lblServiceName.Size = new System.Drawing.Size(77, 13);
            this.lblServiceName.TabIndex = 0;
            this.lblServiceName.Text = "Service Name:";
            // 
            // imgStatus
            // 
            this.imgStatus.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.imgStatus.Image = global::Privobex.BuildMaster.Configuration.AdminTool.Properties.Resources.status_spinner;
            this.imgStatus.Location = new System.Drawing.Point(115, 4);
            this.imgStatus.Name = "imgStatus";
            this.imgStatus.Size = new System.Drawing.Size(16, 16);
            this.imgStatus.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.imgStatus.TabIndex = 1;
            this.imgStatus.TabStop = false;
            // 
            // btnStartStop
            // 
            this.btnStartStop.Image = global::Privobex.BuildMaster.Configuration.AdminTool.Properties.Resources.PlayHS;
            this.btnStartStop.Location = new System.Drawing.Point(231, 0);
            this.btnStartStop.Margin = new System.Windows.Forms.Padding(0);
            this.btnStartStop.Name = "btnStartStop";
            this.btnStartStop.Size = new System.Drawing.Size(26, 23);
            this.btnStartStop.TabIndex = 3;
            this.btnStartStop.UseVisualStyleBackColor = true;
            this.btnStartStop.Visible = false;
            this.btnStartStop.Click += new System.EventHandler(this.btnStartStop_Click);
            // 
            // tmrPoll
            // 
            this.tmrPoll.Interval = 500;
            this.tmrPoll.Tick += new System.EventHandler(this.tmrPoll_Tick);
            // 
            // ServiceStatus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(tblLayout);
            this.Name = "ServiceStatus";
            this.Size = new System.Drawing.Size(257, 24);
            tblLayout.ResumeLayout(false);
            tblLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgStatus)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
