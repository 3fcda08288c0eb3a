using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One UI thread with its message loop, as a program's Main gives it. Forms are made and used
    /// on it; a test waits on its own thread while timers and messages run.
    /// </summary>
    static class Ui
    {
        static readonly Control marshal;

        static Ui()
        {
            var ready = new ManualResetEvent(false);
            Control c = null;
            var thread = new Thread(() =>
            {
                c = new Control();
                c.CreateControl();
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            marshal = c;
        }

        public static T Run<T>(Func<T> f) => (T)marshal.Invoke(f);
        public static void Run(Action a) => marshal.Invoke(a);

        /// <summary>Waits until cond, run on the UI thread, holds.</summary>
        public static bool Wait(Func<bool> cond, int ms = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                if (Run(cond)) return true;
                Thread.Sleep(50);
            }
            return Run(cond);
        }

        /// <summary>
        /// Runs show, which opens a message box, answers the box and returns its text once show
        /// has returned.
        /// </summary>
        public static string Answer(Action show, DialogResult answer)
        {
            var done = marshal.BeginInvoke(show);
            Form box = null;
            Assert.True(Wait(() => (box = Application.OpenForms.Cast<Form>()
                .FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")) != null), "no message box");
            string text = Run(() =>
            {
                box.DialogResult = answer;
                return Get<string>(box, "msgbox_text");
            });
            marshal.EndInvoke(done);
            return text;
        }

        /// <summary>Clicks a button or menu item of form, by its field name, on the UI thread.</summary>
        public static void Click(object form, string name) => Run(() =>
        {
            object c = Get<object>(form, name);
            if (c is Button b) b.PerformClick(); else ((ToolStripItem)c).PerformClick();
        });

        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Get<T>(object o, string name) => (T)Field(o, name).GetValue(o as Type == null ? o : null);
        public static void Set(object o, string name, object value) => Field(o, name).SetValue(o as Type == null ? o : null, value);
        public static object Call(object o, string name, params object[] args) =>
            (o as Type ?? o.GetType()).GetMethod(name, Any).Invoke(o as Type == null ? o : null, args);

        static FieldInfo Field(object o, string name)
        {
            for (Type t = o as Type ?? o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, Any);
                if (f != null) return f;
            }
            throw new MissingFieldException(name);
        }
    }
}
