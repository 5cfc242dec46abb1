// Stand-in for the DockServer web site (upload.php, uploadlogs.php) that FenviVan posts to: checks
// client/pass, answers test posts, stores uploaded files, and drops report mails in a pickup folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace DockServerStandIn
{
    public static class Program
    {
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        /// <summary>
        /// DockServerStandIn.exe user pass uploadFolder [pickupFolder] [port|prefix]; port 8080 by
        /// default, served as http://127.0.0.1:port/ and http://localhost:port/.
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: DockServerStandIn.exe user pass uploadFolder [pickupFolder] [port|prefix]");
                return;
            }
            string where = args.Length > 4 ? args[4] : "8080";
            string[] prefixes = where.StartsWith("http") ? new[] { where } : new[] { "http://127.0.0.1:" + where + "/", "http://localhost:" + where + "/" };
            Start(prefixes, args[0], args[1], args[2], args.Length > 3 ? args[3] : Path.Combine(args[2], "mail"));
            Console.WriteLine("DockServer stand-in listening on " + string.Join(" ", prefixes));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts serving on a background thread; Stop() the listener to end it.
        /// </summary>
        public static HttpListener Start(string[] prefixes, string user, string pass, string uploadDir, string pickupDir)
        {
            var listener = new HttpListener();
            foreach (string prefix in prefixes)
            {
                listener.Prefixes.Add(prefix);
            }
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Handle(listener.GetContext(), user, pass, uploadDir, pickupDir);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("DockServer stand-in: " + e.Message);
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void Handle(HttpListenerContext context, string user, string pass, string uploadDir, string pickupDir)
        {
            var fields = new Dictionary<string, string>();
            string fileName = null;
            byte[] file = null;
            bool malformed = false;
            string type = context.Request.ContentType ?? "";
            int at = type.IndexOf("boundary=");
            if (at >= 0)
            {
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                // Lines may end in \n or \r\n; the body must end with the closing boundary.
                string boundary = "--" + type.Substring(at + 9).Trim('"', ' ');
                string text = Latin1.GetString(body.ToArray());
                malformed = !text.TrimEnd().EndsWith(boundary + "--");
                foreach (string part in text.Split(new[] { boundary }, StringSplitOptions.None))
                {
                    int crlf = part.IndexOf("\r\n\r\n"), lf = part.IndexOf("\n\n");
                    int end = (lf >= 0 && (crlf < 0 || lf < crlf)) ? lf : crlf;
                    if (end < 0)
                    {
                        continue;
                    }
                    string headers = part.Substring(0, end);
                    string value = part.Substring(end + (end == lf ? 2 : 4));
                    value = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value.EndsWith("\n") ? value.Substring(0, value.Length - 1) : value;
                    string name = Attribute(headers, "; name=\"");
                    string partFile = Attribute(headers, "; filename=\"");
                    if (partFile != null)
                    {
                        fileName = Path.GetFileName(partFile);
                        file = Latin1.GetBytes(value);
                    }
                    else if (name != null)
                    {
                        fields[name] = Encoding.UTF8.GetString(Latin1.GetBytes(value));
                    }
                }
            }
            string reply;
            string email;
            if (malformed)
            {
                reply = "Malformed form: no closing boundary.";
            }
            else if (Field(fields, "client") != user || Field(fields, "pass") != pass)
            {
                reply = "Login failed: wrong client or pass.";
            }
            else if (fields.ContainsKey("test"))
            {
                reply = "Test OK";
            }
            else if (file != null && fileName != "")
            {
                Directory.CreateDirectory(uploadDir);
                File.WriteAllBytes(Path.Combine(uploadDir, fileName), file);
                reply = "Uploaded OK";
                if (fields.TryGetValue("email", out email) && email != "")
                {
                    Directory.CreateDirectory(pickupDir);
                    File.WriteAllText(Path.Combine(pickupDir, DateTime.Now.Ticks + ".eml"), "To: " + email + "\r\nSubject: DockServer report " + fileName +
                        "\r\nContent-Type: text/html; charset=utf-8\r\n\r\n" + Encoding.UTF8.GetString(file));
                    reply += "\r\nMail succeeded";
                }
            }
            else
            {
                reply = "No file uploaded.";
            }
            Console.WriteLine(context.Request.Url.AbsolutePath + " " + (fileName ?? "") + ": " + reply);
            byte[] answer = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentLength64 = answer.Length;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        static string Field(Dictionary<string, string> fields, string name)
        {
            string value;
            return fields.TryGetValue(name, out value) ? value : null;
        }

        static string Attribute(string headers, string key)
        {
            int at = headers.IndexOf(key);
            return (at < 0) ? null : headers.Substring(at + key.Length, headers.IndexOf('"', at + key.Length) - at - key.Length);
        }
    }
}
