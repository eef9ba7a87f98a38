// Stand-in for the phone: reads commands on standard input and prints the screen after each (--batch ends each reply with a line holding EOT).
using System;
using System.IO;

namespace Phone
{
    public static class Program
    {
        public const string EndOfReply = "\u0004";

        public static int Main(string[] args)
        {
            var stdout = Console.Out;
            bool batch = Array.IndexOf(args, "--batch") >= 0;
            string dataDir = Environment.GetEnvironmentVariable("PHONE_DATA_DIR");
            if (string.IsNullOrEmpty(dataDir))
                dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".garberex-phone");
            var host = Host.Start(dataDir, Host.StartApp);
            string command = "show";
            do
            {
                if (command.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase)) break;
                stdout.Write(host.Do(command));
                stdout.WriteLine(batch ? EndOfReply : "");
                if (!batch) stdout.Write("> ");
                stdout.Flush();
            } while ((command = Console.ReadLine()) != null);
            return 0;
        }
    }
}
