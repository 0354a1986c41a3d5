/*
 * Runs a minimal SMTP server on a loopback port for the wizard tests and records the body of each
 * message it receives. The constructor starts listening before the background thread accepts
 * clients, so Port is valid as soon as the object exists and early connections wait in the queue.
 * Serve handles one client at a time and answers each command with a fixed reply. It refuses
 * STARTTLS, so clients stay in plain text. It adds each DATA body to Messages under a lock,
 * because test code reads that list from another thread.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Evvilix.Installation.Tests
{
    /// <summary>
    /// A plain SMTP server on 127.0.0.1 that keeps the messages it receives.
    /// </summary>
    internal sealed class SmtpSink
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which the Port property reads back.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Messages = new List<string>();

        public SmtpSink()
        {
            _listener.Start();
            // A background thread does not keep the test process alive after the tests finish.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        private void Serve()
        {
            while (true)
            {
                using (TcpClient client = _listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                    writer.WriteLine("220 localhost");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Commands are matched on an upper-cased copy, so "quit" and "QUIT" both
                        // work.
                        string command = line.ToUpperInvariant();
                        if (command.StartsWith("DATA"))
                        {
                            writer.WriteLine("354 go ahead");
                            StringBuilder message = new StringBuilder();
                            // The body ends at a line holding a single dot, and that line is not
                            // stored. A closed connection also ends it.
                            while ((line = reader.ReadLine()) != null && line != ".")
                                message.AppendLine(line);
                            lock (Messages)
                                Messages.Add(message.ToString());
                            writer.WriteLine("250 queued");
                        }
                        else if (command.StartsWith("QUIT"))
                        {
                            writer.WriteLine("221 bye");
                            // After QUIT the loop ends and the connection is disposed. The outer
                            // loop then waits for the next client.
                            break;
                        }
                        else if (command.StartsWith("STARTTLS"))
                            writer.WriteLine("502 not implemented");
                        else
                            writer.WriteLine("250 ok");
                    }
                }
            }
        }
    }
}
