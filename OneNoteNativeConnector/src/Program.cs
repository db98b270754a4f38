/*
 * Runs a command loop over standard input and output. Each request is a UTF-8 XML document ended
 * by a NUL byte, and each reply is written back the same way. Requests are dispatched to
 * OneNoteConnector by the name of the first child of request, and each handled command answers
 * with a connectorcomm response of success or failure. Exceptions from a handler are reduced to
 * their innermost cause and returned as an escaped message and stack trace, and the loop
 * continues. End of input, a read error or an exit request stops the loop.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;
using System.Diagnostics;

namespace OneNoteNativeConnector
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // listen for commands
            CommandLoop();
        }

        /// <summary>
        /// Writes the reply followed by a NUL terminator so the reader can split messages. Write
        /// failures are swallowed.
        /// </summary>
        public static void SendCommand(string aCommand)
        {
            // send a command with the output stream
            Stream os = Console.OpenStandardOutput();
            StreamWriter outWriter = new StreamWriter(os);
            try
            {
                outWriter.Write(aCommand + "\0");
                outWriter.Flush();
            }
            catch { }
        }

        /// <summary>
        /// Reads one byte at a time up to a NUL byte, so no bytes of the next message are consumed.
        /// End of stream or any read error is turned into an exit request. Text that is not
        /// well-formed XML yields null, and the caller skips it.
        /// </summary>
        private static XmlDocument ReadCommand()
        {
            // read the XML from the input stream as a command
            Stream inputstream = Console.OpenStandardInput();
            ArrayList buffer = new ArrayList();
            String input = "";
            byte[] b = new byte[1];
            try
            {
                while (true)
                {
                    if (inputstream.Read(b, 0, 1) == 0)
                        throw new Exception();
                    if (b[0] == 0)
                        break;
                    else
                        buffer.Add(b[0]);
                }
                byte[] bytes = new byte[buffer.Count];
                for (int i = 0; i < buffer.Count; i++)
                    bytes[i] = (byte)buffer[i];
                // All bytes are collected before decoding, so multi-byte UTF-8 characters are
                // decoded whole.
                input = Encoding.UTF8.GetString(bytes);
            }
            catch
            {
                input = "<connectorcomm><request><exit/></request></connectorcomm>";
            }
            XmlDocument doc = new XmlDocument();
            // With no resolver, a request cannot pull in external entities or DTDs.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(input);
            }
            catch
            {
                return null;
            }

            return doc;
        }

        static void CommandLoop()
        {
            // Without OneNote 2007 or 2010, a failure response is sent before any command is read.
            if (!OneNoteConnector.CheckForOneNote())
            {
                SendCommand("<connectorcomm><response result=\"failure\"><error>OneNote is not installed.</error></response></connectorcomm>");
                System.Windows.Forms.Application.Exit();
            }
            while (true)
            {
                XmlDocument request = ReadCommand();

                if (request == null)
                    continue;

                XmlNode node = request.SelectSingleNode("//connectorcomm");
                // Documents without a request element are ignored, and exit ends the loop before
                // the switch.
                if (node["request"] == null)
                    continue;
                if (node["request"].ChildNodes[0].Name == "exit")
                    break;
                switch (node["request"].ChildNodes[0].Name)
                {
                    case "setdocument":
                        try
                        {
                            string imlPath = node["request"]["setdocument"]["iml"].InnerText;
                            List<string> files = new List<string>();
                            XmlNodeList nl = node["request"]["setdocument"].GetElementsByTagName("file");
                            for (int i = 0; i < nl.Count; i++)
                            {
                                files.Add(nl[i].InnerText);
                            }

                            // notebook and format are read from a connectoroptions element beside
                            // request. If either is missing, the handler throws and the error is
                            // sent back as a failure.
                            bool success = OneNoteConnector.SyncDocument(imlPath, files, node["connectoroptions"]["notebook"].InnerText, node["connectoroptions"]["format"].InnerText);
                            if (success)
                                SendCommand("<connectorcomm><response result=\"success\"></response></connectorcomm>");
                            else
                                SendCommand("<connectorcomm><response result=\"failure\"></response></connectorcomm>");
                        }
                        catch (Exception e)
                        {
                            while (e.InnerException != null) e = e.InnerException;
                            // Only the innermost exception is reported, with its message and stack
                            // trace escaped for XML.
                            SendCommand("<connectorcomm><response result=\"failure\"><error><message>" + SecurityElement.Escape(e.Message) + "</message><stacktrace>" + SecurityElement.Escape(e.StackTrace) + "</stacktrace></error></response></connectorcomm>");
                        }
                        break;
                    case "updatedocument":
                        try
                        {
                            string imlPath = node["request"]["updatedocument"]["file"].InnerText;
                            string identifier = node["request"]["updatedocument"]["identifier"].InnerText;
                            // Reads the file and identifier, then echoes the identifier back as
                            // success; no OneNote call is made here.
                            SendCommand("<connectorcomm><response result=\"success\"><identifier>" + SecurityElement.Escape(identifier) + "</identifier></response></connectorcomm>");                            
                        }
                        catch (Exception e)
                        {
                            while (e.InnerException != null) e = e.InnerException;
                            SendCommand("<connectorcomm><response result=\"failure\"><error><message>" + SecurityElement.Escape(e.Message) + "</message><stacktrace>" + SecurityElement.Escape(e.StackTrace) + "</stacktrace></error></response></connectorcomm>");
                        }
                        break;
                    case "getdocument":
                        try
                        {
                            string documentId = node["request"]["getdocument"]["identifier"].InnerText;
                            // A null result, meaning no current .iml was found, is sent as a
                            // failure with no error text.
                            string imlFile = OneNoteConnector.GetDocumentIml(documentId);
                            if (imlFile != null)
                                SendCommand("<connectorcomm><response result=\"success\"><file>" + SecurityElement.Escape(imlFile) + "</file></response></connectorcomm>");
                            else
                                SendCommand("<connectorcomm><response result=\"failure\"></response></connectorcomm>");
                        }
                        catch (Exception e)
                        {
                            while (e.InnerException != null) e = e.InnerException;
                            SendCommand("<connectorcomm><response result=\"failure\"><error><message>" + SecurityElement.Escape(e.Message) + "</message><stacktrace>" + SecurityElement.Escape(e.StackTrace) + "</stacktrace></error></response></connectorcomm>");
                        }
                        break;
                    default:
                        break;
                }
            }
            System.Windows.Forms.Application.Exit();
        }
    }
}
