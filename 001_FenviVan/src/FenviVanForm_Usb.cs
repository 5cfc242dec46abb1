using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace FenviVan
{
    public partial class FenviVanForm
    {
        // SKELETON (issue 3): the USB helper replaces this file.
        private void InitDefaults() { defaults = new Dictionary<string, string>(); }
        private List<Control> GetDockIniControls() { throw new NotImplementedException(); }
        private List<Control> GetSgcIniControls(string gas) { throw new NotImplementedException(); }
        private List<Control> GetMgcIniControls(TabPage page) { throw new NotImplementedException(); }
        private List<CheckBox> GetMgcIniControlEnables(TabPage page) { throw new NotImplementedException(); }
        private void MgcUserMsgCombine(TextBox box) { box.Lines = box.Text.Split('|'); }
        private int DisplayComboBoxFromCheckBoxes(bool showReadings, bool hideClock) { throw new NotImplementedException(); }
        private List<string> FileListingReadUsbDisk() { throw new NotImplementedException(); }
        private void FileListingUpdate(List<string> fileNames) { throw new NotImplementedException(); }
        private bool ValidateFirmwareImage(string file, Control path, Label info) { throw new NotImplementedException(); }
        private Label FwImageLabel(TextBox imagePath) { throw new NotImplementedException(); }
        private void Write(bool fwOnly = false) { throw new NotImplementedException(); }
        private void ConvertLogFiles(List<string> localFiles) { throw new NotImplementedException(); }
        private void SetInventoryFileName() { throw new NotImplementedException(); }
    }
}
