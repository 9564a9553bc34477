/*
 * Checks a remote text list for a newer build. It downloads the list, splits it into lines, and
 * reads the first line containing XInputAdaptive as comma-separated fields: name, build number and
 * file name.
 */
using System;
using System.Net;

using CommonClassNS;

namespace MeldaRa
{
    public static class Updates
    {
        private const int RunningVersion = 1000; //build version

        /// <summary>
        /// Returns true and sets newVersionPath only when that build number exceeds RunningVersion;
        /// otherwise newVersionPath is left unchanged. For example, the line
        /// "XInputAdaptive,1002,setup.exe" returns true with setup.exe appended to the site's base
        /// address.
        /// </summary>
        public static bool GetCurrentAppVersion(ref string newVersionPath)
        {
            string DownloadedString;
            try
            {
                using WebClient client = new WebClient();

                DownloadedString = client.DownloadString("https://updates.example/versions.txt");

                if (DownloadedString.Length == 0)
                {
                    return false;
                }

                // The list may end its lines in CR LF or in LF alone, whatever this machine uses.
                string[] stringSeparators = new string[] { "\r\n", "\n" };
                string[] results;

	            results = DownloadedString.Split(stringSeparators, StringSplitOptions.None);

                for (int i = 0; i < results.Length;i++)
                {
                    if (results[i].IndexOf("XInputAdaptive") != -1)
                    {
                         string[] parts = results[i].Split(',');

                        // A missing field throws IndexOutOfRangeException, and a non-numeric one
                        // throws FormatException. Both are caught below and return false.
                        int webVal = Convert.ToInt32(parts[1]);

                        if (webVal > RunningVersion)//we have a newer build at the website
                        {
                            newVersionPath = "https://updates.example/" + parts[2];
                            return true;
                        }
                        // Only the first matching line decides the result; later matching lines
                        // are never read.
                        return false;
                    }
                }
                return false;
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }  
        }
    }
}
