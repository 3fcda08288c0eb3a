namespace dshdr2Sample
{
    partial class formMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnStartDriver = new System.Windows.Forms.Button();
            this.btnStartPort = new System.Windows.Forms.Button();
            this.btnStartDevice = new System.Windows.Forms.Button();
            this.btnS1F13 = new System.Windows.Forms.Button();
            this.btnS6F11 = new System.Windows.Forms.Button();
            this.btnErase = new System.Windows.Forms.Button();
            this.btnPollDevice = new System.Windows.Forms.Button();
            this.btnStopDevice = new System.Windows.Forms.Button();
            this.btnStopPort = new System.Windows.Forms.Button();
            this.btnStopDriver = new System.Windows.Forms.Button();
            this.btnS2F31 = new System.Windows.Forms.Button();
            this.btnS5F1 = new System.Windows.Forms.Button();
            this.cbPort = new System.Windows.Forms.ComboBox();
            this.cbDevice = new System.Windows.Forms.ComboBox();
            this.btnGetSerialNo = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.btnAutoPoll = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.btnGetFreeTRID = new System.Windows.Forms.Button();
            this.cbLog = new System.Windows.Forms.ComboBox();
            this.btnStatus = new System.Windows.Forms.Button();
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.ready_lamp = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.timer3 = new System.Windows.Forms.Timer(this.components);
            this.cbS6F11 = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.cbS6F11Count = new System.Windows.Forms.ComboBox();
            this.txtCount = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.btn64K = new System.Windows.Forms.Button();
            this.cbAn = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnStartDriver
            // 
            this.btnStartDriver.Location = new System.Drawing.Point(12, 19);
            this.btnStartDriver.Name = "btnStartDriver";
            this.btnStartDriver.Size = new System.Drawing.Size(109, 26);
            this.btnStartDriver.TabIndex = 0;
            this.btnStartDriver.Text = "D_StartDriver";
            this.btnStartDriver.UseVisualStyleBackColor = true;
            this.btnStartDriver.Click += new System.EventHandler(this.btnStartDriver_Click);
            // 
            // btnStartPort
            // 
            this.btnStartPort.Location = new System.Drawing.Point(12, 51);
            this.btnStartPort.Name = "btnStartPort";
            this.btnStartPort.Size = new System.Drawing.Size(109, 26);
            this.btnStartPort.TabIndex = 1;
            this.btnStartPort.Text = "D_StartPort";
            this.btnStartPort.UseVisualStyleBackColor = true;
            this.btnStartPort.Click += new System.EventHandler(this.btnStartPort_Click);
            // 
            // btnStartDevice
            // 
            this.btnStartDevice.Location = new System.Drawing.Point(12, 83);
            this.btnStartDevice.Name = "btnStartDevice";
            this.btnStartDevice.Size = new System.Drawing.Size(109, 26);
            this.btnStartDevice.TabIndex = 2;
            this.btnStartDevice.Text = "D_StartDevice";
            this.btnStartDevice.UseVisualStyleBackColor = true;
            this.btnStartDevice.Click += new System.EventHandler(this.btnStartDevice_Click);
            // 
            // btnS1F13
            // 
            this.btnS1F13.Location = new System.Drawing.Point(14, 137);
            this.btnS1F13.Name = "btnS1F13";
            this.btnS1F13.Size = new System.Drawing.Size(109, 22);
            this.btnS1F13.TabIndex = 3;
            this.btnS1F13.Text = "Send S1F13";
            this.btnS1F13.UseVisualStyleBackColor = true;
            this.btnS1F13.Click += new System.EventHandler(this.btnS1F13_Click);
            // 
            // btnS6F11
            // 
            this.btnS6F11.Location = new System.Drawing.Point(12, 225);
            this.btnS6F11.Name = "btnS6F11";
            this.btnS6F11.Size = new System.Drawing.Size(109, 26);
            this.btnS6F11.TabIndex = 5;
            this.btnS6F11.Text = "Send_S6F11";
            this.btnS6F11.UseVisualStyleBackColor = true;
            this.btnS6F11.Click += new System.EventHandler(this.btnS6F11_Click);
            // 
            // btnErase
            // 
            this.btnErase.Location = new System.Drawing.Point(454, 423);
            this.btnErase.Name = "btnErase";
            this.btnErase.Size = new System.Drawing.Size(109, 26);
            this.btnErase.TabIndex = 9;
            this.btnErase.Text = "ログ画面の消去";
            this.btnErase.UseVisualStyleBackColor = true;
            this.btnErase.Click += new System.EventHandler(this.btnErase_Click);
            // 
            // btnPollDevice
            // 
            this.btnPollDevice.Location = new System.Drawing.Point(228, 130);
            this.btnPollDevice.Name = "btnPollDevice";
            this.btnPollDevice.Size = new System.Drawing.Size(109, 22);
            this.btnPollDevice.TabIndex = 8;
            this.btnPollDevice.Text = "D_PollDevice";
            this.btnPollDevice.UseVisualStyleBackColor = true;
            this.btnPollDevice.Click += new System.EventHandler(this.btnPollDevice_Click);
            // 
            // btnStopDevice
            // 
            this.btnStopDevice.Location = new System.Drawing.Point(228, 84);
            this.btnStopDevice.Name = "btnStopDevice";
            this.btnStopDevice.Size = new System.Drawing.Size(109, 26);
            this.btnStopDevice.TabIndex = 7;
            this.btnStopDevice.Text = "D_StopDevice";
            this.btnStopDevice.UseVisualStyleBackColor = true;
            this.btnStopDevice.Click += new System.EventHandler(this.btnStopDevice_Click);
            // 
            // btnStopPort
            // 
            this.btnStopPort.Location = new System.Drawing.Point(228, 52);
            this.btnStopPort.Name = "btnStopPort";
            this.btnStopPort.Size = new System.Drawing.Size(109, 26);
            this.btnStopPort.TabIndex = 6;
            this.btnStopPort.Text = "D_StopPort";
            this.btnStopPort.UseVisualStyleBackColor = true;
            this.btnStopPort.Click += new System.EventHandler(this.btnStopPort_Click);
            // 
            // btnStopDriver
            // 
            this.btnStopDriver.Location = new System.Drawing.Point(228, 20);
            this.btnStopDriver.Name = "btnStopDriver";
            this.btnStopDriver.Size = new System.Drawing.Size(109, 26);
            this.btnStopDriver.TabIndex = 5;
            this.btnStopDriver.Text = "D_StopDriver";
            this.btnStopDriver.UseVisualStyleBackColor = true;
            this.btnStopDriver.Click += new System.EventHandler(this.btnStopDriver_Click);
            // 
            // btnS2F31
            // 
            this.btnS2F31.Location = new System.Drawing.Point(12, 165);
            this.btnS2F31.Name = "btnS2F31";
            this.btnS2F31.Size = new System.Drawing.Size(109, 26);
            this.btnS2F31.TabIndex = 6;
            this.btnS2F31.Text = "SendS2F31";
            this.btnS2F31.UseVisualStyleBackColor = true;
            this.btnS2F31.Click += new System.EventHandler(this.btnS2F31_Click);
            // 
            // btnS5F1
            // 
            this.btnS5F1.Location = new System.Drawing.Point(12, 197);
            this.btnS5F1.Name = "btnS5F1";
            this.btnS5F1.Size = new System.Drawing.Size(109, 22);
            this.btnS5F1.TabIndex = 4;
            this.btnS5F1.Text = "Send S5F1";
            this.btnS5F1.UseVisualStyleBackColor = true;
            this.btnS5F1.Click += new System.EventHandler(this.btnS5F1_Click);
            // 
            // cbPort
            // 
            this.cbPort.FormattingEnabled = true;
            this.cbPort.Location = new System.Drawing.Point(133, 53);
            this.cbPort.Name = "cbPort";
            this.cbPort.Size = new System.Drawing.Size(83, 20);
            this.cbPort.TabIndex = 12;
            // 
            // cbDevice
            // 
            this.cbDevice.FormattingEnabled = true;
            this.cbDevice.Location = new System.Drawing.Point(133, 87);
            this.cbDevice.Name = "cbDevice";
            this.cbDevice.Size = new System.Drawing.Size(83, 20);
            this.cbDevice.TabIndex = 13;
            // 
            // btnGetSerialNo
            // 
            this.btnGetSerialNo.Location = new System.Drawing.Point(228, 329);
            this.btnGetSerialNo.Name = "btnGetSerialNo";
            this.btnGetSerialNo.Size = new System.Drawing.Size(109, 26);
            this.btnGetSerialNo.TabIndex = 14;
            this.btnGetSerialNo.Text = "D_GetSerialNo";
            this.btnGetSerialNo.UseVisualStyleBackColor = true;
            this.btnGetSerialNo.Click += new System.EventHandler(this.btnGetSerialNo_Click);
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(781, 423);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(88, 26);
            this.btnExit.TabIndex = 15;
            this.btnExit.Text = "終了";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // txtLog
            // 
            this.txtLog.AcceptsReturn = true;
            this.txtLog.Font = new System.Drawing.Font("ＭＳ 明朝", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.txtLog.Location = new System.Drawing.Point(343, 13);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLog.Size = new System.Drawing.Size(563, 404);
            this.txtLog.TabIndex = 16;
            this.txtLog.WordWrap = false;
            // 
            // btnAutoPoll
            // 
            this.btnAutoPoll.Location = new System.Drawing.Point(228, 169);
            this.btnAutoPoll.Name = "btnAutoPoll";
            this.btnAutoPoll.Size = new System.Drawing.Size(109, 22);
            this.btnAutoPoll.TabIndex = 17;
            this.btnAutoPoll.Text = "Start Poll";
            this.btnAutoPoll.UseVisualStyleBackColor = true;
            this.btnAutoPoll.Click += new System.EventHandler(this.btnAutoPoll_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 2;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // btnGetFreeTRID
            // 
            this.btnGetFreeTRID.Location = new System.Drawing.Point(228, 297);
            this.btnGetFreeTRID.Name = "btnGetFreeTRID";
            this.btnGetFreeTRID.Size = new System.Drawing.Size(109, 26);
            this.btnGetFreeTRID.TabIndex = 18;
            this.btnGetFreeTRID.Text = "空きTRID数";
            this.btnGetFreeTRID.UseVisualStyleBackColor = true;
            this.btnGetFreeTRID.Click += new System.EventHandler(this.btnGetFreeTRID_Click);
            // 
            // cbLog
            // 
            this.cbLog.FormattingEnabled = true;
            this.cbLog.Items.AddRange(new object[] {
            "ﾒｯｾｰｼﾞ詳細表示しない",
            "ﾒｯｾｰｼﾞ詳細表示する"});
            this.cbLog.Location = new System.Drawing.Point(199, 223);
            this.cbLog.Name = "cbLog";
            this.cbLog.Size = new System.Drawing.Size(137, 20);
            this.cbLog.TabIndex = 19;
            // 
            // btnStatus
            // 
            this.btnStatus.Location = new System.Drawing.Point(227, 265);
            this.btnStatus.Name = "btnStatus";
            this.btnStatus.Size = new System.Drawing.Size(109, 26);
            this.btnStatus.TabIndex = 41;
            this.btnStatus.Text = "D_CheckReady";
            this.btnStatus.UseVisualStyleBackColor = true;
            this.btnStatus.Click += new System.EventHandler(this.btnStatus_Click);
            // 
            // timer2
            // 
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // ready_lamp
            // 
            this.ready_lamp.BackColor = System.Drawing.Color.Black;
            this.ready_lamp.Location = new System.Drawing.Point(199, 26);
            this.ready_lamp.Name = "ready_lamp";
            this.ready_lamp.Size = new System.Drawing.Size(17, 14);
            this.ready_lamp.TabIndex = 42;
            this.ready_lamp.UseVisualStyleBackColor = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(131, 28);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(60, 12);
            this.label1.TabIndex = 43;
            this.label1.Text = "HSMS状態";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 298);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(109, 26);
            this.button1.TabIndex = 44;
            this.button1.Text = "S6F11 連続送信";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // timer3
            // 
            this.timer3.Interval = 10;
            this.timer3.Tick += new System.EventHandler(this.timer3_Tick);
            // 
            // cbS6F11
            // 
            this.cbS6F11.FormattingEnabled = true;
            this.cbS6F11.Items.AddRange(new object[] {
            "   5 sec",
            "   3 sec",
            "   2 sec",
            "   1 sec",
            "500 ms",
            "200 ms",
            "100 ms",
            " 50  ms",
            " 10  ms"});
            this.cbS6F11.Location = new System.Drawing.Point(93, 329);
            this.cbS6F11.Name = "cbS6F11";
            this.cbS6F11.Size = new System.Drawing.Size(88, 20);
            this.cbS6F11.TabIndex = 45;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 337);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(76, 12);
            this.label2.TabIndex = 46;
            this.label2.Text = "送信周期(ms)";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(10, 363);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(77, 12);
            this.label3.TabIndex = 47;
            this.label3.Text = "送信回数選択";
            // 
            // cbS6F11Count
            // 
            this.cbS6F11Count.FormattingEnabled = true;
            this.cbS6F11Count.Items.AddRange(new object[] {
            "10",
            "50",
            "100",
            "200",
            "300",
            "400",
            "500",
            "600",
            "700",
            "800",
            "900",
            "1000",
            "2000",
            "5000",
            "7000",
            "10000",
            "20000",
            "20000",
            "50000"});
            this.cbS6F11Count.Location = new System.Drawing.Point(93, 355);
            this.cbS6F11Count.Name = "cbS6F11Count";
            this.cbS6F11Count.Size = new System.Drawing.Size(88, 20);
            this.cbS6F11Count.TabIndex = 48;
            this.cbS6F11Count.SelectedIndexChanged += new System.EventHandler(this.cbS6F11Count_SelectedIndexChanged);
            // 
            // txtCount
            // 
            this.txtCount.Location = new System.Drawing.Point(92, 381);
            this.txtCount.Name = "txtCount";
            this.txtCount.Size = new System.Drawing.Size(89, 19);
            this.txtCount.TabIndex = 49;
            this.txtCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 384);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(65, 12);
            this.label4.TabIndex = 50;
            this.label4.Text = "送信済回数";
            // 
            // btn64K
            // 
            this.btn64K.Location = new System.Drawing.Point(228, 377);
            this.btn64K.Name = "btn64K";
            this.btn64K.Size = new System.Drawing.Size(109, 26);
            this.btn64K.TabIndex = 51;
            this.btn64K.Text = "S6F11 (BULK)";
            this.btn64K.UseVisualStyleBackColor = true;
            this.btn64K.Click += new System.EventHandler(this.btn64K_Click);
            // 
            // cbAn
            // 
            this.cbAn.FormattingEnabled = true;
            this.cbAn.Items.AddRange(new object[] {
            "16384",
            "32768",
            "65536",
            "131072",
            "262144",
            "524288",
            "1048576"});
            this.cbAn.Location = new System.Drawing.Point(234, 409);
            this.cbAn.Name = "cbAn";
            this.cbAn.Size = new System.Drawing.Size(102, 20);
            this.cbAn.TabIndex = 52;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(165, 414);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(63, 12);
            this.label5.TabIndex = 53;
            this.label5.Text = "A[n]文字数";
            // 
            // formMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(913, 459);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.cbAn);
            this.Controls.Add(this.btn64K);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtCount);
            this.Controls.Add(this.cbS6F11Count);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbS6F11);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ready_lamp);
            this.Controls.Add(this.btnStatus);
            this.Controls.Add(this.cbLog);
            this.Controls.Add(this.btnGetFreeTRID);
            this.Controls.Add(this.btnAutoPoll);
            this.Controls.Add(this.txtLog);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnGetSerialNo);
            this.Controls.Add(this.cbDevice);
            this.Controls.Add(this.cbPort);
            this.Controls.Add(this.btnS5F1);
            this.Controls.Add(this.btnS2F31);
            this.Controls.Add(this.btnErase);
            this.Controls.Add(this.btnPollDevice);
            this.Controls.Add(this.btnStopDevice);
            this.Controls.Add(this.btnStopPort);
            this.Controls.Add(this.btnStopDriver);
            this.Controls.Add(this.btnS6F11);
            this.Controls.Add(this.btnS1F13);
            this.Controls.Add(this.btnStartDevice);
            this.Controls.Add(this.btnStartPort);
            this.Controls.Add(this.btnStartDriver);
            this.Name = "formMain";
            this.Text = ".Net c#2008 DSHDR2 HSMS-SS通信ﾄﾞﾗｲﾊﾞｰ\u3000ﾌﾟﾛｸﾞﾗﾑｻﾝﾌﾟﾙ";
            this.Load += new System.EventHandler(this.formMain_Load);
            this.ResizeEnd += new System.EventHandler(this.formMain_ResizeEnd);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnStartDriver;
        private System.Windows.Forms.Button btnStartPort;
        private System.Windows.Forms.Button btnStartDevice;
        private System.Windows.Forms.Button btnS1F13;
        private System.Windows.Forms.Button btnS6F11;
        private System.Windows.Forms.Button btnErase;
        private System.Windows.Forms.Button btnPollDevice;
        private System.Windows.Forms.Button btnStopDevice;
        private System.Windows.Forms.Button btnStopPort;
        private System.Windows.Forms.Button btnStopDriver;
        private System.Windows.Forms.Button btnS2F31;
        private System.Windows.Forms.Button btnS5F1;
        private System.Windows.Forms.ComboBox cbPort;
        private System.Windows.Forms.ComboBox cbDevice;
        private System.Windows.Forms.Button btnGetSerialNo;
        private System.Windows.Forms.Button btnExit;
        internal System.Windows.Forms.TextBox txtLog;
        private System.Windows.Forms.Button btnAutoPoll;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Button btnGetFreeTRID;
        private System.Windows.Forms.ComboBox cbLog;
        private System.Windows.Forms.Button btnStatus;
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.Button ready_lamp;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Timer timer3;
        private System.Windows.Forms.ComboBox cbS6F11;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cbS6F11Count;
        private System.Windows.Forms.TextBox txtCount;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btn64K;
        private System.Windows.Forms.ComboBox cbAn;
        private System.Windows.Forms.Label label5;
    }
}
