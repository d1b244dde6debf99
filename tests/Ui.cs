using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EC2726.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EC2726.Tests
{
    /// <summary>
    /// Drives the program's forms as a user would: menu items and buttons are clicked, modal
    /// dialogs and message boxes are answered from a timer inside their own message loop.
    /// </summary>
    static class Ui
    {
        private static readonly BlockingCollection<Action> tests = new BlockingCollection<Action>();

        /// <summary>
        /// Tests run on one UI thread: Mono's WinForms posts every BackgroundWorker completion to
        /// the thread that first made its synchronization context.
        /// </summary>
        static Ui()
        {
            ManualResetEventSlim ready = new ManualResetEventSlim();
            Thread thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                ready.Set();
                foreach (Action test in tests.GetConsumingEnumerable())
                    test();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
        }

        public static void Run(Action test)
        {
            Exception failure = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            tests.Add(() =>
            {
                try { test(); }
                catch (Exception e) { failure = e; }
                foreach (Form f in Application.OpenForms.Snapshot())
                    f.Close();
                done.Set();
            });
            Assert.True(done.Wait(TimeSpan.FromMinutes(4)), "the test hangs");
            if (failure != null)
                throw new Exception(failure.Message, failure);
        }

        static Form[] Snapshot(this FormCollection forms)
        {
            Form[] all = new Form[forms.Count];
            for (int i = 0; i < all.Length; i++)
                all[i] = forms[i];
            return all;
        }

        public static T Get<T>(object owner, string field)
        {
            // A base class's private field is found only on that class, so the search walks up.
            for (Type type = owner.GetType(); ; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (info != null)
                    return (T)info.GetValue(owner);
            }
        }

        public static void Set(object owner, string field, object value)
        {
            owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, value);
        }

        public static void Click(object owner, string field)
        {
            object item = Get<object>(owner, field);
            if (item is ToolStripItem)
                ((ToolStripItem)item).PerformClick();
            else
                ((Button)item).PerformClick();
        }

        public static void WaitFor(Func<bool> done, int seconds = 10)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>Acts on the open form of that name or type once it shows.</summary>
        public static void WhenShown(string name, Action<Form> act)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Snapshot())
                    if ((f.Name == name || f.GetType().Name == name) && f.Visible)
                    {
                        timer.Stop();
                        act(f);
                        return;
                    }
            };
            timer.Start();
        }

        /// <summary>Closes the next message box, handing its text on.</summary>
        public static void WhenMessage(Action<string> read)
        {
            WhenShown("MessageBoxForm", f =>
            {
                read(Get<string>(f, "msgbox_text"));
                f.Close();
            });
        }

        public static frmMain ShowMain()
        {
            frmMain main = new frmMain();
            main.Show();
            WaitFor(() => main.Visible);
            return main;
        }

        /// <summary>Связь: types the port into the dialog and confirms, then Открыть порт.</summary>
        public static void Connect(frmMain main, string port)
        {
            WhenShown("frmSerialPortOptions", f =>
            {
                Get<ComboBox>(f, "cmbPortName").Text = port;
                Click(f, "btnOK");
            });
            Click(main, "cOMпортToolStripMenuItem");
            Click(main, "открытьПортToolStripMenuItem");
        }

        public static string Report(frmMain main, string button)
        {
            Click(main, button);
            WaitFor(() => Get<Button>(main, button).Enabled, 180);
            return Get<RichTextBox>(main, "richTextBox1").Text;
        }
    }

    /// <summary>
    /// A serial line made of a socat pseudo-terminal pair: the program opens ProgramEnd, the
    /// meter stand-in, when asked for, serves the other end from the state the test gives it.
    /// </summary>
    sealed class Line : IDisposable
    {
        public readonly string ProgramEnd;
        private readonly string dir;
        public readonly Meter2726 Meter;
        private readonly StringWriter printed = new StringWriter();
        private readonly Process socat;
        private readonly SerialPort meterPort;

        public Line(bool withMeter = true, Meter2726 meter = null)
        {
            Meter = meter ?? new Meter2726();
            dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            ProgramEnd = Path.Combine(dir, "port");
            string meterEnd = Path.Combine(dir, "meter");
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + ProgramEnd + " pty,raw,echo=0,link=" + meterEnd);
            Ui.WaitFor(() => File.Exists(ProgramEnd) && File.Exists(meterEnd));
            Meter.Log = TextWriter.Synchronized(printed);
            if (withMeter)
            {
                meterPort = new SerialPort(meterEnd, 4800);
                meterPort.Open();
                new Thread(() => { try { Meter.Serve(meterPort); } catch (Exception) { } }) { IsBackground = true }.Start();
            }
        }

        public string Printed
        {
            get { lock (Meter.Log) return printed.ToString(); }
        }

        public void Dispose()
        {
            if (Global.SPort2726 != null)
                Global.SPort2726.ClosePort();
            socat.Kill();
            socat.WaitForExit();
            if (meterPort != null)
                meterPort.Close();
            Directory.Delete(dir, true);
        }
    }
}
