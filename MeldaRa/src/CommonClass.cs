using System;
using System.Diagnostics;
using System.IO;

namespace CommonClassNS
{
    public static class CommonClass
    {
        /// <summary>
        /// Writes one line to the debug output.
        /// </summary>
        public static void wojlog(string str)
        {
            Debug.WriteLine(str);
        }

        /// <summary>
        /// The program's data folder, without a trailing separator; callers append "/file".
        /// </summary>
        public static string getRootFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MelraRen XInput Emulator Adaptive");
        }
    }
}
