using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FTGet.Tests
{
    // The form, the clipboard and FTCHIPID_DEVICES are process-wide, so every test stays in this
    // one class, whose tests xunit runs one after another.
    public class MainFormTests : IDisposable
    {
        private const int WM_DEVICECHANGE = 0x0219;

        // Mono posts every WindowsFormsSynchronizationContext callback to the thread that made the
        // first one, so each run of the program takes its turn on this one STA thread.
        private static readonly BlockingCollection<Action> Starts = new BlockingCollection<Action>();

        private readonly string _devices = Path.GetTempFileName();
        private MainForm _form;
        private ManualResetEvent _ended;

        static MainFormTests()
        {
            Thread ui = new Thread(() =>
            {
                foreach (Action start in Starts.GetConsumingEnumerable())
                {
                    start();
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
        }

        public void Dispose()
        {
            Stop();
            Environment.SetEnvironmentVariable("FTCHIPID_DEVICES", null);
            File.Delete(_devices);
        }

        [Fact]
        public void StartListsSortedUnsignedIdsOrPlaceholder()
        {
            Start("12", "-1", "6789", "345");
            Assert.Equal(new object[] { 12u, 345u, 6789u, 4294967295u }, Rows());
            Stop();

            Environment.SetEnvironmentVariable("FTCHIPID_DEVICES", null);
            StartProgram();
            Until(() => Rows().Length > 0);
            Assert.Equal(new object[] { Properties.Resources.StringNoKeys }, Rows());
        }

        [Fact]
        public void DeviceChangeRescansFiveSecondsAfterLastEvent()
        {
            Start("12");
            File.WriteAllLines(_devices, new[] { "7", "3" });
            DeviceChange(0x8000);
            Thread.Sleep(500);
            Assert.Empty(Rows());
            Assert.True((bool)OnUi(() => _form.UseWaitCursor));
            Assert.Equal(Properties.Resources.TipCapDevChange, OnUi(() => ToolTip.ToolTipTitle));

            Thread.Sleep(2500);
            DeviceChange(7);
            Stopwatch sinceLast = Stopwatch.StartNew();
            Until(() => Rows().Length > 0, 15);
            Assert.InRange(sinceLast.Elapsed.TotalSeconds, 4.5, 7);
            Assert.Equal(new object[] { 3u, 7u }, Rows());
            Until(() => !(bool)OnUi(() => _form.UseWaitCursor));

            // The UI thread is still busy at the deadline, so the event's clear of the list is not
            // yet done when the same keys are scanned; the rows must come back after it. The sleep
            // is queued from the UI thread, so it lands right behind the event's own post.
            OnUi(() =>
            {
                DeviceChange(0x8000);
                _form.BeginInvoke((Action)(() => Thread.Sleep(6000)));
            });
            Until(() => !(bool)OnUi(() => _form.UseWaitCursor), 15);
            Assert.Equal(new object[] { 3u, 7u }, Rows());

            File.WriteAllText(_devices, "");
            DeviceChange(0x8004);
            Until(() => !(bool)OnUi(() => _form.UseWaitCursor), 15);
            Assert.Equal(new object[] { Properties.Resources.StringNoKeys }, Rows());

            // DBT_CONFIGCHANGED is none of the three events that start a rescan.
            DeviceChange(0x0018);
            Thread.Sleep(500);
            Assert.False((bool)OnUi(() => _form.UseWaitCursor));
            Assert.Equal(new object[] { Properties.Resources.StringNoKeys }, Rows());
        }

        [Fact]
        public void CopyPutsSelectedOrAllIdsOnClipboard()
        {
            Start("12", "-1", "6789", "345");
            Key(Keys.Control | Keys.C);
            Assert.Equal("12, 345, 6789, 4294967295", Clipboard());

            OnUi(() => List.SetSelected(1, true));
            OnUi(() => List.SetSelected(3, true));
            Key(Keys.Control | Keys.C);
            Assert.Equal("345, 4294967295", Clipboard());

            OnUi(() => List.ClearSelected());
            OnUi(() => ((ToolStripMenuItem)Field("копироватьToolStripMenuItem")).PerformClick());
            Assert.Equal("12, 345, 6789, 4294967295", Clipboard());
            Stop();

            // The placeholder row is no ID: the clipboard keeps what it held.
            Environment.SetEnvironmentVariable("FTCHIPID_DEVICES", null);
            StartProgram();
            Until(() => Rows().Length > 0);
            Key(Keys.Control | Keys.C);
            Assert.Equal("12, 345, 6789, 4294967295", Clipboard());
        }

        [Fact]
        public void CtrlASelectsEveryRow()
        {
            Start("12", "345", "6789");
            Key(Keys.Control | Keys.A);
            Assert.Equal(3, OnUi(() => List.SelectedIndices.Count));
        }

        [Fact]
        public void LibraryFailureShowsErrorTooltip()
        {
            File.Delete(_devices);
            Environment.SetEnvironmentVariable("FTCHIPID_DEVICES", _devices);
            StartProgram();
            Until(() => Properties.Resources.TipCapError.Equals(OnUi(() => ToolTip.ToolTipTitle)));
            Assert.Equal(ToolTipIcon.Error, OnUi(() => ToolTip.ToolTipIcon));
        }

        // Writes the device file and starts the program on it; returns once the first scan has
        // filled the list.
        private void Start(params string[] ids)
        {
            File.WriteAllLines(_devices, ids);
            Environment.SetEnvironmentVariable("FTCHIPID_DEVICES", _devices);
            StartProgram();
            Until(() => Rows().Length > 0);
        }

        // Runs Program.Main, as a user starts the program, and waits for its window.
        private void StartProgram()
        {
            ManualResetEvent ended = new ManualResetEvent(false);
            _ended = ended;
            Starts.Add(() =>
            {
                typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);
                ended.Set();
            });
            Until(() => (_form = Application.OpenForms.OfType<MainForm>().FirstOrDefault()) != null
                && _form.IsHandleCreated);
        }

        private void Stop()
        {
            if (_form != null)
            {
                OnUi(() => _form.Close());
                Assert.True(_ended.WaitOne(10000));
                _form = null;
            }
        }

        private void DeviceChange(int wParam)
        {
            OnUi(() => Method("WndProc").Invoke(_form, new object[]
            {
                Message.Create(_form.Handle, WM_DEVICECHANGE, new IntPtr(wParam), IntPtr.Zero)
            }));
        }

        private void Key(Keys keyData)
        {
            OnUi(() => Method("ProcessCmdKey").Invoke(_form, new object[] { new Message(), keyData }));
        }

        private string Clipboard()
        {
            return (string)OnUi(() => System.Windows.Forms.Clipboard.GetText());
        }

        private ListBox List
        {
            get { return (ListBox)Field("listBox1"); }
        }

        private ToolTip ToolTip
        {
            get { return (ToolTip)Field("toolTip1"); }
        }

        private object Field(string name)
        {
            return typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form);
        }

        private static MethodInfo Method(string name)
        {
            return typeof(MainForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        private object[] Rows()
        {
            return (object[])OnUi(() => List.Items.Cast<object>().ToArray());
        }

        private object OnUi(Func<object> f)
        {
            return _form.Invoke(f);
        }

        private void OnUi(Action a)
        {
            _form.Invoke(a);
        }

        private static void Until(Func<bool> condition, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }
    }
}
