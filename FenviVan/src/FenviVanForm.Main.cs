/*
 * Holds the form's shared fields, its constructor setup, the saving of settings, and small UI
 * helpers. The constructor runs InitializeComponent, then picks the USB path from settings or the
 * first ready removable drive, then builds the gas options, the defaults and the console writer.
 * After that it restores the auto, web and e-mail controls from AutoSettingsFile, and only then
 * reads values derived from them. Settings live in two stores, Settings.Default and
 * AutoSettingsFile, and both are written by SaveSettings when the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using GCT.Controls;
using FenviVan.Properties;

namespace FenviVan
{
    public partial class FenviVanForm
    {
        private readonly string _dockFolderName = "ClipDock";
        private readonly string _dockFileName = "ClipDock";
        private readonly string _sgcFolderName = "SGC";
        private readonly string[] _sgcGasTypes = { "H2S", "CO", "O2", "SO2" };
        private readonly string MgcFolderName = "MGC";
        private readonly string MgcPumpFolderName = "MgcPump";
        private readonly string MgcSFolderName = "MgcSimple";

        /// <summary>
        /// Empty string when neither the setting nor a ready removable drive gives a path.
        /// </summary>
        private string _usbPath;
        private List<GctGasOption> _gasOptions;
        private Dictionary<string, string> defaults;
        private List<LogListEntry> LogFiles = new List<LogListEntry>();

        private TextBoxStreamWriter consoleTabWriter;
        private TextWriter StandardOutput;

        private string dockServerURL = Settings.Default.DockServerURL;
        private string dockServerUploader = "upload.php";
        private string noCalCertSelString = "No calibration certificates";
        private string noCalCertData = "<html><body>No data for this certificate.</body></html>";
        private string noPreparedBy = "<html><body>Enter a name in \"Prepared by\" to show the certificate.</body></html>";
        private CalCertList mainCalCertList = new CalCertList();

        private AutoParseWorker autoParseWorker;
        private BackgroundWorker autoParseBgWorker;
        private autoState autoStateCompleted = autoState.inactive;
        private int autoTimerStarted;
        private int autoTimerEnd;
        private bool autoEnd = true;
        private int autoCurrentDock;
        private bool pollScheduleChanged;
        private bool EthDockSearchWorkerFastSearch;
        private int EthDockSearchDiscoveryPort;

        /// <summary>
        /// LogDest and InventoryFile read and write Settings.Default directly, so a change persists
        /// only once SaveSettings calls Save.
        /// </summary>
        private string LogDest
        {
            get { return Settings.Default.LogDest; }
            set { Settings.Default.LogDest = value; }
        }

        private string InventoryFile
        {
            get { return Settings.Default.InventoryFile; }
            set { Settings.Default.InventoryFile = value; }
        }

        /// <summary>
        /// The values of the auto, web and e-mail controls, kept by SaveSettings.
        /// </summary>
        private static string AutoSettingsFile
        {
            // The path lies under the user's local application data folder; the FenviVan folder
            // there may not exist until SaveSettings creates it.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenviVan", "FenviVan.cfg"); }
        }

        public FenviVanForm()
        {
            InitializeComponent();

            _usbPath = Settings.Default.UsbPath;
            if (string.IsNullOrEmpty(_usbPath))
            {
                // Drives that are not ready are skipped; among the rest, the first removable one
                // in GetDrives order is taken.
                var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable && d.IsReady);
                _usbPath = (drive != null) ? drive.RootDirectory.FullName : "";
            }

            _gasOptions = new List<GctGasOption>
            {
                new GctGasOption(gas0, gasConcentration0),
                new GctGasOption(gas1, gasConcentration1),
                new GctGasOption(gas2, gasConcentration2),
                new GctGasOption(gas3, gasConcentration3),
            };
            InitDefaults();

            consoleTabWriter = new TextBoxStreamWriter(tabConsoleTextBox);
            StandardOutput = Console.Out;

            toolStripAutoFileListing.Checked = Settings.Default.toolStripAutoFileListing;
            deleteFromDockAfterDownloadToolStripMenuItem.Checked = Settings.Default.LogDeleteAfterDownload;

            // With null enables and defaults, a key missing from the file leaves its control at
            // the designer value, and a missing file changes nothing.
            Config.Config.ConfigFileToGui(AutoSettingsFile, GetAutoSettingsControls(), null, null);
            MgcUserMsgCombine(autoDockPollSelection);
            // Read after the restore, so the saved port is used rather than the designer value.
            EthDockSearchDiscoveryPort = (int)discoveryPort.Value;
            // The handler is run once by hand, so its effect matches the restored radio button
            // even if loading did not change that button.
            rbYYYYMMDD_CheckedChanged(this, EventArgs.Empty);

            UpdateCalCertTab();
            // The timer starts last, after all the state above is set.
            autoStartupTimer.Start();
        }

        /// <summary>
        /// The auto, web and e-mail controls whose values SaveSettings keeps.
        /// </summary>
        private List<Control> GetAutoSettingsControls()
        {
            var controls = new List<Control>();
            // Controls are collected page by page, depth first; this order is the order of the
            // lines in the config file.
            foreach (var page in new[] { tabPageAuto, tabPageWeb, tabPageEmail })
            {
                AddValueControls(page, controls);
            }
            return controls;
        }

        private static void AddValueControls(Control parent, List<Control> controls)
        {
            foreach (Control control in parent.Controls)
            {
                // A value control is taken and its children are not searched. Any other control,
                // such as a panel or group box, is searched in turn, and one with no children adds
                // nothing.
                if (control is CheckBox || control is RadioButton || control is NumericUpDown ||
                    control is TextBox || control is DateTimePicker || control is ComboBox)
                {
                    controls.Add(control);
                }
                else
                {
                    AddValueControls(control, controls);
                }
            }
        }

        private void SetProgressText(string text)
        {
            resultBar.Text = text;
            // Refresh repaints at once, so the text shows even while a long job keeps the UI
            // thread busy.
            resultBar.Refresh();
        }

        private void SetProgressSuccess()
        {
            resultBar.State = StatusProgressBar.BarState.Success;
        }

        private void SetProgressFail()
        {
            resultBar.State = StatusProgressBar.BarState.Fail;
        }

        private void SetProgressWarning()
        {
            resultBar.State = StatusProgressBar.BarState.Warning;
        }

        private bool ProgressBarIsFail()
        {
            return resultBar.State == StatusProgressBar.BarState.Fail;
        }

        /// <summary>
        /// READ, WRITE and PARSE lock the buttons that start another job; NONE unlocks them.
        /// </summary>
        private void controlSelection(controlState state)
        {
            // All six buttons change together; every state other than NONE disables them all.
            var free = state == controlState.NONE;
            foreach (var button in new[] { readButton, readNextButton, readPrevButton, writeButton, parseLogsButton, buttonPurgeLogs })
            {
                button.Enabled = free;
            }
        }

        private void SetRadioButtonsEnable(bool enable)
        {
            rbOpModeIR.Enabled = rbOpModeEthernetDock.Enabled = rbOpModeUsb.Enabled = enable;
        }

        private void SaveSettings()
        {
            // Save runs before the try, so a failing write of the config file does not stop it. An
            // exception from Save itself is not caught here.
            Settings.Default.Save();
            try
            {
                // The folder is created on the first save. Errors are only logged, so the form
                // still closes.
                Directory.CreateDirectory(Path.GetDirectoryName(AutoSettingsFile));
                Config.Config.GuiToConfigFile(AutoSettingsFile, GetAutoSettingsControls(), null);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: could not save settings: " + ex.Message);
            }
        }

        /// <summary>
        /// The IP at the start of a line, before a space or "~"; null when there is none.
        /// </summary>
        private IPAddress EthDockIpFromString(string line)
        {
            IPAddress ip;
            var first = (line ?? "").Split(' ', '~')[0].Trim();
            // The four-part check rejects forms that IPAddress.TryParse would accept, such as
            // "10.1" or IPv6 addresses.
            if (first.Split('.').Length == 4 && IPAddress.TryParse(first, out ip))
            {
                return ip;
            }
            return null;
        }

        private void writeButton_Click(object sender, EventArgs e)
        {
            Write();
        }

        private void logSelectAll_Click(object sender, EventArgs e)
        {
            LogTabSelectAllFiles(logSelectAll.Checked);
        }

        private void FenviVanForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Saving on every close keeps both stores in step with the last state of the UI.
            SaveSettings();
        }
    }
}
