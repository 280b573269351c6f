/*
 * Downloads a compressed SP3 orbit file for the current GPS week from an FTP archive and unpacks
 * it with an external gzip process. Main converts the UTC clock into a GPS week and day through
 * GDateTime. From a fixed schedule it then picks the newest issue name: four issues a day with an
 * igu prefix, or eight with a whu prefix. It then calls Logoin and DownSp3 on a get_igu instance,
 * which lists the week directory, streams the .Z file to disk, runs gzip and logs each step to the
 * console and an append-only log file. Main stops after a success or after three passes, sleeping
 * between passes.
 */
using System;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Threading;

namespace get_igu
{
    #region 日期转换类
    /// <summary>
    /// 该类用于GPSweek/Dayofweek/SecondofWeek等与年月日时分秒的转换
    /// </summary>
    public class GDateTime : IComparable
    {
        /// <summary>
        /// Calendar fields are filled only by the string constructor; Second keeps any fractional
        /// part of the input, and every Add method below returns a new object built by re-running
        /// that constructor, never changing this one.
        /// </summary>
        public int Year;
        public int Month;
        public int Day;
        public int Hour;
        public int Minute;
        public double Second;

        /// <summary>
        /// Counted from 1980-01-06 00:00:00: GPSWeek is the number of whole weeks, SecondOfWeek the
        /// remainder (0 up to, but not including, 604800), and DayOfWeek that remainder divided by
        /// 86400, so 0 is the week's first day.
        /// </summary>
        public int GPSWeek;
        public int DayOfWeek;
        public double SecondOfWeek;

        /// <summary>
        /// Time is the trimmed input text and Dtime the same instant with seconds rounded to three
        /// decimals; the Add methods start from Dtime, except AddYears, which edits Time.
        /// </summary>
        public string Time;
        public DateTime Dtime;

        /// <summary>
        /// 该构建函数将年月日时分秒转化为GPSweek/Dayofweek/SecondofWeek
        /// </summary>
        /// <param name="TIME">时间格式“yyyy-MM-dd HH:mm:ss”</param>
        public GDateTime(string TIME)
        {
            // Trimming also removes the spaces that AddYears pads onto the year.
            TIME = TIME.Trim();
            this.Time = TIME;
            // Input needs a date and a time separated by one or more spaces, with '-' inside the
            // date and ':' inside the time; fewer parts make the indexing below throw.
            string[] Temp = Regex.Split(Time, "[ ]+");
            string[] DateTemp = Regex.Split(Temp[0], "-");
            Year = int.Parse(DateTemp[0]);
            Month = int.Parse(DateTemp[1]);
            Day = int.Parse(DateTemp[2]);

            string[] HourTemp = Regex.Split(Temp[1], ":");
            Hour = int.Parse(HourTemp[0]);
            Minute = int.Parse(HourTemp[1]);
            Second = double.Parse(HourTemp[2]);

            // Rebuilds the text with seconds at three decimals so DateTime.Parse gets one uniform
            // layout.
            string Ntime = Year.ToString() + "-" + Month + "-" + Day + " " + Hour + ":" + Minute + ":" + Second.ToString("F3");
            this.Dtime = DateTime.Parse(Ntime);

            string TimeStart = "1980-1-6 0:0:0.00";
            DateTime dtStart = DateTime.Parse(TimeStart);
            // Same instant with seconds zeroed, so Second can be added back below as a double and
            // keep its fraction.
            string TimeEnd = Year + "-" + Month + "-" + Day + " " + Hour + ":" + Minute + ":0";
            DateTime dtEnd = DateTime.Parse(TimeEnd);

            // Example: 1980-01-13 12:00:00 is 7.5 days after the start, 648000 s; 648000 / 604800
            // truncates to week 1, and the remainder 43200 is the second of week.
            GPSWeek = (int)(((dtEnd - dtStart).TotalSeconds + Second) / 604800.0);
            SecondOfWeek = ((dtEnd - dtStart).TotalSeconds + Second) % 604800.0;

            // Integer division puts seconds 0..86399 in day 0 and 518400..604799 in day 6; 43200
            // from the example gives day 0.
            DayOfWeek = ((int)SecondOfWeek) / 86400;
        }

        /// <summary>
        /// Leaves every field at its default, with Time null and GPSWeek zero.
        /// </summary>
        public GDateTime()
        {
            ;
        }

        /// <summary>
        /// 用于时间的对比
        /// 仅实现GPSWeek秒的对比
        /// </summary>
        /// <param name="obj">另一个用于对比的对象</param>
        /// <returns>对比index</returns>
        public int CompareTo(object obj)
        {
            // Orders only by GPSWeek and SecondOfWeek; both sides are shifted by the same 1600
            // weeks, which leaves the order unchanged. A non-GDateTime argument throws
            // InvalidCastException, and null throws NullReferenceException when its GPSWeek is
            // read.
            GDateTime od = (GDateTime)obj;
            double METime = (this.GPSWeek - 1600) * 7 * 24 * 3600 + this.SecondOfWeek;
            double yourtime = (od.GPSWeek - 1600) * 7 * 24 * 3600 + od.SecondOfWeek;
            if (METime == yourtime)
            { return 0; }
            else if (METime > yourtime)
            { return 1; }
            else
            { return -1; }
        }

        /// <summary>
        /// 对开始时间年加mYear年，返回一个新的计算后的对象
        /// </summary>
        /// <param name="mYear">+/-年数</param>
        /// <returns>一个时间已经被改变的对象</returns>
        public GDateTime AddYears(int mYear)
        {
            // Splits the original text on '-': the first part is the year, and the third still
            // holds the day plus the time. Example: "2017-04-11 03:10:00" with +1 gives
            // "2018-04-11 03:10:00".
            string[] Temp = Regex.Split(this.Time, "-");
            double Dbyear = double.Parse(Temp[0]) + mYear;
            // PadLeft pads with spaces, which the constructor trims; a 29 February moved into a
            // non-leap year makes DateTime.Parse throw.
            string time = Dbyear.ToString().PadLeft(4) + "-" + Temp[1] + "-" + Temp[2];

            return new GDateTime(time);
        }

        /// <summary>
        /// 对开始时间月加value月，返回一个新的计算后的对象
        /// </summary>
        /// <param name="value">+/-月数</param>
        /// <returns>一个时间已经被改变的对象</returns>
        public GDateTime AddMonths(int value)
        {
            // DateTime.AddMonths clamps the day to the target month's length, e.g. 31 January plus
            // one month gives 28 or 29 February.
            DateTime ParseNewTime = this.Dtime.AddMonths(value);
            string time = ParseNewTime.ToString("yyyy-MM-dd HH:mm:ss");
            // Splitting the whole-second text on ':' gives date-and-hour, minute and second; only
            // the first two are kept.
            string[] Temp = Regex.Split(time, ":");
            // Puts the original Second back, with a leading zero below 10 so the field stays two
            // digits wide before the point: 5.5 becomes "05.5".
            if (this.Second < 10)
            {
                time = Temp[0] + ":" + Temp[1] + ":0" + this.Second;
            }
            else
            {
                time = Temp[0] + ":" + Temp[1] + ":" + this.Second;
            }
            return new GDateTime(time);
        }

        /// <summary>
        /// 对开始时间天加value天，返回一个新的计算后的对象
        /// </summary>
        /// <param name="value">+/-天数</param>
        /// <returns>一个时间已经被改变的对象</returns>
        public GDateTime AddDays(int value)
        {
            // Same steps as AddMonths with a day offset; DateTime rolls over month and year ends.
            DateTime ParseNewTime = this.Dtime.AddDays(value);
            string time = ParseNewTime.ToString("yyyy-MM-dd HH:mm:ss");
            string[] Temp = Regex.Split(time, ":");
            if (this.Second < 10)
            {
                time = Temp[0] + ":" + Temp[1] + ":0" + this.Second;
            }
            else
            {
                time = Temp[0] + ":" + Temp[1] + ":" + this.Second;
            }
            return new GDateTime(time);
        }


        /// <summary>
        /// 对开始时间小时加value小时，返回一个新的计算后的对象
        /// </summary>
        /// <param name="value">+/-小时数</param>
        /// <returns>一个时间已经被改变的对象</returns>
        public GDateTime AddHours(int value)
        {
            // Same steps with an hour offset, so crossing midnight also changes the date part.
            DateTime ParseNewTime = this.Dtime.AddHours(value);
            string time = ParseNewTime.ToString("yyyy-MM-dd HH:mm:ss");
            string[] Temp = Regex.Split(time, ":");
            if (this.Second < 10)
            {
                time = Temp[0] + ":" + Temp[1] + ":0" + this.Second;
            }
            else
            {
                time = Temp[0] + ":" + Temp[1] + ":" + this.Second;
            }
            return new GDateTime(time);
        }


        /// <summary>
        /// 对开始时间加value分，返回一个新的计算后的对象
        /// </summary>
        /// <param name="value">+/-分数</param>
        /// <returns>一个时间已经被改变的对象</returns>
        public GDateTime AddMinutes(int value)
        {
            DateTime ParseNewTime = this.Dtime.AddMinutes(value);
            string time = ParseNewTime.ToString("yyyy-MM-dd HH:mm:ss");
            // Drops the two whole-second digits from the end and appends the original Second
            // instead: "...:10:07" with Second 7.25 becomes "...:10:07.25".
            int Lenstr = time.Length - 2;
            if (this.Second < 10)
            {
                time = time.Substring(0, Lenstr) + "0" + this.Second;
            }
            else
            {
                time = time.Substring(0, Lenstr) + this.Second;
            }
            return new GDateTime(time);
        }


        /// <summary>
        /// 对开始时间加value秒，返回一个新的计算后的对象
        /// </summary>
        /// <param name="value">+/-秒数</param>
        /// <returns>一个时间已经被改变的对象</returns>
        public GDateTime AddSeconds(int value)
        {
            DateTime ParseNewTime = this.Dtime.AddSeconds(value);
            string time = ParseNewTime.ToString("yyyy-MM-dd HH:mm:ss");

            // Appends the fraction of Second after the whole-second text: for 12.25, 0.25 formats
            // as "0.250000000000000", and Substring(2) drops "0." to leave fifteen digits.
            time = time + "." + (this.Second - (int)this.Second).ToString("f15").Substring(2);

            return new GDateTime(time);
        }
    }
    #endregion

    #region FTP下载sp3类
    /// <summary>
    /// 获取实时sp3星历文件（IGU）
    /// </summary>
    public class get_igu
    {
        /// <summary>
        /// Base URI set by Logoin; week and file URIs are built by appending the week number and
        /// '/', so it must end with '/'.
        /// </summary>
        private string ftpUriString; //Ftp下载的地址
        
        /// <summary>
        /// Credentials attached to every request; null until Logoin runs.
        /// </summary>
        private NetworkCredential networkCredential;
        /// <summary>
        /// File that OutPutMess appends to, set once by the constructor.
        /// </summary>
        private string log_path;

        /// <summary>
        /// 登录SP3网站
        /// </summary>
        /// <param name="_ftpUriString">ftp搜索网址</param>
        /// <param name="_userName">ftp登录账户</param>
        /// <param name="_password">ftp登录密码</param>
        public void Logoin(string _ftpUriString, string _userName, string _password)
        {            
            // Must run before DownSp3, because the request builders read both fields.
            this.ftpUriString = _ftpUriString;            
            this.networkCredential = new NetworkCredential(_userName, _password);
        }        

        /// <summary>
        /// 下载sp3文件
        /// </summary>
        /// <param name="mGPSweek">GPSweek</param>
        /// <param name="sp3Name">搜索的sp3文件名</param>
        /// <param name="SavePath">下载的文件的保存路径</param>
        /// <returns>
        /// Down = 0 : 下载并解压sp3.Z文件成功，
        /// UnzipFailed = 1 : 已下载sp3.Z文件但解压失败,
        /// NotFound = 2 : FTP上未找到该文件,
        /// NotRespond = -1 : FTP目录没响应,
        /// Exist = -2 : 文件已存在,         
        /// Failed = -3 : FTP响应失败, 
        /// Wrong = -4 : 出现错误
        /// </returns>
        public int DownSp3(int mGPSweek, string sp3Name, string SavePath)
        {
            // Checks the local target first, lists the week directory, then downloads and unpacks;
            // each outcome maps to one return code, and any uncaught exception becomes -4.
            try
            {
                // Stays -1 when the week directory gives no listing, and the method then returns
                // it.
                int Down = -1;                
                string DownForm = "";
                // SavePath is joined by plain concatenation, so it must end with a directory
                // separator; null means the application base directory.
                if (SavePath == null)
                {
                    DownForm = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + sp3Name;
                }
                else
                {
                    DownForm = SavePath + sp3Name;
                }

                // DirectoryInfo.Create also makes missing parent directories; this runs only when
                // a path was given.
                if (SavePath != null && !Directory.Exists(SavePath))
                {
                    DirectoryInfo mkdir = new DirectoryInfo(SavePath);
                    mkdir.Create();
                    this.OutPutMess("   STATE: Path:" + SavePath + " do not Exists. Create sucessful");
                }

                // Checks the unpacked name before ".Z" is added, so a file unpacked on an earlier
                // run skips the download with -2.
                if (File.Exists(DownForm))
                {
                    this.OutPutMess("   STATE: " + sp3Name + " already Exists.");
                    return -2;
                }
                // From here both the remote name and the local target name the compressed file;
                // gzip later writes the unpacked file next to it.
                sp3Name = sp3Name + ".Z";
                DownForm = DownForm + ".Z";



                // Placeholder that the listing call replaces when the server answers.
                string[] Input = new string[1];

                if (ShowSp3FilesInGpsWeekDirectory(mGPSweek, ref Input))
                {
                    // Needs an exact, case-insensitive match with one whole line of the listing.
                    bool FindSp3 = FileExist(Input, sp3Name);                    
                    if (FindSp3)
                    {
                        this.OutPutMess("   STATE: Find " + sp3Name);
                        string fileUri = ftpUriString + mGPSweek + "/" + sp3Name;
                        FtpWebRequest request = CreateFtpWebRequest(fileUri, WebRequestMethods.Ftp.DownloadFile);
                        using FtpWebResponse response = GetFtpResponse(request);
                        // No response to the download request returns -3 before any local file is
                        // created.
                        if (response == null)
                        {
                            return -3;
                        }
                        using Stream responseStream = response.GetResponseStream();
                        using FileStream writeStream = File.Create(DownForm);
                        Byte[] buffer = new Byte[8196];
                        int bytesRead;
                        this.OutPutMess("   STATE: Start to download " + sp3Name + "  ...");
                        while (true)
                        {
                            // Read returns 0 only at the end of the stream, which ends the copy;
                            // each chunk writes only the bytes actually read.
                            bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                            if (bytesRead == 0)
                            {
                                break;
                            }
                            writeStream.Write(buffer, 0, bytesRead);
                        }
                        // Closing the file before gzip starts flushes every byte and frees the
                        // file for gzip to read and replace.
                        writeStream.Close();
                        responseStream.Close();
                        response.Close();
                        this.OutPutMess("   STATE: DownLoad " + sp3Name + " Successfully.");

                        //****************************************************************
                        //          解 压
                        //****************************************************************                        
                        try
                        {                            
                            // gzip has to be found by the process start; if it cannot start, the
                            // catch below logs the exception and reports 1.
                            Process myProcess = new Process();                            
                            myProcess.StartInfo.FileName = "gzip";                            
                            // -d decompresses the .Z file to the same name without the suffix, and
                            // -f lets it overwrite an existing output.
                            myProcess.StartInfo.Arguments = " -d \"" + DownForm + "\" -f";
                            myProcess.Start();
                            // WaitForExit blocks until gzip ends, so the exit code is ready: 0
                            // gives result 0, anything else gives 1.
                            myProcess.WaitForExit();                             
                            if (myProcess.HasExited)
                            {
                                int Exevalue = myProcess.ExitCode;
                                if (Exevalue == 0)
                                {                                    
                                    this.OutPutMess("   STATE: Unzip    " + sp3Name + " Successfully.");                                    
                                    Down = 0;
                                }
                                else
                                {
                                    this.OutPutMess(" WARNING: Unzip    " + sp3Name + " Failed --ExitCode " + Exevalue); 
                                    Down = 1;
                                }
                            }
                            myProcess.Close();
                                                      
                        }
                        catch (Exception mess)
                        {
                            this.OutPutMess(" WARNING: " + mess.ToString());
                            this.OutPutMess(" WARNING: Unzip    " + sp3Name + " Failed.");                            
                            Down = 1;                            
                        }
                    }
                    else
                    {
                        // The listing arrived but has no matching line, so result 2 and nothing is
                        // written.
                        this.OutPutMess(" WARNING:  Do not find " + sp3Name + "  on the FTP server.");                        
                        Down = 2;
                    }
                }

                return Down;
            }
            catch (Exception e)
            {
                // Any other exception, such as a failed directory creation or disk write, is
                // logged with its stack trace.
                this.OutPutMess(" WARNING: " + e.ToString());                
                return -4;
            }
        }

        /// <summary>
        /// Only the log path is set here; Logoin still has to be called before a download.
        /// </summary>
        public get_igu(string _log_path)
        {
            this.log_path = _log_path;
        }

        private string GetTime()
        {
            // Timestamp prefix, with no separator; each message brings its own leading spaces.
            return "UTC " + DateTime.UtcNow.ToString("yyyyMMdd HH:mm:ss");
        }

        public void OutPutMess(string mess)
        {
            string Temp = GetTime() + mess;
            Console.WriteLine(Temp);

            // Opens the log in append mode on every call, creating it if missing, and closes it at
            // once, so each line is on disk before the next step.
            FileStream logF = new FileStream(this.log_path, FileMode.Append, FileAccess.Write);
            StreamWriter sw = new StreamWriter(logF, System.Text.Encoding.Default);
            sw.WriteLine(Temp);
            sw.Close();
            logF.Close();
        }

        /// <summary>
        /// 显示GPSweek目录中信息
        /// </summary>
        /// <param name="mGPSweek">要进入列表的GPSweek号</param>
        /// <returns>
        /// NotRespond = false: ftp地址没响应
        /// Respond    = true : FTP地址响应    
        /// </returns>
        private bool ShowSp3FilesInGpsWeekDirectory(int mGPSweek, ref string[] sp3files)
        {
            // Lists the names in the week subdirectory; a null response (already logged by
            // GetFtpResponse) gives false and leaves sp3files as it was.
            string uri = ftpUriString + mGPSweek + "/";
            FtpWebRequest request = CreateFtpWebRequest(uri, WebRequestMethods.Ftp.ListDirectory);
            FtpWebResponse response = GetFtpResponse(request);
            if (response != null)
            {
                OutPutMess("   STATE: " + response.StatusDescription);
            }
            else
            {
                OutPutMess(" WARNING: FTP Server Not Respond.");
                return false;
            }

            StreamReader reader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.Default);

            string sTemp = reader.ReadToEnd();
            // Splits on CRLF; a trailing line break leaves an empty last entry, which never equals
            // a file name.
            sp3files = Regex.Split(sTemp, "\r\n");

            reader.Close();
            return true;
        }

        /// <summary>
        /// 创建登录FTP的联系请求
        /// </summary>
        /// <param name="uri">要联系的Ftp地址</param>
        /// <param name="requestMethod">登录ftp的方法</param>
        /// <returns>FtpWebRequest</returns>
        private FtpWebRequest CreateFtpWebRequest(string uri, string requestMethod)
        {
            // KeepAlive lets later requests reuse the control connection, and UseBinary moves the
            // .Z bytes without line-ending conversion.
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
            request.Credentials = this.networkCredential;
            request.KeepAlive = true;
            request.UseBinary = true;
            request.Method = requestMethod;
            return request;
        }

        /// <summary>
        /// 获取Ftp的响应
        /// </summary>
        /// <param name="request">Ftp请求</param>
        /// <returns>FtpWebResponse</returns>
        private FtpWebResponse GetFtpResponse(FtpWebRequest request)
        {
            // Returns null instead of throwing, and callers treat null as no response; for a
            // WebException the server's status code and text are also logged when a reply came
            // back.
            try
            {
                return (FtpWebResponse)request.GetResponse();
            }
            catch (WebException wex)
            {
                this.OutPutMess(" WARNING: FTP Exception " + wex.Status);                
                FtpWebResponse feedback = (FtpWebResponse)wex.Response;
                if (feedback != null)
                {
                    this.OutPutMess(" WARNING: Status Code " + feedback.StatusCode);
                    this.OutPutMess(" WARNING: Status Description " + feedback.StatusDescription);
                }
                return null;
            }
            catch (Exception e)
            {
                this.OutPutMess(" WARNING: " + e.Message);
                return null;
            }
        }
        /// <summary>
        /// 判断要找的文件是否存在
        /// </summary>
        /// <param name="sp3files">文件目录</param>
        /// <param name="FileName">文件名</param>
        /// <returns>true/false</returns>
        private bool FileExist(string[] sp3files, string FileName)
        {
            // Linear scan that stops at the first equal entry.
            foreach (string ssp3 in sp3files)
            {
                if (String.Compare(ssp3, FileName, true) == 0)
                { return true; }
            }
            return false;
        }

    }
    #endregion

    #region MAIN

    class Program
    {
        static void Main(string[] args)
        {
            // The log file sits in the application base directory, next to the default download
            // target.
            string log_path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "getigu.log";
            get_igu getigu = new get_igu(log_path);

            // Defaults are archive 2 with its site and a fixed local directory; the arguments
            // below can change each one.
            int DataCenter = 2;// 0:cddis , 1:sopac , 2:whu
            string Site = "ftp://igs.gnsswhu.cn/pub/whu/MGEX/";
            string Path = @"D:\SP3Data\"; 

            Console.WriteLine("          6-hourly cron to download IGS ultra-rapid orbits");
            Console.WriteLine("        The cron should run UTC 3:10, 9:10, 15:10, and 21:10");
            Console.WriteLine();
            Console.WriteLine(" Version: V1.2.2 Release 2017-4-11");
            Console.WriteLine("===========================================================================");
            Console.WriteLine(" Usage: get_igu -archive <archive> -sp3dir <sp3dir>");
            Console.WriteLine("        <archive> cddis sopac  [Default cddis] ");
            Console.WriteLine("        <sp3dir> sp3 files storage directory  [Default Current Directory]");
            Console.WriteLine("        -site <site> FTP address in place of the archive's, ends with '/'  [Default the archive's]");
            Console.WriteLine(" Examples:  get_igu");
            Console.WriteLine("            get_igu  -archive cddis -sp3dir C:\\sp3dir\\");
            Console.WriteLine("   Waring:  The sp3dir path can not includ space character.");

            Console.WriteLine();
            
            // The OS check only prints notes and changes nothing that runs later.
            string OSType = Environment.OSVersion.ToString();
            Console.WriteLine(" Current system: "+ OSType);
            if (OSType.Contains("Microsoft Windows"))
            {                
                Console.WriteLine(" Use gzip  current directory to unpack sp3.Z files.");
                Console.WriteLine(" P.S. gzip.exe should be included in the current directory.");
                Console.WriteLine(" The Windows system should install .NET 2.0 or later");

            }
            else if(OSType.Contains("Unix"))
            {                
                Console.WriteLine(" Use gzip  on the unix system on to unpack sp3.Z files.");
                Console.WriteLine(" The Unix system should install gtk#2.12 eg: apt-get insatll gtk-sharp2 (ubuntu)");
            }
            Console.WriteLine("===========================================================================");
            
            try
            {
                // Options are read as name-value pairs, and whichever of -archive and -site comes
                // later sets the URI. An unknown archive value keeps the earlier choice; a name
                // with no value after it throws IndexOutOfRangeException, caught as an input error
                // before any download.
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == "-archive")
                    {
                        if (args[i + 1] == "cddis")
                        {
                            DataCenter = 0;
                            Site = "ftp://cddis.gsfc.nasa.gov/pub/gps/products/";
                        }
                        else if (args[i + 1] == "sopac")
                        {                           
                            DataCenter = 1;
                            Site = "ftp://garner.ucsd.edu//archive//garner//products/";
                        }
                        else if(args[i+1]=="whu")
                        {
                            DataCenter = 2;
                            Site = "ftp://igs.gnsswhu.cn/pub/whu/MGEX/";
                        }
                    }
                    else if (args[i] == "-sp3dir")
                    {
                        Path = args[i + 1];
                    }
                    else if (args[i] == "-site")
                    {
                        Site = args[i + 1];
                    }
                }
            }
            catch
            {
                Console.Write("Input Command Error.");
                return;
            }

            // Counts passes through the loop; the check at its end stops after the third.
            int UpdateIndex = 0 ;
            while (true)
            {
                //获取UTC时间
                bool FGotip = false;               
                DateTime NowTime = DateTime.UtcNow;

                //解决whu下载当前的sp3文件时目录下尚未更新，使用前一个小时时间
                if(DataCenter ==2)
                {
                    // Archive 2 is looked up one hour back, so every later hour and name comes
                    // from the shifted time.
                    NowTime = NowTime.AddHours(-1);
                }

                // Formatted without fractions, so SecondOfWeek and DayOfWeek come from whole
                // seconds.
                GDateTime nowtime = new GDateTime(NowTime.ToString("yyyy-MM-dd HH:mm:ss"));
                int gGPSweek = nowtime.GPSWeek;
                int gDayOfWeek = nowtime.DayOfWeek;
                                
                //开始计算下次下载时间
                getigu.OutPutMess("    SITE: " + Site);
                getigu.OutPutMess("    PATH: " + Path);     
                string gFileName;

                if (DataCenter < 2)
                {
                    // Base name is prefix, week and day, then '_', e.g. week 1940 day 2 gives
                    // "igu19402_"; the branches below add the issue hour.
                    gFileName = "igu" + gGPSweek.ToString() + gDayOfWeek + "_";
                }
                else
                {
                    gFileName = "whu" + gGPSweek.ToString() + gDayOfWeek + "_";
                }

                // Hour of day as a fraction: 10:40:30 gives 10 + 0.6667 + 0.0083 = 10.675.
                double Nowhour = NowTime.Hour + NowTime.Minute / 60.0 + NowTime.Second / 3600.0;
                double sleephours = 0;
                DateTime NextDown = new DateTime();

                string NnowfileName = "";
                //cddis/sopac utc 03:10,09:10,15:10,21:10
                if(DataCenter < 2)
                {                
                    #region
                    // Windows begin ten minutes after 0, 3, 9, 15 and 21 h; each names the last
                    // issue taken as ready and sleeps until the next window starts.
                    if (0 + 1.0 / 60 * 10 <= Nowhour && Nowhour < 3 + 1.0 / 60 * 10)
                    {
                        // Between 00:10 and 03:10 the newest issue is yesterday's _18, so both the
                        // name and the directory week come from the previous day; on day 0 that is
                        // the previous week's day 6.
                        GDateTime ysterday = nowtime.AddDays(-1);
                        gGPSweek = ysterday.GPSWeek;

                        gFileName = "igu" + ysterday.GPSWeek.ToString() + ysterday.DayOfWeek + "_18.sp3";
                        // Example: Nowhour 1.0 sleeps 3.1667 − 1.0 = 2.1667 hours, until 03:10.
                        sleephours = 3 + 1.0 / 60 * 10 - Nowhour;
                        NextDown = NowTime.AddHours(sleephours);
                        FGotip = true;
                        NnowfileName = "igu" + nowtime.GPSWeek.ToString() + nowtime.DayOfWeek + "_00.sp3";
                    }
                    else if (3 + 1.0 / 60 * 10 <= Nowhour && Nowhour < 9 + 1.0 / 60 * 10)
                    {
                        // Example: Nowhour 4.0 fetches today's _00 and sleeps 9.1667 − 4.0 =
                        // 5.1667 hours.
                        gFileName = gFileName + "00.sp3";

                        sleephours = 9 + 1.0 / 60 * 10 - Nowhour;
                        NextDown = NowTime.AddHours(sleephours);
                        FGotip = true;
                        NnowfileName = "igu" + nowtime.GPSWeek.ToString() + nowtime.DayOfWeek + "_06.sp3";
                    }
                    else if (9 + 1.0 / 60 * 10 <= Nowhour && Nowhour < 15 + 1.0 / 60 * 10)
                    {
                        gFileName = gFileName + "06.sp3";

                        sleephours = 15 + 1.0 / 60 * 10 - Nowhour;
                        NextDown = NowTime.AddHours(sleephours);
                        FGotip = true;
                        NnowfileName = "igu" + nowtime.GPSWeek.ToString() + nowtime.DayOfWeek + "_12.sp3";
                    }
                    else if (15 + 1.0 / 60 * 10 <= Nowhour && Nowhour < 21 + 1.0 / 60 * 10)
                    {
                        gFileName = gFileName + "12.sp3";

                        sleephours = 21 + 1.0 / 60 * 10 - Nowhour;
                        NextDown = NowTime.AddHours(sleephours);
                        FGotip = true;
                        NnowfileName = "igu" + nowtime.GPSWeek.ToString() + nowtime.DayOfWeek + "_18.sp3";
                    }
                    else if (21 + 1.0 / 60 * 10 <= Nowhour && Nowhour < 24 + 1.0 / 60 * 10)
                    {
                        gFileName = gFileName + "18.sp3";

                        // An hour of day never reaches the 24:10 bound, so this branch covers
                        // 21:10 to midnight and sleeps until 00:10 the next day.
                        sleephours = 24 + 1.0 / 60 * 10 - Nowhour;
                        NextDown = NowTime.AddHours(sleephours);
                        FGotip = true;
                        GDateTime tomorrow = nowtime.AddDays(1);
                        NnowfileName = "igu" + tomorrow.GPSWeek.ToString() + tomorrow.DayOfWeek + "_00.sp3";
                    }
                    else if (0 <= Nowhour && Nowhour < 0 + 1.0 / 60 * 10)
                    {
                        // Only the first ten minutes after midnight get here: FGotip stays false,
                        // so nothing is fetched and the pass just waits for 00:10.
                        sleephours = 0 + 1.0 / 60 * 10 - Nowhour;
                        NextDown = NowTime.AddHours(sleephours);
                        FGotip = false;
                    }
                    #endregion
                }
                else
                {
                    #region
                    //whu 3小时一个文件: 00,03,06,09,12,15,18,21

                    string[] sp3day = { "00.sp3", "03.sp3", "06.sp3", "09.sp3", "12.sp3", "15.sp3", "18.sp3", "21.sp3" };
                    // Maps the shifted hour to the issue three hours back, rounded down: 10.5
                    // gives floor(9.5 / 3) = 3, "09.sp3"; 0.5 gives floor(−0.1667) = −1.
                    int nowday = (int)Math.Floor((Nowhour - 1) / 3);
                    if (nowday < 0)
                    {
                        // A negative index means the newest issue is yesterday's _21, taken from
                        // the previous day's week and day.
                        GDateTime ysterday = nowtime.AddDays(-1);
                        gGPSweek = ysterday.GPSWeek;

                        gFileName = "whu" + ysterday.GPSWeek.ToString() + ysterday.DayOfWeek + "_21.sp3";
                        sleephours = 3 + 1.0 / 60 * 10 - Nowhour;
                        NextDown = NowTime.AddHours(sleephours);
                        FGotip = true;
                        NnowfileName = "whu" + nowtime.GPSWeek.ToString() + nowtime.DayOfWeek + "_00.sp3";
                    }
                    else
                    {
                        gFileName = gFileName + sp3day[nowday];

                        // After a normal pick the next pass comes one hour later.
                        sleephours = 1.0;
                        NextDown = NowTime.AddHours(1);
                        FGotip = true;
                        // Index 7 (_21) is the last issue of the day, so the next file named
                        // belongs to tomorrow, and the next try is tomorrow's 03:10. The download
                        // keeps today's week.
                        if (nowday < 7)
                        {
                            NnowfileName = "whu" + nowtime.GPSWeek.ToString() + nowtime.DayOfWeek + "_" + sp3day[nowday + 1];
                        }
                        else
                        {
                            GDateTime tomorrow = nowtime.AddDays(1);
                            NnowfileName = "whu" + tomorrow.GPSWeek.ToString() + tomorrow.DayOfWeek + "_00.sp3";
                            sleephours = 24 + 3 + 1.0 / 60 * 10 - Nowhour;
                            NextDown = NowTime.AddHours(sleephours);
                            FGotip = true;
                        }
                    }
                    #endregion
                }
                
                // Stays -1 for a pass that tries nothing.
                int Downstate = -1;
                //启动查找ftp
                if (FGotip)
                {
                    getigu.OutPutMess("   STATE: Login the FTP Sever...");                    
                    // Logs in anonymously again on every pass, before the download.
                    getigu.Logoin(Site, "anonymous", "anonymous@example.com");

                    // gGPSweek picks the directory; it was moved to yesterday's week when the file
                    // belongs to the previous day.
                    Downstate = getigu.DownSp3(gGPSweek, gFileName, Path);
                }
                
                // Converts hours to milliseconds and adds one second of margin: 5.1667 hours gives
                // about 18,600,000 + 1,000 ms.
                int sleeptime = (int)(sleephours * 3600 * 1000) + 1000;
                // Not found (2), unzip failure (1), no listing (-1), no response (-3) and
                // exceptions (-4) retry after one minute. "Already exists" (-2), and no try before
                // 00:10, wait for the next scheduled issue.
                if (FGotip && (Downstate == 2 || Downstate == 1 || Downstate == -1 || Downstate == -3 || Downstate == -4 ))
                {
                    // NextDown and NnowfileName are rewritten too, so the log shows the same file
                    // one minute on.
                    sleephours = 1.0 / 60;

                    sleeptime = 60 * 1000;
                    getigu.OutPutMess("   STATE: 1 mins later try again.");
                    NextDown = NowTime.AddHours(sleephours);
                    NnowfileName = gFileName;
                }

                // A successful download and unpack ends the program.
                if (Downstate == 0)
                {
                    getigu.OutPutMess("   STATE: download sucess");
                    return;
                }
                else
                {
                    getigu.OutPutMess("   STATE: Next download " + NnowfileName);
                    getigu.OutPutMess("   STATE: Download will be at  UTC " + NextDown.ToString("yyyy-MM-dd HH:mm:ss"));
                    // Splits the wait for the log: 5.1667 hours prints as "5 hours 10.0 mins
                    // later...".
                    int sleephours_ = (int)sleephours;
                    double sleepmine = (sleephours - sleephours_) * 60;
                    string sleeptimes = sleephours_ + " hours " + sleepmine.ToString("f1") + " mins later...";
                    getigu.OutPutMess("   STATE:                      " + sleeptimes);
                    // Blocks for the whole wait; the next pass reads the clock again and
                    // recomputes every name.
                    Thread.Sleep(sleeptime);
                }

                //防止无限制查找文件  大于一定次数则结束
                UpdateIndex++;
                // Passes that try nothing count as well, so a run makes at most three passes.
                if (UpdateIndex > 2)
                {
                    break;                
                }
            }
        }
    }
    #endregion
}
