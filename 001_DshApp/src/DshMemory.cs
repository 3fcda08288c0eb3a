/*
 * Copies native memory through a temporary managed byte array. When DEBUG_MEM_MODE is on, it also
 * keeps a lock-protected table of live pointers, each tagged with a caller-supplied position code,
 * so leaks and peak usage can be written to the main form's log. init_alloc_list creates the table
 * and must run after the mode is switched on, because put_intptr, rls_intptr and the print methods
 * index the arrays it allocates. Callers pair put_intptr after an allocation with rls_intptr
 * before its release, and whatever remains is reported by print_leak_mem.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using DshFormLib;

namespace DshApp
{
    class DshMemory
    {
        static public bool DEBUG_MEM_MODE = false;
        static public bool DEBUG_MEM_DUMP = false;
        static private int busy_count = 0;
        static private int max_count_used = 0;
        static private object syncObjectMem = new object();
        static public void set_DEBUG_MEM_MODE(bool f)
        {
            DEBUG_MEM_MODE = f;
        }
        static public void set_DEBUG_MEM_DUMP(bool f)
        {
            DEBUG_MEM_DUMP = f;
        }
        /// <summary>
        /// Copies length bytes from src to dst via a managed buffer; nothing happens when length is
        /// zero or negative.
        /// </summary>
        static public void memory_ptr_copy(IntPtr dst, IntPtr src, int length)
        {
            if (length > 0)
            {
                byte[] tmp = new byte[length];
                Marshal.Copy(src, tmp, 0, length);
                Marshal.Copy(tmp, 0, dst, length);
            }
        }
        /// <summary>
        /// Allocates length bytes with AllocCoTaskMem and fills them from src; the caller owns the
        /// block and must free it with FreeCoTaskMem. A zero or negative length returns IntPtr.Zero
        /// without allocating.
        /// </summary>
        static public IntPtr memory_new_ptr_copy(IntPtr src, int length)
        {
            IntPtr dst = IntPtr.Zero;

            if (length > 0)
            {
                dst = Marshal.AllocCoTaskMem(length);
                byte[] tmp = new byte[length];
                Marshal.Copy(src, tmp, 0, length);
                Marshal.Copy(tmp, 0, dst, length);
            }
            return dst;
        }

        /// <summary>
        /// Capacity of the tracking table; once all 40000 slots are taken, further put_intptr calls
        /// record nothing.
        /// </summary>
        private const int MAX_ALLOC_LIST = 40000;
        static IntPtr[] alloc_list;
        static int[] pos_list;
        static public void init_alloc_list()
        {
            if (!DEBUG_MEM_MODE)
            {
                return;
            }

            alloc_list = new IntPtr[MAX_ALLOC_LIST];
            pos_list = new int[MAX_ALLOC_LIST];
            busy_count = 0;
            for (int i = 0; i < MAX_ALLOC_LIST; i++)
            {
                alloc_list[i] = IntPtr.Zero;
                pos_list[i] = 0;
            }
        }

        /// <summary>
        /// Stores ptr in the first empty slot. max_count_used keeps the highest slot index ever
        /// filled, not a count: with slots 0 and 1 filled, releasing slot 0 and putting again
        /// reuses slot 0, and the value stays 1.
        /// </summary>
        static public void put_intptr(IntPtr ptr, int pos)
        {
            if (!DEBUG_MEM_MODE)
            {
                return;
            }
            lock_mem();

            for (int i = 0; i < MAX_ALLOC_LIST; i++)
            {
                if (alloc_list[i] == IntPtr.Zero)
                {
                    alloc_list[i] = ptr;
                    pos_list[i] = pos;
                    busy_count++;
                    if (i > max_count_used)
                    {
                        max_count_used = i;
                    }
                    break;
                }
            }
            unlock_mem();
        }

        /// <summary>
        /// Clears the first slot holding ptr; a pointer that was never recorded leaves busy_count
        /// unchanged.
        /// </summary>
        static public void rls_intptr(IntPtr ptr, int pos)
        {
            if (!DEBUG_MEM_MODE)
            {
                return;
            }
            lock_mem();

            for (int i = 0; i < MAX_ALLOC_LIST; i++)
            {
                if (alloc_list[i] == ptr)
                {
                    alloc_list[i] = IntPtr.Zero;
                    pos_list[i] = 0;
                    busy_count--;
                    break;
                }
            }
            unlock_mem();

        }
        static public int get_max_count_used()
        {
            int max_cnt = 0;
            if (!DEBUG_MEM_MODE)
            {
                return max_cnt;
            }
            lock_mem();
            max_cnt = max_count_used;
            unlock_mem();
            return max_cnt;
        }

        static void lock_mem()
        {
            Monitor.Enter(syncObjectMem);
        }
        static void unlock_mem()
        {
            Monitor.Exit(syncObjectMem);
        }
        static public void print_leak_mem()
        {
            if (!DEBUG_MEM_MODE)
            {
                return;
            }
            lock_mem();
            formMain.fm.OutLog("------ memory : leak list ------");
            formMain.fm.OutLog("  leak count = " + busy_count);
            for (int i = 0; i < MAX_ALLOC_LIST; i++)
            {
                if (alloc_list[i] != IntPtr.Zero)
                {
                    formMain.fm.OutLog("  address = " + alloc_list[i] + " pos = " + pos_list[i]);
                }
            }
            unlock_mem();

        }
        static public void print_busy_mem()
        {
            // The blank line is written even when debug mode is off.
            formMain.fm.OutLog("");
            if (!DEBUG_MEM_MODE)
            {
                return;
            }
            lock_mem();
            formMain.fm.OutLog("------ memory : busy list ------");
            formMain.fm.OutLog("  busy count = " + busy_count);
            for (int i = 0; i < MAX_ALLOC_LIST; i++)
            {
                if (alloc_list[i] != IntPtr.Zero)
                {
                    formMain.fm.OutLog("  address = " + alloc_list[i] + " pos = " + pos_list[i]);
                }
            }
            formMain.fm.OutLog("------ max_count_at a moment ----");
            formMain.fm.OutLog("  max count = " + max_count_used);
            unlock_mem();
        }
    }
}
