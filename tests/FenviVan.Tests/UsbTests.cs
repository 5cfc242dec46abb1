/*
 * Exercises the form's USB mode against a fresh copy of the sample key folder. Read fills the
 * config tabs, firmware labels and log list from the key and copies checked logs to LogDest; Write
 * stores edited controls and firmware back onto the key; the purge button writes a day count to
 * logpurge.txt. Each test runs inside FormHelper's Run, points private fields at the copied key
 * with Set and invokes private methods by name with Call. The last two tests drive Config.Config
 * and Inventory directly, covering defaults, enable checkboxes, joined message lines and which
 * docking wins in the inventory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FenviVan.Logs;
using Xunit;
using static FenviVan.Tests.FormHelper;

namespace FenviVan.Tests
{
    /// <summary>
    /// USB mode: Read, Write and Purge on a copy of stubs/UsbKey, and the Config and Inventory rules.
    /// </summary>
    public class UsbTests
    {
        /// <summary>
        /// Walks up from the test binaries' folder to the first folder containing FenviVan.sln and
        /// returns it as the repository root.
        /// </summary>
        static string Repo()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "FenviVan.sln")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        /// <summary>
        /// A fresh copy of the sample key, set as the form's key; the log folder is a new folder.
        /// </summary>
        static string UseKey(FenviVanForm form)
        {
            var key = NewFolder("key");
            var sample = Path.Combine(Repo(), "stubs", "UsbKey");
            foreach (var file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                // The part after the sample path is kept, so subfolders such as config/SGC are
                // recreated under the new key.
                var target = key + file.Substring(sample.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Points the form at the copy, gives it an empty log destination and clears
            // InventoryFile.
            Set(form, "_usbPath", key);
            Set(form, "LogDest", NewFolder("logs"));
            Set(form, "InventoryFile", "");
            return key;
        }

        /// <summary>
        /// Short alias for Get, to keep the many control lookups readable.
        /// </summary>
        static T C<T>(FenviVanForm form, string name)
        {
            return Get<T>(form, name);
        }

        /// <summary>
        /// file may hold a subfolder with a forward slash, such as SGC/H2S.cfg.
        /// </summary>
        static string Cfg(string key, string file)
        {
            return File.ReadAllText(Path.Combine(key, "config", file));
        }

        [Fact]
        public void ReadShowsTheKeysConfigsFirmwareAndLogs()
        {
            Run(form =>
            {
                UseKey(form);
                Call(form, "Read", false);

                Assert.Equal("Successful.", C<Control>(form, "resultBar").Text);
                Assert.Equal(3m, C<NumericUpDown>(form, "numGasses").Value);
                // With three gases configured, the fourth gas combo stays at index 0.
                Assert.Equal(new[] { 1, 2, 4, 0 }, new[] { "gas0", "gas1", "gas2", "gas3" }.Select(g => C<ComboBox>(form, g).SelectedIndex));
                Assert.Equal(200m, C<NumericUpDown>(form, "gasConcentration1").Value);
                Assert.Equal(new[] { 1, 2, 3, 0 }, new[] { "displayH2s", "displayCo", "displayO2", "displaySo2" }.Select(d => C<ComboBox>(form, d).SelectedIndex));
                Assert.Equal(12.5m, C<NumericUpDown>(form, "lowAlarmH2s").Value);
                // The key stores the unit message as one setting; Read turns it into separate
                // TextBox lines.
                Assert.Equal(new[] { "ACME Mining", "Shift B" }, C<TextBox>(form, "userIdMgcUnit").Lines);
                Assert.Equal(1, C<ComboBox>(form, "twaMethodMgcH2s").SelectedIndex);
                Assert.Equal(0, C<ComboBox>(form, "twaMethodMgcPumpH2s").SelectedIndex);
                Assert.True(C<CheckBox>(form, "actLedMgc").Checked);
                Assert.Equal(10m, C<NumericUpDown>(form, "actLedMgcUnit").Value);
                Assert.False(C<CheckBox>(form, "actLedMgcPump").Checked);
                Assert.Equal("Pump 7", C<TextBox>(form, "userIdMgcPumpUnit").Text);
                Assert.Equal("TS12345678", C<TextBox>(form, "serialTextBox").Text);
                Assert.Equal("2.1.0", C<TextBox>(form, "versionTextBox").Text);
                Assert.EndsWith("dock-2.1.0.bin", C<Label>(form, "dockImagePathRemote").Text);
                Assert.EndsWith("simple-3.0.0.bin", C<Label>(form, "mgcSImagePathRemote").Text);
                // The label text starts with the image size in bytes.
                Assert.StartsWith("32 bytes", C<Label>(form, "sgcImageInfoRemote").Text);

                var list = C<ListView>(form, "listViewFiles");
                var all = C<CheckBox>(form, "logSelectAll");
                // Logs are listed by name without extension, the dock's ClipDock folder included.
                Assert.Equal(new[] { "ClipDock", "M123456789", "S123456789" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.True(all.Enabled);
                all.Checked = true;
                // Setting Checked from code does not raise Click, so the handler is called by hand
                // each time.
                Call(form, "logSelectAll_Click", all, EventArgs.Empty);
                Assert.Equal(3, list.CheckedItems.Count);
                all.Checked = false;
                Call(form, "logSelectAll_Click", all, EventArgs.Empty);
                Assert.Equal(0, list.CheckedItems.Count);
            });
        }

        [Fact]
        public void ReadCopiesCheckedLogsUpdatesInventoryAndEmptiesTheKey()
        {
            Run(form =>
            {
                var key = UseKey(form);
                var dest = C<string>(form, "LogDest");
                Call(form, "Read", false);
                var list = C<ListView>(form, "listViewFiles");
                foreach (ListViewItem item in list.Items)
                {
                    // Every log except S is checked, so only the checked ones are copied and
                    // removed.
                    item.Checked = item.Text != "S123456789";
                }
                Set(form, "InventoryFile", Path.Combine(dest, "Inventory2.csv"));
                // Clicks Save in each modal dialog while the menu item runs, which accepts
                // Inventory2.csv as the inventory file.
                var answer = AnswerDialogs(DialogResult.OK, dialog => dialog.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick());
                C<ToolStripMenuItem>(form, "setInventoryFilenameToolStripMenuItem").PerformClick();
                answer.Stop();
                // Reset in finally so later tests keep the default of not deleting.
                Setting("LogDeleteAfterDownload", true);
                try
                {
                    Call(form, "Read", false);
                }
                finally
                {
                    Setting("LogDeleteAfterDownload", false);
                }

                Assert.True(File.Exists(Path.Combine(dest, "M123456789.xlsx")));
                Assert.False(File.Exists(Path.Combine(dest, "S123456789.csv")));
                Assert.Contains("Cal Pass,CO,100", File.ReadAllText(Path.Combine(dest, "M123456789.csv")));
                Assert.False(File.Exists(Path.Combine(dest, "Inventory.csv")));
                var inventory = File.ReadAllLines(Path.Combine(dest, "Inventory2.csv"));
                // An inventory row is serial, type, last docked time, last result and dock serial.
                Assert.Contains("M123456789,MGC,2026-12-01 08:05:00,Cal Pass,TS12345678", inventory);
                Assert.Contains("S123456789,SGC,2026-12-02 09:00:00,Bump Fail,TS12345678", inventory);

                // With deletion on, the copied M log leaves the key, while the dock log is emptied
                // to zero bytes instead of deleted.
                Assert.False(File.Exists(Path.Combine(key, "logs", "M123456789.csv")));
                Assert.Equal(0, new FileInfo(Path.Combine(key, "logs", "ClipDock", "ClipDock.csv")).Length);
                // The unchecked S log stays on the key, and the refreshed list starts with nothing
                // checked.
                Assert.Equal(new[] { "ClipDock", "S123456789" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal(0, list.CheckedItems.Count);
            });
        }

        [Fact]
        public void WriteStoresEditedControlsAndFirmwareOnTheKey()
        {
            Run(form =>
            {
                var key = UseKey(form);
                Call(form, "Read", false);
                var image = Path.Combine(NewFolder("fw"), "sgc-1.5.0.bin");
                File.WriteAllText(image, "new image");
                C<TextBox>(form, "sgcImagePath").Text = image;
                // A missing path makes the MGC image invalid, and nothing is copied for it.
                C<TextBox>(form, "mgcImagePath").Text = "/no/such/mgc.bin";
                C<NumericUpDown>(form, "numGasses").Value = 2;
                C<ComboBox>(form, "displayH2s").SelectedIndex = 2;
                C<NumericUpDown>(form, "lowAlarmCo").Value = 40;
                C<CheckBox>(form, "actLedMgc").Checked = false;
                C<TextBox>(form, "userIdMgcUnit").Lines = new[] { "Line one", "Line two" };
                C<ComboBox>(form, "twaMethodMgcPumpH2s").SelectedIndex = 1;
                Call(form, "Write", false);

                Assert.Equal("Successful.", C<Control>(form, "resultBar").Text);
                Assert.Contains("numGasses=2", Cfg(key, "ClipDock/ClipDock.cfg"));
                // Display index 2 for H2S is stored as two settings: showSensorReadingsH2s=0 and
                // hideClockH2s=1.
                Assert.Contains("showSensorReadingsH2s=0", Cfg(key, "SGC/H2S.cfg"));
                Assert.Contains("hideClockH2s=1", Cfg(key, "SGC/H2S.cfg"));
                Assert.Contains("lowAlarmCo=40", Cfg(key, "SGC/CO.cfg"));
                Assert.Contains("userIdMgcUnit=Line one|Line two", Cfg(key, "MGC/mgc.cfg"));
                // With actLedMgc unchecked, its value setting is left out of the file.
                Assert.DoesNotContain("actLedMgcUnit", Cfg(key, "MGC/mgc.cfg"));
                // The pump tab's H2S control is stored under the key twaMethodMgcPumpUnit.
                Assert.Contains("twaMethodMgcPumpUnit=1", Cfg(key, "MgcPump/mgcPump.cfg"));
                // After the write, the SGC firmware folder holds only the new image.
                Assert.Equal(new[] { "sgc-1.5.0.bin" }, Directory.GetFiles(Path.Combine(key, "firmware", "SGC")).Select(Path.GetFileName));
                Assert.Empty(Directory.GetFiles(Path.Combine(key, "firmware", "MGC")));
                Assert.Equal("Invalid firmware image", C<Label>(form, "mgcImageInfo").Text);
                // 9 bytes is the length of "new image".
                Assert.StartsWith("9 bytes", C<Label>(form, "sgcImageInfo").Text);

                // Changing controls before the Read proves that the values below come back from
                // the key, not from the form.
                C<ComboBox>(form, "displayH2s").SelectedIndex = 0;
                C<TextBox>(form, "userIdMgcUnit").Text = "";
                Call(form, "Read", false);
                Assert.Equal(2m, C<NumericUpDown>(form, "numGasses").Value);
                // With two gases, the third gas combo is reset to index 0.
                Assert.Equal(0, C<ComboBox>(form, "gas2").SelectedIndex);
                Assert.Equal(2, C<ComboBox>(form, "displayH2s").SelectedIndex);
                Assert.Equal(40m, C<NumericUpDown>(form, "lowAlarmCo").Value);
                Assert.False(C<CheckBox>(form, "actLedMgc").Checked);
                Assert.Equal(new[] { "Line one", "Line two" }, C<TextBox>(form, "userIdMgcUnit").Lines);
                Assert.Equal(1, C<ComboBox>(form, "twaMethodMgcPumpH2s").SelectedIndex);
                Assert.EndsWith("sgc-1.5.0.bin", C<Label>(form, "sgcImagePathRemote").Text);
                Assert.Equal("", C<Label>(form, "mgcImagePathRemote").Text);

                // A config that cannot be written to the key (a link into a missing folder) fails the write.
                foreach (var file in new[] { "ClipDock/ClipDock.cfg", "SGC/CO.cfg", "MGC/mgc.cfg" })
                {
                    var target = Path.Combine(key, "config", file);
                    File.Delete(target);
                    // ln -s leaves a link whose target folder does not exist, so writing through
                    // it fails; the link is deleted after each round.
                    Process.Start(new ProcessStartInfo("ln", "-s /no/such/folder/x " + target) { UseShellExecute = false }).WaitForExit();
                    Call(form, "Write", false);
                    Assert.Equal("Error writing to disk.", C<Control>(form, "resultBar").Text);
                    File.Delete(target);
                }
            });
        }

        [Fact]
        public void PurgeWritesTheDaysToTheKeyAndWarnsOfAllForZero()
        {
            Run(form =>
            {
                var key = UseKey(form);
                var purge = Path.Combine(key, "logpurge.txt");
                var warnings = new List<string>();
                var answer = DialogResult.Yes;
                // The timer runs on the UI thread while the handler shows its modal dialogs; every
                // 200 ms it records the string fields of each open modal form as warning text and
                // closes it with answer.
                var timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        warnings.Add(string.Join(" ", open.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                            .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(open))));
                        open.DialogResult = answer;
                    }
                };
                timer.Start();
                C<NumericUpDown>(form, "purgeDays").Value = 30;
                Call(form, "buttonPurgeLogs_Click", null, EventArgs.Empty);
                // Yes to the warning writes the day count, padded with spaces, followed by a
                // newline.
                Assert.Equal("30   " + Environment.NewLine, File.ReadAllText(purge));
                Assert.DoesNotContain("ALL", warnings.Last());

                // No to the warning for 0 days leaves the earlier value of 30 in the file.
                answer = DialogResult.No;
                C<NumericUpDown>(form, "purgeDays").Value = 0;
                Call(form, "buttonPurgeLogs_Click", null, EventArgs.Empty);
                timer.Stop();
                Assert.Contains("ALL Log files", warnings.Last());
                Assert.StartsWith("30", File.ReadAllText(purge));
            });
        }

        [Fact]
        public void ReadReportsAMissingKeyAndMissingMgcConfigs()
        {
            Run(form =>
            {
                var bar = C<Control>(form, "resultBar");

                // A key path that does not exist makes Read report it and switch the form to IR
                // mode.
                Set(form, "_usbPath", Path.Combine(NewFolder(), "gone"));
                Call(form, "Read", false);
                Assert.Equal("USB flash drive not found.", bar.Text);
                Assert.True(C<RadioButton>(form, "rbOpModeIR").Checked);

                C<RadioButton>(form, "rbOpModeUsb").Checked = true;
                var key = UseKey(form);
                // Without the MGC and MgcSimple config folders, Read reports missing configs and
                // resets those tabs to defaults: empty message, 5, unchecked. The pump tab and the
                // gas count are still read from the key.
                Directory.Delete(Path.Combine(key, "config", "MGC"), true);
                Directory.Delete(Path.Combine(key, "config", "MgcSimple"), true);
                C<TextBox>(form, "userIdMgcUnit").Text = "old";
                C<NumericUpDown>(form, "actLedMgcSUnit").Value = 40;
                Call(form, "Read", false);
                Assert.Equal("Config file(s) not found.", bar.Text);
                Assert.Equal("", C<TextBox>(form, "userIdMgcUnit").Text);
                Assert.Equal(5m, C<NumericUpDown>(form, "actLedMgcSUnit").Value);
                Assert.False(C<CheckBox>(form, "actLedMgcS").Checked);
                Assert.Equal("Pump 7", C<TextBox>(form, "userIdMgcPumpUnit").Text);
                Assert.Equal(3m, C<NumericUpDown>(form, "numGasses").Value);
            });
        }

        [Fact]
        public void ConfigTakesDefaultsLeavesUncheckedEnablesOutAndKeepsMessageLines()
        {
            Run(form =>
            {
                var page = C<TabPage>(form, "tabPageMgc");
                // The value controls of the MGC tab and the checkboxes that enable them, as passed
                // to both Config calls.
                var controls = (List<Control>)Call(form, "GetMgcIniControls", page);
                var enables = (List<CheckBox>)Call(form, "GetMgcIniControlEnables", page);
                var defaults = C<Dictionary<string, string>>(form, "defaults");
                var file = Path.Combine(NewFolder(), "mgc.cfg");
                var message = C<TextBox>(form, "userIdMgcUnit");

                C<CheckBox>(form, "actLedMgc").Checked = false;
                C<NumericUpDown>(form, "actLedMgcUnit").Value = 9;
                message.Lines = new[] { "First", "Second", "Third" };
                // With actLedMgc off, only the TWA method and the message are written, the three
                // lines joined with |.
                Config.Config.GuiToConfigFile(file, controls, enables);
                Assert.Equal(new[] { "twaMethodMgcUnit=0", "userIdMgcUnit=First|Second|Third" }, File.ReadAllLines(file));

                message.Text = "";
                Config.Config.ConfigFileToGui(file, controls, enables, defaults);
                // The lines are checked only after MgcUserMsgCombine has run on the message box.
                Call(form, "MgcUserMsgCombine", message);
                Assert.Equal(new[] { "First", "Second", "Third" }, message.Lines);
                // A key missing from the file takes its value from defaults and leaves its enable
                // box unchecked.
                Assert.Equal(5m, C<NumericUpDown>(form, "actLedMgcUnit").Value);
                Assert.False(C<CheckBox>(form, "actLedMgc").Checked);

                // A file holding only actLedMgcUnit checks its enable box, sets 7 and empties the
                // message, which the file lacks.
                File.WriteAllLines(file, new[] { "actLedMgcUnit=7" });
                Config.Config.ConfigFileToGui(file, controls, enables, defaults);
                Assert.True(C<CheckBox>(form, "actLedMgc").Checked);
                Assert.Equal(7m, C<NumericUpDown>(form, "actLedMgcUnit").Value);
                Assert.Equal("", message.Text);
            });
        }

        [Fact]
        public void InventoryUpdatesAnExistingRowOnlyFromANewerDocking()
        {
            var file = Path.Combine(NewFolder(), "Inventory.csv");
            // S was docked before the docking in the sample dock log, and M after it.
            File.WriteAllLines(file, new[]
            {
                "Serial,Type,Last docked,Last result,Dock serial",
                "S123456789,SGC,2026-11-01 08:00:00,Bump Pass,TS00000001",
                "M123456789,MGC,2027-01-01 08:00:00,Cal Fail,TS00000001",
            });
            var inventory = new Inventory(file);
            // The sample log's newer docking replaces S's row, dock serial included, while M keeps
            // its later row.
            inventory.ParseTsSgcLogFile(Path.Combine(Repo(), "stubs", "UsbKey", "logs", "ClipDock", "ClipDock.csv"));
            inventory.SaveToFile(file);
            Assert.Equal(new[]
            {
                "Serial,Type,Last docked,Last result,Dock serial",
                "S123456789,SGC,2026-12-02 09:00:00,Bump Fail,TS12345678",
                "M123456789,MGC,2027-01-01 08:00:00,Cal Fail,TS00000001",
            }, File.ReadAllLines(file));
            // A missing file yields two empty strings instead of a serial and a version.
            Assert.Equal(new[] { "", "" }, Inventory.DockSerialVersionFromFile(file + ".missing"));
        }
    }
}
