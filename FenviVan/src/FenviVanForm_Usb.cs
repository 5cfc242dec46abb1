/*
 * Gathers the form's config controls, writes them to .cfg files in the temp folder and sends them
 * to the dock or the USB key, reads and lists logs, and turns downloaded logs into spreadsheets.
 * Write runs WriteConfigFilesToTemp first, which moves each SGC display combo into its two hidden
 * check boxes before the controls are collected, and then hands the temp files to WriteDockFiles
 * or WriteUsbConfigFiles. The same control lists feed InitDefaults, so any control added to the
 * Get...IniControls methods is both saved and given a default. FileListingUpdate fills LogFiles
 * and the list view from either a dock listing or FileListingReadUsbDisk.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Xl = DocumentFormat.OpenXml.Spreadsheet;
using FenviVan.Validate;
using TS_SGC;

namespace FenviVan
{
    public partial class FenviVanForm
    {
        /// <summary>
        /// Keeps the start-up value of every config control (dock, SGC, all MGC pages), which a
        /// key missing from a config file takes when read.
        /// </summary>
        private void InitDefaults()
        {
            // The dock list is a new List on each call, so adding the SGC and MGC controls to it
            // leaves no shared list changed.
            var controls = GetDockIniControls();
            foreach (var gas in _sgcGasTypes)
            {
                controls.AddRange(GetSgcIniControls(gas));
            }
            // All three MGC pages are read here even if a page is not among the report tabs, so
            // each has defaults.
            foreach (var page in new[] { tabPageMgc, tabPageMgcPump, tabPageMgcS })
            {
                controls.AddRange(GetMgcIniControls(page));
            }
            // The dictionary comes from the controls as they stand now, so this must run before
            // any config file has changed them.
            defaults = Config.Config.GuiToDictionary(controls);
        }

        private List<Control> GetDockIniControls()
        {
            // The order is the gas count first, then each gas option's gas and concentration
            // control.
            var controls = new List<Control> { numGasses };
            foreach (var gasOption in _gasOptions)
            {
                controls.Add(gasOption.Gas);
                controls.Add(gasOption.Concentration);
            }
            return controls;
        }

        /// <summary>
        /// The value controls of a gas's SGC panel, less its display combo (the hidden check
        /// boxes carry the display mode).
        /// </summary>
        private List<Control> GetSgcIniControls(string gas)
        {
            var controls = new List<Control>();
            AddValueControls(SgcPanel(gas), controls);
            var display = SgcControl(gas, "display");
            // The display combo is left out; WriteConfigFilesToTemp copies its index into the
            // showSensorReadings and hideClock boxes instead.
            return controls.FindAll(c => c != display);
        }

        /// <summary>
        /// The panel of a gas: "CO" gives "sgcPanelCo".
        /// </summary>
        private Control SgcPanel(string gas)
        {
            return FormUtils.GetControlByName(sgcOptions, "sgcPanel" + gas.Substring(0, 1) + gas.Substring(1).ToLower());
        }

        private Control SgcControl(string gas, string name)
        {
            // The control name is the given name with the gas suffix: "display" and "CO" give
            // "displayCo", searched for inside that gas's panel.
            return FormUtils.GetControlByName(SgcPanel(gas), name + gas.Substring(0, 1) + gas.Substring(1).ToLower());
        }

        private List<Control> GetMgcIniControls(TabPage page)
        {
            var controls = new List<Control>();
            AddValueControls(page, controls);
            // Only controls whose names end in "Unit" are kept, so other value controls on an MGC
            // page are neither saved nor given defaults.
            return controls.FindAll(c => c.Name.EndsWith("Unit"));
        }

        private List<CheckBox> GetMgcIniControlEnables(TabPage page)
        {
            // Passes 4, the length of the "Unit" suffix every control from GetMgcIniControls ends
            // with.
            return FormUtils.GetControlEnables(GetMgcIniControls(page), "Unit".Length);
        }

        /// <summary>
        /// Turns a text read from a config file, its lines joined by "|", back into lines.
        /// </summary>
        private void MgcUserMsgCombine(TextBox box)
        {
            if (box.Text.Contains("|"))
            {
                // Each "|" starts a new line: "a|b" gives the two lines "a" and "b".
                box.Lines = box.Text.Split('|');
            }
        }

        private int DisplayComboBoxFromCheckBoxes(bool showReadings, bool hideClock)
        {
            // Bit 0 is showReadings and bit 1 is hideClock, e.g. true and true give index 3;
            // WriteConfigFilesToTemp splits an index back with mode & 1 and mode & 2.
            return (showReadings ? 1 : 0) + (hideClock ? 2 : 0);
        }

        /// <summary>
        /// Full local paths of all files below the key's logs folder; none without a key.
        /// </summary>
        private List<string> FileListingReadUsbDisk()
        {
            // The ?? keeps Path.Combine from throwing on a null key path; the check below then
            // returns an empty list.
            var logs = Path.Combine(_usbPath ?? "", "logs");
            if (string.IsNullOrEmpty(_usbPath) || !Directory.Exists(logs))
            {
                return new List<string>();
            }
            // Files in subfolders are included, and ordinal sorting puts them in character-code
            // order whatever the culture.
            return Directory.GetFiles(logs, "*.*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Shows the given log names (dock names or USB paths) in the log list, unchecked.
        /// </summary>
        private void FileListingUpdate(List<string> fileNames)
        {
            // The serial is the file name less its extension, so a path ending "logs/12345.csv" is
            // listed as serial 12345.
            LogFiles = fileNames.Select(name => new LogListEntry { Serial = Path.GetFileNameWithoutExtension(name), FileName = name }).ToList();
            listViewFiles.Items.Clear();
            foreach (var entry in LogFiles)
            {
                listViewFiles.Items.Add(new ListViewItem(new[] { entry.Serial, entry.FileName }));
            }
            // The select-all box starts unticked each time and stays disabled when the list is
            // empty.
            logSelectAll.Checked = false;
            logSelectAll.Enabled = LogFiles.Count > 0;
        }

        /// <summary>
        /// Shows size and date of a valid image in info; an invalid one is marked in red.
        /// </summary>
        private bool ValidateFirmwareImage(string file, Control path, Label info)
        {
            var valid = FirmwareImage.IsValid(file);
            // The path box and the info label share one colour, so both turn red together on an
            // invalid image.
            path.ForeColor = info.ForeColor = valid ? SystemColors.ControlText : Color.Red;
            if (valid)
            {
                var image = new FileInfo(file);
                // Invariant culture gives the same date text on every machine, e.g. "2048 bytes, "
                // then the date as yyyy-MM-dd HH:mm.
                info.Text = image.Length + " bytes, " + image.LastWriteTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            }
            else
            {
                info.Text = "Invalid firmware image";
            }
            return valid;
        }

        private Label FwImageLabel(TextBox imagePath)
        {
            // The info label is found by name across the whole form: "dockImagePathRemote" gives
            // "dockImageInfoRemote".
            return (Label)FormUtils.GetControlByName(this, imagePath.Name.Replace("ImagePath", "ImageInfo"));
        }

        /// <summary>
        /// Writes the config controls to their .cfg files in the temp folder (unless fwOnly),
        /// then to the dock or the USB key with the firmware images.
        /// </summary>
        private void Write(bool fwOnly = false)
        {
            SetProgressText("");
            if (!fwOnly)
            {
                try
                {
                    WriteConfigFilesToTemp();
                }
                catch (Exception ex)
                {
                    resultBar.Value = 100;
                    SetProgressFail();
                    SetProgressText(Properties.Resources.FenviVanForm_WriteUsbConfigFiles_Error_writing_to_disk + "\r\n" + ex.Message);
                    // When the temp files could not be written, nothing is sent, since the dock or
                    // key would get stale or missing files.
                    return;
                }
            }
            // IR and Ethernet both go through the dock connection; any other mode writes to the
            // USB key.
            if (rbOpModeIR.Checked || rbOpModeEthernetDock.Checked)
            {
                WriteDockFiles(fwOnly);
            }
            else
            {
                WriteUsbConfigFiles();
            }
        }

        private void WriteConfigFilesToTemp()
        {
            var path = Path.GetTempPath() + "\\";
            Config.Config.GuiToConfigFile(path + _dockFileName + ".cfg", GetDockIniControls(), null);
            foreach (var gas in _sgcGasTypes)
            {
                // The combo index must reach the hidden check boxes before GetSgcIniControls
                // collects them, as the combo itself is not saved.
                var mode = ((ComboBox)SgcControl(gas, "display")).SelectedIndex;
                ((CheckBox)SgcControl(gas, "showSensorReadings")).Checked = (mode & 1) != 0;
                ((CheckBox)SgcControl(gas, "hideClock")).Checked = (mode & 2) != 0;
                var controls = GetSgcIniControls(gas);
                // The enables use the gas name's length as the suffix, e.g. 2 for "CO".
                Config.Config.GuiToConfigFile(path + gas + ".cfg", controls, FormUtils.GetControlEnables(controls, gas.Length));
            }
            var pages = new[] { tabPageMgc, tabPageMgcPump, tabPageMgcS };
            var files = new[] { "mgc.cfg", "mgcPump.cfg", "mgcSimple.cfg" };
            var twaCombos = new[] { twaMethodMgcH2s, twaMethodMgcPumpH2s, twaMethodMgcSH2s };
            var twaUnits = new[] { twaMethodMgcUnit, twaMethodMgcPumpUnit, twaMethodMgcSUnit };
            for (int i = 0; i < pages.Length; i++)
            {
                // An MGC page absent from the report tabs writes no file, matching the list
                // WriteDockFiles sends.
                if (reportTab.TabPages.Contains(pages[i]))
                {
                    // The hidden unit box is ticked only when the combo index is 1, so index 0 or
                    // none leaves it unticked.
                    twaUnits[i].Checked = twaCombos[i].SelectedIndex == 1;
                    Config.Config.GuiToConfigFile(path + files[i], GetMgcIniControls(pages[i]), GetMgcIniControlEnables(pages[i]));
                }
            }
        }

        /// <summary>
        /// Each downloaded M, P or D log (.csv) gets an .xlsx beside it with the same rows.
        /// </summary>
        private void ConvertLogFiles(List<string> localFiles)
        {
            foreach (var file in localFiles ?? new List<string>())
            {
                var name = Path.GetFileName(file);
                // Only files whose name starts with M, P or D and ends in ".csv" are converted;
                // any other file or a missing one is passed over.
                if (name.Length == 0 || "MPD".IndexOf(name[0]) < 0 || !name.EndsWith(".csv") || !File.Exists(file))
                {
                    continue;
                }
                try
                {
                    using (var doc = SpreadsheetDocument.Create(Path.ChangeExtension(file, ".xlsx"), SpreadsheetDocumentType.Workbook))
                    {
                        var book = doc.AddWorkbookPart();
                        var sheet = book.AddNewPart<WorksheetPart>();
                        var data = new Xl.SheetData();
                        foreach (var line in File.ReadAllLines(file))
                        {
                            var row = new Xl.Row();
                            // Fields are split on every comma and trimmed, and each becomes a text
                            // cell, so numbers land as text in the sheet.
                            foreach (var field in line.Split(','))
                            {
                                row.Append(new Xl.Cell { DataType = Xl.CellValues.InlineString, InlineString = new Xl.InlineString(new Xl.Text(field.Trim())) });
                            }
                            data.Append(row);
                        }
                        sheet.Worksheet = new Xl.Worksheet(data);
                        // The workbook has one sheet, "Log", with SheetId 1, linked to the
                        // worksheet part by its relationship id.
                        book.Workbook = new Xl.Workbook(new Xl.Sheets(new Xl.Sheet { Id = book.GetIdOfPart(sheet), SheetId = 1, Name = "Log" }));
                    }
                }
                catch (Exception ex)
                {
                    // A failed file only raises a warning and the loop goes on with the next one.
                    SetProgressWarning();
                    Console.WriteLine("ERROR: could not convert " + file + ": " + ex.Message);
                }
            }
        }

        private void SetInventoryFileName()
        {
            // Choosing an existing file asks no overwrite question; a cancelled dialog leaves the
            // inventory file as it was.
            using (var dialog = new SaveFileDialog { Filter = "CSV files (*.csv)|*.csv", FileName = InventoryFile, OverwritePrompt = false })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    SetInventoryFile(dialog.FileName);
                }
            }
        }
    }
}
