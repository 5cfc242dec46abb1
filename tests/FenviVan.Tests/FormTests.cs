/*
 * Checks form behaviour that needs no dock: the tab set, the About box, console capture, menu
 * dialogs, saved settings, date format radios, LED unit fields, gas ranges and the poll list. Each
 * test gets a fresh form from FormHelper.Run and reaches private controls and methods by name
 * through reflection. Modal dialogs are closed by AnswerDialogs timers, which tick on the UI
 * thread while the call that opened the dialog blocks. The timer is stopped once that call
 * returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FenviVan.Tests
{
    public class FormTests
    {
        [Fact]
        public void WindowHasEveryTabAndAboutShowsNameAndVersion()
        {
            FormHelper.Run(form =>
            {
                var pages = FormHelper.Get<TabControl>(form, "reportTab").TabPages.Cast<TabPage>().Select(p => p.Name).ToList();
                // Subset allows the form to have tabs beyond the listed ones.
                Assert.Subset(new[] { "tabPageDock", "tabPageSgc", "tabPageMgc", "tabPageMgcPump", "tabPageMgcS", "tabPageLogs", "tabPageReport", "tabCalCert", "tabPageAuto", "tabPageWeb", "tabPageEmail", "tabConsole" }.ToHashSet(), pages.ToHashSet());
                string shown = null;
                // Records the About dialog's title and the text of each control before closing it
                // with OK, so name and version can be checked afterwards.
                var timer = FormHelper.AnswerDialogs(DialogResult.OK, about => shown = about.Text + " " + string.Join(" ", about.Controls.Cast<Control>().Select(c => c.Text)));
                FormHelper.Call(form, "AboutButton_Click", form, EventArgs.Empty);
                timer.Stop();
                Assert.Contains("FenviVan", shown);
                Assert.Contains(typeof(FenviVanForm).Assembly.GetName().Version.ToString(), shown);
            });
        }

        [Fact]
        public void ConsoleCaptureSendsOutputToTheBoxAndBack()
        {
            FormHelper.Run(form =>
            {
                var capture = FormHelper.Get<CheckBox>(form, "CaptureConsoleOutput");
                var box = FormHelper.Get<TextBox>(form, "tabConsoleTextBox");
                // Keeps the writer in place before capture, so the test can check that unchecking
                // restores that same object.
                var before = Console.Out;
                capture.Checked = true;
                Console.WriteLine("into the box");
                // The check follows the write directly, so captured output must reach the box
                // without pumping messages.
                Assert.Contains("into the box", box.Text);
                capture.Checked = false;
                Assert.Same(before, Console.Out);
                Console.WriteLine("not into the box");
                Assert.DoesNotContain("not into the box", box.Text);
                FormHelper.Call(form, "tabConsoleClearClick", form, EventArgs.Empty);
                Assert.Equal("", box.Text);
            });
        }

        [Fact]
        public void MenuItemsOpenTheirDialogsAndTheLogFolderSurvivesARestart()
        {
            var folder = FormHelper.NewFolder("logs");
            FormHelper.Run(form =>
            {
                foreach (var item in new[] { "localCopyToolStripMenuItem", "setInventoryFilenameToolStripMenuItem" })
                {
                    var seen = false;
                    // Cancels whatever modal dialog the menu item opens; seen proves that a dialog
                    // opened at all.
                    var timer = FormHelper.AnswerDialogs(DialogResult.Cancel, dialog => seen = true);
                    FormHelper.Get<ToolStripMenuItem>(form, item).PerformClick();
                    timer.Stop();
                    Assert.True(seen, item);
                }
                FormHelper.Set(form, "LogDest", folder);
                // Saving and then reloading in a second form stands for a restart: the new form
                // must read LogDest back from the saved settings.
                FormHelper.Call(form, "SaveSettings");
            });
            FormHelper.ReloadSettings();
            FormHelper.Run(form => Assert.Equal(folder, FormHelper.Get<string>(form, "LogDest")));
        }

        [Fact]
        public void DateRadiosSwitchTheFormatAndLedBoxesEnableTheirUnits()
        {
            FormHelper.Run(form =>
            {
                FormHelper.Get<RadioButton>(form, "rbDDMMYYYY").Checked = true;
                // The radios change the static epochTime.dateTimeFormat.
                Assert.Equal("dd/MM/yyyy HH:mm:ss", epochTime.dateTimeFormat);
                FormHelper.Get<RadioButton>(form, "rbYYYYMMDD").Checked = true;
                Assert.Equal("yyyy/MM/dd HH:mm:ss", epochTime.dateTimeFormat);
                foreach (var suffix in new[] { "Mgc", "MgcPump", "MgcS" })
                {
                    // Each LED checkbox enables or disables the unit field with the same name plus
                    // "Unit", for the three suffixes.
                    var unit = FormHelper.Get<NumericUpDown>(form, "actLed" + suffix + "Unit");
                    FormHelper.Get<CheckBox>(form, "actLed" + suffix).Checked = true;
                    Assert.True(unit.Enabled, suffix);
                    FormHelper.Get<CheckBox>(form, "actLed" + suffix).Checked = false;
                    Assert.False(unit.Enabled, suffix);
                }
            });
        }

        [Fact]
        public void GasChoiceSetsTheConcentrationRangeAndNoneDisablesIt()
        {
            FormHelper.Run(form =>
            {
                var gas = FormHelper.Get<ComboBox>(form, "gas2");
                var concentration = FormHelper.Get<NumericUpDown>(form, "gasConcentration2");
                gas.SelectedItem = "CO";
                // Choosing a gas sets the limits and a default: CO gives 10 to 300 with 100, and
                // O2 gives 0 to 30 with 18.
                Assert.Equal(new[] { 10m, 300m, 100m }, new[] { concentration.Minimum, concentration.Maximum, concentration.Value });
                gas.SelectedItem = "O2";
                Assert.Equal(new[] { 0m, 30m, 18m }, new[] { concentration.Minimum, concentration.Maximum, concentration.Value });
                Assert.True(concentration.Enabled);
                gas.SelectedItem = "None";
                Assert.False(concentration.Enabled);
            });
        }

        [Fact]
        public void AddAndRemoveKeepThePollListAndTheComboInStep()
        {
            FormHelper.Run(form =>
            {
                var combo = FormHelper.Get<ComboBox>(form, "cbEthernetIPSelection");
                var poll = FormHelper.Get<TextBox>(form, "autoDockPollSelection");
                var add = FormHelper.Get<Button>(form, "ethAddButton");
                var remove = FormHelper.Get<Button>(form, "ethRemoveButton");
                // The poll list is cleared first because its saved text can carry over from
                // earlier tests.
                poll.Text = "";
                combo.Text = "not an ip";
                // The button state is recomputed by calling the update method directly after the
                // combo text is set.
                FormHelper.Call(form, "cbEthernetIPSelection_ButtonUpdate");
                Assert.False(add.Enabled || remove.Enabled);

                combo.Text = "127.0.0.9";
                FormHelper.Call(form, "cbEthernetIPSelection_ButtonUpdate");
                Assert.True(add.Enabled);
                add.PerformClick();
                Assert.Equal("127.0.0.9", poll.Text);
                Assert.Contains("127.0.0.9", combo.Items.Cast<object>().Select(i => i.ToString()));
                // Once the address is in the poll list, Add is disabled and Remove is enabled.
                Assert.False(add.Enabled);
                Assert.True(remove.Enabled);

                remove.PerformClick();
                Assert.Equal("", poll.Text);
                Assert.DoesNotContain("127.0.0.9", combo.Items.Cast<object>().Select(i => i.ToString()));

                // Typing into the poll text box alone puts the entry into the combo, so the combo
                // follows the box's text.
                poll.Text = "127.0.0.7 dock seven";
                Assert.Contains("127.0.0.7 dock seven", combo.Items.Cast<object>().Select(i => i.ToString()));
            });
        }
    }
}
