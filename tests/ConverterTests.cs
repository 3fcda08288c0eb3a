/*
 * Drives the converter's main window (formMain) and its log window (formLog) through the shared
 * Converter fixture and the Ui helpers, which run blocks on the UI thread, click named controls,
 * answer message boxes and read private fields by name. Nearly every test begins with
 * Converter.EnsureStarted so it works from a running converter whatever the previous test left.
 * Tests that stop ports, rewrite files or swap forms put things back in a finally block and then
 * call EnsureStarted again. Log checks compare two sinks: Converter.LogText is what the screen
 * shows, and Converter.LogFileText is what was filed, often cut at the file length taken before
 * the action so only new lines count.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DshApp;
using DshFormLib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The converter's jobs, run from its start (see Converter) on the UI thread.
    /// </summary>
    public class ConverterTests
    {
        /// <summary>
        /// Looks a control up by its designer name on the converter's main window, so tests can
        /// reach controls the form keeps private.
        /// </summary>
        static T Get<T>(string name) => Ui.Get<T>(Converter.Main, name);

        // C1
        [Fact]
        public void StartUp_reads_config_sets_captions_registers_the_log_window_and_starts_by_itself()
        {
            var m = Converter.Main;
            Assert.True(Converter.StartedMinimized);
            // The stored language value is "1", the value the About test pairs with the English
            // captions, which is why the button reads "Start" below.
            Assert.Equal("1", File.ReadAllText(Path.Combine(Converter.Bin, "language.txt")));
            Ui.Run(() =>
            {
                Assert.Equal("Start", Get<Button>("btnStart").Text);
                Assert.StartsWith("SECS/HSMS Protocol Converter Program-V3.0", m.Text);
                // The message-log flag reads 2, the same display choice index the C5 tests put
                // back in their finally blocks.
                Assert.Equal(2, m.get_msg_log_flag());
                Assert.StartsWith("STAND-IN", m.version_info);
                // The log window sits right against the main window: its left edge equals the main
                // window's left plus its width.
                Assert.Equal(m.Left + m.Width, m.fLog.Left);
            });
            // StartLog holds what start-up wrote, so it shows the driver was opened with the
            // relative ../cnf/comm.def path and that port 2 came up as SECS without any click.
            Assert.Contains("dshdr2 stand-in: driver started (../cnf/comm.def)", Converter.StartLog);
            Assert.Contains("port 2 (SECS) started", Converter.StartLog);
        }

        // C1
        [Fact]
        public void Config_bad_value_is_logged_and_read_on_an_unknown_key_ends_the_read()
        {
            Converter.EnsureStarted();
            string config = Path.Combine(Converter.Cnf, "config.def");
            string saved = File.ReadAllText(config);
            File.WriteAllText(config, "# remark\n\nlanguage = english\nTESTMODE=MAYBE\nWINDOWSSTATE=MINIMIZED\nFOO=1\nCOMMMSGSELECT=OFF\n");
            try
            {
                var f = Ui.Run(() => new formMain());
                string err = File.ReadAllText(Path.Combine(Converter.Cnf, "configErr.txt"));
                // Line numbers are 1-based and count remark and blank lines too; CRs are stripped
                // so the comparison holds whether the file is written with CRLF or LF.
                Assert.Equal("!! parameter err line = 4 TESTMODE=MAYBE\n!! command err line = 6 FOO=1\n", err.Replace("\r", ""));
                Assert.True(f.TEST_MODE);
                Assert.Equal(1, f.WINDOWS_STATE);
                Assert.Equal(1, f.DispMsgSw);
                Ui.Run(() => f.Dispose());
            }
            finally
            {
                // The saved text goes back even if an assertion fails, so later formMain instances
                // read the fixture's own settings.
                File.WriteAllText(config, saved);
            }
        }

        // C2
        [Fact]
        public void A_second_start_shows_Multiple_start_and_never_starts_the_driver()
        {
            var first = Converter.EnsureStarted();
            // Stopping the first window leaves port 1 not ready, so a not-ready result after the
            // wait shows the second window never started the driver.
            Ui.Click(first, "btnStop");
            formMain second = null;
            try
            {
                // Ui.Answer runs the action, presses the given button on the message box it raises
                // and returns the box's text.
                Assert.Contains("DSHConverter.exe : Multiple start.", Ui.Answer(() =>
                {
                    second = new formMain();
                    second.Show();
                }, DialogResult.OK));
                // The converter starts by itself after opening (C1), so 2.5 s gives any such start
                // time to happen before port 1 is checked.
                Thread.Sleep(2500);
                Assert.Equal(HSMS.EI_NOT_READY, Ui.Run(() => HSMS.D_CheckReady(1)));
                Assert.False(Ui.Run(() => Ui.Get<Button>(second, "btnStart").Enabled));
            }
            finally
            {
                Ui.Run(() =>
                {
                    second?.Close();
                    // fm and sys_err are statics shared by every formMain, so the first window is
                    // made current again and sys_err is zeroed before the restart below.
                    formMain.fm = first;
                    Ui.Set(typeof(formMain), "sys_err", 0);
                });
                Converter.EnsureStarted();
            }
        }

        // C3
        [Fact]
        public void Stop_stops_ports_and_driver_in_reverse_order_and_Start_starts_them_again()
        {
            var m = Converter.EnsureStarted();
            // The file length before the stop marks where this test's lines begin; the Substring
            // calls below keep only what was written after it.
            long from = new FileInfo(Converter.LogFile).Length;
            Ui.Click(m, "btnStop");
            Ui.Run(() =>
            {
                Assert.True(Get<Button>("btnStart").Enabled);
                Assert.False(Get<Button>("btnStop").Enabled);
                Assert.Equal(Color.FromArgb(150, 255, 150), Get<Button>("btnStart").BackColor);
                Assert.Equal(HSMS.EI_NOT_READY, HSMS.D_CheckReady(1));
                Assert.Equal(HSMS.EI_NOT_READY, HSMS.D_CheckReady(2));
            });
            string stopped = Converter.LogFileText().Substring((int)from);
            // Ports stop in reverse order, port 2 before port 1, and the driver goes last.
            Assert.True(stopped.IndexOf("port 2 stopped") < stopped.IndexOf("port 1 stopped"));
            Assert.True(stopped.IndexOf("port 1 stopped") < stopped.IndexOf("driver stopped"));

            // Start reverses the stop: both ports report 0 from D_CheckReady and the Stop button
            // takes its red colour.
            Ui.Click(m, "btnStart");
            Ui.Run(() =>
            {
                Assert.False(Get<Button>("btnStart").Enabled);
                Assert.Equal(Color.FromArgb(255, 138, 138), Get<Button>("btnStop").BackColor);
                Assert.Equal(0, HSMS.D_CheckReady(1));
                Assert.Equal(0, HSMS.D_CheckReady(2));
            });
        }

        // C3
        [Fact]
        public void Start_without_comm_def_shows_the_box_and_stays_stopped()
        {
            var m = Converter.EnsureStarted();
            Ui.Click(m, "btnStop");
            string comm = Path.Combine(Converter.Cnf, "comm.def");
            // The file is moved aside rather than deleted so the finally block can bring back the
            // exact same file.
            File.Move(comm, comm + ".away");
            try
            {
                Assert.StartsWith("comm.def file not found.", Ui.Answer(() => Get<Button>("btnStart").PerformClick(), DialogResult.OK));
                // Ui.Wait polls the condition until it holds, because the buttons settle only
                // after the box has been answered.
                Assert.True(Ui.Wait(() => Get<Button>("btnStart").Enabled && !Get<Button>("btnStop").Enabled));
                Assert.Equal(HSMS.EI_NOT_READY, Ui.Run(() => HSMS.D_CheckReady(1)));
            }
            finally
            {
                File.Move(comm + ".away", comm);
                Converter.EnsureStarted();
            }
        }

        // C3
        [Fact]
        public void A_port_that_fails_shows_the_box_and_stops_both_ports_and_the_driver()
        {
            var m = Converter.EnsureStarted();
            Ui.Click(m, "btnStop");
            string comm = Path.Combine(Converter.Cnf, "comm.def");
            // Only port 1 (HSMS) is defined, so the SECS port fails; the box names SECS_PORT and
            // the whole start is undone: port 1 is not ready and D_StopDriver returns
            // EI_DVR_NOT_OPENED because the driver is already closed.
            File.WriteAllText(comm, "PORT 1 HSMS\nDEVICE 1 1 45\n");
            try
            {
                Assert.Equal("!!! Please check the connection of SECS_PORT", Ui.Answer(() => Get<Button>("btnStart").PerformClick(), DialogResult.OK));
                Assert.True(Ui.Wait(() => Get<Button>("btnStart").Enabled));
                Ui.Run(() =>
                {
                    Assert.Equal(HSMS.EI_NOT_READY, HSMS.D_CheckReady(1));
                    Assert.Equal(HSMS.EI_DVR_NOT_OPENED, HSMS.D_StopDriver());
                });
            }
            finally
            {
                // CommDef is the fixture's comm.def text; writing it back undoes the one-port file
                // above.
                File.WriteAllText(comm, Converter.CommDef);
                Converter.EnsureStarted();
            }
        }

        // C4
        [Fact]
        public void Lamps_follow_D_CheckReady_of_port_1_and_port_2()
        {
            Converter.EnsureStarted();
            // The lamps are refreshed on their own, so the test waits until both turn Lime rather
            // than reading them once.
            Assert.True(Ui.Wait(() => Get<Button>("lampHSMS").BackColor == Color.Lime && Get<Button>("lampSECS").BackColor == Color.Lime));
            try
            {
                // Port 2 is stopped through the driver, not the form, so the lamp can only follow
                // D_CheckReady; port 1's lamp must stay Lime.
                Ui.Run(() => HSMS.D_StopPort(2));
                Assert.True(Ui.Wait(() => Get<Button>("lampSECS").BackColor == Color.Gray));
                Assert.Equal(Color.Lime, Ui.Run(() => Get<Button>("lampHSMS").BackColor));
            }
            finally
            {
                Ui.Run(() => HSMS.D_StartPort(2));
            }
            Assert.True(Ui.Wait(() => Get<Button>("lampSECS").BackColor == Color.Lime));
        }

        // C5
        [Fact]
        public void Program_lines_are_stamped_shown_by_the_display_choice_and_all_filed()
        {
            var m = Converter.EnsureStarted();
            var choice = Get<ComboBox>("cbMsgSw");
            try
            {
                // Worked trace over choices 0, 1 and 2: choice 0 shows only OutLog lines, 1 adds
                // OutLogExt and 2 adds OutLogExt_A, while every line is filed whatever the choice.
                for (int i = 0; i < 3; i++)
                {
                    Ui.Run(() =>
                    {
                        choice.SelectedIndex = i;
                        m.OutLog("out-" + i);
                        m.OutLogExt("ext-" + i);
                        m.OutLogExt_A("exa-" + i);
                    });
                }
            }
            finally
            {
                // Choice 2 shows everything and is the value the other tests expect.
                Ui.Run(() => choice.SelectedIndex = 2);
            }
            string shown = Converter.LogText, filed = Converter.LogFileText();
            foreach (var line in new[] { "out-0", "out-1", "ext-1", "out-2", "ext-2", "exa-2" })
                Assert.Matches(@"\d\d-\d\d-\d\d \d\d:\d\d:\d\d\.\d\d " + line + "\r\n", shown);
            foreach (var line in new[] { "ext-0", "exa-0", "exa-1" })
                Assert.DoesNotContain(line, shown);
            // Only the minutes, seconds and hundredths before the text are matched, so the pattern
            // holds whatever the file puts ahead of them.
            foreach (var line in new[] { "out-0", "ext-0", "exa-0", "exa-1", "exa-2" })
                Assert.Matches(@"\d\d:\d\d\.\d\d " + line + "\r\n", filed);
        }

        // C5
        [Fact]
        public void Driver_lines_of_type_1_are_always_shown_and_of_type_2_by_the_display_choice()
        {
            var m = Converter.EnsureStarted();
            var choice = Get<ComboBox>("cbMsgSw");
            // The screen is erased first so "shown" holds only this test's lines.
            Ui.Click(m.fLog, "btnErase");
            long from = new FileInfo(Converter.LogFile).Length;
            try
            {
                Ui.Run(() =>
                {
                    choice.SelectedIndex = 0;
                    // Starting device 1 under choice 0 still shows "device 1 started", which is
                    // the type-1 line that ignores the choice.
                    HSMS.D_StartDevice(1);
                });
                for (uint i = 0; i < 3; i++)
                {
                    Ui.Run(() => choice.SelectedIndex = (int)i);
                    // Worked trace: i = 0, 1, 2 sends S1F11, S1F13 and S1F15 under choices 0, 1
                    // and 2. S1F11 is filed but not shown, the other two headers are shown, and
                    // the item line "<U1[1] 7>" is filed three times but shown only once, under
                    // choice 2.
                    Assert.Equal(0, Converter.SendRequest(1, 1, 11 + 2 * i));
                }
            }
            finally
            {
                Ui.Run(() =>
                {
                    HSMS.D_StopDevice(1);
                    choice.SelectedIndex = 2;
                });
            }
            string shown = Converter.LogText, filed = Converter.LogFileText().Substring((int)from);
            Assert.Contains("device 1 started on port 1", shown);
            Assert.DoesNotContain("S1F11 W", shown);
            Assert.Contains("PT-01 S1F13 W send", shown);
            Assert.Contains("PT-01 S1F15 W send", shown);
            Assert.Single(shown.Split('\n'), l => l.EndsWith("  <U1[1] 7>\r"));
            Assert.Contains("PT-01 S1F11 W send", filed);
            Assert.Equal(3, filed.Split('\n').Count(l => l.EndsWith("  <U1[1] 7>\r")));
        }

        // C5
        [Fact]
        public void Pause_keeps_filing_erase_clears_the_screen_and_the_counter_counts_shown_lines()
        {
            var m = Converter.EnsureStarted();
            var log = m.fLog;
            var onOff = Ui.Get<ComboBox>(log, "cbLogOnOff");
            // log_count is a static on formLog; it is read first because the counter carries over
            // from earlier tests.
            int count = Ui.Get<int>(typeof(formLog), "log_count");
            Ui.Run(() =>
            {
                // Index 0 pauses the screen and index 1 resumes it.
                onOff.SelectedIndex = 0;
                m.OutLog("while paused");
                onOff.SelectedIndex = 1;
                m.OutLog("after resume");
            });
            Assert.DoesNotContain("while paused", Converter.LogText);
            Assert.Contains("after resume", Converter.LogText);
            Assert.Contains("while paused", Converter.LogFileText());
            // The counter rose by one: the line written while paused was filed but not counted.
            Assert.Equal((count + 1).ToString(), Ui.Run(() => Ui.Get<Label>(log, "labCount").Text));

            Ui.Click(log, "btnErase");
            // Erase empties the screen but keeps the counter: one more line after it brings the
            // counter to count + 2.
            Assert.Equal("", Converter.LogText);
            Assert.Contains("after resume", Converter.LogFileText());
            Ui.Run(() => m.OutLog("after erase"));
            Assert.Equal((count + 2).ToString(), Ui.Run(() => Ui.Get<Label>(log, "labCount").Text));
        }

        // C5
        [Fact]
        public void Reset_log_file_asks_first_and_empties_the_file_only_on_Yes()
        {
            var m = Converter.EnsureStarted();
            Ui.Run(() => m.OutLog("before reset"));
            // Answering No leaves the file as it was; the prompt is compared exactly, trailing
            // space included.
            Assert.Equal("Reset current log file ? ", Ui.Answer(() => Ui.Get<Button>(m.fLog, "btnResetFile").PerformClick(), DialogResult.No));
            Assert.Contains("before reset", Converter.LogFileText());

            Ui.Answer(() => Ui.Get<Button>(m.fLog, "btnResetFile").PerformClick(), DialogResult.Yes);
            Ui.Run(() => m.OutLog("after reset"));
            string filed = Converter.LogFileText();
            Assert.DoesNotContain("before reset", filed);
            Assert.Contains("after reset", filed);
        }

        // C5
        [Fact]
        public void Screen_keeps_at_most_3000_lines_by_dropping_the_oldest_500()
        {
            var m = Converter.EnsureStarted();
            Ui.Click(m.fLog, "btnErase");
            Ui.Run(() =>
            {
                for (int i = 1; i <= 3001; i++) m.OutLog("line " + i);
            });
            Assert.Equal(2501, formLog.LogList.Items.Count);
            string shown = Converter.LogText;
            Assert.DoesNotContain(" line 500\r\n", shown);
            Assert.Contains(" line 501\r\n", shown);
            Assert.EndsWith(" line 3001\r\n", shown);
            // The screen is left empty for the tests that follow.
            Ui.Click(m.fLog, "btnErase");
        }

        // C5
        [Fact]
        public void Resizing_the_log_window_keeps_the_layout()
        {
            var log = Converter.EnsureStarted().fLog;
            // Each margin is a distance from the window's bottom or right edge, so equal margins
            // at both sizes mean the text box stretches and the buttons stay anchored to the
            // bottom.
            Func<int[]> margins = () => new[]
            {
                log.Height - Ui.Get<TextBox>(log, "txtLog").Height,
                log.Width - Ui.Get<TextBox>(log, "txtLog").Width,
                log.Height - Ui.Get<Button>(log, "btnErase").Top,
                log.Height - Ui.Get<Button>(log, "btnResetFile").Top,
            };
            Ui.Run(() =>
            {
                // The window is made Normal first, since a minimized window does not take a new
                // size.
                log.WindowState = FormWindowState.Normal;
                log.Size = new Size(600, 700);
            });
            Assert.True(Ui.Wait(() => log.Size == new Size(600, 700)));
            int[] before = Ui.Run(margins);
            Ui.Run(() => log.Size = new Size(520, 640));
            Assert.True(Ui.Wait(() => log.Size == new Size(520, 640)));
            Assert.Equal(before, Ui.Run(margins));
        }

        // C5
        [Fact]
        public void A_month_change_deletes_the_files_of_the_month_two_before()
        {
            var m = Converter.EnsureStarted();
            // Worked example: if today falls in March, "last" is February and "old" is January;
            // January's files must go and February's stay.
            DateTime today = DateTime.Today, last = today.AddMonths(-1), old = today.AddMonths(-2);
            string name(DateTime d, int day) => Path.Combine(Converter.LogDir, "DSHConverter-" + d.ToString("yyyy-MM-") + day.ToString("00") + ".log");
            // The last day of the old month is checked too, so more than just day 1 of that month
            // gets deleted.
            int lastDay = DateTime.DaysInMonth(old.Year, old.Month);
            foreach (var f in new[] { name(old, 1), name(old, lastDay), name(last, 1) }) File.WriteAllText(f, "x");
            Ui.Run(() =>
            {
                // Putting log_file_time in last month makes the next OutLog see a month change.
                Ui.Set(m.fLog, "log_file_time", last);
                m.OutLog("first line of the month");
            });
            // The deletion is waited for rather than checked at once.
            Assert.True(Ui.Wait(() => !File.Exists(name(old, 1)) && !File.Exists(name(old, lastDay))));
            Assert.True(File.Exists(name(last, 1)));
            Assert.Contains("first line of the month", Converter.LogFileText());
            // Removes the last-month file this test created.
            File.Delete(name(last, 1));
        }

        // C5
        [Fact]
        public void Start_writes_the_banner_with_the_serial_number_into_the_log()
        {
            var m = Converter.EnsureStarted();
            Ui.Click(m, "btnStop");
            Ui.Click(m.fLog, "btnErase");
            Ui.Click(m, "btnStart");
            // Start writes the banner on its own schedule, so the test waits for the banner's
            // company line before checking the rest.
            Assert.True(Ui.Wait(() => Converter.LogText.Contains(" Sample Works Ltd.\r\n")));
            // The banner includes the serial number from version_info on a line of its own.
            Assert.Contains(" " + m.version_info + "\r\n", Converter.LogText);
        }

        // C6
        [Fact]
        public void Log_and_Option_menus_and_Ctrl_D_show_and_hide_their_parts()
        {
            var m = Converter.EnsureStarted();
            // Hiding the log window through the menu enables the menu item that shows it again.
            Ui.Click(m, "menuLogInvisible");
            Ui.Run(() =>
            {
                Assert.False(m.fLog.Visible);
                Assert.True(Get<ToolStripMenuItem>("menuLogVisible").Enabled);
            });
            Ui.Click(m, "menuLogVisible");
            Assert.True(Ui.Run(() => m.fLog.Visible));

            // Each height change is confirmed by the window manager a moment later.
            var panel = Get<GroupBox>("grpDebug");
            // Sleeps 300 ms before reading the height so the value the window manager confirms is
            // the one compared.
            Func<int> settled = () =>
            {
                Thread.Sleep(300);
                return Ui.Run(() => m.Height);
            };
            int height = settled();
            Ui.Click(m, "menuOptionOn");
            // Worked number: turning options on grows the window by the debug panel's height plus
            // 4, so a 200-pixel window with a 150-pixel panel becomes 354.
            Assert.Equal(height + Ui.Run(() => panel.Height) + 4, settled());
            Ui.Run(() => Assert.True(m.TEST_MODE && panel.Visible));
            Ui.Click(m, "menuOptionOff");
            Assert.Equal(height, settled());
            Ui.Run(() => Assert.False(m.TEST_MODE || panel.Visible));
            // OnKeyDown is protected and is called by name; Ctrl+D toggles test mode and the panel
            // just as the Option menu items do.
            Ui.Run(() => Ui.Call(m, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.D)));
            Assert.Equal(height + Ui.Run(() => panel.Height) + 4, settled());
            Ui.Run(() => Assert.True(m.TEST_MODE && panel.Visible));
            Ui.Run(() => Ui.Call(m, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.D)));
            Assert.Equal(height, settled());
            Ui.Run(() => Assert.False(m.TEST_MODE || panel.Visible));
        }

        // C6
        [Fact]
        public void File_Exit_stops_the_ports_and_the_driver_as_Stop_does()
        {
            var m = Converter.EnsureStarted();
            // Cancelling the close keeps the window alive for later tests; the stop checked below
            // still takes place.
            FormClosingEventHandler keep = (s, e) => e.Cancel = true;
            Ui.Run(() => m.FormClosing += keep);
            long from = new FileInfo(Converter.LogFile).Length;
            try
            {
                Ui.Click(m, "menuExit");
                Ui.Run(() =>
                {
                    Assert.True(Get<Button>("btnStart").Enabled);
                    Assert.Equal(HSMS.EI_NOT_READY, HSMS.D_CheckReady(1));
                    Assert.Equal(HSMS.EI_NOT_READY, HSMS.D_CheckReady(2));
                });
                string stopped = Converter.LogFileText().Substring((int)from);
                Assert.Contains("dshdr2 stand-in: driver stopped", stopped);
                // The driver reports no message blocks held when it stops.
                Assert.Contains("dshdr2 stand-in: message blocks held = 0", stopped);
            }
            finally
            {
                Ui.Run(() => m.FormClosing -= keep);
                Converter.EnsureStarted();
            }
        }

        // C7
        [Fact]
        public void About_shows_the_serial_number_and_time_stamps_with_captions_in_the_language()
        {
            var m = Converter.EnsureStarted();
            // The expected build time is the exe's last write time in the current culture's
            // default format, the same text the About box shows.
            string built = File.GetLastWriteTime(Path.Combine(Converter.Bin, "DSHConverter.exe")).ToString();
            try
            {
                // Each tuple pairs a language value with the caption and time prefix expected for
                // it: 1 gives the English captions and 0 the Japanese ones.
                foreach (var (language, caption, created) in new[] { (1, "DSHConverter Program", "Created Time "), (0, "DSHConverterプログラム", "生成日時 ") })
                {
                    formMain.LANGUAGE = language;
                    Ui.Click(m, "menuAbout");
                    Ui.Run(() =>
                    {
                        var help = Application.OpenForms.OfType<formHelp>().Single();
                        Assert.Equal(caption, help.Text);
                        Assert.StartsWith(" STAND-IN", Ui.Get<TextBox>(help, "txtVersion").Text);
                        Assert.Equal(created + built, Ui.Get<TextBox>(help, "t_service").Text);
                        // The driver's line reads the created prefix followed by " : N/A".
                        Assert.Equal(created + " : N/A", Ui.Get<TextBox>(help, "t_dshdr2").Text);
                        Ui.Get<Button>(help, "btnOK").PerformClick();
                    });
                }
            }
            finally
            {
                // English is set back whatever happened, since LANGUAGE is a static shared by
                // every test.
                formMain.LANGUAGE = formMain.ENGLISH_LANG;
            }
        }

        // C8
        [Fact]
        public void Control_code_choice_sets_or_resets_the_driver_flag_and_logs_the_new_value()
        {
            var m = Converter.EnsureStarted();
            var choice = Get<ComboBox>("cbCtrlCode");
            // Picks a choice by its caption text rather than by a fixed index.
            Action<string> pick = caption => Ui.Run(() => choice.SelectedIndex = choice.Items.IndexOf(caption));
            try
            {
                pick("Display");
                Assert.NotEqual(0, Ui.Run(() => HSMS.D_GetDispControlCode()));
                // Choosing Display sets the driver flag and logs the new value as 0x001; choosing
                // No Display in the finally block resets it and logs 0x000.
                Assert.EndsWith("     log disp type = 0x001\r\n", Converter.LogText);
            }
            finally
            {
                pick("No Display");
            }
            Assert.Equal(0, Ui.Run(() => HSMS.D_GetDispControlCode()));
            Assert.EndsWith("     log disp type = 0x000\r\n", Converter.LogText);
        }

        // C8
        [Fact]
        public void Message_list_window_shows_the_driver_counts_and_tells_the_main_window_when_it_closes()
        {
            var m = Converter.EnsureStarted();
            // f_rs is a static on formMain that holds the list window and is null while no list
            // window is open.
            Func<formRScount> list = () => Ui.Get<formRScount>(typeof(formMain), "f_rs");
            Ui.Click(m, "menuOptionOn");
            Ui.Run(() => HSMS.D_StartDevice(1));
            try
            {
                // After one S1F1 request on port 1 the list shows one received and one sent HSMS
                // message not yet handled, and none for SECS.
                Assert.Equal(0, Converter.SendRequest(1, 1, 1));
                Ui.Click(m, "btnGetListCount");
                Assert.True(Ui.Wait(() => Ui.Get<TextBox>(list(), "txtListCount").Text ==
                    "\r\nHSMS 受信未処理ﾒｯｾｰｼﾞ数 = 1\r\nHSMS 送信未処理ﾒｯｾｰｼﾞ数 = 1\r\nSECS 受信未処理ﾒｯｾｰｼﾞ数 = 0\r\nSECS 送信未処理ﾒｯｾｰｼﾞ数 = 0"));
                // A second click on the same button closes the list window and clears f_rs.
                Ui.Click(m, "btnGetListCount");
                Assert.Null(list());

                Ui.Click(m, "btnGetListCount");
                // Closing the list window itself also clears f_rs and resets the button's caption,
                // so the next click opens a new window.
                Ui.Run(() => list().Close());
                Assert.Null(list());
                Assert.Equal("ﾒｯｾｰｼﾞﾘｽﾄ表示", Ui.Run(() => Get<Button>("btnGetListCount").Text));
                Ui.Click(m, "btnGetListCount");
                Assert.NotNull(list());
            }
            finally
            {
                Ui.Run(() => list()?.Close());
                Ui.Run(() => HSMS.D_StopDevice(1));
                Ui.Click(m, "menuOptionOff");
            }
        }

        // C9
        [Fact]
        public void Restore_after_minimize_gives_back_the_layout_and_in_test_mode_the_log_window()
        {
            var m = Converter.EnsureStarted();
            Ui.Click(m, "menuOptionOn");
            try
            {
                Ui.Run(() => m.WindowState = FormWindowState.Minimized);
                // min_flag becomes 1 once the main window is minimized and 2 once it is restored.
                Assert.True(Ui.Wait(() => m.WindowState == FormWindowState.Minimized && Ui.Get<int>(m, "min_flag") == 1));
                Ui.Run(() => m.fLog.WindowState = FormWindowState.Minimized);
                Assert.True(Ui.Wait(() => m.fLog.WindowState == FormWindowState.Minimized));
                Ui.Run(() =>
                {
                    m.WindowState = FormWindowState.Normal;
                    m.Activate();
                });
                Assert.True(Ui.Wait(() => m.fLog.WindowState == FormWindowState.Normal && Ui.Get<int>(m, "min_flag") == 2));
                // Restoring puts the main window back to the height held in org_h.
                Assert.True(Ui.Wait(() => m.Height == Ui.Get<int>(m, "org_h")));
                Assert.True(Ui.Run(() => Get<GroupBox>("grpDebug").Visible));
            }
            finally
            {
                Ui.Click(m, "menuOptionOff");
            }
        }

        // C9
        [Fact]
        public void The_form_never_stays_maximized_and_a_session_end_closes_it_the_normal_way()
        {
            var m = Converter.EnsureStarted();
            Ui.Run(() =>
            {
                m.WindowState = FormWindowState.Maximized;
                // The size limit below the requested maximized size goes with the form returning
                // to Normal; the limit is removed again right after.
                m.MaximumSize = new Size(1000, 800);
            });
            Assert.True(Ui.Wait(() => m.WindowState == FormWindowState.Normal));
            Ui.Run(() => m.MaximumSize = Size.Empty);

            FormClosingEventHandler keep = (s, e) => e.Cancel = true;
            Ui.Run(() => m.FormClosing += keep);
            try
            {
                // WM_QUERYENDSESSION is sent straight to the window; it stops the converter like
                // Stop, while the cancelling handler keeps the window open.
                Ui.Run(() => WinAPI.SendMessage(m.Handle, wm_msg.WM_QUERYENDSESSION, IntPtr.Zero, 0));
                Ui.Run(() =>
                {
                    Assert.True(Get<Button>("btnStart").Enabled);
                    Assert.Equal(HSMS.EI_NOT_READY, HSMS.D_CheckReady(1));
                });
            }
            finally
            {
                Ui.Run(() => m.FormClosing -= keep);
                Converter.EnsureStarted();
            }
        }
    }
}
