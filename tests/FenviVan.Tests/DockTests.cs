/*
 * Drives the FenviVan form against local dock servers and checks both the form and the served
 * folder after each job: reads, writes, purges, IR reads, discovery and failed connections. Dock
 * copies a sample drive from stubs into a new folder and serves the copy on a loopback address.
 * EthernetMode points the form's settings and controls at that server. RunJob calls a private form
 * method by reflection, then pumps the UI thread until readButton is enabled again. Tests read
 * results from controls and from dock.Root, and rely on FormHelper running them one at a time
 * because Settings changes carry over between tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using DockStandIn;
using FenviVan.ReadDock;
using Xunit;

namespace FenviVan.Tests
{
    public class DockTests
    {
        /// <summary>
        /// A copy of a sample dock drive (stubs/DockDriveN) served on the given loopback IP.
        /// </summary>
        internal static DockServer Dock(string drive, string ip = "127.0.0.1", int port = 0)
        {
            // Starts at the test binary folder and climbs one parent per pass until a folder holds
            // stubs/<drive>.
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", drive)))
            {
                // The trim matters because BaseDirectory ends in '/':
                // GetDirectoryName("/r/bin/Debug/") gives "/r/bin/Debug", so without it the first
                // pass would not climb; with it, the result is "/r/bin".
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            // The tests delete, empty and overwrite files on the drive, so the server works on a
            // fresh copy and the stubs stay unchanged for later tests.
            var copy = FormHelper.NewFolder(drive);
            foreach (var file in Directory.GetFiles(Path.Combine(dir, "stubs", drive), "*", SearchOption.AllDirectories))
            {
                // Keeps each file's path below the drive root, e.g.
                // ".../stubs/DockDrive1/logs/S123456789.csv" becomes copy +
                // "/logs/S123456789.csv"; the parent folder is created before the copy.
                var to = copy + file.Substring(Path.Combine(dir, "stubs", drive).Length);
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            // Callers read the port in use back from dock.Port rather than from the argument.
            return new DockServer(copy, IPAddress.Parse(ip), port, 0);
        }

        /// <summary>
        /// Ethernet mode on the given dock port, logs into a fresh folder, auto file listing on.
        /// </summary>
        internal static string EthernetMode(FenviVanForm form, int port, string ip = "127.0.0.1")
        {
            // LogDeleteAfterDownload is reset to false on every call, because a test that sets it
            // to true leaves it set for the tests after it.
            FormHelper.Setting("DockPort", port);
            FormHelper.Setting("LogDeleteAfterDownload", false);
            // Each call gets its own logs folder, so downloads from an earlier test never satisfy
            // this test's File.Exists checks.
            var logs = FormHelper.NewFolder("logs");
            FormHelper.Set(form, "LogDest", logs);
            // With InventoryFile empty, the first test expects Inventory.csv to appear in the logs
            // folder.
            FormHelper.Set(form, "InventoryFile", "");
            FormHelper.Get<RadioButton>(form, "rbOpModeEthernetDock").Checked = true;
            FormHelper.Get<ToolStripMenuItem>(form, "toolStripAutoFileListing").Checked = true;
            FormHelper.Get<ComboBox>(form, "cbEthernetIPSelection").Text = ip;
            return logs;
        }

        /// <summary>
        /// Runs a form action that starts the dock worker and pumps until the controls unlock.
        /// </summary>
        static void RunJob(FenviVanForm form, string method, params object[] args)
        {
            // The called method only starts the work; the form runs the job in the background and
            // reports back on the UI thread.
            FormHelper.Call(form, method, args);
            // An enabled readButton marks the end of the job. If it stays disabled for 20 s, the
            // assertion message carries the result bar text.
            Assert.True(FormHelper.Pump(() => FormHelper.Get<Button>(form, "readButton").Enabled, 20000), "job did not end: " + Result(form));
        }

        static string Result(FenviVanForm form)
        {
            return FormHelper.Get<Control>(form, "resultBar").Text;
        }

        static decimal Value(FenviVanForm form, string name)
        {
            return FormHelper.Get<NumericUpDown>(form, name).Value;
        }

        /// <summary>
        /// Runs three Reads on one form: the first fills the form and the file list, the second
        /// downloads the selected logs and leaves them on the dock, and the third deletes them
        /// after the download.
        /// </summary>
        [Fact]
        public void EthernetReadFillsFormThenDownloadsAndDeletesLogs()
        {
            using (var dock = Dock("DockDrive1"))
            {
                var root = dock.Root;
                FormHelper.Run(form =>
                {
                    var logs = EthernetMode(form, dock.Port);
                    RunJob(form, "Read", false);
                    Assert.Equal("Successful.", Result(form));
                    Assert.Equal(2m, Value(form, "numGasses"));
                    Assert.Equal(1, FormHelper.Get<ComboBox>(form, "gas0").SelectedIndex);
                    Assert.Equal("a:/firmware/SGC/sgc_v101.bin", FormHelper.Get<Label>(form, "sgcImagePathRemote").Text);
                    var list = FormHelper.Get<ListView>(form, "listViewFiles");
                    // The second subitem holds the file name. Ordinal sorting makes the check
                    // independent of the order in which the dock lists its files.
                    Assert.Equal(new[] { "ClipDock_.csv", "M123456789.csv", "S123456789.csv" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).OrderBy(n => n, StringComparer.Ordinal));
                    Assert.True(FormHelper.Get<CheckBox>(form, "logSelectAll").Enabled);

                    // Selecting every file in the list makes the next Read download them into the
                    // logs folder.
                    FormHelper.Call(form, "LogTabSelectAllFiles", true);
                    RunJob(form, "Read", false);
                    Assert.Equal("Successful.", Result(form));
                    Assert.True(File.Exists(Path.Combine(logs, "ClipDock_.csv")));
                    Assert.Contains("Low Alarm", File.ReadAllText(Path.Combine(logs, "S123456789.csv")));
                    Assert.Contains("S123456789", File.ReadAllText(Path.Combine(logs, "Inventory.csv")));
                    Assert.True(File.Exists(Path.Combine(root, "logs", "S123456789.csv")));

                    // With delete-after-download on, the dock keeps ClipDock_.csv but empties it
                    // to zero bytes, removes the other logs, and the list shrinks to that one
                    // entry.
                    FormHelper.Setting("LogDeleteAfterDownload", true);
                    FormHelper.Call(form, "LogTabSelectAllFiles", true);
                    RunJob(form, "Read", false);
                    Assert.Equal("Successful.", Result(form));
                    Assert.Equal(new[] { "ClipDock_.csv" }, Directory.GetFiles(Path.Combine(root, "logs")).Select(Path.GetFileName));
                    Assert.Equal(0, new FileInfo(Path.Combine(root, "logs", "ClipDock_.csv")).Length);
                    Assert.Equal(1, list.Items.Count);
                });
            }
        }

        /// <summary>
        /// Steps through the combo entries in "IP serial" form. Each step reads the dock at that
        /// entry's address, which the gas count and firmware path of each drive confirm.
        /// </summary>
        [Fact]
        public void ReadNextAndPreviousMoveBetweenDocks()
        {
            using (var first = Dock("DockDrive1"))
            using (var second = Dock("DockDrive2", "127.0.0.2", first.Port))
            {
                FormHelper.Run(form =>
                {
                    EthernetMode(form, first.Port);
                    var combo = FormHelper.Get<ComboBox>(form, "cbEthernetIPSelection");
                    combo.Items.AddRange(new object[] { "127.0.0.1 TS12345678", "127.0.0.2 TS87654321" });
                    combo.SelectedIndex = 0;
                    // The click handler is invoked with the form as sender. It moves the selection
                    // from index 0 to 1 before reading.
                    RunJob(form, "ReadNextButton_Click", form, EventArgs.Empty);
                    Assert.Equal(1, combo.SelectedIndex);
                    Assert.Equal(3m, Value(form, "numGasses"));
                    Assert.Equal("a:/firmware/SGC/sgc_v102.bin", FormHelper.Get<Label>(form, "sgcImagePathRemote").Text);
                    RunJob(form, "ReadPrevButton_Click", form, EventArgs.Empty);
                    Assert.Equal(0, combo.SelectedIndex);
                    Assert.Equal(2m, Value(form, "numGasses"));
                });
            }
        }

        [Fact]
        public void WriteSendsConfigsAndReplacesFirmware()
        {
            using (var dock = Dock("DockDrive1"))
            {
                var root = dock.Root;
                FormHelper.Run(form =>
                {
                    EthernetMode(form, dock.Port);
                    RunJob(form, "Read", false);
                    // The form is first filled by a Read, so the Write sends the read
                    // configuration with only the gas count and the SGC image changed.
                    FormHelper.Get<NumericUpDown>(form, "numGasses").Value = 3;
                    var image = Path.Combine(FormHelper.NewFolder("fw"), "sgc_v200.bin");
                    File.WriteAllText(image, "FWIMG new");
                    FormHelper.Get<TextBox>(form, "sgcImagePath").Text = image;
                    RunJob(form, "Write", false);
                    Assert.Equal("Successful.", Result(form));
                    Assert.Contains("numGasses=3", File.ReadAllText(Path.Combine(root, "config", "ClipDock", "ClipDock.cfg")));
                    Assert.True(File.Exists(Path.Combine(root, "config", "SGC", "O2.cfg")));
                    Assert.True(File.Exists(Path.Combine(root, "config", "MgcSimple", "mgcSimple.cfg")));
                    // The SGC firmware folder ends up holding only the new image; the sgc_v101.bin
                    // that was there before is gone.
                    Assert.Equal(new[] { "sgc_v200.bin" }, Directory.GetFiles(Path.Combine(root, "firmware", "SGC")).Select(Path.GetFileName));
                    Assert.Equal("FWIMG new", File.ReadAllText(Path.Combine(root, "firmware", "SGC", "sgc_v200.bin")));
                });
            }
        }

        [Fact]
        public void PurgeSetsClockAndDockPurgesOldEntries()
        {
            using (var dock = Dock("DockDrive1"))
            {
                var root = dock.Root;
                var recent = Path.Combine(root, "logs", "S111111111.csv");
                // The log carries the current time in the yyyy/MM/dd format, so it falls inside
                // the 5-day purge window and must survive, while the sample drive's older
                // S123456789.csv must not.
                File.WriteAllText(recent, "Serial,S111111111\nDate,Event,Gas,Value,Duration\n" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + ",Bump Pass,CO,50,0\n");
                FormHelper.Run(form =>
                {
                    EthernetMode(form, dock.Port);
                    FormHelper.Get<NumericUpDown>(form, "purgeDays").Value = 5;
                    // Answers the purge confirmation with Yes. The timer is stopped once the job
                    // has ended.
                    var answer = FormHelper.AnswerDialogs(DialogResult.Yes);
                    RunJob(form, "buttonPurgeLogs_Click", form, EventArgs.Empty);
                    answer.Stop();
                    Assert.Equal("Successful.", Result(form));
                });
                // The purge also sets the dock clock; it must be within one minute of the local
                // time.
                Assert.True(Math.Abs((dock.ClockSetTo.Value - DateTime.Now).TotalMinutes) < 1);
                Assert.Equal("5", File.ReadAllText(Path.Combine(root, "logpurge.txt")).Trim());
                Assert.False(File.Exists(Path.Combine(root, "logs", "S123456789.csv")));
                Assert.Contains("Bump Pass", File.ReadAllText(recent));
                // ClipDock_.csv is cut back to its three header lines.
                Assert.Equal(new[] { "Serial,TS12345678", "Version,2.1.0", "Date,Detector,Type,Result" }, File.ReadAllLines(Path.Combine(root, "logs", "ClipDock_.csv")));
            }
        }

        /// <summary>
        /// Needs the IR link: LD_PRELOAD holding stubs/irlink/libirlink.so (built by irlink.sh) and socat.
        /// </summary>
        [Fact]
        public void IrReadGoesThroughTheIrLink()
        {
            // The IR port is reached through libirlink.so loaded via LD_PRELOAD, so the test fails
            // at once with a hint when it is absent.
            var preload = Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "";
            Assert.True(preload.Contains("libirlink.so"), "run the tests with LD_PRELOAD=<repo>/stubs/irlink/libirlink.so");
            using (var dock = Dock("DockDrive2"))
            {
                var pty = Path.Combine(FormHelper.NewFolder("ir"), "pty");
                // socat links a pseudo-terminal at the path pty to the dock's TCP port. The form's
                // IR port setting is then pointed at that path.
                var socat = Process.Start(new ProcessStartInfo("socat", "PTY,link=" + pty + ",raw,echo=0,wait-slave TCP:127.0.0.1:" + dock.Port) { UseShellExecute = false });
                try
                {
                    // Waits up to 50 × 100 ms = 5 s for socat to create the link before the form
                    // tries to open it.
                    for (var i = 0; i < 50 && !File.Exists(pty); i++)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    FormHelper.Setting("IrPortName", pty);
                    FormHelper.Run(form =>
                    {
                        // EthernetMode still sets the log folder and file listing; port 1 is given
                        // only because a port is required, and IR mode is selected afterwards.
                        EthernetMode(form, 1);
                        FormHelper.Get<RadioButton>(form, "rbOpModeIR").Checked = true;
                        RunJob(form, "Read", false);
                        Assert.Equal("Successful.", Result(form));
                        Assert.Equal(20.9m, Value(form, "gasConcentration0"));
                        Assert.Equal(3, FormHelper.Get<ListView>(form, "listViewFiles").Items.Count);
                    });
                }
                finally
                {
                    // Restores the unusable port name that ReloadSettings sets, so later tests do
                    // not reach the pty, then stops socat if it is still running.
                    FormHelper.Setting("IrPortName", "/dev/null-no-port");
                    if (!socat.HasExited)
                    {
                        socat.Kill();
                    }
                }
            }
        }

        [Fact]
        public void DiscoveryFillsComboAndImportCopiesToPollList()
        {
            using (var dock = Dock("DockDrive1"))
            {
                FormHelper.Run(form =>
                {
                    var combo = FormHelper.Get<ComboBox>(form, "cbEthernetIPSelection");
                    // One port above the server's discovery port gets no answer, so the combo
                    // shows the single "No docks found." entry.
                    FormHelper.Set(form, "EthDockSearchDiscoveryPort", dock.DiscoveryPort + 1);
                    FormHelper.Call(form, "EthDockSearchUpdate", 100, true);
                    Assert.Equal(new object[] { "No docks found." }, combo.Items.Cast<object>().ToArray());

                    FormHelper.Set(form, "EthDockSearchDiscoveryPort", dock.DiscoveryPort);
                    FormHelper.Call(form, "EthDockSearchUpdate", 300, false);
                    Assert.Equal(new[] { "127.0.0.1 TS12345678" }, combo.Items.Cast<object>().Select(i => i.ToString()));
                    // A second search that finds the same dock leaves one entry, not two.
                    FormHelper.Call(form, "EthDockSearchUpdate", 100, true);
                    Assert.Equal(1, combo.Items.Count);

                    // Import copies the discovered entries into the auto-poll list text box.
                    FormHelper.Call(form, "bImportDiscoveredDocks_Click", form, EventArgs.Empty);
                    Assert.Equal("127.0.0.1 TS12345678", FormHelper.Get<TextBox>(form, "autoDockPollSelection").Text);
                });
            }
        }

        /// <summary>
        /// Each target gets no dock in this test, either because nothing is started for the address
        /// on port 1 or because the text is no IP at all. Every case must end in the Fail state
        /// with a "Reading failed: " message and the mode radios enabled again.
        /// </summary>
        [Theory]
        [InlineData("127.0.0.3")]
        [InlineData("not an ip")]
        [InlineData("127.0.0.4")]
        public void MistakenDockEndsInFailureMessage(string target)
        {
            FormHelper.Run(form =>
            {
                EthernetMode(form, 1, target);
                RunJob(form, "Read", false);
                Assert.Equal(GCT.Controls.StatusProgressBar.BarState.Fail, FormHelper.Get<GCT.Controls.StatusProgressBar>(form, "resultBar").State);
                Assert.StartsWith("Reading failed: ", Result(form));
                Assert.True(FormHelper.Get<RadioButton>(form, "rbOpModeUsb").Enabled);
            });
        }

        [Fact]
        public void ConnectionSkipsMissingFilesAndSurvivesErrAnswers()
        {
            // Talks to the dock over a DockConnection directly, without the form.
            using (var dock = Dock("DockDrive1"))
            using (var link = DockConnection.OpenTcp(IPAddress.Loopback, dock.Port))
            {
                var local = FormHelper.NewFolder("dl");
                // Of the three downloads, only the existing log reaches its local name b.csv; the
                // missing log and the a:/ config path produce no file, and the job still
                // completes.
                var job = new DockWorkerArgs(DockWorkerArgs.WorkerType.DownloadFiles, null,
                    new List<FileWithUserId> { new FileWithUserId("S999999999.csv"), new FileWithUserId("S123456789.csv"), new FileWithUserId("a:/config/SGC/O2.cfg") },
                    new List<string> { Path.Combine(local, "a.csv"), Path.Combine(local, "b.csv"), Path.Combine(local, "c.cfg") });
                link.Run(job);
                Assert.Equal(new[] { "b.csv" }, Directory.GetFiles(local).Select(Path.GetFileName));

                // Direct gets do throw: a missing file gives a message starting with "no such
                // file", and a b: path climbing with ".." is refused.
                var err = Assert.Throws<DockException>(() => link.Get("a:/logs/S999999999.csv"));
                Assert.StartsWith("no such file", err.Message);
                Assert.Throws<DockException>(() => link.Get("b:/../etc/passwd"));
                Assert.Equal(new[] { "sgc_v101.bin" }, link.List("a:/firmware/SGC/*.*"));
                // A wildcard listing of a folder with no matching files returns an empty list, not
                // an error.
                Assert.Empty(link.List("a:/firmware/MGC/*.*"));
            }
        }
    }
}
