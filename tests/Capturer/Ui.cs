using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests.Capturer
{
    /// <summary>The Capturer's forms share one thread and the static error delegate: their tests run one at a time.</summary>
    [CollectionDefinition("Capturer forms", DisableParallelization = true)]
    public class FormsCollection { }

    static class Ui
    {
        /// <summary>Pumps the message loop until done() or the time is up.</summary>
        public static bool Until(Func<bool> done, int ms = 30000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        /// <summary>Once a shown form matches, acts on it (from a timer, so also inside a modal dialog's loop).</summary>
        public static void WhenShown(Func<Form, bool> match, Action<Form> act)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Visible && match(form))
                    {
                        timer.Dispose();
                        act(form);
                        return;
                    }
                }
            };
            timer.Start();
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static Control Find(Control parent, Func<Control, bool> match)
        {
            foreach (Control child in parent.Controls)
            {
                if (match(child))
                    return child;
                Control found = Find(child, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "capturer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
