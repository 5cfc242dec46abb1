using System;
using System.Linq;
using System.Windows.Forms;

namespace FenviVan
{
    public partial class FenviVanForm
    {
        /// <summary>
        /// Starts auto mode: a new parse worker, then the first round from the idle state.
        /// </summary>
        private void AutoInit()
        {
            autoEnd = false;
            rbOpModeEthernetDock.Checked = true;
            controlSelection(controlState.READ);
            SetRadioButtonsEnable(false);
            autoParseWorker = new AutoParseWorker(DateTimeFormatString());
            autoStateCompleted = autoState.idle;
            AutoHandler(false);
        }

        /// <summary>
        /// A manual parse sets the state to idle, so it runs as a manual job while auto mode sleeps.
        /// </summary>
        private bool AutoModeIsActive()
        {
            return !autoEnd && autoStateCompleted != autoState.idle;
        }

        /// <summary>
        /// Runs AutoHandler(false) once the current handler has returned.
        /// </summary>
        private void AutoTimerFromBgWorkerStart()
        {
            BeginInvoke(new MethodInvoker(() => AutoHandler(false)));
        }

        /// <summary>
        /// Moves auto mode on from the state that has just completed.
        /// </summary>
        private void AutoHandler(bool failed)
        {
            switch (autoStateCompleted)
            {
                case autoState.idle:
                    autoStateCompleted = autoState.dockDiscovery;
                    autoDockPollSelectionTocbEthernetIpSelection();
                    EthDockSearchUpdate(1000, EthDockSearchWorkerFastSearch);
                    autoCurrentDock = 0;
                    if (cbEthernetIPSelection.Items.Cast<object>().Any(item => EthDockIpFromString(item.ToString()) != null))
                    {
                        cbEthernetIPSelection.SelectedIndex = autoCurrentDock;
                        AutoStateReadLoglist();
                    }
                    else
                    {
                        AutoStateSleep();
                    }
                    break;
                case autoState.readLogList:
                case autoState.readNextLogList:
                    if (failed)
                    {
                        AutoStateReadNextLoglist();
                    }
                    else
                    {
                        AutoStateReadLogs();
                    }
                    break;
                case autoState.readLogs:
                    if (failed)
                    {
                        AutoStateReadNextLoglist();
                    }
                    else
                    {
                        RenameDockLogToSN();
                        AutoStateWriteFwImages();
                    }
                    break;
                case autoState.writeFwImages:
                    AutoStateReadNextLoglist();
                    break;
                case autoState.parseLogs:
                    AutoStateSleep();
                    break;
            }
            // With no poll time ticked, AutoStateSleep ends auto mode.
            if (!AutoModeIsActive())
            {
                controlSelection(controlState.NONE);
                SetRadioButtonsEnable(true);
            }
        }
    }
}
