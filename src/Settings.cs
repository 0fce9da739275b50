/*
 * Holds the checker's configuration and stores it as XML. Save writes the FTP password with a
 * random letter after each character, then restores the in-memory value. Load deserializes into a
 * separate instance and copies each field back. While copying, it resolves "auto" placeholders to
 * the machine name and drops every second password character.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Checker2
{
    public class Settings
    {
        public string computerId = "auto"; //имя ПК
        public string URLonline;
        public string URL1C;
        public string URLFolder = "http://monitor.example/checkfolders.php";
        public string URLFTP;
        public int interval = 10;
        public int interval1C = 10;
        public int intervalFolder = 1;
        public bool need1C;
        public bool needFTP;
        public bool needFolder;
        public string path1C; //файл строки соединения
        public string pathLogs; //директория логов
        public string pathFolder; // Директория проверки
        public string FTPlogin;
        public string FTPpassword;
        public bool manageble;
        public bool FTPperiodical;
        public DateTime FTPTime = new DateTime(2020, 1, 1, 4, 10, 0);
        public string pathTo1CDBFile;

        [XmlIgnore]
        XmlSerializer serializer = new XmlSerializer(typeof(Settings));

        public void Save(string file)
        {
            string tmp = FTPpassword;

            FTPpassword = "";
            // Random.Next's upper bound is exclusive, so the padding letters range from 'a' to
            // 'y'.
            Random random = new Random(DateTime.Now.Millisecond);
            for (int i = 0; i < tmp.Length; i++)
            {
                byte[] item = new byte[1];
                item[0] = (byte)random.Next(97, 122);
                // For example, "abc" is written as something like "akbqcx", which doubles the
                // length.
                FTPpassword += tmp[i].ToString() + Encoding.UTF8.GetString(item);
            }

            FileStream fs = new FileStream(file, FileMode.Create);
            serializer.Serialize(fs, this);
            fs.Close();

            // Restores the plain value, so the object stays usable after saving.
            FTPpassword = tmp;
        }
        public bool Load(string file)
        {
            using FileStream fs = new FileStream(file, FileMode.Open);
            Settings settings = (Settings)serializer.Deserialize(fs);
            fs.Close();
            // "auto" is replaced with the machine name at load time, so a saved file can be shared
            // between computers.
            if (settings.computerId == "auto")
            {
                computerId = System.Environment.MachineName;
            }
            else
            {
                computerId = settings.computerId;
            }
            URLonline = settings.URLonline;
            URL1C = settings.URL1C;
            URLFolder = settings.URLFolder;
            interval = settings.interval;
            interval1C = settings.interval1C;
            intervalFolder = settings.intervalFolder;
            need1C = settings.need1C;
            needFTP = settings.needFTP;
            needFolder = settings.needFolder;
            path1C = settings.path1C;
            pathFolder = settings.pathFolder;
            FTPlogin = settings.FTPlogin;
            manageble = settings.manageble;
            FTPperiodical = settings.FTPperiodical;
            pathLogs = settings.pathLogs;
            FTPTime = settings.FTPTime;
            URLFTP = settings.URLFTP;
            pathTo1CDBFile = settings.pathTo1CDBFile;
            string end = URLFTP.Remove(0, URLFTP.LastIndexOf("/") + 1);
            if (end == "auto")
            {
                string buffer = URLFTP.Substring(0, URLFTP.LastIndexOf("/"));
                end = Environment.MachineName;
                URLFTP = buffer + "/" + end + "/";
            }
            FTPpassword = "";

            // Reverses the padding from Save by keeping characters 0, 2, 4 and so on. "akbqcx"
            // becomes "abc".
            for (int i = 0; i < settings.FTPpassword.Length; i += 2)
            {
                FTPpassword += settings.FTPpassword[i].ToString();
            }
            return true;
        }
    }
}
