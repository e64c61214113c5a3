/*
 * A minimal SMTP server on the loopback interface. It answers every command with a success code
 * and records each DATA body so tests can read the mails a program sends. Connections are served
 * one at a time on a background thread until Dispose stops the listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Ctw_maintenance.Tests
{
    /// <summary>
    /// An SMTP server on 127.0.0.1 for the tests: accepts every mail and keeps its text.
    /// </summary>
    public sealed class SmtpListener : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which Port reports after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Messages = new List<string>();

        public SmtpListener()
        {
            listener.Start();
            // A background thread does not keep the test process alive after the tests finish.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // Each client is fully served and closed before the next AcceptTcpClient, so
                    // connections never overlap.
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    using (var reader = new StreamReader(stream))
                    using (var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        writer.WriteLine("220 test");
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // The verb is the first four characters in upper case. A shorter line
                            // is compared whole and so falls through to "250 ok".
                            string command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line;
                            if (command == "QUIT") { writer.WriteLine("221 bye"); break; }
                            if (command != "DATA") { writer.WriteLine("250 ok"); continue; }
                            writer.WriteLine("354 go on");
                            var message = new System.Text.StringBuilder();
                            while ((line = reader.ReadLine()) != null && line != ".") message.AppendLine(line);
                            // The test thread reads Messages while this thread adds to it, so
                            // readers should lock on it too.
                            lock (Messages) Messages.Add(message.ToString());
                            writer.WriteLine("250 stored");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        public void Dispose()
        {
            // Stopping the listener makes the blocked AcceptTcpClient throw, which ends Serve
            // through its catch.
            listener.Stop();
        }
    }
}
