/*
 * Reports the time of a 1C database's latest backup to a web service. An instance takes its id,
 * URL, backup folder and database file path from Settings; Send finds the newest file in the
 * backup folder, compares its time with the database file's last write time, and sends one GET
 * request carrying the id and a date. Send returns true only when that request gets a response;
 * every caught error prints a console message and yields false.
 */
using System;
using System.Net;
using System.IO;

namespace Checker2
{
    class C1
    {
        public string id;
        public string URL;
        public string path;
        public int interval;
        public string pathTo1CDB;

        public C1()
        {
            this.id = "";
            this.URL = "";
            this.path = "";
            this.interval = 1;
        }

        public C1(Settings settings)
        {
            this.id = settings.computerId;
            this.URL = settings.URL1C;
            this.path = settings.path1C;
            this.interval = settings.interval1C;
            this.pathTo1CDB = settings.pathTo1CDBFile;
        }

        public bool Send()
        {
            try
            {
                // LastFile throws when the backup folder has no files; the general catch below
                // turns that into false.
                DateTime lastBackup = this.LastFile(this.path);
                // The backup time is moved to UTC and then three hours are added before it is
                // compared and sent.
                lastBackup = lastBackup.ToUniversalTime();
                lastBackup = lastBackup.AddHours(3);

                DateTime fileModificationTime;
                try
                {
                    // An empty or invalid path throws ArgumentException here. A path to a missing
                    // file does not throw, so the Exists check that follows catches that case.
                    fileModificationTime = File.GetLastWriteTime(this.pathTo1CDB);
                }
                catch (ArgumentException ex)
                {
                    Console.WriteLine("Ошибка в пути к файлу базы данных 1C: " + ex.Message);
                    return false;
                }
                if (!File.Exists(this.pathTo1CDB))
                {
                    Console.WriteLine("Файл базы данных 1C не найден: " + this.pathTo1CDB);
                    return false;
                }
                Console.WriteLine("Дата изменения файла 1Cv8.1CD: " + fileModificationTime.ToString("yyyy-MM-dd,HH:mm:ss"));
                Console.WriteLine("Дата последнего бэкапа: " + lastBackup.ToString("yyyy-MM-dd,HH:mm:ss"));

                // fileModificationTime stays in local time while lastBackup has been shifted. For
                // example, with the database written at 12:00 and the shifted backup time at 10:00
                // two days earlier, the difference is about 2.08.
                double daysDifference = (fileModificationTime - lastBackup).TotalDays;
                Console.WriteLine("Разница в днях между датой последнего бэкапа и изменения файла 1C: " + daysDifference.ToString());

                // When the database changed less than a day after the backup, or before it, the
                // current UTC time is sent instead of the backup time.
                if (daysDifference < 1)
                {
                    lastBackup = DateTime.UtcNow;
                }

                Console.WriteLine("Отправляемая дата на веб-сайт: " + lastBackup.ToString("yyyy-MM-dd,HH:mm:ss"));

                // The query has the form ?id=<id>&lastbackup=<yyyy-MM-dd,HH:mm:ss>, and the date
                // is appended without encoding.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.URL + "?id=" + this.id + "&lastbackup=" + lastBackup.ToString("yyyy-MM-dd,HH:mm:ss"));
                using HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                return true;
            }
            catch (WebException ex)
            {
                Console.WriteLine("Ошибка сети или веб-сервиса: " + ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Произошла неожиданная ошибка: " + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Only files directly in the folder are checked, and their local last write times are
        /// compared. The first file's time seeds the maximum.
        /// </summary>
        private DateTime LastFile(string path)
        {
            string[] files = Directory.GetFiles(path);
            if (files.Length == 0)
            {
                throw new Exception();
            }
            DateTime lastDate = File.GetLastWriteTime(files[0]);
            foreach (var item in files)
            {
                if (File.GetLastWriteTime(item) > lastDate)
                {
                    lastDate = File.GetLastWriteTime(item);
                }
            }
            return lastDate;
        }
    }
}
