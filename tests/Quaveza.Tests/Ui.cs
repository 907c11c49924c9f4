using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Mono's Windows Forms runs on one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quaveza.Tests
{
    // Hosts a control in a shown window and acts on it as a user would.
    static class Ui
    {
        public static T Show<T>(T control) where T : Control
        {
            Form form = new Form();
            form.ClientSize = new Size(control.Width, control.Height);
            form.Controls.Add(control);
            form.Show();
            Pump(100);
            return control;
        }

        public static void Close(Control control)
        {
            control.FindForm().Dispose();
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        // Runs the message loop for the given time, or until done says so.
        public static void Pump(int milliseconds, Func<bool> done = null)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            do
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            } while (DateTime.Now < end && (done == null || !done()));
        }

        // Raises a protected mouse event (OnMouseClick, OnMouseMove ...) the way Windows Forms does.
        public static void Mouse(Control control, string handler, int x, int y)
        {
            Raise(control, handler, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        public static object Raise(Control control, string handler, params object[] args)
        {
            MethodInfo method = control.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return method.Invoke(control, args);
        }

        public static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static void PressEnter(Control control)
        {
            Raise(control, "OnKeyPress", new KeyPressEventArgs('\r'));
        }
    }
}
