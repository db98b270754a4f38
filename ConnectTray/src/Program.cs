/*
 * Runs a tray icon whose form owns the UI thread, while a second thread reads NUL-terminated XML
 * requests from standard input and acts on them. ReadCommand parses each request and CommandLoop
 * dispatches it, applying changes to the form through Invoke because the loop is not on the UI
 * thread. Messages go out on standard output through SendCommand, each wrapped in connectorcomm
 * and request elements and ended with a NUL. An exit request, or the end of input, ends the loop
 * and closes the application.
 */
using System;
using System.Collections;
using System.Xml;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ConnectTray {
	static class Program {
		private static SystemTrayIcon _trayForm;

		[STAThread]
		static void Main() {
			_trayForm = new SystemTrayIcon();
			// The reader thread starts from Load, so the form exists before any request is invoked
			// on it.
			_trayForm.Load += new EventHandler(trayForm_Load);
			Application.Run(_trayForm);
		}

		private static void trayForm_Load(object sender, EventArgs e) {
			Thread thread = new Thread(new ThreadStart(CommandLoop));
			thread.Start();
		}

		public static void SendCommand(string aCommand) {
			Stream stream = Console.OpenStandardOutput();
			StreamWriter output = new StreamWriter(stream);
			try {
				// The trailing NUL marks where one message ends for the reader on the other side.
				output.Write(aCommand + "\0");
				output.Flush();
			} catch {
			}
		}

		public static XmlDocument ReadCommand() {
			Stream stream = Console.OpenStandardInput();
			ArrayList characters = new ArrayList();
			string inString = "";
			byte[] b = new byte[1];
			try {
				while (true) {
					// A zero-byte read means end of input, and the throw lands in the catch, which
					// substitutes an exit request.
					if (stream.Read(b, 0, 1) == 0) {
						throw new Exception();
					}
					if (b[0] == 0) {
						break;
					}
					characters.Add(b[0]);
				}
				byte[] messageInBytes = new byte[characters.Count];
				for (int i = 0; i < characters.Count; i++) {
					messageInBytes[i] = (byte)characters[i];
				}
				// Bytes are gathered up to the NUL and decoded as one block, so multi-byte UTF-8
				// characters are not split.
				inString = Encoding.UTF8.GetString(messageInBytes);
			} catch {
				inString = "<connectorcomm><request><exit/></request></connectorcomm>";
			}
			XmlDocument doc = new XmlDocument();
			try {
				doc.LoadXml(inString);
			} catch {
				// Text that is not well-formed XML gives null, and CommandLoop skips it and reads
				// again.
				return null;
			}
			return doc;
		}

		private static void CommandLoop() {
			while (true) {
				XmlDocument doc = Program.ReadCommand();
				if (doc != null) {
					XmlNode requestNode = doc.SelectSingleNode("//connectorcomm/request");
					if (requestNode != null) {
						// Only the first child of request names the command, and exit is tested
						// before the switch so that break leaves the while loop.
						if (requestNode.ChildNodes[0].Name == "exit") {
							break;	// and app quit
						}
						switch(requestNode.ChildNodes[0].Name) {
						case "notify":
							try {
								XmlNode notifyNode = requestNode.SelectSingleNode("notify");
								string title = notifyNode["title"].InnerText;
								string body  = notifyNode["message"].InnerText;
								string type  = notifyNode["type"].InnerText;
								ToolTipIcon toolTipIcon = ToolTipIcon.None;
								// Any type other than info, warning or error, compared without
								// case, keeps ToolTipIcon.None.
								switch (type.ToLower()) {
								case "info":
									toolTipIcon = ToolTipIcon.Info;
									break;
								case "warning":
									toolTipIcon = ToolTipIcon.Warning;
									break;
								case "error":
									toolTipIcon = ToolTipIcon.Error;
									break;
								}
								_trayForm.Invoke(new SystemTrayIcon.NotifyDelegate(_trayForm.Notify), title, body, toolTipIcon);
							} catch {
								// A missing title, message or type element throws here, and a
								// fixed error balloon is shown instead.
								_trayForm.Invoke(new SystemTrayIcon.NotifyDelegate(_trayForm.Notify), "Quabenor Connect", "Could not display message", ToolTipIcon.Error);
							}
							break;
						case "animate":
							try {
								XmlNode animateNode = requestNode.SelectSingleNode("animate");
								string status   = animateNode["status"].InnerText;
								string duration = animateNode["duration"].InnerText;
								// A non-numeric duration makes Convert.ToInt32 throw, and the
								// catch calls Animate with "none" and 0.
								_trayForm.Invoke(new SystemTrayIcon.AnimateDelegate(_trayForm.Animate), status, Convert.ToInt32(duration));
							} catch {
								_trayForm.Invoke(new SystemTrayIcon.AnimateDelegate(_trayForm.Animate), "none", 0);
							}
							break;
						case "setstartup":
							try {
								XmlNode startupNode = requestNode.SelectSingleNode("setstartup");
								// Only the exact lowercase text "true" turns startup on, and any
								// other text passes false.
								_trayForm.Invoke(new SystemTrayIcon.SetStartupDelegate(_trayForm.SetStartup), startupNode["startup"].InnerText == "true");
							} catch {
							}
							break;
						case "run":
							try {
								ProcessStartInfo psi = new ProcessStartInfo();
								psi.FileName = requestNode["run"]["command"].InnerText;
								psi.UseShellExecute = true;
								psi.Verb = "open";
								psi.WindowStyle = ProcessWindowStyle.Normal;
								System.Diagnostics.Process.Start(psi);
							} catch {
							}
							break;
						}
					}
				}
			}
			// Exit is invoked on the UI thread because this code runs on the reader thread.
			_trayForm.Invoke(new MethodInvoker(Application.Exit));
		}

		public static void SendConnectOpenCommand() {
			Program.SendCommand("<connectorcomm><request><open/></request></connectorcomm>");
		}

		public static void SendConnectStartupCommand(bool aStartup) {
			// bool.ToString gives "True" or "False", which is lowered to "true" or "false".
			Program.SendCommand("<connectorcomm><request><setstartup><startup>" + aStartup.ToString().ToLower() + "</startup></setstartup></request></connectorcomm>");
		}

		public static void SendConnectUpdateCommand(string aDocumentPath) {
			// Escape keeps characters such as & or < in the path from breaking the XML.
			Program.SendCommand("<connectorcomm><request><updatepdf><file>" + SecurityElement.Escape(aDocumentPath) + "</file></updatepdf></request></connectorcomm>");
		}

		public static void SendConnectExitCommand() {
			Program.SendCommand("<connectorcomm><request><exit/></request></connectorcomm>");
		}
	}
}
