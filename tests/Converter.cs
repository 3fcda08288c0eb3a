using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DshApp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The converter as its users start it: from a bin folder beside cnf\ (comm.def, config.def)
    /// and log\. Its single-instance lock lasts as long as the process, so one start serves all
    /// tests, and a test that stops it starts it again.
    /// </summary>
    static class Converter
    {
        public const string CommDef = "PORT 1 HSMS\nPORT 2 SECS\nDEVICE 1 1 45\nDEVICE 2 2 45\n";
        public static readonly string Bin = Path.GetDirectoryName(typeof(Converter).Assembly.Location);
        public static readonly string Cnf = Path.GetFullPath(Path.Combine(Bin, "../cnf"));
        public static readonly string LogDir = Path.GetFullPath(Path.Combine(Bin, "../log"));
        public static string LogFile => Path.Combine(LogDir, "DSHConverter-" + DateTime.Today.ToString("yyyy-MM-dd") + ".log");

        /// <summary>What start-up left: both windows minimized, and the log window's text.</summary>
        public static bool StartedMinimized;
        public static string StartLog;
        static formMain main;

        public static formMain Main
        {
            get
            {
                if (main == null) Start();
                return main;
            }
        }

        public static string LogText => Ui.Run(() => Ui.Get<TextBox>(main.fLog, "txtLog").Text);

        public static string LogFileText()
        {
            using (var s = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(s).ReadToEnd();
        }

        public static bool Started => Ui.Run(() => Ui.Get<Button>(main, "btnStop").Enabled);

        static void Start()
        {
            Directory.SetCurrentDirectory(Bin);
            Directory.CreateDirectory(Cnf);
            File.WriteAllText(Path.Combine(Cnf, "comm.def"), CommDef);
            File.WriteAllText(Path.Combine(Cnf, "config.def"),
                "LANGUAGE=ENGLISH\nTESTMODE=TRUE\nWINDOWSSTATE=MINIMIZED\nCOMMMSGSELECT=HEADER_TEXT\n");
            main = Ui.Run(() =>
            {
                var f = new formMain();
                f.Show();
                return f;
            });
            Assert.True(Ui.Wait(() => Started, 10000), "Start was not pressed by itself");
            Ui.Wait(() => LogText.Contains("Sample Works Ltd."), 2000);
            StartedMinimized = Ui.Run(() => main.WindowState == FormWindowState.Minimized
                                            && main.fLog.WindowState == FormWindowState.Minimized);
            StartLog = LogText;
        }

        /// <summary>
        /// Presses Start when a test left the converter stopped, and shows both windows as normal
        /// once the main window's restore after minimize is done.
        /// </summary>
        public static formMain EnsureStarted()
        {
            var m = Main;
            if (!Started) Ui.Click(m, "btnStart");
            Assert.True(Started);
            Ui.Run(() =>
            {
                m.fLog.WindowState = FormWindowState.Normal;
                m.WindowState = FormWindowState.Normal;
                m.Activate();
            });
            Ui.Wait(() => Ui.Get<int>(m, "min_flag") == 2);
            return m;
        }

        /// <summary>Presses Stop, so that the driver is free for the sample.</summary>
        public static void StopIfStarted()
        {
            if (main != null && Started) Ui.Click(main, "btnStop");
        }

        /// <summary>Sends a request S(s)F(f) W with one U1 item on a device, through the driver.</summary>
        public static int SendRequest(int device, uint s, uint f) => Ui.Run(() =>
        {
            var msg = new DSHMSG { stream = s, function = f, wbit = 1, length = 64, buffer = Marshal.AllocCoTaskMem(64) };
            HSMS.D_InitItemPut(ref msg);
            byte item = 7;
            HSMS.D_PutItem_U1(ref msg, HSMS.ICODE_U1, ref item, 1);
            int trid = 0;
            int ret = HSMS.D_SendRequest(device, ref msg, ref trid);
            Marshal.FreeCoTaskMem(msg.buffer);
            return ret;
        });
    }
}
