/*
 * Holds one settable text string per named menu item and has no logic of its own; callers fill and
 * read the properties.
 */
using System.Windows;

namespace MeldaRa
{
    public class MyTooltips
    {
        public string Show_menuItem_Text { get; set; }
        public string AxesDeadzone_menuItem_Text { get; set; }
        public string Autostart_menuItem_Text { get; set; }
        public string Autoconnect_menuItem_Text { get; set; }
        public string HandleFailures_menuItem_Text { get; set; }
        public string EmulateSingleGamepad_menuItem_Text { get; set; }
        public string HidHide_menuItem_Text { get; set; }
    }
}
