/*
 * Exposes SQL Server CLR functions that exchange shipment data with a GLS endpoint over a raw TCP
 * socket. Proceed logs the incoming XML and turns it into a GLS text message with the ConvertToGLS
 * stylesheet. It sends that message through SendData and turns the reply back into XML by
 * splitting it into records and fields, then applying the ConvertFromGLS stylesheet. ProceedExport
 * sends an already prepared message and only checks the reply for the OK result code. When logPath
 * is set, each step appends timestamped lines to that file.
 */
using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using Microsoft.SqlServer.Server;

namespace selleNex.GLS
{
    public class Communicator
    {
        [SqlFunction]
        public static SqlXml Proceed(SqlXml doc, bool export, string ip, int port, string logPath)
        {
			// Logging is skipped for a null or empty path; the file is opened in append mode and
			// closed again before SendData reopens it.
			if(!string.IsNullOrEmpty(logPath))
			{
	            using (var fs = new FileStream(logPath, FileMode.Append, FileAccess.Write))
	            using (var sw = new StreamWriter(fs))
	            {
	                sw.Write("Xml: " + doc.Value + "\r\n");
	                sw.Flush();
	            }
			}
			
            // The converted GLS message, not the original XML, is what SendData sends and logs.
            var data = SendData(ip, port, ConvertToGls(doc, export), logPath);
            return ConvertFromGls(data);
        }

        [SqlFunction]
        public static bool ProceedExport(string doc, string ip, int port, string logPath)
        {
            var ret = SendData(ip, port, doc, logPath);
            // Any reply without this code gives false, including the empty string SendData returns
            // after a connection or read failure.
            return ret.Contains("RESULT:E000:OK");
        }
        
        /// <summary>
        /// Network errors are not thrown: they are logged and the data received so far, possibly
        /// empty, is returned. The log file is opened before the try, so a bad log path does throw
        /// to the caller.
        /// </summary>
        static string SendData(string ipAddress, int port, string data, string logPath = null)
        {
            var responseData = "";

            FileStream fs = null;
            if (!string.IsNullOrEmpty(logPath))
            {
                fs = new FileStream(logPath, FileMode.Append, FileAccess.Write);
            }

            StreamWriter sw = fs != null ? new StreamWriter(fs) : null;

            try
            {
                if (sw != null)
                {
                    // Timestamps are local time with milliseconds, formatted in the invariant
                    // culture.
                    sw.Write("Start: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "\r\n");
                    sw.Flush();
                    sw.Write("Data: " + data + "\r\n");
                    sw.Flush();
                }
                
                // Datenkodierung ist ISO 8859-1
                //Eigentlich ist die Codierung Cp850, lt. MSDN ist die 850 in .NET aber nicht vorhanden
                //Die nächste kleinere Codierung, welche auch NULL-Bytes unterstützt und bei der die 
                //Sonderzeichen mit aufgenommen sind ist Latin1 / ISO8859-1
                Encoding encoding = Encoding.GetEncoding(28591);
                using (var client = new TcpClient(ipAddress, port))
                {
                    client.ReceiveTimeout = 30000;
                    using (var stream = client.GetStream())
                    {
                        // The byte count passed is the character count, which matches because this
                        // encoding writes one byte per character.
                        stream.Write(encoding.GetBytes(data), 0, data.Length);
                        stream.Flush();
                        if (sw != null)
                        {
                            sw.Write("After Write: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "\r\n");
                            sw.Flush();
                        }
                        
                        // read the stream content back to our response
                        var responseBuffer = new byte[2048];
                        int bytes;
                        
                        // Reading stops when the server closes the connection or the accumulated
                        // text ends with the end marker. If the 30 second ReceiveTimeout expires,
                        // the read throws into the catch below and the partial reply is kept.
                        while ((bytes = stream.Read(responseBuffer, 0, responseBuffer.Length)) > 0)
                        {
                            responseData += encoding.GetString(responseBuffer, 0, bytes);
                            // The check runs on the whole accumulated string, so a marker split
                            // across two reads is still found.
                            if (responseData.EndsWith("/////GLS/////"))
								break;
                        }
                        
                    }
                    
                    if (sw != null)
                    {
                        sw.Write("Data received: " + responseData + "\r\n");
                        sw.Flush();
                        sw.Write("End: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "\r\n");
                        sw.Flush();

                    }

                    if (client.Client != null)
                    {
                        // Shuts down both directions before the using disposes the client.
                        client.Client.Shutdown(SocketShutdown.Both);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, not rethrown; without a log path it leaves no
                // trace.
                if (sw != null)
                {
                    sw.Write("Exception: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + ": " + ex.Message + " \r\n");
                    sw.Flush();
                }
            }
            finally
            {
                // fs is non-null whenever sw is, because sw is only created from it.
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                    fs.Close();
                    fs.Dispose();
                }            
            }
            return responseData;
        }
        
        static string ConvertToGls(SqlXml incomingXml, bool export) 
        {
            var doc = new XmlDocument();
            // With no resolver the parser does not fetch external DTDs or entities that the input
            // references.
            doc.XmlResolver = null;
            doc.LoadXml(incomingXml.Value);

            var xmlOptions = doc.CreateElement("Save");
            if (export)
            {
                xmlOptions.InnerText = "";
            }
            else
            {
                xmlOptions.InnerText = ";NOSAVE";
            }
            
            // Each child of the first node gets its own new Save element, because one XmlNode can
            // have only one parent; its text is empty for export and ";NOSAVE" otherwise.
            foreach (XmlNode n in doc.FirstChild.ChildNodes)
            {
                xmlOptions = doc.CreateElement("Save");
                if (export)
                {
                    xmlOptions.InnerText = "";
                }
                else
                {
                    xmlOptions.InnerText = ";NOSAVE";
                }
                n.AppendChild(xmlOptions);
            }

            var xslt = new XslCompiledTransform();
			// The stylesheet must exist under "selleNex" in the app domain's base directory. It is
			// loaded and compiled again on every call.
			var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "selleNex");
		    path = Path.Combine(path, "ConvertToGLS.xslt");
			xslt.Load(path);
            using (var writer = new XmlTextWriter(new MemoryStream(), Encoding.UTF8))
            {
                // The transform output is reparsed from the start of the memory stream, and its
                // InnerText, the concatenated text of every node, is the message sent to GLS.
                xslt.Transform(doc, writer);
                writer.BaseStream.Position = 0;
                var rtXml = new XmlDocument();
                rtXml.Load(writer.BaseStream);

                return rtXml.InnerText;
            }
        }

        static SqlXml ConvertFromGls(string result)
        {
            var doc = new XmlDocument();
            var colloList = doc.CreateElement("ColloList");

            var delimiters = new[] { "\\\\\\\\\\GLS\\\\\\\\\\" };
            // Records are cut at the backslash-framed marker and empty chunks are dropped, so an
            // empty reply yields a ColloList with no Collo elements.
            var collos = result.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            int collo = 0;

            foreach (var colloN in collos)
            {
                // Leftover markers of either kind, including the forward-slash end marker SendData
                // waits for, are removed from each record before its fields are read.
                collos[collo] = collos[collo].Replace("\\\\\\\\\\GLS\\\\\\\\\\", "");
                collos[collo] = collos[collo].Replace("/////GLS/////", "");
                var singleCollo = doc.CreateElement("Collo");
                // Fields are separated by '|', and each becomes a child element named after the
                // text before its first ':'; empty fields, such as after a trailing '|', are
                // skipped.
                var parameters = collos[collo].Split('|');
                foreach (var parameter in parameters)
                {
                    if (parameter != "")
                    {
                        var param = parameter.Split(':');
                        // The key becomes the element name unchanged, so a key that is not a valid
                        // XML name makes CreateElement throw.
                        var nType = doc.CreateElement(param[0] ?? "achtung");
                        // Keys in this and the following groups keep every part after the key,
                        // rejoined with ':', so "T711:12:30" gives "12:30" instead of just "12".
                        if (param[0] == "T711" || param[0] == "T751" || param[0] == "T752" || param[0] == "T753" || param[0] == "T754" || param[0] == "T755" || param[0] == "T756" ||
                            param[0] == "T757" || param[0] == "T758" || param[0] == "T759" || param[0] == "T643" || param[0] == "T8917")
                        {
                            nType.InnerText = string.Empty;
                            for (var i = 1; i < param.Length; i++)
                            {
                                nType.InnerText = string.Format("{0}{1}{2}", nType.InnerText, string.IsNullOrEmpty(nType.InnerText) ? string.Empty : ":", param[i] ?? "");
                            }
						}
                        else if (param[0] == "T712" || param[0] == "T713" || param[0] == "T714" || param[0] == "T726" || param[0] == "T727")
                        {
                            nType.InnerText = string.Empty;
                            for (var i = 1; i < param.Length; i++)
                            {
                                nType.InnerText = string.Format("{0}{1}{2}", nType.InnerText, string.IsNullOrEmpty(nType.InnerText) ? string.Empty : ":", param[i] ?? "");
                            }
                        }
                        else if (param[0] == "T717" || param[0] == "T718" || param[0] == "T719" || param[0] == "T720" || param[0] == "T721" || param[0] == "T728" || param[0] == "T729")
                        {
                            nType.InnerText = string.Empty;
                            for (var i = 1; i < param.Length; i++)
                            {
                                nType.InnerText = string.Format("{0}{1}{2}", nType.InnerText, string.IsNullOrEmpty(nType.InnerText) ? string.Empty : ":", param[i] ?? "");
                            }
                        }
                        else if (param[0] == "T1716" || param[0] == "T1717" || param[0] == "T1718" || param[0] == "T1719" || param[0] == "T1720" || param[0] == "T1721" || param[0] == "T1723" || param[0] == "T1724")
                        {
                            nType.InnerText = string.Empty;
                            for (var i = 1; i < param.Length; i++)
                            {
                                nType.InnerText = string.Format("{0}{1}{2}", nType.InnerText, string.IsNullOrEmpty(nType.InnerText) ? string.Empty : ":", param[i] ?? "");
                            }
                        }
                        else if (param[0] == "T1725" || param[0] == "T1726" || param[0] == "T1727" || param[0] == "T1728" || param[0] == "T1729" || param[0] == "T1730" || param[0] == "T1732" || param[0] == "T1733")
                        {
                            nType.InnerText = string.Empty;
                            for (var i = 1; i < param.Length; i++)
                            {
                                nType.InnerText = string.Format("{0}{1}{2}", nType.InnerText, string.IsNullOrEmpty(nType.InnerText) ? string.Empty : ":", param[i] ?? "");
                            }
                        }
                        else if (param[0] == "T1734" || param[0] == "T1735" || param[0] == "T1736" || param[0] == "T1737" || param[0] == "T1738" || param[0] == "T1739" || param[0] == "T1741" || param[0] == "T1742")
                        {
                            nType.InnerText = string.Empty;
                            for (var i = 1; i < param.Length; i++)
                            {
                                nType.InnerText = string.Format("{0}{1}{2}", nType.InnerText, string.IsNullOrEmpty(nType.InnerText) ? string.Empty : ":", param[i] ?? "");
                            }
                        }
                        else
                        {
                            // Other keys keep only the first part after the key, so "X:a:b" gives
                            // "a". A field with no ':', as a reply cut off by the timeout can end
                            // with, gives an empty element.
                            nType.InnerText = param.Length > 1 ? param[1] ?? "" : "";
                        }


                        singleCollo.AppendChild(nType);
                    }
                }
                colloList.AppendChild(singleCollo);
                // collo advances in step with the foreach, so each cleaned string is stored back
                // at the current record's position in collos.
                collo += 1;
            }

            doc.AppendChild(colloList);

            var xslt = new XslCompiledTransform();
			var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "selleNex");
		    path = Path.Combine(path, "ConvertFromGLS.xslt");
			xslt.Load(path);
            var writer = new XmlTextWriter(new MemoryStream(), Encoding.UTF8);
            xslt.Transform(doc, writer);
            writer.BaseStream.Position = 0;
            var rtXml = new XmlDocument();
            // Loading the output into rtXml makes malformed stylesheet output throw here, before
            // the SqlXml is built from the same stream.
            rtXml.Load(writer.BaseStream);

            return new SqlXml(writer.BaseStream);
        }
    }
}
