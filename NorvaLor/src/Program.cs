/*
 * Starts an executable with a fixed name from the running program's folder, without waiting for
 * it, and prints the message of any start failure.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace NorvaLor {
    static class Program {

        static void Main() {
            var TheProcess = new Process();
            try {
                // The folder comes from this process's main module, not the working directory, so
                // starting from elsewhere still finds the file.
                TheProcess.StartInfo.FileName = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\MeldaRaAdaptive.exe";
                TheProcess.Start();
            }
            catch (Exception e) {
                Console.WriteLine(e.Message);
            }
        }
    }
}
