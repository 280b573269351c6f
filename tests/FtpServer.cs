using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts Debian's vsftpd with stubs/vsftpd.conf on a free port over a temp folder, and ends it
    /// by its process id. Upload is the folder beneath the served root that user ftp may write.
    /// </summary>
    public sealed class FtpServer : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "ftproot-" + Guid.NewGuid().ToString("N"));
        public readonly string Upload;
        public readonly int Port = FreePort();
        private readonly Process vsftpd;

        public FtpServer()
        {
            Directory.CreateDirectory(Root);
            File.SetUnixFileMode(Root, (UnixFileMode)Convert.ToInt32("755", 8));
            Upload = Directory.CreateDirectory(Path.Combine(Root, "upload")).FullName;
            File.SetUnixFileMode(Upload, (UnixFileMode)Convert.ToInt32("777", 8));
            string conf = Path.Combine(AppContext.BaseDirectory, "vsftpd.conf");
            vsftpd = Process.Start("vsftpd", new[] { conf, "-olisten_port=" + Port, "-oanon_root=" + Root });
            for (int i = 0; ; i++)
            {
                try { new TcpClient("127.0.0.1", Port).Dispose(); return; }
                catch (SocketException) when (i < 100 && !vsftpd.HasExited) { Thread.Sleep(100); }
            }
        }

        public string Url(string path) => "ftp://127.0.0.1:" + Port + "/" + path;

        /// <summary>A port on 127.0.0.1 that nothing listens on.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Runs a built program with dotnet in the folder dir; kills it after the time limit.</summary>
        public static (int Exit, string Output) Run(Type inProgram, string dir, int seconds, params string[] args)
            => RunAt(null, inProgram, dir, seconds, args);

        /// <summary>Runs it as Run does, with its UTC clock starting at utc (faketime) when given.</summary>
        public static (int Exit, string Output) RunAt(string utc, Type inProgram, string dir, int seconds, params string[] args)
        {
            var start = new ProcessStartInfo(utc == null ? "dotnet" : "faketime") { WorkingDirectory = dir, RedirectStandardOutput = true };
            if (utc != null) { start.Environment["TZ"] = "UTC"; start.ArgumentList.Add(utc); start.ArgumentList.Add("dotnet"); }
            start.ArgumentList.Add(inProgram.Assembly.Location);
            foreach (string arg in args) start.ArgumentList.Add(arg);
            using Process p = Process.Start(start);
            var output = p.StandardOutput.ReadToEndAsync();
            if (!p.WaitForExit(seconds * 1000)) p.Kill(true);
            p.WaitForExit();
            return (p.ExitCode, output.Result);
        }

        public static string TempDir() => Directory.CreateTempSubdirectory("ftptest-").FullName;

        public void Dispose()
        {
            vsftpd.Kill();
            vsftpd.WaitForExit();
            Directory.Delete(Root, true);
        }
    }

    [CollectionDefinition("ftp")]
    public class FtpCollection : ICollectionFixture<FtpServer> { }
}
