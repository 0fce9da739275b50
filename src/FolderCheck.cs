/*
 * Counts the files in named subfolders of a configured directory and reports the counts to a web
 * service. Send appends name=count to the URL for each subfolder whose name exactly matches one of
 * the names in folderNames, then sends one GET request. Find separately lists all subfolder paths.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;

namespace Checker2
{
    class FolderCheck
    {
        public string id;
        public string URL;
        public string path;
        public int interval;

        /// <summary>
        /// These are the subfolder names that Send reports. Subfolders with other names are
        /// ignored.
        /// </summary>
        private List<string> folderNames = new List<string> { "IN", "OUT", "FULL", "FULL_IN" };

        public FolderCheck()
        {
            this.id = "";
            this.URL = "";
            this.path = "";
            this.interval = 1;
        }

        public FolderCheck(Settings settings)
        {
            this.id = settings.computerId;
            this.URL = settings.URLFolder;
            this.path = settings.pathFolder;
            this.interval = settings.intervalFolder;
        }

        public string Find()
        {
            // This returns full paths, each followed by ", ", so two subfolders A and B give
            // "path\A, path\B, ". A missing directory gives an empty string.
            string subfolders = "";
            if (Directory.Exists(this.path))
            {
                string[] folders = Directory.GetDirectories(this.path);
                foreach (var folder in folders)
                {
                    subfolders += folder + ", ";
                }
            }
            return subfolders;
        }

        public bool Send() {
            string Url = this.URL + "?id=" + this.id;
            if (Directory.Exists(this.path))
            {

                string[] folders = Directory.GetDirectories(this.path);
                foreach (var folder in folders)
                {
                    // Takes the folder's own name. List.Contains is case-sensitive, so
                    // only exact names from folderNames are reported.
                    string folderName = Path.GetFileName(folder);
                    if (folderNames.Contains(folderName))
                    {
                        // Only files directly in the subfolder are counted. For example, IN
                        // holding three files adds "&IN=3".
                        Url += "&" + folderName + "=" + Directory.GetFiles(folder).Length.ToString();
                    }
                }

                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                    using HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            // When the directory is missing, no request is sent.
            return false;
        }
    }
}
