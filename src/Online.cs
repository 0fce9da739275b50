/*
 * Reports this computer to a web endpoint with an HTTP GET request and turns the reply into a
 * Result. The URL carries the id and interval, plus optional flags for manageability and for the
 * creation time of a DLL in the log folder. A body of exactly "1" asks the caller to upload, and
 * any exception becomes Fail.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Checker2
{
    enum Result
    {
        Fail, OK, NeedUpload
    }
    class Online
    {
        public string URL;
        public string id;
        public int interval;
        public bool manageble;
        public bool needFTP;
        public string pathFTPfolder;

        public Online()
        {
            URL = "http://monitor.example/checkonline.php";
            id = Environment.MachineName;
            interval = 10;
            manageble = false;
            needFTP = false;
            pathFTPfolder = "";
        }
        public Online(Settings settings)
        {
            URL = settings.URLonline;
            id = settings.computerId;
            interval = settings.interval;
            manageble = settings.manageble;
            needFTP = settings.needFTP;
            // The DLL time is read from the same folder that FTP uses as its log folder.
            pathFTPfolder = settings.pathLogs;
        }
        public Result Send()
        {
            string link = URL + "?id=" + id + "&interval=" + interval;
            if (manageble)
            {
                link += "&m=1";
            }
            if (needFTP)
            {
                link += "&dlltime=" + DllTime(pathFTPfolder).ToString();
            }
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(link);
                using HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // A ContentLength of -1, which means the length is unknown, still gets its body
                // read. Only an explicit zero skips reading.
                if (response.ContentLength != 0)
                {
                    using StreamReader reader = new StreamReader
                        (response.GetResponseStream(), Encoding.UTF8);
                    // The whole body must equal "1", so surrounding whitespace or a newline gives
                    // OK instead of NeedUpload.
                    if (reader.ReadToEnd() == "1")
                    {
                        return Result.NeedUpload;
                    }
                }
                return Result.OK;
            }
            catch
            {
                return Result.Fail;
            }
        }
        private DateTime DllTime(string path)
        {
            if (File.Exists(Path.Combine(path, "CardServer.dll")))
            {
                return File.GetCreationTime(Path.Combine(path, "CardServer.dll"));
            }
            else
            {
                // When the DLL is missing, a fixed fallback time is sent instead, so the query
                // always has a dlltime value.
                return new DateTime(1999, 1, 1);
            }
        }
    }
}
