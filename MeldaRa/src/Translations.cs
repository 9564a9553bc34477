/*
 * Loads a translation table once, on first use, from an XML file beside the executable. Looks
 * strings up by numeric ID in the column for the current UI language, and returns the caller's
 * default when the file or the row is missing.
 */
using System;
using System.Linq;
using System.Data;
using System.IO;


using CommonClassNS;

namespace MeldaRa


{
    public static class Translations
    {
        static Translations()
        {
            // Static field initializers run before this body, so ds already exists. BaseDirectory
            // ends in a separator, so GetDirectoryName returns the folder itself. A missing file
            // leaves ds with no tables.
            string path = System.IO.Path.GetDirectoryName(System.AppDomain.CurrentDomain.BaseDirectory) + "\\MelraRenEmulator_Translations.xml";

            if (File.Exists(path) == true)
            {
                ds.ReadXml(path);
            }
        }

        public static int curLangIndex = 0;
        public static DataSet ds = new DataSet();

        public static string GetTextById(int id, string default_str)
        {
            // For id 42, the filter is "ID = '42'", and only the first matching row is used.
            // Language columns start at index 1, so curLangIndex 2 (German) reads column 3.
            string strToSearch = "ID = '" + id.ToString() + "'";
    
            if (ds.Tables.Count == 0)
            {
                return default_str;
            }
            DataRow[] dr = ds.Tables[0].Select(strToSearch);
             
            if(dr.Length>0)
                return dr[0][curLangIndex+1].ToString();
            else
                return default_str;
        }

    }

    /// <summary>
    /// The language menu's order, which is also the column order of the translation file.
    /// </summary>
    public enum TranslateUILanguage
    {
        English,
        Russian,
        German,
        Spanish,
        Indonesian,
        Romanian,
        Portuguese,
        Italian,
        Polish,
        French,
        Japanese,
        Korean
    }
}
