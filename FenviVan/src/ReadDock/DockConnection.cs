/*
 * Speaks a line protocol with a dock: each request is one text line, and the dock answers "OK"
 * with an optional value or "ERR" with a reason. An ERR answer turns into a DockException, so the
 * link can go on to the next request, while a timeout or closed link throws IOException and ends
 * the job. Run maps a DockWorkerArgs job onto List, Get, Put, Delete or SetTime, with IrFileNames
 * and LocalFileNames paired index by index. Disposing closes the TcpClient or SerialPort that owns
 * the stream.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace FenviVan.ReadDock
{
    /// <summary>
    /// An "ERR" answer of the dock: the request failed, the link is still good.
    /// </summary>
    public class DockException : Exception
    {
        public DockException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// One link to a dock (TCP or a serial port) speaking the line protocol: LIST, GET, PUT, DEL, TIME.
    /// </summary>
    public class DockConnection : IDisposable
    {
        /// <summary>
        /// One limit serves the TCP connect, every read and every write.
        /// </summary>
        private const int TimeoutMs = 5000;
        private readonly Stream stream;
        private readonly IDisposable owner;

        public DockConnection(Stream stream, IDisposable owner)
        {
            this.stream = stream;
            // Disposing the owner closes the stream too, so the stream is never disposed by
            // itself.
            this.owner = owner;
        }

        public static DockConnection OpenTcp(IPAddress ip, int port)
        {
            var client = new TcpClient();
            // Waiting on BeginConnect bounds an unreachable dock to TimeoutMs instead of the
            // system's own connect timeout.
            var connect = client.BeginConnect(ip, port, null, null);
            if (!connect.AsyncWaitHandle.WaitOne(TimeoutMs))
            {
                client.Close();
                throw new IOException("No dock answers at " + ip + ":" + port);
            }
            // EndConnect throws here if the dock refused the connection within the wait.
            client.EndConnect(connect);
            var net = client.GetStream();
            net.ReadTimeout = net.WriteTimeout = TimeoutMs;
            return new DockConnection(net, client);
        }

        /// <summary>
        /// Mono never raises DataReceived, so the port is read with blocking reads and a timeout.
        /// </summary>
        public static DockConnection OpenSerial(string portName)
        {
            if (string.IsNullOrEmpty(portName))
            {
                var names = SerialPort.GetPortNames();
                // With no port name set the first listed port is used; with none listed the name
                // is empty and Open throws.
                portName = names.Length > 0 ? names[0] : "";
            }
            var port = new SerialPort(portName, 115200) { ReadTimeout = TimeoutMs, WriteTimeout = TimeoutMs };
            port.Open();
            return new DockConnection(port.BaseStream, port);
        }

        /// <summary>
        /// A dock name without "a:/" is a log: a:/logs/name.
        /// </summary>
        public static string DockPath(string name)
        {
            return name.StartsWith("a:/") ? name : "a:/logs/" + name;
        }

        public List<string> List(string pattern)
        {
            // The answer holds the count, e.g. "OK 3", followed by three lines with one name each.
            var count = int.Parse(Request("LIST " + pattern));
            var names = new List<string>();
            for (var i = 0; i < count; i++)
            {
                names.Add(ReadLine());
            }
            return names;
        }

        public byte[] Get(string path)
        {
            // "OK 1024" makes this read exactly 1024 bytes after the answer line.
            return ReadBytes(long.Parse(Request("GET " + path)));
        }

        public void Put(string path, byte[] data)
        {
            // The header gives the byte count so the dock knows where the data ends; one answer
            // line follows the data.
            Send("PUT " + path + " " + data.Length + "\n");
            stream.Write(data, 0, data.Length);
            Answer();
        }

        public void Delete(string pathOrPattern)
        {
            Request("DEL " + pathOrPattern);
        }

        public void SetTime(DateTime time)
        {
            Request("TIME " + time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Runs one job. A file the dock lacks is skipped by a download; a listing puts the found
        /// names into LocalFileNames.
        /// </summary>
        public void Run(DockWorkerArgs cmd)
        {
            var dockFiles = cmd.IrFileNames ?? new List<FileWithUserId>();
            switch (cmd.WorkType)
            {
                case DockWorkerArgs.WorkerType.DownloadFiles:
                    // LocalFileNames[i] is the target of IrFileNames[i], so both lists must be in
                    // the same order.
                    for (var i = 0; i < dockFiles.Count; i++)
                    {
                        byte[] data;
                        try
                        {
                            data = Get(DockPath(dockFiles[i].fileName));
                        }
                        catch (DockException ex)
                        {
                            Console.WriteLine("Skipped " + dockFiles[i].fileName + ": " + ex.Message);
                            continue;
                        }
                        var dir = Path.GetDirectoryName(cmd.LocalFileNames[i]);
                        if (!string.IsNullOrEmpty(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }
                        File.WriteAllBytes(cmd.LocalFileNames[i], data);
                    }
                    break;
                case DockWorkerArgs.WorkerType.WriteFiles:
                    for (var i = 0; i < dockFiles.Count; i++)
                    {
                        Put(DockPath(dockFiles[i].fileName), File.ReadAllBytes(cmd.LocalFileNames[i]));
                    }
                    break;
                case DockWorkerArgs.WorkerType.DeleteFiles:
                    foreach (var file in dockFiles)
                    {
                        Delete(DockPath(file.fileName));
                    }
                    break;
                case DockWorkerArgs.WorkerType.FileListing:
                    // Only the first pattern is listed, and the names it returns replace
                    // LocalFileNames for FnDone to read.
                    cmd.LocalFileNames = List(DockPath(dockFiles[0].fileName));
                    break;
                case DockWorkerArgs.WorkerType.SetTime:
                    // The dock is set to this computer's local time.
                    SetTime(DateTime.Now);
                    break;
                default:
                    throw new NotSupportedException(cmd.WorkType + " is not a dock job");
            }
        }

        /// <summary>
        /// Sends a request line and returns the text after "OK ".
        /// </summary>
        private string Request(string line)
        {
            Send(line + "\n");
            return Answer();
        }

        private string Answer()
        {
            var answer = ReadLine();
            if (answer == "OK" || answer.StartsWith("OK "))
            {
                // "OK" alone gives "", and "OK 12" gives "12"; "OKAY" is not accepted and lands in
                // the throw below.
                return answer.Length > 3 ? answer.Substring(3) : "";
            }
            // "ERR no file" gives the message "no file"; any other answer is reported whole.
            throw new DockException(answer.StartsWith("ERR") ? answer.Substring(3).Trim() : "Bad answer: " + answer);
        }

        private void Send(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private string ReadLine()
        {
            var line = new List<byte>();
            int b;
            // ReadByte gives 0 to 255, so only a newline ends the loop, and a trailing carriage
            // return is trimmed.
            while ((b = ReadByte()) != '\n')
            {
                line.Add((byte)b);
            }
            return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
        }

        private int ReadByte()
        {
            var one = ReadBytes(1);
            return one[0];
        }

        private byte[] ReadBytes(long length)
        {
            var data = new byte[length];
            var done = 0;
            while (done < length)
            {
                // A read may return fewer bytes than asked, so the loop goes on until the count is
                // met; zero means the link closed.
                var n = stream.Read(data, done, (int)(length - done));
                if (n <= 0)
                {
                    throw new IOException("The dock closed the link");
                }
                done += n;
            }
            return data;
        }

        public void Dispose()
        {
            owner.Dispose();
        }
    }
}
