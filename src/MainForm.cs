/*
 * Lists the chip IDs that the ChipID library reports and rescans after Windows device-change
 * messages. Control changes go through _syncon on the UI thread, while waiting and library calls
 * go to the thread pool through _qsyn. A burst of device events starts one scan: each event pushes
 * the shared _endscan deadline five seconds ahead, and _scanning blocks a second scan until the
 * first posts its reset back. _running, cleared on closing, ends a pending wait and skips its
 * scan.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using FTChipID;

namespace FTGet
{
    internal partial class MainForm : Form
    {
        /// <summary>
        /// _syncon is the UI thread's context, used for every control change; _qsyn is a bare
        /// SynchronizationContext, whose Post queues work to the thread pool, so blocking there
        /// keeps the window responsive.
        /// </summary>
        private SynchronizationContext _syncon, _qsyn;

        private DateTime _endscan;
        /// <summary>
        /// Read and set only inside work posted to _syncon, so the UI thread alone decides whether
        /// a scan is pending.
        /// </summary>
        private bool _scanning;
        private bool _running;

        /// <summary>
        /// Windows device-change message and the wParam event codes that trigger a rescan; other
        /// codes are ignored.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVNODES_CHANGED = 7;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        public MainForm()
        {
            // Must run on the UI thread, because every later control change is posted through this
            // context.
            _syncon = SynchronizationContext.Current;
            _qsyn = new SynchronizationContext();
            InitializeComponent();
            _running = true;
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_DEVICECHANGE:
                    // Copied to a local because m is a ref parameter, which a lambda cannot
                    // capture.
                    int i = m.WParam.ToInt32();
                    _syncon.Post((a) => {
                        switch (i)
                        {
                            case DBT_DEVICEARRIVAL:
                            case DBT_DEVICEREMOVECOMPLETE:
                            case DBT_DEVNODES_CHANGED:
                                // Debounce: events at 0 s and 2 s give one scan near 7 s, since
                                // the second event only moves the deadline in the else branch.
                                if (!_scanning)
                                {
                                    _syncon.Post((b) => { listBox1.Items.Clear(); }, null);
                                    _scanning = true;
                                    // Set here, before the wait loop is queued, so the loop never
                                    // sees the old or default deadline and scans early.
                                    _endscan = DateTime.Now.AddSeconds(5);
                                    ShowRescanTooltip();
                                    UseWaitCursor = true;
                                    Cursor = Cursors.WaitCursor;

                                    _qsyn.Post((b) =>
                                    {
                                        // Polls every 100 ms, so a moved deadline or a closing
                                        // form is noticed within one step.
                                        while (_endscan.Subtract(DateTime.Now).TotalMilliseconds > 0)
                                        {
                                            if (!_running)
                                                break;

                                            Thread.Sleep(100);
                                        }

                                        if (_running)
                                            Check();

                                        // The reset is posted because this code runs on a pool
                                        // thread and must not touch the form directly.
                                        _syncon.Post((c) =>
                                        {
                                            _scanning = false;
                                            UseWaitCursor = false;
                                            Cursor = Cursors.Default;
                                        }, null);
                                    }, null);
                                }
                                else
                                    _endscan = DateTime.Now.AddSeconds(5);

                                break;
                        }
                    }, null);

                    break;
            }
            base.WndProc(ref m);
        }
        private void ShowRescanTooltip()
        {
            _syncon.Post((a) => {
                toolTip1.ToolTipIcon = ToolTipIcon.Info;
                toolTip1.ToolTipTitle = Properties.Resources.TipCapDevChange;
                toolTip1.Show(Properties.Resources.TipTextSearch, this, 45, 0, 10000);
            }, null);
        }
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Returning true marks the key as handled so it is not processed further.
            if (keyData == (Keys.Control | Keys.A))
            {
                for (int i = listBox1.Items.Count - 1; i > -1; i--)
                {
                    listBox1.SetSelected(i, true);
                }
                return true;
            }
            else if (keyData == (Keys.Control | Keys.C))
            {
                CopyKeys();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Sorted ascending so Check compares and shows a stable order; each int is reinterpreted
        /// as uint, e.g. -1 becomes 4294967295.
        /// </summary>
        private static uint[] GetKeyNumbers()
        {
            List<uint> detected = new List<uint>();

            int count = 0;
            ChipID.GetNumDevices(ref count);

            int res = 0;
            for (int i = 0; i < count; i++)
            {
                ChipID.GetDeviceChipID(i, ref res);
                detected.Add((uint)res);
            }
            detected.Sort();

            return detected.ToArray();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void Check()
        {
            try
            {
                // Runs on a pool thread; only the library calls happen here, and every list or
                // tooltip change is posted.
                uint[] detected = GetKeyNumbers();
                bool changed = false;

                if (detected.Length < 1)
                {
                    _syncon.Post((a) => {
                        // A list already showing only the no-keys message is left alone, so
                        // repeated empty scans do not redraw it.
                        if (!(listBox1.Items.Count == 1 && listBox1.Items[0].ToString() == Properties.Resources.StringNoKeys))
                        {
                            listBox1.Items.Clear();
                            listBox1.Items.Add(Properties.Resources.StringNoKeys);
                        }
                    }, null);
                }
                else
                {
                    // Compared on the UI thread, after any clear that a device event queued there.
                    _syncon.Post((a) => {
                        foreach (uint uintkey in detected)
                        {
                            // IndexOf matches the boxed uint by value. With list {3, 7}, detected
                            // {3, 7, 9} counts as changed because 9 is missing, and detected {3}
                            // is caught by the count test, 1 against 2.
                            if(listBox1.Items.IndexOf(uintkey) < 0)
                            {
                                changed = true;
                                break;
                            }
                        }
                        if(!changed && listBox1.Items.Count != detected.Length)
                        {
                            changed = true;
                        }

                        if(changed)
                        {
                            listBox1.Items.Clear();
                            foreach (uint uintkey in detected)
                            {
                                listBox1.Items.Add(uintkey);
                            }
                        }
                    }, null);
                }
                // Queued after the list update, so the rescan tooltip closes once the result is
                // shown.
                _syncon.Post((a) => { toolTip1.Hide(this); }, null);
            }
            catch (Exception e)
            {
                _syncon.Post((a) => {
                    toolTip1.ToolTipIcon = ToolTipIcon.Error;
                    toolTip1.ToolTipTitle = Properties.Resources.TipCapError;
                    toolTip1.Show(e.Message, this, 45, 0, 10000);
                }, null);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void CopyKeys()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                // With nothing selected all IDs are copied, otherwise only the selected ones, as
                // invariant decimals joined by ", ", e.g. "3, 7".
                if (listBox1.SelectedIndices.Count < 1)
                {
                    // When the list holds the no-keys message, the cast to uint throws and the
                    // catch below leaves the clipboard unchanged.
                    foreach (uint row in listBox1.Items)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(", ");
                        }
                        sb.Append(row.ToString(CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    foreach (uint row in listBox1.SelectedItems)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(", ");
                        }
                        sb.Append(row.ToString(CultureInfo.InvariantCulture));
                    }
                }
                Clipboard.SetText(sb.ToString());
            }
            catch
            {
                // Dont care
            }
        }


        private void MainForm_Load(object sender, EventArgs e)
        {
            // The first scan starts at once, without the five-second wait or the wait cursor used
            // for device events.
            _qsyn.Post((a) => { Check(); }, null);
        }

        private void копироватьToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CopyKeys();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The wait loop sees this within 100 ms, leaves early and skips Check.
            _running = false;
        }
    }
}
