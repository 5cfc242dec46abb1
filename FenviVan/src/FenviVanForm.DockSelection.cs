/*
 * Runs the dock-related actions of the form: starting log parsing, purging old logs on a dock or
 * USB target, keeping the Ethernet dock list in step, and testing dock server credentials with a
 * multipart POST. Dock IPs are held in two places, the cbEthernetIPSelection items and the lines
 * of autoDockPollSelection. The helpers match entries in both by parsing each entry with
 * EthDockIpFromString and comparing IPAddress values, so differently written text that parses to
 * the same address counts as the same dock. The add and remove buttons change these lists and then
 * call cbEthernetIPSelection_ButtonUpdate, which recomputes which button is enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using FenviVan;
using IrCom;
using LogParser;

namespace FenviVan
{
    public partial class FenviVanForm : Form
    {
        /// <summary>
        /// The form is put into the parse state and a new AutoParseWorker is built from the current
        /// date format before AutoStateParseLogs runs, so each click starts from an idle completed
        /// state.
        /// </summary>
        private void parseLogsButton_Click(object sender, EventArgs e)
        {
            controlSelection(controlState.PARSE);
            SetRadioButtonsEnable(false);

            autoStateCompleted = autoState.idle;

            autoParseWorker = new AutoParseWorker(DateTimeFormatString());
            AutoStateParseLogs();
        }

        private void buttonPurgeLogs_Click(object sender, EventArgs e)
        {
            string str = "Are you sure?\r\n\r\n" + "Click Yes to delete ";

            // A purge day count of zero gets the stronger warning text that every log will be
            // deleted; any other value names the age limit in days.
            if (purgeDays.Value == 0)
            {
                str += "ALL Log files and entries on Dock\r\n" + "Make sure you have copies of all logs.";
            }
            else
            {
                str += "Log files and entries on Dock older than " + purgeDays.Value + " days.";
            }


            if (MessageBox.Show(str, "Critical Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                // For IR or Ethernet docks, two jobs are queued for StartDockBackground in order:
                // SetTime first, then WriteFiles to copy the purge file onto the dock.
                if (rbOpModeIR.Checked || rbOpModeEthernetDock.Checked)
                {
                    List<DockWorkerArgs> dockWorkerArgsList = new List<DockWorkerArgs>();
                    dockWorkerArgsList.Add(new DockWorkerArgs(DockWorkerArgs.WorkerType.SetTime, null));


                    string tmpPath = System.IO.Path.GetTempPath() + "\\logpurge.txt";

                    // The purge file holds only the day count, three spaces and a line break; for
                    // example, a value of 30 gives the text 30 followed by three spaces and a
                    // newline.
                    string fileContents = purgeDays.Value + "   " + Environment.NewLine;

                    File.WriteAllText(tmpPath, fileContents);


                    List<String> srcFilesPath = new List<string>();
                    srcFilesPath.Add(tmpPath);

                    List<FileWithUserId> destFilesPath = new List<FileWithUserId>();
                    // Destination and source lists are paired by position, so the temp file's
                    // single entry maps to a:/logpurge.txt on the dock.
                    destFilesPath.Add(new FileWithUserId("a:/logpurge.txt", null, null));

                    dockWorkerArgsList.Add(new DockWorkerArgs(DockWorkerArgs.WorkerType.WriteFiles, null, destFilesPath, srcFilesPath));
                    StartDockBackground(dockWorkerArgsList, true);
                }
                else
                {
                    // In other modes the purge file is written straight into _usbPath, and the
                    // result bar goes from 0 to 100. A write failure is shown with the exception
                    // text appended to the disk error message.
                    try
                    {
                        SetProgressSuccess();
                        resultBar.Value = 0;
                        string tmpPath = _usbPath + "\\logpurge.txt";

                        string fileContents = purgeDays.Value + "   " + Environment.NewLine;

                        File.WriteAllText(tmpPath, fileContents);
                        resultBar.Value = 100;
                        SetProgressText(FenviVan.Properties.Resources.FenviVanForm_Successful_);
                    }
                    catch (Exception ex)
                    {
                        resultBar.Value = 100;
                        SetProgressFail();
                        SetProgressText(FenviVan.Properties.Resources.FenviVanForm_WriteUsbConfigFiles_Error_writing_to_disk + "\r\n" + ex);
                    }
                }
            }
        }

        /// <summary>
        /// Each line of the poll text box is parsed and compared with ip, returning true on the
        /// first match. A null ip or an empty text box gives false, and lines that do not parse are
        /// skipped.
        /// </summary>
        bool autoDockPollSelectionHasIp(IPAddress ip)
        {
            if (ip != null)
            {
                if (autoDockPollSelection.Text != "")
                {
                    var stringArray = autoDockPollSelection.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

                    for (int j = 0; j < stringArray.Count(); j++)
                    {
                        IPAddress currentIp = EthDockIpFromString(stringArray[j]);
                        if (currentIp != null && currentIp.Equals(ip))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// When the combo holds exactly one item and it matches, the "no docks found" placeholder
        /// is added first so the list never becomes empty, and that placeholder ends up selected.
        /// Otherwise count becomes the item count after removal, and selection stays at the same
        /// index or falls back to the last item; e.g. with 3 items, removing index 2 gives count 2,
        /// so index 1 is selected. The index is looked up again after the possible Add before
        /// RemoveAt uses it.
        /// </summary>
        void cbEthernetIpSelectionRemoveLineWithIp(IPAddress removeIp)
        {
            int removeLine;
            var count = cbEthernetIPSelection.Items.Count;
            if ((removeLine = cbEthernetIpSelectionIPIndex(removeIp)) >= 0)
            {
                if (count == 1)
                {
                    cbEthernetIPSelection.Items.Add(FenviVan.Properties.Resources.FenviVan_Eth_Dock_Search_No_Docks_Found__);
                }
                else
                {
                    count--;
                }
                removeLine = cbEthernetIpSelectionIPIndex(removeIp);
                cbEthernetIPSelection.Items.RemoveAt(removeLine);
                cbEthernetIPSelection.SelectedIndex = (removeLine < count) ? removeLine : (count - 1);
            }
        }

        /// <summary>
        /// Remove line if removeIp matches
        /// </summary>
        /// <param name="ip"></param>
        void autoDockPollSelectionRemoveLineWithIp(IPAddress ip)
        {
            // Only the first line that parses to ip is removed, and the text is rebuilt by joining
            // the remaining lines with Environment.NewLine. Regex.Split treats Environment.NewLine
            // as the split pattern.
            if (ip != null)
            {
                if (autoDockPollSelection.Text != "")
                {
                    List<string> listLines = new List<string>(Regex.Split(autoDockPollSelection.Text, Environment.NewLine));

                    for (int j = 0; j < listLines.Count(); j++)
                    {
                        IPAddress currentIp = EthDockIpFromString(listLines[j]);
                        if (currentIp != null && currentIp.Equals(ip))
                        {
                            listLines.RemoveAt(j);
                            autoDockPollSelection.Text = String.Join(Environment.NewLine, listLines);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first placeholder entry is removed. If it was not the selected item the loop
        /// simply stops. If it was selected, selection moves to the item before it, or to index 0,
        /// and the combo is re-enabled.
        /// </summary>
        void EthernetIpSelectionRemoveNoDocksEntry()
        {
            for (var j = 0; j < cbEthernetIPSelection.Items.Count; j++)
            {
                if (cbEthernetIPSelection.Items[j].ToString() == FenviVan.Properties.Resources.FenviVan_Eth_Dock_Search_No_Docks_Found__)
                {
                    var wasSelected = (cbEthernetIPSelection.SelectedIndex == j);
                    cbEthernetIPSelection.Items.RemoveAt(j);
                    if (!wasSelected)
                    {
                        break;
                    }
                    cbEthernetIPSelection.SelectedIndex = (j > 0) ? j - 1 : 0;
                    cbEthernetIPSelection.Enabled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the index of the first item whose text parses to ip, or -2 when ip is null or
        /// nothing matches; callers only test for a negative result.
        /// </summary>
        int cbEthernetIpSelectionIPIndex(IPAddress ip)
        {
            var ipIndex = -2;
            if (ip != null)
            {
                for (var j = 0; j < cbEthernetIPSelection.Items.Count; j++)
                {
                    var itemText = cbEthernetIPSelection.Items[j].ToString();
                    IPAddress currentIp = EthDockIpFromString(itemText);
                    if (currentIp != null)
                    {
                        if (currentIp.Equals(ip))
                        {
                            ipIndex = j;
                            break;
                        }
                    }
                }
            }
            return ipIndex;
        }

        /// <summary>
        /// Acts only when the combo text parses as an IP and either ends with "~" or no item is
        /// selected, meaning it was typed in. A trailing "~" is stripped before the text is stored.
        /// </summary>
        void cbEthernetIPSelection_ManualUpdate()
        {
            var text = cbEthernetIPSelection.Text;
            var cbEthernetIPSelectionIp = EthDockIpFromString(text);
            var cbEthernetIpSelectionIpIndex = -2;
            var tilde = (text.EndsWith("~"));

            if (cbEthernetIPSelectionIp != null)
            {
                if (tilde || cbEthernetIPSelection.SelectedIndex == -1)
                {
                    if (tilde)
                    {
                        text = text.Substring(0, text.Length - 1);
                    }
                    // If the address is not already listed, the text is appended. Its index is
                    // found with IndexOf and then selected. If the address was already listed, the
                    // index from the lookup is kept and reselected at the end.
                    if ((cbEthernetIpSelectionIpIndex = cbEthernetIpSelectionIPIndex(cbEthernetIPSelectionIp)) < 0)
                    {
                        cbEthernetIPSelection.Items.Add(text);
                        cbEthernetIPSelection.SelectedIndex = 0;
                        cbEthernetIpSelectionIpIndex = cbEthernetIPSelection.Items.IndexOf(text);
                        cbEthernetIPSelection.SelectedIndex = cbEthernetIpSelectionIpIndex;
                    }
                    // The address is added to the poll list only if it is missing there, with a
                    // line break before it unless the box is empty. Any "no docks found"
                    // placeholder is then removed because a real entry now exists.
                    if (!autoDockPollSelectionHasIp(cbEthernetIPSelectionIp))
                    {
                        if (autoDockPollSelection.Text != "")
                        {
                            autoDockPollSelection.AppendText("\r\n");
                        }
                        autoDockPollSelection.AppendText(text);
                    }
                    cbEthernetIPSelection.SelectedIndex = cbEthernetIpSelectionIpIndex;
                    EthernetIpSelectionRemoveNoDocksEntry();
                }
            }
        }

        /// <summary>
        /// The selection, value, commit and key-up handlers all forward to ButtonUpdate, so button
        /// states follow whatever text is currently in the combo.
        /// </summary>
        void cbEthernetIPSelection_SelectedIndexChanged(object sender, EventArgs e)
        {
            cbEthernetIPSelection_ButtonUpdate();
        }

        void cbEthernetIPSelection_SelectedValueChanged(object sender, EventArgs e)
        {
            cbEthernetIPSelection_ButtonUpdate();
        }

        void cbEthernetIPSelection_SelectionChangeCommitted(object sender, EventArgs e)
        {
            cbEthernetIPSelection_ButtonUpdate();
        }

        /// <summary>
        /// Add is enabled when the parsed IP is missing from the poll list or from the combo, and
        /// Remove is enabled when it is present in either. Both are disabled when the text does not
        /// parse as an IP. Enabled buttons are coloured green or pink, and disabled ones take
        /// ControlLight.
        /// </summary>
        void cbEthernetIPSelection_ButtonUpdate()
        {
            var text = cbEthernetIPSelection.Text;
            var cbEthernetIPSelectionIp = EthDockIpFromString(text);
            if (cbEthernetIPSelectionIp != null)
            {
                ethAddButton.Enabled = (!autoDockPollSelectionHasIp(cbEthernetIPSelectionIp) || (cbEthernetIpSelectionIPIndex(cbEthernetIPSelectionIp) < 0));
                ethRemoveButton.Enabled = autoDockPollSelectionHasIp(cbEthernetIPSelectionIp) || ((cbEthernetIpSelectionIPIndex(cbEthernetIPSelectionIp) < 0) == false);
            }
            else
            {
                ethAddButton.Enabled = false;
                ethRemoveButton.Enabled = false;
            }



            ethAddButton.BackColor = ethAddButton.Enabled ? System.Drawing.Color.LightGreen : System.Drawing.SystemColors.ControlLight;
            ethRemoveButton.BackColor = ethRemoveButton.Enabled ? System.Drawing.Color.Pink : System.Drawing.SystemColors.ControlLight;

        }

        void cbEthernetIPSelection_SelectedKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            cbEthernetIPSelection_ButtonUpdate();
        }

        /// <summary>
        /// ManualUpdate adds the typed address to both lists, then ButtonUpdate refreshes the
        /// buttons for the new state.
        /// </summary>
        void ethAddButton_Click(object sender, EventArgs e)
        {
            cbEthernetIPSelection_ManualUpdate();
            cbEthernetIPSelection_ButtonUpdate();
        }

        /// <summary>
        /// The address is removed from the combo and from the poll text box separately. A text that
        /// does not parse yields null, and neither helper changes anything.
        /// </summary>
        void ethRemoveButton_Click(object sender, EventArgs e)
        {
            var text = cbEthernetIPSelection.Text;
            var ip = EthDockIpFromString(text);
            cbEthernetIpSelectionRemoveLineWithIp(ip);
            autoDockPollSelectionRemoveLineWithIp(ip);
            cbEthernetIPSelection_ButtonUpdate();
        }

        #region AutoDockPollSelection

        /// <summary>
        /// Edits to the poll text box are copied over to the combo, and the button states are then
        /// recomputed.
        /// </summary>
        void autoDockPollSelection_TextChanged(object sender, EventArgs e)
        {
            autoDockPollSelectionTocbEthernetIpSelection();
            cbEthernetIPSelection_ButtonUpdate();
        }

        async void buttonTestConnection_Click(object sender, EventArgs e)
        {
            // Empty user name or password stops the test before any request is made. A warning is
            // shown and the bar is reset to 0.
            if (webUser.Text == "")
            {
                SetProgressText("Dock Server connection Failed\r\n" + "User Name must be filled in.");
                SetProgressWarning();
                resultBar.Value = 0;
                return;
            }
            if (webPassword.Text == "")
            {
                SetProgressText("Dock Server connection Failed\r\n" + "Password must be filled in.");
                SetProgressWarning();
                resultBar.Value = 0;
                return;
            }

            // Two attempts are made. The loop stops early once the reply contains "Test OK".
            var tries = 2;
            var connected = false;
            // The address is webURL if filled in, otherwise dockServerURL. A slash is ensured
            // before dockServerUploader is appended.
            string address = (webURL.Text != "") ? webURL.Text : dockServerURL;
            address = (address.EndsWith("/")) ? address : (address + "/");
            address = address + dockServerUploader;

            SetProgressText("Testing DockServer Connection.");
            SetProgressSuccess();
            resultBar.Value = 0;
            while (tries > 0 && connected == false)
            {
                tries--;
                try
                {
                    // The credentials go as form fields named client and pass, and the test field
                    // marks this as a credential check, not a report upload.
                    NameValueCollection nvc = new NameValueCollection();
                    nvc.Add("submit", "Upload Report");
                    nvc.Add("client", webUser.Text);
                    nvc.Add("pass", webPassword.Text);
                    nvc.Add("test", "Testing Credentials");
                    byte[] resp = UploadPost(address, nvc);
                    // The reply is decoded with Encoding.Default and counts as success only if it
                    // contains "Test OK". A thrown exception is printed to the console, and the
                    // loop tries again while attempts remain.
                    if (Encoding.Default.GetString(resp).Contains("Test OK"))
                    {
                        connected = true;
                    }
                }
                catch (Exception e2)
                {
                    Console.WriteLine("ERROR: \r\n" + e2.Message + "\r\n");
                }
            }
            if (connected)
            {
                SetProgressText("Connection to DockServer is working.");
                SetProgressSuccess();
                resultBar.Value = 100;
                // The result stays on screen for 1 second after success and 5 seconds after
                // failure. The delay is awaited, so the UI thread is not blocked.
                await Task.Delay(1000);
            }
            else
            {
                String str = "Failed to connect to DockServer!";

                SetProgressText(str);
                SetProgressFail();
                resultBar.Value = 100;
                await Task.Delay(5000);

                Console.WriteLine("ERROR: " + str);
            }
        }

        /// <summary>
        /// Sends the values as multipart/form-data. Each field is a boundary line, a
        /// Content-Disposition header, a blank line and then the value; the closing boundary ends
        /// the body. The whole response body is returned as bytes.
        /// </summary>
        public byte[] UploadPost(string address, NameValueCollection values)
        {
            var request = WebRequest.Create(address);
            request.Method = "POST";
            request.ContentType = "text/html";
            // The boundary is built from the current tick count in hex, and the text/html type set
            // just before is replaced by the multipart type. The header carries the bare boundary,
            // while the body uses it prefixed with "--" for each part and suffixed with "--" to
            // close.
            var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x", System.Globalization.NumberFormatInfo.InvariantInfo);
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            boundary = "--" + boundary;


            // The request stream is disposed before GetResponse is called, which completes the
            // body before the response is read. Field names and boundaries are encoded as ASCII
            // and values as UTF-8.
            using (var requestStream = request.GetRequestStream())
            {
                // Write the values
                foreach (string name
                         in values.Keys)
                {
                    var buffer = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                    requestStream.Write(buffer, 0, buffer.Length);
                    buffer = Encoding.ASCII.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"{1}{1}", name, Environment.NewLine));
                    requestStream.Write(buffer, 0, buffer.Length);
                    buffer = Encoding.UTF8.GetBytes(values[name] + Environment.NewLine);
                    requestStream.Write(buffer, 0, buffer.Length);
                }

                var boundaryBuffer = Encoding.ASCII.GetBytes(boundary + "--");
                requestStream.Write(boundaryBuffer, 0, boundaryBuffer.Length);
            }

            // The full response is copied into memory and returned. Errors from GetResponse are
            // not caught here and reach the caller.
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);

                return ms.ToArray();
            }
        }
        #endregion

        /// <summary>
        /// Disposes the designer component container when disposing is true, then lets the base
        /// Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
