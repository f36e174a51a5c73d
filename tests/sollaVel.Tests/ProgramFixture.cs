using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace sollaVel.Tests
{
    /// <summary>
    /// Starts the stand-in server (stubs/Server, built beforehand) and sollaVel.exe (under Mono, on the DISPLAY
    /// the test run has), and talks to the program as a page does.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        private readonly Process program;
        private readonly Process server;

        public string Data { get; } = Path.Combine(Path.GetTempPath(), "sollavel-test-" + Guid.NewGuid());

        public ProgramFixture()
        {
            var serverStart = new ProcessStartInfo("dotnet", $"stubs/Server/bin/Debug/net10.0/Server.dll --data \"{Data}\"")
            { UseShellExecute = false, WorkingDirectory = TestCertificate.RepositoryRoot };
            serverStart.EnvironmentVariables["Logging__LogLevel__Default"] = "Warning";
            server = Process.Start(serverStart);
            WaitForPort(18080);
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            Directory.CreateDirectory(Path.Combine(home, ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"));
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sollaVel.exe");
            program = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) });
            WaitForPort(2356);
        }

        private static void WaitForPort(int port)
        {
            for (int i = 0; i < 150; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
            throw new Exception("nothing listens on " + port);
        }

        /// <summary>Sends one message from a page of origin; returns the first reply, or null when none came in time.</summary>
        public string Send(string message, int timeoutSeconds = 60, string origin = "http://localhost")
        {
            string reply = null;
            using (var received = new ManualResetEventSlim())
            using (var socket = new WebSocketSharp.WebSocket("ws://127.0.0.1:2356/"))
            {
                socket.Origin = origin;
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
            if (!server.HasExited)
                server.Kill();
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
