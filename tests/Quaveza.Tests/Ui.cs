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

        // Runs the action, answers the error box it shows as a user would, and returns the box's
        // message (null when none was shown).
        public static string AnswerErrorBox(Action action)
        {
            string message = null;
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Text == "Quaveza Toolbox Error")
                    {
                        // Mono's message box keeps its text in this field.
                        message = (string)Field(form, "msgbox_text");
                        timer.Stop();
                        form.Close();
                        return;
                    }
                }
            };
            timer.Start();
            action();
            timer.Stop();
            return message;
        }

        // Runs the action with the MIDI stand-in logging to a file, pumping until done says so,
        // and returns the messages sent as (status, data1, data2).
        public static int[][] MidiLog(Action action, Func<bool> done)
        {
            string path = System.IO.Path.GetTempFileName();
            Environment.SetEnvironmentVariable("WINMM_STUB_LOG", path);
            try
            {
                action();
                Pump(15000, done);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WINMM_STUB_LOG", null);
            }
            string[] lines = System.IO.File.ReadAllLines(path);
            int[][] messages = new int[lines.Length][];
            for (int i = 0; i < lines.Length; i++)
            {
                int m = Convert.ToInt32(lines[i], 16);
                messages[i] = new int[] { m & 0xff, (m >> 8) & 0xff, m >> 16 };
            }
            return messages;
        }

        // The notes started, in order: note-ons with a velocity.
        public static int[] NotesOn(int[][] messages)
        {
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(
                System.Linq.Enumerable.Where(messages, m => m[0] == 0x90 && m[2] > 0), m => m[1]));
        }
    }
}
