/*
 * Drives the log-parsing side of FenviVanForm from end to end. Each test writes small CSV detector
 * logs into a new folder, points the LogDest setting at it and runs the form inside FormHelper's
 * Run. It invokes private handlers by name through Call, then pumps messages with Pump until the
 * parse button is enabled again. Results are checked in the Report.html written next to the logs,
 * in calCert.bin and the certificate combo box, and, for distribution, in what a local web server
 * and an in-process SMTP listener received. The remaining tests call AutoParseWorker,
 * AlertLimits.Alerts and CalCertPrint directly, without the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LogParser;
using Xunit;
using static FenviVan.Tests.FormHelper;

namespace FenviVan.Tests
{
    public class ParseTests
    {
        /// <summary>
        /// Timestamp format used for every generated row and handed to AutoParseWorker and
        /// LogFile.Read, so the written rows and the parser agree; with the invariant culture the
        /// slashes and colons come out literally.
        /// </summary>
        const string F = "yyyy/MM/dd HH:mm:ss";

        /// <summary>
        /// Gives the moment hoursAgo before from, or before now, in format F. Passing one shared
        /// from lets a test place rows at exact offsets from the same instant it later hands to
        /// Alerts, so 23.9 hours stays inside a 24 hour window with no drift between two clock
        /// reads.
        /// </summary>
        static string At(double hoursAgo, DateTime? from = null)
        {
            return (from ?? DateTime.Now).AddHours(-hoursAgo).ToString(F, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes serial.csv with three header lines (serial, type SGC, column names) followed by
        /// one row per argument in the form date,event,gas,value,duration, and returns the path for
        /// LogFile.Read.
        /// </summary>
        static string WriteLog(string dir, string serial, params string[] rows)
        {
            string path = Path.Combine(dir, serial + ".csv");
            File.WriteAllText(path, "Serial," + serial + "\nType,SGC\nDate,Event,Gas,Value,Duration\n" + string.Join("\n", rows) + "\n");
            return path;
        }

        /// <summary>
        /// The parse runs in the background, so the re-enabled button marks its end; if that takes
        /// longer than 20 s, the assertion message carries the result bar text.
        /// </summary>
        static void Parse(FenviVanForm form)
        {
            Call(form, "parseLogsButton_Click", null, EventArgs.Empty);
            Assert.True(Pump(() => Get<Button>(form, "parseLogsButton").Enabled, 20000), "parse: " + Get<Control>(form, "resultBar").Text);
        }

        /// <summary>
        /// Starts a listener on the given loopback port that accepts the credentials user/secret
        /// and writes into the up and pickup folders; callers stop it in a finally block.
        /// </summary>
        static HttpListener Server(int port, string up, string pickup)
        {
            return DockServerStandIn.Program.Start(new[] { "http://127.0.0.1:" + port + "/" }, "user", "secret", up, pickup);
        }

        static string Report(string dir)
        {
            return File.ReadAllText(Path.Combine(dir, "Report.html"));
        }

        /// <summary>
        /// Takes alternating control names and texts, so the array must have an even length.
        /// </summary>
        static void Texts(FenviVanForm form, params string[] nameText)
        {
            for (int i = 0; i < nameText.Length; i += 2)
            {
                Get<TextBox>(form, nameText[i]).Text = nameText[i + 1];
            }
        }

        /// <summary>
        /// Binding to port 0 makes the OS pick an unused loopback port; the port number is read and
        /// the socket released so the HTTP server can take it.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void ParseReportAndCertificates()
        {
            string dir = NewFolder("logs");
            string cal1 = At(240), cal2 = At(120);
            WriteLog(dir, "S123456789", At(1) + ",Low Alarm,H2S,10,30", At(2) + ",Bump Pass,H2S,25,0",
                cal1 + ",Cal Pass,H2S,25,0", cal1 + ",Cal Pass,CO,100,0", cal2 + ",Cal Pass,H2S,25,0");
            WriteLog(dir, "M123456789", At(3) + ",High Alarm,CO,200,60", At(50) + ",Cal Pass,O2,18,0");
            // A dock log whose serial must stay out of the report.
            File.WriteAllText(Path.Combine(dir, "ClipDock_.csv"), "Serial,TS12345678\n");
            Setting("LogDest", dir);
            Run(form =>
            {
                Get<CheckBox>(form, "autoLowAlarmAlert").Checked = true;
                Get<CheckBox>(form, "autoHighAlarmAlert").Checked = true;
                Get<NumericUpDown>(form, "autoNotBumpedIn").Value = 1;
                Parse(form);
                string report = Report(dir);
                Assert.All(new[] { "H2S Low Alarm", "CO High Alarm", "Not bump tested within 1 days (never)" }, a => Assert.Contains(a, report));
                Assert.DoesNotContain("TS12345678", report);

                // Clearing the low alarm option and parsing again rewrites the report in place:
                // the low alarm lines go and the high alarm line stays.
                Get<CheckBox>(form, "autoLowAlarmAlert").Checked = false;
                Parse(form);
                report = Report(dir);
                Assert.DoesNotContain("Low Alarm", report);
                Assert.Contains("CO High Alarm", report);

                // Three certificates are expected: the H2S and CO rows that share the cal1
                // timestamp make one certificate with two gases, plus cal2 for S and the single
                // calibration of M.
                using (var file = File.OpenRead(Path.Combine(dir, "calCert.bin")))
                {
                    Assert.Equal(3, ((CalCertList)new BinaryFormatter().Deserialize(file)).calCertList.Count);
                }
                Assert.Equal(3, Get<ComboBox>(form, "calCertComboBox").Items.Count);
                var list = Get<CalCertList>(form, "mainCalCertList");
                // The selection text for a certificate is the serial, two spaces and the
                // calibration time; IndexOfCalCertSelString maps it back to the list index.
                var cert = list.calCertList[list.IndexOfCalCertSelString("S123456789  " + cal1)];
                string html = cert.buildHtmlCalCert("Ann Smith");
                Assert.All(new[] { "S123456789", cal1, "H2S: 25", "CO: 100", "Ann Smith" }, part => Assert.Contains(part, html));
                // An empty name argument produces the placeholder text in the HTML.
                Assert.Contains("no name given", cert.buildHtmlCalCert(""));
            });
        }

        [Fact]
        public void CertificatePrintsOnePage()
        {
            var cert = new CalCert { serial = "S123456789", type = "SGC", date = At(1) };
            cert.gasList.Add(new KeyValuePair<string, string>("H2S", "25"));
            var preview = new PreviewPrintController();
            var doc = new CalCertPrint().Document(cert, "Ann Smith");
            doc.PrintController = preview;
            doc.Print();
            Assert.Single(preview.GetPreviewPageInfo());
        }

        [Fact]
        public void DistributionAfterParse()
        {
            string dir = NewFolder("logs"), up = NewFolder("up"), pickup = NewFolder("mail"), copy = NewFolder("copy");
            WriteLog(dir, "S123456789", At(1) + ",Cal Pass,H2S,25,0");
            // A dock log with no event rows, which must still be uploaded.
            File.WriteAllText(Path.Combine(dir, "TS12345678.csv"), "Serial,TS12345678\n");
            foreach (string name in new[] { "M123456789.xlsx", "P123456789.xlsx", "D123456789.xlsx" })
            {
                // These files are compared byte for byte after the upload.
                File.WriteAllBytes(Path.Combine(dir, name), new byte[] { 80, 75, 0, 255 });
            }
            int webPort = FreePort();
            var server = Server(webPort, up, pickup);
            // SMTP listener on a port chosen by the OS; its port goes into autoEmailPort below.
            var smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            string mail = null;
            // Holds back the SMTP greeting until the result bar shows Emailing Report, which
            // proves the form stays responsive while sending waits on the server.
            var greet = new ManualResetEventSlim();
            // A background thread, so a stuck listener cannot keep the test process alive.
            var sink = new Thread(() => mail = SmtpSink(smtp, greet)) { IsBackground = true };
            sink.Start();
            Setting("LogDest", dir);
            try
            {
                Run(form =>
                {
                    Texts(form, "autoEmailFrom", "f@x.org", "autoEmailTo", "t@x.org", "autoEmailPassword", "pw",
                        "autoEmailServer", "127.0.0.1", "webURL", "http://127.0.0.1:" + webPort, "webUser", "user", "webPassword", "secret",
                        "webEmailReportsTo", "b@x.org", "autoReportPath", copy);
                    Get<NumericUpDown>(form, "autoEmailPort").Value = ((IPEndPoint)smtp.LocalEndpoint).Port;
                    // The listener speaks plain text only, so SSL must be off.
                    Get<CheckBox>(form, "autoEmailSSL").Checked = false;
                    Get<CheckBox>(form, "webReporsUploadLogs").Checked = true;
                    Call(form, "parseLogsButton_Click", null, EventArgs.Empty);
                    // The form keeps answering while the mail server has not greeted yet.
                    Assert.True(Pump(() => Get<Control>(form, "resultBar").Text == "Emailing Report", 5000));
                    greet.Set();
                    Assert.True(Pump(() => Get<Button>(form, "parseLogsButton").Enabled, 20000));

                    // The thread ends once the client sends QUIT; mail then holds the DATA
                    // section.
                    Assert.True(sink.Join(10000));
                    Assert.Contains("text/html", mail);
                    // The uploaded report must equal the local one byte for byte in text.
                    Assert.Equal(Report(dir), File.ReadAllText(Path.Combine(up, "Report.html")));
                    Assert.Contains("b@x.org", File.ReadAllText(Directory.GetFiles(pickup).Single()));
                    Assert.Single(Directory.GetFiles(Path.Combine(dir, "reports"), "GCT Report *.html"));
                    Assert.Equal(Report(dir), File.ReadAllText(Path.Combine(copy, "Report.html")));
                    var uploaded = new[] { "TS12345678.csv", "S123456789.csv", "M123456789.xlsx", "P123456789.xlsx", "D123456789.xlsx" };
                    Assert.All(uploaded, f => Assert.Equal(File.ReadAllBytes(Path.Combine(dir, f)), File.ReadAllBytes(Path.Combine(up, f))));

                    // LogUploadList: a second upload skips the logs until one changes.
                    Array.ForEach(Directory.GetFiles(up), File.Delete);
                    // WebLogUpload is called directly and returns a Task; Pump keeps the message
                    // loop running until the Task completes.
                    Action upload = () => { var done = (Task)Call(form, "WebLogUpload"); Assert.True(Pump(() => done.IsCompleted)); };
                    upload();
                    Assert.Contains("previously uploaded", Get<Control>(form, "resultBar").Text);
                    Assert.Empty(Directory.GetFiles(up));
                    // Appending a line changes this log, so the next upload sends it and no other
                    // file.
                    File.AppendAllText(Path.Combine(dir, "TS12345678.csv"), "Version,2.1.1\n");
                    upload();
                    Assert.Equal(new[] { "TS12345678.csv" }, Directory.GetFiles(up).Select(Path.GetFileName));
                });
            }
            finally
            {
                // Both listeners are stopped even when an assertion fails, which frees their
                // ports.
                server.Stop();
                smtp.Stop();
            }
        }

        // Takes one mail over SMTP, greeting once greet is set (or after 10 s), and returns its DATA.
        static string SmtpSink(TcpListener listener, ManualResetEventSlim greet)
        {
            using (var client = listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                var data = new StringBuilder();
                // Until the gate opens, the client waits for the greeting; after 10 s the greeting
                // is sent anyway, so the thread cannot wait forever.
                greet.Wait(10000);
                writer.WriteLine("220 sink");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only the first word of each command counts, upper-cased; its arguments are
                    // ignored.
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb == "DATA")
                    {
                        writer.WriteLine("354 go on");
                        // DATA lines are collected up to the lone dot that ends the message; the
                        // 250 reply below acknowledges it.
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            data.AppendLine(line);
                        }
                    }
                    // QUIT gets 221 and AUTH gets 235, accepting credentials in one step; every
                    // other verb, such as EHLO, MAIL, RCPT or the end of DATA, gets 250.
                    writer.WriteLine(verb == "QUIT" ? "221 bye" : verb == "AUTH" ? "235 ok" : "250 ok");
                    if (verb == "QUIT")
                    {
                        break;
                    }
                }
                // Empty when the client disconnects without sending DATA.
                return data.ToString();
            }
        }

        [Theory]
        [InlineData("user", "secret", "Connection to DockServer is working.")]
        [InlineData("user", "wrong", "Failed to connect to DockServer!")]
        [InlineData("", "secret", "User Name must be filled in.")]
        [InlineData("user", "", "Password must be filled in.")]
        public void TestConnection(string user, string password, string message)
        {
            int port = FreePort();
            var server = Server(port, NewFolder("up"), NewFolder("mail"));
            try
            {
                Run(form =>
                {
                    // This URL has a trailing slash, while the distribution test leaves it off.
                    Texts(form, "webURL", "http://127.0.0.1:" + port + "/", "webUser", user, "webPassword", password);
                    Call(form, "buttonTestConnection_Click", null, EventArgs.Empty);
                    Assert.Contains(message, Get<Control>(form, "resultBar").Text);
                });
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void HarmlessMistakes()
        {
            string empty = NewFolder("logs");
            Setting("LogDest", empty);
            Run(form =>
            {
                Parse(form);
                Assert.Contains("No detector logs found.", Report(empty));
                Assert.Contains("No valid calibration certificates", Get<Control>(form, "resultBar").Text);
                Assert.Equal("No calibration certificates", Get<ComboBox>(form, "calCertComboBox").Items.Cast<string>().Single());
            });

            string dir = NewFolder("logs");
            // The middle row has no valid date and too few columns; it must not stop the other two
            // rows from being parsed.
            WriteLog(dir, "S123456789", At(2) + ",High Alarm,H2S,50,90", "not a date,Low Alarm,H2S", At(1) + ",Cal Pass,H2S,25,0");
            // The worker is built directly with format F and public fields and runs synchronously
            // on the test thread through DoWork.
            var worker = new AutoParseWorker(F) { logPath = dir, alertLimits = new AlertLimits { High = true, eventPeriodHours = 24 }, CalCertList = new CalCertList() };
            worker.DoWork(new BackgroundWorker(), new DoWorkEventArgs(null));
            Assert.Contains("H2S High Alarm", Report(dir));
            // Only the Cal Pass row makes a certificate.
            Assert.Single(worker.CalCertList.calCertList);

            // Deleting the report lets its absence prove that a cancelled run writes nothing.
            File.Delete(Path.Combine(dir, "Report.html"));
            var cancelling = new BackgroundWorker { WorkerSupportsCancellation = true };
            // CancelAsync sets CancellationPending before DoWork starts, so DoWork meets a pending
            // cancel at once and must set e.Cancel.
            cancelling.CancelAsync();
            var cancel = new DoWorkEventArgs(null);
            worker.DoWork(cancelling, cancel);
            Assert.True(cancel.Cancel);
            Assert.False(File.Exists(Path.Combine(dir, "Report.html")));
        }

        [Theory]
        [InlineData("1|Low Alarm,H2S,10,60", "", "H2S Low Alarm")]
        [InlineData("1|Low Alarm,H2S,10,59", "", null)]
        [InlineData("1|High Alarm,CO,200,60", "", "CO High Alarm")]
        [InlineData("1|TWA Alarm,H2S,10,60", "", "H2S TWA Alarm")]
        [InlineData("1|STEL Alarm,CO,10,59", "", null)]
        [InlineData("1|TWA Alarm,O2,19,0", "", "O2 TWA Alarm")]
        [InlineData("1|Low Alarm,LEL,10,60", "Low=False", null)]
        [InlineData("23.9|Low Alarm,H2S,10,60", "", "H2S Low Alarm")]
        [InlineData("24.1|Low Alarm,H2S,10,60", "", null)]
        [InlineData("", "notBumpInDays=1", "Not bump tested within 1 days (never)")]
        [InlineData("25|Bump Pass,H2S,25,0", "notBumpInDays=1", "Not bump tested within 1 days")]
        [InlineData("23|Bump Fail,H2S,25,0", "notBumpInDays=1", null)]
        [InlineData("25|Cal Pass,H2S,25,0", "notCalInDays=1", "Not calibrated within 1 days")]
        [InlineData("23|Cal Pass,H2S,25,0", "notCalInDays=1", null)]
        [InlineData("5|Bump Pass,H2S,25,0;2|Bump Fail,CO,100,0;2|Bump Pass,H2S,25,0", "lastBumpFail=True", "Last bump test failed")]
        [InlineData("5|Bump Fail,H2S,25,0;2|Bump Pass,H2S,25,0", "lastBumpFail=True", null)]
        [InlineData("5|Cal Pass,H2S,25,0;2|Cal Fail,H2S,25,0", "lastCalFail=True", "Last calibration failed")]
        [InlineData("5|Cal Fail,H2S,25,0;2|Cal Pass,H2S,25,0", "lastCalFail=True", null)]
        public void AlertRules(string rows, string setting, string expected)
        {
            // All four alarm kinds are on and only events from the last 24 hours count.
            var limits = new AlertLimits { Low = true, High = true, TWA = true, STEL = true, eventPeriodHours = 24 };
            // H2SLow .. LELHigh
            foreach (var f in typeof(AlertLimits).GetFields().Where(f => f.FieldType == typeof(int) && f.Name.Length < 8))
            {
                // Sets each short int field, such as H2SLow with 6 letters, to 60;
                // eventPeriodHours, notBumpInDays and notCalInDays have 8 or more letters and keep
                // their values.
                f.SetValue(limits, 60);
            }
            // For an empty setting, kv is a single empty string and stays unused.
            string[] kv = setting.Split('=');
            if (setting != "")
            {
                var field = typeof(AlertLimits).GetField(kv[0]);
                // ChangeType turns the text into the field's own type, for example "1" into an int
                // or "True" into a bool.
                field.SetValue(limits, Convert.ChangeType(kv[1], field.FieldType, CultureInfo.InvariantCulture));
            }
            // One now for both the row times and Alerts keeps the hour offsets exact.
            DateTime now = DateTime.Now;
            var lines = rows.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(r => At(double.Parse(r.Split('|')[0], CultureInfo.InvariantCulture), now) + "," + r.Split('|')[1]);
            var alerts = limits.Alerts(LogFile.Read(WriteLog(NewFolder("rules"), "S123456789", lines.ToArray()), F), now);
            // A null expected means no alert at all; otherwise some alert must start with the
            // expected text, and a failure lists every alert.
            Assert.True(expected == null ? alerts.Count == 0 : alerts.Any(a => a.StartsWith(expected)), string.Join("; ", alerts));
        }
    }
}
