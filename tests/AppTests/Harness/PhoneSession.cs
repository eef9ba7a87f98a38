// Test harness: runs the phone stand-in (stubs/Phone) as a child process and drives it through its command layer.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Localization;
using Xunit;

// Xamarin.Forms and the app keep static state and the portal has one port: tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppTests.Harness
{
    /// <summary>
    /// One phone with the app started on a fresh data folder of its own. Do(command) returns what
    /// the phone printed and the screen after the app has settled; Screen keeps the last reply.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        const string EndOfReply = "\u0004";
        readonly StringBuilder errors = new StringBuilder();
        Process process;

        readonly string dataDir = Path.Combine(Path.GetTempPath(), "phone-test-" + Guid.NewGuid().ToString("N"));
        readonly string locale;
        public string Screen { get; private set; }
        public string Errors { get { lock (errors) return errors.ToString(); } }

        /// <summary>A phone set to the given locale (e.g. fr_FR.UTF-8), else to this machine's.</summary>
        public PhoneSession(string locale = null)
        {
            this.locale = locale;
            Start();
        }

        void Start()
        {
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            info.ArgumentList.Add(Paths.Built("Phone", "Phone.dll"));
            info.ArgumentList.Add("--batch");
            info.Environment["PHONE_DATA_DIR"] = dataDir;
            info.Environment["SSL_CERT_DIR"] = Paths.CertDirs;
            if (locale != null) info.Environment["LC_ALL"] = locale;
            process = Process.Start(info);
            process.ErrorDataReceived += (sender, e) => { lock (errors) errors.AppendLine(e.Data); };
            process.BeginErrorReadLine();
            Read();
        }

        /// <summary>Runs one command (see the phone's help) and returns the reply.</summary>
        public string Do(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
            return Read();
        }

        string Read()
        {
            var reply = new StringBuilder();
            var reading = System.Threading.Tasks.Task.Run(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null && line != EndOfReply)
                    reply.AppendLine(line);
                return line != null;
            });
            if (!reading.Wait(TimeSpan.FromSeconds(90)) || !reading.Result)
                throw new InvalidOperationException("The phone did not answer:\n" + reply + "\n" + Errors);
            return Screen = reply.ToString();
        }

        /// <summary>Dashboard › Sign in with a seed user (password NAME123 unless given); returns the reply to "Sign in".</summary>
        public string SignIn(PortalServer portal, string user, string password = null, int multiDistrict = 102)
        {
            Do("tap " + "Dashboard.Authenticate".Translate());
            Do("pick " + "Login.MD.Placeholder".Translate() + " = " + multiDistrict);
            Do("type " + "Login.Username".Translate() + " = " + portal.User(user));
            Do("type " + "Login.Password".Translate() + " = " + (password ?? user + "123"));
            return Do("tap " + "Login.SignIn".Translate());
        }

        /// <summary>Quits the app and starts it again on the same data folder.</summary>
        public void Restart()
        {
            Stop();
            Start();
        }

        void Stop()
        {
            try
            {
                process.StandardInput.WriteLine("quit");
                process.StandardInput.Close();
                if (!process.WaitForExit(5000)) process.Kill(true);
            }
            catch (InvalidOperationException) { }
            process.Dispose();
        }

        public void Dispose()
        {
            Stop();
            if (Directory.Exists(dataDir)) Directory.Delete(dataDir, true);
        }
    }

    /// <summary>Where the repository's built stand-ins are, in the configuration the tests were built with.</summary>
    public static class Paths
    {
        public static readonly string Root = FindRoot();

        /// <summary>bin/Debug/net10.0 of the tests gives Debug.</summary>
        static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;

        public static string Built(string project, string file) => Path.Combine(Root, "stubs", project, "bin", Configuration, "net10.0", file);

        /// <summary>The portal's certificate folder first, so the phone trusts the portal (what stubs/env.sh sets).</summary>
        public static string CertDirs
        {
            get
            {
                string certDir = Path.Combine(Root, "stubs", "Portal", "cert");
                string current = Environment.GetEnvironmentVariable("SSL_CERT_DIR");
                if (string.IsNullOrEmpty(current)) return certDir + ":/etc/ssl/certs";
                return current.Contains(certDir) ? current : certDir + ":" + current;
            }
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "stubs", "Phone")))
                dir = dir.Parent;
            return dir?.FullName ?? throw new DirectoryNotFoundException("stubs/Phone not found above " + AppContext.BaseDirectory);
        }
    }
}
