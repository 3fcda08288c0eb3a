using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DshFormLib
{
    /// <summary>
    /// Dialogs shared by the forms.
    /// </summary>
    public class Dlg
    {
        /// <summary>
        /// Asks a Yes/No question and answers true on Yes.
        /// </summary>
        public static bool DlgConfirm(string caption, string text)
        {
            return MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
    }

    /// <summary>
    /// Windows calls of user32.
    /// </summary>
    public class WinAPI
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, nint lParam);
    }
}
