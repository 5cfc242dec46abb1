using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

using Microsoft.Win32;

namespace FenviVan
{
    /// <summary>
    /// Uploads the logs found in one folder, one per UploadNextLog call. It skips logs whose name
    /// and content hash are already in the upload history.
    /// </summary>
    public class WebLogPost
    {
        public int numLogs { get; internal set; }         // number of files in the log folder (that are supposed to be uploaded)
        private String logPath               { get; set; } // path to folder holding the logs
        private String url                   { get; set; } // home url of website
        private String webUser               { get; set; } // username to login to server
        private String webPassword           { get; set; } // password to login to server
        private String lastUploadStatus { get; set; }
        private String lastUploadFileName { get; set; }

        private List<String> listLogFileNames;      // list of files found in the log folder
        private LogUploadList logUploadHistoryList; // persistent record of all logs uploaded
        private int UploadLogIndex;                 // index next log in list to upload

        public WebLogPost(String LogPath, String URL, String WebUser, String WebPassword)
        {
            logPath         = String.Copy(LogPath);
            url             = String.Copy(URL);
            webUser         = String.Copy(WebUser);
            webPassword     = String.Copy(WebPassword);
            UploadLogIndex = 0;
            lastUploadFileName = "";
            lastUploadStatus = "ERROR, no upload attempted";

            logUploadHistoryList = new LogUploadList();
            logUploadHistoryList.Open(logPath);

            // The file list is fixed here. Logs added to the folder later are not seen by this
            // instance.
            numLogs = FindLogs();
        }

        private int FindLogs()
        {
            // pick logs from the directory of matching filenames

            string[] fileNames;

            listLogFileNames = new List<String>();

            // The length check counts a backslash and then a fixed-length name. For TS*.csv, 15 means
            // a 14-character name such as TS12345678.csv.
            fileNames = System.IO.Directory.GetFiles(logPath + "\\", "TS*.csv", System.IO.SearchOption.TopDirectoryOnly);
            if (fileNames.Length > 0)
            {
                foreach (string sTest in fileNames)
                {
                    // Mono returns dir\\/name for GetFiles(dir + "\\"): compare the name's length.
                    if (Path.GetFileName(sTest).Length + 1 == 15)
                    {
                        listLogFileNames.Add(sTest);
                    }
                }
            }

            // Each filter pairs with the length at the same index in cntChars. The xlsx names are
            // 15 characters and the S csv names are 14.
            string[] filters = { "M*.xlsx", "P*.xlsx",   "S*.csv",   "D*.xlsx" };
            int[] cntChars   = {       16,          16,         15,         16 };

            for (int i = 0; i < filters.Length; i++)
            {
                fileNames = System.IO.Directory.GetFiles(logPath + "\\", filters[i], System.IO.SearchOption.TopDirectoryOnly);
                if (fileNames.Length > 0)
                {
                    foreach (string sTest in fileNames)
                    {
                        // Mono returns dir\\/name for GetFiles(dir + "\\"): compare the name's length.
                        if (Path.GetFileName(sTest).Length + 1 == cntChars[i])
                        {
                            listLogFileNames.Add(sTest);
                        }
                    }
                }
            }

            return listLogFileNames.Count;
        } // FindLogs

        /// <summary>
        /// Saves the upload history. Without this call, the uploads of this session are not
        /// remembered.
        /// </summary>
        internal void Close()
        {
            logUploadHistoryList.Close();
        }

        /// <summary>
        /// Returns true when the log is uploaded or was uploaded before, and false on failure or
        /// when no logs are left. The index advances even on failure, so this instance does not
        /// retry a failed log.
        /// </summary>
        public bool UploadNextLog()
        {
            bool success = false;

            lastUploadStatus = "ERROR, upload failed";
            lastUploadFileName = "";
            // Have all logs been uploaded already?
            if(UploadLogIndex == listLogFileNames.Count)
            {
                lastUploadStatus = "ERROR, no logs left to upload";
                return false;
            }
            // upload the next log
            string fullPathLogName = listLogFileNames[UploadLogIndex++];
            string logName = Path.GetFileName(fullPathLogName);
            lastUploadFileName = logName;

            // The history is keyed by the file name without its folder.
            if (logUploadHistoryList.IsLogToBeUploaded(logName))
            {
                success = UploadFile(fullPathLogName);

                if (success)
                {
                    logUploadHistoryList.MarkLogUploaded(logName);
                    lastUploadStatus = "uploaded OK";
                }
            }
            else
            {
                lastUploadStatus = "previously uploaded, skipped";
                success = true;         // log exists in upload history, skip it
            }

            return success;
        }
        public String UploadStatus()
        {
            return lastUploadStatus;
        }
        internal String UploadFileName()
        {
            return lastUploadFileName;
        }

        private const int NumRetries = 2;       // number of retries for upload
        /// <summary>
        /// Tries at most NumRetries times and pauses one second after a response that lacks
        /// "Uploaded OK". Empty credentials or a missing file return false without sending any
        /// request.
        /// </summary>
        private bool UploadFile(string fileName)
        {
            int numRetries = NumRetries;        // number of tries to upload file
            bool uploadSuccess = false;
            String url = this.url + "uploadlogs.php";
            String contentTypeStr = "text/html";

            if (fileName.EndsWith(".xlsx"))
            {
                contentTypeStr = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            }
            else if (fileName.EndsWith(".csv"))
            {
                contentTypeStr = "text/csv";
            }

            if (webUser != "" && webPassword != "" && File.Exists(fileName))
            {

                while (numRetries > 0 && !uploadSuccess)
                {
                    numRetries--;
                    try
                    {
                        // Post the file as a multipart form together with the login values
                        using (FileStream file = System.IO.File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            UploadFile[] files = new UploadFile[]
                            {
                                new UploadFile
                                {
                                    Name = "fileToUpload",
                                    Filename = Path.GetFileName(fileName),
                                    ContentType = contentTypeStr,
                                    Stream = file
                                }
                            };

                            NameValueCollection nvc = new NameValueCollection
                                {
                                    { "submit", "Upload Log" },
                                    { "client", webUser },
                                    { "pass", webPassword }
                                };

                            var responseData = PostFiles(url, files, nvc);

                            var responseText = Encoding.Default.GetString(responseData);

                            // Only this text in the body counts as success; an HTTP success status
                            // alone is not enough.
                            if (responseText.Contains("Uploaded OK"))
                            {
                                uploadSuccess = true;
                            }
                            else
                            {
                                Console.WriteLine("WebLogPost: PostFiles() Response:\r\n" + responseText + "\r\n");
                                Thread.Sleep(1000);
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        Console.WriteLine("ERROR WebLogPost: \r\n" + e.Message + "\r\n");
                    }
                }
            }

            return uploadSuccess;
        }

        // Posts the form values and files as multipart/form-data and returns the server response
        byte[] PostFiles(string address, IEnumerable<UploadFile> files, NameValueCollection values)
        {
            // Initiate communication with server
            WebRequest request = WebRequest.Create(address);

            // Set up the request parameters
            request.Method = "POST";
            // This value is replaced below by the multipart type. The boundary uses the current
            // ticks in hex, so it is unlikely to occur inside the file data.
            request.ContentType = "text/html";

            // This is the specified "boundary" for the content, essentially, it has an obscene amount of dashes, then the ticks
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x", NumberFormatInfo.InvariantInfo);

            // Set up the request properties
            request.ContentType = "multipart/form-data; boundary=" + boundary;

            // This string marks the start of a section - adds whole thing later, this is just to declare it
            boundary = "--" + boundary;

            // Get the stream needed to write our form
            using (Stream requestStream = request.GetRequestStream())
            {
                #region Write the values
                // http://www.w3.org/TR/html401/interact/forms.html#h-17.13.4
                foreach (string key in values.Keys)
                {
                    // Write the complete raw data element
                    byte[] bytes = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                    // Each value part is a boundary line, a Content-Disposition header, a blank
                    // line, then the value.
                    requestStream.Write(bytes, 0, bytes.Length);
                    bytes = Encoding.ASCII.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"{1}{1}", key, Environment.NewLine));
                    requestStream.Write(bytes, 0, bytes.Length);
                    bytes = Encoding.UTF8.GetBytes(values[key] + Environment.NewLine);
                    requestStream.Write(bytes, 0, bytes.Length);
                }
                #endregion

                #region Write the files
                foreach (UploadFile file in files)
                {
                    // Each file part is a boundary line, its headers, a blank line, then the raw
                    // content followed by a line break.
                    byte[] bytes = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                    requestStream.Write(bytes, 0, bytes.Length);
                    bytes = Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}",
                        file.Name, file.Filename, Environment.NewLine));
                    requestStream.Write(bytes, 0, bytes.Length);
                    bytes = Encoding.ASCII.GetBytes(string.Format("Content-Type: {0}{1}{1}", file.ContentType, Environment.NewLine));
                    requestStream.Write(bytes, 0, bytes.Length);

                    file.Stream.CopyTo(requestStream);
                    bytes = Encoding.ASCII.GetBytes(Environment.NewLine);
                    requestStream.Write(bytes, 0, bytes.Length);
                }
                #endregion

                // The closing boundary ends with "--" to mark the end of the body.
                byte[] trailer = Encoding.ASCII.GetBytes(boundary + "--");
                requestStream.Write(trailer, 0, trailer.Length);
            }

            // The whole response body is buffered. A non-success HTTP status makes GetResponse
            // throw a WebException, which the caller counts as a failed attempt.
            using (WebResponse response = request.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            using (MemoryStream stream = new MemoryStream())
            {
                responseStream.CopyTo(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Accepts the server certificate only when no SSL policy error was reported.
        /// </summary>
        public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
