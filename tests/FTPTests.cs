/*
 * Tests FTP uploads against a local FTP server, using a log folder where b.log is written last and
 * a.log is backdated an hour, so b.log is the newest. Settings.Load expands the auto URL suffix to
 * the machine name, which is why uploads are read from that folder under Root.
 */
using System;
using System.IO;
using Xunit;

namespace Checker2.Tests
{
    public class FTPTests
    {
        readonly string logs = Loaded.Folder();

        FTP Build(string url)
        {
            File.WriteAllText(Path.Combine(logs, "a.log"), "old");
            File.SetLastWriteTime(Path.Combine(logs, "a.log"), DateTime.Now.AddHours(-1));
            File.WriteAllText(Path.Combine(logs, "b.log"), "newest");
            return new FTP(Loaded.From(new Settings
            {
                URLFTP = url + "auto", FTPlogin = "checker", FTPpassword = "secret", pathLogs = logs
            }));
        }

        static string Uploaded(FtpServer server, string name)
        {
            return File.ReadAllText(Path.Combine(server.Root, Environment.MachineName, name));
        }

        [Fact]
        public void SendLastFile_uploads_the_newest_log_that_CheckLastFile_then_finds()
        {
            using FtpServer server = new FtpServer();
            FTP ftp = Build(server.Url);

            Assert.False(ftp.CheckLastFile());
            ftp.SendLastFile();

            Assert.Equal("newest", Uploaded(server, "b.log"));
            Assert.True(ftp.CheckLastFile());
        }

        [Fact]
        public void SendLastFileCopy_uploads_a_copy_of_the_newest_log()
        {
            using FtpServer server = new FtpServer();

            Build(server.Url).SendLastFileCopy();

            // The copy keeps the extension and gets _copy before it.
            Assert.Equal("newest", Uploaded(server, "b_copy.log"));
        }

        [Fact]
        public void A_log_folder_without_logs_throws()
        {
            File.WriteAllText(Path.Combine(logs, "CardServer.dll"), "");
            FTP ftp = new FTP(Loaded.From(new Settings { pathLogs = logs }));

            // Assert.Throws wants exactly Exception, not a subclass, when the folder holds no log
            // file.
            Assert.Throws<Exception>(() => ftp.SendLastFile());
        }
    }
}
