/*
 * Checks that Settings.Save keeps the FTP password out of the file while Load restores it, and
 * that Load fills an unset computerId with the machine name and turns a URL ending in auto into
 * one ending in that name.
 */
using System;
using System.IO;
using Xunit;

namespace Checker2.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void Save_hides_the_password_and_Load_gives_it_back_with_auto_names()
        {
            string file = Path.GetTempFileName();
            new Settings { URLFTP = "ftp://127.0.0.1:2121/auto", FTPpassword = "secret" }.Save(file);
            Settings settings = new Settings();
            settings.Load(file);

            Assert.DoesNotContain("secret", File.ReadAllText(file));
            Assert.Equal("secret", settings.FTPpassword);
            Assert.Equal(Environment.MachineName, settings.computerId);
            Assert.Equal("ftp://127.0.0.1:2121/" + Environment.MachineName + "/", settings.URLFTP);

            // Explicit id and URL come back unchanged, and the same instance is loaded again over
            // its old values.
            new Settings { computerId = "shop1", URLFTP = "ftp://127.0.0.1:2121/shop1/", FTPpassword = "" }.Save(file);
            settings.Load(file);

            Assert.Equal("shop1", settings.computerId);
            Assert.Equal("ftp://127.0.0.1:2121/shop1/", settings.URLFTP);
        }
    }
}
