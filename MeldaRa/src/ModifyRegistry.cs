/*
 * Reads, writes and deletes named values under one registry key, by default
 * HKEY_CURRENT_USER\SOFTWARE\ followed by the upper-cased assembly name. It also manages a
 * per-user Run entry and reads two user-data strings from a separate fixed key. Each value method
 * opens the key afresh and disposes it when done. On an exception it writes a log entry,
 * optionally shows a modal message box, and returns null, false or 0 instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using MeldaRa.Properties;

namespace MeldaRa
{
    public class ModifyRegistry
    {

        /// <summary>
        /// SubKey and BaseRegistryKey can both be replaced before calling any method. The read,
        /// write, delete and count methods all resolve SubKey under BaseRegistryKey.
        /// </summary>
        public string SubKey { get; set; } = "SOFTWARE\\" + Application.ResourceAssembly.GetName().Name.ToUpper();

        public RegistryKey BaseRegistryKey { get; set; } = Registry.CurrentUser;

        public bool ShowError { get; set; }

        public string Read(string KeyName)
        {
            // Opened read-only, and a missing key returns null without logging. A missing value
            // also returns null. A value stored as a non-string type fails the cast, which is
            // logged and also gives null, so callers cannot tell these three cases apart.
            RegistryKey rk = BaseRegistryKey;
            using RegistryKey sk1 = rk.OpenSubKey(SubKey);

            if (sk1 == null)
            {
                return null;
            }
            else
            {
                try
                {
                    return (string)sk1.GetValue(KeyName.ToUpper());
                }
                catch (Exception e)
                {
                    Utils.Error_log(e);
                    ShowErrorMessage(e, "Reading registry " + KeyName.ToUpper());
                    return null;
                }
            }
        }

        /// <summary>
        /// SetValue picks the registry value kind from Value's runtime type. Only values written as
        /// strings can be read back through Read, which casts the result to string.
        /// </summary>
        public bool Write(string KeyName, object Value)
        {
            try
            {
                RegistryKey rk = BaseRegistryKey;
                // Change SubKey to Create To Make It Create The Directory Value instead of just opening it
                using RegistryKey sk1 = rk.CreateSubKey(SubKey);

                // Save the value
                sk1.SetValue(KeyName.ToUpper(), Value);

                return true;
            }
            catch (Exception e)
            {
                Utils.Error_log(e);
                ShowErrorMessage(e, "Writing registry " + KeyName.ToUpper());
                return false;
            }
        }

        public bool DeleteKey(string KeyName)
        {
            try
            {
                RegistryKey rk = BaseRegistryKey;
                using RegistryKey sk1 = rk.CreateSubKey(SubKey);
                if (sk1 == null)
                {
                    return true;
                }
                else
                {

                    // DeleteValue throws when the value does not exist, so deleting an absent name
                    // ends in the catch and returns false.
                    sk1.DeleteValue(KeyName);
                }

                return true;
            }
            catch (Exception e)
            {
                Utils.Error_log(e);
                ShowErrorMessage(e, "Deleting SubKey " + SubKey);
                return false;
            }
        }

        public bool DeleteSubKeyTree()
        {
            try
            {
                RegistryKey rk = BaseRegistryKey;
                using RegistryKey sk1 = rk.OpenSubKey(SubKey);
                // If the RK is null, then it already not exist.
                if (sk1 != null)
                {
                    // DeleteSubKeyTree throws when the key is missing, which is why the key is
                    // opened first to test for it.
                    rk.DeleteSubKeyTree(SubKey);
                }
                return true;
            }
            catch (Exception e)
            {
                Utils.Error_log(e);
                ShowErrorMessage(e, "Deleting SubKey " + SubKey);
                return false;
            }
        }

        public int SubKeyCount()
        {
            try
            {
                RegistryKey rk = BaseRegistryKey;
                using RegistryKey sk1 = rk.OpenSubKey(SubKey);
                // A missing key and a failed read both give 0, the same result as an existing
                // empty key. ValueCount below behaves the same way.
                if (sk1 != null)
                {
                    return sk1.SubKeyCount;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception e)
            {
                Utils.Error_log(e);
                ShowErrorMessage(e, "Retriving subkeys of " + SubKey);
                return 0;
            }
        }

        public int ValueCount()
        {
            try
            {
                RegistryKey rk = BaseRegistryKey;
                using RegistryKey sk1 = rk.OpenSubKey(SubKey);
                if (sk1 != null)
                {
                    return sk1.ValueCount;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception e)
            {
                Utils.Error_log(e);
                ShowErrorMessage(e, "Retriving keys of " + SubKey);
                return 0;
            }
        }

        /// <summary>
        /// Writes or removes the per-user Run entry. The command points at NorvaLor.exe in
        /// this executable's folder, not at this process. Registry exceptions are not caught here.
        /// </summary>
        public void RegisterInStartup(bool isChecked)
        {
            using RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            if (isChecked)
            {
                // The removal branch and IsRegisteredInStartup look up this same value name, so
                // all three must stay in step.
                registryKey.SetValue("MelraRen XInput Emulator Adaptive", Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\NorvaLor.exe");
            }
            else
            {
                // Checked first because DeleteValue throws when the value is absent.
                if (registryKey.GetValue("MelraRen XInput Emulator Adaptive") != null)
                {
                    registryKey.DeleteValue("MelraRen XInput Emulator Adaptive");
                }
            }
        }


        public bool IsRegisteredInStartup()
        {
            // Returns true whenever the entry exists, whatever path it holds.
            return Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run").GetValue("MelraRen XInput Emulator Adaptive") != null;
        }

        public void GetUserData(out string email, out string name)
        {

            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\GarvaZa\\XInput Emulator Premium", false);
            // Set to empty strings before any check, so every early return still leaves both out
            // parameters assigned.
            email = "";
            name = "";

            if (registryKey == null)
            {
                Utils.Append_line_to_error_log("registryKey is null");
                return;
            }

            string[] valueNames = registryKey.GetValueNames();

            if (valueNames.Length == 0)
            {
                Utils.Append_line_to_error_log("No values in the registryKey");
                return;
            }

            // Each value is read only when GetValueNames lists it. A missing value is logged and
            // left empty, and the method carries on.
            if (valueNames.Contains("Email"))
            {
                email = registryKey.GetValue("Email").ToString();
            }
            else
            {
                Utils.Append_line_to_error_log("Email value is missing in the registryKey");
            }

            if (valueNames.Contains("FullName"))
            {
                name = registryKey.GetValue("FullName").ToString();
            }
            else
            {
                Utils.Append_line_to_error_log("FullName value is missing in the registryKey");
            }
        }

        /// <summary>
        /// Does nothing unless ShowError is true. When the dialog is shown it is modal, so the
        /// calling method waits until it is closed before returning its failure result.
        /// </summary>
        private void ShowErrorMessage(Exception e, string Title)
        {
            if (ShowError)
            {
                CustomMsgBox cmsgB = new CustomMsgBox(null, e.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                cmsgB.ShowDialog();
            }
        }
    }
}
