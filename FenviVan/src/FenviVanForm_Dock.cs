using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using FenviVan.Properties;
using FenviVan.ReadDock;

namespace FenviVan
{
    public partial class FenviVanForm
    {
        /// <summary>
        /// Runs the commands in order over one dock connection (TCP in Ethernet mode, else the IR
        /// serial port). Each FnDone runs on the UI thread before the next command starts.
        /// </summary>
        private void StartDockBackground(List<DockWorkerArgs> cmds, bool write)
        {
            var doing = write ? "Writing" : "Reading";
            controlSelection(write ? controlState.WRITE : controlState.READ);
            SetRadioButtonsEnable(false);
            SetProgressSuccess();
            resultBar.Value = 0;
            SetProgressText(doing + "...");

            var ethernet = rbOpModeEthernetDock.Checked;
            var ip = EthDockIpFromString(cbEthernetIPSelection.Text);
            var worker = new BackgroundWorker();
            // Progress and the end go through BeginInvoke: Mono posts a BackgroundWorker's events
            // to the first UI thread it saw, not to this form's.
            worker.DoWork += (s, e) =>
            {
                Exception error = null;
                try
                {
                    if (ethernet && ip == null)
                    {
                        throw new Exception("No dock IP address selected");
                    }
                    using (var dock = ethernet ? DockConnection.OpenTcp(ip, Settings.Default.DockPort) : DockConnection.OpenSerial(Settings.Default.IrPortName))
                    {
                        for (var i = 0; i < cmds.Count; i++)
                        {
                            var cmd = cmds[i];
                            dock.Run(cmd);
                            if (cmd.FnDone != null)
                            {
                                Invoke((Action)(() => cmd.FnDone(cmd)));
                            }
                            var percent = 100 * (i + 1) / cmds.Count;
                            BeginInvoke((Action)(() => resultBar.Value = percent));
                        }
                    }
                }
                catch (Exception ex)
                {
                    error = ex.GetBaseException();
                }
                BeginInvoke((Action)(() => DockBackgroundDone(doing, error)));
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Shows the outcome of a dock job, unlocks the controls and moves auto mode on.
        /// </summary>
        private void DockBackgroundDone(string doing, Exception error)
        {
            resultBar.Value = 100;
            if (error != null)
            {
                SetProgressFail();
                SetProgressText(doing + " failed: " + error.Message);
            }
            else if (!ProgressBarIsFail())
            {
                SetProgressText(Resources.FenviVanForm_Successful_);
            }
            controlSelection(controlState.NONE);
            SetRadioButtonsEnable(true);
            if (AutoModeIsActive())
            {
                AutoHandler(error != null);
            }
        }

        /// <summary>
        /// The dock's logs (names below a:/logs/) go into the log list.
        /// </summary>
        private void FileListingComplete(DockWorkerArgs worker)
        {
            FileListingUpdate(worker.LocalFileNames ?? new List<string>());
        }

        /// <summary>
        /// Shows the image found in a product's dock firmware folder on that product's remote labels.
        /// </summary>
        private void FwFileListingComplete(DockWorkerArgs worker)
        {
            var pattern = worker.IrFileNames[0].fileName;
            var folder = pattern.Substring(0, pattern.LastIndexOf('/') + 1);
            var product = folder.TrimEnd('/').Substring(folder.TrimEnd('/').LastIndexOf('/') + 1);
            var labels = new Dictionary<string, Label[]>
            {
                { _dockFolderName, new[] { dockImagePathRemote, dockImageInfoRemote } },
                { _sgcFolderName, new[] { sgcImagePathRemote, sgcImageInfoRemote } },
                { MgcFolderName, new[] { mgcImagePathRemote, mgcImageInfoRemote } },
                { MgcPumpFolderName, new[] { mgcPumpImagePathRemote, mgcPumpImageInfoRemote } },
                { MgcSFolderName, new[] { mgcSImagePathRemote, mgcSImageInfoRemote } },
            };
            Label[] pair;
            if (labels.TryGetValue(product, out pair))
            {
                var names = worker.LocalFileNames ?? new List<string>();
                pair[0].Text = names.Count > 0 ? folder + names[0] : string.Empty;
                pair[1].Text = string.Empty;
            }
        }

        /// <summary>
        /// Asks the docks at Settings.DiscoveryAddress for their serials; a new IP becomes the combo
        /// item "ip serial". With no dock at all the "no docks found" item shows.
        /// </summary>
        private void EthDockSearchUpdate(int timeoutMs, bool fast)
        {
            Dictionary<IPAddress, string> found;
            try
            {
                found = DockDiscovery.Search(IPAddress.Parse(Settings.Default.DiscoveryAddress), EthDockSearchDiscoveryPort, timeoutMs, fast ? 1 : 3);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: dock search: " + ex.Message);
                found = new Dictionary<IPAddress, string>();
            }
            foreach (var dock in found)
            {
                if (cbEthernetIpSelectionIPIndex(dock.Key) < 0)
                {
                    cbEthernetIPSelection.Items.Add(dock.Key + " " + dock.Value);
                }
            }
            if (found.Count > 0)
            {
                EthernetIpSelectionRemoveNoDocksEntry();
            }
            else if (cbEthernetIPSelection.Items.Count == 0)
            {
                cbEthernetIPSelection.Items.Add(Resources.FenviVan_Eth_Dock_Search_No_Docks_Found__);
            }
            if (cbEthernetIPSelection.SelectedIndex < 0 && cbEthernetIPSelection.Items.Count > 0)
            {
                cbEthernetIPSelection.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Writes the config files (from the temp folder, where Write puts them) to a:/config/...
        /// unless fwOnly, then the firmware images.
        /// </summary>
        private void WriteDockFiles(bool fwOnly)
        {
            var cmds = new List<DockWorkerArgs>();
            if (!fwOnly)
            {
                var names = new List<string> { _dockFolderName + "/" + _dockFileName + ".cfg" };
                foreach (var gas in _sgcGasTypes)
                {
                    names.Add(_sgcFolderName + "/" + gas + ".cfg");
                }
                if (reportTab.TabPages.Contains(tabPageMgc))
                {
                    names.Add(MgcFolderName + "/mgc.cfg");
                }
                if (reportTab.TabPages.Contains(tabPageMgcPump))
                {
                    names.Add(MgcPumpFolderName + "/mgcPump.cfg");
                }
                if (reportTab.TabPages.Contains(tabPageMgcS))
                {
                    names.Add(MgcSFolderName + "/mgcSimple.cfg");
                }
                var dockFiles = names.ConvertAll(name => new FileWithUserId("a:/config/" + name));
                var localFiles = names.ConvertAll(name => Path.GetTempPath() + Path.GetFileName(name));
                cmds.Add(new DockWorkerArgs(DockWorkerArgs.WorkerType.WriteFiles, null, dockFiles, localFiles));
            }
            try
            {
                WriteIrDetectorFwFiles(cmds);
            }
            catch (Exception ex)
            {
                resultBar.Value = 100;
                SetProgressFail();
                SetProgressText(ex.Message);
                if (AutoModeIsActive())
                {
                    AutoTimerFromBgWorkerStart();
                }
                return;
            }
            StartDockBackground(cmds, true);
        }
    }
}
