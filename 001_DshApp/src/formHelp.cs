/*
 * Shows an about box whose caption and labels follow formMain's language setting. The top line
 * holds a serial number fetched through a native call, and the two rows give the last-write time
 * of the converter executable and the driver DLL in formMain.fm.BASE_DIR. All text is filled in
 * formHelp_Load after the designer layout; OK only closes the form.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DshApp {
	public class formHelp : Form
	{
		const string CAPTION_E = "DSHConverter Program";
		const string CAPTION_J = "DSHConverterプログラム";

		const string CONVERTER_NAME = "DSHConverter.exe";
		const string DRIVER_NAME = "dshdr2_conv.dll";

		#region コンストラクタ
		public formHelp() {
			InitializeComponent();
		}

		private void formHelp_Load(object sender, EventArgs e) {
			formMain.set_icon(this);

			// キャプションの設定
			string caption;
			// Any value other than ENGLISH_LANG gets the Japanese caption and labels.
			int lang = formMain.get_language();
			if(lang == formLog.ENGLISH_LANG){
				caption = CAPTION_E;
			} else {
				caption = CAPTION_J;
			}
			this.Text = caption;
			
			this.Left = 400;
			this.Top = 100;

			//シリアル番号は、API経由で取得
			IntPtr strp = Marshal.AllocCoTaskMem(512);
			// The native call writes an ANSI string into the 512-byte unmanaged buffer, and the
			// text is copied to a managed string before the buffer is freed, so these three lines
			// must stay in this order.
			HSMS.D_GetSerialNo(strp);
			txtVersion.Text = " " + Marshal.PtrToStringAnsi(strp);
			Marshal.FreeCoTaskMem(strp);

			labService.Text = CONVERTER_NAME;
			labDshdr2.Text = DRIVER_NAME;
			if(lang == formLog.ENGLISH_LANG) {
				t_service.Text = "Created Time " + get_time_stamp(formMain.fm.BASE_DIR, CONVERTER_NAME);
				t_dshdr2.Text = "Created Time " + get_time_stamp(formMain.fm.BASE_DIR, DRIVER_NAME);
			} else {
				t_service.Text = "生成日時 " + get_time_stamp(formMain.fm.BASE_DIR, CONVERTER_NAME);
				t_dshdr2.Text = "生成日時 " + get_time_stamp(formMain.fm.BASE_DIR, DRIVER_NAME);
			}
			// Clearing the selection stops the read-only boxes from showing highlighted text, and
			// focus goes to OK.
			t_service.Select(0, 0);
			t_dshdr2.Select(0, 0);
			btnOK.Focus();
		}


		/// <summary>
		/// 指定された ファイルの生成日時を文字列として返す
		/// </summary>
		/// <param name="dir">ディレクトリ名</param>
		/// <param name="fname">ファイル名</param>
		/// <returns></returns>
		private string get_time_stamp(string dir, string fname) {
			// A missing file returns " : N/A" after the label prefix; an existing one gives its
			// last-write time in the current culture's default format.
			string path = dir + @"\" + fname;
			if(System.IO.File.Exists(path)) {
				DateTime dt = System.IO.File.GetLastWriteTime(path);
				return dt.ToString();
			} else {
				return " : N/A";
			}
		}


		private void btnOK_Click(object sender, EventArgs e) {
			Close();
		}
		#endregion

		#region Designer
		#region メソッド
		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region コンポーネント デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(formHelp));
			this.labService = new System.Windows.Forms.Label();
			this.t_service = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.t_dshdr2 = new System.Windows.Forms.TextBox();
			this.labDshdr2 = new System.Windows.Forms.Label();
			this.txtVersion = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// labService
			// 
			this.labService.AutoSize = true;
			this.labService.Location = new System.Drawing.Point(12, 34);
			this.labService.Name = "labService";
			this.labService.Size = new System.Drawing.Size(106, 12);
			this.labService.TabIndex = 0;
			this.labService.Text = "DSHConverter.exe　";
			// 
			// t_service
			// 
			this.t_service.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.t_service.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.t_service.Location = new System.Drawing.Point(145, 34);
			this.t_service.Name = "t_service";
			this.t_service.ReadOnly = true;
			this.t_service.Size = new System.Drawing.Size(200, 12);
			this.t_service.TabIndex = 2;
			this.t_service.Text = "bbbb";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(159, 128);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(60, 23);
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// textBox1
			// 
			this.textBox1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox1.Location = new System.Drawing.Point(89, 93);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(212, 31);
			this.textBox1.TabIndex = 4;
			this.textBox1.Text = "(c) 2015 - 2017 Sample Works Ltd.\r\nAll Rights reserved.";
			this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// t_dshdr2
			// 
			this.t_dshdr2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.t_dshdr2.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.t_dshdr2.Location = new System.Drawing.Point(145, 52);
			this.t_dshdr2.Name = "t_dshdr2";
			this.t_dshdr2.ReadOnly = true;
			this.t_dshdr2.Size = new System.Drawing.Size(200, 12);
			this.t_dshdr2.TabIndex = 7;
			this.t_dshdr2.Text = "bbbb";
			// 
			// labDshdr2
			// 
			this.labDshdr2.AutoSize = true;
			this.labDshdr2.Location = new System.Drawing.Point(12, 52);
			this.labDshdr2.Name = "labDshdr2";
			this.labDshdr2.Size = new System.Drawing.Size(81, 12);
			this.labDshdr2.TabIndex = 5;
			this.labDshdr2.Text = "dshdr2_conv.dll";
			// 
			// txtVersion
			// 
			this.txtVersion.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.txtVersion.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtVersion.Location = new System.Drawing.Point(14, 3);
			this.txtVersion.Name = "txtVersion";
			this.txtVersion.ReadOnly = true;
			this.txtVersion.Size = new System.Drawing.Size(354, 12);
			this.txtVersion.TabIndex = 19;
			this.txtVersion.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// formHelp
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.ClientSize = new System.Drawing.Size(379, 157);
			this.Controls.Add(this.txtVersion);
			this.Controls.Add(this.t_dshdr2);
			this.Controls.Add(this.labDshdr2);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.t_service);
			this.Controls.Add(this.labService);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "formHelp";
			this.Text = "DSH SECS/HSMS Converter-V3.0 ";
			this.Load += new System.EventHandler(this.formHelp_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		private System.Windows.Forms.Label labService;
		private System.Windows.Forms.TextBox t_service;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.TextBox t_dshdr2;
		private System.Windows.Forms.Label labDshdr2;
		private System.Windows.Forms.TextBox txtVersion;

		#endregion
		#endregion

		#region メンバ変数
		private System.ComponentModel.IContainer components;
		#endregion
		#endregion

	}
}
