/*
 * Builds the file transfers that put firmware onto a dock, and writes configuration and firmware
 * onto a USB key. WriteIrDetectorFwFiles adds commands to a caller's queue: one DeleteFiles for
 * each product whose image must be replaced, then a single WriteFiles that pairs dock paths with
 * local paths. WriteUsbConfigFiles copies the cfg files staged in the temp directory into the
 * key's config folders. It then calls WriteUsbFwFile for each product, which clears that product's
 * firmware folder and copies in the chosen image. Progress is reported through resultBar and the
 * SetProgress helpers. Most copy errors only mark the run failed, but a failed firmware copy
 * throws and ends the whole write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;				
using FenviVan;
using Properties = FenviVan.Properties;

namespace FenviVan
{
    public partial class FenviVanForm
    {

        #region IR Detector Configuration File saving and loading

        /// <summary>
        /// dockFiles and localFiles are kept paired by index, because each WriteIrFwFile call adds
        /// one entry to both or to neither. Every DeleteFiles command that WriteIrFwFile adds lands
        /// in cmds before the single WriteFiles command added at the end.
        /// </summary>
        private void WriteIrDetectorFwFiles(List<DockWorkerArgs> cmds)
        {
            List<string> localFiles = new List<string>();
            List<FileWithUserId> dockFiles = new List<FileWithUserId>();

            // The sgc image is always considered, while each MGC variant is considered only when
            // its tab is shown on the form.
            WriteIrFwFile(cmds, dockFiles, localFiles, sgcImagePath.Text, _sgcFolderName);

            if (reportTab.TabPages.Contains(tabPageMgc))
            {
                WriteIrFwFile(cmds, dockFiles, localFiles, mgcImagePath.Text, MgcFolderName);
            }

            if (reportTab.TabPages.Contains(tabPageMgcPump))
            {
                WriteIrFwFile(cmds, dockFiles, localFiles, mgcPumpImagePath.Text, MgcPumpFolderName);
            }

            if (reportTab.TabPages.Contains(tabPageMgcS))
            {
                WriteIrFwFile(cmds, dockFiles, localFiles, mgcSImagePath.Text, MgcSFolderName);
            }

            // The WriteFiles command is added even when no image qualified, in which case both
            // lists are empty.
            cmds.Add(new DockWorkerArgs(DockWorkerArgs.WorkerType.WriteFiles, null, dockFiles, localFiles));
        }

        private void WriteIrFwFile(List<DockWorkerArgs> cmds, List<FileWithUserId> dockFiles, List<string> localFiles, string fwImage, string productName)
        {
            // images already on the dock are not written again
            if (fwImage.StartsWith("a:/firmware/"))
            {
                // A path already in dock form, such as one chosen from the dock's listing, needs
                // no transfer, and its folder is not wiped.
                return;
            }

            // An empty or blank path queues nothing, so that product's firmware folder on the dock
            // stays as it is.
            if (!String.IsNullOrWhiteSpace(fwImage))
            {
                // The product's whole dock firmware folder is wiped, so after the write only the
                // new image is left in it.
                cmds.Add(new DockWorkerArgs(
                    DockWorkerArgs.WorkerType.DeleteFiles, 
                    null, 
                    "a:/firmware/" + productName + "/*.*", 
                    null));
                try
                {
                    // Uri accepts an absolute local path and exposes it through LocalPath. For
                    // example, a path of the form C:\fw\img.bin becomes
                    // a:/firmware/<productName>/img.bin on the dock. A relative path such as
                    // fw.bin makes the Uri constructor throw, which ends in the wrapped exception
                    // below.
                    Uri fwUri = new Uri(fwImage);
                    dockFiles.Add(new FileWithUserId("a:/firmware/" + productName + "/" + Path.GetFileName(fwUri.LocalPath)));
                    // The local source is added at the same index as its dock destination.
                    localFiles.Add(fwImage);
                }
                catch (Exception ex)
                {
                    // The DeleteFiles command added above stays in cmds when this exception is
                    // thrown.
                    throw new Exception("Could not write firmware file", ex);
                }
            }
        }
        
        #endregion

        #region USB Key file saving and loading

        /// <summary>
        ///    Write all USB key files from GUI
        /// </summary>
        private void WriteUsbConfigFiles()
        {
            // write the dock configuration file to key

            var path = _usbPath + "\\config\\";
            // If the key already has a config\ts-sgc directory, that name is reused for the dock
            // folder, the dock cfg file and the dock firmware folder. Otherwise _dockFileName is
            // used.
            var dockName = Directory.Exists(path + "ts-sgc") ? "ts-sgc" : _dockFileName;
            path += dockName;

            // The bar and the fail state are reset first, so ProgressBarIsFail at the end reflects
            // only this run.
            SetProgressSuccess();
            resultBar.Value = 0;
            // A plain file that has the directory's name is removed first, because CreateDirectory
            // cannot succeed while it exists.
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception)
                {
                }
            }
            try
            {
                // Errors are ignored here, and the Directory.Exists check below decides whether to
                // go on.
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
            }
            // Only a missing dock directory aborts the write. Each later copy failure marks the
            // run failed, and the other files are still written.
            if (!Directory.Exists(path))
            {
                SetProgressFail();
                resultBar.Value = 100;
                SetProgressText(Properties.Resources.FenviVanForm_WriteUsbConfigFiles_Error_writing_to_disk);
                return;
            }
            try
            {
                // The source is always named by _dockFileName but the target by dockName. With the
                // old layout, the temp copy is therefore written as ts-sgc.cfg.
                File.Copy(Path.GetTempPath() + "\\" + _dockFileName + ".cfg", path + "\\" + dockName + ".cfg", true);
            }
            catch (Exception)
            {
                SetProgressFail();
            }
            path = _usbPath + "\\config\\" + _sgcFolderName;
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
            }
            path += "\\";
            // Twenty is added for each gas type before its copy, so the bar moves even when that
            // copy fails.
            foreach (var gas in _sgcGasTypes)
            {
                resultBar.Value = resultBar.Value + 20;
                var fileName = gas + ".cfg";
                try
                {
                    File.Copy(Path.GetTempPath() + "\\" + fileName, path + fileName, true);
                }
                catch (Exception)
                {
                    SetProgressFail();
                }
            }
            // The sgc firmware goes after the sgc cfg files. Each MGC block below repeats the same
            // steps: create the folder, copy its cfg from temp, then write its firmware.
            WriteUsbFwFile(sgcImagePath, _sgcFolderName);
            if (reportTab.TabPages.Contains(tabPageMgc))
            {
                path = _usbPath + "\\config\\MGC";
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception)
                {
                }
                path += "\\mgc.cfg";
                try
                {
                    File.Copy(Path.GetTempPath() + "\\mgc.cfg", path, true);
                }
                catch (Exception)
                {
                    SetProgressFail();
                }
                WriteUsbFwFile(mgcImagePath, MgcFolderName);
            }
            if (reportTab.TabPages.Contains(tabPageMgcPump))
            {
                path = _usbPath + "\\config\\MgcPump";
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception)
                {
                }
                path += "\\mgcPump.cfg";
                try
                {
                    File.Copy(Path.GetTempPath() + "\\mgcPump.cfg", path, true);
                }
                catch (Exception)
                {
                    SetProgressFail();
                }
                WriteUsbFwFile(mgcPumpImagePath, MgcPumpFolderName);
            }
            if (reportTab.TabPages.Contains(tabPageMgcS))
            {
                path = _usbPath + "\\config\\MgcSimple";
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception)
                {
                }
                path += "\\mgcSimple.cfg";
                try
                {
                    File.Copy(Path.GetTempPath() + "\\mgcSimple.cfg", path, true);
                }
                catch (Exception)
                {
                    SetProgressFail();
                }
                WriteUsbFwFile(mgcSImagePath, MgcSFolderName);
            }
            // The dock firmware is written last, into the firmware folder named by dockName, which
            // may be ts-sgc.
            WriteUsbFwFile(dockImagePath, dockName);
            resultBar.Value = 100;
            // The final message depends only on whether any step above called SetProgressFail.
            SetProgressText(ProgressBarIsFail() ? Properties.Resources.FenviVanForm_WriteUsbConfigFiles_Error_writing_to_disk : Properties.Resources.FenviVanForm_Successful_);
        }

        /// <summary>
        ///     Write or clear a firmware file to the usb key
        /// </summary>
        /// <param name="fwImage">the TextBox which contains the filename with path</param>
        /// <param name="productName">the name of the production (ie...(dock/sgc/mgc)) which ends up being the name of the directory saved too on the usb key</param>
        private void WriteUsbFwFile(TextBox fwImage, string productName)
        {
            // An empty text box leaves the key's firmware folder for this product untouched.
            if (String.IsNullOrEmpty(fwImage.Text))
            {
                return;
            }


            // if there is an image specified in the fwImage textbox
            // get the file
            FileInfo inFile = null;
            try
            {
                // FileInfo throws on a malformed path, and inFile then stays null.
                inFile = new FileInfo(fwImage.Text);
            }
            catch (Exception)
            {
            }

            // has the user specified a bad file name?
            if (!ValidateFirmwareImage(fwImage.Text, fwImage, FwImageLabel(fwImage)))
            {
                // With a null inFile, the loop below deletes every file in the folder and nothing
                // is copied, so an invalid image clears the product's firmware.
                inFile = null;
            }
            // Each product has its own folder under firmware on the key.
            var path = _usbPath + "\\firmware\\" + productName;
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
            }
            // clear old firmware files
            var directory = new DirectoryInfo(path);
            // If the folder could not be created, nothing is deleted or copied, and no failure is
            // reported.
            if (directory.Exists)
            {
                bool fileExists = false;
                foreach (var file in directory.GetFiles())
                {
                    // When the chosen image is itself a file in this folder, it is kept. The
                    // FullName comparison is an exact string match.
                    if (inFile != null && inFile.Exists && file.FullName == inFile.FullName)
                    {
                        fileExists = true;
                        continue;
                    }
                    try
                    {
                        // The attributes are reset to Normal first, so a read-only file can still
                        // be deleted. Any failure leaves that file in place.
                        File.SetAttributes(file.FullName, FileAttributes.Normal);
                        file.Delete();
                    }
                    catch (Exception)
                    {
                    }
                }

                // The image is copied only when it exists and was not already found in place.
                if (inFile != null && inFile.Exists && !fileExists)
                {                    
                    // copy new file

                    if (resultBar.Value + 10 < 100)
                    {
                        // The step is applied only if the bar stays below 100. For example, a bar
                        // at 95 stays at 95.
                        resultBar.Value = resultBar.Value + 10;
                    }

                    try
                    {
                        File.Copy(inFile.FullName, path + "\\" + 
                            Path.GetFileName(inFile.Name), true);
                    }
                    catch (Exception ex)
                    {
                        // Unlike the cfg copy failures, this escapes to WriteUsbConfigFiles and
                        // skips its remaining steps and its final progress text.
                        throw new Exception("Could not write firmware file", ex);
                    }
                }
            }
        }
        #endregion
    }
}
