/*
 * Shows four pending-message counts: HSMS receive, HSMS send, SECS receive and SECS send. On load
 * it takes the main form from the static formMain.fm, places itself just under that window and
 * starts a 500 ms timer. Each tick asks HSMS.DSH_GetListCount for the counts and rewrites the text
 * box. On closing it stops the timer and calls formMain.formRScount_closed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DshApp
{
	public class formRScount : System.Windows.Forms.Form
	{
		private formMain fm;

		private System.Windows.Forms.TextBox txtListCount;
		private System.Windows.Forms.Timer timer_list;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;

		public formRScount()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}
		//*************************************************************
		//*  Function Name   : formRScount_Load()
		//*  Decription      : form_load
		//*************************************************************
		private void formRScount_Load(object sender, System.EventArgs e) 
		{
			// formMain.fm must already be set when this form loads. The position is copied from
			// the main window only once.
			fm = formMain.fm;
			this.Left =	fm.Left;
			// Left matches the main window, and Top is the main window's bottom edge.
			this.Top = fm.Top + fm.Height;

			timer_list.Interval = 500;
			timer_list.Enabled = true;
		}
		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.txtListCount = new System.Windows.Forms.TextBox();
			this.timer_list = new System.Windows.Forms.Timer(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// txtListCount
			// 
			this.txtListCount.Font = new System.Drawing.Font("ＭＳ 明朝", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.txtListCount.Location = new System.Drawing.Point(1, 34);
			this.txtListCount.Multiline = true;
			this.txtListCount.Name = "txtListCount";
			this.txtListCount.Size = new System.Drawing.Size(210, 101);
			this.txtListCount.TabIndex = 19;
			// 
			// timer_list
			// 
			this.timer_list.Interval = 500;
			this.timer_list.Tick += new System.EventHandler(this.timer_list_Tick);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(4, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(139, 12);
			this.label1.TabIndex = 20;
			this.label1.Text = "送受信処理待機ﾒｯｾｰｼﾞ数";
			// 
			// formRScount
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(214, 134);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtListCount);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "formRScount";
			this.Text = "未処理送受信ﾒｯｾｰｼﾞ数表示";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.formRScount_FormClosing);
			this.Load += new System.EventHandler(this.formRScount_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private void formRScount_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// The timer is stopped first, so no further tick reads HSMS or writes to the closing
			// form.
			this.timer_list.Enabled = false;
			this.fm.formRScount_closed();
		}

		private void timer_list_Tick(object sender, System.EventArgs e)
		{
			int hsmsRCV = 0;
			int hsmsSND = 0;
			int secsRCV = 0;
			int secsSND = 0;
			// The counters are filled by reference and start at zero.
			HSMS.DSH_GetListCount(ref hsmsRCV, ref hsmsSND, ref secsRCV, ref secsSND);
			string str;
			str = "HSMS 受信未処理ﾒｯｾｰｼﾞ数 = " + hsmsRCV.ToString()
				+ "\r\n" + "HSMS 送信未処理ﾒｯｾｰｼﾞ数 = " + hsmsSND.ToString()
				+ "\r\n" + "SECS 受信未処理ﾒｯｾｰｼﾞ数 = " + secsRCV.ToString()
				+ "\r\n" + "SECS 送信未処理ﾒｯｾｰｼﾞ数 = " + secsSND.ToString();

			// Clearing before appending makes each tick replace the text instead of adding to it.
			this.txtListCount.Clear();
			this.txtListCount.AppendText("\r\n");
			this.txtListCount.AppendText(str);
		}
	}
}
