/*
 * Runs the form's automatic Ethernet dock cycle. It reads the log list and the logs from each dock
 * in the IP combo box in turn, and can write firmware images. It then parses the logs on a
 * BackgroundWorker into Report.html and a calibration certificate list. The report is distributed
 * by email, web upload, a timestamped archive copy, a network folder copy and an optional log
 * upload. Finally the form sleeps on a one-second timer until the next weekly poll time and then
 * hands control back to AutoHandler. Each step records the step it finished in autoStateCompleted;
 * the schedule uses autoTimerStarted, autoTimerEnd and pollScheduleChanged. The file also holds
 * the handlers for console capture, the calibration certificate tab and a few option controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FenviVan;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace FenviVan
{
	public partial class FenviVanForm : Form
	{
        /// <summary>
        /// Copies into the Ethernet IP combo box each line of the poll list text that parses as a
        /// dock IP, skipping IPs that cbEthernetIpSelectionIPIndex already finds. The result is
        /// true when at least one line parsed, even if every one was already in the combo. Empty
        /// text returns false.
        /// </summary>
        private bool autoDockPollSelectionTocbEthernetIpSelection()
        {
            bool selectionFound = false;
            if (autoDockPollSelection.Text != "")
            {
                // The split uses only Environment.NewLine and keeps empty entries, so blank lines
                // stay in the array and are dropped when EthDockIpFromString returns null for
                // them.
                string[] split = autoDockPollSelection.Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                for (int i = 0; i < split.Count(); i++)
                {
                    System.Net.IPAddress ip;
                    if ((ip = EthDockIpFromString(split[i])) != null)
                    {
                        selectionFound = true;
                        if (cbEthernetIpSelectionIPIndex(ip) < 0)
                        {
                            // The original line text is added, not the parsed address, so the
                            // combo shows exactly what the user typed.
                            cbEthernetIPSelection.Items.Add(split[i]);
                        }
                    }
                }
            }
            return selectionFound;
        }
        /// <summary>
        /// Clears the log tab and unselects every file, so Read(false) fetches only the file list
        /// from the current dock. The state is stored before Read is called.
        /// </summary>
        private void AutoStateReadLoglist()
        {
            LogTabClearFileList();
            LogTabSelectAllFiles(false);
            autoStateCompleted = autoState.readLogList;
            Read(false);
        }
        /// <summary>
        /// Selects every listed file before Read(true) fetches them. Here the state is stored after
        /// Read is called, the reverse of the order in AutoStateReadLoglist.
        /// </summary>
        private void AutoStateReadLogs()
        {
            LogTabSelectAllFiles(true);
            Read(true);
            autoStateCompleted = autoState.readLogs;
        }
        /// <summary>
        /// With firmware upgrade unticked, nothing is written and the sleep timer is started
        /// directly. The state is recorded as writeFwImages on both paths.
        /// </summary>
        private void AutoStateWriteFwImages()
        {
            if (cbAutoUpgradeFW.Checked)
            {
                Write(true);
            }
            else
            {
                AutoTimerFromBgWorkerStart();
            }
            autoStateCompleted = autoState.writeFwImages;
        }
        /// <summary>
        /// Moves to the next dock in the IP combo. Once the index reaches the item count, every
        /// dock has been read and parsing starts. Example: with 3 docks, indexes 1 and 2 read the
        /// next log lists, and 3 goes to AutoStateParseLogs.
        /// </summary>
        private void AutoStateReadNextLoglist()
        {
            autoCurrentDock++;
            if (autoCurrentDock < cbEthernetIPSelection.Items.Count)
            {
                cbEthernetIPSelection.SelectedIndex = autoCurrentDock; //sw trg if connected			
                // The same clear and unselect as in AutoStateReadLoglist, so only the new dock's
                // file list is fetched.
                LogTabClearFileList();
                LogTabSelectAllFiles(false);
                autoStateCompleted = autoState.readNextLogList;
                Read(false);
            }
            else
            {
                AutoStateParseLogs();
                autoStateCompleted = autoState.parseLogs;
            }
        }
        /// <summary>
        /// Renames ClipDock_.csv in LogDest to "&lt;serial&gt;.csv", taking the serial from element
        /// 0 returned by DockSerialVersionFromFile. If ClipDock_.csv is absent, nothing happens.
        /// Any exception is written to the console and not rethrown.
        /// </summary>
        private void RenameDockLogToSN()
        {
            try
            {
                string clipDockFile = LogDest + @"\ClipDock_.csv";
                if (File.Exists(clipDockFile))
                {
                    string[] versSN = FenviVan.Logs.Inventory.DockSerialVersionFromFile(clipDockFile);
                    // A null or empty serial leaves ClipDock_.csv under its old name.
                    if (!String.IsNullOrEmpty(versSN[0]))
                    {
                        string file = LogDest + @"\" + versSN[0] + ".csv";
                        // File.Move throws when the destination already exists, so an older log
                        // for the same serial is deleted first and replaced.
                        if (File.Exists(file))
                        {//remove existing file
                            File.Delete(file);
                        }
                        File.Move(clipDockFile, file);
                    }
                    else
                    {
                        Console.WriteLine("ERROR: Rename log file failed.");
                    }
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine("ERROR: Rename log file failed: {0}", e.ToString());
            }
        }
        /// <summary>
        /// Enters the sleep between polls. It records the start epoch, takes the end from
        /// epochOfNextPoll and draws the first countdown. With no poll day ticked, the end is 0,
        /// the timer is not started and the state becomes idle.
        /// </summary>
        private void AutoStateSleep()
        {
            LogTabClearFileList();
            SetProgressSuccess();
            autoStateCompleted = autoState.sleep;
            autoTimerStarted = epochTime.now();
            autoTimerEnd = epochOfNextPoll();
            autoSleepStatusProgressUpdate();

            if (autoTimerEnd != 0)
            {
                // Each one-second tick runs AutoTimerElapsed, which redraws the countdown and ends
                // the sleep when the end time is reached.
                autoTimer.Interval = 1000; //1 sec interval
                autoTimer.Start();
            }
            else
            {
                autoStateCompleted = autoState.idle;
            }
        }
        /// <summary>
        /// Builds the 28 possible poll instants of the current week (4 time pickers by 7 days,
        /// Monday first) and sorts them. It returns the first one later than now. If all of this
        /// week's instants have passed, it returns the earliest ticked instant plus one week, and
        /// it returns 0 when nothing is ticked. It also clears pollScheduleChanged.
        /// </summary>
        private int epochOfNextPoll()
        {
            pollScheduleChanged = false;
            DateTime timeNow = DateTime.Now;
            int epochNow = epochTime.DateTimeToEpoch(timeNow);
            int weekstart = epochTime.WeekStartEpoch(timeNow);
            // Unticked days stay 0, and after sorting these zeros come first in the array.
            int[] point = new int[28];

            int pollTime;
            const int oneDay = 24 * 60 * 60;

            // A slot's time is the week-start epoch plus the picker's seconds into the day, and
            // each later weekday adds 86400. Example: picker 08:30 (30600 s) with Wednesday ticked
            // gives weekstart + 30600 + 172800.
            pollTime = weekstart + epochTime.SecondsIntoDay(dateTimePoll1.Value);
            point[0] = cbPoll1Mo.Checked ? pollTime : 0;
            point[1] = cbPoll1Tu.Checked ? pollTime + oneDay : 0;
            point[2] = cbPoll1We.Checked ? pollTime + oneDay * 2 : 0;
            point[3] = cbPoll1Th.Checked ? pollTime + oneDay * 3 : 0;
            point[4] = cbPoll1Fr.Checked ? pollTime + oneDay * 4 : 0;
            point[5] = cbPoll1Sa.Checked ? pollTime + oneDay * 5 : 0;
            point[6] = cbPoll1Su.Checked ? pollTime + oneDay * 6 : 0;

            pollTime = weekstart + epochTime.SecondsIntoDay(dateTimePoll2.Value);
            point[7] = cbPoll2Mo.Checked ? pollTime : 0;
            point[8] = cbPoll2Tu.Checked ? pollTime + oneDay : 0;
            point[9] = cbPoll2We.Checked ? pollTime + oneDay * 2 : 0;
            point[10] = cbPoll2Th.Checked ? pollTime + oneDay * 3 : 0;
            point[11] = cbPoll2Fr.Checked ? pollTime + oneDay * 4 : 0;
            point[12] = cbPoll2Sa.Checked ? pollTime + oneDay * 5 : 0;
            point[13] = cbPoll2Su.Checked ? pollTime + oneDay * 6 : 0;

            pollTime = weekstart + epochTime.SecondsIntoDay(dateTimePoll3.Value);
            point[14] = cbPoll3Mo.Checked ? pollTime : 0;
            point[15] = cbPoll3Tu.Checked ? pollTime + oneDay : 0;
            point[16] = cbPoll3We.Checked ? pollTime + oneDay * 2 : 0;
            point[17] = cbPoll3Th.Checked ? pollTime + oneDay * 3 : 0;
            point[18] = cbPoll3Fr.Checked ? pollTime + oneDay * 4 : 0;
            point[19] = cbPoll3Sa.Checked ? pollTime + oneDay * 5 : 0;
            point[20] = cbPoll3Su.Checked ? pollTime + oneDay * 6 : 0;

            pollTime = weekstart + epochTime.SecondsIntoDay(dateTimePoll4.Value);
            point[21] = cbPoll4Mo.Checked ? pollTime : 0;
            point[22] = cbPoll4Tu.Checked ? pollTime + oneDay : 0;
            point[23] = cbPoll4We.Checked ? pollTime + oneDay * 2 : 0;
            point[24] = cbPoll4Th.Checked ? pollTime + oneDay * 3 : 0;
            point[25] = cbPoll4Fr.Checked ? pollTime + oneDay * 4 : 0;
            point[26] = cbPoll4Sa.Checked ? pollTime + oneDay * 5 : 0;
            point[27] = cbPoll4Su.Checked ? pollTime + oneDay * 6 : 0;
            // After an ascending sort, the first entry beyond now is the soonest upcoming poll.
            Array.Sort(point);

            bool start = false;
            int earliest = 0;
            for (int i = 0; i < 28; i++)
            {
                // Zero entries never pass this test while epochNow is positive.
                if (point[i] > epochNow)
                {
                    return point[i];
                }
                // Remembers the first nonzero entry, which is the week's earliest ticked poll, for
                // use when every poll this week has already passed.
                if (!start && (point[i]) > 0)
                {
                    earliest = i;
                    start = true;
                }
            }
            if (!start)
            {//empty schedule
                return 0;
            }
            // 604800 is the number of seconds in 7 days. Example: only Monday 08:00 is ticked and
            // it is now Tuesday, so the result is next Monday 08:00.
            return point[earliest] + 604800;
        }
        /// <summary>
        /// Redraws the sleep progress bar and the "next update in" countdown. When no poll is
        /// scheduled (end 0), it only sets autoEnd and returns.
        /// </summary>
        private void autoSleepStatusProgressUpdate()
        {
            int time = epochTime.now();
            if (autoTimerEnd == 0)
            {
                autoEnd = true;
                return;
            }
            if (autoTimerEnd > autoTimerStarted)
            {
                // Elapsed share of the sleep, computed in long so that the multiplication by 100
                // cannot overflow int, then capped at 100. Example: start 1000, end 4600, now 2800
                // gives 1800*100/3600 = 50.
                int percent = (int)((((long)time - (long)autoTimerStarted) * 100) / (autoTimerEnd - autoTimerStarted));
                percent = (percent > 100) ? 100 : percent;
                resultBar.Value = percent;
            }
            else
            {
                // An end that is not after the start would make the division above zero or
                // negative, so the bar is simply shown full.
                resultBar.Value = 100;
            }
            int hours, minutes, seconds;
            // Splits the remaining seconds into hours, minutes and seconds. Example: 3725 s gives
            // "1:02:05"; hours are not zero-padded.
            hours = (autoTimerEnd - time) / (60 * 60);
            minutes = ((autoTimerEnd - time) % (60 * 60)) / 60;
            seconds = ((autoTimerEnd - time) % (60 * 60)) % 60;
            // On ticks where the remaining seconds end in 0, about every ten seconds, a fast dock
            // search refresh runs.
            if ((seconds % 10) == 0)
            {
                EthDockSearchUpdate(100, true); //fast update
            }
            SetProgressText("Ethernet Auto Update Completed \r\n next update in: " + hours + ":" + minutes.ToString("D2") + ":" + seconds.ToString("D2"));
        }
        /// <summary>
        /// Startup timer handler. The timer is stopped on its first tick so this runs once. If
        /// auto-start is ticked, it selects Ethernet dock mode, asks for a fast search and starts
        /// auto mode.
        /// </summary>
        private void AutoStartupTimerElapsed(Object myObject, EventArgs myEventArgs)
        {
            autoStartupTimer.Stop();
            if (cbStartAutoOnStartup.Checked)
            {
                rbOpModeEthernetDock.Checked = true;
                EthDockSearchWorkerFastSearch = true;
                AutoInit();
            }
        }
        /// <summary>
        /// Runs each second while sleeping. A changed schedule is recomputed before the countdown
        /// is drawn. Once now reaches the end, the timer stops, the state becomes idle and control
        /// passes to AutoHandler(false).
        /// </summary>
        private void AutoTimerElapsed(Object myObject, EventArgs myEventArgs)
        {
            int time = epochTime.now();

            if (pollScheduleChanged)
            {
                autoTimerEnd = epochOfNextPoll();
            }
            autoSleepStatusProgressUpdate();

            // If the recomputed end is 0 because no day is ticked, this test passes at once and
            // the sleep ends on this tick.
            if (time >= autoTimerEnd)
            {
                autoTimer.Stop();
                autoStateCompleted = autoState.idle;
                AutoHandler(false);
            }
        }
        private void autoBrowsePathClick(object sender, EventArgs e)
        {
            GetLocalReportDest();
        }
        /// <summary>
        /// Lets the user choose the folder for the extra report copy. The path is stored and saved
        /// only when the dialog returns OK.
        /// </summary>
        private void GetLocalReportDest()
        {
            var folderBrowserDialog1 = new FolderBrowserDialog
            {
                Description = FenviVan.Properties.Resources.FenviVanForm_GetLocalReportDest_Select_Location_to_Save_Log_Files_To
            };

            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                autoReportPath.Text = folderBrowserDialog1.SelectedPath;
                SaveSettings();
            }
        }
        /// <summary>
        /// Resets the progress display and creates a new BackgroundWorker for each parse. All three
        /// handlers are attached before RunWorkerAsync, so no event is missed.
        /// </summary>
        private void AutoStateParseLogs()
        {
            SetProgressSuccess();
            resultBar.Value = 0;
            SetProgressText("Analyzing logs, preparing report and \r\n Calibration Certificates.");
            autoParseBgWorker = new BackgroundWorker();
            autoParseBgWorker.WorkerReportsProgress = true;
            autoParseBgWorker.WorkerSupportsCancellation = true;
            autoParseBgWorker.DoWork += new DoWorkEventHandler(AutoParseBgWorkerDoWork);
            autoParseBgWorker.ProgressChanged += new ProgressChangedEventHandler(AutoParseBgProgressChanged);
            autoParseBgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AutoParseBgWorkerCompleted);
            autoParseBgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread. Invoke blocks until the UI-thread delegate has filled
        /// autoParseWorker, so the parse below starts with complete settings.
        /// </summary>
        private void AutoParseBgWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // The controls are read, and the certificate list replaced, on the UI thread.
            Invoke((MethodInvoker)delegate
            {
                autoParseWorker.reportPath = autoReportPath.Text;
                autoParseWorker.logPath = LogDest;

                autoParseWorker.alertLimits = new AlertLimits();
                // The event period is converted to hours. Example: 2 days and 6 hours give 6 +
                // 2*24 = 54.
                autoParseWorker.alertLimits.eventPeriodHours = (int)autoEventPeriodHours.Value + (int)autoEventPeriodDays.Value * 24;
                autoParseWorker.alertLimits.notBumpInDays = (int)autoNotBumpedIn.Value;
                autoParseWorker.alertLimits.notCalInDays = (int)autoNotCalIn.Value;
                autoParseWorker.alertLimits.lastBumpFail = autoLastBumpFailed.Checked;
                autoParseWorker.alertLimits.lastCalFail = autoLastCalFailed.Checked;

                autoParseWorker.alertLimits.Low = autoLowAlarmAlert.Checked;
                autoParseWorker.alertLimits.High = autoHighAlarmAlert.Checked;
                autoParseWorker.alertLimits.TWA = autoTWAAlarmAlert.Checked;
                autoParseWorker.alertLimits.STEL = autoSTELAlarmAlert.Checked;

                // Minimum alarm durations per gas. O2 and LEL have only low and high limits, H2S
                // and CO also have TWA and STEL.
                autoParseWorker.alertLimits.H2SLow = (int)autoLowAlarmMinDurationH2S.Value;
                autoParseWorker.alertLimits.H2SHigh = (int)autoHighAlarmMinDurationH2S.Value;
                autoParseWorker.alertLimits.H2STWA = (int)autoTWAAlarmMinDurationH2S.Value;
                autoParseWorker.alertLimits.H2SSTEL = (int)autoSTELAlarmMinDurationH2S.Value;

                autoParseWorker.alertLimits.COLow = (int)autoLowAlarmMinDurationCO.Value;
                autoParseWorker.alertLimits.COHigh = (int)autoHighAlarmMinDurationCO.Value;
                autoParseWorker.alertLimits.COTWA = (int)autoTWAAlarmMinDurationCO.Value;
                autoParseWorker.alertLimits.COSTEL = (int)autoSTELAlarmMinDurationCO.Value;

                autoParseWorker.alertLimits.O2Low = (int)autoLowAlarmMinDurationO2.Value;
                autoParseWorker.alertLimits.O2High = (int)autoHighAlarmMinDurationO2.Value;

                autoParseWorker.alertLimits.LELLow = (int)autoLowAlarmMinDurationLEL.Value;
                autoParseWorker.alertLimits.LELHigh = (int)autoHighAlarmMinDurationLEL.Value;

                // A new certificate list is created for every parse and shared with the parse
                // worker, which fills it. The completion handler then saves it and shows it on the
                // certificate tab.
                mainCalCertList = new CalCertList();
                autoParseWorker.CalCertList = mainCalCertList;
            });
            // The long parse runs here, off the UI thread, using the settings copied above.
            autoParseWorker.DoWork(sender, e);
        }

        private void AutoParseBgProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The cast assumes every progress report carries a string as UserState.
            string message = (string)e.UserState;  //user's progress message
            SetProgressText(message);
            resultBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Completion handler, async void because it is an event handler. It shows the error,
        /// cancel or success outcome, and on success distributes the report. It then saves the
        /// certificate list, refreshes the certificate tab, and either starts the sleep in auto
        /// mode or re-enables manual controls.
        /// </summary>
        private async void AutoParseBgWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if ((e.Error != null))
            {
                SetProgressFail();
                resultBar.Value = 100;
                SetProgressText(e.Error.Message);
                Console.WriteLine("ERROR: AutoParseBgWorker Error:" + e.Error);
            }
            else if (e.Cancelled)
            {
                //operation was cancelled			
                SetProgressSuccess();
                resultBar.Value = 0;
                SetProgressText("Parsing of Logs Canceled");
            }
            else
            {
                resultBar.Value = 100;
                AutoReportTabUpdate();
                // Awaiting keeps the form responsive during distribution. The certificate save
                // below runs only after every distribution step has finished.
                await AutoReportDistribute();
            }
            // Also runs after an error or a cancel, saving whatever certificates the worker
            // collected into calCert.bin in LogDest. Its message replaces the distribution
            // messages.
            if (mainCalCertList.calCertList.Count > 0)
            {
                if (mainCalCertList.save(LogDest + @"\" + @"calCert.bin") == true)
                {
                    SetProgressSuccess();
                    resultBar.Value = 100;
                    SetProgressText("Saved calibration certificates.");
                }
                else
                {
                    SetProgressFail();
                    resultBar.Value = 100;
                    SetProgressText("FAILED to save calibration certificates.");
                }
            }
            else
            {
                SetProgressWarning();
                resultBar.Value = 100;
                SetProgressText("No valid calibration certificates available to be saved.");
            }

            UpdateCalCertTab();

            if (AutoModeIsActive())
            {
                //auto mode and scan is complete
                AutoTimerFromBgWorkerStart();   //start the sleep
            }
            else
            {
                controlSelection(controlState.NONE);
                SetRadioButtonsEnable(true);
            }
        }
        /// <summary>
        /// Distributes the report in a fixed order: email, web report upload, timestamped archive,
        /// network copy, then an optional log upload. Each step reads Report.html from LogDest
        /// itself and skips its work when the file is missing.
        /// </summary>
        private async Task AutoReportDistribute()
        {
            SetProgressText("Distributing Report.");
            SetProgressSuccess();
            resultBar.Value = 0;

            await DirectEmailReport();
            await webReportPost();
            ArchiveReport();
            NetworkDuplicateReportSave();
            if (webReporsUploadLogs.Checked)
            {
                await WebLogUpload();
            }
            else
            {
                SetProgressText("Upload of Logs is disabled.");
            }

            resultBar.Value = 100;
        }
        /// <summary>
        /// Uploads the logs one at a time on a pool thread and stops after the first failed upload.
        /// webPost is closed afterwards in every case that returns normally.
        /// </summary>
        private async Task WebLogUpload()
        {
            SetProgressText("Uploading Logs.");
            SetProgressSuccess();
            resultBar.Value = 0;

            // Uses the server URL from the form, or dockServerURL when the box is empty, and makes
            // sure it ends with "/".
            string webAddress = (webURL.Text != "" ? webURL.Text : dockServerURL);
            webAddress = webAddress.EndsWith("/") ? webAddress : webAddress + "/";
            WebLogPost webPost = new WebLogPost(LogDest + "\\", webAddress, webUser.Text, webPassword.Text);
            int numUploads = webPost.numLogs;
            int i = 0;
            bool success = true;
            while (success && (i < numUploads))
            {
                success = await Task.Run(() => webPost.UploadNextLog());
                SetProgressText("Log:" + (i + 1) + " of " + numUploads + " " + webPost.UploadStatus() + "   file:" + webPost.UploadFileName());
                // The bar shows the share done before the current log. Example: with 4 logs it
                // shows 0, 25, 50, 75, then 100 after the loop. With 0 logs the loop never runs,
                // so there is no division by zero.
                resultBar.Value = ((i++) * 100) / numUploads;
            }
            webPost.Close();
            resultBar.Value = 100;
        }

        /// <summary>
        /// Shows the latest Report.html in the report browser. A read or display error is only
        /// logged to the console.
        /// </summary>
        private void AutoReportTabUpdate()
        {
            //Update our report browser with the HTML file from 
            string reportFile = LogDest + "\\" + "Report.html";
            if (File.Exists(reportFile))
            {
                try
                {
                    string reportContent = File.ReadAllText(reportFile);
                    // Setting DocumentText first gives the control a Document, so the OpenNew and
                    // Write calls have a document to act on.
                    webBrowser1.DocumentText = "0";
                    webBrowser1.Document.OpenNew(true);
                    webBrowser1.Document.Write(reportContent);
                    webBrowser1.Refresh();
                }
                catch (Exception)
                {
                    Console.WriteLine("ERROR: Could not read reportfile.");
                }
            }
        }

        /// <summary>
        /// Copies Report.html into a "reports" subfolder of LogDest under a timestamped name,
        /// creating the folder when needed. Errors are ignored.
        /// </summary>
        private void ArchiveReport()
        {
            string reportFile = LogDest + "\\" + "Report.html";
            if (File.Exists(reportFile))
            {
                try
                {
                    string reportContent = File.ReadAllText(reportFile);
                    string archivePath = LogDest + "\\" + "reports" + "\\";
                    if (!Directory.Exists(archivePath))
                    {
                        Directory.CreateDirectory(archivePath);
                    }
                    // The time part uses hyphens, since colons are not allowed in Windows file
                    // names. A second run within the same second overwrites the previous copy.
                    string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");

                    string archiveFile = LogDest + "\\" + "reports" + "\\" + "GCT Report " + timestamp + ".html";

                    File.WriteAllText(archiveFile, reportContent);

                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Copies Report.html into the user-chosen report folder, overwriting any earlier copy
        /// there. Errors are ignored.
        /// </summary>
        private void NetworkDuplicateReportSave()
        {
            string reportFile = LogDest + "\\" + "Report.html";
            if (File.Exists(reportFile))
            {
                try
                {
                    string reportContent = File.ReadAllText(reportFile);
                    string duplicateReportFile = autoReportPath.Text + "\\" + "Report.html";

                    // Nothing is written when no folder is set or the folder does not exist.
                    if ((autoReportPath.Text != "") && (Directory.Exists(autoReportPath.Text)))
                    {
                        File.WriteAllText(duplicateReportFile, reportContent);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Reads Report.html and emails it. Any exception from reading, building addresses or
        /// sending is swallowed here.
        /// </summary>
        private async Task DirectEmailReport()
        {
            string reportFile = LogDest + "\\" + "Report.html";
            if (File.Exists(reportFile))
            {
                try
                {
                    string reportContent = File.ReadAllText(reportFile);
                    await DirectEmailReport(reportContent);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Sends the report only when the from address, recipients, password, server, a nonzero
        /// port and the content are all present; otherwise it returns silently.
        /// </summary>
        async Task DirectEmailReport(string content)
        {
            if ((autoEmailFrom.Text != "") && (autoEmailTo.Text != "") &&
                (autoEmailPassword.Text != "") && (content != "") && ((int)autoEmailPort.Value != 0) &&
                (autoEmailServer.Text != ""))
            {
                SetProgressText("Emailing Report");
                SetProgressSuccess();
                resultBar.Value = 0;

                String errorMessage = "";
                String errorDetail = "";
                var fromAddress = new MailAddress(autoEmailFrom.Text, autoEmailFrom.Text);

                var toAddress = new MailAddressCollection();
                // Recipients are separated by semicolons and empty entries are dropped. A
                // malformed address makes MailAddress throw before the send try, so the caller's
                // catch handles it.
                string[] emails = autoEmailTo.Text.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);                
                foreach (string email in emails)
                {
                    toAddress.Add(new MailAddress(email));
                }              

                string fromPassword = autoEmailPassword.Text;

                String timestamp = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
                var subject = "FenviVan Report " + timestamp;
                var body = content;
                // Removes the doctype line before the HTML is used as the mail body.
                body = body.Replace("<!DOCTYPE html>", "");

                // The SMTP login uses the from address as the user name.
                var smtp = new SmtpClient
                {
                    Host = autoEmailServer.Text,
                    Port = (int)autoEmailPort.Value,
                    EnableSsl = autoEmailSSL.Checked,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    UseDefaultCredentials = false,
                    Credentials = new NetworkCredential(fromAddress.Address, fromPassword)
                };
                try
                {
                    using (var message = new MailMessage()
                    {
                        From = fromAddress,
                        Subject = subject,
                        Body = body,
                        BodyEncoding = Encoding.UTF8,
                        IsBodyHtml = true,
                    })
                    {
                        // The collection's ToString gives a comma-separated address list, which
                        // To.Add parses back into the separate recipients.
                        message.To.Add(toAddress.ToString());
                        await smtp.SendMailAsync(message);

                        SetProgressText("Direct Email Report sent out.");
                        SetProgressSuccess();
                        resultBar.Value = 100;
                        // These waits hold the success or failure text on screen before the next
                        // distribution step replaces it; the form keeps answering meanwhile.
                        await Task.Delay(1000);
                    }
                }
                catch (SmtpException e)
                {
                    errorMessage = "Server hostname is invalid: " + e.Message;
                    errorDetail = "Complete Exception:" + "\r\n" + e.ToString();
                }
                catch (InvalidOperationException e)
                {
                    errorMessage = "Server hostname is missing: " + e.Message;
                    errorDetail = "Complete Exception:" + "\r\n" + e.ToString();
                }
                catch (Exception e)
                {
                    if (e == null)
                    {
                        errorMessage = "Unknown email error";
                    }
                    else
                    {
                        errorMessage = "Failed to send direct Email Report! (" + e.Message + ") inner exception: (" + (e.InnerException != null ? e.InnerException.Message : "") + ")";
                        errorDetail = "Complete Exception:" + "\r\n" + e.ToString();
                    }
                }
                // The client is disposed after the send attempt on both the success and the
                // failure path.
                smtp.Dispose();

                // A failure message stays on screen for 5 seconds, longer than the 1-second
                // success message.
                if (errorMessage != "")
                {
                    SetProgressText(errorMessage);
                    Console.WriteLine("ERROR: " + errorDetail);
                    SetProgressFail();
                    resultBar.Value = 100;
                    await Task.Delay(5000);
                }
            }
        }

        /// <summary>
        /// Posts Report.html as a multipart form to the server's uploader path, with at most 2
        /// attempts, and only when a web user and password are set. An attempt succeeds when the
        /// response contains "Uploaded OK". When a report email address is given, "Mail succeeded"
        /// is checked as well. The result is shown for 1 s on success and 5 s on failure.
        /// </summary>
        private async Task webReportPost()
        {
            //Now try to upload:
            int retries = 2;
            bool success = false;
            string reportFile = LogDest + "\\" + "Report.html";
            string webAddress = (webURL.Text != "" ? webURL.Text : dockServerURL);
            webAddress = webAddress.EndsWith("/") ? webAddress : webAddress + "/";
            webAddress += dockServerUploader;
            if ((webUser.Text != "") && (webPassword.Text != "") && File.Exists(reportFile))
            {
                SetProgressText("Uploading report to web server.");
                SetProgressSuccess();
                resultBar.Value = 0;
                while ((retries > 0) && (success == false))
                {
                    // The counter is decremented before the attempt, so two passes run at most,
                    // and an exception simply moves on to the next pass.
                    retries = retries - 1;
                    try
                    {
                        // FileShare.ReadWrite lets the file open even while another handle holds
                        // it open for writing.
                        using (var fs = File.Open(reportFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            var files = new[] { new UploadFile
                                                {
                                                    Name = "fileToUpload", //This is required by the web server
                                                    Filename = Path.GetFileName(reportFile),
                                                    ContentType = "text/html",
                                                    Stream = fs
                                                } };
                            var vals = new NameValueCollection
                            {
                               //These are CaSe sensitive for this server PHP script
                                 {"submit", "Upload Report"},
                                    { "client", webUser.Text },
                                    { "pass", webPassword.Text }
                            };
                            if (webEmailReportsTo.Text != "")
                            {
                                vals.Add("email", webEmailReportsTo.Text);
                            }

                            // The blocking HTTP upload runs on a pool thread so the form keeps
                            // answering.
                            var response = await Task.Run(() => UploadFiles(webAddress, files, vals));
                            // The response bytes are decoded with the system's default code page
                            // before the text checks.
                            var responseString = Encoding.Default.GetString(response);
                            if (responseString.Contains("Uploaded OK"))
                            {
                                SetProgressSuccess();
                                success = true;
                                if (webEmailReportsTo.Text != "")
                                {
                                    if (responseString.Contains("Mail succeeded"))
                                    {
                                        SetProgressSuccess();
                                        SetProgressText("Server accepted report for email.");
                                    }
                                    else
                                    {
                                        SetProgressFail();
                                        SetProgressText("Server failed to send report email!");
                                        Console.WriteLine("Error: Web Server failed to send report email!");
                                        await Task.Delay(1000);

                                    }

                                }
                            }
                        }
                    }

                    catch (Exception e)
                    {
                        Console.WriteLine("ERROR: " + "\r\n" + e.Message + "\r\n");
                    }
                }
                if (success)
                {
                    SetProgressText("Web Report uploaded");
                    SetProgressSuccess();
                    resultBar.Value = 100;
                    await Task.Delay(1000);
                }
                else
                {
                    string errorMsg = "Failed to upload web report!";
                    SetProgressText(errorMsg);
                    SetProgressFail();
                    resultBar.Value = 100;
                    await Task.Delay(5000);
                    Console.WriteLine("ERROR: " + errorMsg);
                }
            }
        }

        /// <summary>
        /// Builds a multipart/form-data body by hand: one part per form value, then one per file,
        /// then the closing delimiter. Returns the raw response bytes. A request or HTTP error
        /// status throws to the caller.
        /// </summary>
        public byte[] UploadFiles(string address, IEnumerable<UploadFile> files, NameValueCollection values)
        {
            var request = WebRequest.Create(address);
            request.Method = "POST";
            request.ContentType = "text/html";

            // The boundary comes from the current tick count in hex, which makes it unlikely to
            // occur inside the uploaded content.
            var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x", System.Globalization.NumberFormatInfo.InvariantInfo);
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            // Inside the body, each part opens with "--" plus the header's boundary, so the prefix
            // is added once here.
            boundary = "--" + boundary;

            using (var requestStream = request.GetRequestStream())
            {
                // Write the values
                foreach (string name in values.Keys)
                {
                    var buffer = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                    requestStream.Write(buffer, 0, buffer.Length);
                    // The header ends with two newlines, leaving the blank line that multipart
                    // needs before the value.
                    buffer = Encoding.ASCII.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"{1}{1}", name, Environment.NewLine));
                    requestStream.Write(buffer, 0, buffer.Length);
                    buffer = Encoding.UTF8.GetBytes(values[name] + Environment.NewLine);
                    requestStream.Write(buffer, 0, buffer.Length);
                }

                // Write the files
                foreach (var file in files)
                {
                    var buffer = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                    requestStream.Write(buffer, 0, buffer.Length);
                    // The file header is encoded as UTF-8 so non-ASCII file names survive.
                    buffer = Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}", file.Name, file.Filename, Environment.NewLine));
                    requestStream.Write(buffer, 0, buffer.Length);
                    buffer = Encoding.ASCII.GetBytes(string.Format("Content-Type: {0}{1}{1}", file.ContentType, Environment.NewLine));
                    requestStream.Write(buffer, 0, buffer.Length);
                    // The file is copied from the stream's current position to its end.
                    file.Stream.CopyTo(requestStream);
                    buffer = Encoding.ASCII.GetBytes(Environment.NewLine);
                    requestStream.Write(buffer, 0, buffer.Length);
                }

                // The closing delimiter is the boundary followed by "--". Leaving the using block
                // closes the request stream before GetResponse.
                var boundaryBuffer = Encoding.ASCII.GetBytes(boundary + "--");
                requestStream.Write(boundaryBuffer, 0, boundaryBuffer.Length);
            }
            //Validate server certificates
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
            // The certificate callback set just above is process-wide and applies to this and
            // every later request.
            using (var response = request.GetResponse())
            using (var responseStream = response.GetResponseStream())
            using (var stream = new MemoryStream())
            {
                responseStream.CopyTo(stream);
                return stream.ToArray();
            }

        }
        /// <summary>
        /// Accepts a server certificate only when .NET reports no SSL policy errors.
        /// </summary>
        public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Switches Console output between the console tab writer and the saved StandardOutput. The
        /// stop note goes straight into the text box because console output is about to leave it.
        /// </summary>
        private void CaptureConsoleOutputCheckedChanged(object sender, EventArgs e)
        {
            if (CaptureConsoleOutput.Checked)
            {
                Console.SetOut(consoleTabWriter);
                Console.WriteLine("NOTE: Redirecting output to the text box.");
            }
            else
            {
                tabConsoleTextBox.AppendText("NOTE: Stopped redirecting console output to the text box.\r\n");
                Console.SetOut(StandardOutput);
            }
        }

        private void tabConsoleClearClick(object sender, EventArgs e)
        {
            tabConsoleTextBox.Text = "";
        }

        /// <summary>
        /// Opens dockServerURL with the system's default handler.
        /// </summary>
        private void DockServerLinkClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(dockServerURL);
        }
        /// <summary>
        /// Shrinks each loaded certificate page to 85% when it finishes loading.
        /// </summary>
        private void calCertWebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            calCertWebBrowser.Document.Body.Style = "zoom:85%;";
        }

        /// <summary>
        /// Rebuilds the certificate combo from certificates whose selection string is not empty.
        /// With none, it shows the placeholder item disabled. Either way index 0 exists, so
        /// selecting it cannot throw, and the selected certificate is then loaded.
        /// </summary>
        private void UpdateCalCertTab()
        {
            //Update comboBox:
            calCertComboBox.Items.Clear();
            calCertWebBrowser.DocumentText = "";
            bool found = false;
            if (mainCalCertList.calCertList.Count > 0)
            {
                foreach (CalCert cc in mainCalCertList.calCertList)
                {
                    string calCertSelString = cc.BuildCalCertSelString();
                    if (calCertSelString != "")
                    {
                        calCertComboBox.Items.Add(calCertSelString);
                        found = true;
                    }
                }
            }
            if (found)
            {
                calCertComboBox.Enabled = true;
            }
            else
            {
                calCertComboBox.Items.Add(noCalCertSelString);
                calCertComboBox.Enabled = false;
            }
            calCertComboBox.SelectedIndex = 0;
            CalCertTabLoadSelectedCertificate();
        }
        /// <summary>
        /// Renders the selected certificate with the preparer name. It shows noPreparedBy when the
        /// name is empty, noCalCertData when the selection string is not found in the list, and a
        /// blank page when the placeholder is selected.
        /// </summary>
        public void CalCertTabLoadSelectedCertificate()
        {
            if ((calCertPreparedBy.Text != "") && (calCertComboBox.SelectedItem.ToString() != noCalCertSelString))
            {
                int index = mainCalCertList.IndexOfCalCertSelString(calCertComboBox.SelectedItem.ToString());
                if (index >= 0)
                {
                    calCertWebBrowser.DocumentText = mainCalCertList.calCertList[index].buildHtmlCalCert(calCertPreparedBy.Text);
                }
                else
                {
                    calCertWebBrowser.DocumentText = noCalCertData;
                }
            }
            else
            {
                if (calCertPreparedBy.Text == "")
                {
                    calCertWebBrowser.DocumentText = noPreparedBy;
                }
                else
                {
                    calCertWebBrowser.DocumentText = "";
                }
            }
        }

        private void calCertComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            CalCertTabLoadSelectedCertificate();
        }

        private void calCertPreparedByTextChanged(object sender, EventArgs e)
        {
            CalCertTabLoadSelectedCertificate();
        }

        private void calCertPrintPreview_Click(object sender, EventArgs e)
        {
            // Acts only with a preparer name, a real selection and a certificate listing at least
            // one gas; otherwise the click does nothing.
            if ((calCertPreparedBy.Text != "") && (calCertComboBox.SelectedItem.ToString() != noCalCertSelString))
            {
                int index = mainCalCertList.IndexOfCalCertSelString(calCertComboBox.SelectedItem.ToString());
                if ((index >= 0) && (calCertPreparedBy.Text != "") && (mainCalCertList.calCertList[index].gasList.Count > 0))
                {
                    CalCertPrint cp = new CalCertPrint();
                    // This handler and calCertPrint_Click differ only in the true or false passed
                    // as Print's last argument.
                    cp.Print(mainCalCertList.calCertList[index], calCertPreparedBy.Text, true);
                }
            }
        }

        private void calCertPrint_Click(object sender, EventArgs e)
        {
            if ((calCertPreparedBy.Text != "") && (calCertComboBox.SelectedItem.ToString() != noCalCertSelString))
            {
                int index = mainCalCertList.IndexOfCalCertSelString(calCertComboBox.SelectedItem.ToString());
                if ((index >= 0) && (calCertPreparedBy.Text != "") && (mainCalCertList.calCertList[index].gasList.Count > 0))
                {
                    CalCertPrint cp = new CalCertPrint();
                    cp.Print(mainCalCertList.calCertList[index], calCertPreparedBy.Text, false);
                }
            }
        }

        /// <summary>
        /// Opens the browser's own print dialog for the displayed certificate.
        /// </summary>
        private void calCertSetupButton_Click(object sender, EventArgs e)
        {
            calCertWebBrowser.ShowPrintDialog();
        }

        private void tabCalCert_Enter(object sender, EventArgs e)
        {
            CalCertTabLoadSelectedCertificate();
        }
        /// <summary>
        /// Raises the flag that AutoTimerElapsed checks each second, so a running sleep picks up
        /// the new poll time.
        /// </summary>
        private void dateTimePollValueChanged(object sender, EventArgs e)
        {
            pollScheduleChanged = true;
        }
        /// <summary>
        /// Appends each dock found by discovery in the IP combo to the poll list, one per line,
        /// unless its IP is already listed. A newline is added only between entries, never before
        /// the first.
        /// </summary>
        private void bImportDiscoveredDocks_Click(object sender, EventArgs e)
        {
            for (int controlIP = 0; controlIP < cbEthernetIPSelection.Items.Count; controlIP++)
            {
                string dockIpStr = (cbEthernetIPSelection.GetItemText(cbEthernetIPSelection.Items[controlIP]));
                if (dockIpStr.EndsWith("~"))
                {//remove trailing "~" from sequential dock discovery
                    // Strips the "~" first so both the duplicate check and the stored text use the
                    // bare address.
                    dockIpStr = dockIpStr.Substring(0, dockIpStr.Length - 1);
                }
                if (!autoDockPollSelectionHasIp(EthDockIpFromString(dockIpStr)))
                {
                    if (autoDockPollSelection.Text != "")
                    {
                        autoDockPollSelection.AppendText("\r\n");
                    }
                    autoDockPollSelection.AppendText(dockIpStr);

                }
            }
        }
        private void discoveryPort_ValueChanged(object sender, EventArgs e)
        {
            // Passes the new discovery port to the dock search.
            EthDockSearchDiscoveryPort = (int)discoveryPort.Value;
        }
        private void autoButton_Click(object sender, EventArgs e)
        {
            // A manual start also asks for the fast dock search before AutoInit.
            EthDockSearchWorkerFastSearch = true;
            AutoInit();
        }
        private void AboutButton_Click(object sender, EventArgs e)
        {
            GCT.Controls.About.AboutBox form = new GCT.Controls.About.AboutBox(System.Reflection.Assembly.GetExecutingAssembly());
            form.ShowDialog();
        }

        /// <summary>
        /// Sets the shared epochTime format. DateTimeFormatString returns the same two formats from
        /// the same radio button.
        /// </summary>
        private void rbYYYYMMDD_CheckedChanged(object sender, EventArgs e)
        {
            epochTime.dateTimeFormat = rbYYYYMMDD.Checked ? "yyyy/MM/dd HH:mm:ss" : "dd/MM/yyyy HH:mm:ss";
        }

        String DateTimeFormatString()
        {
            return rbYYYYMMDD.Checked ? "yyyy/MM/dd HH:mm:ss" : "dd/MM/yyyy HH:mm:ss";
        }

        /// <summary>
        /// The unit field is enabled only while its LED option is ticked; the two handlers below do
        /// the same for their own controls.
        /// </summary>
        void activityLedEnableMgcUnit_CheckedChanged(object sender, EventArgs e)
        {
            actLedMgcUnit.Enabled = actLedMgc.Checked;
        }

        void activityLedEnableMgcPumpUnit_CheckedChanged(object sender, EventArgs e)
        {
            actLedMgcPumpUnit.Enabled = actLedMgcPump.Checked;
        }

        void activityLedEnableMgcSUnit_CheckedChanged(object sender, EventArgs e)
        {
            actLedMgcSUnit.Enabled = actLedMgcS.Checked;
        }
    }
}
