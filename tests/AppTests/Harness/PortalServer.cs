// Test harness: starts the portal stand-in (stubs/Portal) with fresh state from its seed, and stops it.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AppTests.Harness
{
    /// <summary>The portal on PORTAL_PORT, else 443; its state fresh from the seed at each start.</summary>
    public sealed class PortalServer : IDisposable
    {
        readonly Process process;
        readonly StringBuilder log = new StringBuilder();

        public int Port { get; }
        /// <summary>The requests the portal answered ("GET /?route=/inbox -> 200"), one a line.</summary>
        public string Log { get { lock (log) return log.ToString(); } }

        public PortalServer()
        {
            Port = int.TryParse(Environment.GetEnvironmentVariable("PORTAL_PORT"), out int given) ? given : 443;
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Paths.Built("Portal", "Portal.dll"));
            info.Environment["PORTAL_PORT"] = Port.ToString();
            process = Process.Start(info);
            DataReceivedEventHandler append = (sender, e) => { lock (log) log.AppendLine(e.Data); };
            process.OutputDataReceived += append;
            process.ErrorDataReceived += append;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            var waited = Stopwatch.StartNew();
            while (!Accepts(Port))
            {
                if (process.HasExited || waited.Elapsed > TimeSpan.FromSeconds(30))
                    throw new InvalidOperationException("The portal did not start:\n" + Log);
                Thread.Sleep(100);
            }
        }

        /// <summary>A seed user's sign-in name, which the app's demo rule sends to this portal.</summary>
        public string User(string name) => name + "@demo.localhost" + (Port == 443 ? "" : ":" + Port);

        static bool Accepts(int port)
        {
            try
            {
                using var client = new TcpClient();
                client.Connect("127.0.0.1", port);
                return true;
            }
            catch (SocketException) { return false; }
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill(true);
            process.WaitForExit();
            process.Dispose();
        }
    }

    /// <summary>For IClassFixture: one portal for the tests of a class.</summary>
    public sealed class PortalFixture : IDisposable
    {
        public PortalServer Portal { get; } = new PortalServer();
        public void Dispose() => Portal.Dispose();
    }
}
