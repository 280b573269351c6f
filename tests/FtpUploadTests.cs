/*
 * Runs the built FtpUpload program in a fresh working folder against the shared vsftpd fixture.
 * Each run is judged by its effects: the bytes that land under the server's upload folder, the log
 * written beside the ini file, and whether a command-line option is saved back into the ini. The
 * last test calls FtpHelper directly for remote file sizes.
 */
using System.IO;
using FtpUpload;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Joining the "ftp" collection makes xUnit give every test here the same FtpServer and run
    /// them one after another with the other tests in that collection.
    /// </summary>
    [Collection("ftp")]
    public class FtpUploadTests
    {
        private readonly FtpServer ftp;

        public FtpUploadTests(FtpServer ftp) { this.ftp = ftp; }

        private static string WorkDir(string ip, string rometpath)
        {
            string dir = FtpServer.TempDir();
            // Line by line the ini holds server address, user, password, remote folder and local
            // file name; index 3 is the remote folder the first test reads back.
            File.WriteAllLines(Path.Combine(dir, "FtpUpload.ini"), new[] { ip, "anonymous", "guest@example.com", rometpath, "data.bin" });
            // The payload mixes a CR LF pair with 0 and 255, so any change made by a text-mode
            // transfer would fail the byte comparison.
            File.WriteAllBytes(Path.Combine(dir, "data.bin"), new byte[] { 0, 1, 2, 13, 10, 255 });
            return dir;
        }

        [Fact]
        public void UploadMakesNestedFoldersLogsAndSavesTheOption()
        {
            string dir = WorkDir("127.0.0.1:" + ftp.Port, "upload/old/");

            var run = FtpServer.Run(typeof(FtpHelper), dir, 60, "-rometpath", "upload/nested/deep/");

            Assert.Equal(0, run.Exit);
            Assert.Equal(new byte[] { 0, 1, 2, 13, 10, 255 }, File.ReadAllBytes(Path.Combine(ftp.Upload, "nested", "deep", "data.bin")));
            string log = File.ReadAllText(Path.Combine(dir, "FtpUpload_log.txt"));
            Assert.Matches(@"^TIME \d{8} \d\d:\d\d:\d\d\r?\n", log);
            Assert.Contains("Upload successful --> data.bin", log);
            Assert.Equal("upload/nested/deep/", File.ReadAllLines(Path.Combine(dir, "FtpUpload.ini"))[3]);
            // The ini's upload/old/ was overridden by the option, so no folder may appear there.
            Assert.False(Directory.Exists(Path.Combine(ftp.Upload, "old")));
        }

        [Fact]
        public void OptionGivenLastIsAnErrorAndChangesNothing()
        {
            string dir = WorkDir("127.0.0.1:" + ftp.Port, "upload/lastarg/");
            string ini = File.ReadAllText(Path.Combine(dir, "FtpUpload.ini"));

            // -localfile has no value after it; the test then requires that the -ip given before
            // it was not saved to the ini either.
            var run = FtpServer.Run(typeof(FtpHelper), dir, 60, "-ip", "127.0.0.1:1", "-localfile");

            Assert.Contains("Input Command Error.", run.Output);
            Assert.Equal(ini, File.ReadAllText(Path.Combine(dir, "FtpUpload.ini")));
            Assert.False(Directory.Exists(Path.Combine(ftp.Upload, "lastarg")));
        }

        [Fact]
        public void UploadErrorsAreLogged()
        {
            // FreePort returns a port with no listener, so the connection fails and only the log
            // records it.
            string dir = WorkDir("127.0.0.1:" + FtpServer.FreePort(), "upload/none/");

            FtpServer.Run(typeof(FtpHelper), dir, 60);

            Assert.Contains("Upload Error --> ", File.ReadAllText(Path.Combine(dir, "FtpUpload_log.txt")));

            // A local file that is not there is logged, not thrown.
            string missing = WorkDir("127.0.0.1:" + ftp.Port, "upload/missing/");
            File.Delete(Path.Combine(missing, "data.bin"));
            Assert.Equal(0, FtpServer.Run(typeof(FtpHelper), missing, 60).Exit);
            Assert.Contains("Upload Error --> ", File.ReadAllText(Path.Combine(missing, "FtpUpload_log.txt")));
        }

        [Fact]
        public void GetFileSizeGivesRemoteSizeAndMinusOneForMissingFile()
        {
            File.WriteAllText(Path.Combine(ftp.Upload, "size.txt"), "12345");
            var helper = new FtpHelper("127.0.0.1:" + ftp.Port, "upload", "anonymous", "guest@example.com");

            Assert.Equal(5, helper.GetFileSize("size.txt"));
            // A missing remote file yields -1 rather than an exception.
            Assert.Equal(-1, helper.GetFileSize("missing.txt"));
        }
    }
}
