using System;

namespace FenviVan
{
    public partial class FenviVanForm
    {
        // SKELETON (issue 6)
        private void AutoInit() { throw new NotImplementedException(); }
        private void AutoHandler(bool failed) { throw new NotImplementedException(); }
        private bool AutoModeIsActive() { return !autoEnd; }
        private void AutoTimerFromBgWorkerStart() { throw new NotImplementedException(); }
    }
}
