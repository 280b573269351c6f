/*
 * Checks get_igu against the shared vsftpd fixture: files are served gzip-compressed under the
 * fixture root with a .Z suffix, and the program runs as a process, under faketime where the clock
 * matters. The saved, unpacked .sp3 files and the console output are then checked. Other tests
 * call DownSp3 directly for its return codes and GDateTime for GPS week arithmetic.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using get_igu;
using Xunit;

namespace Tests
{
    [Collection("ftp")]
    public class GetIguTests
    {
        private readonly FtpServer ftp;

        public GetIguTests(FtpServer ftp) { this.ftp = ftp; }

        /// <summary>Writes content gzip-compressed to the served file path, world-readable.</summary>
        private void Serve(string path, string content)
        {
            string file = Path.Combine(ftp.Root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using var gz = new GZipStream(File.Create(file), CompressionLevel.Optimal);
            gz.Write(Encoding.ASCII.GetBytes(content));
        }

        /// <summary>The whu file for a time already shifted back one hour: before 01:00, yesterday's _21.</summary>
        private static (int Week, string Name) WhuFile(DateTime t)
        {
            // Issues come every three hours: a shifted hour of 5 gives 4 / 3 * 3 = 3, so _03, and
            // hour 23 gives 21; hour 0 would truncate to 0, hence the override below.
            int issue = (t.Hour - 1) / 3 * 3;
            if (t.Hour < 1)
            {
                t = t.AddDays(-1);
                issue = 21;
            }
            // Days since 1980-01-06, the GPS epoch Sunday; 2026-12-12 gives week 2448 and weekday
            // 6, so the name starts whu24486.
            int days = (int)(t.Date - new DateTime(1980, 1, 6)).TotalDays;
            return (days / 7, "whu" + days / 7 + days % 7 + "_" + issue.ToString("00") + ".sp3");
        }

        [Fact]
        public void MainDownloadsAndUnpacksTheCurrentWhuFile()
        {
            DateTime now = DateTime.UtcNow.AddHours(-1);
            // Serves the issue for the shifted time and the one three hours on, then accepts
            // whichever single file was fetched, so a run near an issue boundary still passes.
            var files = new[] { WhuFile(now), WhuFile(now.AddHours(3)) };
            foreach (var f in files)
                Serve("pub/whu/MGEX/" + f.Week + "/" + f.Name + ".Z", "orbit " + f.Name);
            string dir = FtpServer.TempDir();

            var run = FtpServer.Run(typeof(GDateTime), dir, 50, "-archive", "whu", "-site", ftp.Url("pub/whu/MGEX/"), "-sp3dir", dir + "/");

            Assert.Equal(0, run.Exit);
            Assert.Contains("download sucess", run.Output);
            var got = Array.FindAll(files, f => File.Exists(Path.Combine(dir, f.Name)));
            Assert.Single(got);
            Assert.Equal("orbit " + got[0].Name, File.ReadAllText(Path.Combine(dir, got[0].Name)));
        }

        [Fact]
        public void MainKeepsTheDayEndWeekAndWaitsForTheNextIssue()
        {
            // Saturday 23:30 UTC is 22:30 for whu: today's _21 lies in week 2448, tomorrow is week 2449.
            Serve("week/2448/whu24486_21.sp3.Z", "orbit 21");
            string dir = FtpServer.TempDir() + "/";
            string[] whu = { "-archive", "whu", "-site", ftp.Url("week/"), "-sp3dir", dir };

            // faketime starts the program's clock at this UTC time and lets it run on, so waits
            // inside the program still take real seconds.
            Assert.Equal(0, FtpServer.RunAt("2026-12-12 23:30:00", typeof(GDateTime), dir, 50, whu).Exit);
            Assert.Equal("orbit 21", File.ReadAllText(dir + "whu24486_21.sp3"));

            // The _21 file is already saved, so the rerun only announces the next whu issue; the
            // 5-second limit ends it while it waits.
            var again = FtpServer.RunAt("2026-12-12 23:30:00", typeof(GDateTime), dir, 5, whu);
            Assert.Contains("Download will be at  UTC 2026-12-13 03:10:00", again.Output);
            Assert.DoesNotContain("Exception", again.Output);

            // cddis makes no try before 00:10; it waits, then takes yesterday's _18.
            Serve("igs/2448/igu24486_18.sp3.Z", "orbit 18");
            // Started three seconds before 00:10, so the 30-second limit covers the wait; the file
            // lies in week 2448's igs folder.
            var cddis = FtpServer.RunAt("2026-12-13 00:09:57", typeof(GDateTime), dir, 30, "-archive", "cddis", "-site", ftp.Url("igs/"), "-sp3dir", dir);
            Assert.Equal(0, cddis.Exit);
            Assert.Equal("orbit 18", File.ReadAllText(dir + "igu24486_18.sp3"));
        }

        [Fact]
        public void DownSp3ReturnCodes()
        {
            Serve("codes/2000/t20000_00.sp3.Z", "orbit 00");
            // Written raw, so it cannot be unpacked; it must follow Serve, which created
            // codes/2000.
            File.WriteAllText(Path.Combine(ftp.Root, "codes/2000/t20000_03.sp3.Z"), "not compressed");
            string dir = FtpServer.TempDir() + "/";
            var getigu = new get_igu.get_igu(dir + "getigu.log");
            getigu.Logoin(ftp.Url("codes/"), "anonymous", "anonymous@example.com");

            Assert.Equal(0, getigu.DownSp3(2000, "t20000_00.sp3", dir));
            Assert.Equal("orbit 00", File.ReadAllText(dir + "t20000_00.sp3"));
            // Codes traced here: 0 on a fresh download, -2 when the target already exists in
            // SavePath, 2 for a name absent on the server, 1 for a file that fails to unpack.
            Assert.Equal(-2, getigu.DownSp3(2000, "t20000_00.sp3", dir));
            Assert.Equal(2, getigu.DownSp3(2000, "t20000_06.sp3", dir));
            Assert.Equal(1, getigu.DownSp3(2000, "t20000_03.sp3", dir));

            // With no SavePath the file is saved beside the executable.
            string beside = Path.Combine(AppContext.BaseDirectory, "t20000_00.sp3");
            try
            {
                Assert.Equal(0, getigu.DownSp3(2000, "t20000_00.sp3", null));
                Assert.Equal("orbit 00", File.ReadAllText(beside));
            }
            finally
            {
                // Deleted even on failure, since a leftover file would turn the next run's 0 into
                // -2.
                File.Delete(beside);
            }

            getigu.Logoin("ftp://127.0.0.1:" + FtpServer.FreePort() + "/", "anonymous", "anonymous@example.com");
            // A name never saved in dir, so only the refused connection decides the -1.
            Assert.Equal(-1, getigu.DownSp3(2000, "t20000_06.sp3", dir));
        }

        [Fact]
        public void GDateTimeGivesGpsWeekDayAndSecond()
        {
            var epochWeek1 = new GDateTime("1980-01-13 00:00:00");
            Assert.Equal((1, 0.0), (epochWeek1.GPSWeek, epochWeek1.SecondOfWeek));

            var saturday = new GDateTime("2026-12-12 23:30:15.25");
            // Six days of 86400 s plus 23:30:15.25 gives 518400 + 85815.25 - 1200 = 603015.25.
            Assert.Equal((2448, 6, 603015.25), (saturday.GPSWeek, saturday.DayOfWeek, saturday.SecondOfWeek));

            var sunday = saturday.AddDays(1);
            // Crossing midnight into Sunday starts week 2449, so the second count is just that
            // day's 23:30:15.25.
            Assert.Equal((2449, 0, 84615.25), (sunday.GPSWeek, sunday.DayOfWeek, sunday.SecondOfWeek));

            Assert.Equal(603016.25, saturday.AddSeconds(1).SecondOfWeek);

            Assert.Equal(-1, saturday.CompareTo(sunday));
            Assert.Equal(1, sunday.CompareTo(saturday));
        }
    }
}
