/*
 * Uploads one file to an FTP server using settings remembered between runs. Main reads five
 * settings from FtpUpload.ini and lets command-line flags replace any of them. It writes the
 * resulting set back to the ini, then runs FtpHelper.Upload and appends its text with a timestamp
 * to FtpUpload_log.txt.
 */
using System;
using System.Linq;
using System.IO;

namespace FtpUpload
{
    class Program
    {
        static void Main(string[] args)
        {
            // These starting values are replaced by the ini lines read below.
            string ip = "192.168.2.127";
            string username = "anonymous";
            string password = "123456";
            string rometpath = @"test/";
            string localfile = @"D:\fabu\UFOs.txt";
            const string inifile = "FtpUpload.ini";
            const string cmdFile = "FtpUploadcmd.log";
            const string logFile = "FtpUpload_log.txt";
            #region 读取数据
            // The ini must exist and hold server, user name, password, remote path and local file,
            // one per line and in that order; a missing line reads as null.
            FileStream fs = new FileStream(inifile, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fs);
            ip = sr.ReadLine();
            username = sr.ReadLine();
            password = sr.ReadLine();
            rometpath = sr.ReadLine();
            localfile = sr.ReadLine();
            sr.Close();
            fs.Close();
            #endregion
            #region 解析命令行
            try
            {
                // Flags are read as name-value pairs such as -ip host; a flag given last has no
                // value, so args[i + 1] throws and the catch ends the program before the ini is
                // rewritten or anything is uploaded.
                for (int i = 0; i < args.Length; ++i)
                {
                    if (args[i] == "-ip")
                        ip = args[i + 1];
                    else if (args[i] == "-username")
                        username = args[i + 1];
                    else if (args[i] == "-password")
                        password = args[i + 1];
                    else if (args[i] == "-rometpath")
                        rometpath = args[i + 1];
                    else if (args[i] == "-localfile")
                        localfile = args[i + 1];
                }
            }
            catch
            {
                Console.Write("Input Command Error.");
                return;
            }
            #endregion
            //写ini
            #region 写ini
            FileStream fsw = new FileStream(inifile, FileMode.OpenOrCreate, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fsw);
            sw.WriteLine(ip);
            sw.WriteLine(username);
            sw.WriteLine(password);
            sw.WriteLine(rometpath);
            sw.WriteLine(localfile);
            sw.Close();
            fsw.Close();
            #endregion
            #region 上传
            // FtpHelper takes the remote path before the login, unlike the ini order.
            FtpHelper fh = new FtpHelper(ip, rometpath, username, password);
            string s = fh.Upload(localfile);

            FileStream fl = new FileStream(logFile, FileMode.Append, FileAccess.Write);
            StreamWriter log = new StreamWriter(fl);
            // Each run appends a block to the log: the TIME line, then the log text that Upload
            // returned.
            string logs = "TIME " + DateTime.Now.ToString("yyyyMMdd HH:mm:ss");
            log.WriteLine(logs);
            log.WriteLine(s);
            log.Close();
            fl.Close();
            #endregion

            return;
        }
    }
}
