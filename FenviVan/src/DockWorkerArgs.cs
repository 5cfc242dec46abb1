/*
 * Bundles one dock job request: the kind of work, optional device-side and local file-name lists,
 * and a callback that receives this same object.
 */
using System.Collections.Generic;

namespace FenviVan {
    public class DockWorkerArgs {
        /// <summary>
        /// The handler gets the whole args object, so it can read the work type and file lists.
        /// </summary>
        public delegate void IrComplete(DockWorkerArgs worker);

        public enum WorkerType {
            FirmwareUpgrade,
            SetTime,
            SetSerial,
            DownloadFiles,
            WriteFiles,
            DeleteFiles,
            FileListing,
        }

        public WorkerType WorkType { get; set; }
        public List<FileWithUserId> IrFileNames { get; set; }
        public List<string> LocalFileNames { get; set; }
        public IrComplete FnDone { get; set; }

        /// <summary>
        /// Single-file form: a null name leaves its list null rather than empty, so SetTime with no
        /// names has both lists null.
        /// </summary>
        public DockWorkerArgs(WorkerType type, IrComplete fn, string irFileName = null, string localFileName = null) {
            WorkType = type;
            FnDone = fn;
            if (irFileName != null) {
                IrFileNames = new List<FileWithUserId>() { new FileWithUserId(irFileName) };
            }
            if (localFileName != null) {
                LocalFileNames = new List<string>() { localFileName };
            }
        }

        /// <summary>
        /// Keeps the caller's list references, so later changes to those lists show through here.
        /// </summary>
        public DockWorkerArgs(WorkerType type, IrComplete fn, List<FileWithUserId> irFileNames, List<string> localFileNames = null) {
            WorkType = type;
            FnDone = fn;
            IrFileNames = irFileNames;
            LocalFileNames = localFileNames;
        }
    }
}
