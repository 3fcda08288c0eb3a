/*
 * Drives a dshdr2 HSMS driver from a Windows form. Buttons start and stop the driver, a port and a
 * device, build stream/function messages item by item, and poll the device for incoming traffic.
 * Every outgoing message takes the same path: setup_dshmsg_for_send allocates an unmanaged buffer
 * and starts item writing, D_PutItem calls append items, D_SendRequest or D_SendResponse
 * transmits, disp_msg_detail can dump the items into txtLog, and the caller frees the buffer.
 * timer1 polls the selected device, timer2 drives the ready lamp, and timer3 repeats S6F11 sends
 * up to a chosen count. All of them share the device, transaction-id and dump-nesting fields.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using dshdr2 = DshApp.HSMS;
using DSHMSG = DshApp.DSHMSG;
namespace dshdr2Sample
{
    public partial class formMain : Form
    {

        /// <summary>
        /// Four Win32 SendMessage overloads that differ only in whether wParam and lParam are int
        /// or IntPtr. timer3_Tick uses the int, int form to hand the sent count to this window's
        /// own WndProc.
        /// </summary>
        [DllImport("USER32.dll")] public static extern System.IntPtr
    SendMessage(System.IntPtr hWnd, int msg, int wp, int lp);
        [DllImport("USER32.dll")]
        public static extern System.IntPtr
    SendMessage(System.IntPtr hWnd, int msg, System.IntPtr wp, int lp);

        [DllImport("USER32.dll")]
        public static extern System.IntPtr
    SendMessage(System.IntPtr hWnd, int msg, int wp, System.IntPtr lp);

        [DllImport("USER32.dll")]
        public static extern System.IntPtr
    SendMessage(System.IntPtr hWnd, int msg, System.IntPtr wp, System.IntPtr lp);

        /// <summary>
        /// S_MSG and R_MSG are the direction labels that disp_msg_detail prints after the stream
        /// and function numbers.
        /// </summary>
        const string S_MSG = "send";
        const string R_MSG = "recv";
        /// <summary>
        /// Window message number that timer3_Tick sends to this form and WndProc intercepts to copy
        /// the sent count into txtCount.
        /// </summary>
        const int WM_count = 3000;
        /// <summary>
        /// Port index last read from cbPort by the start or stop port buttons. The combo index is
        /// passed to the driver directly as the port number.
        /// </summary>
        int port;
        /// <summary>
        /// Device number used by every send and every reply. Only the start device, stop device and
        /// poll device handlers set it from cbDevice, so sends go to the device last picked through
        /// one of them.
        /// </summary>
        int device;
        /// <summary>
        /// Receives the transaction id from each D_SendRequest and is overwritten by the next send.
        /// </summary>
        int s_trid;
        /// <summary>
        /// Holds the transaction id returned by D_PollDevice. D_Receive, D_SendResponse and
        /// D_FreeTrid use it for that transaction.
        /// </summary>
        int p_trid;
        /// <summary>
        /// Managed one-megabyte buffers. Every setup_dshmsg_for_send call resizes rbuff to 1048576
        /// + 4096 elements.
        /// </summary>
        byte[] sbuff = new byte[1048576];
        byte[] rbuff = new byte[1048576];
        /// <summary>
        /// Remaining item count of each open list during a dump, indexed by nesting depth. Slot 0
        /// is the top level outside any list. disp_msg_detail doubles the array when nesting
        /// reaches its length.
        /// </summary>
        int[] L_n = new int[64];
        /// <summary>
        /// Current list nesting depth while a message is dumped. The disp_ routines also use it as
        /// their indent count, so it must be correct before each item is printed.
        /// </summary>
        int level = 0;
        /// <summary>
        /// 0 while continuous S6F11 sending is idle, 1 while timer3 runs. button1_Click reads it to
        /// decide whether to start or stop.
        /// </summary>
        int t_state = 0;
        /// <summary>
        /// Number of timer3 ticks to run before stopping, read from cbS6F11Count when sending
        /// starts. s6f11_count holds the number of ticks run so far.
        /// </summary>
        int s6f11_times = 300;
        int s6f11_count = 0;
        /// <summary>
        /// Length in bytes of each A item in the bulk S6F11. The size chosen in cbAn is split into
        /// blocks of this many bytes.
        /// </summary>
        int BLOCK_SIZE = 256;

        public formMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Windows Forms expects the UI thread to run in a single-threaded apartment, so the entry
        /// point carries STAThread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new formMain());
        }

        /// <summary>
        /// Places the form at the screen's top-left and keeps the poll and lamp timers off until a
        /// device starts. It picks default selections: detail logging on (index 1, the value every
        /// dump check tests), Port-1 and Device-1.
        /// </summary>
        private void formMain_Load(object sender, EventArgs e)
        {
            Top = 0;
            Left = 0;
            timer1.Enabled = false;
            timer2.Enabled = false;
            ready_lamp.BackColor = Color.Black;
            txtLog.Text = "";
            cbLog.SelectedIndex = 1;

            cbPort.Items.Clear();
            cbPort.Items.Add("Port-0");
            cbPort.Items.Add("Port-1");
            cbPort.Items.Add("Port-2");
            cbPort.Items.Add("Port-3");
            cbPort.SelectedIndex = 1;
            cbDevice.Items.Clear();
            // The item index i is the device number later passed to the driver, so the list covers
            // devices 0 to 127.
            for (int i = 0; i < 128; i++)
                cbDevice.Items.Add("Device-" + i.ToString());
            cbDevice.SelectedIndex = 1;
            // cbS6F11Count and cbAn are later read with int.Parse, so they start on a numeric
            // entry rather than empty text.
            cbS6F11.SelectedIndex = 0;
            cbS6F11Count.SelectedIndex = 0;
            cbAn.SelectedIndex = 0;
            btnStartDriver.Focus();
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Appends one full line to the log. PutLog below appends without a newline; the dump code
        /// uses it to write an indent before the OutLog that finishes the line.
        /// </summary>
        private void OutLog(string str)
        {
            txtLog.AppendText(str + Environment.NewLine);
        }

        private void PutLog(string str)
        {
            txtLog.AppendText(str);
        }

        /// <summary>
        /// Gives the driver a 256-byte unmanaged buffer to fill, reads it back as a zero-terminated
        /// ANSI string, logs it and frees the buffer.
        /// </summary>
        private void btnGetSerialNo_Click(object sender, EventArgs e)
        {
            System.IntPtr ptr1 = Marshal.AllocCoTaskMem(256);
            dshdr2.D_GetSerialNo(ptr1);
            string str1 = Marshal.PtrToStringAnsi(ptr1);
            OutLog("S/N = " + str1);
            Marshal.FreeCoTaskMem(ptr1);
        }

        /// <summary>
        /// Starts the driver with the settings file name comm.def and logs the raw return code.
        /// Nothing else in the form checks that code.
        /// </summary>
        private void btnStartDriver_Click(object sender, EventArgs e)
        {
            string fileName = "comm.def";
            int est = dshdr2.D_StartDriver(fileName);
            OutLog(" D_StartDriver() = " + est.ToString());
        }

        /// <summary>
        /// Stops automatic polling first, so timer1 no longer calls D_PollDevice once the driver
        /// has been stopped.
        /// </summary>
        private void btnStopDriver_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            int est = dshdr2.D_StopDriver();
            OutLog(" D_StopDriver() = " + est.ToString());
        }

        /// <summary>
        /// The cbPort index is the port number, so the Port-1 entry starts port 1.
        /// </summary>
        private void btnStartPort_Click(object sender, EventArgs e)
        {
            port = cbPort.SelectedIndex;
            int est = dshdr2.D_StartPort(port);
            OutLog(" D_StartPort(" + port.ToString() + ") = " + est.ToString());
        }

        /// <summary>
        /// On a zero return this starts automatic polling unless it is already running. The guard
        /// matters because btnAutoPoll_Click toggles: calling it while timer1 is on would stop
        /// polling. The ready lamp is then refreshed every 500 ms.
        /// </summary>
        private void btnStartDevice_Click(object sender, EventArgs e)
        {
            device = cbDevice.SelectedIndex;
            int est = dshdr2.D_StartDevice(device);
            OutLog(" D_StartDeveice(" + device.ToString() + ") = " + est.ToString());
            if (est == 0)
            {
                if (timer1.Enabled == false) btnAutoPoll_Click(sender, e);
                timer2.Interval = 500;
                timer2.Enabled = true;
            }
        }

        /// <summary>
        /// Re-reads cbPort, so the stop targets the port selected now, which may differ from the
        /// one that was started.
        /// </summary>
        private void btnStopPort_Click(object sender, EventArgs e)
        {
            port = cbPort.SelectedIndex;
            int est = dshdr2.D_StopPort(port);
            OutLog(" D_SopPort(" + port.ToString() + ") = " + est.ToString());
        }

        /// <summary>
        /// This also overwrites the device field, so later sends target the device number that was
        /// just stopped.
        /// </summary>
        private void btnStopDevice_Click(object sender, EventArgs e)
        {
            device = cbDevice.SelectedIndex;
            int est = dshdr2.D_StopDevice(device);
            OutLog(" D_StopDeveice(" + device.ToString() + ") = " + est.ToString());
        }

        /// <summary>
        /// S1F13 goes out with an empty body. setup_dshmsg_for_send starts item writing and no
        /// items are added before D_SendRequest. The buffer that setup allocated is freed whether
        /// or not the send succeeded.
        /// </summary>
        private void btnS1F13_Click(object sender, EventArgs e)
        {
            DSHMSG smsg = new DSHMSG();
            setup_dshmsg_for_send(ref smsg, 1, 13, 1);
            int est = dshdr2.D_SendRequest(device, ref smsg, ref s_trid);
            OutLog(" D_SendRequest(" + device.ToString() + ") = " + est.ToString());
            if (est == 0 && cbLog.SelectedIndex == 1)
                disp_msg_detail(ref smsg, S_MSG);
            Marshal.FreeCoTaskMem(smsg.buffer);

        }

        private void btnS5F1_Click(object sender, EventArgs e)
        {
            send_S5F1();
        }

        /// <summary>
        /// Builds L,3 holding B 129, U4 4660 and a 40-character A item, then sends it. x counts the
        /// items that were put, so the error log shows where building stopped. Example: if the U4
        /// fails, the L and the B succeeded and x is 2.
        /// </summary>
        private void send_S5F1()
        {
            int R;
            int x = 0;
            DSHMSG smsg = new DSHMSG();
            setup_dshmsg_for_send(ref smsg, 5, 1, 1);
            // A list item carries no data of its own, so IntPtr.Zero is passed and the last
            // argument is the number of elements that follow it.
            R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 3);
            if (R >= 0)
            {
                x++;
                byte alcd = 129;
                R = dshdr2.D_PutItem_B(ref smsg, dshdr2.ICODE_B, ref alcd, 1);
                if (R >= 0)
                {
                    x++;
                    uint alid = 4660;
                    R = dshdr2.D_PutItem_U4(ref smsg, dshdr2.ICODE_U4, ref alid, 1);
                    if (R >= 0)
                    {
                        x++;
                        string str1 = "ALTX------123456789012345678901234567890";
                        R = dshdr2.D_PutItem_A(ref smsg, dshdr2.ICODE_A, str1, 40);
                    }
                }
            }
            // After a failed put the message is never sent, but the unmanaged buffer from setup
            // must still be freed before returning.
            if (R < 0)
            {
                OutLog(" S5F1 PutItem error x = " + x.ToString());
                Marshal.FreeCoTaskMem(smsg.buffer);
                return;
            }
            // The send result decides whether the dump runs. Only a zero return prints the detail,
            // and only when cbLog is on index 1.
            R = dshdr2.D_SendRequest(device, ref smsg, ref s_trid);
            OutLog(" D_SendRequest(" + device.ToString() + ") = " + R.ToString());
            if (R == 0 && cbLog.SelectedIndex == 1)
                disp_msg_detail(ref smsg, S_MSG);
            Marshal.FreeCoTaskMem(smsg.buffer);
        }

        private void btnS6F11_Click(object sender, EventArgs e)
        {
            send_S6F11();
        }

        /// <summary>
        /// Builds the S6F11 body L,3 { U4 345, U4 3000000, L,1 { L,2 { U4 2011, L,7 { six A[40], I4
        /// 123456789 } } } } and sends it. The 7 in L,7 matches the six A items plus the I4, so
        /// adding or removing items means changing that count too.
        /// </summary>
        private void send_S6F11()
        {
            int R;
            int x = 0;
            DSHMSG smsg = new DSHMSG();
            setup_dshmsg_for_send(ref smsg, 6, 11, 1);
            R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 3);
            if (R >= 0)
            {
                x++;
                uint dataid = 345;
                R = dshdr2.D_PutItem_U4(ref smsg, dshdr2.ICODE_U4, ref dataid, 1);
                if (R >= 0)
                {
                    x++;
                    uint ceid = 3000000;
                    R = dshdr2.D_PutItem_U4(ref smsg, dshdr2.ICODE_U4, ref ceid, 1);
                    if (R >= 0)
                    {
                        x++;
                        R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 1);
                        if (R >= 0)
                        {
                            x++;
                            R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 2);//L,2
                            if (R >= 0)
                            {
                                x++;
                                uint rptid = 2011;
                                R = dshdr2.D_PutItem_U4(ref smsg, dshdr2.ICODE_U4, ref rptid, 1);
                                if (R >= 0)
                                {
                                    x++;
                                    // x stops growing inside the A items. Any failure from the
                                    // first A onward is therefore logged as x = 7.
                                    R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 7);      //L,7

                                    if (R >= 0)
                                    {
                                        x++;
                                        string str1 = "MSGx------123456789012345678901234567890";
                                        R = dshdr2.D_PutItem_A(ref smsg, dshdr2.ICODE_A, str1, 40);
                                        if (R >= 0)
                                        {
                                            str1 = "MSGx------123456789012345678901234567890";
                                            R = dshdr2.D_PutItem_A(ref smsg, dshdr2.ICODE_A, str1, 40);
                                            if (R >= 0)
                                            {
                                                str1 = "MSGx------123456789012345678901234567890";
                                                R = dshdr2.D_PutItem_A(ref smsg, dshdr2.ICODE_A, str1, 40);
                                                if (R >= 0)
                                                {
                                                    str1 = "MSGx------123456789012345678901234567890";
                                                    R = dshdr2.D_PutItem_A(ref smsg, dshdr2.ICODE_A, str1, 40);
                                                    if (R >= 0)
                                                    {
                                                        str1 = "MSGx------123456789012345678901234567890";
                                                        R = dshdr2.D_PutItem_A(ref smsg, dshdr2.ICODE_A, str1, 40);
                                                        if (R >= 0)
                                                        {
                                                            str1 = "MSGx------123456789012345678901234567890";
                                                            R = dshdr2.D_PutItem_A(ref smsg, dshdr2.ICODE_A, str1, 40);
                                                            if (R >= 0)
                                                            {
                                                                int item = 123456789;
                                                                R = dshdr2.D_PutItem_I4(ref smsg, dshdr2.ICODE_I4, ref item, 1);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (R < 0)
            {
                OutLog(" S6F11 PutItem error x = " + x.ToString());
                Marshal.FreeCoTaskMem(smsg.buffer);
                return;
            }
            // s_trid is overwritten on each send. When timer3 sends two messages per tick, only
            // the second id is left in the field.
            R = dshdr2.D_SendRequest(device, ref smsg, ref s_trid);
            OutLog(" D_SendRequest(" + device.ToString() + ") = " + R.ToString());
            if (R == 0 && cbLog.SelectedIndex == 1)
                disp_msg_detail(ref smsg, S_MSG);
            Marshal.FreeCoTaskMem(smsg.buffer);
        }

        /// <summary>
        /// Same outer structure as send_S6F11, but the innermost list is L,2 with one A[40] and the
        /// I4, giving a much shorter message. timer3_Tick sends it right after send_S6F11.
        /// </summary>
        private void send_S6F11_2()
        {
            int R;
            int x = 0;
            DSHMSG smsg = new DSHMSG();
            setup_dshmsg_for_send(ref smsg, 6, 11, 1);
            //L,3
            //  <U4 345>
            // <U4 3000000>
            // <L,1>
            // <L,2>
            //   <U4 2011>
            //   <L,2> <A[40] "MSGx-----..."> <I4 123456789>
            R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 3);
            if (R >= 0)
            {
                x++;
                uint dataid = 345;
                R = dshdr2.D_PutItem_U4(ref smsg, dshdr2.ICODE_U4, ref dataid, 1);
                if (R >= 0)
                {
                    x++;
                    uint ceid = 3000000;
                    R = dshdr2.D_PutItem_U4(ref smsg, dshdr2.ICODE_U4, ref ceid, 1);
                    if (R >= 0)
                    {
                        x++;
                        R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 1);
                        if (R >= 0)
                        {
                            x++;
                            R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 2);//L,2
                            if (R >= 0)
                            {
                                x++;
                                uint rptid = 2011;
                                R = dshdr2.D_PutItem_U4(ref smsg, dshdr2.ICODE_U4, ref rptid, 1);
                                if (R >= 0)
                                {
                                    x++;
                                    R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 2);      //L,2
                                    if (R >= 0)
                                    {
                                        x++;
                                        string str1 = "MSGx------123456789012345678901234567890";
                                        R = dshdr2.D_PutItem_A(ref smsg, dshdr2.ICODE_A, str1, 40);
                                        if (R >= 0)
                                        {
                                            int item = 123456789;
                                            R = dshdr2.D_PutItem_I4(ref smsg, dshdr2.ICODE_I4, ref item, 1);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (R < 0)
            {
                OutLog(" S6F11 PutItem error x = " + x.ToString());
                Marshal.FreeCoTaskMem(smsg.buffer);
                return;
            }
            R = dshdr2.D_SendRequest(device, ref smsg, ref s_trid);
            OutLog(" D_SendRequest(" + device.ToString() + ") = " + R.ToString());
            if (R == 0 && cbLog.SelectedIndex == 1)
                disp_msg_detail(ref smsg, S_MSG);
            Marshal.FreeCoTaskMem(smsg.buffer);
        }

        private void btnS2F31_Click(object sender, EventArgs e)
        {
            send_S2F31();
        }

        /// <summary>
        /// Sends S2F31 with a body of a single 16-character A item. x is never incremented here, so
        /// a put error is always logged as x = 0.
        /// </summary>
        private void send_S2F31()
        {
            int R;
            int x = 0;
            DSHMSG smsg = new DSHMSG();
            setup_dshmsg_for_send(ref smsg, 2, 31, 1);
            string str1 = "2009011211344502"; //16 ﾊﾞｲﾄ
            R = dshdr2.D_PutItem_A(ref smsg, dshdr2.ICODE_A, str1, 16);
            if (R < 0)
            {
                OutLog(" S2F31 PutItem error x = " + x.ToString());
                Marshal.FreeCoTaskMem(smsg.buffer);
                return;
            }
            R = dshdr2.D_SendRequest(device, ref smsg, ref s_trid);
            OutLog(" D_SendRequest(" + device.ToString() + ") = " + R.ToString());
            if (R == 0 && cbLog.SelectedIndex == 1)
                disp_msg_detail(ref smsg, S_MSG);

            Marshal.FreeCoTaskMem(smsg.buffer);
        }

        /// <summary>
        /// Allocates 1048576 + 4096 = 1052672 bytes of unmanaged memory for the body, records that
        /// size in length and sets stream and function. It then calls D_InitItemPut so the
        /// following puts write from the start. The caller owns smsg.buffer and must free it with
        /// FreeCoTaskMem on every path.
        /// </summary>
        private void setup_dshmsg_for_send(ref DSHMSG smsg,uint s,uint f,uint wbit)
        {
            Array.Resize(ref rbuff, 1048576 + 4096);
            smsg.buffer = Marshal.AllocCoTaskMem(1048576 + 4096);
            smsg.length = 1048576 + 4096;
            smsg.wbit = wbit;
            smsg.stream = s;
            smsg.function = f;
            smsg.wbit = 1;
            dshdr2.D_InitItemPut(ref smsg);
        }

        /// <summary>
        /// Asks the driver whether anything is pending on the selected device and acts on the
        /// result code. EI_POLL_TRUE brings a message from the peer, which is received and answered
        /// through reqmsg_proc. EI_SEND_OK brings the reply to an earlier send, and EI_TR_TIMEOUT
        /// reports a timeout. Any other code does nothing.
        /// </summary>
        private void btnPollDevice_Click(object sender, EventArgs e)
        {
            device = cbDevice.SelectedIndex;
            DSHMSG pmsg = new DSHMSG();
            int R = dshdr2.D_PollDevice(device, ref pmsg, ref p_trid);
            switch (R)
            {
                case dshdr2.EI_POLL_TRUE:
                    // D_PollDevice reports the message size in pmsg.length. The buffer is
                    // allocated 10 bytes larger and length is raised to match, so a 100-byte
                    // message gets a 110-byte buffer.
                    pmsg.buffer = Marshal.AllocCoTaskMem(pmsg.length+10); // 念のため
                    pmsg.length = pmsg.length + 10; //念のため
                    // D_Receive reads the message for p_trid into pmsg. A non-negative result
                    // enables the dump.
                    R = dshdr2.D_Receive(p_trid, ref pmsg);
                    OutLog(" D_Receive(" + device.ToString() + ") = " + R.ToString());
                    OutLog("ei=" + R.ToString());
                    if (R >= 0 && cbLog.SelectedIndex == 1)
                        disp_msg_detail(ref pmsg, R_MSG);
                    // The poll's transaction id is passed on so the reply belongs to this request.
                    // reqmsg_proc never touches pmsg.buffer, so it is freed here afterward.
                    reqmsg_proc(p_trid, ref pmsg);
                    Marshal.FreeCoTaskMem(pmsg.buffer);
                    break;
                case dshdr2.EI_SEND_OK:
                    OutLog(" D_SendRequest() = OK(poll)");
                    pmsg.buffer = Marshal.AllocCoTaskMem(pmsg.length+10);
                    pmsg.length = pmsg.length + 10;
                    R = dshdr2.D_Receive(p_trid, ref pmsg);
                    OutLog(" D_Receive(" + device.ToString() + ") = " + R.ToString());
                    // A reply ends the transaction, so its id is released after receiving. The
                    // request path above leaves the id to the response call.
                    dshdr2.D_FreeTrid(p_trid);
                    if (R >= 0 && cbLog.SelectedIndex == 1)
                        disp_msg_detail(ref pmsg, R_MSG);
                    Marshal.FreeCoTaskMem(pmsg.buffer);
                    break;
                // On a timeout nothing is received; only the transaction id is released.
                case dshdr2.EI_TR_TIMEOUT:
                    OutLog(" T3 timeout");
                    dshdr2.D_FreeTrid(p_trid);
                    break;
            }
            return;
        }

        /// <summary>
        /// Returns two spaces per level. make_indent(3) gives six spaces, and a zero or negative
        /// count gives an empty string.
        /// </summary>
        private string make_indent(int n)
        {
            string str1 = "";
            for (; n>0; n--){
                str1 = str1 + "  ";
            }
            return str1;
        }

        /// <summary>
        /// Counts one finished item against the innermost open list. When that list's count reaches
        /// zero, it closes the list by dropping one level and printing " &gt;" at the parent's
        /// indent. It then recurses, because the closed list is itself one item of its parent.
        /// Trace for L,2 { L,1 { U4 }, A }: after the U4, L_n[2] goes from 1 to 0, level becomes 1,
        /// and the recursion lowers L_n[1] from 2 to 1. The A then lowers it to 0 and closes the
        /// outer list.
        /// </summary>
        private void ck_level()
        {
            if (level<0) return;
            L_n[level]--;
            if (L_n[level] == 0) {
                level--;
                string str1 = make_indent(level);
                PutLog(str1);
                OutLog(" >");
                // Recursion stops at level 0, so closing a top-level list never touches L_n[0].
                // Only items outside any list decrement that slot.
                if ( level > 0) ck_level();
            }
        }

        /// <summary>
        /// Rewinds the message with D_InitItemGet and prints each item in nested form. rmsg.next
        /// holds the code of the next item, and each disp_ routine reads one item through the
        /// driver's get calls. The loop ends only at ICODE_END or on an unknown code, which is
        /// logged. A list with elements pushes a new level holding its count, an empty list counts
        /// at once as one finished item, and every scalar item calls ck_level.
        /// </summary>
        private void disp_msg_detail(ref DSHMSG rmsg,string s_r_msg)
        {
            dshdr2.D_InitItemGet(ref rmsg);
            OutLog("----------");
            OutLog(" S" + rmsg.stream.ToString() + "F" + rmsg.function.ToString() + "  " + s_r_msg + " length=" + rmsg.length.ToString());
            int	 	finished = 0;
            // level is a shared field left at whatever depth the previous dump ended, so it is
            // reset before this walk starts.
            level = 0;
            while (finished == 0){
                switch(rmsg.next){
                    case dshdr2.ICODE_L:{
                        int item_L = disp_L(ref rmsg);
                        if ( item_L>0){
                            level++;
                            // Doubling keeps L_n indexable for deep nesting. With 64 slots,
                            // opening a list at depth 64 grows it to 128.
                            if (level >= L_n.Length)
                                Array.Resize(ref L_n, L_n.Length * 2);
                            L_n[level] = item_L; } 
                        else if ( item_L == 0)
                             ck_level();
                        break;}
                    case dshdr2.ICODE_B:
                        disp_B(ref rmsg); ck_level();
                        break;
                    case dshdr2.ICODE_A:
                        disp_A(ref rmsg); ck_level();
                        break;
                    case dshdr2.ICODE_J:
                        disp_J(ref rmsg); ck_level();
                        break;
                    case dshdr2.ICODE_BOOLEAN:

                        disp_BOOL(ref rmsg); ck_level();
                        break;
                    case dshdr2.ICODE_I1:
                        disp_I1(ref rmsg);  ck_level();
                        break;
                    case dshdr2.ICODE_I2:
                        disp_I2(ref rmsg); ck_level();
                        break;
                    case dshdr2.ICODE_I4:
                        disp_I4(ref rmsg); ck_level();
                        break;
                    case dshdr2.ICODE_I8:
                        disp_I8(ref rmsg); ck_level();
                        break;
                    case dshdr2.ICODE_U1:
                        disp_U1(ref rmsg); ck_level();
                        break;
                    case dshdr2.ICODE_U2:
                        disp_U2(ref rmsg); ck_level();
                        break;
                    case dshdr2.ICODE_U4:
                        disp_U4(ref rmsg); ck_level();
                        break;
                    case dshdr2.ICODE_U8:
                        disp_U8(ref rmsg); ck_level();
                        break;
                    case dshdr2.ICODE_F4:
                        disp_F4(ref rmsg); ck_level();
                        break;
                    case dshdr2.ICODE_F8:
                        disp_F8(ref rmsg); ck_level();
                        break;
                    case dshdr2.ICODE_END:
                        finished = 1;
                        break;
                    default:
                        OutLog(" ItemError " + rmsg.next.ToString());
                        finished = 1;
                        break;
                }//switch
            }//while
            OutLog("");
        }

        /// <summary>
        /// Reads a list header with no data buffer, prints "&lt;L n" at the current indent and
        /// returns n. For n = 0 it also prints the closing line, since no elements will follow to
        /// close it.
        /// </summary>
        private int disp_L(ref DSHMSG rmsg)
        {
            int item_count = dshdr2.D_GetItem(ref rmsg, rmsg.next, IntPtr.Zero, 0);
            PutLog(make_indent(level));
            OutLog(" <L " + item_count.ToString());
            if (item_count == 0)
            {
                PutLog(make_indent(level));
                OutLog(" >");
            }
            return (item_count);
        }

        /// <summary>
        /// Reads a B item into a managed array of rmsg.length + 1 bytes and prints the values
        /// comma-separated, for example " &lt;B[2] = 0,129&gt;". A zero count prints &lt;B[0]&gt;
        /// and a negative count logs an error. The BOOL, I, U and F routines below follow the same
        /// pattern with their own element type and get call.
        /// </summary>
        private void disp_B(ref DSHMSG rmsg)
        {
            byte[] item = new byte[rmsg.length + 1];
            int item_count = dshdr2.D_GetItem_B(ref rmsg, rmsg.next, ref item[0], 32);
            PutLog(make_indent(level));
            if (item_count == 0)
            {
                OutLog(" <B[0]>");
                return;
            }
            if (item_count > 0)
            {
                string str1 = " <B[" + item_count.ToString() + "] = ";
                for (int i = 0; i < item_count; i++)
                {
                    if (i > 0) str1 = str1 + ",";
                    str1 = str1 + item[i].ToString();
                }
                OutLog(str1 + ">");
            }
            else
                OutLog("ITEM_B get error");
        }

        /// <summary>
        /// BOOL counterpart of disp_B using D_GetItem_BOOL. Each value prints as its byte number.
        /// </summary>
        private void disp_BOOL(ref DSHMSG rmsg)
        {
            byte[] item = new byte[rmsg.length + 1];
            int item_count = dshdr2.D_GetItem_BOOL(ref rmsg, rmsg.next, ref item[0], 32);
            PutLog(make_indent(level));
            if (item_count == 0)
            {
                OutLog(" <BOOL[0]>");
                return;
            }
            if (item_count > 0)
            {
                string str1 = " <BOOL[" + item_count.ToString() + "] = ";
                for (int i = 0; i < item_count; i++)
                {
                    if (i > 0) str1 = str1 + ",";
                    str1 = str1 + item[i].ToString();
                }
                OutLog(str1 + ">");
            }
            else
                OutLog("ITEM_BOOL get error");
        }

        /// <summary>
        /// Reads an A item into unmanaged memory of rmsg.length + 1 bytes. It writes a zero after
        /// the item_count bytes so PtrToStringAnsi stops there, then pads with spaces if an
        /// embedded zero byte ended the string early. Example: for a 4-byte item holding A, B, 0,
        /// D, the string reads "AB" and is padded to "AB  ". The buffer is freed on all three
        /// paths.
        /// </summary>
        private void disp_A(ref DSHMSG rmsg)
        {
			System.IntPtr ptr1 = Marshal.AllocCoTaskMem(rmsg.length+1);
            int item_count = dshdr2.D_GetItem(ref rmsg, rmsg.next, ptr1, rmsg.length + 1);
            PutLog(make_indent(level));
            if (item_count == 0)
            {
                OutLog(" <A[0]>");
                Marshal.FreeCoTaskMem(ptr1);
                return;
            }
            if (item_count > 0)
            {
                Marshal.WriteByte(ptr1, item_count, 0);
                string str1 = Marshal.PtrToStringAnsi(ptr1);
                for (; str1.Length < item_count; str1 = str1 + " ") ;
                OutLog(" <A[" + item_count.ToString() + "] = \"" + str1 + "\">");
                Marshal.FreeCoTaskMem(ptr1);
            }
            else
            {
                OutLog(" ITEM_A get error");
                Marshal.FreeCoTaskMem(ptr1);
            }
        }

        /// <summary>
        /// Same read, terminate and pad steps as disp_A, applied to J items and printed with a J
        /// prefix.
        /// </summary>
        private void disp_J(ref DSHMSG rmsg)
        {
            System.IntPtr ptr1 = Marshal.AllocCoTaskMem(rmsg.length + 1);
            int item_count = dshdr2.D_GetItem(ref rmsg, rmsg.next, ptr1, 1024);
            PutLog(make_indent(level));
            if (item_count == 0)
            {
                OutLog(" <J[0]>");
                Marshal.FreeCoTaskMem(ptr1);
                return;
            }
            if (item_count > 0)
            {
                Marshal.WriteByte(ptr1, item_count, 0);
                string str1 = Marshal.PtrToStringAnsi(ptr1);
                for (; str1.Length < item_count; str1 = str1 + " ") ;
                OutLog(" <J[" + item_count.ToString() + "] = \"" + str1 + "\">");
                Marshal.FreeCoTaskMem(ptr1);
            }
            else
            {
                OutLog(" ITEM_A get error");
                Marshal.FreeCoTaskMem(ptr1);
            }
        }

        /// <summary>
        /// I1 counterpart of disp_B, filling a byte array through D_GetItem_I1.
        /// </summary>
        private void disp_I1(ref DSHMSG rmsg)
        {
            byte[] item = new byte[rmsg.length + 1];
            int item_count = dshdr2.D_GetItem_I1(ref rmsg, rmsg.next, ref item[0], 32);
            PutLog(make_indent(level));
            if (item_count == 0)
            {
                OutLog(" <I1[0]>");
                return;
            }
            if (item_count > 0)
            {
                string str1 = " <I1[" + item_count.ToString() + "] = ";
                for (int i = 0; i < item_count; i++)
                {
                    if (i > 0) str1 = str1 + ",";
                    str1 = str1 + item[i].ToString();
                }
                OutLog(str1 + ">");
            }
            else
                OutLog("ITEM_I1 get error");
        }

        /// <summary>
        /// Reads I2 values into a short array and prints them comma-separated, following the disp_B
        /// pattern.
        /// </summary>
        private void disp_I2(ref DSHMSG rmsg)
        {
            short[] item =new short[rmsg.length + 1];
            int item_count = dshdr2.D_GetItem_I2(ref rmsg, rmsg.next, ref item[0], 32);
            PutLog(make_indent(level));
            if (item_count == 0)
            {
                OutLog(" <I2[0]>");
                return;
            }
            if (item_count > 0)
            {
                string str1 = " <I2[" + item_count.ToString() + "] = ";
                for (int i = 0; i < item_count; i++)
                {
                    if (i > 0) str1 = str1 + ",";
                    str1 = str1 + item[i].ToString();
                }
                OutLog(str1 + ">");
            }
            else
                OutLog("ITEM_I2 get error");
        }

        /// <summary>
        /// Reads I4 values into an int array. The I4 123456789 put by the S6F11 senders prints here
        /// as " &lt;I4[1] = 123456789&gt;".
        /// </summary>
        private void disp_I4(ref DSHMSG rmsg)
        {
            int[] item = new int[rmsg.length + 1];
            int item_count = dshdr2.D_GetItem_I4(ref rmsg, rmsg.next, ref item[0], 32);
            PutLog(make_indent(level));
            if (item_count == 0)
            {
                OutLog(" <I4[0]>");
                return;
            }
            if (item_count > 0)
            {
                string str1 = " <I4[" + item_count.ToString() + "] = ";
                for (int i = 0; i < item_count; i++)
                {
                    if (i > 0) str1 = str1 + ",";
                    str1 = str1 + item[i].ToString();
                }
                OutLog(str1 + ">");
            }
            else
                OutLog("ITEM_I4 get error");
        }

        /// <summary>
        /// Reads I8 values into a long array, following the disp_B pattern.
        /// </summary>
        private void disp_I8(ref DSHMSG rmsg)
        {
            long[] item = new long[rmsg.length + 1];
            int item_count = dshdr2.D_GetItem_I8(ref rmsg, rmsg.next, ref item[0], 32);
            PutLog(make_indent(level));
            if (item_count == 0)
            {
                OutLog(" <I8[0]>");
                return;
            }
            if (item_count > 0)
            {
                string str1 = " <I8[" + item_count.ToString() + "] = ";
                for (int i = 0; i < item_count; i++)
                {
                    if (i > 0) str1 = str1 + ",";
                    str1 = str1 + item[i].ToString();
                }
                OutLog(str1 + ">");
            }
            else
                OutLog("ITEM_I8 get error");
        }

        /// <summary>
        /// U1 counterpart of disp_B, filling a byte array through D_GetItem_U1.
        /// </summary>
        private void disp_U1(ref DSHMSG rmsg)
        {
            byte[] item = new byte[rmsg.length + 1];
            int item_count = dshdr2.D_GetItem_U1(ref rmsg, rmsg.next, ref item[0], 32);
            PutLog(make_indent(level));
            if (item_count == 0)
            {
                OutLog(" <U1[0]>");
                return;
            }
            if (item_count > 0)
            {
                string str1 = " <U1[" + item_count.ToString() + "] = ";
                for (int i = 0; i < item_count; i++)
                {
                    if (i > 0) str1 = str1 + ",";
                    str1 = str1 + item[i].ToString();
                }
                OutLog(str1 + ">");
            }
            else
                OutLog("ITEM_I1 get error");
        }

        /// <summary>
        /// Reads U2 values into a ushort array, following the disp_B pattern.
        /// </summary>
        private void disp_U2(ref DSHMSG rmsg)
        {
            ushort[] item = new ushort[rmsg.length + 1];
            int item_count = dshdr2.D_GetItem_U2(ref rmsg, rmsg.next, ref item[0], 32);
            PutLog(make_indent(level));
            if (item_count == 0)
            {
                OutLog(" <U2[0]>");
                return;
            }
            if (item_count > 0)
            {
                string str1 = " <U2[" + item_count.ToString() + "] = ";
                for (int i = 0; i < item_count; i++)
                {
                    if (i > 0) str1 = str1 + ",";
                    str1 = str1 + item[i].ToString();
                }
                OutLog(str1 + ">");
            }
            else
                OutLog("ITEM_U2 get error");
        }

        /// <summary>
        /// Reads U4 values into a uint array. The DATAID 345 put by the S6F11 senders prints as "
        /// &lt;U4[1] = 345&gt;".
        /// </summary>
        private void disp_U4(ref DSHMSG rmsg)
        {
            uint[] item = new uint[rmsg.length + 1];
            int item_count = dshdr2.D_GetItem_U4(ref rmsg, rmsg.next, ref item[0], 32);
            PutLog(make_indent(level));
            if (item_count == 0)
            {
                OutLog(" <U4[0]>");
                return;
            }
            if (item_count > 0)
            {
                string str1 = " <U4[" + item_count.ToString() + "] = ";
                for (int i = 0; i < item_count; i++)
                {
                    if (i > 0) str1 = str1 + ",";
                    str1 = str1 + item[i].ToString();
                }
                OutLog(str1 + ">");
            }
            else
                OutLog("ITEM_U4 get error");
        }

        /// <summary>
        /// Reads U8 values into a ulong array, following the disp_B pattern.
        /// </summary>
        private void disp_U8(ref DSHMSG rmsg)
        {
            ulong[] item = new ulong[rmsg.length + 1];
            int item_count = dshdr2.D_GetItem_U8(ref rmsg, rmsg.next, ref item[0], 32);
            PutLog(make_indent(level));
            if (item_count == 0)
            {
                OutLog(" <U8[0]>");
                return;
            }
            if (item_count > 0)
            {
                string str1 = " <U8[" + item_count.ToString() + "] = ";
                for (int i = 0; i < item_count; i++)
                {
                    if (i > 0) str1 = str1 + ",";
                    str1 = str1 + item[i].ToString();
                }
                OutLog(str1 + ">");
            }
            else
                OutLog("ITEM_U8 get error");
        }

        /// <summary>
        /// Reads F4 values into a float array. float.ToString uses the current culture, so the
        /// decimal separator follows the system setting.
        /// </summary>
        private void disp_F4(ref DSHMSG rmsg)
        {
            float[] item = new float[rmsg.length + 1];
            int item_count = dshdr2.D_GetItem_F4(ref rmsg, rmsg.next, ref item[0], 32);
            PutLog(make_indent(level));
            if (item_count == 0)
            {
                OutLog(" <F4[0]>");
                return;
            }
            if (item_count > 0)
            {
                string str1 = " <F4[" + item_count.ToString() + "] = ";
                for (int i = 0; i < item_count; i++)
                {
                    if (i > 0) str1 = str1 + ",";
                    str1 = str1 + item[i].ToString();
                }
                OutLog(str1 + ">");
            }
            else
                OutLog("ITEM_F4 get error");
        }

        /// <summary>
        /// Reads F8 values into a double array; like disp_F4, the formatting follows the current
        /// culture.
        /// </summary>
        private void disp_F8(ref DSHMSG rmsg)
        {
            double[] item = new double[rmsg.length + 1];
            int item_count = dshdr2.D_GetItem_F8(ref rmsg, rmsg.next, ref item[0], 32);
            PutLog(make_indent(level));
            if (item_count == 0)
            {
                OutLog(" <F8[0]>");
                return;
            }
            if (item_count > 0)
            {
                string str1 = " <F8[" + item_count.ToString() + "] = ";
                for (int i = 0; i < item_count; i++)
                {
                    if (i > 0) str1 = str1 + ",";
                    str1 = str1 + item[i].ToString();
                }
                OutLog(str1 + ">");
            }
            else
                OutLog("ITEM_F8 get error");
        }

        /// <summary>
        /// Answers a request received by polling. The stream's high bit is masked off with &amp;
        /// 0x7f before dispatch, so 0x85 becomes 5. A 64 KB reply is prepared with function 0 and
        /// wbit 0, then the switch picks the answer. S1F13 is answered by s1f13_proc. S5F1 and
        /// S6F11 get function 2 and 12 replies holding a single B 0, and other S5 and S6 functions
        /// get S9F5. Stream 3 is answered with a separate empty S9F3, and unknown streams get S9F3.
        /// </summary>
        private void reqmsg_proc(int trid, ref DSHMSG rmsg)
        {
            int est;
            uint s = rmsg.stream & 0x7f;
            uint f = rmsg.function;
            DSHMSG smsg = new DSHMSG();
            smsg.buffer = Marshal.AllocCoTaskMem(65536);
            smsg.length = 65536;
            smsg.stream = s;
            smsg.function = 0;
            smsg.wbit = 0;
            // proc_flag stays 0 only when no branch replied: stream 2 and S1 functions other than
            // 13. Those requests are answered at the end with the prepared empty body and function
            // 0.
            int proc_flag = 0;
            dshdr2.D_InitItemPut(ref smsg);
            switch (s){
                case 1: //stream 1
                    switch (f){
                        case 13:
                            OutLog(" S1F13 received");
                            s1f13_proc(trid,ref rmsg);
                            proc_flag = 1;
                            break;
                        default:
                            break;
                    }
                    break;
                case 3: //stream 3
                    DSHMSG smsg1 = new DSHMSG();
                    smsg1.stream = 9;
                    smsg1.function = 3;
                    smsg1.wbit = 0;
                    dshdr2.D_InitItemPut(ref smsg1);
                    est = dshdr2.D_SendResponse(ref smsg1, trid);
                    proc_flag = 1;
                    break;
                case 5:
                    switch (f)
                    {
                        case 1:
                            OutLog(" S5F1 received");
                            smsg.function = 2;
                            byte ackc5 = 0;
                            dshdr2.D_PutItem_B(ref smsg, dshdr2.ICODE_B, ref ackc5, 1);
                            est = dshdr2.D_SendResponse( ref smsg,trid);
                            if (est >= 0 && cbLog.SelectedIndex == 1)
                                disp_msg_detail(ref smsg, S_MSG);
                            if (est < 0)
                                OutLog(" S5F2 response error");
                            proc_flag = 1;
                            break;
                        default: 
                            // Reuses the still-empty prepared body, only renumbering it to S9F5
                            // before replying.
                            smsg.stream = 9; smsg.function = 5;
                            est = dshdr2.D_SendResponse(ref smsg,trid);
                            if (est >= 0 && cbLog.SelectedIndex == 1)
                                disp_msg_detail(ref smsg, S_MSG);
                            if (est < 0)
                                OutLog(" S" + s.ToString() + "F" + f.ToString()+" response error");
                            proc_flag = 1;
                            break;
                    }
                    break;
                case 6:
                    switch (f)
                    {
                        case 11:
                            OutLog(" S6F11 received");
                            smsg.function = 12;
                            byte ackc6 = 0;
                            dshdr2.D_PutItem_B(ref smsg, dshdr2.ICODE_B, ref ackc6, 1);
                            est = dshdr2.D_SendResponse(ref smsg,trid);
                            if (est >= 0 && cbLog.SelectedIndex == 1)
                                disp_msg_detail(ref smsg, S_MSG);
                            if (est < 0)
                                OutLog(" S6F12 response error ei="+est.ToString());
                            proc_flag = 1;
                            break;
                        default:
                            smsg.stream = 9; smsg.function = 5;
                            est = dshdr2.D_SendResponse(ref smsg,trid);
                            if (est >= 0 && cbLog.SelectedIndex == 1)
                                disp_msg_detail(ref smsg, S_MSG);
                            if (est < 0)
                                OutLog(" S" + s.ToString() + "F" + f.ToString()+" response error");
                            proc_flag = 1;
                            break;
                    }
                    break;
				case 2:
					break;
                default:
                    // Streams with no case of their own are answered with the empty body
                    // renumbered to S9F3.
                    smsg.stream = 9; smsg.function = 3;
                    est = dshdr2.D_SendResponse(ref smsg,trid);
                    if (est >= 0 && cbLog.SelectedIndex == 1)
                        disp_msg_detail(ref smsg, S_MSG);
                    if (est < 0)
                        OutLog(" S" + s.ToString() + "F" + f.ToString()+" response error");
                    proc_flag = 1;
                    break;
            }
            if (proc_flag == 0){
                est = dshdr2.D_SendResponse(ref smsg,trid);
                if (est >= 0 && cbLog.SelectedIndex == 1)
                    disp_msg_detail(ref smsg, S_MSG);
            }
            // Frees the 64 KB reply buffer on every path, including S1F13, where s1f13_proc
            // allocates and frees its own message.
            Marshal.FreeCoTaskMem(smsg.buffer);
        }

        /// <summary>
        /// Builds and sends the reply L,2 { B 0, L,2 { A, A } } with the request's stream and its
        /// function + 1, so S1F13 yields S1F14. x counts progress for the error log in the same way
        /// as the senders. The buffer is freed whether building fails or the response is sent.
        /// </summary>
        private void s1f13_proc(int trid, ref DSHMSG rmsg)
        {
            DSHMSG smsg = new DSHMSG();
            setup_dshmsg_for_send(ref smsg, rmsg.stream, rmsg.function + 1, 0);
            // setup_dshmsg_for_send leaves wbit at 1, so the reply clears it here after setup.
            smsg.wbit = 0;
            int R = 0;
            int x = 0;
            R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 2);//L,2
            if (R >= 0)
            {
                x++;
                byte commack = 0;
                R = dshdr2.D_PutItem_B(ref smsg, dshdr2.ICODE_B, ref commack, 1); //<B 0> 
                if (R >= 0)
                {
                    R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 2);//L,2
                    if (R >= 0)
                    {
                        x++;
                        string devicetype = "DSH100"; //MDLN
                        R = dshdr2.D_PutItem_A(ref smsg, dshdr2.ICODE_A, devicetype, 6);
                        if (R >= 0)
                        {
                            x++;
                            string version = "VER2.00";
                            R = dshdr2.D_PutItem_A(ref smsg, dshdr2.ICODE_A, version, 6);
                        }
                    }
                }
            }
            if (R < 0)
            {
                OutLog(" PutItem err 位置 =" + x.ToString());
                Marshal.FreeCoTaskMem(smsg.buffer);
                return;
            }
            R = dshdr2.D_SendResponse(ref smsg, trid);
            OutLog(" S1F14 send response 結果 =" + R.ToString());
            if (R >= 0 && cbLog.SelectedIndex == 1)
                disp_msg_detail(ref smsg, S_MSG);
            Marshal.FreeCoTaskMem(smsg.buffer);
        }

        /// <summary>
        /// Each tick runs one manual poll, so at most one pending item is handled per tick. At the
        /// 10 ms interval set by btnAutoPoll_Click, that is up to about 100 polls a second.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            btnPollDevice_Click(sender, e);
        }

        /// <summary>
        /// Toggles automatic polling. The 10 ms set here replaces the designer's 2 ms interval, and
        /// the caption shows the action the next click will take.
        /// </summary>
        private void btnAutoPoll_Click(object sender, EventArgs e)
        {
            if (timer1.Enabled == false)
            {
                timer1.Interval = 10;
                timer1.Enabled = true;
                btnAutoPoll.Text = "StopPoll";
            }
            else
            {
                timer1.Enabled = false;
                btnAutoPoll.Text = "StartPoll";
            }
        }

        /// <summary>
        /// Asks D_GetDebugInfo for the value logged as the free transaction id count and writes it
        /// to the log.
        /// </summary>
        private void btnGetFreeTRID_Click(object sender, EventArgs e)
        {
            int trid_free_count = 0;
            dshdr2.D_GetDebugInfo(1, ref trid_free_count);
            OutLog(" 空きtrid数 = " + trid_free_count.ToString());
        }

        private void btnErase_Click(object sender, EventArgs e)
        {
            txtLog.Text = "";
        }

        /// <summary>
        /// Declares a local device that shadows the field, so checking readiness never changes
        /// which device later sends go to. A zero return counts as ready.
        /// </summary>
        private void btnStatus_Click(object sender, EventArgs e)
        {
            int R;
            int device = cbDevice.SelectedIndex;
            R = dshdr2.D_CheckReady(device);
            if ( R== 0)
                OutLog(" device-"+device.ToString()+" is ready (slected)");
            else
                OutLog(" device-" + device.ToString() + " is not ready");
        }

        /// <summary>
        /// Runs every 500 ms once a device has started. The lamp turns Lime when D_CheckReady
        /// returns 0 and black otherwise. It reads cbDevice on every tick, so changing the
        /// selection makes the lamp follow the newly selected device.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            int R;
            int device = cbDevice.SelectedIndex;
            R = dshdr2.D_CheckReady(device);
            if (R == 0)
                ready_lamp.BackColor = Color.Lime;
            else
                ready_lamp.BackColor = Color.Black;
        }

        /// <summary>
        /// Starts or stops continuous sending. When idle, it resets the count, maps the cbS6F11
        /// index to a period and reads the tick count from cbS6F11Count. The period mapping gives
        /// index 0 = 5000 ms, 4 = 500 ms and 8 = 10 ms. go_msec keeps 200 when the index matches no
        /// case, such as -1.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            int go_msec = 200;
            if (t_state == 0)
            {
                s6f11_count = 0;
                int selected_index = cbS6F11.SelectedIndex;
                switch (selected_index)
                {
                    case 0:
                        go_msec = 5000;
                        break;
                    case 1:
                        go_msec = 3000;
                        break;
                    case 2:
                        go_msec = 2000;
                        break;
                    case 3:
                        go_msec = 1000;
                        break;
                    case 4:
                        go_msec = 500;
                        break;
                    case 5:
                        go_msec = 200;
                        break;
                    case 6:
                        go_msec = 100;
                        break;
                    case 7:
                        go_msec = 50;
                        break;
                    case 8:
                        go_msec = 10;
                        break;
                    case 9:
                        go_msec = 5;
                        break;
                    case 10:
                        go_msec = 2;
                        break;
                    case 11:
                        go_msec = 1;
                        break;
                }
                // int.Parse throws if the combo text is not a number. Each tick sends two
                // messages, so choosing 10 sends 20 S6F11 messages.
                s6f11_times = int.Parse(cbS6F11Count.Text);
                timer3.Interval = go_msec;
                timer3.Enabled = true;
                t_state = 1;
                button1.Text = "S6F11 stop";
            }
            else
            {
                // timer3_Tick also calls this method when the target is reached, which is why
                // stopping shares the toggle with the button.
                timer3.Enabled = false;
                t_state = 0;
                button1.Text = "S6F11 go";
            }
        }

        /// <summary>
        /// Sends the long and the short S6F11 and raises the count once per pair. SendMessage to
        /// this form's own handle runs WndProc synchronously on the UI thread, which copies the
        /// count into txtCount. When the count reaches s6f11_times, calling button1_Click while
        /// t_state is 1 stops timer3.
        /// </summary>
        private void timer3_Tick(object sender, EventArgs e)
        {
            send_S6F11();
            send_S6F11_2();
            s6f11_count++;
            SendMessage(this.Handle, WM_count, s6f11_count, 0);
            if (s6f11_count >= s6f11_times)
            {
                button1_Click(sender, e);
            }
        }

        private void cbS6F11Count_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Builds the same body as send_S6F11 (L,3 ending in the L,7 of six A[40] and an I4) and
        /// sends it to the current device.
        /// </summary>
        private void send_s6F11()
        {
            int R;
            int x = 0;
            DSHMSG smsg = new DSHMSG();
            setup_dshmsg_for_send(ref smsg, 6, 11, 1);
            R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 3);
            if (R >= 0)
            {
                x++;
                uint dataid = 345;
                R = dshdr2.D_PutItem_U4(ref smsg, dshdr2.ICODE_U4, ref dataid, 1);
                if (R >= 0)
                {
                    x++;
                    uint ceid = 3000000;
                    R = dshdr2.D_PutItem_U4(ref smsg, dshdr2.ICODE_U4, ref ceid, 1);
                    if (R >= 0)
                    {
                        x++;
                        R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 1);
                        if (R >= 0)
                        {
                            x++;
                            R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 2);//L,2
                            if (R >= 0)
                            {
                                x++;
                                uint rptid = 2011;
                                R = dshdr2.D_PutItem_U4(ref smsg, dshdr2.ICODE_U4, ref rptid, 1);
                                if (R >= 0)
                                {
                                    x++;
                                    R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 7);      //L,7

                                    if (R >= 0)
                                    {
                                        x++;
                                        string str1 = "MSGx------123456789012345678901234567890";
                                        R = dshdr2.D_PutItem_A(ref smsg, dshdr2.ICODE_A, str1, 40);
                                        if (R >= 0)
                                        {
                                            str1 = "MSGx------123456789012345678901234567890";
                                            R = dshdr2.D_PutItem_A(ref smsg, dshdr2.ICODE_A, str1, 40);
                                            if (R >= 0)
                                            {
                                                str1 = "MSGx------123456789012345678901234567890";
                                                R = dshdr2.D_PutItem_A(ref smsg, dshdr2.ICODE_A, str1, 40);
                                                if (R >= 0)
                                                {
                                                    str1 = "MSGx------123456789012345678901234567890";
                                                    R = dshdr2.D_PutItem_A(ref smsg, dshdr2.ICODE_A, str1, 40);
                                                    if (R >= 0)
                                                    {
                                                        str1 = "MSGx------123456789012345678901234567890";
                                                        R = dshdr2.D_PutItem_A(ref smsg, dshdr2.ICODE_A, str1, 40);
                                                        if (R >= 0)
                                                        {
                                                            str1 = "MSGx------123456789012345678901234567890";
                                                            R = dshdr2.D_PutItem_A(ref smsg, dshdr2.ICODE_A, str1, 40);
                                                            if (R >= 0)
                                                            {
                                                                int item = 123456789;
                                                                R = dshdr2.D_PutItem_I4(ref smsg, dshdr2.ICODE_I4, ref item, 1);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (R < 0)
            {
                OutLog(" S6F11 PutItem error x = " + x.ToString());
                Marshal.FreeCoTaskMem(smsg.buffer);
                return;
            }
            R = dshdr2.D_SendRequest(device, ref smsg, ref s_trid);
            OutLog(" D_SendRequest(" + device.ToString() + ") = " + R.ToString());
            if (R == 0 && cbLog.SelectedIndex == 1)
                disp_msg_detail(ref smsg, S_MSG);
            Marshal.FreeCoTaskMem(smsg.buffer);
        }
        /// <summary>
        /// Builds a bulk S6F11 whose innermost list holds bn / BLOCK_SIZE A items of 256 bytes plus
        /// one I4, where bn comes from cbAn. For 16384 that is 64 blocks and an L,65; for 1048576
        /// it is 4096 blocks and an L,4097. A size that is not a multiple of 256 loses the
        /// remainder.
        /// </summary>
        private void send_S6F11_3()
        {
            int R;
            int x = 0;
            int bn = 65536;  //64 k
            // The 65536 assigned above is always replaced here, and int.Parse throws if the cbAn
            // text is not a number.
            bn = int.Parse(cbAn.Text);
            byte[] item = new byte[bn+1000];
            int block_n, j, k,block_x;
            DSHMSG smsg = new DSHMSG();
            setup_dshmsg_for_send(ref smsg, 6, 11, 1);
            R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 3);
            if (R >= 0)
            {
                x++;
                uint dataid = 345;
                R = dshdr2.D_PutItem_U4(ref smsg, dshdr2.ICODE_U4, ref dataid, 1);
                if (R >= 0)
                {
                    x++;
                    uint ceid = 3000000;
                    R = dshdr2.D_PutItem_U4(ref smsg, dshdr2.ICODE_U4, ref ceid, 1);
                    if (R >= 0)
                    {
                        x++;
                        R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 1);
                        if (R >= 0)
                        {
                            x++;
                            R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, 2);//L,2
                            if (R >= 0)
                            {
                                x++;
                                uint rptid = 2011;
                                R = dshdr2.D_PutItem_U4(ref smsg, dshdr2.ICODE_U4, ref rptid, 1);
                                if (R >= 0)
                                {
                                    x++;
                                    block_n = bn / BLOCK_SIZE;
                                    R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_L, IntPtr.Zero, block_n +1);      //L,block_n + 1
                                    if (R >= 0)
                                    {
                                        x++;
                                        // The R >= 0 test stops adding blocks after the first
                                        // failed put, leaving R negative for the error branch
                                        // below.
                                        for ( j=0; j<block_n && R >= 0; j++){
                                            for (k = 0; k<BLOCK_SIZE; k++)
                                            {
                                                // Every block holds the same 256 bytes, values 48 to
                                                // 55 repeating every 8 bytes. Only the first
                                                // BLOCK_SIZE entries of item are ever written or
                                                // sent.
                                                block_x = k % 8;
                                                item[k] = (byte)(block_x + 48);
                                            }

                                            R = dshdr2.D_PutItem(ref smsg, dshdr2.ICODE_A, ref item[0], BLOCK_SIZE); // 256文字
                                        }

                                        // The I4 is the last element of the L,block_n + 1 list and
                                        // is added only if every block succeeded.
                                        int item4 = 123456789;
                                        if (R >= 0)
                                            R = dshdr2.D_PutItem_I4(ref smsg, dshdr2.ICODE_I4, ref item4, 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (R < 0)
            {
                OutLog(" S6F11 PutItem error x = " + x.ToString());
                Marshal.FreeCoTaskMem(smsg.buffer);
                return;
            }
            R = dshdr2.D_SendRequest(device, ref smsg, ref s_trid);
            OutLog(" D_SendRequest(" + device.ToString() + ") = " + R.ToString());
            if (R == 0 && cbLog.SelectedIndex == 1)
                disp_msg_detail(ref smsg, S_MSG);
            Marshal.FreeCoTaskMem(smsg.buffer);
        }
        private void btn64K_Click(object sender, EventArgs e)
        {
            send_S6F11_3();
        }
        /// <summary>
        /// Intercepts WM_count to show wParam, the sent count, in txtCount. Every message, that one
        /// included, is still passed on to the base class.
        /// </summary>
        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == WM_count)
                txtCount.Text = m.WParam.ToString();
            base.WndProc(ref m);
        }

        /// <summary>
        /// Fits the log box to the resized form and moves the erase and exit buttons below it.
        /// Example: for a form 930 wide and 500 high, with txtLog at left 343 and top 13, the box
        /// becomes 569 by 407 and both buttons move to top 428.
        /// </summary>
        private void formMain_ResizeEnd(object sender, EventArgs e)
        {
            txtLog.Width = Width - txtLog.Left - 18;
            txtLog.Height = Height - txtLog.Top - 80;
            btnErase.Top = txtLog.Top + txtLog.Height + 8;
            btnExit.Top = txtLog.Top + txtLog.Height + 8;
        }
    }
}
