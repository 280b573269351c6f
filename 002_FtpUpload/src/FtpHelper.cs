/*
 * Uploads one local file to an FTP server through FtpWebRequest, first creating each level of the
 * remote folder. The constructor fixes the server, folder and login that every request reuses.
 * Upload calls FtpCheckDirectoryExist, which cuts the folder path at its last '/' with
 * FtpParseDirectory and sends MKD for each longer prefix through FtpMakeDir, then streams the file
 * with STOR. Results come back as log text rather than as exceptions, and GetFileSize asks the
 * server for a remote file's size with SIZE.
 */
using System;
using System.IO;
using System.Net;

namespace FtpUpload
{
    public class FtpHelper
    {
        private string ftpServerIP;
        private string ftpRemotePath;
        private string ftpUserID;
        private string ftpPassword;
        private string ftpURI;

        public FtpHelper(string FtpServerIP, string FtpRemotePath, string FtpUserID, string FtpPassword)
		{
			ftpServerIP = FtpServerIP;
			ftpRemotePath = FtpRemotePath;
			ftpUserID = FtpUserID;
			ftpPassword = FtpPassword;
			ftpURI = "ftp://" + ftpServerIP + "/" + ftpRemotePath + "/";
		}
		/// <summary>
		/// 上传
		/// </summary>
		/// <param name="filename"></param>
		public string Upload(string filename)
		{
			// The directory step runs first and its message starts the log, but its failure does
			// not stop the STOR attempt.
			string log = FtpCheckDirectoryExist(ftpRemotePath);
			bool bReturn = true;
			try
			{
				// A missing local file, or none given, is logged as an upload error.
				FileInfo fileInf = new FileInfo(filename);
				string uri = ftpURI + fileInf.Name;
				FtpWebRequest reqFTP;
				reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(uri));
				reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
				// With KeepAlive false, the control connection closes once this request ends.
				reqFTP.KeepAlive = false;
				reqFTP.Method = "STOR";
				reqFTP.ContentLength = fileInf.Length;
				int buffLength = 2048;
				byte[] buff = new byte[buffLength];
				int contentLen;
				using FileStream fs = fileInf.OpenRead();
                using System.IO.Stream strm = reqFTP.GetRequestStream();
				// The file is copied in 2048-byte chunks until Read returns 0, so a 5000-byte file
				// is sent as 2048, 2048 and 904 bytes.
				contentLen = fs.Read(buff, 0, buffLength);
				while (contentLen != 0)
				{
					strm.Write(buff, 0, contentLen);
					contentLen = fs.Read(buff, 0, buffLength);
				}
				// Closing the request stream ends the STOR data transfer, and the using
				// declarations dispose both streams again when the try block ends.
				strm.Close();
				fs.Close();
			}
			catch (Exception ex)
			{
				log += "Upload Error --> " + ex.Message + "\r\n";
				bReturn = false;
			}
			// This line is reached only without an exception, so success is logged only after the
			// whole file was written.
			if (bReturn)
			{
				log = log + "Upload successful --> " + filename + "\r\n";
			}
			return log;
		}
        public long GetFileSize(string filename)
        {
            FtpWebRequest reqFTP;
            long msgSize = 0;
            try
            {
                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(ftpURI + filename));
                reqFTP.Method = "SIZE";
                reqFTP.UseBinary = true;
                reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                System.IO.Stream ftpStream = response.GetResponseStream();
                // For SIZE, the size the server reports is exposed as the response's
                // ContentLength.
                msgSize = response.ContentLength;
                ftpStream.Close();
                response.Close();
            }
            catch (Exception)
            {
                msgSize = -1;
            }

            // Any failure returns -1, so it is not taken for an empty remote file.
            return msgSize;
        }
        /// <summary>
		/// 检查服务器目录是否存在
		/// </summary>
		public string FtpCheckDirectoryExist(string destFilePath)
		{
            // s is reassigned at each level, so the returned text names only the last directory
            // tried, with any exception message added after it.
            string s = "";
            try
            {
                //得到要创建的目录
                string directory = FtpParseDirectory(destFilePath);
                //根据目的路径解析要创建的目录数组
                string[] arrDirectory = directory.Split('/');
                // Each non-empty part extends fullDir, so folder a/b leads to MKD /a/ and then
                // /a/b/; empty parts from doubled slashes are skipped.
                string fullDir = "/";
                for (int i = 0; i < arrDirectory.Length; i++)
                {
                    string str = arrDirectory[i];
                    //如果长度大于0  则说明还有目录
                    if (str != null && str.Length > 0)
                    {
                        //FTP上原有路径加上现有的新建的路径
                        fullDir += str + "/";
                        //如果不存在,则创建新目录
                        if (FtpMakeDir(fullDir))
                            s = "FtpMakeDir  " + fullDir + "  OK\r\n";
                        else
                            s = "FtpMakeDir  " + fullDir + "  Faild\r\n";
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions become log text here, so the caller never sees them.
                s += ex.Message;
            }
            return s;
		}
		/// <summary>
		/// 分析路径得到目录
		/// </summary>
		public string FtpParseDirectory(string destFilePath)
		{
			// This keeps the text before the last '/', so a/b/ gives a/b; a path with no '/' makes
			// LastIndexOf return -1 and Substring throw ArgumentOutOfRangeException.
			return destFilePath.Substring(0, destFilePath.LastIndexOf("/"));
		}
		/// <summary>
		/// 创建目录
		/// </summary>
		public bool FtpMakeDir(string dirPath)
		{
			// dirPath is an absolute path starting with '/', appended right after the host.
			FtpWebRequest reqFtp = (FtpWebRequest) FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP + dirPath));
			reqFtp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
			reqFtp.Method = WebRequestMethods.Ftp.MakeDirectory;
			try
			{
				// GetResponse throws on an FTP error reply or a connection failure, so false means
				// the MKD was not accepted, whatever the reason.
				FtpWebResponse pBack = (FtpWebResponse)reqFtp.GetResponse();
				pBack.Close();
			}
			catch (Exception)
			{
                reqFtp.Abort();
				return false;
			}
			// Abort releases the request on both paths before the result is returned.
			reqFtp.Abort();
			return true;
		}

    }
}
