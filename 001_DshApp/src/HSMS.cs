/*
 * Declares the managed side of a native driver library: integer constants for item codes, return
 * codes and parameter ids, P/Invoke bindings to dshdr2_conv.dll, and a few helpers built on them.
 * Many exports are bound several times, under one name or under suffixed names, and each binding
 * marshals the data argument as a different managed type (array, ref scalar, string, StringBuilder
 * or IntPtr) while calling the same entry point. The helpers at the end read message items.
 * get_ic_name maps an item code to a short name through a table filled on first use.
 * GetItemCodeSize finds the current item's code by probing D_GetItemSize, and D_GetItemNext takes
 * the code from smsg.next and hands it to D_GetItemExtA, which zero-terminates text results in
 * place. The class holds no instance state; its only mutable fields are ic_name_tab and init_flag.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace DshApp
{
    /// <summary>
    /// Used only through static members and nested types; nothing here reads instance data.
    /// </summary>
    public class HSMS
    {
        // ----------------------------
        // Item Code for I module
        // ----------------------------

        public const int ICODE_L = 0;
        /// <summary>
        /// These values go to the driver unchanged as icode arguments and are compared with
        /// smsg.next. ic_name_tab and icode_tab in GetItemCodeSize list them by name.
        /// </summary>
        public const int ICODE_A = 16;
        /// <summary>
        /// Handled together with ICODE_A in D_GetItemExtA, so reads of either code get a zero byte
        /// written after the returned text.
        /// </summary>
        public const int ICODE_J = 17;
        public const int ICODE_B = 8;
        public const int ICODE_I1 = 25;
        public const int ICODE_I2 = 26;
        public const int ICODE_I4 = 28;
        public const int ICODE_I8 = 24;
        public const int ICODE_U1 = 41;
        public const int ICODE_U2 = 42;
        public const int ICODE_U4 = 44;
        public const int ICODE_U8 = 40;
        public const int ICODE_F4 = 36;
        public const int ICODE_F8 = 32;
        public const int ICODE_BOOLEAN = 9;
        /// <summary>
        /// Sentinel that D_GetItemNext looks for in smsg.next so it can stop without calling the
        /// driver; it has a slot in ic_name_tab but is not in GetItemCodeSize's probe list.
        /// </summary>
        public const int ICODE_END = 61;

        //----------------------
        // Event for D module
        //----------------------
        public const int EI_NORMAL = 0;
        /// <summary>
        /// Success values and error values sit on either side of zero, but EI_POLL_FALSE is among
        /// the negative ones at -10, so a plain sign test treats a false poll like the other
        /// negative codes. EI_NOT_READY below reuses the value 1.
        /// </summary>
        public const int EI_POLL_TRUE = 1;
        public const int EI_SEND_OK = 2;
        public const int EI_SEND_W2_OK = 3;
        public const int EI_NMGR_MSG = 4;
        /// <summary>
        /// Has the same value as the -1 that GetItemCodeSize and D_GetItemNext return, so a caller
        /// of those helpers cannot tell the two apart by value alone.
        /// </summary>
        public const int EI_ERROR = (-1);
        public const int EI_DVR_NOT_OPENED = (-2);
        public const int EI_DVR_ALREADY_OPENED = (-3);
        public const int EI_DEVICE_NOT_OPENED = (-4);
        public const int EI_DEVICE_ALREADY_OPENED = (-5);
        public const int EI_DEVICE_UNDEFINED = (-6);
        public const int EI_PORT_NOT_OPENED = (-7);
        public const int EI_PORT_ALREADY_OPENED = (-8);
        public const int EI_PORT_UNDEFINED = (-9);
        public const int EI_POLL_FALSE = (-10);
        public const int EI_SEND_FAIL = (-11);
        public const int EI_TRID_BUSY = (-12);
        public const int EI_TRID_NOT_FOUND = (-13);
        public const int EI_TR_TIMEOUT = (-14);
        public const int EI_ABORT = (-15);
        public const int EI_DATA_ITEM_ERR = (-16);
        public const int EI_TYPE_ERR = (-17);
        public const int EI_ITEM_POS_ERR = (-18);
        public const int EI_ARRAY_SIZE_ERR = (-19);
        public const int EI_MSG_FORMAT_ERR = (-20);
        public const int EI_MSG_SIZE_ERR = (-21);
        public const int EI_SEND_W2_FAIL = (-22);
        // ------------------
        // for D_CheckReady
        // ------------------
        public const int EI_NOT_READY = (1);
        // ------------------------------------
        // for Device(Port) Para Id.
        //-------------------------------------
        public const int TCPIP_NOT_CONNECTED = 0;
        //-------------------------------------
        // for D_PARA_HSMS_SELECTION
        //-------------------------------------
        public const int HSMS_NOT_SELECTED = 1;
        /// <summary>
        /// The selection values start at 1, while the protocol, role and mode ids below start at 0.
        /// </summary>
        public const int HSMS_SELECTED = 2;

        // -----------------------------------------
        // DSH_P_PROTOCOL_TYPE Id
        // ------------------------------------------
        //
        public const int DSH_P_SECS = 0;
        public const int DSH_P_HSMS = 1;
        // --------------------------------
        // HSMS-> DSH_P_HSMS_ROLE
        // --------------------------------
        public const int DSH_P_EQUPMENT = 0;
        public const int DSH_P_HOST = 1;
        //----------------------------------
        // DSH_P_HSMS_MODE
        //-----------------------------------
        public const int DSH_P_ACTIVE = 0;
        public const int DSH_P_PASSIVE = 1;

//------------------------------
// DSH-DM functions
//--------------------------------
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_DshEng3@0", CharSet = CharSet.Ansi)]
        public static extern void D_DshEng3();

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_DshEng3Port@0", CharSet = CharSet.Ansi)]
        public static extern void D_DshEng3Port();

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_StartDriver@4", CharSet = CharSet.Ansi)]
        public static extern int D_StartDriver( ref byte ConfigFile );
        /// <summary>
        /// The string overload passes a zero-terminated ANSI copy of the path. The ref byte form
        /// above passes the address of a caller-owned byte, such as the first element of an array,
        /// and no terminator is added to it.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_StartDriver@4", CharSet = CharSet.Ansi)]
        public static extern int D_StartDriver( string ConfigFile );
        
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_StopDriver@0", CharSet = CharSet.Ansi)]
        public static extern int D_StopDriver();
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_StartPort@4", CharSet = CharSet.Ansi)]
        public static extern int D_StartPort( int ptno );
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_StopPort@4", CharSet = CharSet.Ansi)]
        public static extern int D_StopPort( int ptno );
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_StartDevice@4", CharSet = CharSet.Ansi)]
        public static extern int D_StartDevice( int dvno );
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_StopDevice@4", CharSet = CharSet.Ansi)]
        public static extern int D_StopDevice( int dvno );
        /// <summary>
        /// tridptr is passed by reference, so the native call can write a transaction id back into
        /// the caller's variable.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_SendRequest@12", CharSet = CharSet.Ansi)]
        public static extern int D_SendRequest( int dvno, ref DSHMSG msg, ref int tridptr );
        /// <summary>
        /// Passes a pointer to unmanaged memory laid out as a DSHMSG instead of a marshaled struct,
        /// so the marshaler makes no copy in either direction.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_SendRequest@12", CharSet = CharSet.Ansi)]
        public static extern int D_SendRequest( int dvno, IntPtr smsg, ref int tridptr );
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_SendResponse@8", CharSet = CharSet.Ansi)]
        public static extern int D_SendResponse( ref DSHMSG msg, int trid );
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_SendResponse@8", CharSet = CharSet.Ansi)]
        public static extern int D_SendResponse(IntPtr msg, int  trid);

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_SendResponseExt@8", CharSet = CharSet.Ansi)]
        public static extern int D_SendResponseExt(ref DSHMSG msg, int device);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_SendResponseExt@8", CharSet = CharSet.Ansi)]
        public static extern int D_SendResponseExt(IntPtr msg, int device);
        
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_Receive@8", CharSet = CharSet.Ansi)]
        public static extern int D_Receive( int trid, ref DSHMSG msg );
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_Receive@8", CharSet = CharSet.Ansi)]
        public static extern int D_Receive( int trid, IntPtr smsg );

        /// <summary>
        /// dvno, msg and trid are all passed by reference, so one call can fill in the device
        /// number, the message and the transaction id for the polled port.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PollPort@16", CharSet = CharSet.Ansi)]
        public static extern int D_PollPort( int ptno, ref int dvno, ref DSHMSG msg, ref int trid );
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PollPort@16", CharSet = CharSet.Ansi)]
        public static extern int D_PollPort( int ptno, ref int dvno, IntPtr smsg, ref int trid );

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PollDevice@12", CharSet = CharSet.Ansi)]
        public static extern int D_PollDevice( int dvno, ref DSHMSG msg, ref int trid );
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PollDevice@12", CharSet = CharSet.Ansi)]
        public static extern int D_PollDevice( int dvno, IntPtr msg, ref int trid );
        
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_FreeTrid@4", CharSet = CharSet.Ansi)]
        public static extern int D_FreeTrid( int trid );
        /// <summary>
        /// Takes uint where the other trid parameters are int. Both are 4 bytes, so casting an int
        /// trid keeps its bits unchanged.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_CheckTridBusy@4", CharSet = CharSet.Ansi)]
        public static extern int D_CheckTridBusy( uint trid );

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_InitItemGet@4", CharSet = CharSet.Ansi)]
        public static extern int D_InitItemGet(ref DSHMSG msg);
        
        /// <summary>
        /// Only the array's data pointer reaches the native side, so the length travels separately
        /// in size.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem(ref DSHMSG msg, int icode, byte[] data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem(ref DSHMSG msg, int icode, ref byte data, int size);
        /***** ITEM INFO******/
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem(ref DSHMSG msg, int icode, [Out] char[] data, int size);
        /// <summary>
        /// The scalar overloads pass the address of a single value. Nothing here ties size to the
        /// managed type, so a short (2 bytes) paired with a larger size is not caught on this side.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem(ref DSHMSG msg, int icode, ref short data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem(ref DSHMSG msg, int icode, ref ushort data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem(ref DSHMSG msg, int icode, ref int data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem(ref DSHMSG msg, int icode, ref uint data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem(ref DSHMSG msg, int icode, ref long data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem(ref DSHMSG msg, int icode, ref ulong data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem(ref DSHMSG msg, int icode, ref float data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem(ref DSHMSG msg, int icode, ref double data, int size);
        /// <summary>
        /// With CharSet.Ansi the StringBuilder is marshaled as an ANSI buffer sized to its
        /// capacity, and the text is read back up to the first zero byte.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem(ref DSHMSG msg, int icode, StringBuilder data, int size);
        /// <summary>
        /// A managed bool is marshaled by default as a 4-byte BOOL, not as one byte; D_GetItem_BOOL
        /// further down passes a single byte instead.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem(ref DSHMSG msg, int icode, ref Boolean data, int size);
        /// <summary>
        /// D_GetItemExtA uses this overload. The caller owns the unmanaged buffer that data points
        /// to.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem(ref DSHMSG msg, int icode, IntPtr data, int size);
        
        /// <summary>
        /// The suffixed names each bind the same export to one fixed data type, so callers choose a
        /// binding by item type instead of relying on overload resolution. B, BOOL, I1 and U1 all
        /// take ref byte.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem_A(ref DSHMSG msg, int icode, StringBuilder data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem_B(ref DSHMSG msg, int icode, ref byte data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem_BOOL(ref DSHMSG msg, int icode, ref byte data, int size);
        /// <summary>
        /// Takes byte, so a signed one-byte item arrives as 0..255; casting to sbyte recovers
        /// negative values, for example 255 becomes -1.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem_I1(ref DSHMSG msg, int icode, ref byte data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem_I2(ref DSHMSG msg, int icode, ref short data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem_I4(ref DSHMSG msg, int icode, ref int data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem_I8(ref DSHMSG msg, int icode, ref long data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem_U1(ref DSHMSG msg, int icode, ref byte data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem_U2(ref DSHMSG msg, int icode, ref ushort data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem_U4(ref DSHMSG msg, int icode, ref uint data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem_U8(ref DSHMSG msg, int icode, ref ulong data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem_F4(ref DSHMSG msg, int icode, ref float data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem_F8(ref DSHMSG msg, int icode, ref double data, int size);
        /// <summary>
        /// Differs from D_GetItem_BOOL only in the managed type: 4-byte default bool marshaling
        /// here, a raw byte there.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_GetItem_Bool(ref DSHMSG msg, int icode, ref Boolean data, int size);
        
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_InitItemPut@4", CharSet = CharSet.Ansi)]
        public static extern int D_InitItemPut(ref DSHMSG msg);
        /***** Item Info*****/
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem(ref DSHMSG msg, int icode, byte[] data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem(ref DSHMSG msg, int icode, ref byte data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem(ref DSHMSG msg, int icode, ref short data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem(ref DSHMSG msg, int icode, ref ushort data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem(ref DSHMSG msg, int icode, ref int data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem(ref DSHMSG msg, int icode, ref uint data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem(ref DSHMSG msg, int icode, ref long data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem(ref DSHMSG msg, int icode, ref ulong data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem(ref DSHMSG msg, int icode, ref float data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem(ref DSHMSG msg, int icode, ref double data, int size);
        /// <summary>
        /// The string is copied to a zero-terminated ANSI buffer for the call. size is passed as
        /// given and is not computed from the string's length.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem(ref DSHMSG msg, int icode, String data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem(ref DSHMSG msg, int icode, ref Boolean data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem(ref DSHMSG msg, int icode, IntPtr data, int size);
        
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem_A(ref DSHMSG msg, int icode, string data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem_B(ref DSHMSG msg, int icode, ref byte data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem_BOOL(ref DSHMSG msg, int icode, ref byte data, int size);
        /// <summary>
        /// Signed one-byte values must be cast to byte before this call; -1, for example, is passed
        /// as 255.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem_I1(ref DSHMSG msg, int icode, ref byte data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem_I2(ref DSHMSG msg, int icode, ref short data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem_I4(ref DSHMSG msg, int icode, ref int data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem_I8(ref DSHMSG msg, int icode, ref long data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem_U1(ref DSHMSG msg, int icode, ref byte data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem_U2(ref DSHMSG msg, int icode, ref ushort data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem_U4(ref DSHMSG msg, int icode, ref uint data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem_U8(ref DSHMSG msg, int icode, ref ulong data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem_F4(ref DSHMSG msg, int icode, ref float data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem_F8(ref DSHMSG msg, int icode, ref double data, int size);
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PutItem@16", CharSet = CharSet.Ansi)]
        public static extern int D_PutItem_Bool(ref DSHMSG msg, int icode, ref Boolean data, int size);

        /// <summary>
        /// Native export that takes only a code. The managed GetItemCodeSize further down has a
        /// different signature and does not call it.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItemCodeSize@4", CharSet = CharSet.Ansi)]
        public static extern int D_GetItemCodeSize(int icode);

        /// <summary>
        /// GetItemCodeSize calls this with maxcount 10000 for each candidate code and takes any
        /// return of 0 or more as a match.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetItemSize@12", CharSet = CharSet.Ansi)]
        public static extern int D_GetItemSize(ref DSHMSG msg, int icode, int maxcount);


        //------------------------------
        // MISC function definition
        //------------------------------
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_CheckReady@4", CharSet = CharSet.Ansi)]
        public static extern int D_CheckReady( int dvno );
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_ChangePortInfo@12", CharSet = CharSet.Ansi)]
        public static extern int D_ChangePortInfo( int ptno, int PortParaId, int para );

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_ChangeDeviceInfo@12", CharSet = CharSet.Ansi)]
        public static extern int D_ChangeDeviceInfo( int dvno, int DeviceParaId, int para );

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_SetPortEvent@8", CharSet = CharSet.Ansi)]
        public static extern int D_SetPortEvent( int ptno, uint Evt );

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_SetDeviceEvent@8", CharSet = CharSet.Ansi)]
        public static extern int D_SetDeviceEvent( int dvno, uint Evt );

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_StartTimer@8", CharSet = CharSet.Ansi)]
        public static extern int D_StartTimer( int tvalue, uint Evt );

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_StopTimer@4", CharSet = CharSet.Ansi)]
        public static extern int D_StopTimer( uint Evt );

        
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetDebugInfo@8", CharSet = CharSet.Ansi)]
        public static extern int D_GetDebugInfo( int item_info, ref int value );

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetDebugInfo@8", CharSet = CharSet.Ansi)]
        public static extern int D_GetDebugInfo(int item_info, byte[] value);

        /// <summary>
        /// Both names are raw byte arrays, so the caller encodes the text, and the marshaler
        /// appends no terminating zero.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_SetLogFile@8", CharSet = CharSet.Ansi)]
        public static extern void D_SetLogFile( byte[] NewFileName, 
                                                byte[] OldFileName);

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_SetLogPara@8", CharSet = CharSet.Ansi)]
        public static extern void D_SetLogPara(int max_line, int margine);

        /// <summary>
        /// Same byte-array rule as D_SetLogFile: the caller encodes and terminates the text.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_PrintLog@4", CharSet = CharSet.Ansi)]
        public static extern void D_PrintLog(byte[] s);

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_LogFormat@4", CharSet = CharSet.Ansi)]
        public static extern void D_LogFormat(int dsh_fmt);

        /// <summary>
        /// No length is passed, so the size of buff cannot be checked on this side.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetSerialNo@4", CharSet = CharSet.Ansi)]
        public static extern void D_GetSerialNo(byte[] buff);

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetSerialNo@4", CharSet = CharSet.Ansi)]
        public static extern void D_GetSerialNo(IntPtr buff);

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_SetDebugMode@4", CharSet = CharSet.Ansi)]
        public static extern void D_SetDebugMode(int flag);

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_SetTopSyBt@8", CharSet = CharSet.Ansi)]
        public static extern int D_SetTopSyBt(int ptno, int top_sybt);

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_SetSybtFromTrid@8", CharSet = CharSet.Ansi)]
        public static extern int D_SetSybtFromTrid(int trid, int port);

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_SetSybtSrcIdFromTrid@8", CharSet = CharSet.Ansi)]
        public static extern int D_SetSybtSrcIdFromTrid(int trid, int device);

        /* memory leak detection*/
        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_SetMemLeakCkFlag@4", CharSet = CharSet.Ansi)]
        public static extern void DSH_SetMemLeakCkFlag(int flag);

        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_PrintMalloc@0", CharSet = CharSet.Ansi)]
        public static extern void DSH_PrintMalloc();

        /// <summary>
        /// sybt is passed as a raw array pointer with no length, just as in D_SetS9FX_SYBT below.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetS9FX_SYBT@12", CharSet = CharSet.Ansi)]
        public static extern int D_GetS9FX_SYBT(int dv, int trid, byte[] sybt);

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_SetS9FX_SYBT@12", CharSet = CharSet.Ansi)]
        public static extern int D_SetS9FX_SYBT(int dv, int trid, 
                                                byte[] sybt);


        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_SYBT_CHECK@0", CharSet = CharSet.Ansi)]
        public static extern int DSH_SYBT_CHECK();

        /// <summary>
        /// Three overloads share this export and differ only in how s is passed: by reference as
        /// Int32 or uint, or as a raw pointer. Under CharSet.Ansi, rs is marshaled as a one-byte
        /// ANSI char.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_SYBT_HashSrc@12", CharSet = CharSet.Ansi)]
        public static extern int DSH_SYBT_HashSrc(
                Int32 port,
                ref Int32 s,
                char rs);

        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_SYBT_HashSrc@12", CharSet = CharSet.Ansi)]
        public static extern int DSH_SYBT_HashSrc(
                Int32 port,
                IntPtr s,
                char rs);

        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_SYBT_HashSrc@12", CharSet = CharSet.Ansi)]
        public static extern int  DSH_SYBT_HashSrc(
                Int32 port,
                ref uint s,
                char rs);

        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_SYBT_HashGetEntry@4", CharSet = CharSet.Ansi)]
        public static extern int DSH_SYBT_HashGetEntry(int x);

        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_SYBT_HashDel@4", CharSet = CharSet.Ansi)]
        public static extern void DSH_SYBT_HashDel(int index);

        //language
        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_get_language@0", CharSet = CharSet.Ansi)]
        public static extern int  DSH_get_language();

        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_set_language@4", CharSet = CharSet.Ansi)]
        public static extern void  DSH_set_language(int language);

        // Driver type
        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_get_driver_type@0", CharSet = CharSet.Ansi)]
        public static extern int  DSH_get_driver_type();

        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_set_driver_type@4", CharSet = CharSet.Ansi)]
        public static extern void  DSH_set_driver_type(int driver_type);

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetMaxMsgLength@0", CharSet = CharSet.Ansi)]
        public static extern int  D_GetMaxMsgLength(); 

        /// <summary>
        /// h is a raw window handle value; System.Windows.Forms controls expose one through their
        /// Handle property.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_set_form_handle@8", CharSet = CharSet.Ansi)]
        public static extern int  DSH_set_form_handle(IntPtr h, int wm_msg_id); 

        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_set_form_log_handle@8", CharSet = CharSet.Ansi)]
        public static extern int  DSH_set_form_log_handle(IntPtr h, int wm_msg_id); 


        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_free_from_app@4", CharSet = CharSet.Ansi)]
        public static extern void DSH_free_from_app(IntPtr smsg_ptr); 

        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_get_max_transaction@0", CharSet = CharSet.Ansi)]
        public static extern int  DSH_get_max_transaction(); 

        /// <summary>
        /// DSH_GetTrInfo fills this struct by reference. C# structs are laid out sequentially by
        /// default, so field order defines the unmanaged layout and must not change. The two IntPtr
        /// fields make the struct's size depend on whether the process is 32-bit or 64-bit.
        /// </summary>
        public struct TTR_INFO
        {
         public int flag;
         public int state;
         public int port;
         public int device;
         public IntPtr msg;
         public IntPtr RMIPtr;
         public int attr;
         public int next;
        }
        
        //--------------------------------------------------------
        // get trid info
        //--------------------------------------------------------
        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_GetTrInfo@8", CharSet = CharSet.Ansi)]
        public static extern int DSH_GetTrInfo(int x, ref TTR_INFO info);
        
        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_get_sendlist_count@4", CharSet = CharSet.Ansi)]
        public static extern int DSH_get_sendlist_count(int port);

        /// <summary>
        /// size goes alongside the array because only the array's data pointer reaches the native
        /// side.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_get_trid_free_list@8", CharSet = CharSet.Ansi)]
        public static extern int  DSH_get_trid_free_list(Int32 [] buff, int size);
        
        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_trid_GC@0", CharSet = CharSet.Ansi)]
        public static extern void  DSH_trid_GC();

        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_COMM_GetStatus@4", CharSet = CharSet.Ansi)]
        public static extern int  DSH_COMM_GetStatus(int port);

        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetPblkFlag@4", CharSet = CharSet.Ansi)]
        public static extern int  D_GetPblkFlag(int port);

        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_disp_pblk@4", CharSet = CharSet.Ansi)]
        public static extern int  DSH_disp_pblk(int port);

        //**********************************************
        // DISP Control
        //**********************************************
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_SetDispControlCode@0", CharSet = CharSet.Ansi)]
        public static extern void  D_SetDispControlCode();
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_ResetDispControlCode@0", CharSet = CharSet.Ansi)]
        public static extern void  D_ResetDispControlCode();
        [DllImport("dshdr2_conv.dll", EntryPoint = "_D_GetDispControlCode@0", CharSet = CharSet.Ansi)]
        public static extern int   D_GetDispControlCode();

        /// <summary>
        /// All four counts are passed by reference, so one call can fill all four variables.
        /// </summary>
        [DllImport("dshdr2_conv.dll", EntryPoint = "_DSH_GetListCount@16", CharSet = CharSet.Ansi)]
        public static extern void DSH_GetListCount(ref int hr_count, ref int hs_count, ref int sr_count, ref int ss_count);
        
        /// <summary>
        /// One row of ic_name_tab, pairing an item code with its short display name; get_ic_name
        /// returns iname for the matching icode.
        /// </summary>
        public struct T_ICODE_NAME
        {
           public int icode;
           public string iname;
        } ;

        /// <summary>
        /// Sized 16 to hold exactly the slots that init_icode_name fills (0 through 15).
        /// get_ic_name loops over the same fixed 16, so adding a code means changing all three
        /// places.
        /// </summary>
        private static T_ICODE_NAME[] ic_name_tab = new T_ICODE_NAME[16];
        /// <summary>
        /// Stays 0 until get_ic_name fills the table on first use. Nothing else sets it, so calling
        /// init_icode_name directly leaves it at 0, and the table is filled once more later with
        /// the same values.
        /// </summary>
        private static int init_flag=0;

        
        /// <summary>
        /// Fills ic_name_tab slot by slot.
        /// </summary>
        public static void init_icode_name()
        {
            // Slot order matches icode_tab in GetItemCodeSize, with ICODE_END added last. Lookup
            // order has no effect on results here because every code in the table is distinct.
            ic_name_tab[0].icode = (ICODE_L);
            ic_name_tab[0].iname = ("L");
            ic_name_tab[1].icode = (ICODE_A);
            ic_name_tab[1].iname = ("A");
            ic_name_tab[2].icode = (ICODE_J);
            ic_name_tab[2].iname = ("J");
            ic_name_tab[3].icode = (ICODE_B);
            ic_name_tab[3].iname = ("B");
            ic_name_tab[4].icode = (ICODE_BOOLEAN);
            ic_name_tab[4].iname = ("BOOL");
            ic_name_tab[5].icode = (ICODE_I1);
            ic_name_tab[5].iname = ("I1");
            ic_name_tab[6].icode = (ICODE_I2);
            ic_name_tab[6].iname = ("I2");
            ic_name_tab[7].icode = (ICODE_I4);
            ic_name_tab[7].iname = ("I4");
            ic_name_tab[8].icode = (ICODE_I8);
            ic_name_tab[8].iname = ("I8");
            ic_name_tab[9].icode = (ICODE_U1);
            ic_name_tab[9].iname = ("U1");
            ic_name_tab[10].icode = (ICODE_U2);
            ic_name_tab[10].iname = ("U2");
            ic_name_tab[11].icode = (ICODE_U4);
            ic_name_tab[11].iname = ("U4");
            ic_name_tab[12].icode = (ICODE_U8);
            ic_name_tab[12].iname = ("U8");
            ic_name_tab[13].icode = (ICODE_F4);
            ic_name_tab[13].iname = ("F4");
            ic_name_tab[14].icode = (ICODE_F8);
            ic_name_tab[14].iname = ("F8");
            // This entry makes get_ic_name(61) return "END" rather than "???".
            ic_name_tab[15].icode = (ICODE_END);
            ic_name_tab[15].iname = ("END");
        }

        /// <summary>
        /// Returns the short name for an item code and fills the table on the first call. For
        /// example, get_ic_name(ICODE_U4) scans to slot 11 and returns "U4", while an unknown code
        /// such as 99 runs through all 16 slots and returns "???".
        /// </summary>
        public static string get_ic_name(int icode)
        {
            // The table must be filled before the first scan. Otherwise the loop would compare
            // against 16 default entries with icode 0 and iname null, so a call for 0 (ICODE_L)
            // would return null and any other code would return "???".
            if (init_flag == 0)
            {
                init_icode_name();
                // Set only after the table is complete, so later calls skip the refill.
                init_flag = 1;
            }

            // Linear scan. The first matching slot wins, and it is also the only match because all
            // codes differ.
            for (int i = 0; i < 16; i++)
            {
                if (ic_name_tab[i].icode == icode)
                    return ic_name_tab[i].iname;
            }
            // A marker for a code outside the table, not an error value, so callers always get a
            // printable string.
            return "???";
        }

        /// <summary>
        /// Finds the item code of the item the message currently points at by asking D_GetItemSize
        /// about each known code in turn. On success it stores that code in icode and returns the
        /// size. If no code gives 0 or more, it returns -1 and leaves icode as passed in. The
        /// incoming value of icode is never read.
        /// </summary>
        public static int GetItemCodeSize(ref DSHMSG smsg, ref int icode)
        {
            // Holds the same codes as ic_name_tab except ICODE_END, and in the same order. Probe
            // order matters if more than one code could report a size.
            int[] icode_tab ={ICODE_L, ICODE_A, ICODE_J, ICODE_B, ICODE_BOOLEAN,ICODE_I1, ICODE_I2, ICODE_I4,ICODE_I8,
            ICODE_U1,ICODE_U2,ICODE_U4,ICODE_U8,ICODE_F4,ICODE_F8};
            int i;
            int ret = 0;
            
            // 15 is the length of icode_tab, so changing the table also means changing this bound.
            for(i=0; i<15; i++)
            {
                // Every probe passes maxcount 10000, and a negative result moves on to the next
                // code. Example: if L and A return negative values and J returns 12, icode becomes
                // ICODE_J and 12 is returned after three calls.
                ret = D_GetItemSize(ref smsg, icode_tab[i], 10000);
                if (ret >= 0)
                {
                    // Written through the ref parameter only on a match.
                    icode = icode_tab[i];
                    return ret;
                }
                
            }
            // Reached only after all 15 probes return negative values; the driver's own negative
            // codes are not passed on.
            return -1;
        }

        /// <summary>
        /// Reads one item into an unmanaged buffer through the IntPtr D_GetItem overload and
        /// returns the driver's result unchanged. For ICODE_A and ICODE_J it also writes a zero
        /// byte just after the returned bytes, so the buffer can be read as a C string. For every
        /// other code the buffer stays exactly as the driver wrote it.
        /// </summary>
        public static int D_GetItemExtA(ref DSHMSG smsg, int icode, IntPtr buff, int bfsize)
        {
            int ret=D_GetItem(ref smsg, icode, buff, bfsize);
            
            if ((icode == ICODE_A)||(icode == ICODE_J))
            {
                // The terminator is written only when it fits: ret < bfsize puts index ret inside
                // the buffer. Example: with bfsize 32 and ret 5, bytes 0..4 are kept and byte 5 is
                // set to 0. When ret equals bfsize no zero is added, and negative results skip
                // both branches.
                if ((ret > 0)&&(ret < bfsize))
                {
                    
                    // The bytes make a round trip through a managed array of ret+1 bytes because
                    // Marshal.Copy copies between managed arrays and pointers; only byte ret ends
                    // up changed.
                    byte []buffer = new byte[ret+1];
                    Marshal.Copy(buff, buffer, 0, ret);
                    buffer[ret] = 0;
                    // Copies ret+1 bytes back, rewriting the first ret bytes unchanged and adding
                    // the terminator at offset ret.
                    Marshal.Copy(buffer, 0, buff, ret+1);
                }
                else if (ret == 0)
                {
                    
                    // Empty text: the single zero goes to offset 0. This branch writes that byte
                    // whatever bfsize is, so callers pass a buffer of at least one byte.
                    byte []buffer = new byte[1];
                    buffer[0] = 0;
                    Marshal.Copy(buffer, 0, buff, 1);
                }
            }
            return ret;
        }
        
        /// <summary>
        /// Forwards unchanged to D_GetItemExtA, so it has the same terminator behaviour for ICODE_A
        /// and ICODE_J.
        /// </summary>
        public static int D_GetItemExt( ref DSHMSG smsg, int icode, IntPtr buff, int bfsize )
        {
            return D_GetItemExtA(ref smsg, icode, buff, bfsize);
        }
        
        /// <summary>
        /// Reads the next item without the caller naming its type: smsg.next supplies the code, and
        /// D_GetItemExtA does the read and any zero-termination.
        /// </summary>
        public static int D_GetItemNext( ref DSHMSG smsg, IntPtr buff, int bfsize )
        {
            // smsg.next is read once, before the call. Any change the driver makes to smsg during
            // the read is not looked at here.
            int icode = smsg.next;
            
            // At the end of the items this returns -1 without calling the driver. A -1 from
            // D_GetItemExtA has the same value, so a caller that needs to tell the two apart
            // checks smsg.next itself.
            if (icode == (ICODE_END)) return -1;
            
            return D_GetItemExtA(ref smsg, icode, buff, bfsize);
        }
        
    }
}
