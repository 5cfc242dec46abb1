namespace FenviVan
{
    /// <summary>
    /// One log in the log list: the detector serial (the file name less its extension) and the
    /// name to fetch it by (a full local path on a key, a name below a:/logs/ on a dock).
    /// </summary>
    public class LogListEntry
    {
        public string Serial;
        public string FileName;
    }
}
