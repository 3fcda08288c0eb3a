/*
 * Holds native pointers in a fixed-capacity circular queue guarded by one lock. put writes at pptr
 * and get reads at gptr, each index wrapping to zero at size, while count tracks how many entries
 * are waiting.
 */
using System;
using System.Threading;

namespace DshApp
{
    public class DshList
    {
        int size = 0;
        int count = 0;
        IntPtr[] list;
        int pptr = 0;
        int gptr = 0;
        private object syncObject = new object();

        public DshList(int size)
        {
            this.size = size;
            // Array.Resize on the still-null field allocates a new array of the given length; with
            // size 0 every put returns -1.
            Array.Resize<IntPtr>(ref list, size);
        }
        ~DshList()
        {
            clear();
        }
        public int put(IntPtr ptr)
        {
            int result = 0;
            Monitor.Enter(syncObject);
            try
            {
                // A full queue rejects the pointer with -1 instead of overwriting. The wrap check
                // runs before the write, so pptr may equal size between calls.
                if (count < size)
                {
                    if (pptr >= size)
                    {
                        pptr = 0;
                    }
                    list[pptr++] = ptr;
                    count++;
                }
                else
                {
                    result = -1;
                }
            }
            finally
            {
                Monitor.Exit(syncObject);
            }
            return result;
        }
        public IntPtr get()
        {
            IntPtr ptr = IntPtr.Zero;
            Monitor.Enter(syncObject);
            try
            {
                // An empty queue yields IntPtr.Zero, so a stored IntPtr.Zero cannot be told apart
                // from no entry.
                if (count > 0)
                {
                    if (gptr >= size)
                    {
                        gptr = 0;
                    }
                    ptr = list[gptr++];
                    count--;
                }
            }
            finally
            {
                Monitor.Exit(syncObject);
            }
            return ptr;
        }

        /// <summary>
        /// Drains the queue by calling get until count is zero; the pointers are only dropped from
        /// the queue, not freed.
        /// </summary>
        public void clear()
        {
            while (count > 0)
            {
                get();
            }
        }
    }
}
