// Test harness: runs the program's forms on a UI thread of their own and answers the modal dialogs
// they open (message boxes, file dialogs, the program's own dialogs) from a WinForms timer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SerFwUpdate.Tests
{
    [CollectionDefinition("UI", DisableParallelization = true)]
    public class UiCollection { }

    public static class Ui
    {
        private static readonly List<Tuple<Func<Form, bool>, Action<Form>>> _answers = new List<Tuple<Func<Form, bool>, Action<Form>>>();

        /// <summary>Text of every message box shown, in order.</summary>
        public static readonly List<string> Messages = new List<string>();

        private static WindowsFormsSynchronizationContext _context;

        /// <summary>
        /// Runs body on the tests' one UI thread, which has a WinForms synchronization context so
        /// that BackgroundWorker reports come back to it, and answers dialogs while it runs. A
        /// message box that no queued answer matches is recorded and answered with its first button.
        /// </summary>
        public static void Run(Action body, int timeoutMs = 120000)
        {
            if (_context == null)
            {
                ManualResetEvent ready = new ManualResetEvent(false);
                Thread t = new Thread(() =>
                {
                    _context = new WindowsFormsSynchronizationContext();
                    SynchronizationContext.SetSynchronizationContext(_context);
                    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += (s, e) => AnswerTop();
                    timer.Start();
                    ready.Set();
                    Application.Run();
                });
                t.IsBackground = true;
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                ready.WaitOne();
            }
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            _context.Post(_ =>
            {
                try { body(); }
                catch (Exception ex) { error = ex; }
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    f.Dispose();
                lock (_answers) { _answers.Clear(); }
                done.Set();
            }, null);
            if (!done.WaitOne(timeoutMs))
                throw new TimeoutException("UI test did not finish; open forms: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.Text)));
            Messages.Clear();
            if (error != null)
                throw new Exception(error.Message, error);
        }

        /// <summary>Queues an answer for the first dialog that match accepts.</summary>
        public static void Answer(Func<Form, bool> match, Action<Form> act)
        {
            lock (_answers) { _answers.Add(Tuple.Create(match, act)); }
        }

        /// <summary>Clicks the button with this text on a message box whose text holds contains.</summary>
        public static void AnswerMessage(string contains, string button)
        {
            Answer(f => MessageText(f) != null && MessageText(f).Contains(contains), f => ClickButton(f, button));
        }

        /// <summary>Types the path into an open or save dialog and accepts it.</summary>
        public static void AnswerFile(string path)
        {
            Answer(f => Descendants(f).OfType<Label>().Any(l => l.Text == "File name:"), f =>
            {
                Label label = Descendants(f).OfType<Label>().First(l => l.Text == "File name:");
                ComboBox name = Descendants(f).OfType<ComboBox>().OrderBy(c => Math.Abs(c.Top - label.Top)).First();
                name.Text = path;
                Descendants(f).OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
            });
        }

        public static void ClickButton(Form f, string text)
        {
            Descendants(f).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
        }

        public static string MessageText(Form f)
        {
            FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return fi == null ? null : (string)fi.GetValue(f);
        }

        public static IEnumerable<Control> Descendants(Control c)
        {
            foreach (Control k in c.Controls)
            {
                yield return k;
                foreach (Control d in Descendants(k))
                    yield return d;
            }
        }

        private static void AnswerTop()
        {
            Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (top == null)
                return;
            Tuple<Func<Form, bool>, Action<Form>> answer;
            lock (_answers)
            {
                answer = _answers.FirstOrDefault(a => a.Item1(top));
                if (answer != null)
                    _answers.Remove(answer);
            }
            string text = MessageText(top);
            if (text != null)
                Messages.Add(text);
            if (answer != null)
                answer.Item2(top);
            else if (text != null)
                Descendants(top).OfType<Button>().First().PerformClick();
        }

        /// <summary>Pumps messages until cond holds or the time runs out.</summary>
        public static bool WaitFor(Func<bool> cond, int timeoutMs = 30000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!cond())
            {
                if (DateTime.UtcNow > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public static FormMainApp NewMain()
        {
            FormMainApp f = new FormMainApp();
            f.Show();
            Application.DoEvents();
            return f;
        }

        /// <summary>Calls a method of the object, private ones too, such as a button's handler.</summary>
        public static object Call(object o, string method, params object[] args)
        {
            MethodInfo mi = o.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .First(m => m.Name == method && m.GetParameters().Length == args.Length
                    && m.GetParameters().Select((p, i) => args[i] == null || p.ParameterType.IsInstanceOfType(args[i])).All(x => x));
            try { return mi.Invoke(o, args); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        /// <summary>Clicks a button of the form through its own handler, as buttonUpdate gives buttonUpdate_Click.</summary>
        public static void Click(object form, string button)
        {
            Call(form, button + "_Click", null, EventArgs.Empty);
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }
    }
}
