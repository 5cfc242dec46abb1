// Stand-in for one dock (Ethernet or, through socat, IR): serves a folder as a:/ over the dock line
// protocol (LIST, GET, PUT, DEL, TIME), answers "DISCOVER" with its serial, applies logpurge.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DockStandIn
{
    public class DockServer : IDisposable
    {
        private readonly string root;
        private readonly TcpListener listener;
        private readonly UdpClient udp;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TimeSpan clockOffset = TimeSpan.Zero;

        /// <summary>The dock's serial (from the header of its log, read at start).</summary>
        public string Serial { get; private set; }

        /// <summary>The time last set by TIME, null before.</summary>
        public DateTime? ClockSetTo { get; private set; }

        public string Root { get { return root; } }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public int DiscoveryPort { get { return ((IPEndPoint)udp.Client.LocalEndPoint).Port; } }

        /// <summary>Port 0 takes a free port (see Port, DiscoveryPort).</summary>
        public DockServer(string folder, IPAddress ip, int tcpPort, int discoveryPort)
        {
            root = Path.GetFullPath(folder);
            var log = Path.Combine(root, "logs", "ClipDock_.csv");
            var serialLine = File.Exists(log) ? File.ReadAllLines(log).FirstOrDefault(l => l.StartsWith("Serial,")) : null;
            Serial = serialLine != null ? serialLine.Substring(7).Trim() : "TS00000000";
            listener = new TcpListener(ip, tcpPort);
            listener.Start();
            udp = new UdpClient(new IPEndPoint(ip, discoveryPort));
            Background(AcceptLoop);
            Background(DiscoveryLoop);
        }

        private static void Background(ThreadStart loop)
        {
            new Thread(loop) { IsBackground = true }.Start();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    Background(() => Serve(client));
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        private void DiscoveryLoop()
        {
            try
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var request = Encoding.UTF8.GetString(udp.Receive(ref from));
                    if (request.Trim() == "DISCOVER")
                    {
                        var answer = Encoding.UTF8.GetBytes(Serial);
                        udp.Send(answer, answer.Length, from);
                    }
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    string line;
                    while ((line = ReadLine(stream)) != null)
                    {
                        string answer;
                        try
                        {
                            answer = Handle(line, stream);
                        }
                        catch (Exception ex)
                        {
                            answer = "ERR " + ex.Message.Replace('\n', ' ') + "\n";
                        }
                        var bytes = Encoding.UTF8.GetBytes(answer);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            catch (Exception)
            {
                // link gone
            }
        }

        /// <summary>
        /// Answers one request; GET writes its bytes itself and returns only what follows.
        /// </summary>
        private string Handle(string line, Stream stream)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var arg = space < 0 ? "" : line.Substring(space + 1);
            switch (verb)
            {
                case "LIST":
                {
                    var dir = Local(arg.Substring(0, arg.LastIndexOf('/') + 1));
                    var names = Directory.Exists(dir)
                        ? Directory.GetFiles(dir, arg.Substring(arg.LastIndexOf('/') + 1)).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToList()
                        : new List<string>();
                    return "OK " + names.Count + "\n" + string.Concat(names.Select(n => n + "\n"));
                }
                case "GET":
                {
                    var file = Local(arg);
                    if (!File.Exists(file))
                    {
                        return "ERR no such file: " + arg + "\n";
                    }
                    var data = File.ReadAllBytes(file);
                    var head = Encoding.UTF8.GetBytes("OK " + data.Length + "\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(data, 0, data.Length);
                    return "";
                }
                case "PUT":
                {
                    var cut = arg.LastIndexOf(' ');
                    var path = arg.Substring(0, cut);
                    var data = ReadBytes(stream, int.Parse(arg.Substring(cut + 1)));
                    var file = Local(path);
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllBytes(file, data);
                    if (path == "a:/logpurge.txt")
                    {
                        Purge(int.Parse(Encoding.UTF8.GetString(data).Trim(), CultureInfo.InvariantCulture));
                    }
                    return "OK\n";
                }
                case "DEL":
                {
                    var target = Local(arg);
                    if (Directory.Exists(target))
                    {
                        Directory.Delete(target, true);
                    }
                    else if (arg.Contains("*") || arg.Contains("?"))
                    {
                        var dir = Local(arg.Substring(0, arg.LastIndexOf('/') + 1));
                        if (Directory.Exists(dir))
                        {
                            foreach (var file in Directory.GetFiles(dir, arg.Substring(arg.LastIndexOf('/') + 1)))
                            {
                                File.Delete(file);
                            }
                        }
                    }
                    else if (File.Exists(target))
                    {
                        File.Delete(target);
                    }
                    return "OK\n";
                }
                case "TIME":
                {
                    var time = DateTime.ParseExact(arg, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    clockOffset = time - DateTime.Now;
                    ClockSetTo = time;
                    return "OK\n";
                }
                default:
                    return "ERR unknown request: " + verb + "\n";
            }
        }

        /// <summary>
        /// Drops the log rows older than the given days (0: all rows) by the dock's clock; a detector
        /// log left without rows goes, the dock's own log keeps its header.
        /// </summary>
        private void Purge(int days)
        {
            var cutoff = DateTime.Now + clockOffset - TimeSpan.FromDays(days);
            var logs = Path.Combine(root, "logs");
            if (!Directory.Exists(logs))
            {
                return;
            }
            foreach (var file in Directory.GetFiles(logs, "*.csv"))
            {
                var lines = File.ReadAllLines(file);
                var header = lines.TakeWhile(l => !l.StartsWith("Date,")).Count();
                var keep = lines.Skip(header + 1).Where(l =>
                {
                    DateTime date;
                    return days > 0 && DateTime.TryParseExact(l.Split(',')[0], new[] { "yyyy/MM/dd HH:mm:ss", "dd/MM/yyyy HH:mm:ss" },
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out date) && date >= cutoff;
                }).ToList();
                if (keep.Count == 0 && !Path.GetFileName(file).StartsWith("ClipDock"))
                {
                    File.Delete(file);
                }
                else
                {
                    File.WriteAllLines(file, lines.Take(Math.Min(header + 1, lines.Length)).Concat(keep));
                }
            }
        }

        /// <summary>
        /// a:/x/y -> the served folder's x/y; no escape above it.
        /// </summary>
        private string Local(string dockPath)
        {
            if (!dockPath.StartsWith("a:/") || dockPath.Contains(".."))
            {
                throw new ArgumentException("bad path: " + dockPath);
            }
            return Path.Combine(root, dockPath.Substring(3));
        }

        private static string ReadLine(Stream stream)
        {
            var line = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0)
                {
                    return null;
                }
                line.Add((byte)b);
            }
            return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
        }

        private static byte[] ReadBytes(Stream stream, int length)
        {
            var data = new byte[length];
            for (var done = 0; done < length;)
            {
                var n = stream.Read(data, done, length - done);
                if (n <= 0)
                {
                    throw new IOException("link closed");
                }
                done += n;
            }
            return data;
        }

        public void Dispose()
        {
            listener.Stop();
            udp.Close();
            lock (clients)
            {
                clients.ForEach(c => c.Close());
            }
        }
    }
}
