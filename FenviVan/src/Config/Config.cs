using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace FenviVan.Config
{
    /// <summary>
    /// Reads and writes configuration files: one "key=value" a line, the key being the control's
    /// Name. CheckBox and RadioButton 1/0, NumericUpDown an invariant decimal, ComboBox its
    /// SelectedIndex, DateTimePicker HH:mm, TextBox its text (the lines of a multi-line box joined
    /// with "|").
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Sets each control from the file. A key missing from the file (or a missing file) takes
        /// its value from defaults when defaults is given. An enable is checked when its control's
        /// key is in the file and cleared when not.
        /// </summary>
        public static void ConfigFileToGui(string file, List<Control> controls, List<CheckBox> enables, Dictionary<string, string> defaults)
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(file))
            {
                foreach (var line in File.ReadAllLines(file))
                {
                    var split = line.IndexOf('=');
                    if (split > 0)
                    {
                        values[line.Substring(0, split).Trim()] = line.Substring(split + 1);
                    }
                }
            }
            for (int i = 0; i < controls.Count; i++)
            {
                string value;
                var present = values.TryGetValue(controls[i].Name, out value);
                if (enables != null && enables[i] != null)
                {
                    enables[i].Checked = present;
                }
                if (present || (defaults != null && defaults.TryGetValue(controls[i].Name, out value)))
                {
                    SetValue(controls[i], value);
                }
            }
        }

        /// <summary>
        /// Writes the key of every control whose enable is checked or that has no enable.
        /// </summary>
        public static void GuiToConfigFile(string file, List<Control> controls, List<CheckBox> enables)
        {
            var lines = new List<string>();
            for (int i = 0; i < controls.Count; i++)
            {
                if (enables == null || enables[i] == null || enables[i].Checked)
                {
                    lines.Add(controls[i].Name + "=" + GetValue(controls[i]));
                }
            }
            File.WriteAllLines(file, lines);
        }

        /// <summary>
        /// Name to value of every control, in the file's value format.
        /// </summary>
        public static Dictionary<string, string> GuiToDictionary(List<Control> controls)
        {
            var values = new Dictionary<string, string>();
            foreach (var control in controls)
            {
                values[control.Name] = GetValue(control);
            }
            return values;
        }

        private static string GetValue(Control control)
        {
            if (control is CheckBox)
            {
                return ((CheckBox)control).Checked ? "1" : "0";
            }
            if (control is RadioButton)
            {
                return ((RadioButton)control).Checked ? "1" : "0";
            }
            if (control is NumericUpDown)
            {
                return ((NumericUpDown)control).Value.ToString(CultureInfo.InvariantCulture);
            }
            if (control is ComboBox)
            {
                return ((ComboBox)control).SelectedIndex.ToString(CultureInfo.InvariantCulture);
            }
            if (control is DateTimePicker)
            {
                return ((DateTimePicker)control).Value.ToString("HH:mm", CultureInfo.InvariantCulture);
            }
            var box = control as TextBox;
            return (box != null && box.Multiline) ? string.Join("|", box.Lines) : control.Text;
        }

        private static void SetValue(Control control, string value)
        {
            if (control is CheckBox)
            {
                ((CheckBox)control).Checked = value.Trim() == "1";
            }
            else if (control is RadioButton)
            {
                ((RadioButton)control).Checked = value.Trim() == "1";
            }
            else if (control is NumericUpDown)
            {
                var box = (NumericUpDown)control;
                decimal number;
                if (decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    box.Value = Math.Min(box.Maximum, Math.Max(box.Minimum, number));
                }
            }
            else if (control is ComboBox)
            {
                var combo = (ComboBox)control;
                int index;
                if (int.TryParse(value, out index) && index >= -1 && index < combo.Items.Count)
                {
                    combo.SelectedIndex = index;
                }
            }
            else if (control is DateTimePicker)
            {
                var picker = (DateTimePicker)control;
                DateTime time;
                if (DateTime.TryParseExact(value.Trim(), "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                {
                    picker.Value = picker.Value.Date + time.TimeOfDay;
                }
            }
            else
            {
                control.Text = value;
            }
        }
    }
}
