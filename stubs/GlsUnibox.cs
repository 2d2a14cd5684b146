// Stand-in for the GLS Unibox that GLS.Communicator talks to over TCP in Latin-1. It reads a
// request until it ends with "/////GLS/////" or falls silent, answers each record framed by
// "\\\\\GLS\\\\\" and "/////GLS/////" with the record's own fields, a parcel number T8913 that it
// counts up and RESULT:E000:OK, and closes the connection.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Stubs
{
    public class GlsUnibox : IDisposable
    {
        const string Start = "\\\\\\\\\\GLS\\\\\\\\\\";
        const string End = "/////GLS/////";
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        readonly TcpListener listener;
        long lastParcelNumber = 100000000000;

        public GlsUnibox(IPAddress address, int port)
        {
            listener = new TcpListener(address, port);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }

        void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }

                using (client)
                using (var stream = client.GetStream())
                {
                    client.ReceiveTimeout = 1000;
                    var request = "";
                    var buffer = new byte[2048];
                    try
                    {
                        int bytes;
                        while (!request.EndsWith(End) && (bytes = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            request += Latin1.GetString(buffer, 0, bytes);
                        }
                    }
                    catch (IOException)
                    {
                        // A short silence ends the request as well.
                    }

                    var answer = Latin1.GetBytes(Answer(request));
                    stream.Write(answer, 0, answer.Length);
                }
            }
        }

        string Answer(string request)
        {
            var answer = new StringBuilder();
            foreach (Match record in Regex.Matches(request, Regex.Escape(Start) + "(.*?)" + Regex.Escape(End), RegexOptions.Singleline))
            {
                answer.Append(Start).Append(record.Groups[1].Value.TrimEnd('|')).Append("|T8913:")
                    .Append(Interlocked.Increment(ref lastParcelNumber)).Append("|RESULT:E000:OK|").Append(End);
            }
            return answer.Length > 0 ? answer.ToString() : Start + "RESULT:E999:NO RECORD|" + End;
        }
    }
}
