/*
 * Tests C1.Send against a local web server, with backup files and a database file whose last write
 * times are set by hand. Send reports the newest backup's time as lastbackup, or the current time
 * when the database changed within a day of it, and sends nothing when either input is missing.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace Checker2.Tests
{
    public class C1Tests
    {
        const string format = "yyyy-MM-dd,HH:mm:ss";
        readonly WebServer server = new WebServer();
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets fresh temp folders and its own
        /// server.
        /// </summary>
        readonly string backups = Loaded.Folder();
        readonly string database = Path.Combine(Loaded.Folder(), "1Cv8.1CD");
        readonly DateTime newest = new DateTime(2026, 12, 1, 10, 0, 0);

        C1 Build()
        {
            return new C1(Loaded.From(new Settings
            {
                computerId = "shop1", URL1C = server.Url + "check1c.php",
                path1C = backups, pathTo1CDBFile = database
            }));
        }

        void Write(string file, DateTime time)
        {
            // The time is set after writing, since the write itself would reset the last write
            // time.
            File.WriteAllText(file, "");
            File.SetLastWriteTime(file, time);
        }

        [Fact]
        public void Send_reports_the_newest_backup_when_the_database_changed_over_a_day_later()
        {
            Write(Path.Combine(backups, "old.zip"), newest.AddDays(-3));
            Write(Path.Combine(backups, "new.zip"), newest);
            Write(database, newest.AddDays(2));
            server.Body = "ok";

            C1 c1 = Build();
            Assert.True(c1.Send());
            Assert.True(c1.Send());
            Assert.Single(server.Clients);

            var (path, query) = server.Request(0);
            Assert.Equal("/check1c.php", path);
            Assert.Equal("shop1", query["id"]);
            // The expected value is UTC plus three hours: on a machine running on UTC, 10:00
            // becomes 2026-12-01,13:00:00.
            Assert.Equal(newest.ToUniversalTime().AddHours(3).ToString(format), query["lastbackup"]);
        }

        [Fact]
        public void Send_reports_now_when_the_database_changed_within_a_day()
        {
            Write(Path.Combine(backups, "new.zip"), newest);
            Write(database, newest.AddHours(1));

            Assert.True(Build().Send());

            DateTime sent = DateTime.ParseExact(server.Request(0).query["lastbackup"], format,
                CultureInfo.InvariantCulture);
            // Here the value is the current UTC time with no three-hour shift, checked against the
            // last minute.
            Assert.InRange(sent, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        }

        [Fact]
        public void Send_fails_and_sends_nothing_for_an_empty_backup_folder_or_a_missing_database()
        {
            Write(database, newest);
            Assert.False(Build().Send());

            File.Delete(database);
            Write(Path.Combine(backups, "new.zip"), newest);
            Assert.False(Build().Send());

            Assert.Empty(server.Requests);
        }
    }
}
