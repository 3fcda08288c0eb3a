/*
 * Runs the dshdr2 sample window, brought in through the extern alias sample, against the same
 * driver the converter uses, which is why the constructor stops the converter first. xUnit builds
 * a new instance per test, so each test gets a fresh window started in the bin folder with its own
 * comm.def. Dispose stops the driver and closes the window unless the test already did. Tests
 * click buttons by name and read the sample's text log, whose lines begin with a space and end
 * with a bare LF. StartAll starts driver, port and device in that order, and starting the device
 * also turns polling on.
 */
extern alias sample;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using SampleForm = sample::dshdr2Sample.formMain;

namespace Tests
{
    /// <summary>
    /// The sample's jobs, each from a new main window started in the folder of its comm.def
    /// (port 1 HSMS with device 1, T3 of 45 s, so that a slow poll times nothing out). The
    /// converter is stopped first: both share the one driver.
    /// </summary>
    public class SampleTests : IDisposable
    {
        /// <summary>
        /// The sample window under test, created on the UI thread by the constructor.
        /// </summary>
        readonly SampleForm f;

        public SampleTests()
        {
            Converter.StopIfStarted();
            // The working folder is the bin folder, so the relative comm.def written here is the
            // one the sample reads.
            Directory.SetCurrentDirectory(Converter.Bin);
            File.WriteAllText("comm.def", "PORT 1 HSMS\nDEVICE 1 1 45\n");
            f = Ui.Run(() =>
            {
                var s = new SampleForm();
                s.Show();
                return s;
            });
        }

        public void Dispose()
        {
            Ui.Run(() =>
            {
                // The Exit test has already disposed the window; otherwise the driver is stopped
                // before closing so the next test's start returns 0.
                if (!f.IsDisposed)
                {
                    Ui.Get<Button>(f, "btnStopDriver").PerformClick();
                    f.Close();
                }
            });
        }

        /// <summary>
        /// The log text is read on the UI thread.
        /// </summary>
        string Log => Ui.Run(() => Ui.Get<TextBox>(f, "txtLog").Text);

        void Click(params string[] buttons)
        {
            foreach (var b in buttons) Ui.Click(f, b);
        }

        void StartAll() => Click("btnStartDriver", "btnStartPort", "btnStartDevice");

        /// <summary>
        /// Polling is on while timer1 is enabled.
        /// </summary>
        bool Polling => Ui.Run(() => Ui.Get<System.Windows.Forms.Timer>(f, "timer1").Enabled);

        // D1
        [Fact]
        public void Driver_buttons_log_each_result_code()
        {
            Click("btnStartDriver", "btnStartDriver", "btnStopDriver", "btnStopDriver");
            // Worked result codes: a start while started returns -3 and a stop while stopped
            // returns -2.
            Assert.Equal(" D_StartDriver() = 0\n D_StartDriver() = -3\n D_StopDriver() = 0\n D_StopDriver() = -2\n", Log);
        }

        // D2
        [Fact]
        public void Starting_the_device_starts_polling_and_the_ready_lamp_which_the_port_stop_turns_black()
        {
            StartAll();
            // Starting the device also turns polling on, and the poll button then offers StopPoll.
            Assert.Contains(" D_StartPort(1) = 0\n D_StartDeveice(1) = 0\n", Log);
            Assert.True(Polling);
            Assert.Equal("StopPoll", Ui.Run(() => Ui.Get<Button>(f, "btnAutoPoll").Text));
            Assert.True(Ui.Wait(() => Ui.Get<Button>(f, "ready_lamp").BackColor == Color.Lime));

            Click("btnStopDevice", "btnStopPort", "btnStopPort");
            // Stopping a port that is already stopped returns -7, and the ready lamp turns black.
            Assert.Contains(" D_StopDeveice(1) = 0\n D_SopPort(1) = 0\n D_SopPort(1) = -7\n", Log);
            Assert.True(Ui.Wait(() => Ui.Get<Button>(f, "ready_lamp").BackColor == Color.Black));
        }

        // D3
        [Fact]
        public void Serial_number_is_logged()
        {
            Click("btnGetSerialNo");
            Assert.StartsWith("S/N = STAND-IN", Log);
        }

        // D4
        [Fact]
        public void Send_buttons_build_each_message_send_it_and_print_its_tree()
        {
            StartAll();
            // The first click turns polling off, so the five sends that follow (S1F13, the 64K
            // S6F11, S5F1, S6F11, S2F31) each log D_SendRequest(1) = 0 and print their tree.
            Click("btnAutoPoll", "btnS1F13", "btn64K", "btnS5F1", "btnS6F11", "btnS2F31");
            string log = Log;
            Assert.Equal(5, log.Split('\n').Count(l => l == " D_SendRequest(1) = 0"));
            Assert.Contains(" S1F13  send length=", log);
            Assert.Contains("<L 65\n", log);
            Assert.Contains("<A[256] = \"01234567", log);
            Assert.Contains(" <B[1] = 129>\n   <U4[1] = 4660>\n   <A[40] = \"ALTX------123456789012345678901234567890\">\n >\n", log);
            Assert.Contains("   <L 1\n     <L 2\n       <U4[1] = 2011>\n       <L 7\n", log);
            Assert.Contains(" S2F31  send length=1052672\n <A[16] = \"2009011211344502\">\n", log);
        }

        // D4
        [Fact]
        public void A_bulk_message_too_big_for_the_send_buffer_is_logged_as_a_put_error_and_not_sent()
        {
            StartAll();
            Ui.Run(() =>
            {
                // Choice 0 for cbLog and choice 6 for cbAn make the bulk message too big for the
                // send buffer, so putting stops at item 7 and nothing is sent.
                Ui.Get<ComboBox>(f, "cbLog").SelectedIndex = 0;
                Ui.Get<ComboBox>(f, "cbAn").SelectedIndex = 6;
            });
            Click("btn64K");
            Assert.EndsWith(" D_StartDeveice(1) = 0\n S6F11 PutItem error x = 7\n", Log);
        }

        // D5
        [Fact]
        public void Polling_answers_each_request_and_frees_each_reply()
        {
            StartAll();
            Click("btnS1F13", "btnS5F1", "btnS6F11", "btnS2F31");
            // Polling stays on from StartAll; the test waits up to 15 s for the last reply and
            // prints the log if it never comes.
            Assert.True(Ui.Wait(() => Log.Contains(" S2F0  recv"), 15000), Log);
            string log = Log;
            Assert.Contains(" S1F13 received\n S1F14 send response 結果 =0\n", log);
            Assert.Contains(" S1F14  recv length=23\n <L 2\n   <B[1] = 0>\n   <L 2\n     <A[6] = \"DSH100\">\n", log);
            Assert.Contains(" S5F2  recv", log);
            Assert.Contains(" S6F12  recv", log);
            // Each of the four requests is answered while polling, and the free TRID count back at
            // 256 shows every reply was freed.
            Assert.Equal(4, log.Split('\n').Count(l => l == " D_SendRequest() = OK(poll)"));
            Click("btnGetFreeTRID");
            Assert.EndsWith(" 空きtrid数 = 256\n", Log);
        }

        // D5
        [Fact]
        public void A_request_left_unanswered_past_T3_is_logged_as_timeout()
        {
            // The last number, 1, makes T3 1 s; with polling off, the 1.3 s sleep lets the request
            // run past it before the first manual poll.
            File.WriteAllText("comm.def", "PORT 1 HSMS\nDEVICE 1 1 1\n");
            StartAll();
            Click("btnAutoPoll", "btnS1F13");
            Thread.Sleep(1300);
            Click("btnPollDevice");
            Assert.EndsWith(" T3 timeout\n", Log);
            // The next poll still brings the S1F13 request in, and all TRIDs are free again
            // afterwards.
            Click("btnPollDevice");
            Assert.Contains(" S1F13 received", Log);
            Click("btnGetFreeTRID");
            Assert.EndsWith(" 空きtrid数 = 256\n", Log);
        }

        // D6
        [Fact]
        public void CheckReady_tells_ready_while_the_port_runs()
        {
            StartAll();
            Click("btnStatus", "btnStopPort", "btnStatus");
            // The device reads ready while its port runs and not ready after the port stops.
            Assert.Contains(" device-1 is ready (slected)\n D_SopPort(1) = 0\n device-1 is not ready\n", Log);
        }

        // D7
        [Fact]
        public void Free_TRID_count_drops_while_a_request_waits()
        {
            StartAll();
            Click("btnAutoPoll", "btnGetFreeTRID", "btnS2F31", "btnGetFreeTRID");
            string[] counts = Log.Split('\n').Where(l => l.StartsWith(" 空きtrid数")).ToArray();
            // With polling off, the waiting S2F31 request drops the free count from 256 to 254.
            Assert.Equal(new[] { " 空きtrid数 = 256", " 空きtrid数 = 254" }, counts);
        }

        // D8
        [Fact]
        public void Continuous_S6F11_counts_its_sends_and_stops_after_the_count_or_by_the_button()
        {
            StartAll();
            Ui.Run(() =>
            {
                Ui.Get<ComboBox>(f, "cbLog").SelectedIndex = 0;
                // Choice 0 for cbLog and choice 8 for cbS6F11 give a run that stops by itself at a
                // count of 10, leaving t_state at 0.
                Ui.Get<ComboBox>(f, "cbS6F11").SelectedIndex = 8;
            });
            Click("button1");
            Assert.Equal("S6F11 stop", Ui.Run(() => Ui.Get<Button>(f, "button1").Text));
            Assert.True(Ui.Wait(() => Ui.Get<int>(f, "t_state") == 0, 15000));
            Ui.Run(() =>
            {
                Assert.Equal("10", Ui.Get<TextBox>(f, "txtCount").Text);
                Assert.Equal("S6F11 go", Ui.Get<Button>(f, "button1").Text);
            });

            // Choice 18 gives a run long enough for the count to reach two digits, and the button
            // then stops it, turning timer3 off.
            Ui.Run(() => Ui.Get<ComboBox>(f, "cbS6F11Count").SelectedIndex = 18);
            Click("button1");
            Assert.True(Ui.Wait(() => Ui.Get<TextBox>(f, "txtCount").Text.Length > 1));
            Click("button1");
            Ui.Run(() =>
            {
                Assert.False(Ui.Get<System.Windows.Forms.Timer>(f, "timer3").Enabled);
                Assert.Equal("S6F11 go", Ui.Get<Button>(f, "button1").Text);
            });
        }

        // D9
        [Fact]
        public void Erase_clears_the_log_resizing_keeps_the_layout_and_Exit_closes()
        {
            Click("btnGetSerialNo", "btnErase");
            Assert.Equal("", Log);
            Ui.Run(() =>
            {
                f.Size = new Size(700, 520);
                // Setting Size does not raise OnResizeEnd, so it is called by name to run the
                // layout code.
                Ui.Call(f, "OnResizeEnd", EventArgs.Empty);
                var log = Ui.Get<TextBox>(f, "txtLog");
                // The layout keeps an 18-pixel right margin and an 80-pixel bottom margin for the
                // log, with the Exit button 8 pixels below it.
                Assert.Equal(f.Width - log.Left - 18, log.Width);
                Assert.Equal(f.Height - log.Top - 80, log.Height);
                Assert.Equal(log.Bottom + 8, Ui.Get<Button>(f, "btnExit").Top);
            });
            Click("btnExit");
            Assert.True(Ui.Run(() => f.IsDisposed));
        }
    }
}
