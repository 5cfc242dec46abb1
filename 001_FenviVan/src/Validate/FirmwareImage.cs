using System;

namespace FenviVan.Validate
{
    // SKELETON (issue 3)
    public static class FirmwareImage
    {
        public static bool IsValid(string path) { throw new NotImplementedException(); }
    }
}
