/*
 * Reads configuration, firmware listings and logs from either a dock (IR or Ethernet) or a USB
 * key, and loads the results into the form. Read first deletes stale cfg copies from the temp
 * directory and blanks the remote firmware labels. It then either queues dock commands for
 * StartDockBackground, or on a USB key copies files directly and updates the GUI at once. For the
 * dock, the queued callbacks IrReadComplete or IrReadLogsComplete do the GUI work after the
 * transfers. The temp directory is the hand-off point: cfg files are copied there, and
 * ReadConfigFilesToGui loads controls from there. Downloaded logs go to LogDest, and the csv files
 * there feed the inventory file named by InventoryFile, which the value "SKIP" disables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using LogParser;
using TS_SGC;
using FenviVan;
using FenviVan.Config;
using FenviVan.Logs;
using FenviVan.ReadDock;
using FenviVan.Validate;
using Properties = FenviVan.Properties;

namespace FenviVan
{
    partial class FenviVanForm
    {
        #region Configuration file reading

        /// <summary>
        ///     Read the configuration files in from the USB Key or IR Detector
        /// </summary>
        private void ReadButton_Click(object sender, EventArgs e)
        {
            Read();
        }

        /// <summary>
        /// The selection moves to the next entry unless it is already at the last one or nothing is
        /// selected. In either of those cases the current target is read again.
        /// </summary>
        private void ReadNextButton_Click(object sender, EventArgs e)
        {
            var currentIndex = cbEthernetIPSelection.SelectedIndex;
            var count = cbEthernetIPSelection.Items.Count;

            if(currentIndex >= 0 && currentIndex + 1 < count)
            {
                cbEthernetIPSelection.SelectedIndex = currentIndex + 1;
            }

            Read();
        }

        private void ReadPrevButton_Click(object sender, EventArgs e)
        {
            var currentIndex = cbEthernetIPSelection.SelectedIndex;

            // At index 0, or with nothing selected, the selection stays where it is before
            // reading.
            if (currentIndex >= 1)
            {
                cbEthernetIPSelection.SelectedIndex = currentIndex - 1;
            }

            Read();
        }

        /// <summary>
        /// With logsOnly set, the dock path skips the cfg files and downloads only the checked
        /// logs. On a USB key the flag has no effect.
        /// </summary>
        private void Read(bool logsOnly = false)
        {
            // no errors and reset the progress bar
            SetProgressText("");
            resultBar.Value = 0;

            var sgcFileCount = _sgcGasTypes.Length;
            var progressFileCount = sgcFileCount + listViewFiles.CheckedIndices.Count;
            // The sgc files take the first share of the bar, and each checked log adds an equal
            // step. For example, 4 gas types and 4 checked logs give 8 files, a starting value of
            // 50 and a step of 12.5, reaching 100 after the fourth log.
            float progressTotal = 100 * sgcFileCount / (float)progressFileCount;
            float progressEach = 100 / (float)progressFileCount;


            // This prompts for a folder when LogDest is missing. The second check aborts the read
            // if the user cancels or picks nothing usable.
            if (!Directory.Exists(LogDest))
            {
                GetLocalLogDest();
            }
            if (!Directory.Exists(LogDest))
            {
                SetProgressText("Aborted");
                return;
            }

            // remove any config.cfg files from the temp directory (so we know if new ones aren't created from ReadUsbConfigFiles
            try
            {
                if (File.Exists(Path.GetTempPath() + "\\" + _dockFileName + ".cfg"))
                {
                    File.Delete(Path.GetTempPath() + "\\"  + _dockFileName + ".cfg");
                }
                foreach (var gas in _sgcGasTypes)
                {
                    if (File.Exists(Path.GetTempPath() + "\\" + gas + ".cfg"))
                    {
                        File.Delete(Path.GetTempPath() + "\\" + gas + ".cfg");
                    }
                }
                if (File.Exists(Path.GetTempPath() + "\\mgc.cfg"))
                {
                    File.Delete(Path.GetTempPath() + "\\mgc.cfg");
                }
                if (File.Exists(Path.GetTempPath() + "\\mgcPump.cfg"))
                {
                    File.Delete(Path.GetTempPath() + "\\mgcPump.cfg");
                }
                if (File.Exists(Path.GetTempPath() + "\\mgcSimple.cfg"))
                {
                    File.Delete(Path.GetTempPath() + "\\mgcSimple.cfg");
                }
            }
            catch
            {
                // Any failure to clear the temp copies stops the whole read before the dock or the
                // key is touched.
                resultBar.Value = 100;
                SetProgressFail();
                SetProgressText("File Access Error (try to run as Administrator)");
                return;
            }
            // The remote firmware labels are blanked so they show only what this read finds,
            // filled in by ReadUsbFw or by the firmware listing callbacks.
            dockImagePathRemote.Text = dockImageInfoRemote.Text = string.Empty;
            sgcImagePathRemote.Text = sgcImageInfoRemote.Text = string.Empty;
            mgcImagePathRemote.Text = mgcImageInfoRemote.Text = string.Empty;
            mgcPumpImagePathRemote.Text = mgcPumpImageInfoRemote.Text = string.Empty;
            mgcSImagePathRemote.Text = mgcSImageInfoRemote.Text = string.Empty;

            // IR and Ethernet both use the dock command queue. Every other mode reads the USB key
            // directly.
            if (rbOpModeIR.Checked || rbOpModeEthernetDock.Checked)
            {
                // get config files from the dock
                ReadDockConfigFiles(logsOnly);

            }
            else
            {
                // get config files from the USB key
                ReadUsbConfigFiles();

                // copy config files to GUI elements
                ReadConfigFilesToGui();

                // LogFilesToDownload may open a folder prompt. It returns false when no log is
                // checked or no usable LogDest results.
                if (LogFilesToDownload())
                {
                    var localFiles = new List<string>();
                    foreach (var i in listViewFiles.CheckedIndices)
                    {
                        // The local name is the log's serial plus the original extension. For
                        // example, serial 1234 and a .csv source give LogDest\1234.csv. Two
                        // checked logs with the same serial and extension write to the same local
                        // file.
                        string outFile = LogDest + "\\" + LogFiles[(int)i].Serial + Path.GetExtension(LogFiles[(int)i].FileName);
                        localFiles.Add(outFile);
                        try
                        {
                            string inFile = LogFiles[(int)i].FileName;
                            File.Copy(inFile, outFile, true);
                            // The deletion depends on the file name. An "event" log removes its
                            // whole containing directory, a name starting with _dockFileName is
                            // truncated to an empty file, and anything else is deleted.
                            if (Properties.Settings.Default.LogDeleteAfterDownload)
                            {
                                if (Path.GetFileName(inFile).StartsWith("event"))
                                {
                                    // directory delete with recursion is allowed
                                    FormUtils.DeleteDirectory(Path.GetDirectoryName(inFile));
                                }
                                else if (Path.GetFileName(inFile).StartsWith(_dockFileName))
                                {
                                    // create an empty file with this name
                                    File.Create(inFile).Close();
                                }
                                else
                                {
                                    File.Delete(inFile);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one log is reported, and the loop goes on to the next.
                            // Its local path stays in localFiles.
                            SetProgressFail();
                            SetProgressText(ex.Message);
                        }
                        progressTotal += progressEach;
                        // The value is capped so the bar is never set above 100 by float rounding.
                        if (progressTotal <= 100)
                        {
                            resultBar.Value = (int)progressTotal;
                        }
                    }

                    // The inventory is updated from the csv files now in LogDest before the copied
                    // logs are converted.
                    UpdateInventory();
                    ConvertLogFiles(localFiles);

                    // update file listing after delete
                    if (Properties.Settings.Default.LogDeleteAfterDownload)
                    {
                        // The listing is read again because entries were just deleted or emptied
                        // on the key.
                        FileListingUpdate(FileListingReadUsbDisk());
                    }
                }
                else
                {
                    // automatic file listing, not been covered by IR
                    FileListingUpdate(FileListingReadUsbDisk());
                }
                // The success text is shown only when nothing above marked the read as failed.
                if (!ProgressBarIsFail())
                {
                    SetProgressText(Properties.Resources.FenviVanForm_Successful_);
                }
            }

            resultBar.Value = 100;
            // This clears the checked boxes so the next read does not download the same logs
            // again.
            LogTabSelectAllFiles(false);   // clear checked boxes for previously downloaded files
        }
         
        /// <summary>
        ///     Read all IR detector configuration files
        /// </summary>
        private void ReadDockConfigFiles(bool logsOnly = false)
        {
            // Local path i receives dock file i, so the two lists must stay paired through every
            // branch below.
            var localFiles = new List<string>();
            var dockFiles = new List<FileWithUserId>();

            // read all detector configuration files
            var logsDownloaded = LogFilesToDownload();

            // In logs-only mode no cfg files are requested, so the paired lists hold only logs.
            if (!logsOnly)
            {
                // dock first
                localFiles.Add(Path.GetTempPath() + _dockFileName + ".cfg");
                dockFiles.Add(new FileWithUserId (
                    "a:/config/" + _dockFolderName + "/" + _dockFileName + ".cfg"));

                // add sgc sensor configurations
                foreach (var gas in _sgcGasTypes)
                {
                    var fileName = gas + ".cfg";
                    localFiles.Add(Path.GetTempPath() + fileName);
                    dockFiles.Add(new FileWithUserId(
                        "a:/config/" + _sgcFolderName + "/" + fileName));
                }

                // mgc sensor configuration (if mgc tabe is present)
                if (reportTab.TabPages.Contains(tabPageMgc))
                {
                    localFiles.Add(Path.GetTempPath() + "mgc.cfg");
                    dockFiles.Add(new FileWithUserId(
                        "a:/config/MGC/mgc.cfg"));
                }

                // mgc pump configuration (if mgc pump tabe is present)
                if (reportTab.TabPages.Contains(tabPageMgcPump))
                {
                    localFiles.Add(Path.GetTempPath() + "mgcPump.cfg");
                    dockFiles.Add(new FileWithUserId(
                        "a:/config/MgcPump/mgcPump.cfg"));
                }

                // mgc simple configuration (if mgc simple tabe is present)
                if (reportTab.TabPages.Contains(tabPageMgcS))
                {
                    localFiles.Add(Path.GetTempPath() + "mgcSimple.cfg");
                    dockFiles.Add(new FileWithUserId(
                        "a:/config/MgcSimple/mgcSimple.cfg"));
                }
            }

                // then dock logs
            var dockLogsToDelete = new List<FileWithUserId>();

            // logsDownloaded was computed before any list was built, so the folder prompt it may
            // open comes before any command is queued.
            if (logsDownloaded)
            {
                foreach (var i in listViewFiles.CheckedIndices)
                {
                    var localFile = LogDest + "\\" + LogFiles[(int)i].Serial + Path.GetExtension(LogFiles[(int)i].FileName);
                    localFiles.Add(localFile);
                    var dockLogName = LogFiles[(int)i].FileName;
                    dockFiles.Add(new FileWithUserId(dockLogName));

                    if (Properties.Settings.Default.LogDeleteAfterDownload)
                    {
                        // For an "event" log the deletion target is its directory rather than the
                        // file.
                        dockLogsToDelete.Add(new FileWithUserId(
				// if the path is an "event" log than the path to delete is its directory
                            dockLogName.StartsWith("event") ? Path.GetDirectoryName(dockLogName) : dockLogName
                        ));
                    }
                }
            }

            // The base queue downloads the files, with IrReadComplete as the callback, and then
            // lists the dock and sgc firmware folders.
            var cmds = new List<DockWorkerArgs>
            {
                new DockWorkerArgs(
                    DockWorkerArgs.WorkerType.DownloadFiles, 
                    IrReadComplete, 
                    dockFiles, 
                    localFiles),
                new DockWorkerArgs(
                    DockWorkerArgs.WorkerType.FileListing, 
                    FwFileListingComplete,
                    "a:/firmware/" + _dockFolderName + "/*.*",
                    null),
                new DockWorkerArgs(
                    DockWorkerArgs.WorkerType.FileListing, 
                    FwFileListingComplete,
                    "a:/firmware/" + _sgcFolderName + "/*.*",
                    null)
            };

            if (logsOnly)
            {
                // This queue differs from the base one only in its callback, IrReadLogsComplete,
                // which does not load cfg files into the GUI.
                cmds = new List<DockWorkerArgs>
                {
                    new DockWorkerArgs(
                        DockWorkerArgs.WorkerType.DownloadFiles, 
                        IrReadLogsComplete, 
                        dockFiles, 
                        localFiles),
                    new DockWorkerArgs(
                        DockWorkerArgs.WorkerType.FileListing, 
                        FwFileListingComplete,
                        "a:/firmware/" + _dockFolderName + "/*.*",
                        null),
                    new DockWorkerArgs(
                        DockWorkerArgs.WorkerType.FileListing, 
                        FwFileListingComplete,
                        "a:/firmware/" + _sgcFolderName + "/*.*",
                        null)
                };
            }

            // now that we have transfered all log/cfg files
            // do not delete config.cfg or firmware.cfg (if we do fail to transfer new files they will be deleted)
            var dockConfigurationFiles = dockLogsToDelete.FindAll(
                fl => fl.fileName.StartsWith(_dockFileName) ) ;
            // Except drops the exact entries found above, since both come from the same list. The
            // remaining logs are deleted, while the dock-named ones are handled by the write
            // below.
            dockLogsToDelete = dockLogsToDelete.Except( dockConfigurationFiles ).ToList();

            // deletions should occur first
            if (dockLogsToDelete.Count > 0)
            {
                {
                    // The DeleteFiles command is added only after the download command, so logs
                    // are fetched before they are removed.
                    cmds.Add(new DockWorkerArgs(
                        DockWorkerArgs.WorkerType.DeleteFiles, 
                        null, 
                        dockLogsToDelete));
                }
            }

            // then write files
            if (dockConfigurationFiles.Count > 0)
            {
                // GetTempFileName creates one empty temp file. Every dock-named log is overwritten
                // with it, which empties those files on the dock rather than deleting them, as the
                // USB path does. DeleteTempFiles then removes that temp file after the write.
                var dummy = Path.GetTempFileName();

                cmds.Add(new DockWorkerArgs(
                    DockWorkerArgs.WorkerType.WriteFiles, 
                    DeleteTempFiles, 
                    dockConfigurationFiles, 
                    dockConfigurationFiles.Select(dockLog => dummy).ToList()));
            }

            // The MGC firmware listings come after the delete and write commands in the queue,
            // each only when its tab is shown.
            if (reportTab.TabPages.Contains(tabPageMgc))
            {
                cmds.Add(new DockWorkerArgs(
                    DockWorkerArgs.WorkerType.FileListing, 
                    FwFileListingComplete,
                    "a:/firmware/MGC/*.*",
                    null));
            }

            if (reportTab.TabPages.Contains(tabPageMgcPump))
            {
                cmds.Add(new DockWorkerArgs(
                    DockWorkerArgs.WorkerType.FileListing,
                    FwFileListingComplete,
                    "a:/firmware/MgcPump/*.*",
                    null));
            }

            if (reportTab.TabPages.Contains(tabPageMgcS))
            {
                cmds.Add(new DockWorkerArgs(
                    DockWorkerArgs.WorkerType.FileListing, 
                    FwFileListingComplete,
                    "a:/firmware/MgcSimple/*.*",
                    null));
            }

            // get updated dock log file list if not already
            // being performed (after we delete last downloaded file)
            if (!logsDownloaded || Properties.Settings.Default.LogDeleteAfterDownload)
            {
                // The dock's log listing is refreshed only when the auto-listing menu item is
                // checked.
                if (toolStripAutoFileListing.Checked)
                {
                    cmds.Add(new DockWorkerArgs(
                        DockWorkerArgs.WorkerType.FileListing, 
                        FileListingComplete,
                        "a:/logs/*.*",
                        null));
                }
            }

            StartDockBackground(cmds, false);

        }

        /// <summary>
        /// Used as "LocalFilesComplete" for DockWorkerArgs.WorkerType.WriteFiles. 
        /// </summary>
        /// <param name="worker"></param>
        private void DeleteTempFiles(DockWorkerArgs worker)
        {
            // Any failed delete is ignored. When the same temp path appears several times, only
            // the first delete removes it.
            foreach(var tempFile in worker.LocalFileNames)
            {
                try
                {
                    System.IO.File.Delete(tempFile);
                }
                catch {}
            }
        }
        /// <summary>
        ///     Read the configuration/firmware files in from the USB Key
        /// </summary>
        private void ReadUsbConfigFiles()
        {
            // fileNotFound collects every failed cfg copy so one message can be shown at the end.
            bool fileNotFound = false;
            SetProgressSuccess();
            serialTextBox.Text = "";
            versionTextBox.Text = "";

            // fileCount counts the gas files, the checked logs and each MGC tab shown. It is the
            // divisor for the bar step used in the gas loop.
            var fileCount = _sgcGasTypes.Length + listViewFiles.CheckedIndices.Count;
            // sensor configuration files
            if (reportTab.TabPages.Contains(tabPageMgc))
                fileCount++;
            if (reportTab.TabPages.Contains(tabPageMgcPump))
                fileCount++;
            if (reportTab.TabPages.Contains(tabPageMgcS))
                fileCount++;
            if (!Directory.Exists(_usbPath))
            {
                SetProgressText(Properties.Resources.FenviVanForm_ReadUsbConfigFiles_USB_Flash_Drive_not_found);
                // Without a key the read switches to IR mode, and every copy below is skipped.
                rbOpModeIR.Checked = true; // dif location here, I don't like it. but it has to be that way for now
            }
            else
            {
                // The current folder layout is tried first, then the older ts-sgc layout.
                var logPath = _usbPath + "\\logs\\" + _dockFolderName + "\\" + _dockFileName + ".csv";
                if (!File.Exists(logPath))
                {
                    // try old format
                    logPath = _usbPath + "\\logs\\ts-sgc\\ts-sgc.csv";
                }
                if (!File.Exists(logPath))
                {
                    SetProgressText(Properties.Resources.FenviVanForm_ReadUsbConfigFiles_Log_file_not_found);
                }
                else
                {
                    // The serial and version are taken from the dock log and shown only when a
                    // serial was found.
                    var serialVersion = Inventory.DockSerialVersionFromFile(logPath);
                    if (!string.IsNullOrEmpty(serialVersion[0]))
                    {
                        serialTextBox.Text = serialVersion[0];
                        versionTextBox.Text = serialVersion[1];
                    }
                }
                var path = _usbPath + "\\config\\" + _dockFolderName + "\\" + _dockFileName + ".cfg";
                if (!File.Exists(path))
                {
                    // try old format
                    path = _usbPath + "\\config\\ts-sgc\\ts-sgc.cfg";
                }
                try
                {
                    // The copy overwrites, so a dock cfg left in temp from an earlier read is
                    // replaced.
                    File.Copy(path, Path.GetTempPath() + "\\" + _dockFileName + ".cfg", true);
                }
                catch (Exception)
                {
                    fileNotFound = true;
                }
                ReadUsbFw(_dockFolderName, dockImagePathRemote, dockImageInfoRemote);

                foreach (var gas in _sgcGasTypes)
                {
                    // The step uses integer division. For example, 7 files give a step of 14, and
                    // the cap keeps the bar at or below 100.
                    if ((resultBar.Value + (100/fileCount)) <= 100)
                    {
                        resultBar.Value = resultBar.Value + (100/fileCount);
                    }
                    var fileName = gas + ".cfg";
                    try
                    {
                        // This copy does not overwrite. It depends on Read having deleted these
                        // temp files first, and a copy that still exists makes the copy throw and
                        // count as not found.
                        File.Copy(_usbPath + "\\config\\" + _sgcFolderName + "\\" + fileName, Path.GetTempPath() + "\\" + fileName, false);
                    }
                    catch (Exception)
                    {
                        fileNotFound = true;
                    }
                }

                ReadUsbFw(_sgcFolderName, sgcImagePathRemote, sgcImageInfoRemote);

                if (reportTab.TabPages.Contains(tabPageMgc))
                {
                    try
                    {
                        File.Copy(_usbPath + "\\config\\MGC\\mgc.cfg", Path.GetTempPath() + "\\mgc.cfg", true);
                    }
                    catch (Exception)
                    {
                        fileNotFound = true;
                    }
                    ReadUsbFw(MgcFolderName, mgcImagePathRemote, mgcImageInfoRemote);
                }
                if (reportTab.TabPages.Contains(tabPageMgcPump))
                {
                    try
                    {
                        File.Copy(_usbPath + "\\config\\MgcPump\\mgcPump.cfg", Path.GetTempPath() + "\\mgcPump.cfg", true);
                    }
                    catch (Exception)
                    {
                        fileNotFound = true;
                    }
                    ReadUsbFw(MgcPumpFolderName, mgcPumpImagePathRemote, mgcPumpImageInfoRemote);
                }
                if (reportTab.TabPages.Contains(tabPageMgcS))
                {
                    try
                    {
                        File.Copy(_usbPath + "\\config\\MgcSimple\\mgcSimple.cfg", Path.GetTempPath() + "\\mgcSimple.cfg", true);
                    }
                    catch (Exception)
                    {
                        fileNotFound = true;
                    }
                    ReadUsbFw(MgcSFolderName, mgcSImagePathRemote, mgcSImageInfoRemote);
                }
            }
            // resultBar.Text is used as the error marker. A missing-file message is shown only
            // when no earlier message is set, and either message marks the read as failed.
            if (fileNotFound && String.IsNullOrEmpty(resultBar.Text))
            {
                SetProgressText(Properties.Resources.FenviVanForm_ReadUsbConfigFiles_config_file_s__not_found);
                SetProgressFail();
            }
            else if (!String.IsNullOrEmpty(resultBar.Text))
            {
                SetProgressFail();
            }
        }

        /// <summary>
        /// The firmware labels are cleared, then each file in the product's firmware folder is
        /// tried until one validates. If none does, the path label shows the last file tried. A
        /// missing folder makes the listing throw, which is ignored, so the labels stay empty.
        /// </summary>
        private void ReadUsbFw(string productName, Label path, Label info)
        {
            info.Text = path.Text = string.Empty;

            try
            {
                foreach (var file in Directory.GetFiles(_usbPath + "\\firmware\\" + productName +
                                               "\\", "*.*", SearchOption.TopDirectoryOnly))
                {
                    path.Text = file;
                    if (ValidateFirmwareImage(file, path, info))
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region IR reading

        /// <summary>
        ///     Called after completion of config file reading thread
        /// </summary>
        private void IrReadComplete(DockWorkerArgs worker)
        {
            // copy config files to GUI elements
            ReadConfigFilesToGui();

            // LocalFileNames holds every local path of the download, including the cfg temp copies
            // when they were requested.
            UpdateInventory();

            ConvertLogFiles(worker.LocalFileNames);
        }

        /// <summary>
        /// Logs-only reads skip ReadConfigFilesToGui, because no cfg files were downloaded.
        /// </summary>
        private void IrReadLogsComplete(DockWorkerArgs worker)
        {
            UpdateInventory();

            ConvertLogFiles(worker.LocalFileNames);
        }

        private void ReadConfigFilesToGui()
        {
            string path = Path.GetTempPath() + "\\";

            foreach (var gasOption in _gasOptions)
            {
                // The limits are widened before loading, so stored values outside the current
                // limits are not rejected. They are reset afterwards.
                gasOption.WidenControlLimits();
            }
            Config.Config.ConfigFileToGui(path + _dockFileName + ".cfg", GetDockIniControls(), null, defaults);
            foreach (var gasOption in _gasOptions)
            {
                gasOption.ResetLimits();
            }

            // reset the gas selections of unused dock outputs
            var gasCount = numGasses.Value;
            // Outputs above the configured count are reset to index 0. For example, a count of 2
            // resets gas3 and gas2 and keeps gas1.
            if (gasCount < 4)
            {
                gas3.SelectedIndex = 0;
            }
            if (gasCount < 3)
            {
                gas2.SelectedIndex = 0;
            }
            if (gasCount < 2)
            {
                gas1.SelectedIndex = 0;
            }

            foreach (var gas in _sgcGasTypes)
            {
                var controls = GetSgcIniControls(gas);
                var enables = FormUtils.GetControlEnables(controls, gas.Length);

                Config.Config.ConfigFileToGui(path + gas + ".cfg", controls, enables, defaults);
                // The display combo box is set only after this gas's checkboxes have been loaded
                // from its cfg.
                UpdateDisplayCombobox(gas);
            }
            if (reportTab.TabPages.Contains(tabPageMgc))
            {
                Config.Config.ConfigFileToGui(path + "mgc.cfg", GetMgcIniControls(tabPageMgc), GetMgcIniControlEnables(tabPageMgc),
                    defaults);
                MgcUserMsgCombine(userIdMgcUnit);
                // The H2S TWA selector follows the loaded checkbox, using index 1 when it is
                // checked and 0 otherwise.
                twaMethodMgcH2s.SelectedIndex = (twaMethodMgcUnit.Checked) ? 1 : 0;
            }
            if (reportTab.TabPages.Contains(tabPageMgcPump))
            {
                Config.Config.ConfigFileToGui(path + "mgcPump.cfg", GetMgcIniControls(tabPageMgcPump), GetMgcIniControlEnables(tabPageMgcPump),
                    defaults);
                MgcUserMsgCombine(userIdMgcPumpUnit);
                twaMethodMgcPumpH2s.SelectedIndex = (twaMethodMgcPumpUnit.Checked) ? 1 : 0;
            }
            if (reportTab.TabPages.Contains(tabPageMgcS))
            {
                Config.Config.ConfigFileToGui(path + "mgcSimple.cfg", GetMgcIniControls(tabPageMgcS), GetMgcIniControlEnables(tabPageMgcS),
                    defaults);
                MgcUserMsgCombine(userIdMgcSUnit);
                twaMethodMgcSH2s.SelectedIndex = (twaMethodMgcSUnit.Checked) ? 1 : 0;
            }
        }

        private void UpdateDisplayCombobox(string gas)
        {
            StringBuilder gasSuffix = new StringBuilder(gas.ToLower());
            // The gas name is lower-cased and its first letter capitalized, so "CO" becomes "Co"
            // and the controls looked up are sgcPanelCo, displayCo, showSensorReadingsCo and
            // hideClockCo. An empty name throws at index 0.
            gasSuffix[0] = char.ToUpper(gasSuffix[0]);

            Control target = FormUtils.GetControlByName(sgcOptions, "sgcPanel" + gasSuffix);
            var comboBox = (ComboBox)FormUtils.GetControlByName(target, "display" + gasSuffix);
            var chkRT = (CheckBox)FormUtils.GetControlByName(target, "showSensorReadings" + gasSuffix);
            var chkHideClock = (CheckBox)FormUtils.GetControlByName(target, "hideClock" + gasSuffix);
            comboBox.SelectedIndex = DisplayComboBoxFromCheckBoxes(chkRT.Checked, chkHideClock.Checked);
        }

        private void UpdateInventory()
        {
            // check logsource against inventory settings
            // create if needed
            string[] files = Directory.GetFiles(LogDest + "\\", _dockFileName + "*.csv", SearchOption.TopDirectoryOnly);
            // Only top-level csv files in LogDest whose names start with _dockFileName feed the
            // inventory. With none, nothing is created or changed.
            if (files.Length != 0)
            {
                // A default inventory file is set when the named one is missing (and not "SKIP"),
                // or when none is named yet while LogDest is set.
                if (((InventoryFile != "SKIP") && (!File.Exists(InventoryFile))) || (!string.IsNullOrEmpty(LogDest) && string.IsNullOrEmpty(InventoryFile)))
                {
                    // create new invetory file
                    SetInventoryFileNameDefault();
                }

                if ((!string.IsNullOrEmpty(InventoryFile)) && (!string.IsNullOrEmpty(LogDest)) && (Directory.Exists(LogDest)) && (InventoryFile != "SKIP"))
                {
                    foreach (string file in files)
                    {
                        // The inventory is reloaded from disk for each log and saved right after
                        // it, so each log's data builds on the previous one's saved result.
                        var inventory = new Inventory(InventoryFile);

                        inventory.ParseTsSgcLogFile(file);

                        try
                        {
                            inventory.SaveToFile(InventoryFile);
                        }
                        catch (Exception)
                        {
                            // A failed save is reported, and the remaining logs are still
                            // processed.
                            SetProgressFail();
                            SetProgressText("Could not update inventory");
                        }
                    }
                }
            }
        }
        #endregion


        #region FileToDownload Management

        private void LocalCopyToolStripMenuItemClick(object sender, EventArgs e)
        {
            GetLocalLogDest();
        }
        
        private void ToolStripAutoFileListingClick(object sender, EventArgs e)
        {
            Properties.Settings.Default.toolStripAutoFileListing = ((ToolStripMenuItem)sender).Checked;
            SaveSettings();
        }

        private void DeleteFromDockAfterDownloadToolStripMenuItemClick(object sender, EventArgs e)
        {
            Properties.Settings.Default.LogDeleteAfterDownload = ((ToolStripMenuItem)sender).Checked;
            SaveSettings();
        }

        private void GetLocalLogDest()
        {
            FolderBrowserDialog fBrowser = new FolderBrowserDialog();
            fBrowser.Description = Properties.Resources.FenviVanForm_GetLocalLogDest_Select_Location_to_Save_Log_Files_To;
            if (fBrowser.ShowDialog() == DialogResult.OK)
            {
                LogDest = fBrowser.SelectedPath;
                SaveSettings();
            }
        }

        /// <summary>
        /// check file listing for required logs to be downloaded
        /// also verify the log tab folder expectation
        /// </summary>
        /// <returns></returns>
        private bool LogFilesToDownload()
        {
            // The folder prompt is shown only when at least one log is checked and LogDest is
            // unusable.
            if (listViewFiles.CheckedItems.Count > 0)
            {
                if (string.IsNullOrEmpty(LogDest) || !System.IO.Directory.Exists(LogDest))
                {
                    this.GetLocalLogDest();
                }
            }

            // True only when logs are checked and LogDest now names an existing directory.
            return listViewFiles.CheckedItems.Count > 0 && !string.IsNullOrEmpty(LogDest) && System.IO.Directory.Exists(LogDest);
        }

        /// <summary>
        /// (USB Only)
        /// called (via checkbox) to select all or no files for download
        /// </summary>
        /// <param name="active"></param>
        private void LogTabSelectAllFiles(bool active)
        {
            foreach (ListViewItem item in listViewFiles.Items)
            {
                item.Checked = active;
            }
            logSelectAll.CheckState = (active) ? CheckState.Checked : CheckState.Unchecked;
        }

        /// <summary>
        /// clear all items in the file listing
        /// </summary>
        private void LogTabClearFileList()
        {
            listViewFiles.Items.Clear();
            logSelectAll.Enabled = false;
        }
        #endregion

        #region Inventory 

        private void SetInventoryFilenameToolStripMenuItemClick(object sender, EventArgs e)
        {
            SetInventoryFileName();
        }

        private void SetInventoryFileNameDefault()
        {
            // The default inventory lives beside the downloaded logs.
            SetInventoryFile(LogDest + "\\Inventory.csv");
        }

        private void SetInventoryFile(string fileName)
        {
            // The file is created if missing. If it cannot be created, "SKIP" is stored so later
            // reads stop updating the inventory.
            InventoryFile = fileName;
            try
            {
                if (!File.Exists(InventoryFile))
                {
                    // The stream is closed at once, so the file is left empty and not held open.
                    File.Create(InventoryFile).Close();
                }
            }
            catch (Exception)
            {
                InventoryFile = "SKIP";
            }
            // The settings are saved even when "SKIP" was stored, so later sessions also skip the
            // inventory.
            SaveSettings();
        }
        #endregion
    }
}
