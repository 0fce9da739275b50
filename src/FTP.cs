/*
 * Uploads the most recently written log file from a local folder to an FTP directory and checks
 * whether it has arrived there. LastFile picks the file, and the two send methods pass it or a
 * fresh copy of it to SendFile. CheckLastFile looks for the same file name in the server's
 * directory listing. All FTP calls use the URL and credentials taken from Settings.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Checker2
{

    class FTP
    {
        public string URL;
        public string login;
        public string password;
        public string pathLogs;
        string extension = "log";

        public FTP()
        {
            URL = "";
            login = "";
            password = "";
            pathLogs = "";
        }
        /// <summary>
        /// URL is joined directly to a file name in SendFile, so it must end with a slash.
        /// </summary>
        public FTP(Settings settings)
        {
            URL = settings.URLFTP;
            login = settings.FTPlogin;
            password = settings.FTPpassword;
            pathLogs = settings.pathLogs;
        }
        public void SendLastFile()
        {
            SendFile(LastFile(pathLogs));
        }
        public void SendLastFileCopy()
        {
            // The copy goes next to the original. For example, "C:\logs\a.log" becomes
            // "C:\logs\a_copy.log", and an older copy is overwritten.
            string file = LastFile(pathLogs);
            string name = file;
            string ext = "";
            // A dot at index 0 is not treated as an extension separator, so the whole name is kept
            // and "_copy." is appended.
            if (file.LastIndexOf(".") > 0)
            {
                name = file.Substring(0, file.LastIndexOf("."));
                ext = file.Substring(name.Length + 1);
            }
            string newname = name + "_copy." + ext;
            File.Copy(file, newname, true);
            SendFile(newname);
        }
        private void SendFile(string file)
        {
            string name = Path.GetFileName(file);
            // Makes at most three attempts. After a failed one it waits one second, and a
            // successful one exits through the break.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    FtpWebRequest request =
                        (FtpWebRequest)WebRequest.Create(URL + name);
                    request.Credentials =
                        new NetworkCredential(login, password);
                    request.Method = WebRequestMethods.Ftp.UploadFile;
                    using FileStream fs = new FileStream(file, FileMode.Open,
                        FileAccess.Read);
                    using Stream ftpstream = request.GetRequestStream();
                    fs.CopyTo(ftpstream);
                    ftpstream.Close();
                    fs.Close();
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }
            // Runs once per call, whether the upload succeeded or not, so the shared counter drops
            // even after three failures.
            Program.uploadThreadsCount--;
        }
        public bool CheckLastFile()
        {
            string file = LastFile(pathLogs);
            string name = Path.GetFileName(file);

            FtpWebRequest request =
                (FtpWebRequest)WebRequest.Create(URL);
            request.Credentials =
                new NetworkCredential(login, password);
            request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
            FtpWebResponse response =
                (FtpWebResponse)request.GetResponse();
            StreamReader sr = new StreamReader(response.GetResponseStream(),
                System.Text.Encoding.ASCII);
            while (!sr.EndOfStream)
            {
                // Matches on a substring of each listing line, so a longer name containing this
                // one also counts as found.
                if (sr.ReadLine().Contains(name))
                {
                    sr.Close();
                    response.Close();
                    return true;
                }
            }
            sr.Close();
            response.Close();
            return false;
        }
        public string LastFile(string directory)
        {
            string file = "";
            // Throws if no "*.log" file exists, so every caller that starts from LastFile fails on
            // an empty folder.
            string[] logs = Directory.GetFiles(directory, "*." + extension);
            if (logs.Length == 0)
            {
                throw new Exception();
            }
            DateTime time = File.GetLastWriteTime(logs[0]);
            file = logs[0];
            foreach (var item in logs)
            {
                // The comparison is strict, so when several files share the newest time, the first
                // one returned by GetFiles wins.
                if (File.GetLastWriteTime(item) > time)
                {
                    time = File.GetLastWriteTime(item);
                    file = item;
                }
            }
            return file;
        }
    }
}
