/*
 * Launches a program under mono with HOME and MONO_REGISTRY_PATH set to a TestHome's folders, so
 * each test has its own home and registry. Run waits for a one-shot program and returns its
 * output, while the constructor keeps a process alive for a conversation. Send writes NUL-ended
 * messages, a background thread splits the child's output at each NUL into a queue, and Read takes
 * from that queue with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Tests
{
    /// <summary>
    /// Runs one of the programs under mono as the README starts it, in a fresh home folder and
    /// registry of its own, and trades NUL-terminated messages with it.
    /// </summary>
    sealed class HelperProcess : IDisposable
    {
        public static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

        private readonly Process process;
        /// <summary>
        /// Only the reader thread fills this queue, and it marks the queue complete when the
        /// child's output ends, so Read stops waiting then.
        /// </summary>
        private readonly BlockingCollection<string> replies = new BlockingCollection<string>();

        public HelperProcess(string exe, TestHome home)
        {
            process = Start(exe, home, true);
            process.StandardInput.AutoFlush = true;
            Stream output = process.StandardOutput.BaseStream;
            new System.Threading.Thread(() =>
            {
                List<byte> message = new List<byte>();
                int b;
                while ((b = output.ReadByte()) >= 0)
                {
                    // Bytes gather until a NUL and then decode as one UTF-8 message; bytes left
                    // after the last NUL when the stream ends are never queued.
                    if (b != 0) { message.Add((byte)b); continue; }
                    replies.Add(Encoding.UTF8.GetString(message.ToArray()));
                    message.Clear();
                }
                replies.CompleteAdding();
            }) { IsBackground = true }.Start();
        }

        /// <summary>Runs an exe to its end, checks that it succeeded and returns its output.</summary>
        public static string Run(string exe, TestHome home, params string[] args)
        {
            using (Process p = Start(exe, home, false, args))
            {
                // Reading the output to its end before WaitForExit keeps a child that fills the
                // pipe from blocking on a write while this waits for it to exit.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Xunit.Assert.Equal(0, p.ExitCode);
                return output;
            }
        }

        private static Process Start(string exe, TestHome home, bool redirectInput, params string[] args)
        {
            // Each argument, the exe path included, is wrapped in double quotes so that a path
            // with spaces stays one argument.
            ProcessStartInfo psi = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(BinDir, exe) }.Concat(args).Select(a => "\"" + a + "\"")));
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = redirectInput;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["HOME"] = home.Home;
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = home.Registry;
            return Process.Start(psi);
        }

        public void Send(string xml)
        {
            // The trailing NUL frames the message the same way the reader thread frames replies.
            byte[] bytes = Encoding.UTF8.GetBytes(xml + "\0");
            process.StandardInput.BaseStream.Write(bytes, 0, bytes.Length);
            process.StandardInput.BaseStream.Flush();
        }

        /// <summary>The next message, or null when none comes within the time.</summary>
        public string Read(int milliseconds = 60000)
        {
            string reply;
            // TryTake returns false on timeout, and also at once once the queue is completed and
            // empty, so both cases give null.
            return replies.TryTake(out reply, milliseconds) ? reply : null;
        }

        public void CloseInput()
        {
            process.StandardInput.Close();
        }

        /// <summary>Whether the process ended, with exit code 0, within the time.</summary>
        public bool ExitsCleanly(int milliseconds = 30000)
        {
            // The && leaves ExitCode unread while the process is still running.
            return process.WaitForExit(milliseconds) && process.ExitCode == 0;
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.Dispose();
        }
    }

    /// <summary>A fresh home folder and Mono registry, removed afterwards.</summary>
    sealed class TestHome : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps tests from sharing folders.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "connector-test-" + Guid.NewGuid().ToString("N"));

        public string Home { get { return Path.Combine(Root, "home"); } }

        public string Registry { get { return Path.Combine(Root, "registry"); } }

        public TestHome()
        {
            Directory.CreateDirectory(Home);
            Directory.CreateDirectory(Registry);
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
