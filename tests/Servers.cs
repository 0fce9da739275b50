/*
 * Provides the local servers and helpers the tests run against. WebServer answers HTTP on a free
 * loopback port from a background thread and records each request for Request to parse; FtpServer
 * runs pyftpdlib through python3 as a child process and waits until its port accepts connections.
 * Loaded round-trips Settings through a temp file, so tests see values after the same Load step as
 * the program.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Checker2.Tests
{
    // The monitoring web service on 127.0.0.1: records each request and the client's address
    // (one per connection), and answers with Body.
    sealed class WebServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly List<string> Requests = new List<string>();
        public readonly HashSet<string> Clients = new HashSet<string>();
        public readonly string Url;
        public string Body = "";

        public WebServer()
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws once Dispose closes the listener, which ends this thread.
                    return;
                }
                lock (Requests)
                {
                    Requests.Add(context.Request.RawUrl);
                    // Clients is a set, so repeated requests over one connection count once, while
                    // Requests keeps every one.
                    Clients.Add(context.Request.RemoteEndPoint.ToString());
                }
                byte[] body = Encoding.UTF8.GetBytes(Body);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        // The path and query parameters of a request, names compared exactly.
        public (string path, Dictionary<string, string> query) Request(int index)
        {
            // Splits at the first ? and each pair at the first =; values are unescaped, names are
            // not. A pair without = throws, as does a repeated name.
            string[] url = Requests[index].Split('?', 2);
            var query = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (string pair in url.Length > 1 ? url[1].Split('&') : new string[0])
            {
                string[] item = pair.Split('=', 2);
                query.Add(item[0], Uri.UnescapeDataString(item[1]));
            }
            return (url[0], query);
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is read back and released for the
            // caller to bind.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    // Debian's pyftpdlib on 127.0.0.1, login checker, password secret, serving Root with the
    // computer's folder in it.
    sealed class FtpServer : IDisposable
    {
        public readonly string Root = Directory.CreateTempSubdirectory().FullName;
        public readonly string Url;
        readonly Process process;

        public FtpServer()
        {
            // The computer's folder exists before the server starts, since FTP tests upload into
            // it.
            Directory.CreateDirectory(Path.Combine(Root, Environment.MachineName));
            int port = WebServer.FreePort();
            Url = "ftp://127.0.0.1:" + port + "/";
            ProcessStartInfo start = new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -u checker -P secret -d " + Root)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            process = Process.Start(start);
            // Output is read asynchronously so the child never blocks on a full pipe.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Polls every 100 ms; the filter stops catching after 100 retries or once python
            // exits, so about ten seconds without a listening port makes the constructor throw the
            // SocketException.
            for (int i = 0; ; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Dispose();
                    return;
                }
                catch (SocketException) when (i < 100 && !process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }

    static class Loaded
    {
        // Saves the settings to a file and loads them back, as Program does.
        public static Settings From(Settings written)
        {
            // Nulls in URLFTP and FTPpassword get defaults before saving.
            written.URLFTP ??= "ftp://127.0.0.1/";
            written.FTPpassword ??= "";
            string file = Path.GetTempFileName();
            written.Save(file);
            Settings settings = new Settings();
            settings.Load(file);
            return settings;
        }

        public static string Folder()
        {
            return Directory.CreateTempSubdirectory().FullName;
        }
    }
}
