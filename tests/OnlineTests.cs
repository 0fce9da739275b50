/*
 * Tests Online.Send against a local web server: the query it sends for given settings, and how the
 * server's answer maps to Result.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Checker2.Tests
{
    public class OnlineTests
    {
        [Fact]
        public void Send_reports_the_agent_and_reads_an_upload_request()
        {
            using WebServer server = new WebServer();
            string logs = Loaded.Folder();
            string dll = Path.Combine(logs, "CardServer.dll");
            File.WriteAllText(dll, "");
            Online online = new Online(Loaded.From(new Settings
            {
                computerId = "shop1", URLonline = server.Url + "checkonline.php", interval = 5,
                manageble = true, needFTP = true, pathLogs = logs
            }));

            // A body of 1 asks for a log upload; an empty body is a plain OK.
            server.Body = "1";
            Assert.Equal(Result.NeedUpload, online.Send());
            server.Body = "";
            Assert.Equal(Result.OK, online.Send());

            var (path, query) = server.Request(0);
            Assert.Equal("/checkonline.php", path);
            Assert.Equal(new Dictionary<string, string>
            {
                ["id"] = "shop1", ["interval"] = "5", ["m"] = "1",
                ["dlltime"] = File.GetCreationTime(dll).ToString()
            }, query);
        }

        [Fact]
        public void Send_leaves_out_m_and_dlltime_when_unset_and_fails_without_server()
        {
            WebServer server = new WebServer();
            Online online = new Online(Loaded.From(new Settings
            {
                computerId = "shop1", URLonline = server.Url + "checkonline.php", interval = 5
            }));

            Assert.Equal(Result.OK, online.Send());
            // Without manageble and pathLogs set, only id and interval are sent.
            Assert.Equal(new Dictionary<string, string> { ["id"] = "shop1", ["interval"] = "5" },
                server.Request(0).query);

            // With the listener closed the request fails, and Send returns Fail rather than
            // throwing.
            server.Dispose();
            Assert.Equal(Result.Fail, online.Send());
        }
    }
}
