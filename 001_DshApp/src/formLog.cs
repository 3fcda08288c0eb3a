/*
 * Collects log text sent as window messages, shows it in a scrolling text box and appends every
 * entry to a per-day file under ..\log. Any thread calls log(), which sends WM_logMain to the
 * handle given to init_log. WndProc decides on display from the message kind and formMain's log
 * flag, while the file write happens regardless. Each message first runs change_file_name, which
 * switches files when the date changes and, on a month change, deletes the files from two months
 * earlier on a background thread.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using DshFormLib;

namespace DshApp {
	public class formLog : System.Windows.Forms.Form {
		#region フィールド
		/// <summary>
		/// Static copy of the displayed lines, used to rebuild txtLog when trimming; display_log
		/// and btnErase_Click keep it in step with txtLog.
		/// </summary>
		public static ListBox LogList = new ListBox();
		private static int log_count = 0;

		private object syncObject = new object();
		private static object syncObjectLog = new object();

		public static int dbg = 1;				//normal mode
		public static int dbg_N = 0;	//normal log mode

		/// <summary>
		/// 0 before load and after close, 1 after formLog_Load; only 2 lets the form close.
		/// </summary>
		public int tag = 0;

		/// <summary>
		/// Layout distances measured in formLog_Load; formLog_Resize keeps them constant so the
		/// text box stretches and the bottom row follows the lower edge.
		/// </summary>
		private int org_h;
		private int org_w;
		private int ofs_T;
		private int ofs_L;
		private int td_H;			//form.height - txtLog.height
		private int bd_H;			//form.height - btnErase.y
		private int td_W;			//form.width - txtLog.width

		public int LANGUAGE;
		private StreamWriter strm;
		private string log_file = "";
		private string str_today = "";
		private DateTime log_file_time;
		private int[] m_day_list = new int[] { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
		private string TIME_FORMAT = "yy-MM-dd HH:mm:ss.ff";
		private Thread thread_delete = null;
		/// <summary>
		/// Static handle set by init_log that log() sends to; it is IntPtr.Zero until init_log
		/// runs.
		/// </summary>
		private static IntPtr h = IntPtr.Zero;

		public int[,,] load_stw = {
			{{1,3,17}},
			{{2,15,13}},
		};
		public TWP_CTBLK_MSG[] load_ctblk;

		public struct TWP_CTBLK_MSG {
			public int stw;
			public int s;
			public int f;
		}
		#endregion

		#region フォームロード
		public formLog() {
			InitializeComponent();
		}

		private void make_log_file_name(out string buff, DateTime dt) {
			// The name is the head, the date as yyyy-MM-dd and .log, relative to the working
			// directory; delete_file_thread rebuilds the same pattern by hand.
			buff = LogNameHead + dt.ToString("yyyy-MM-dd") + ".log";
		}

		const string LogDirName = @"..\log";
		const string LogNameHead = @"..\log\DSHConverter-";
		private void set_caption() {

			//言語選択
			LANGUAGE = formMain.get_language();

			// Both branches rebuild the combo so index 0 pauses and index 1 resumes, which
			// display_log relies on.
			if(LANGUAGE == JAPANESE_LANG) {
				// 日本語
				btnErase.Text = "画面消去";
				label6.Text = "表示停止";
				cbLogOnOff.Items.Clear();
				cbLogOnOff.Items.Add("停止");
				cbLogOnOff.Items.Add("解除");
				cbLogOnOff.SelectedIndex = 0;
				btnResetFile.Text = "ﾛｸﾞﾌｧｲﾙを消去";
			} else {
				// それ以外 --> 英語
				btnErase.Text = "Erase Display";
				label6.Text = "   Display";
				cbLogOnOff.Items.Clear();
				cbLogOnOff.Items.Add("Pause");
				cbLogOnOff.Items.Add("Resume");
				cbLogOnOff.SelectedIndex = 0;
				btnResetFile.Text = "Erase File";
			}

		}

		private void change_file_name() {
			DateTime newDt = DateTime.Today;
			// Only the calendar date is compared, so within one day this returns at once.
			if(newDt.Year == log_file_time.Year && newDt.Month == log_file_time.Month && newDt.Day == log_file_time.Day) {
				return;
			}
			int mm = log_file_time.Month;
			int yy = log_file_time.Year;
			strm.Close();
			log_file_time = newDt;
			make_log_file_name(out log_file, newDt);
			// new StreamWriter(path) creates or overwrites, so a file already present for the new
			// day is truncated.
			strm = new StreamWriter(log_file);

			// yy and mm were read before log_file_time was replaced, so they hold the previous
			// file's month.
			if(newDt.Year != yy || newDt.Month != mm) {
				//ログの月が変わったときは2ヶ月前の１日分を削除する．
				thread_delete = new Thread(new ThreadStart(delete_file_thread));
				thread_delete.Start();
			}
		}

		private void delete_file_thread() {
			DateTime buf = log_file_time;
			int yy = buf.Year;
			int mm = buf.Month;

			// Example: a new file in month 1 gives mm = -1, wrapped to 11 of the previous year, so
			// November's files are removed; m_day_list bounds the day loop, with February set to
			// 29 when the year divides by 4.
			mm -= 2;
			if(mm <= 0) {
				mm += 12;
				yy--;
			}
			m_day_list[1] = 28;			//２月日数設定
			if(yy % 4 == 0) {
				m_day_list[1] = 29;
			}

			//Del Log Files 
			for(int i = 1; i <= m_day_list[mm - 1]; i++) {
				string strPath = LogNameHead + yy.ToString("0000") + "-" + mm.ToString("00") + "-" + i.ToString("00") + ".log";
				if(System.IO.File.Exists(strPath)) {
					System.IO.File.Delete(strPath);
				}
			}
		}

		private void check_log_directory() {
			if(!System.IO.Directory.Exists(LogDirName)) {
				System.IO.Directory.CreateDirectory(LogDirName);
			}
		}

		private void formLog_Load(object sender, EventArgs e) {

			if(!formMain.fm.VISIBLE_LOG) {
				this.Opacity = 0f;		//表示なし
			} else {
				this.Opacity = 1f;
			}

			set_caption();
			formMain.set_icon(this);

			//座標位置の固定(ログの窓は伸ばす)
			this.Left = formMain.fm.Left + fm.Width;
			this.Top = 0;

			// Measured from the designer layout before the border becomes sizable; tag is set to 1
			// only afterwards, so formLog_Resize does nothing until these exist.
			org_h = this.Height;
			org_w = this.Width;
			ofs_T = txtLog.Location.Y;
			ofs_L = txtLog.Location.X;
			td_H = this.Height - txtLog.Height;
			td_W = this.Width - txtLog.Width;
			bd_H = this.Height - btnErase.Top;		//Control_Downmargine : "btnErase.Top"

			txtLog.Clear();
			// Index 1 enables display in display_log.
			cbLogOnOff.SelectedIndex = 1;			//Default = 表示

			//LogDirの存在確認
			check_log_directory();

			//今日の年月日のログファイル名生成
			log_file_time = DateTime.Today;
			make_log_file_name(out str_today, log_file_time);
			log_file = str_today;

			//存在していれば、追加、なければ上書きモードで開く ----->
			if(File.Exists(log_file)) {
				strm = new StreamWriter(log_file, true);		//追加モード
			} else {
				strm = new StreamWriter(log_file);				//新規作成モード
			}

			this.FormBorderStyle = FormBorderStyle.Sizable;

			tag = 1;
		}

		private void formLog_FormClosing(object sender, FormClosingEventArgs e) {
			// Closing is refused unless tag was set to 2 beforehand; the stream is closed only on
			// that path.
			if(tag != 2) {
				e.Cancel = true;
				return;
			}
			MessageBox.Show("formLog closing", "error");
			strm.Close();
			tag = 0;
		}

		private void formLog_Resize(object sender, EventArgs e) {
			if(tag == 0) {
				return;
			}
			// Example: if the form grows 100 pixels taller, txtLog grows 100 and the bottom row
			// moves down 100.
			txtLog.Height = this.Height - td_H;
			txtLog.Width = this.Width - td_W - 6;
			btnErase.Top = this.Height - bd_H;
			label6.Top = this.Height - bd_H + 3;
			cbLogOnOff.Top = this.Height - bd_H;
			labCount.Top = this.Height - bd_H + 3;
			btnResetFile.Top = this.Height - bd_H;
		}
		#endregion

		#region メッセージ処理
		[System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
		protected override void WndProc(ref Message m) {
			IntPtr pt;
			string buffer;
			string preStr;
			int log_mode;
			bool outFlag;
			DateTime dt;

			//ログメッセージ受信
			switch(m.Msg) {
				case wm_msg.WM_logMain:
					//WM_USER+4(0xbbc):Message(0xbb8)+ Data Kind
					//---Data analysis
					pt = m.WParam;
					buffer = Marshal.PtrToStringAnsi(pt);
					dt = DateTime.Now;
					preStr = "";
					// LParam carries the kind passed to log(): kind 0 is always displayed, kind 2
					// only when the flag is 2, other positive kinds only when the flag is not 0.
					log_mode = (int)m.LParam;
					outFlag = true;
					if(log_mode == 2 && formMain.fm.get_msg_log_flag() != 2) {
						outFlag = false;		//通常ログならパスする。TCPテキストログとリセット表示だけならログ表示する
					} else if(log_mode > 0 && formMain.fm.get_msg_log_flag() == 0) {
						outFlag = false;		//TCP/リセット表示ならパスする
					}

					if(outFlag) {
						// A bare line break gets no timestamp; this branch adds no line end, so
						// callers of log() supply their own.
						if(buffer != "\n" && buffer != "\r\n") {
							preStr = dt.ToString(TIME_FORMAT) + " ";
						}
						display_log(preStr + buffer);
					}
					// The file is written for every message, whatever the display decision.
					change_file_name();						//ファイル名の変更チェック

					if(buffer != "\n" && buffer != "\r\n") {
						preStr = dt.ToString(TIME_FORMAT) + " ";
					}
					strm.Write(preStr + buffer);
					strm.Flush();

					labCount.Text = log_count.ToString();
					break;

				case wm_msg.WM_log:		// type 1 --All
					pt = m.WParam;
					buffer = Marshal.PtrToStringAnsi(pt);
					dt = DateTime.Now;
					preStr = "";
					change_file_name();						//ファイル名の変更チェック

					if(buffer != "\n" && buffer != "\r\n") {
						preStr = dt.ToString(TIME_FORMAT) + " ";
					}
					display_log(preStr + buffer + "\r\n");
					strm.Write(preStr + buffer + "\r\n");
					strm.Flush();
					labCount.Text = log_count.ToString();
					break;

				case wm_msg.WM_log_msg:		// type 2 --LOG
					pt = m.WParam;
					buffer = Marshal.PtrToStringAnsi(pt);
					dt = DateTime.Now;
					// Every entry here is timestamped, even a bare line break.
					preStr = dt.ToString(TIME_FORMAT) + " " + buffer;
					change_file_name();						//ファイル名の変更チェック
					log_mode = formMain.fm.get_msg_log_flag();
					if(log_mode != 0) {
						bool show = true;
						// With flag 1 only text starting with PT-0 is displayed, though text
						// shorter than four characters is still shown; flag 2 shows everything.
						if(log_mode == 1 && buffer.Length >= 4) {
							string s1 = buffer.Substring(0, 4);
							if(s1 != "PT-0") {
								show = false;
							}
						}
						if(show) {
							display_log(preStr + "\r\n");
						}
					}
					strm.Write(preStr + "\r\n");
					strm.Flush();
					labCount.Text = log_count.ToString();
					break;

			}
			base.WndProc(ref m);
		}

		public void display_log(string str) {
			//ログ表示します
			if(cbLogOnOff.SelectedIndex == 1) {			//表示
				txtLog.AppendText(str);
				log_count++;
				LogList.Items.Add(str);
				// Example: the 3001st line removes the 500 oldest, leaving 2501, and txtLog is
				// refilled from LogList while hidden.
				if(LogList.Items.Count > MAX_LOG_LINE) {
					for(int i = 0; i < LOG_MARGINE; i++) {
						LogList.Items.RemoveAt(0);
					}
					txtLog.Clear();
					txtLog.Visible = false;
					int k;
					for(k = 0; k < LogList.Items.Count; k++) {
						txtLog.AppendText(LogList.Items[k].ToString());
					}
					txtLog.Visible = true;
				}
			}
		}

		private void btnErase_Click(object sender, EventArgs e) {
			txtLog.Clear();
			LogList.Items.Clear();
		}

		public const int JAPANESE_LANG = 0;
		public const int ENGLISH_LANG = 1;
		const int MAX_LOG_LINE = 3000;
		const int LOG_MARGINE = 500;

		private void btnResetFile_Click(object sender, EventArgs e) {
			bool retv;
			if(LANGUAGE == ENGLISH_LANG) {
				retv = Dlg.DlgConfirm("Reset Log File", "Reset current log file ? ");
			} else {
				retv = Dlg.DlgConfirm("ﾛｸﾞﾌｧｲﾙのﾘｾｯﾄ", "現ﾛｸﾞﾌｧｲﾙをﾘｾｯﾄしてもよろしいですか ?");
			}
			if(retv) {
				// The open writer holds the file, so it is closed before the delete and a fresh
				// empty file is opened at the same path.
				strm.Close();
				System.IO.File.Delete(log_file);
				//インスタンス生成（新規作成モード）
				strm = new StreamWriter(log_file);
			}
		}

		public void init_log(IntPtr h_log) {
			h = h_log;
			// The timer writes the startup banner on its first tick and then disables itself.
			timer1.Enabled = true;
		}

		public void log(string str, int kind) {
			if(dbg == 0) {			//dbg==0 -->ログなし
				return;
			}
			lock(syncObjectLog) {
				//スレッドセーフなログ
				IntPtr pt = Marshal.StringToCoTaskMemAnsi(str);
				WinAPI.SendMessage(h, wm_msg.WM_logMain, pt, kind);
				Marshal.FreeCoTaskMem(pt);
			}
		}


		private void timer1_Tick(object sender, EventArgs e) {
			//開始時にログ情報を表示する
			formMain.fm.OutLog("+----------------------------------------------------------");
			formMain.fm.OutLog(formMain.fm.version_info);
			formMain.fm.OutLog("               Sample Works Ltd.");
			formMain.fm.OutLog("+----------------------------------------------------------");
			timer1.Enabled = false;
		}
		#endregion

		public void do_refresh() {
			this.Enabled = true;
			this.Refresh();
		}

		#region Designer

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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(formLog));
			this.txtLog = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.cbLogOnOff = new System.Windows.Forms.ComboBox();
			this.labCount = new System.Windows.Forms.Label();
			this.btnErase = new System.Windows.Forms.Button();
			this.btnResetFile = new System.Windows.Forms.Button();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// txtLog
			// 
			this.txtLog.AcceptsReturn = true;
			this.txtLog.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtLog.Font = new System.Drawing.Font("ＭＳ 明朝", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtLog.Location = new System.Drawing.Point(12, 2);
			this.txtLog.MaxLength = 65000;
			this.txtLog.Multiline = true;
			this.txtLog.Name = "txtLog";
			this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtLog.Size = new System.Drawing.Size(547, 616);
			this.txtLog.TabIndex = 102;
			this.txtLog.Text = "textBox1";
			this.txtLog.WordWrap = false;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(142, 625);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(53, 12);
			this.label6.TabIndex = 101;
			this.label6.Text = "一旦停止";
			// 
			// cbLogOnOff
			// 
			this.cbLogOnOff.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.cbLogOnOff.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbLogOnOff.FormattingEnabled = true;
			this.cbLogOnOff.Items.AddRange(new object[] {
            "停 止",
            "解 除"});
			this.cbLogOnOff.Location = new System.Drawing.Point(199, 623);
			this.cbLogOnOff.Name = "cbLogOnOff";
			this.cbLogOnOff.Size = new System.Drawing.Size(74, 20);
			this.cbLogOnOff.TabIndex = 100;
			// 
			// labCount
			// 
			this.labCount.Location = new System.Drawing.Point(447, 626);
			this.labCount.Name = "labCount";
			this.labCount.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.labCount.Size = new System.Drawing.Size(82, 16);
			this.labCount.TabIndex = 99;
			this.labCount.Text = "0";
			// 
			// btnErase
			// 
			this.btnErase.Location = new System.Drawing.Point(15, 621);
			this.btnErase.Name = "btnErase";
			this.btnErase.Size = new System.Drawing.Size(93, 24);
			this.btnErase.TabIndex = 98;
			this.btnErase.Text = "表示消去";
			this.btnErase.Click += new System.EventHandler(this.btnErase_Click);
			// 
			// btnResetFile
			// 
			this.btnResetFile.Location = new System.Drawing.Point(322, 621);
			this.btnResetFile.Name = "btnResetFile";
			this.btnResetFile.Size = new System.Drawing.Size(100, 23);
			this.btnResetFile.TabIndex = 103;
			this.btnResetFile.Text = "ﾛｸﾞﾌｧｲﾙを消去";
			this.btnResetFile.UseVisualStyleBackColor = true;
			this.btnResetFile.Click += new System.EventHandler(this.btnResetFile_Click);
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// formLog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(555, 647);
			this.Controls.Add(this.btnResetFile);
			this.Controls.Add(this.txtLog);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.cbLogOnOff);
			this.Controls.Add(this.labCount);
			this.Controls.Add(this.btnErase);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "formLog";
			this.Text = "Operation Log Data";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.formLog_FormClosing);
			this.Load += new System.EventHandler(this.formLog_Load);
			this.Resize += new System.EventHandler(this.formLog_Resize);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		internal System.Windows.Forms.TextBox txtLog;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox cbLogOnOff;
		internal System.Windows.Forms.Label labCount;
		internal System.Windows.Forms.Button btnErase;
		private System.Windows.Forms.Button btnResetFile;
		private System.Windows.Forms.Timer timer1;
		#endregion
		#endregion

		#region メンバ変数
		private System.ComponentModel.IContainer components;
		public formMain fm;
		#endregion
	}
}
