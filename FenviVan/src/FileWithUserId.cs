namespace FenviVan
{
    /// <summary>
    /// A file name on the dock, with the user id and the extra value that may go with it.
    /// </summary>
    public class FileWithUserId
    {
        public string fileName;
        public string userId;
        public string userData;

        public FileWithUserId(string fileName, string userId = null, string userData = null)
        {
            this.fileName = fileName;
            this.userId = userId;
            this.userData = userData;
        }
    }
}
