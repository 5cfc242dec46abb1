using System;
using System.Collections.Generic;

namespace FenviVan
{
    public partial class FenviVanForm
    {
        // SKELETON (issue 4): the dock helper replaces this file.
        private void StartDockBackground(List<DockWorkerArgs> cmds, bool write) { throw new NotImplementedException(); }
        private void FileListingComplete(DockWorkerArgs worker) { throw new NotImplementedException(); }
        private void FwFileListingComplete(DockWorkerArgs worker) { throw new NotImplementedException(); }
        private void EthDockSearchUpdate(int timeoutMs, bool fast) { throw new NotImplementedException(); }
        private void WriteDockFiles(bool fwOnly) { throw new NotImplementedException(); }
    }
}
