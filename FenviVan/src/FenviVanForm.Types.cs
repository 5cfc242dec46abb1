using LogParser;
using System;
using System.IO;
using System.IO.Ports;
using System.Security.Cryptography;
using System.Windows.Forms;
using GCT.Controls;
using IrCom;

namespace FenviVan
{
    public partial class FenviVanForm : Form
    {
        /// <summary>
        /// States of the manual control actions; the queued automatic sequence uses autoState
        /// instead.
        /// </summary>
        enum controlState
        {
            NONE,
            READ,
            WRITE,
            PARSE,
        };

        // ************* QUEUED TASK METHODS ************************
        enum autoState
        {
            /// <summary>
            /// The step order follows the per-value comments: log lists and logs are read dock by
            /// dock, and parseLogs then uploads only the logs not uploaded before.
            /// </summary>
            inactive,
            idle,
            dockDiscovery,
            readLogList,        // gets list of logs on each detector
            readLogs,           // gets all the logs from a single detector, adds to list of logs to parse
            readNextLogList,    // selects next dock from list and goes back to get more log names
            writeFwImages,      // (none)   writes firmware to given detector
            parseLogs,          // parses the list of logs added by readLogs. Uploads logs that not been previously uploaded
            sendEmail,
            sleep,              // waits till time trigger of selecting the next dock
        };

        enum MgcLanguages
        {
            English,
            German,
            French,
            Spanish,
            Italian,
            Portuguese,
        };

        /// <summary>
        /// Each day is a separate bit so several days fit in one mask, e.g. mo | we | fr = 0x15.
        /// </summary>
        enum weekDayMask
        {
            mo = 0x01,
            tu = 0x02,
            we = 0x04,
            th = 0x08,
            fr = 0x10,
            sa = 0x20,
            su = 0x40,
        };
    }


    /// <summary>
    /// One file part of a multipart post. ContentType defaults to generic binary unless the caller
    /// sets it.
    /// </summary>
    public class UploadFile
    {
        public UploadFile()
        {
            ContentType = "application/octet-stream";
        }
        public string Name { get; set; }
        public string Filename { get; set; }
        public string ContentType { get; set; }
        public Stream Stream { get; set; }
    }

    /// <summary>
    /// Sends text written to this writer into a TextBox, switching to the control's thread when
    /// called from another thread.
    /// </summary>
    public class TextBoxStreamWriter : TextWriter
    {
        TextBox _output;    // textbox that Console.Write() output appears on

        /// <summary>
        /// Keeps the box near 30767 characters by dropping the oldest 2000 once the limit is
        /// passed, e.g. 30800 characters become 28800.
        /// </summary>
        private void TrimTextBoxContent()
        {
            if (_output.InvokeRequired)
            {
                // The control's Text may only be read and set on the thread that owns it.
                _output.Invoke(new MethodInvoker(delegate
                {
                    if (_output.Text.Length > 30767)
                    {
                        string newStr = _output.Text.Substring(2000);
                        _output.Text = newStr;
                    }
                }));
            }
            else
            {
                if (_output.Text.Length > 30767)
                {
                    string newStr = _output.Text.Substring(2000);
                    _output.Text = newStr;
                }
            }
        }

        public TextBoxStreamWriter(TextBox output)
        {
            _output = output;
        }

        public override void Write(char value)
        {
            // Trimming before each append stops the box from growing far past the limit.
            TrimTextBoxContent();

            if (_output.InvokeRequired)
            {
                _output.Invoke(new MethodInvoker(delegate
                {
                    _output.AppendText(value.ToString());  // when character data is written, append it to the text box.
                }));
            }
            else
            {
                _output.AppendText(value.ToString());  // when character data is written, append it to the text box.
            }
        }

        public override void WriteLine(string value)
        {
            TrimTextBoxContent();

            if (_output.InvokeRequired)
            {
                _output.Invoke(new MethodInvoker(delegate
                {
                    _output.AppendText(value + "\r\n");  // when character data is written, append it to the text box.
                }));
            }
            else _output.AppendText(value + "\r\n");  // when character data is written, append it to the text box.
        }

        public override void Write(string value)
        {
            TrimTextBoxContent();

            if (_output.InvokeRequired)
            {
                _output.Invoke(new MethodInvoker(delegate
                {
                    _output.AppendText(value);  // when character data is written, append it to the text box.
                }));
            }
            else _output.AppendText(value);  // when character data is written, append it to the text box.
        }

        public override System.Text.Encoding Encoding
        {
            // This value is only reported to callers. The text box stores the characters as given.
            get { return System.Text.Encoding.ASCII; }
        }

    }
}
