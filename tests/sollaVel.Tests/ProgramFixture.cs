using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace sollaVel.Tests
{
    /// <summary>
    /// Starts sollaVel.exe (under Mono, on the DISPLAY the test run has) and talks to it as a page does.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        private readonly Process program;

        public ProgramFixture()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            Directory.CreateDirectory(Path.Combine(home, ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"));
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sollaVel.exe");
            program = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardError = true, WorkingDirectory = Path.GetDirectoryName(exe) });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 2356))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
            throw new Exception("sollaVel did not start listening on 2356" + (program.HasExited ? ", exit " + program.ExitCode + ": " + program.StandardError.ReadToEnd() : ""));
        }

        /// <summary>Sends one message; returns the first reply, or null when none came in time.</summary>
        public string Send(string message, int timeoutSeconds = 60)
        {
            string reply = null;
            using (var received = new ManualResetEventSlim())
            using (var socket = new WebSocketSharp.WebSocket("ws://127.0.0.1:2356/"))
            {
                socket.OnMessage += (sender, e) => { reply = reply ?? e.Data; received.Set(); };
                socket.Connect();
                socket.Send(message);
                received.Wait(TimeSpan.FromSeconds(timeoutSeconds));
                return reply;
            }
        }

        public void Dispose()
        {
            if (!program.HasExited)
                program.Kill();
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
