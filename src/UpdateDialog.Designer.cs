namespace AvrIspFwUpdate
{
	partial class UpdateDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.buttonUpdateStop = new System.Windows.Forms.Button();
            this.buttonExit = new System.Windows.Forms.Button();
            this.comboBoxFwImg = new System.Windows.Forms.ComboBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.serialPort = new System.IO.Ports.SerialPort(this.components);
            this.comboBoxComPort = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonRefreshPortList = new System.Windows.Forms.Button();
            this.labelTargetFound = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.timerTimeout = new System.Windows.Forms.Timer(this.components);
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonUpdateStop
            // 
            this.buttonUpdateStop.Location = new System.Drawing.Point(191, 50);
            this.buttonUpdateStop.Name = "buttonUpdateStop";
            this.buttonUpdateStop.Size = new System.Drawing.Size(75, 23);
            this.buttonUpdateStop.TabIndex = 0;
            this.buttonUpdateStop.Text = "Update";
            this.toolTip.SetToolTip(this.buttonUpdateStop, "Begin firmware upload. Note that the first packet \r\nmight take up to three second" +
                    "s to send.");
            this.buttonUpdateStop.UseVisualStyleBackColor = true;
            this.buttonUpdateStop.Click += new System.EventHandler(this.buttonUpdateStop_Click);
            // 
            // buttonExit
            // 
            this.buttonExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonExit.Location = new System.Drawing.Point(272, 50);
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.Size = new System.Drawing.Size(75, 23);
            this.buttonExit.TabIndex = 1;
            this.buttonExit.Text = "Exit";
            this.toolTip.SetToolTip(this.buttonExit, "Close this window.");
            this.buttonExit.UseVisualStyleBackColor = true;
            this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
            // 
            // comboBoxFwImg
            // 
            this.comboBoxFwImg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxFwImg.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFwImg.FormattingEnabled = true;
            this.comboBoxFwImg.Items.AddRange(new object[] {
            "AVR-ISP500-ISO",
            "AVR-ISP500-TINY - Mass Storage Firmware",
            "AVR-ISP500-TINY - STK500 Firmware",
            "AVR-ISP500",
            "MOD-RFID125",
            "MOD-RFID125-BOX",
            "MOD-RFID1356-STICK",
            "MOD-RFID1356-BOX",
            "Add Custom Firmware Image..."});
            this.comboBoxFwImg.Location = new System.Drawing.Point(3, 50);
            this.comboBoxFwImg.Name = "comboBoxFwImg";
            this.comboBoxFwImg.Size = new System.Drawing.Size(182, 21);
            this.comboBoxFwImg.TabIndex = 2;
            this.toolTip.SetToolTip(this.comboBoxFwImg, "Choose what firmware to load to the target. ");
            this.comboBoxFwImg.SelectedIndexChanged += new System.EventHandler(this.comboBoxFwImg_SelectedIndexChanged);
            // 
            // progressBar
            // 
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar.Location = new System.Drawing.Point(0, 95);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(351, 23);
            this.progressBar.TabIndex = 3;
            this.toolTip.SetToolTip(this.progressBar, "Shows progress of firmware upload operation.");
            // 
            // serialPort
            // 
            this.serialPort.WriteBufferSize = 1024;
            this.serialPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.serialPort_DataReceived);
            // 
            // comboBoxComPort
            // 
            this.comboBoxComPort.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxComPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxComPort.Location = new System.Drawing.Point(3, 3);
            this.comboBoxComPort.Name = "comboBoxComPort";
            this.comboBoxComPort.Size = new System.Drawing.Size(182, 21);
            this.comboBoxComPort.TabIndex = 4;
            this.toolTip.SetToolTip(this.comboBoxComPort, "Choose the serial port name where the \r\nTalleza device is hooked. Usually this is" +
                    "\r\na USB virtual COM port.");
            this.comboBoxComPort.SelectionChangeCommitted += new System.EventHandler(this.comboBoxComPort_SelectedIndexChanged);
            this.comboBoxComPort.SelectedIndexChanged += new System.EventHandler(this.comboBoxComPort_SelectedIndexChanged);
            this.comboBoxComPort.SelectedValueChanged += new System.EventHandler(this.comboBoxComPort_SelectedIndexChanged);
            this.comboBoxComPort.TextUpdate += new System.EventHandler(this.comboBoxComPort_SelectedIndexChanged);
            this.comboBoxComPort.TextChanged += new System.EventHandler(this.comboBoxComPort_SelectedIndexChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.buttonRefreshPortList, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.comboBoxComPort, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonExit, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.buttonUpdateStop, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.comboBoxFwImg, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelTargetFound, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 49.6124F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50.3876F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(351, 95);
            this.tableLayoutPanel1.TabIndex = 5;
            // 
            // buttonRefreshPortList
            // 
            this.buttonRefreshPortList.Location = new System.Drawing.Point(191, 3);
            this.buttonRefreshPortList.Name = "buttonRefreshPortList";
            this.buttonRefreshPortList.Size = new System.Drawing.Size(75, 23);
            this.buttonRefreshPortList.TabIndex = 6;
            this.buttonRefreshPortList.Text = "Update List";
            this.toolTip.SetToolTip(this.buttonRefreshPortList, "Update the list of serial (COM) ports \r\nthat Windows has detected.");
            this.buttonRefreshPortList.UseVisualStyleBackColor = true;
            this.buttonRefreshPortList.Click += new System.EventHandler(this.buttonRefreshPortList_Click);
            // 
            // labelTargetFound
            // 
            this.labelTargetFound.AutoSize = true;
            this.labelTargetFound.Location = new System.Drawing.Point(272, 0);
            this.labelTargetFound.Name = "labelTargetFound";
            this.labelTargetFound.Padding = new System.Windows.Forms.Padding(1);
            this.labelTargetFound.Size = new System.Drawing.Size(76, 15);
            this.labelTargetFound.TabIndex = 5;
            this.labelTargetFound.Text = "Target Found!";
            this.labelTargetFound.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelTargetFound.Visible = false;
            // 
            // timerTimeout
            // 
            this.timerTimeout.Interval = 5000;
            this.timerTimeout.Tick += new System.EventHandler(this.timerTimeout_Tick);
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "img";
            this.openFileDialog.FileName = "avr-isp500";
            this.openFileDialog.Filter = "Firmware image files (*.img)|*.img|All files (*.*)|*.*";
            // 
            // UpdateDialog
            // 
            this.AcceptButton = this.buttonUpdateStop;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonExit;
            this.ClientSize = new System.Drawing.Size(351, 118);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.progressBar);
            this.Name = "UpdateDialog";
            this.Text = "Talleza AVR-ISP500 firmware update";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.UpdateDialog_FormClosed);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Button buttonUpdateStop;
		private System.Windows.Forms.Button buttonExit;
		private System.Windows.Forms.ComboBox comboBoxFwImg;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.IO.Ports.SerialPort serialPort;
		private System.Windows.Forms.ComboBox comboBoxComPort;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.Label labelTargetFound;
		private System.Windows.Forms.Button buttonRefreshPortList;
		private System.Windows.Forms.Timer timerTimeout;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
	}
}
