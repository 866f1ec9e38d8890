// Test stand-in for netDumbster: netDumbster 3.1.1 fails under Mono on every message with an
// attachment (it calls ToString on AttachmentBase.ContentId, which is null on Mono), so this
// sink takes SMTP on the configured port and keeps each message's raw DATA.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace JaltaRex
{
    /// <summary>
    /// Runs a minimal SMTP server on loopback that replies to every command and records only
    /// message bodies.
    /// </summary>
    internal sealed class SmtpSink : IDisposable
    {
        private readonly TcpListener listener;
        /// <summary>
        /// Each entry is the text between DATA and the lone "." line, rejoined with AppendLine line
        /// endings.
        /// </summary>
        public readonly List<string> Messages = new List<string>();

        public SmtpSink(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            // Accepting starts in the constructor, so the port already listens before any mail is
            // sent.
            listener.BeginAcceptTcpClient(Accept, null);
        }

        private void Accept(IAsyncResult result)
        {
            TcpClient client;
            // If the listener has been stopped, the callback returns without accepting again.
            try { client = listener.EndAcceptTcpClient(result); }
            catch (ObjectDisposedException) { return; }
            // Re-arming before serving lets another client connect while this one is handled.
            listener.BeginAcceptTcpClient(Accept, null);
            using (client)
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
            {
                writer.WriteLine("220 localhost");
                string line;
                // HELO, MAIL, RCPT and any other command except QUIT just get a 250 reply.
                while ((line = reader.ReadLine()) != null && !line.StartsWith("QUIT"))
                {
                    if (line.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 End data with <CRLF>.<CRLF>");
                        StringBuilder data = new StringBuilder();
                        // Dot-stuffed lines are kept as sent, with their leading dot.
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            data.AppendLine(line);
                        }
                        // Accept callbacks can run on different threads, hence the lock.
                        lock (Messages) Messages.Add(data.ToString());
                    }
                    writer.WriteLine("250 OK");
                }
                writer.WriteLine("221 Bye");
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
