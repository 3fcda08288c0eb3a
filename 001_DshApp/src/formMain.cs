/*
 * Runs a Windows Forms front end that starts and stops a protocol-conversion driver through the
 * HSMS wrapper, shows each port's readiness on a lamp, and sets log display options. Startup is
 * spread over several steps: the constructor applies config.def, Load blocks a second instance
 * with a named mutex and arms timerInit, the timer's first tick creates the log window and
 * registers its handle with the driver, and its second tick runs the Start path. Start opens the
 * driver from comm.def, then the host port, then the equipment port, and Stop closes them in
 * reverse. Driver text reaches the log through a custom window message handled in WndProc.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using DshFormLib;

namespace DshApp
{
    public class formMain : System.Windows.Forms.Form
    {
        public const int TRIAL_TYPE  = (0);
        public const int PRODUCT_TYPE= (1);

        /// <summary>
        /// Values for LANGUAGE. config.def maps JAPANESE and ENGLISH to them, and setup_caption
        /// treats any value other than ENGLISH_LANG as Japanese through its default branch.
        /// </summary>
        public const int JAPANESE_LANG = (0);
        public const int ENGLISH_LANG = (1);
        private const string VISIBLE_FILE = ("form_vis.txt");
        /// <summary>
        /// setup_caption compares this with TRIAL_TYPE, and only that value adds the trial suffix
        /// to the title, so the default of 1 (PRODUCT_TYPE) adds none.
        /// </summary>
        public int PROG_TYPE = 1;

        /// <summary>
        /// Static so that get_language and other forms can read it without an instance. The
        /// constructor sets it from config.def before any caption is built, and save_language
        /// writes it to language.txt.
        /// </summary>
        public static int LANGUAGE = (0);
        /// <summary>
        /// Load passes this unchanged to HSMS.DSH_SetMemLeakCkFlag.
        /// </summary>
        public int MEM_CK_DSHDR2 = (1);

        public bool VISIBLE_MAIN = (true);
        public bool VISIBLE_LOG = (true);
        /// <summary>
        /// Decides whether grpDebug is shown. config.def may change it, but the first timerInit
        /// tick calls menuOptionOff_Click, which sets it to false and hides the group.
        /// </summary>
        public bool TEST_MODE = (true);
        public bool DEBUG_LOG = (true);
        /// <summary>
        /// Load hands these flags to DshMemory once, so later changes to the fields are not passed
        /// on.
        /// </summary>
        public bool DEBUG_MEM_MODE = false;
        public bool DEBUG_MEM_DUMP = false;
        public bool DEBUG_DSHDR2 = false;

        /// <summary>
        /// Index into cbMsgSw: 0 is no display, 1 is header only and 2 is header plus text. These
        /// match the combo items and the OFF, HEADER and HEADER_TEXT config values, and Load copies
        /// the value into message_log_flag.
        /// </summary>
        public int DispMsgSw = (1);
        public string version_info = ("");
        public string BASE_DIR = ("");

        /// <summary>
        /// Port numbers passed to HSMS.D_StartPort, D_StopPort and D_CheckReady. HOST_PORT drives
        /// the HSMS lamp and EQ_PORT drives the SECS lamp.
        /// </summary>
        public int HOST_PORT = 1;
        public int HOST_DEVICE = 1;
        public int EQ_PORT = 2;
        public int EQ_DEVICE = 2;

        /// <summary>
        /// Win32 error code that GetLastError reports when CreateMutex opens a named mutex that
        /// already exists.
        /// </summary>
        const	int ERROR_ALREADY_EXISTS = 183;

        private const int WM_QUERYENDSESSION = 0x11;
        /// <summary>
        /// Custom message ids in the WM_USER range (above 0x400). They are passed with the log
        /// window handle to DSH_set_form_log_handle and DSH_set_form_handle, and WndProc switches
        /// on both.
        /// </summary>
        private const int WM_DISP_MSG = 3001;
        private const int WM_DISP_DSHDR2 = 3002;

        /// <summary>
        /// Values for WINDOWS_STATE, picked by getWStateIndex from the WINDOWSSTATE config line.
        /// timerInit_Tick acts only on WS_MINIMIZE.
        /// </summary>
        private const int WS_NORMAL = 0;
        private const int WS_MINIMIZE = 1;
        private const int WS_MAXIMIZE = 2;

        /// <summary>
        /// SetLastError = true lets Marshal.GetLastWin32Error read the code CreateMutex leaves
        /// behind. check_multiple_app_start uses that code to tell a new mutex from an existing
        /// one.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr CreateMutex(IntPtr attr, bool own, String name);
        /// <summary>
        /// Nonzero once Load has found another running instance, and FormClosing then skips all
        /// shutdown work.
        /// </summary>
        static int sys_err=0;
        /// <summary>
        /// Keeping the handle in a static field holds the named mutex open for the life of the
        /// process, so any instance started later sees ERROR_ALREADY_EXISTS.
        /// </summary>
        static IntPtr app_mutex = IntPtr.Zero;
        /// <summary>
        /// The message list window while it is open. It is static, and formRScount_closed and
        /// FormClosing reset it to null.
        /// </summary>
        static formRScount f_rs = null;

        /// <summary>
        /// File names that btnGetSn_Click joins to BASE_DIR to report each file's last write time.
        /// </summary>
        private string DSHCONVERTER_NAME = "DshConverter.exe";
        private string DSHDR2_NAME = "dshdr2_converter.dll";

        /// <summary>
        /// Relative paths are resolved against the current directory when they are opened, not
        /// against the executable's folder.
        /// </summary>
        const string CommFileName = @"..\cnf\comm.def";
        const string language_file = @"language.txt";

        /// <summary>
        /// Form size recorded at the start of Load, before any shrinking for the debug group.
        /// formMain_SizeChanged uses it to restore the layout.
        /// </summary>
        private int org_h;
        private int org_w;

        public Rectangle screen_size;
        public int WINDOWS_STATE = 0;

        public int port_ready = 0;
        public bool GC_go_flag = false;
        /// <summary>
        /// Set in Load. set_icon and WndProc read it, so both need Load to have run.
        /// </summary>
        public static formMain fm;
        /// <summary>
        /// Created on the first timerInit tick. Every logging helper goes through it, so logging
        /// before that tick would hit a null reference.
        /// </summary>
        public formLog fLog;

        private StreamReader strmR ;
        #region config.def 設定パラメータ
        const string ConfigFile = @"..\cnf\config.def";
        const string ConfigFileErr = @"..\cnf\configErr.txt";

        /// <summary>
        /// Positions in cmd_table. getCommandIndex returns the array position, so the order of
        /// cmd_table's strings must match these values.
        /// </summary>
        const int CMD_LANG      = 0;
        const int CMD_TMODE     = 1;
        const int CMD_WSTATE    = 2;
        const int CMD_ComMsg    = 3;

        private char[]   delimiter = new Char[]{'='};
	    /// <summary>
	    /// The trailing empty string ends getCommandIndex's scan, so it must stay last.
	    /// </summary>
	    private string[] cmd_table = new string[]{
                                        ("LANGUAGE"),
                                        ("TESTMODE"),
                                        ("WINDOWSSTATE"),
                                        ("COMMMSGSELECT"),
                                        ("")
                                     };
        #endregion

        #region グローバル変数
        public bool eq_port_enabled  = false;
        public bool eq_device_enabled= false;
        public bool host_port_enabled  = false;
        public bool host_device_enabled= false;

        /// <summary>
        /// Last painted state of each lamp. timer_state_Tick repaints a lamp only when the driver's
        /// ready result differs from this.
        /// </summary>
        private bool hsms_state = false;
        private bool secs_state = false;

        /// <summary>
        /// Current cbMsgSw index. WndProc reads it through get_msg_log_flag to decide whether type
        /// 1 messages are logged.
        /// </summary>
        private int message_log_flag;

        private StreamWriter strmW;
        private StreamWriter strmCW;
        private StreamReader strmCR;

        private int min_flag = 0;
        /// <summary>
        /// Counts timerInit ticks: 0 before the first tick, 1 between the two, and 2 after Start
        /// has been attempted.
        /// </summary>
        private int init_state = 0;

        /// <summary>
        /// True while the message list window is open. It decides what btnGetListCount does and
        /// what its text says.
        /// </summary>
        private bool list_disp_flag = false;
        #endregion
        #region コントロール変数


        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuStrip menuMain;
		private System.Windows.Forms.ToolStripMenuItem menuFile;
		private System.Windows.Forms.ToolStripMenuItem menuLog;
		private System.Windows.Forms.ToolStripMenuItem menuHelp;
		private System.Windows.Forms.ToolStripMenuItem menuAbout;
		private System.Windows.Forms.ToolStripMenuItem menuBorder1;
		private System.Windows.Forms.ToolStripMenuItem menuExit;
		private System.Windows.Forms.GroupBox grpCommState;
        private System.Windows.Forms.Button lampSECS;
		private System.Windows.Forms.Button lampHSMS;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label labDispSelect;
		private System.Windows.Forms.ComboBox cbMsgSw;
        private System.Windows.Forms.GroupBox grpDebug;
		private System.Windows.Forms.Timer timer_state;
		private System.Windows.Forms.Button btnStop;
		private System.Windows.Forms.Button btnStart;
		private System.Windows.Forms.GroupBox grpOperation;
		private System.Windows.Forms.Timer timerInit;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ToolStripMenuItem menuOption;
		private System.Windows.Forms.ToolStripMenuItem menuOptionOn;
		private System.Windows.Forms.ToolStripMenuItem menuOptionOff;
		private System.Windows.Forms.ToolStripMenuItem menuLogVisible;
		private System.Windows.Forms.ToolStripMenuItem menuLogInvisible;
		private System.Windows.Forms.ComboBox cbCtrlCode;
		private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button btnGetListCount;
		private System.Windows.Forms.Timer timer_list;
        #endregion
        /// <summary>
        /// The plain colors mark a button that can be pressed, and the _f colors (white on gray
        /// 200) mark the disabled one. set_btn_color fills them.
        /// </summary>
        private Color ColBtnStart_Fore = new Color();
        private Color ColBtnStart_Fore_f = new Color();
        private Color ColBtnStart_Back = new Color();
        private Color ColBtnStart_Back_f = new Color();


        private Color ColBtnStop_Fore = new Color();
        private Color ColBtnStop_Fore_f = new Color();
        private Color ColBtnStop_Back = new Color();
        private Color ColBtnStop_Back_f = new Color();

        /// <summary>
        /// Fills the color pairs and paints both buttons in the disabled look. Load calls it again
        /// at the end of setup, so both buttons stay gray until Start decides which one is live.
        /// </summary>
        private void set_btn_color()
        {
            ColBtnStart_Fore  = System.Drawing.Color.FromArgb( 0, 0, 0);
            ColBtnStart_Back  = System.Drawing.Color.FromArgb(150, 255, 150);
            ColBtnStart_Fore_f= System.Drawing.Color.White;
            ColBtnStart_Back_f= System.Drawing.Color.FromArgb(200, 200, 200);

            ColBtnStop_Fore  = System.Drawing.Color.FromArgb( 0, 0, 0);
            ColBtnStop_Back  = System.Drawing.Color.FromArgb(255, 138, 138);
            ColBtnStop_Fore_f= System.Drawing.Color.White;
            ColBtnStop_Back_f= System.Drawing.Color.FromArgb(200, 200, 200);

            btnStart.ForeColor = ColBtnStart_Fore_f;
            btnStart.BackColor = ColBtnStart_Back_f;
            btnStop.ForeColor = ColBtnStop_Fore_f;
            btnStop.BackColor = ColBtnStop_Back_f;
        }
        /// <summary>
        /// Configuration is read here, before Load, so LANGUAGE, TEST_MODE, WINDOWS_STATE and
        /// DispMsgSw already hold config.def values when Load and setup_caption use them.
        /// InitializeComponent must come first because SetConfigurationg writes to cbMsgSw.
        /// </summary>
        public formMain()
        {
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

            SetConfigurationg();

            set_btn_color();

		}

        /// <summary>
        /// Windows Forms needs STAThread, and Application.Run returns when formMain closes.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new formMain());
        }

        /// <summary>
        /// Static accessor for LANGUAGE, so other forms can choose their text without a formMain
        /// reference.
        /// </summary>
        public static int get_language()
        {
            return LANGUAGE;
        }

        /// <summary>
        /// Passes the language to the driver, saves it to language.txt, then rewrites the captions.
        /// The English branch relabels the two option menu items. The Japanese branch renames the
        /// menuOption header instead and keeps the combo items the designer built.
        /// </summary>
        private void setup_caption()
        {
            HSMS.DSH_set_language(LANGUAGE);
            save_language();

            string prg_type = "";
            if(PROG_TYPE == TRIAL_TYPE){
                prg_type = "(trial)";
            }
            switch(LANGUAGE){
                case ENGLISH_LANG:
                    this.Text           = "SECS/HSMS Protocol Converter Program-V3.0" + prg_type;
                    grpCommState.Text   = "Comm State";
                    grpOperation.Text   = "Start/Stop";
                    btnStart.Text       = "Start";
                    btnStop.Text        = "Stop";
                    grpDebug.Text       = "Test Mode";
                    labDispSelect.Text  = "Comm.I Message Display";
                    label3.Text         = "SECS-1 Control Code Display";
                    menuLog.Text        = "LogDisplay(&L)";
                    menuLogVisible.Text = "Display(&E)";
                    menuLogInvisible.Text = "No Display(&D)";
                    menuOptionOn.Text   = "Test On(&P)";
                    menuOptionOff.Text  = "Test Off(&Q)";
                    menuFile.Text       = "File(&F)";
                    menuExit.Text       = "Exit(&X)";
                    menuHelp.Text       = "Help(&H)";
                    menuAbout.Text      = "About DshConverter(&A)";
                    // Items are re-added in the same order, so index 0 stays no display in both
                    // languages. Clearing drops the selection made during configuration, and Load
                    // selects DispMsgSw again afterwards.
                    cbMsgSw.Items.Clear();
                    cbMsgSw.Items.Add("No Display");
                    cbMsgSw.Items.Add("Header Display");
                    cbMsgSw.Items.Add("Header + Text Display");
                    // Order is 0 for display and 1 for no display, as
                    // cbCtrlCode_SelectedIndexChanged and setup_comm_device assume.
                    cbCtrlCode.Items.Clear();
                    cbCtrlCode.Items.Add("Display");
                    cbCtrlCode.Items.Add("No Display");
                    break;
                case JAPANESE_LANG:
                default:
                    this.Text           = "SECS/HSMSﾌﾟﾛﾄｺﾙ変換ﾌﾟﾛｸﾞﾗﾑ-V3.0" + prg_type;
                    grpCommState.Text   = "通信状態";
                    grpOperation.Text   = "開始/停止";
                    btnStart.Text       = "開始";
                    btnStop.Text        = "停止";
                    grpDebug.Text       = "ﾒｯｾｰｼﾞ表示-選択";
                    labDispSelect.Text  = "通信ﾒｯｾｰｼﾞ表示";
                    label3.Text         = "SECS-1 制御ｺｰﾄﾞの表示";
                    menuLog.Text        = "ﾛｸﾞ表示(&L)";
                    menuLogVisible.Text = "表示する(&E)";
                    menuLogInvisible.Text = "表示しない(&D)";
                    menuOption.Text     = "画面拡張(&O)";
                    menuFile.Text       = "ﾌｧｲﾙ(&F)";
                    menuExit.Text       = "終了(&X)";
                    menuHelp.Text       = "ﾍﾙﾌﾟ(&H)";
                    menuAbout.Text      = "ﾌﾟﾛｸﾞﾗﾑ情報(&A)";
               break;
            }
        }
		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
            this.components          = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(formMain));
			this.menuMain              = new System.Windows.Forms.MenuStrip();
			this.menuFile              = new System.Windows.Forms.ToolStripMenuItem();
			this.menuBorder1           = new System.Windows.Forms.ToolStripMenuItem();
			this.menuExit              = new System.Windows.Forms.ToolStripMenuItem();
			this.menuLog               = new System.Windows.Forms.ToolStripMenuItem();
			this.menuLogVisible        = new System.Windows.Forms.ToolStripMenuItem();
			this.menuLogInvisible      = new System.Windows.Forms.ToolStripMenuItem();
			this.menuOption            = new System.Windows.Forms.ToolStripMenuItem();
			this.menuOptionOn          = new System.Windows.Forms.ToolStripMenuItem();
			this.menuOptionOff         = new System.Windows.Forms.ToolStripMenuItem();
			this.menuHelp              = new System.Windows.Forms.ToolStripMenuItem();
			this.menuAbout             = new System.Windows.Forms.ToolStripMenuItem();
			this.grpCommState          = new System.Windows.Forms.GroupBox();
			this.lampSECS              = new System.Windows.Forms.Button();
			this.lampHSMS              = new System.Windows.Forms.Button();
			this.label2                = new System.Windows.Forms.Label();
			this.label1                = new System.Windows.Forms.Label();
			this.labDispSelect         = new System.Windows.Forms.Label();
			this.cbMsgSw               = new System.Windows.Forms.ComboBox();
			this.grpDebug              = new System.Windows.Forms.GroupBox();
			this.btnGetListCount       = new System.Windows.Forms.Button();
			this.cbCtrlCode            = new System.Windows.Forms.ComboBox();
			this.label3                = new System.Windows.Forms.Label();
			this.timer_state           = new System.Windows.Forms.Timer(this.components);
			this.btnStop               = new System.Windows.Forms.Button();
			this.btnStart              = new System.Windows.Forms.Button();
			this.grpOperation          = new System.Windows.Forms.GroupBox();
			this.timerInit             = new System.Windows.Forms.Timer(this.components);
			this.button1               = new System.Windows.Forms.Button();
			this.timer_list            = new System.Windows.Forms.Timer(this.components);
			this.menuMain.SuspendLayout();
			this.grpCommState.SuspendLayout();
			this.grpDebug.SuspendLayout();
			this.grpOperation.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuMain
			// 
			this.menuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuFile,
            this.menuLog,
            this.menuOption,
            this.menuHelp});
			this.menuMain.Location = new System.Drawing.Point(0, 0);
			this.menuMain.Name = "menuMain";
			this.menuMain.Size = new System.Drawing.Size(299, 24);
			this.menuMain.TabIndex = 0;
			this.menuMain.Text = "menuStrip1";
			// 
			// menuFile
			// 
			this.menuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuBorder1,
            this.menuExit});
			this.menuFile.Name = "menuFile";
			this.menuFile.Size = new System.Drawing.Size(51, 20);
			this.menuFile.Text = "File(&F)";
			// 
			// menuBorder1
			// 
			this.menuBorder1.Name = "menuBorder1";
			this.menuBorder1.Size = new System.Drawing.Size(108, 22);
			// 
			// menuExit
			// 
			this.menuExit.Name = "menuExit";
			this.menuExit.Size = new System.Drawing.Size(108, 22);
			this.menuExit.Text = "Exit(&X)";
			this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
			// 
			// menuLog
			// 
			this.menuLog.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuLogVisible,
            this.menuLogInvisible});
			this.menuLog.Name = "menuLog";
			this.menuLog.Size = new System.Drawing.Size(59, 20);
			this.menuLog.Text = " Log (&L)";
			// 
			// menuLogVisible
			// 
			this.menuLogVisible.Name = "menuLogVisible";
			this.menuLogVisible.Size = new System.Drawing.Size(133, 22);
			this.menuLogVisible.Text = "Visible(&E)";
			this.menuLogVisible.Click += new System.EventHandler(this.menuLogVisible_Click);
			// 
			// menuLogInvisible
			// 
			this.menuLogInvisible.Enabled = false;
			this.menuLogInvisible.Name = "menuLogInvisible";
			this.menuLogInvisible.Size = new System.Drawing.Size(133, 22);
			this.menuLogInvisible.Text = "Invisible(&D)";
			this.menuLogInvisible.Click += new System.EventHandler(this.menuLogInvisible_Click);
			// 
			// menuOption
			// 
			this.menuOption.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuOptionOn,
            this.menuOptionOff});
			this.menuOption.Name = "menuOption";
			this.menuOption.Size = new System.Drawing.Size(73, 20);
			this.menuOption.Text = "Option(&O)";
			// 
			// menuOptionOn
			// 
			this.menuOptionOn.Name = "menuOptionOn";
			this.menuOptionOn.Size = new System.Drawing.Size(151, 22);
			this.menuOptionOn.Text = "拡張部 ON(&P)";
			this.menuOptionOn.Click += new System.EventHandler(this.menuOptionOn_Click);
			// 
			// menuOptionOff
			// 
			this.menuOptionOff.Name = "menuOptionOff";
			this.menuOptionOff.Size = new System.Drawing.Size(151, 22);
			this.menuOptionOff.Text = "拡張部 OFF(&Q)";
			this.menuOptionOff.Click += new System.EventHandler(this.menuOptionOff_Click);
			// 
			// menuHelp
			// 
			this.menuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuAbout});
			this.menuHelp.Name = "menuHelp";
			this.menuHelp.Size = new System.Drawing.Size(61, 20);
			this.menuHelp.Text = "Help(&H)";
			// 
			// menuAbout
			// 
			this.menuAbout.Name = "menuAbout";
			this.menuAbout.Size = new System.Drawing.Size(200, 22);
			this.menuAbout.Text = "About DSHConverter(&A)";
			this.menuAbout.Click += new System.EventHandler(this.menuAbout_Click);
			// 
			// grpCommState
			// 
			this.grpCommState.BackColor = System.Drawing.SystemColors.Control;
			this.grpCommState.Controls.Add(this.lampSECS);
			this.grpCommState.Controls.Add(this.lampHSMS);
			this.grpCommState.Controls.Add(this.label2);
			this.grpCommState.Controls.Add(this.label1);
			this.grpCommState.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.grpCommState.Location = new System.Drawing.Point(26, 27);
			this.grpCommState.Name = "grpCommState";
			this.grpCommState.Size = new System.Drawing.Size(107, 89);
			this.grpCommState.TabIndex = 13;
			this.grpCommState.TabStop = false;
			this.grpCommState.Text = "Comm State";
			// 
			// lampSECS
			// 
			this.lampSECS.BackColor = System.Drawing.Color.Gray;
			this.lampSECS.Enabled = false;
			this.lampSECS.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lampSECS.Location = new System.Drawing.Point(71, 57);
			this.lampSECS.Name = "lampSECS";
			this.lampSECS.Size = new System.Drawing.Size(15, 15);
			this.lampSECS.TabIndex = 3;
			this.lampSECS.TabStop = false;
			this.lampSECS.UseVisualStyleBackColor = false;
			// 
			// lampHSMS
			// 
			this.lampHSMS.BackColor = System.Drawing.Color.FromArgb(((byte)(0)), ((byte)(192)), ((byte)(0)));
			this.lampHSMS.Enabled = false;
			this.lampHSMS.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lampHSMS.Location = new System.Drawing.Point(71, 27);
			this.lampHSMS.Name = "lampHSMS";
			this.lampHSMS.Size = new System.Drawing.Size(15, 15);
			this.lampHSMS.TabIndex = 2;
			this.lampHSMS.UseVisualStyleBackColor = false;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold);
			this.label2.Location = new System.Drawing.Point(13, 60);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(38, 12);
			this.label2.TabIndex = 1;
			this.label2.Text = "SECS";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(13, 29);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 12);
			this.label1.TabIndex = 0;
			this.label1.Text = "HSMS";
			// 
			// labDispSelect
			// 
			this.labDispSelect.AutoSize = true;
			this.labDispSelect.Location = new System.Drawing.Point(11, 20);
			this.labDispSelect.Name = "labDispSelect";
			this.labDispSelect.Size = new System.Drawing.Size(53, 12);
			this.labDispSelect.TabIndex = 10;
			this.labDispSelect.Text = "表示選択";
			// 
			// cbMsgSw
			// 
			this.cbMsgSw.BackColor = System.Drawing.Color.FromArgb(((byte)(192)), ((byte)(255)), ((byte)(255)));
			this.cbMsgSw.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbMsgSw.FormattingEnabled = true;
			this.cbMsgSw.Items.AddRange(new object[] {
            "表示しない",
            "HEADER だけ表示",
            "HEADER ＋ TEXT表示"});
			this.cbMsgSw.Location = new System.Drawing.Point(11, 34);
			this.cbMsgSw.Name = "cbMsgSw";
			this.cbMsgSw.Size = new System.Drawing.Size(162, 20);
			this.cbMsgSw.TabIndex = 9;
			this.cbMsgSw.SelectedIndexChanged += new System.EventHandler(this.cbMsgSw_SelectedIndexChanged);
			// 
			// grpDebug
			// 
			this.grpDebug.BackColor = System.Drawing.SystemColors.Control;
			this.grpDebug.Controls.Add(this.btnGetListCount);
			this.grpDebug.Controls.Add(this.cbCtrlCode);
			this.grpDebug.Controls.Add(this.label3);
			this.grpDebug.Controls.Add(this.labDispSelect);
			this.grpDebug.Controls.Add(this.cbMsgSw);
			this.grpDebug.Location = new System.Drawing.Point(26, 126);
			this.grpDebug.Name = "grpDebug";
			this.grpDebug.Size = new System.Drawing.Size(249, 114);
			this.grpDebug.TabIndex = 14;
			this.grpDebug.TabStop = false;
			this.grpDebug.Text = "ﾛｸﾞ通信ﾒｯｾｰｼﾞ表示";
			// 
			// btnGetListCount
			// 
			this.btnGetListCount.Location = new System.Drawing.Point(139, 80);
			this.btnGetListCount.Name = "btnGetListCount";
			this.btnGetListCount.Size = new System.Drawing.Size(104, 23);
			this.btnGetListCount.TabIndex = 17;
			this.btnGetListCount.Text = "ﾒｯｾｰｼﾞﾘｽﾄ表示";
			this.btnGetListCount.UseVisualStyleBackColor = true;
			this.btnGetListCount.Click += new System.EventHandler(this.btnGetListCount_Click);
			// 
			// cbCtrlCode
			// 
			this.cbCtrlCode.BackColor = System.Drawing.Color.FromArgb(((byte)(192)), ((byte)(255)), ((byte)(255)));
			this.cbCtrlCode.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbCtrlCode.FormattingEnabled = true;
			this.cbCtrlCode.Items.AddRange(new object[] {
            "表示する",
            "表示しない"});
			this.cbCtrlCode.Location = new System.Drawing.Point(11, 80);
			this.cbCtrlCode.Name = "cbCtrlCode";
			this.cbCtrlCode.Size = new System.Drawing.Size(122, 20);
			this.cbCtrlCode.TabIndex = 23;
			this.cbCtrlCode.SelectedIndexChanged += new System.EventHandler(this.cbCtrlCode_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(14, 65);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(131, 12);
			this.label3.TabIndex = 22;
			this.label3.Text = "SECS-1 制御ｺｰﾄﾞの表示";
			// 
			// timer_state
			// 
			this.timer_state.Interval = 500;
			this.timer_state.Tick += new System.EventHandler(this.timer_state_Tick);
			// 
			// btnStop
			// 
			this.btnStop.BackColor = System.Drawing.Color.Red;
			this.btnStop.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnStop.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold);
			this.btnStop.ForeColor = System.Drawing.Color.White;
			this.btnStop.Location = new System.Drawing.Point(15, 57);
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new System.Drawing.Size(75, 24);
			this.btnStop.TabIndex = 1;
			this.btnStop.Text = "Stop";
			this.btnStop.UseVisualStyleBackColor = false;
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			// 
			// btnStart
			// 
			this.btnStart.BackColor = System.Drawing.Color.FromArgb(((byte)(128)), ((byte)(255)), ((byte)(128)));
			this.btnStart.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnStart.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold);
			this.btnStart.ForeColor = System.Drawing.Color.Black;
			this.btnStart.Location = new System.Drawing.Point(15, 23);
			this.btnStart.Name = "btnStart";
			this.btnStart.Size = new System.Drawing.Size(75, 24);
			this.btnStart.TabIndex = 0;
			this.btnStart.Text = "Start";
			this.btnStart.UseVisualStyleBackColor = false;
			this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
			// 
			// grpOperation
			// 
			this.grpOperation.BackColor = System.Drawing.SystemColors.Control;
			this.grpOperation.Controls.Add(this.btnStop);
			this.grpOperation.Controls.Add(this.btnStart);
			this.grpOperation.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.grpOperation.ForeColor = System.Drawing.Color.Navy;
			this.grpOperation.Location = new System.Drawing.Point(168, 27);
			this.grpOperation.Name = "grpOperation";
			this.grpOperation.Size = new System.Drawing.Size(107, 89);
			this.grpOperation.TabIndex = 12;
			this.grpOperation.TabStop = false;
			this.grpOperation.Text = "Start/Stop ";
			// 
			// timerInit
			// 
			this.timerInit.Interval = 500;
			this.timerInit.Tick += new System.EventHandler(this.timerInit_Tick);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(291, 274);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(8, 8);
			this.button1.TabIndex = 15;
			this.button1.Text = "button1";
			this.button1.UseVisualStyleBackColor = true;
			// 
			// timer_list
			// 
			this.timer_list.Interval = 500;
			// 
			// formMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(299, 242);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.grpCommState);
			this.Controls.Add(this.grpDebug);
			this.Controls.Add(this.grpOperation);
			this.Controls.Add(this.menuMain);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menuMain;
			this.MaximizeBox = false;
			this.Name = "formMain";
			this.Text = "SECS/HSMS Converter V.20";
			this.MaximumSizeChanged += new System.EventHandler(this.formMain_MaximumSizeChanged);
			this.MinimumSizeChanged += new System.EventHandler(this.formMain_MinimumSizeChanged);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.formMain_FormClosing);
			this.Load += new System.EventHandler(this.formMain_Load);
			this.SizeChanged += new System.EventHandler(this.formMain_SizeChanged);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.formMain_KeyDown);
			this.menuMain.ResumeLayout(false);
			this.menuMain.PerformLayout();
			this.grpCommState.ResumeLayout(false);
			this.grpCommState.PerformLayout();
			this.grpDebug.ResumeLayout(false);
			this.grpDebug.PerformLayout();
			this.grpOperation.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

        /// <summary>
        /// Records the form size and base folder, moves the form to the top-left corner, sets up
        /// driver memory checks and the language, and stops if another instance holds the mutex. On
        /// success it arms timerInit with a 1 ms interval, so the rest of startup runs from the
        /// message loop after Load has returned.
        /// </summary>
        private void formMain_Load(object sender, System.EventArgs e)
        {
            org_h = this.Height;
            org_w = this.Width;

            fm = this;
            Top = 0;
            Left= 0;
		    // BASE_DIR is the current directory, not necessarily the executable's folder, and
		    // get_time_stamp looks for files there.
		    BASE_DIR = Directory.GetCurrentDirectory();

            menuOptionOn.Enabled = false;
            menuOptionOff.Enabled = true;

            btnStart.ForeColor = ColBtnStart_Fore_f;
            btnStart.BackColor = ColBtnStart_Back_f ;
            btnStop.ForeColor = ColBtnStop_Fore_f;
            btnStop.BackColor = ColBtnStop_Back_f;

            // Both buttons stay disabled until the second timerInit tick runs btnStart_Click,
            // which enables whichever one applies.
            btnStart.Enabled = false;
            btnStop.Enabled  = false;

            btnStart.Focus();

            HSMS.DSH_SetMemLeakCkFlag(MEM_CK_DSHDR2);

            DshMemory.set_DEBUG_MEM_MODE(DEBUG_MEM_MODE);
            DshMemory.set_DEBUG_MEM_DUMP(DEBUG_MEM_DUMP);

            // language is read before setup_caption runs, and setup_caption keeps the same
            // LANGUAGE, so the error text matches the captions.
            int language = formMain.get_language();
            this.setup_caption();
            // On a duplicate start, sys_err is set and Load returns before timerInit is armed. No
            // log window is created, the driver is not started, and FormClosing skips shutdown.
            if(check_multiple_app_start())
            {
                if(language == ENGLISH_LANG){
                    this.Text = " Program start error";
                    System.Windows.Forms.MessageBox.Show("DSHConverter.exe : Multiple start. \r\n" +
                        "Can't start program. \r\n" +
                        "Please abort this program.",
                        "SECS/HSMS Converter Program");
                }else{
                    this.Text = " ﾌﾟﾛｸﾞﾗﾑ開始ｴﾗｰ";
                    System.Windows.Forms.MessageBox.Show("DSHConverter.exe : 二重起動です。 \r\n" +
                        "実行することができません。\r\n" +
                        "このﾌﾟﾛｸﾞﾗﾑを終了してください。",
                        "SECS/HSMSｺﾝﾊﾞｰﾀｰﾌﾟﾛｸﾞﾗﾑ");
                }
                formMain.sys_err = 1;
                this.btnStart.Enabled = false;
                return ;
            }
            screen_size  = Screen.PrimaryScreen.Bounds;

            version_info = get_serial_no();
            // With TEST_MODE off in config, the form loses grpDebug's height plus a 4 pixel gap:
            // 114 + 4 = 118 pixels.
            if(TEST_MODE == false)
            {
                this.Height = this.Height - this.grpDebug.Height -4;
                this.grpDebug.Visible = false;
            }

            btnStop.Enabled = false;

            init_lamp();

            DshMemory.init_alloc_list();
            // message_log_flag is also set directly, so it holds DispMsgSw even when the selection
            // did not change and no change event was raised.
            this.cbMsgSw.SelectedIndex = DispMsgSw;
            message_log_flag = DispMsgSw;
            
            this.set_btn_color();

            // A 1 ms interval makes the first tick fire as soon as the message loop handles
            // timers, after Load has returned.
            timerInit.Interval = 1 ;
            timerInit.Enabled  = true ;

            return;
        }

        /// <summary>
        /// Asks for initial ownership of a named mutex. If any process already created it, Windows
        /// opens the existing one and reports ERROR_ALREADY_EXISTS, so a true result means a second
        /// instance.
        /// </summary>
        private bool check_multiple_app_start()
        {
            string name = "DSHCONVERTER_MUTEX";
            app_mutex = CreateMutex( IntPtr.Zero, true, name);
		    int err = Marshal.GetLastWin32Error();
            if(err == formMain.ERROR_ALREADY_EXISTS){
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shuts down in order: stop the ports and driver if they are running, close the list
        /// window, then call HSMS.DSH_PrintMalloc. A duplicate instance returns at once because it
        /// started nothing.
        /// </summary>
        private void formMain_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if(formMain.sys_err != 0){
                return ;
            }
            // btnStop is enabled only while the ports run, so it doubles as the running flag.
            // GC_go_flag is cleared before the Stop handler runs.
            if(btnStop.Enabled == true)
            {
                GC_go_flag = false;
                btnStop_Click(sender, e);
            }
            if(f_rs != null){
                f_rs.Close();
                f_rs = null;
            }
            HSMS.DSH_PrintMalloc();
                
        }

        // --- 開始 --------------------
        private void btnStart_Click(object sender, System.EventArgs e)
        {
            fLog.init_log(this.fLog.Handle);
            timer_state.Enabled = true;
            System.Threading.Thread.Sleep(15);
            int ret = 0;

            ret=setup_comm_device();

            if (ret == 0) {
                if(TEST_MODE){
                    OutLog("* setup_comm_device OK");
                }
                btnStart.ForeColor = ColBtnStart_Fore_f;
                btnStart.BackColor = ColBtnStart_Back_f ;
                btnStop.ForeColor = ColBtnStop_Fore;
                btnStop.BackColor = ColBtnStop_Back ;

                btnStart.Enabled = false;
                btnStop.Enabled = true;

                this.GC_go_flag = true;
            }else{
                btnStart.Enabled  = true ;
                btnStart.ForeColor= ColBtnStart_Fore;
                btnStart.BackColor= ColBtnStart_Back ;

                btnStop.ForeColor = ColBtnStop_Fore_f;
                btnStop.BackColor = ColBtnStop_Back_f;
            }

            this.Focus();
            // KeyPreview lets formMain_KeyDown see Ctrl+D while a child control has focus. It is
            // first set here, so the shortcut works only after Start has run once.
            this.KeyPreview = true;

        }
        /// <summary>
        /// Returns 0 on success or a negative value. It checks that comm.def exists, starts the
        /// driver with it, starts HOST_PORT, and starts EQ_PORT only if that worked. errMsg names
        /// the failed port; for example, a negative result from EQ_PORT gives "Please check the
        /// connection of SECS_PORT".
        /// </summary>
        private int setup_comm_device()
        {
            if(File.Exists(CommFileName)==false){
                System.Windows.Forms.MessageBox.Show("comm.def file not found. "+
					    "\nCan't start operation",  "DSHConverter program start error");
			    return -1;
            }
            int ret = HSMS.D_StartDriver(CommFileName);
            if (ret < 0) {
                OutLog("!!! DSHDR2-Driver start error. result = " + ret.ToString() );
                return -1;
            }
            string errMsg = "";
            errMsg   = "HSMS_PORT";
            ret = HSMS.D_StartPort(HOST_PORT);
            if (ret < 0) {
                this.fLog.display_log("!!! Can not start HSMS port\r\n");
            }else{
                errMsg = "SECS_PORT";
                ret = HSMS.D_StartPort(EQ_PORT);
                if (ret < 0) {
                    this.fLog.display_log("!!! Can not start SECS port\r\n");
                }
            }
            // On any port failure both ports and the driver are stopped, and a 1 second pause is
            // taken before the negative code goes back to btnStart_Click.
            if (ret < 0) {
                string wk = "!!! Please check the connection of "  + errMsg;
                System.Windows.Forms.MessageBox.Show(wk);
                fLog.display_log(wk);
                HSMS.D_StopPort(HOST_PORT);
                HSMS.D_StopPort(EQ_PORT);
                HSMS.D_StopDriver();
                System.Threading.Thread.Sleep(1000);
                return ret;
            }
            /*
             * 制御コードの表示設定
             */
            this.port_ready =1;
            // Makes the combo match the driver: a display type of 0 selects index 1 (no display),
            // and any other value selects index 0. A change of selection runs
            // cbCtrlCode_SelectedIndexChanged, which sets the driver state again and logs it.
            int dc = HSMS.D_GetDispControlCode();
            if(dc == 0){
                this.cbCtrlCode.SelectedIndex = 1;
            }else{
                this.cbCtrlCode.SelectedIndex = 0;
            }
            return ret;
        }

        /// <summary>
        /// Stops the ports in reverse of their start order, then the driver, and waits 200 ms
        /// before enabling Start. f_rs is closed but stays assigned here, leaving
        /// formRScount_closed to clear it. port_ready goes back to 0.
        /// </summary>
        private void btnStop_Click(object sender, System.EventArgs e)
        {
            if(f_rs != null){
                 f_rs.Close();
            }
            HSMS.D_StopPort(EQ_PORT);
            HSMS.D_StopPort(HOST_PORT);
            HSMS.D_StopDriver();
            System.Threading.Thread.Sleep(200);
            btnStart.Enabled = true;
            btnStop.Enabled  = false;

            btnStart.ForeColor = ColBtnStart_Fore;
            btnStart.BackColor = ColBtnStart_Back ;
            btnStop.ForeColor = ColBtnStop_Fore_f;
            btnStop.BackColor = ColBtnStop_Back_f;

            this.port_ready = 0;
            DshMemory.print_leak_mem();
        }

        /// <summary>
        /// The three log helpers add CRLF and differ only in the value passed to fLog.log: 0, 1 or
        /// 2.
        /// </summary>
        public void OutLog(string str)
        {
            fLog.log(str + "\r\n", 0);
        }

        public void OutLogExt(string str)
        {
            fLog.log(str + "\r\n", 1);
        }
        public void OutLogExt_A(string str)
        {
            fLog.log(str + "\r\n", 2);
        }
        /// <summary>
        /// Resets both lamps to gray and the saved states to false, so the first ready result seen
        /// by timer_state_Tick turns a lamp Lime. This replaces the green the designer gives
        /// lampHSMS.
        /// </summary>
        private void init_lamp()
        {
            hsms_state = secs_state = false;
            lampHSMS.BackColor = Color.Gray;
            lampSECS.BackColor = Color.Gray;
        }

        /// <summary>
        /// Polled every 500 ms once Start has run. D_CheckReady returning 0 means ready and turns
        /// the lamp Lime; any other value turns it gray. The saved flags stop a repaint on every
        /// tick, so a port that stays ready is painted only on its first ready tick.
        /// </summary>
        private void timer_state_Tick(object sender, System.EventArgs e)
        {
            int ret = HSMS.D_CheckReady(HOST_PORT);
            if(ret == 0){
                if(hsms_state == false){
                    hsms_state = true;
                    lampHSMS.BackColor = Color.Lime;
                }
            }else{
                if(hsms_state){
                    hsms_state = false;
                    lampHSMS.BackColor = Color.Gray;
                }
            }
            ret = HSMS.D_CheckReady(EQ_PORT);
            if(ret == 0){
                if(secs_state == false){
                    secs_state = true;
                    lampSECS.BackColor = Color.Lime;
                }
            }else{
                if(secs_state ){
                    secs_state = false;
                    lampSECS.BackColor = Color.Gray;
                }
            }
        }

        /// <summary>
        /// WndProc reads this through the static fm to filter type 1 messages.
        /// </summary>
        public int get_msg_log_flag()
        {
            return this.message_log_flag;
        }

		private void cbMsgSw_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            this.message_log_flag = this.cbMsgSw.SelectedIndex;
		}

        /// <summary>
        /// Logs the serial string and the last write times of the executable and the driver DLL
        /// found in BASE_DIR.
        /// </summary>
        private void btnGetSn_Click(object sender, System.EventArgs e)
        {
            string sn = this.get_serial_no();
            OutLog("[ Program Information ]");
            OutLog("      " + sn);
            OutLog("      DSHConverter.exe     create time : " + get_time_stamp(BASE_DIR, DSHCONVERTER_NAME));
            OutLog("      dshdr2_converter.dll create time : " + get_time_stamp(BASE_DIR, DSHDR2_NAME));
        }
        /// <summary>
        /// Returns the local last write time as DateTime.ToString text. When the file is absent it
        /// returns " : N/A", which the caller appends after "create time : ", giving "create time :
        /// : N/A".
        /// </summary>
        private string get_time_stamp(string dir, string fname)
        {
            string ret_st = @"";
            string fullname = dir + @"\" + fname;
            if(File.Exists(fullname)){
                DateTime dt = File.GetLastWriteTime(fullname);
                ret_st = dt.ToString();
            }else{
                ret_st = " : N/A";
            }
            return ret_st;
        }

        /// <summary>
        /// Allocates 512 bytes of unmanaged memory for D_GetSerialNo to fill, then reads it as an
        /// ANSI string up to the first zero byte. The driver must write a terminated string within
        /// those 512 bytes, and the buffer is freed before returning.
        /// </summary>
        public string get_serial_no()
        {
            IntPtr addr = Marshal.AllocCoTaskMem(512);
            HSMS.D_GetSerialNo(addr);
            string sn = Marshal.PtrToStringAnsi(addr);
            Marshal.FreeCoTaskMem(addr);
            return sn;
        }
        /// <summary>
        /// Ctrl+D toggles grpDebug the same way as menuOptionOn_Click and menuOptionOff_Click. It
        /// changes the height by grpDebug.Height + 4 and keeps the menu items in step with
        /// TEST_MODE.
        /// </summary>
        private void formMain_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if(e.KeyCode == System.Windows.Forms.Keys.D && e.Control == true)
            {
                if(TEST_MODE == false){
                    this.TEST_MODE = true;
                    this.menuOptionOn.Enabled = false;
                    this.menuOptionOff.Enabled = true;
                    this.Height = this.Height + this.grpDebug.Height + 4 ;
                    this.grpDebug.Visible = true;
                }else{
                    this.Height = this.Height - this.grpDebug.Height - 4 ;
                    this.grpDebug.Visible = false;
                    this.TEST_MODE = false;
                    this.menuOptionOn.Enabled = true;
                    this.menuOptionOff.Enabled = false;
                }
            }
        }
        private void menuExit_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each click opens a new formHelp, and earlier ones are not closed here.
        /// </summary>
        private void menuAbout_Click(object sender, System.EventArgs e)
        {
            formHelp fHelp = new formHelp();
            fHelp.Show();
        }
        /// <summary>
        /// Copies the main icon to another form and removes its maximize box. fm must already be
        /// set by Load, or this throws a NullReferenceException.
        /// </summary>
        public static void set_icon(Form f)
        {
            f.Icon = formMain.fm.Icon;
            f.MaximizeBox = false;
        }

        /// <summary>
        /// Overwrites language.txt in the current directory with LANGUAGE as decimal text, for
        /// example "1" for English.
        /// </summary>
        private void save_language()
        {
            strmW = new StreamWriter(language_file);
            string wk = LANGUAGE.ToString();
            strmW.Write(wk);
            strmW.Close();
        }
        /// <summary>
        /// Reads the first line of language.txt as an integer. A missing or empty file gives
        /// Japanese, 0 gives Japanese, and any other number gives English. Non-numeric text makes
        /// Convert.ToInt32 throw a FormatException.
        /// </summary>
        private int read_language()
        {
            int ret = JAPANESE_LANG;
            if(File.Exists(language_file))
            {
                strmR = new StreamReader(language_file);
                String s = strmR.ReadLine();
                string st = (s == null)? "0"   : s;
                int wk = System.Convert.ToInt32(st);
                if(wk != 0){
                    ret = ENGLISH_LANG;
                }
                strmR.Close();
            }
            return ret;
        }
        /// <summary>
        /// Every message, handled here or not, still goes on to base.WndProc.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name="FullTrust")]
        protected override void WndProc(ref Message m)
        { 
            switch(m.Msg){
                // When Windows asks whether the session may end, the form closes, so FormClosing
                // stops the driver first.
                case WM_QUERYENDSESSION:
                    this.Close();
                    break;
                // WParam points to an ANSI string and LParam gives its type. Type 0 is always
                // logged, type 1 only when message_log_flag is above 0, and other types are
                // dropped. For example, a type 1 message is not logged with cbMsgSw on no display
                // (0), but is logged with header (1).
                case WM_DISP_MSG:
                {
                    IntPtr ptr = m.WParam;
                    string str = Marshal.PtrToStringAnsi(ptr);
                    int wk = (int)m.LParam;
                    if((wk == 1 && fm.get_msg_log_flag() >0)||(wk == 0)){
                        OutLog(str);
                    }
                    break;
                }
                case WM_DISP_DSHDR2:
                    break;
                default:
                    break;
            }
            base.WndProc(ref m);
        }
        /// <summary>
        /// Parses config.def as KEY=VALUE lines. Each side is trimmed and upper-cased, so "language
        /// = english" sets LANGUAGE to 1. Blank lines and lines starting with # are skipped. A line
        /// that does not split into exactly two parts, such as "A=B=C" or "TESTMODE", is skipped
        /// without any record. configErr.txt is recreated whenever config.def exists, even if
        /// nothing goes wrong.
        /// </summary>
        private void SetConfigurationg()
        {
            if(File.Exists(ConfigFile) == false){
                return ;
            }
            strmCW= new StreamWriter(ConfigFileErr);
            strmCR= new StreamReader(ConfigFile);
            string s ;
            int cnt = 0 ;
            int ret = 0 ;
            while((s = strmCR.ReadLine()) != null)
            {
                ret = 0;
                cnt ++;
                String line = s;
                s = s.Trim();
                if(s.Length != 0)
                {
                    string s3 = s.Substring(0, 1);
                    if(s3 != "#")
                    {
                        String[] split = s.Split(delimiter);
                        if(split.Length == 2){
                            String str_cmd   =   split[0];
                            String str_para  =   split[1];
                            str_cmd = str_cmd.ToUpper().Trim();
                            str_para= str_para.ToUpper().Trim();
                            int kubun = this.getCommandIndex(str_cmd);
                            // An unknown key is recorded and ends parsing, so later lines are not
                            // applied.
                            if(kubun < 0){
                                strmCW.WriteLine("!! command err line = " + cnt +" " + line);
                                break;
                            }
                            switch(kubun)
                            {
                                case CMD_LANG:
                                    ret  = this.getLanguageIndex(str_para);
                                    if(ret >=0){
                                        formMain.LANGUAGE = ret;
                                    }
                                    break;
                                case CMD_WSTATE:
                                    ret = this.getWStateIndex(str_para);
                                    if(ret >= 0){
                                        WINDOWS_STATE = ret;
                                    }
                                    break;
                                case CMD_TMODE:
                                    ret = this.getBoolIndex(str_para);
                                    if(ret >= 0){
                                        if(ret == 0){TEST_MODE = false;}
                                        else        {TEST_MODE = true;}
                                    }
                                    break;
                                case CMD_ComMsg:
                                    ret = this.getCommMsgIndex(str_para);
                                    if(ret >= 0){
                                        DispMsgSw = ret;
                                        // Load selects DispMsgSw again later, after setup_caption
                                        // may have rebuilt the items.
                                        this.cbMsgSw.SelectedIndex = ret;
                                    }
                                    break;
                            }
                            // A bad value leaves the setting unchanged and is recorded with its
                            // line number; for example, "TESTMODE=YES" gives a parameter error.
                            if(ret < 0){
                                strmCW.WriteLine("!! parameter err line = " + cnt + " " + line);
                            }
                        }
                    }// END # =========
                }// END ""
            }
			strmCW.Close();
            strmCR.Close();
        }
	    /// <summary>
	    /// Linear search of cmd_table up to the empty sentinel. An empty key can never match
	    /// because the loop stops on the sentinel, so a line like "=X" gives -1.
	    /// </summary>
	    private int getCommandIndex(string cmd)
	    {
		    for(int i=0 ; cmd_table[i] != "" ; i ++){
			    if(cmd == cmd_table[i]){
				    return i;
			    }
		    }
		    return -1;
	    }
	    /// <summary>
	    /// These parsers match the upper-cased text exactly. Any other word returns -1 and is
	    /// recorded as a parameter error.
	    /// </summary>
	    private int getLanguageIndex(string para)
	    {
		    if(para == "JAPANESE")	{return formMain.JAPANESE_LANG;    }
		    if(para == "ENGLISH")	{return formMain.ENGLISH_LANG;  }
		    return -1;
	    }

	    private int getWStateIndex(string para)
	    {
		    if(para == "NORMAL")	{return formMain.WS_NORMAL;  }
		    if(para == "MINIMIZED")	{return formMain.WS_MINIMIZE;}
		    if(para == "MAXIMIZED")	{return formMain.WS_MAXIMIZE;}
		    return -1;
	    }
	
	    /// <summary>
	    /// Returns 0 or 1 rather than a bool so that -1 can mark an invalid value.
	    /// </summary>
	    private int getBoolIndex(string para)
	    {
		    if(para == "FALSE")		{return 0;	    }
		    if(para == "TRUE")		{return 1;	    }
		    return -1;
	    }

	    private int getCommMsgIndex(string para)
	    {
		    if(para == "OFF")		    {return 0;	}
		    if(para == "HEADER")		{return 1;	}
		    if(para == "HEADER_TEXT")	{return 2;	}
		    return -1;
	    }

        /// <summary>
        /// Runs when the MaximumSize property changes, not when the user maximizes, and puts the
        /// form back to Normal.
        /// </summary>
        private void formMain_MaximumSizeChanged(object sender, System.EventArgs e)
        {

            this.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Arms the restore logic in formMain_SizeChanged when the MinimumSize property changes.
        /// </summary>
        private void formMain_MinimumSizeChanged(object sender, System.EventArgs e)
        {
            this.min_flag = 1;
        }

        /// <summary>
        /// min_flag is a one-shot state. A value of 0 means the first size event only arms it to 1.
        /// A value of 1 means a return to Normal restores the layout once, then it moves to 2. A
        /// value of 2 or more means every later event is ignored. Minimizing resets it to 1.
        /// </summary>
        private void formMain_SizeChanged(object sender, System.EventArgs e)
        {
            // Minimizing only re-arms; the restore work waits for the next event that sees a
            // Normal window.
            if(this.WindowState == FormWindowState.Minimized) {this.min_flag = 1;return;}
            if(this.min_flag >= 2) {return;}
            if(this.min_flag == 0) {this.min_flag = 1;return;}
            if(this.WindowState == FormWindowState.Normal)
            {
                // In the TEST_MODE branch the added height is at once replaced by org_h and org_w,
                // so the form returns to the size recorded in Load, and the log window is restored
                // and shown. Otherwise the height is org_h less 118 pixels (114 + 4), so 300 would
                // become 182.
                this.Refresh();
                this.min_flag = 2;
                if(this.TEST_MODE)
                {
                    this.Height = this.Height + this.grpDebug.Height + 4 ;
                    this.grpDebug.Visible = true;
                    this.Height = this.org_h ;
                    this.Width  = this.org_w ;
                    fLog.WindowState = FormWindowState.Normal;
                    fLog.do_refresh();
                    this.fLog.Show();
                }else{
                    this.Height = this.org_h - this.grpDebug.Height - 4 ;
                    this.grpDebug.Visible = false;
                    this.Height = this.org_h - this.grpDebug.Height - 4 ;
                }
            }
            // A state that is neither Normal nor minimized also ends at 2, so the restore runs at
            // most once per minimize.
            this.min_flag =2;
        }

        /// <summary>
        /// Runs twice. The first tick builds the log window, registers it with the driver, hides
        /// grpDebug and re-arms for 2 seconds; the second tick starts communication. Disabling
        /// first stops further ticks, and only the first branch turns the timer back on, so
        /// init_state ends at 2.
        /// </summary>
        private void timerInit_Tick(object sender, System.EventArgs e)
        {
            timerInit.Enabled=false;
            if(init_state == 0)
            {
                this.fLog = new formLog();
                this.menuLogVisible.Enabled   = false;
                this.menuLogInvisible.Enabled = true; 
                this.fLog.tag = 0;
                this.fLog.fm  = this;
                fLog.Show();
                // Hides grpDebug and forces TEST_MODE off, whatever config.def said.
                this.menuOptionOff_Click(sender, e);
                // Mono raises no SizeChanged when a minimized form is restored, only Activated.
                this.Activated += new System.EventHandler(this.formMain_SizeChanged);
                // The log window's handle, not this form's, is registered for both message ids.
                HSMS.DSH_set_form_log_handle(this.fLog.Handle, WM_DISP_MSG);
                HSMS.DSH_set_form_handle(this.fLog.Handle, WM_DISP_DSHDR2);
                // Index 1 is no display. Its change handler resets the driver's control-code
                // display and logs through fLog, which is why fLog is created first.
                this.cbCtrlCode.SelectedIndex = 1;
                init_state ++;
                timerInit.Interval = 2000 ;
                timerInit.Enabled=true;
            }else{
              // Only WS_MINIMIZE from config.def is applied here, and both windows are minimized
              // before Start runs.
              if(WINDOWS_STATE == WS_MINIMIZE){
                    this.WindowState = FormWindowState.Minimized;
                    fLog.WindowState = FormWindowState.Minimized;
                }
                this.btnStart_Click(sender, e);
                init_state ++;
            }
        }

        /// <summary>
        /// Adds grpDebug's height plus 4 back to the form. The menu item is disabled while the
        /// group is shown, so the menu cannot add the height twice.
        /// </summary>
        private void menuOptionOn_Click(object sender, System.EventArgs e)
        {
            this.TEST_MODE = true;
            this.menuOptionOn.Enabled = false;
            this.menuOptionOff.Enabled = true;
            this.Height = this.Height + this.grpDebug.Height + 4 ;
            this.grpDebug.Visible = true;
        }

        private void menuOptionOff_Click(object sender, System.EventArgs e)
        {
            this.Height = this.Height - this.grpDebug.Height - 4 ;
            this.grpDebug.Visible = false;
            this.TEST_MODE = false;
            this.menuOptionOn.Enabled = true;
            this.menuOptionOff.Enabled = false;
        }

        /// <summary>
        /// The two log menu items are kept opposite, so only the item that would change the log
        /// window's visibility is enabled.
        /// </summary>
        private void menuLogVisible_Click(object sender, System.EventArgs e)
        {
            this.fLog.Visible = true;
            this.menuLogVisible.Enabled   = false;
            this.menuLogInvisible.Enabled = true; 
        }

        private void menuLogInvisible_Click(object sender, System.EventArgs e)
        {
            this.fLog.Visible = false;
            this.menuLogVisible.Enabled   = true;
            this.menuLogInvisible.Enabled = false; 
        }

        /// <summary>
        /// Index 0 turns control-code display on in the driver and any other index turns it off.
        /// Either way, the resulting type is read back and logged as three hex digits, so 10 logs
        /// as 0x00A.
        /// </summary>
        private void cbCtrlCode_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            int sw = this.cbCtrlCode.SelectedIndex;
            if(sw == 0){
                HSMS.D_SetDispControlCode();
                this.OutLog("---- SECS-I log : 制御ｺｰﾄﾞ表示をする");
                int tp = HSMS.D_GetDispControlCode();
                this.OutLog("     log disp type = 0x" + tp.ToString("X3") );
            }else{
                HSMS.D_ResetDispControlCode();
                this.OutLog("---- SECS-I log : 制御ｺｰﾄﾞ表示をしない");
                int tp = HSMS.D_GetDispControlCode();
                this.OutLog("     log disp type = 0x" + tp.ToString("X3") );
            }

        }
        /// <summary>
        /// The list window calls this when it closes so that f_rs no longer refers to it and the
        /// button opens it again.
        /// </summary>
        public void formRScount_closed()
        {
            f_rs = null;
            this.list_disp_flag = false;
            this.btnGetListCount.Text = "ﾒｯｾｰｼﾞﾘｽﾄ表示";
        }
        /// <summary>
        /// Toggles the list window. The first click opens a new formRScount at the left edge just
        /// below this form (Top = this.Height, since Load put this form at top 0), and the next
        /// click closes it.
        /// </summary>
        private void btnGetListCount_Click(object sender, System.EventArgs e)
        {
            if(this.list_disp_flag == false)
            {
                this.list_disp_flag = true;
                this.btnGetListCount.Text = "ﾒｯｾｰｼﾞﾘｽﾄ停止";
                f_rs = new formRScount();
                f_rs.Left = 0;
                f_rs.Top = this.Height;
                f_rs.Show();
            }else{
                this.list_disp_flag = false;
                this.btnGetListCount.Text = "ﾒｯｾｰｼﾞﾘｽﾄ表示";
                f_rs.Close();
            }
        }
    } // =================== ここまで ==========================
}    // =================== ここまで ==========================
