/*
 * Tests FolderCheck.Send, which counts files in the IN, OUT, FULL and FULL_IN folders under a root
 * and reports them with the computer id to a local web server, sending nothing when the root is
 * missing.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Checker2.Tests
{
    public class FolderCheckTests
    {
        readonly WebServer server = new WebServer();

        FolderCheck Build(string root)
        {
            return new FolderCheck(Loaded.From(new Settings
            {
                computerId = "shop1", URLFolder = server.Url + "checkfolders.php", pathFolder = root
            }));
        }

        /// <summary>
        /// Creates the folder, with parents, and the given number of empty xml files in it.
        /// </summary>
        static void Fill(string root, string folder, int files)
        {
            Directory.CreateDirectory(Path.Combine(root, folder));
            for (int i = 0; i < files; i++)
            {
                File.WriteAllText(Path.Combine(root, folder, i + ".xml"), "");
            }
        }

        [Fact]
        public void Send_counts_the_files_directly_in_the_exchange_folders()
        {
            string root = Loaded.Folder();
            Fill(root, "IN", 2);
            // Files in IN/archive must not count: IN is expected as 2, not 6.
            Fill(root, Path.Combine("IN", "archive"), 4);
            Fill(root, "OUT", 1);
            Fill(root, "FULL", 0);
            Fill(root, "FULL_IN", 3);
            // Lowercase in is a separate folder only on a case-sensitive file system; it and OTHER
            // must be absent from the query.
            Fill(root, "in", 5);
            Fill(root, "OTHER", 6);
            server.Body = "ok";

            FolderCheck check = Build(root);
            Assert.True(check.Send());
            Assert.True(check.Send());
            // Both sends arrive from one client endpoint.
            Assert.Single(server.Clients);

            var (path, query) = server.Request(0);
            Assert.Equal("/checkfolders.php", path);
            Assert.Equal(new Dictionary<string, string>
            {
                ["id"] = "shop1", ["IN"] = "2", ["OUT"] = "1", ["FULL"] = "0", ["FULL_IN"] = "3"
            }, query);
        }

        [Fact]
        public void Send_fails_and_sends_nothing_for_a_missing_root()
        {
            Assert.False(Build(Path.Combine(Loaded.Folder(), "missing")).Send());
            Assert.Empty(server.Requests);
        }
    }
}
