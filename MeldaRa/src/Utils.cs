/*
 * Static helpers shared across the app. Error and diagnostics text is appended to log files under
 * one shared lock, so writes from different threads do not interleave. Win32 calls read the screen
 * size and close a window found by its title. A native helper library decides whether a product
 * and vendor pair is an XInput controller. Text is spoken aloud in a voice culture chosen from the
 * current translation language, and small helpers format POV values and byte arrays and find
 * another running copy of the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Speech.Synthesis;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.Runtime.InteropServices;

using System.Windows;
using Microsoft.VisualBasic;
using System.Globalization;
using System.Numerics;


using CommonClassNS;



namespace MeldaRa
{
    public static class Utils
    {

        /// <summary>
        /// GetSystemMetrics indices 0 and 1 return the primary screen's width and height in pixels;
        /// GetDisplaySize uses them.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        static extern int GetSystemMetrics(int smIndex);

        #region Dll imports: for checking for XInput controllers
        /// <summary>
        /// Receives product and vendor IDs packed into one number by IsXInputDevice.
        /// </summary>
        [DllImport("melrarenHelper.dll")]
        public static extern bool IsXInputController(uint guid);
        #endregion

        #region Dll imports: for closing Message Box
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// WM_CLOSE asks a window to close as if the user had clicked its close button.
        /// CloseMessageBox sends it.
        /// </summary>
        private const int WM_CLOSE = 0x10;
        private const int WM_DESTROY = 0x0002;
        #endregion

        #region Diagnostics
        /// <summary>
        /// Backing field for IsDiagnostics. Reads and writes go through lockObj, the same lock the
        /// log writers take.
        /// </summary>
        private static bool m_IsDiagnostics = false;
        public static bool IsDiagnostics
        {
            get { lock (lockObj) { return m_IsDiagnostics; } }
            set { lock (lockObj) { m_IsDiagnostics = value; } }
        }
        #endregion

        public static string CleanInvalidXmlChars(string text)
        {
            // From xml spec valid chars: 
            // #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF]     
            // any Unicode character, excluding the surrogate blocks, FFFE, and FFFF. 
            // A .NET string holds [#x10000-#x10FFFF] as surrogate pairs: a pair stays, a lone half goes.
            string re = @"[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD\uD800-\uDFFF]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]";
            // The first alternative lets surrogates through so that valid pairs survive. The other
            // two alternatives then remove a high half not followed by a low half, and a low half
            // not preceded by a high half.
            return Regex.Replace(text, re, "");
        }

        /// <summary>
        /// Shared by IsDiagnostics and all three log writers. A thread writing to a log file
        /// therefore blocks the others and any reader of the diagnostics flag until it finishes.
        /// </summary>
        private static readonly Object lockObj = new Object();
        //----------------------------------------------------------------------
        public static void Error_log(Exception ex)
        {
            // Creates the folder under LocalApplicationData and a header line on first use, then
            // appends four lines for each exception. IO exceptions from these steps propagate to
            // the caller.
            lock (lockObj)
            {
                string strPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                     + "\\MelraRen XInput Emulator Adaptive";
                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }

                strPath += "\\error_log.txt";
    
                ///////////////////////////////////////////////
                if (!File.Exists(strPath))
                {
                    using (StreamWriter sw = File.CreateText(strPath))
                    {
                        sw.WriteLine("Error Log File Created");
                    }
                }
                
                using (StreamWriter sw = File.AppendText(strPath))
                {
                    // Only the short type name is logged, without its namespace.
                    string strExMessage = ex.GetType().Name;

                    sw.WriteLine("Error Time: " + DateTime.Now.ToString());
                    sw.WriteLine("Error Type: " + strExMessage);
                    sw.WriteLine("Message: " + ex.Message);
                    sw.WriteLine("StackTrace: " + ex.StackTrace);
                }
            }
        }
        //----------------------------------------------------------------------
        public static void Append_line_to_error_log(string str)
        {
            // Writes to the same error log file as Error_log, but as a single line prefixed with
            // the local time.
            lock (lockObj)
            {
                string strPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                    + "\\MelraRen XInput Emulator Adaptive";
                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }
                strPath += "\\error_log.txt";

                if (!File.Exists(strPath))
                {
                    using (StreamWriter sw = File.CreateText(strPath))
                    {
                       sw.WriteLine("Error Log File Created");
                    }
                }
                
                using (StreamWriter sw = File.AppendText(strPath))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " " + str);
                }
            }
        }

        //----------------------------------------------------------------------
        public static void Append_line_to_diag(string str)
        {
            // The path is built outside the lock, and the folder is not created here. The file
            // gets a header line the first time, then each call appends the text as one line.
            string strPathDiag = CommonClass.getRootFolder() + "/melraren_diag.txt";

            lock (lockObj)
            {
                if (!File.Exists(strPathDiag))
                {
                    using (StreamWriter sw = File.CreateText(strPathDiag))
                    {
                        sw.WriteLine("Diagnostics File Created");
                    }
                }

                using (StreamWriter sw = File.AppendText(strPathDiag))
                {
                    sw.WriteLine(str);
                }
            }
        }

        //---------------------------------------------------------------------- 
        public static void OpenDiagResults()
        {
            string strPathDiag = CommonClass.getRootFolder() + "/melraren_diag.txt";

            if (File.Exists(strPathDiag))
            {
                // UseShellExecute makes the shell open the file with its associated program.
                // Nothing happens when the file does not exist.
                Process.Start(new ProcessStartInfo(strPathDiag) { UseShellExecute = true });
            }
        }

        //----------------------------------------------------------------------
        public static bool IsUserAdministrator()
        {
            // Any exception yields false. Only an UnauthorizedAccessException is also passed to
            // CommonClass.wojlog.
            bool isAdmin;
            try
            {
                using WindowsIdentity user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(user);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException ex)
            {
                isAdmin = false;
                CommonClass.wojlog(ex.ToString());
            }
            catch (Exception)
            {
                isAdmin = false;
            }
            return isAdmin;
        }
        //----------------------------------------------------------------------
        public static void SpeakText(string text)
        {
            // Null or empty text is ignored, and any exception is swallowed, so a speech failure
            // never reaches the caller.
            try
            {
                if ((text != null) && (text.Length > 0))
                {
                    // Every branch below replaces this builder with one for a specific culture.
                    PromptBuilder pb = new PromptBuilder();

                    // English and any unlisted index use en-US.
                    if (Translations.curLangIndex == (int)TranslateUILanguage.Russian)
                        pb = new PromptBuilder(new System.Globalization.CultureInfo("ru-RU"));
                    else if (Translations.curLangIndex == (int)TranslateUILanguage.German)
                        pb = new PromptBuilder(new System.Globalization.CultureInfo("de-DE"));
                    else if (Translations.curLangIndex == (int)TranslateUILanguage.Spanish)
                        pb = new PromptBuilder(new System.Globalization.CultureInfo("es-ES"));
                    else if (Translations.curLangIndex == (int)TranslateUILanguage.Indonesian)
                        pb = new PromptBuilder(new System.Globalization.CultureInfo("id-ID"));
                    else if (Translations.curLangIndex == (int)TranslateUILanguage.Romanian)
                        pb = new PromptBuilder(new System.Globalization.CultureInfo("ro-RO"));
                    else if (Translations.curLangIndex == (int)TranslateUILanguage.Portuguese)
                        pb = new PromptBuilder(new System.Globalization.CultureInfo("pt-BR"));
                    else if (Translations.curLangIndex == (int)TranslateUILanguage.Italian)
                        pb = new PromptBuilder(new System.Globalization.CultureInfo("it-IT"));
                    else if (Translations.curLangIndex == (int)TranslateUILanguage.Polish)
                        pb = new PromptBuilder(new System.Globalization.CultureInfo("pl-PL"));
                    else if (Translations.curLangIndex == (int)TranslateUILanguage.French)
                        pb = new PromptBuilder(new System.Globalization.CultureInfo("fr-FR"));
                    else if (Translations.curLangIndex == (int)TranslateUILanguage.Japanese)
                        pb = new PromptBuilder(new System.Globalization.CultureInfo("ja-JP"));
                    else if (Translations.curLangIndex == (int)TranslateUILanguage.Korean)
                        pb = new PromptBuilder(new System.Globalization.CultureInfo("ko-KR"));
                    else
                        pb = new PromptBuilder(new System.Globalization.CultureInfo("en-US"));

                    CommonClass.wojlog(text);

                    pb.AppendText(text);
                    // Volume 100 is the maximum of the 0–100 range. Rate -2 is slightly slower
                    // than the default of 0. SpeakAsync returns at once while speech continues.
                    SpeechSynthesizer synth = new SpeechSynthesizer();
                    synth.Volume = 100;
                    synth.Rate = -2;

                    synth.SpeakAsync(pb);
                }
            }
            catch
            {
            }
        }

        //------------------------------------------------------------------
        public static string PovValueToString(int value)
        {
            // Values 0 to 7 step clockwise from up in 45-degree steps. For example, 3 is
            // down-right, and any other value returns the error text.
            switch (value)
            {
                case 0:
                    return "Pov Up";
                case 1:
                    return "Pov UpRight";
                case 2:
                    return "Pov Right";
                case 3:
                    return "Pov DownRight";
                case 4:
                    return "Pov Down";
                case 5:
                    return "Pov DownLeft";
                case 6:
                    return "Pov Left";
                case 7:
                    return "Pov UpLeft";
                default:
                    return "Error, illegal Pov value!";
            }
        }
        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public static string GetPidVidFromGuid(string guid)
        {
            // Returns the first hyphen-separated token in lower case. For example,
            // "ABCD1234-0000-..." gives "abcd1234". A string without hyphens is returned whole,
            // lowered.
            string[] tokens = guid.Split('-');
            string pidVid = tokens[0];

            return pidVid.ToLower();
        }

        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public static bool IsEqualTypeNames(string typeName1, string typeName2)
        {
            // Plain string equality: ordinal and case-sensitive, and true when both are null.
            return typeName1 == typeName2;
        }

        //--------------------------------------------------------------------
        public static bool IsXInputDevice(string productHexId, string vendorHexId)
        {
            // Microsoft's Xbox controller is always treated as XInput
            if (productHexId == "0x0B13" && vendorHexId == "0x045E")
            {
                return true;
            }
            else
            {
                bool isXInput = false;

                // Strips "0x" and puts the product ID before the vendor ID. For example, "0x028E"
                // and "0x045E" give "028e045e", parsed as 0x028E045E.
                string productVendorHex = (productHexId.Replace("0x", "") + vendorHexId.Replace("0x", "")).ToLower();
                // The concatenation is empty only when both IDs are "0x" or empty; then the native
                // call is skipped and the result is false.
                if (productVendorHex != null && productVendorHex != "")
                {
                    // HexNumber parsing into int accepts up to 8 hex digits, with values above
                    // int.MaxValue coming back negative; the cast to uint restores the same bits.
                    // More than 8 digits throws OverflowException.
                    isXInput = IsXInputController((uint)int.Parse(productVendorHex, System.Globalization.NumberStyles.HexNumber));
                }  
                return isXInput;
            }
        }
        //--------------------------------------------------------------------
        public static void CloseMessageBox()
        {
            // Looks for a top-level window whose title is exactly "GarvaZa Wizard", in any class.
            IntPtr windowPtr = FindWindow(null, "GarvaZa Wizard");

            if (windowPtr != IntPtr.Zero)
            {
                // SendMessage waits until the window has handled WM_CLOSE. When no window is
                // found, nothing is sent.
                SendMessage(windowPtr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }
        //--------------------------------------------------------------------
        public static Size GetDisplaySize()
        {
            // Returns the width and height as a WPF Size, whose members are doubles.
            return new Size()
            {
                Width = GetSystemMetrics(0),
                Height = GetSystemMetrics(1)
            };
        }
        //----------------------------------------------------------------------

        public static void PrintArray(byte[] arr, int limit)
        {
            string str = "";

            // Each byte is zero-padded to three digits and followed by a comma, up to limit bytes.
            // For example, {7, 42, 255} gives "007,042,255,". A limit of zero or less logs an
            // empty string.
            for (int i = 0; i < Math.Min(limit, arr.Length); i++)
            {
                string temp = "";

                if (arr[i] < 10) temp = "00";
                else if (arr[i] < 100) temp = "0";

                str += temp + arr[i].ToString() + ",";
            }
            CommonClass.wojlog(str);
        }
        //----------------------------------------------------------------------

        public static Process PriorProcess(string name = "")
        {
            // An empty name means this process's own name. The method returns the first other
            // process with that name, or null when there is none.
            Process curr = Process.GetCurrentProcess();

            if (name == "")
            {
                name = curr.ProcessName;
            }

            Process[] procs = Process.GetProcessesByName(name);

            foreach (Process p in procs)
            {
                if (p.Id != curr.Id)
                {
                    if (p.ProcessName == name)
                    {
                        return p;
                    }
                }
            }
            return null;
        }
        //----------------------------------------------------------------------
    }
}
