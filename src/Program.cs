/*
 * Runs a monitoring loop that each minute may report online status, 1C backup state and
 * exchange-folder counts, and once a day checks that the newest log reached FTP. The four checkers
 * share one Settings loaded from XML, or default-built objects if loading fails. Each check goes
 * through Check, so an exception is logged without stopping the loop, and log uploads run on their
 * own thread, gated by uploadThreadsCount.
 */
using System;
using System.IO;
using System.Threading;

namespace Checker2
{
    class Program
    {
        public static int uploadThreadsCount = 0;

        static void Main(string[] args)
        {
            // The first command-line argument overrides settings.xml beside the executable.
            string file = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "settings.xml");
            Settings settings = new Settings();
            Online online;
            C1 c1;
            FolderCheck folderCheck;
            FTP ftp;
            try
            {
                settings.Load(file);
                online = new Online(settings);
                c1 = new C1(settings);
                folderCheck = new FolderCheck(settings);
                ftp = new FTP(settings);
            }
            catch (Exception ex)
            {
                // Any failure while loading or building the checkers replaces all five objects, so
                // a partly loaded Settings is never paired with default checkers.
                Console.WriteLine("Не удалось загрузить настройки " + file + ": " + ex.Message);
                settings = new Settings();
                online = new Online();
                c1 = new C1();
                folderCheck = new FolderCheck();
                ftp = new FTP();
            }

            DateTime lastFTPDay = DateTime.MinValue;
            // minute counts passes from 0, and a check runs when minute is a multiple of its
            // interval: with interval 5 that is passes 0, 5, 10, so every check runs on the first
            // pass.
            for (int minute = 0; ; minute++)
            {
                Check(() =>
                {
                    if (minute % online.interval == 0)
                    {
                        Result result = online.Send();
                        Console.WriteLine(DateTime.Now + " Онлайн: " + result);
                        if (result == Result.NeedUpload && settings.needFTP)
                        {
                            Upload(ftp.SendLastFileCopy);
                        }
                    }
                });
                Check(() =>
                {
                    if (settings.need1C && minute % c1.interval == 0)
                    {
                        Console.WriteLine(DateTime.Now + " 1С: " + c1.Send());
                    }
                });
                Check(() =>
                {
                    if (settings.needFolder && minute % folderCheck.interval == 0)
                    {
                        Console.WriteLine(DateTime.Now + " Подпапки: " + folderCheck.Find());
                        Console.WriteLine(DateTime.Now + " Папки: " + folderCheck.Send());
                    }
                });
                Check(() =>
                {
                    // Runs at most once per day, on the first pass at or after FTPTime's time of
                    // day: with 18:30, a pass at 18:31 runs it and later passes that day skip it.
                    if (settings.FTPperiodical && lastFTPDay != DateTime.Today
                        && DateTime.Now.TimeOfDay >= settings.FTPTime.TimeOfDay)
                    {
                        // The day is marked before checking, so an exception from CheckLastFile is
                        // not retried until the next day.
                        lastFTPDay = DateTime.Today;
                        bool sent = ftp.CheckLastFile();
                        Console.WriteLine(DateTime.Now + " Последний лог на FTP: " + sent);
                        if (!sent)
                        {
                            Upload(ftp.SendLastFile);
                        }
                    }
                });
                Thread.Sleep(60000);
            }
        }

        static void Check(Action check)
        {
            try
            {
                check();
            }
            catch (Exception ex)
            {
                Console.WriteLine(DateTime.Now + " Ошибка проверки: " + ex.Message);
            }
        }

        // Starts an upload thread unless one is under way.
        static void Upload(Action send)
        {
            if (uploadThreadsCount != 0)
            {
                return;
            }
            // The counter rises on the calling thread before the new thread starts, so a second
            // call in the same pass returns at once.
            uploadThreadsCount++;
            new Thread(() =>
            {
                try
                {
                    send();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(DateTime.Now + " Ошибка отправки лога на FTP: " + ex.Message);
                    // After a failed send the counter drops back, letting a later Upload start
                    // again.
                    uploadThreadsCount--;
                }
            }).Start();
        }
    }
}
