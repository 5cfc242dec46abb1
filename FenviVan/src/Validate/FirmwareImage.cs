using System;
using System.IO;

namespace FenviVan.Validate
{
    /// <summary>
    /// The check of a firmware image chosen for a dock or detector.
    /// </summary>
    public static class FirmwareImage
    {
        /// <summary>
        /// An image is valid when the file exists and is not empty.
        /// </summary>
        public static bool IsValid(string path)
        {
            try
            {
                var image = new FileInfo(path);
                return image.Exists && image.Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
