using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace FenviVan
{
    /// <summary>
    /// Persistent history of uploaded logs, stored as "filename,hash" lines in logUploadList.csv. A
    /// log counts as new again when its content hash changes.
    /// </summary>
    public class LogUploadList
    {
        // history of logs that have been uploaded to the server.
        ObservableCollection<LogUploadEntry> logUploadListOfEntries { get; set; }

        // true if the log upload list file was opened correctly, otherwise false.
        bool logUploadListOpen;

        String logUploadListFileName = "";       // Folder + .csv filename
        String path;

        public LogUploadList()
        {
            logUploadListOpen = false;
        }

        /// <summary>
        /// If reading the file throws, the list stays closed. Every log is then reported as to be
        /// uploaded, and nothing is recorded or saved.
        /// </summary>
        public void Open(String Path)
        {
            path = Path;
            logUploadListFileName = path + "\\logUploadList.csv";
            logUploadListOpen = false;
            logUploadListOfEntries = new ObservableCollection<LogUploadEntry>();
            try
            {
                if (File.Exists(logUploadListFileName))
                {
                    // Empty pieces, including the one after the final line break, are skipped.
                    // Close writes "\r\n" line ends; Mono's Environment.NewLine is "\n", which left "\r" on each hash.
                    string[] strEntries = File.ReadAllText(logUploadListFileName).Split(new[] { "\r\n" }, StringSplitOptions.None);
                    foreach(string sEntry in strEntries)
                    {
                        if(sEntry != "")
                        {
                            logUploadListOfEntries.Add(new LogUploadEntry(sEntry));
                        }
                    }
                    logUploadListOpen = true;
                }
                else { logUploadListOpen = true; }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rewrites the whole file from memory. An empty list is not written, so any existing file
        /// is left unchanged.
        /// </summary>
        public void Close()
        {
            String csvTextStr = "";
            if(logUploadListOpen && logUploadListOfEntries.Count > 0)
            {
                foreach(LogUploadEntry entry in logUploadListOfEntries)
                {
                    csvTextStr += entry.AsString() + "\r\n";
                }
                try 
                {
                    System.IO.File.WriteAllText(logUploadListFileName, csvTextStr);
                }
                catch (Exception)
                {  }
            }
            logUploadListOpen = false;
        }

        public bool IsLogToBeUploaded(String logFileName)
        {
            bool lUpload = true;            // "upload the log" until its found in the list

            if(logUploadListOpen)
            {
                // Clearing the cache forces the hash to be read from the file now, so a changed
                // file is detected.
                clearCachedHash();
                int index = IndexOf(logFileName);
                // The file is hashed only when its name is already in the history.
                if (index >= 0 && logUploadListOfEntries[index].hash == GetHash(logFileName))
                {
                    lUpload = false;        // log file has been previously uploaded. Dont upload again.
                }
            }
            return lUpload;
        }

        public void MarkLogUploaded(String LogFileName)
        {
            if(logUploadListOpen)
            {
                int index = IndexOf(LogFileName);
                if (index >= 0)
                {
                    // Called with the same name right after IsLogToBeUploaded, GetHash returns the
                    // cached hash instead of reading the file again.
                    logUploadListOfEntries[index].hash = GetHash(LogFileName);
                }
                else
                {
                    logUploadListOfEntries.Add(new LogUploadEntry(LogFileName, GetHash(LogFileName)));
                    clearCachedHash();
                }
            }
        }

        // returns index of LogFileName, or -1 if the file isn't in the list
        // return : 0 <= index < NumLogs
        private int IndexOf(String LogFileName)
        {
            // Linear search; the first entry with a matching name is used.
            bool fFound = false;
            int result = 0;
            foreach (LogUploadEntry entry in logUploadListOfEntries)
            {
                if (entry.logFileName == LogFileName)
                {
                    fFound = true;
                    break;
                }
                result++;
            }
            if(!fFound) { return -1; }
            return result;
        }

        // Compute the SHA hash and return it as a string.
        SHA256 Sha256 = SHA256.Create();
        string cachedHashFileName = "";
        string cachedHash = "";
        private void clearCachedHash()
        {
            cachedHashFileName = "";
            cachedHash = "";
        }
        /// <summary>
        /// Returns the lowercase hex SHA-256 of the file in the log folder, 64 characters long. The
        /// last name and hash are cached, so a check followed by a mark reads the file only once.
        /// </summary>
        private string GetHash(string filename)
        {
            if (cachedHashFileName == filename)
            {
                return cachedHash;
            }
            byte[] bytes;
            using (FileStream f = File.OpenRead(path+"/"+filename))
            {
                bytes = Sha256.ComputeHash(f);
            }
            StringBuilder sBuilder = new StringBuilder();
            foreach(byte b in bytes)
            {
                sBuilder.Append(b.ToString("x2"));
            }
            cachedHashFileName = String.Copy(filename);
            cachedHash = String.Copy(sBuilder.ToString());
            return sBuilder.ToString();

        }

    }

    // this class has the details of a single log
    public class LogUploadEntry
    {
        public string logFileName { get; set; }
        public string hash { get; set; }

        public LogUploadEntry(String Name, String Hash)
        {
            logFileName = Name;
            hash = Hash;
        }

        public LogUploadEntry(String strEntry)      // format of entry in file is "filename,hash\r\n"
        {
            // A line with fewer than two fields leaves both properties null. Fields after the
            // second are ignored, so a file name containing a comma is cut short.
            string[] items = strEntry.Split(',');
            if (items.Length >= 2)
            {
                logFileName = items[0];
                hash = items[1];
            }
        }

        // returns the entry in csv format "DetectorFileName,hash"
        public string AsString()
        {
            return logFileName + "," + hash;
        }

        // returns the header in csv format "DetectorFileName,hash"
        public string StringHeading()
        {
            return "DetectorFileName,hash";
        }
    }
}
