/*
 * Ties a gas-type combo box to a concentration spinner so each gas gets its own range, step,
 * decimal places and default value. The constructor applies the current selection and then
 * subscribes to selection changes, so later picks redo the same update. WidenControlLimits stops
 * that link and opens a fixed 0 to 300 range. ResetLimits restores per-gas limits and
 * re-subscribes.
 */
using System;
using IrCom;

namespace FenviVan
{
    public class GctGasOption
    {
        public System.Windows.Forms.ComboBox Gas { get; set; }
        public System.Windows.Forms.NumericUpDown Concentration { get; set; }

        /// <summary>
        /// GasTypeUpdate runs before the subscription, so the initial selection is applied directly
        /// and not through the event.
        /// </summary>
        public GctGasOption(System.Windows.Forms.ComboBox gas, System.Windows.Forms.NumericUpDown conc)
        {
            Gas = gas;
            Concentration = conc;
            GasTypeUpdate();
            Gas.SelectedIndexChanged += GasTypeChanged;
        }

        public void GasTypeChanged(object sender, EventArgs e)
        {
            GasTypeUpdate();
        }

        /// <summary>
        /// Unsubscribing here means later gas changes keep this wide range and the current value
        /// until ResetLimits runs.
        /// </summary>
        public void WidenControlLimits()
        {
            Concentration.Minimum = 0;
            Concentration.Maximum = 300;
            Gas.SelectedIndexChanged -= GasTypeChanged;
        }

        /// <summary>
        /// Precondition: SelectedItem must not be null, or ToString throws; GasTypeUpdate checks
        /// this before calling.
        /// </summary>
        public void ResetLimits()
        {
            if (Gas.SelectedItem.ToString() == "H2S")
            {
                Concentration.Minimum = 10;
                Concentration.Maximum = 100;
                Concentration.Increment = 1.0m;
                Concentration.DecimalPlaces = 1;
            }
            else if (Gas.SelectedItem.ToString() == "CO")
            {
                Concentration.Minimum = 10;
                Concentration.Maximum = 300;
                Concentration.Increment = 5;
                Concentration.DecimalPlaces = 0;
            }
            else if (Gas.SelectedItem.ToString() == "O2")
            {
                Concentration.Minimum = 0.0m;
                Concentration.Maximum = 30.0m;
                Concentration.Increment = 0.5m;
                Concentration.DecimalPlaces = 1;
            }
            else if (Gas.SelectedItem.ToString() == "LEL")
            {
                Concentration.Minimum = 10;
                Concentration.Maximum = 75;
                Concentration.Increment = 5;
                Concentration.DecimalPlaces = 0;
            }
            // Removing before adding leaves exactly one subscription, whether or not
            // WidenControlLimits removed it earlier.
            Gas.SelectedIndexChanged -= GasTypeChanged;
            Gas.SelectedIndexChanged += GasTypeChanged;
        }

        public void GasTypeUpdate()
        {
            
            if (Gas.SelectedItem ==null)
            {
                return;
            }

            // Limits are set before Value so the default fits the new range, as with 18.0 for O2
            // within 0 to 30.
            ResetLimits();

            if (Gas.SelectedItem.ToString() == "H2S")
            {
                Concentration.Value = 25;
            }
            else if (Gas.SelectedItem.ToString() == "CO")
            {
                Concentration.Value = 100;
            }
            else if (Gas.SelectedItem.ToString() == "O2")
            {
                Concentration.Value = 18.0m;
            }
            else if (Gas.SelectedItem.ToString() == "LEL")
            {
                Concentration.Value = 50;
            }
            else
            {
                // For any other gas the spinner is disabled and its limits stay as they were.
                Concentration.Enabled = false;
                return;
            }
            Concentration.Enabled = true;
        }
    }
}
