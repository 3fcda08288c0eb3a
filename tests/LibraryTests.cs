/*
 * Checks the parts of the library that need no window: the HSMS item helpers working on a DSHMSG
 * whose buffer comes from CoTaskMem, the DshList pointer queue, and the DshMemory copy and
 * tracking functions. Item tests put items in order, rewind with D_InitItemGet, read them back in
 * the same order and free the buffer themselves. Only the tracking test needs the running
 * converter, because its report is printed to the log window.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using DshApp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The converter's public driver helpers (HSMS), its pointer queue (DshList) and its memory
    /// helpers (DshMemory).
    /// </summary>
    public class LibraryTests
    {
        // C10
        [Fact]
        public void get_ic_name_names_every_code_END_included_and_marks_any_other()
        {
            Assert.Equal("L", HSMS.get_ic_name(HSMS.ICODE_L));
            Assert.Equal("BOOL", HSMS.get_ic_name(HSMS.ICODE_BOOLEAN));
            Assert.Equal("F8", HSMS.get_ic_name(HSMS.ICODE_F8));
            Assert.Equal("END", HSMS.get_ic_name(HSMS.ICODE_END));
            Assert.Equal("???", HSMS.get_ic_name(99));
        }

        /// <summary>
        /// Gives a 256-byte message with length set to its size and made ready for putting; the
        /// caller frees buffer with FreeCoTaskMem.
        /// </summary>
        static DSHMSG NewMessage()
        {
            var msg = new DSHMSG { length = 256, buffer = Marshal.AllocCoTaskMem(256) };
            HSMS.D_InitItemPut(ref msg);
            return msg;
        }

        // C10
        [Fact]
        public void GetItemCodeSize_finds_the_code_and_count_of_the_current_item()
        {
            var msg = NewMessage();
            ushort[] u2 = { 1, 2, 3 };
            double f8 = 1.5;
            HSMS.D_PutItem(ref msg, HSMS.ICODE_L, IntPtr.Zero, 2);
            HSMS.D_PutItem_U2(ref msg, HSMS.ICODE_U2, ref u2[0], 3);
            HSMS.D_PutItem_F8(ref msg, HSMS.ICODE_F8, ref f8, 1);
            HSMS.D_InitItemGet(ref msg);
            // icode starts at -5 so the checks prove GetItemCodeSize overwrote it.
            int icode = -5;
            // GetItemCodeSize gives the count of the current item without consuming it: 2 for the
            // list header, 3 for the U2 item, 1 for the F8 item.
            Assert.Equal(2, HSMS.GetItemCodeSize(ref msg, ref icode));
            Assert.Equal(HSMS.ICODE_L, icode);
            // Reading the list header with a zero size moves on to its first child.
            HSMS.D_GetItem(ref msg, icode, IntPtr.Zero, 0);
            Assert.Equal(3, HSMS.GetItemCodeSize(ref msg, ref icode));
            Assert.Equal(HSMS.ICODE_U2, icode);
            ushort[] got = new ushort[3];
            HSMS.D_GetItem_U2(ref msg, icode, ref got[0], 3);
            Assert.Equal(u2, got);
            Assert.Equal(1, HSMS.GetItemCodeSize(ref msg, ref icode));
            Assert.Equal(HSMS.ICODE_F8, icode);
            HSMS.D_GetItem_F8(ref msg, icode, ref f8, 1);
            // Past the last item the result is -1 and icode keeps its last value, ICODE_F8.
            Assert.Equal(-1, HSMS.GetItemCodeSize(ref msg, ref icode));
            Assert.Equal(HSMS.ICODE_F8, icode);
            Marshal.FreeCoTaskMem(msg.buffer);
        }

        // C10
        [Fact]
        public void GetItemExt_zero_terminates_text_items_that_leave_room_and_GetItemNext_ends_with_minus_1()
        {
            var msg = NewMessage();
            byte u1 = 5;
            HSMS.D_PutItem_A(ref msg, HSMS.ICODE_A, "ABCD", 4);
            HSMS.D_PutItem_A(ref msg, HSMS.ICODE_A, "", 0);
            HSMS.D_PutItem_A(ref msg, HSMS.ICODE_J, "WXYZ", 4);
            HSMS.D_PutItem_U1(ref msg, HSMS.ICODE_U1, ref u1, 1);
            HSMS.D_InitItemGet(ref msg);
            IntPtr buff = Marshal.AllocCoTaskMem(16);
            byte[] got = new byte[6];
            Func<int, int> next = size =>
            {
                // The buffer is filled with 0xff before each read so the checks can see exactly
                // which bytes the read wrote.
                Marshal.Copy(new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff }, 0, buff, 6);
                int ret = HSMS.D_GetItemNext(ref msg, buff, size);
                Marshal.Copy(buff, got, 0, 6);
                return ret;
            };
            // Worked trace: "ABCD" into 16 bytes writes 4 bytes and a 0 after them; the empty item
            // writes only the 0; "WXYZ" into exactly 4 bytes leaves no room, so no 0 follows; the
            // U1 item writes its single byte and no terminator.
            Assert.Equal(4, next(16));
            Assert.Equal(new byte[] { 65, 66, 67, 68, 0, 0xff }, got);
            Assert.Equal(0, next(16));
            Assert.Equal(0, got[0]);
            Assert.Equal(4, next(4));
            Assert.Equal(new byte[] { 87, 88, 89, 90, 0xff, 0xff }, got);
            Assert.Equal(1, next(16));
            Assert.Equal(new byte[] { 5, 0xff }, new[] { got[0], got[1] });
            // After the last item msg.next holds ICODE_END, and the next read returns -1.
            Assert.Equal(HSMS.ICODE_END, msg.next);
            Assert.Equal(-1, next(16));
            Marshal.FreeCoTaskMem(buff);
            Marshal.FreeCoTaskMem(msg.buffer);
        }

        // C10
        [Fact]
        public void D_GetItem_gives_a_text_item_back_in_a_StringBuilder_or_a_char_array()
        {
            var msg = NewMessage();
            HSMS.D_PutItem_A(ref msg, HSMS.ICODE_A, "ABCD", 4);
            HSMS.D_PutItem_A(ref msg, HSMS.ICODE_A, "WXYZ", 4);
            HSMS.D_InitItemGet(ref msg);
            // The builder starts as eight dots; the read replaces only the first 4 characters and
            // leaves the rest.
            var text = new StringBuilder("........", 16);
            Assert.Equal(4, HSMS.D_GetItem_A(ref msg, HSMS.ICODE_A, text, 16));
            Assert.Equal("ABCD....", text.ToString());
            char[] chars = new char[4];
            // The char array overload fills exactly the 4 characters of the second item.
            Assert.Equal(4, HSMS.D_GetItem(ref msg, HSMS.ICODE_A, chars, 4));
            Assert.Equal("WXYZ", new string(chars));
            Marshal.FreeCoTaskMem(msg.buffer);
        }

        // C11
        [Fact]
        public void DshList_is_a_fixed_size_FIFO_that_refuses_when_full_and_gives_zero_when_empty()
        {
            // Worked trace for a capacity of 3: puts of 1, 2 and 3 succeed, the fourth returns -1,
            // one get frees a slot so 4 goes in, and the gets then follow put order.
            var list = new DshList(3);
            Assert.Equal(0, list.put((IntPtr)1));
            Assert.Equal(0, list.put((IntPtr)2));
            Assert.Equal(0, list.put((IntPtr)3));
            Assert.Equal(-1, list.put((IntPtr)4));
            Assert.Equal(1L, (long)list.get());
            Assert.Equal(0, list.put((IntPtr)4));
            Assert.Equal(2L, (long)list.get());
            Assert.Equal(3L, (long)list.get());
            Assert.Equal(4L, (long)list.get());
            // An empty queue gives IntPtr.Zero rather than failing.
            Assert.Equal(0L, (long)list.get());
            list.put((IntPtr)5);
            // clear drops the pending entry, so the next get finds the queue empty.
            list.clear();
            Assert.Equal(0L, (long)list.get());
        }

        // C12
        [Fact]
        public void Memory_copies_copy_length_bytes_and_nothing_for_a_length_of_zero()
        {
            IntPtr src = Marshal.AllocCoTaskMem(4), dst = Marshal.AllocCoTaskMem(4);
            Marshal.Copy(new byte[] { 1, 2, 3, 4 }, 0, src, 4);
            Marshal.Copy(new byte[4], 0, dst, 4);
            // Only 3 bytes are copied; the fourth byte of dst keeps its 0.
            DshMemory.memory_ptr_copy(dst, src, 3);
            byte[] got = new byte[4];
            Marshal.Copy(dst, got, 0, 4);
            Assert.Equal(new byte[] { 1, 2, 3, 0 }, got);

            IntPtr copy = DshMemory.memory_new_ptr_copy(src, 4);
            Marshal.Copy(copy, got, 0, 4);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, got);
            // A length of 0 gives IntPtr.Zero, so there is nothing to free.
            Assert.Equal(0L, (long)DshMemory.memory_new_ptr_copy(src, 0));
            Marshal.FreeCoTaskMem(copy);
            Marshal.FreeCoTaskMem(src);
            Marshal.FreeCoTaskMem(dst);
        }

        // C12
        [Fact]
        public void Tracking_table_records_live_buffers_and_prints_them_into_the_log()
        {
            var m = Converter.EnsureStarted();
            Ui.Click(m.fLog, "btnErase");
            // Tracking is switched on only for this test and switched off again in finally.
            DshMemory.set_DEBUG_MEM_MODE(true);
            try
            {
                // The table is emptied first; after the puts and releases only address 22 is still
                // recorded, and 33 was never put.
                DshMemory.init_alloc_list();
                DshMemory.put_intptr((IntPtr)11, 7);
                DshMemory.put_intptr((IntPtr)22, 8);
                DshMemory.rls_intptr((IntPtr)11, 0);
                DshMemory.rls_intptr((IntPtr)33, 0);
                Assert.Equal(1, DshMemory.get_max_count_used());
                Ui.Run(() =>
                {
                    DshMemory.print_busy_mem();
                    DshMemory.print_leak_mem();
                });
                string shown = Converter.LogText;
                Assert.Contains(" busy count = 1\r\n", shown);
                Assert.Contains(" leak count = 1\r\n", shown);
                // Each live entry prints its address in decimal with the pos it was recorded with.
                Assert.Contains(" address = 22 pos = 8\r\n", shown);
                Assert.DoesNotContain(" address = 11 ", shown);
                Assert.Contains(" max count = 1\r\n", shown);
            }
            finally
            {
                DshMemory.set_DEBUG_MEM_MODE(false);
            }
        }
    }
}
