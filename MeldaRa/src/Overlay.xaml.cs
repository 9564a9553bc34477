/*
 * Provides the overlay editor window, which puts help items over a device image, lets each one be
 * added, removed, attached to a point or detached, and can export the result as a PNG. It reads
 * the grid items in m_selDeviceInfo.ConfigInfo.GridItems and fills both combo boxes from them in
 * one pass, so index i in joy_comboBox, comment_comboBox and helpItems always names the same grid
 * item. A change in either combo box is copied into the other one and then refreshes the button
 * states and the highlight. Every edit sets m_isChanged, which callers read through IsChanged. The
 * native colour picker needs the window handle, which is only captured once the content has
 * rendered.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Data;
using System.Windows.Controls;


namespace MeldaRa
{
    public partial class Overlay : Window
    {

        /// <summary>
        /// Static, so the last colour picked outlives this window and is shared by every Overlay.
        /// It starts as white and only textColor_button_Click replaces it.
        /// </summary>
        public static RgbColor TextColorRGB = new RgbColor(255, 255, 255);

        private int m_opacity_settings;
        private int m_opacity_help;

        private readonly bool m_isJoyAvailable;
        private readonly MelraRenDeviceInfo m_selDeviceInfo = null;
        /// <summary>
        /// Attach mode is armed by the Attach button and used by the next left click on joy_image.
        /// UpdateButtonsEnabled clears it, so each press of Attach allows one placement.
        /// </summary>
        private bool m_isAttachment = false;
        /// <summary>
        /// Has one slot per grid item, at the combo-box index. A null slot means that row has no
        /// help item, and UpdateButtonsEnabled then enables only Add.
        /// </summary>
        private Help_Item[] helpItems;
        /// <summary>
        /// Stays IntPtr.Zero until Window_ContentRendered runs. It is passed to the native GetColor
        /// as the owner window.
        /// </summary>
        private IntPtr Handle;

        /// <summary>
        /// Set by add, remove, attach, detach, image change and drag. Nothing in this window resets
        /// it to false.
        /// </summary>
        private bool m_isChanged;

        public bool IsChanged
        {
            get
            {
                return m_isChanged;
            }
            set
            {
                m_isChanged = value;
            }
        }

        /// <summary>
        /// The config folder is where device images are looked up and copied to. A null
        /// selDeviceInfo makes Canvas_Loaded disable Image and Save and build no items.
        /// </summary>
        public Overlay(bool isJoyAvailable, MelraRenDeviceInfo selDeviceInfo, string configFolder)
        {
            this.InitializeComponent();

            m_configFolder = configFolder;
            m_isJoyAvailable = isJoyAvailable;
            m_selDeviceInfo = selDeviceInfo;

            TranslateAll();
        }

        /// <summary>
        /// Each call passes a text id together with a default string for the label.
        /// </summary>
        private void TranslateAll()
        {
            help_groupBox_text.Text = Translations.GetTextById(89, "Help");
            done_button.Content = Translations.GetTextById(54, "Done");
            image_button.Content = Translations.GetTextById(435, "Image");
            add_button.Content = Translations.GetTextById(437, "Add");
            remove_button.Content = Translations.GetTextById(438, "Remove");
            attach_button.Content = Translations.GetTextById(439, "Attach");
            detach_button.Content = Translations.GetTextById(440, "Detach");
            save_button.Content = Translations.GetTextById(441, "Save as PNG");
        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Uses reflection to read the source's Name, so that a press on the element named
            // CurrentLabel does not start a window drag. A source with no Name property falls
            // through to the drag check.
            var nameProperty = e.Source.GetType().GetProperty("Name");
            if (nameProperty is not null &&
                nameProperty.GetValue(e.Source, null).ToString() ==
                        "CurrentLabel")
            {
                return;
            }

            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void Done_button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Sets the global theme name first, so the two brush getters return that theme's brushes.
        /// Replacing the resource entries restyles anything bound to them as a dynamic resource.
        /// </summary>
        private void ApplyTheme(string name)
        {
            ThemesManager.currentThemeName = name;
            this.Resources["ThemeBgColor"] = ThemesManager.GetBgBrush();
            this.Resources["ThemeHoverColor"] = ThemesManager.GetHoverBrush();
        }

        /// <summary>
        /// Holds the folder of the last image picked. While it is empty, the image dialog opens in
        /// the default config folder.
        /// </summary>
        private string openFileDialogInitialDirectory = "";

        private readonly string m_configFolder = "";

        private void Canvas_Loaded(object sender, RoutedEventArgs e)
        {
            // The theme is applied before the null check, so a window opened without a device is
            // still themed.
            ApplyTheme("Red");

            // In this case helpItems is never created and the combo boxes stay empty.
            if (m_selDeviceInfo is null)
            {
                image_button.IsEnabled = false;
                save_button.IsEnabled = false;
                return;
            }

            // If the stored image file is missing, the image is left as it is. Any exception while
            // building the path or loading the bitmap is swallowed, so the window still opens.
            try
            {
                if (m_configFolder != "")
                {
                    string configImagePath = m_configFolder + @"\" + m_selDeviceInfo.GetImage();
                    if (File.Exists(configImagePath))
                    {
                        joy_image.Source = new BitmapImage(new Uri(configImagePath, UriKind.Absolute));
                    }
                }
            }
            catch
            {
            }

            // Both combo boxes are filled in the same loop, which keeps their positions aligned
            // for the mirroring handlers.
            joy_comboBox.Items.Clear();
            if (m_selDeviceInfo is not null)
            {
                foreach (var gridItem in m_selDeviceInfo.ConfigInfo.GridItems)
                {
                    joy_comboBox.Items.Add(gridItem.Joystick);
                    comment_comboBox.Items.Add(gridItem.Comment);
                }

                // Only rows with a non-empty OverlayRect get a help item at load. Other slots stay
                // null until Add is pressed.
                helpItems = new Help_Item[comment_comboBox.Items.Count];

                for (int i = 0; i < comment_comboBox.Items.Count; i++)
                {
                    if (m_selDeviceInfo.ConfigInfo.GridItems[i].OverlayRect != "")
                    {
                        helpItems[i] = new Help_Item(layout_grid, i, m_selDeviceInfo.ConfigInfo);
                        helpItems[i].Selected += HelpItemSelected;
                        helpItems[i].Dragged += HelpItemDragged;
                    }
                }
            }
            // This raises Joy_comboBox_SelectionChanged, which sets comment_comboBox and through
            // it runs UpdateButtonsEnabled and SetSelectionColors for the first row.
            joy_comboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// The two handlers set each other's index. The second assignment finds the value already
        /// equal and raises no event, so the mirroring stops after one round.
        /// </summary>
        private void Joy_comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            comment_comboBox.SelectedIndex = joy_comboBox.SelectedIndex;
        }

        /// <summary>
        /// Highlights only the help item at the selected index and unhighlights the rest. Null
        /// slots are skipped.
        /// </summary>
        private void SetSelectionColors()
        {
            for (int i = 0; i < helpItems.Length; i++)
            {
                if (helpItems[i] is not null)
                {
                    if (i == joy_comboBox.SelectedIndex)
                    {
                        helpItems[i].SetSelection(true);
                    }
                    else
                    {
                        helpItems[i].SetSelection(false);
                    }
                }
            }
        }

        private void Comment_comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            joy_comboBox.SelectedIndex = comment_comboBox.SelectedIndex;
            UpdateButtonsEnabled();
            SetSelectionColors();
        }

        /// <summary>
        /// Resets the cursor and cancels a pending attach before choosing the button states. With
        /// no item, only Add is enabled. With an item, Remove is enabled, plus Detach if it is
        /// attached or Attach if not.
        /// </summary>
        private void UpdateButtonsEnabled()
        {
            joy_image.Cursor = Cursors.Arrow;
            m_isAttachment = false;
            if (helpItems[comment_comboBox.SelectedIndex] == null)
            {
                add_button.IsEnabled = true;
                remove_button.IsEnabled = false;
                attach_button.IsEnabled = false;
                detach_button.IsEnabled = false;
            }
            else
            {
                add_button.IsEnabled = false;
                remove_button.IsEnabled = true;
                if (helpItems[comment_comboBox.SelectedIndex].IsAttached())
                {
                    attach_button.IsEnabled = false;
                    detach_button.IsEnabled = true;
                }
                else
                {
                    attach_button.IsEnabled = true;
                    detach_button.IsEnabled = false;
                }
            }
            SetSelectionColors();
        }

        /// <summary>
        /// Creates and wires an item only when the slot is empty, using the same event
        /// subscriptions as Canvas_Loaded.
        /// </summary>
        private void Add_button_Click(object sender, RoutedEventArgs e)
        {
            if (helpItems[comment_comboBox.SelectedIndex] is null)
            {
                helpItems[comment_comboBox.SelectedIndex] = new Help_Item(
                        layout_grid, comment_comboBox.SelectedIndex, m_selDeviceInfo.ConfigInfo);
                helpItems[comment_comboBox.SelectedIndex].Selected += HelpItemSelected;
                helpItems[comment_comboBox.SelectedIndex].Dragged += HelpItemDragged;
            }
            UpdateButtonsEnabled();
            m_isChanged = true;
        }

        /// <summary>
        /// Remove() is called on the item before its slot is cleared, so the item can act on itself
        /// while still referenced.
        /// </summary>
        private void Remove_button_Click(object sender, RoutedEventArgs e)
        {
            if (helpItems[comment_comboBox.SelectedIndex] is not null)
            {
                helpItems[comment_comboBox.SelectedIndex].Remove();
                helpItems[comment_comboBox.SelectedIndex] = null;
            }
            UpdateButtonsEnabled();
            m_isChanged = true;
        }

        /// <summary>
        /// Nothing is attached here. This only arms attach mode with a cross cursor, and
        /// Joy_image_MouseLeftButtonDown supplies the point.
        /// </summary>
        private void Attach_button_Click(object sender, RoutedEventArgs e)
        {
            if (helpItems[comment_comboBox.SelectedIndex] is not null)
            {
                joy_image.Cursor = Cursors.Cross;
                m_isAttachment = true;
            }
            m_isChanged = true;
        }

        private void Joy_image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (helpItems[comment_comboBox.SelectedIndex] is not null &&
                    m_isAttachment == true)
            {
                // The point is relative to joy_image, not to the window. The UpdateButtonsEnabled
                // call that follows ends attach mode.
                helpItems[comment_comboBox.SelectedIndex].Attach(e.GetPosition(joy_image));
                UpdateButtonsEnabled();
            }
        }

        private void Detach_button_Click(object sender, RoutedEventArgs e)
        {
            if (helpItems[comment_comboBox.SelectedIndex] is not null)
            {
                helpItems[comment_comboBox.SelectedIndex].Detach();
            }
            UpdateButtonsEnabled();
            m_isChanged = true;
        }

        /// <summary>
        /// The suggested file name is the device name plus "_Mapping.png". The dialog starts in the
        /// application's Config folder under LocalApplicationData.
        /// </summary>
        private void Save_button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog save_file_dialog = new SaveFileDialog
            {
                DefaultExt = ".png",
                FileName = m_selDeviceInfo.GetName() + "_Mapping.png",
                Filter = "Images(*.png) | *.png;",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MelraRen XInput Emulator Adaptive\\Config\\"
            };

            if (save_file_dialog.ShowDialog() == true)
            {
                // The on-screen background is swapped for white only for the capture and put back
                // in finally, whether or not the file is written.
                Brush bkgBrush = layout_grid.Background;
                try
                {
                    // At 96 DPI, one pixel matches one device-independent unit. Sizes are
                    // truncated, so an ActualWidth of 640.6 gives 640 pixels.
                    RenderTargetBitmap rtb = new RenderTargetBitmap(
                            (int)layout_grid.ActualWidth, (int)layout_grid.ActualHeight,
                            96, 96, PixelFormats.Pbgra32);

                    layout_grid.Background = Brushes.White;

                    // The selected item's text turns black to stay readable on white. In finally
                    // it is set back to white, not to TextColorRGB.
                    if (comment_comboBox.SelectedIndex >= 0)
                    {
                        helpItems[comment_comboBox.SelectedIndex]?.
                                SetTextColor(Colors.Black);
                    }

                    // Forces the background and text changes into layout before Render captures
                    // the grid.
                    layout_grid.UpdateLayout();
                    rtb.Render(layout_grid);
                    BitmapEncoder pngEncoder = new PngBitmapEncoder();
                    pngEncoder.Frames.Add(BitmapFrame.Create(rtb));
                    using (Stream file_stream = File.Create(save_file_dialog.FileName))
                    {
                        pngEncoder.Save(file_stream);
                    }
                }
                catch (Exception exp)
                {
                    Utils.Error_log(exp);
                    new CustomMsgBox(this, exp.Message, "GarvaZa", MessageBoxButton.OK, MessageBoxImage.Error).ShowDialog();
                }
                finally
                {
                    layout_grid.Background = bkgBrush;

                    if (comment_comboBox.SelectedIndex >= 0)
                    {
                        helpItems[comment_comboBox.SelectedIndex]?.
                                SetTextColor(Colors.White);
                    }
                }
            }
        }

        /// <summary>
        /// Selecting the row in comment_comboBox also updates joy_comboBox, the buttons and the
        /// highlight through the selection handlers.
        /// </summary>
        private void HelpItemSelected(object sender, EventArgs e)
        {
            Help_Item helpItem = sender as Help_Item;
            comment_comboBox.SelectedIndex = helpItem.GetIndex();
        }

        private void HelpItemDragged(object sender, EventArgs e)
        {
            m_isChanged = true;
        }

        private void Image_button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog open_file_dialog = new OpenFileDialog
            {
                DefaultExt = ".png",
                FileName = "",
                Filter = "Images (*.jpg, *.png, *.bmp, *.gif) | *.jpg; *.png; *.bmp; *.gif"
            };

            // On the first use the dialog opens in the Config folder, and after that in the folder
            // of the previous pick.
            if (openFileDialogInitialDirectory == "")
            {
                open_file_dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MelraRen XInput Emulator Adaptive\\Config\\";
            }
            else
            {
                open_file_dialog.InitialDirectory = openFileDialogInitialDirectory;
            }
            open_file_dialog.FileName = "";

            if (open_file_dialog.ShowDialog() == true)
            {
                try
                {
                    open_file_dialog.InitialDirectory = Path.GetDirectoryName(open_file_dialog.FileName);
                    openFileDialogInitialDirectory = open_file_dialog.InitialDirectory;
                    joy_image.Source = new BitmapImage(new Uri(open_file_dialog.FileName, UriKind.Absolute));

                    // Copies the picked image into the config folder under its own file name,
                    // overwriting any file already there. For example, C:\pics\pad.png becomes
                    // configFolder\pad.png. The copy is skipped when that is already the picked
                    // path.
                    string copyFilePath = m_configFolder + @"\" + Path.GetFileName(open_file_dialog.FileName);
                    if (open_file_dialog.FileName != copyFilePath)
                    {
                        File.Copy(open_file_dialog.FileName, copyFilePath, true);
                    }
                    // Only the file name is stored on the device. Canvas_Loaded later joins it to
                    // the config folder.
                    m_selDeviceInfo.SetImage(Path.GetFileName(open_file_dialog.FileName));
                    m_isChanged = true;
                }
                catch (Exception exp)
                {
                    Utils.Error_log(exp);
                    new CustomMsgBox(this, exp.Message, "GarvaZa", MessageBoxButton.OK, MessageBoxImage.Error).ShowDialog();
                }
            }
        }

        private void textColor_button_Click(object sender, RoutedEventArgs e)
        {
            // ToWin32 packs the colour as a COLORREF of the form 0x00BBGGRR. FromWin32 unpacks the
            // returned int with alpha set to 255.
            var oldTextColor = System.Drawing.Color.FromArgb(
                    255, TextColorRGB.R, TextColorRGB.G, TextColorRGB.B);
            string infoText = Translations.GetTextById(
                                    463, "Select Text Color");
            // The title is passed to the native side as UTF-16 bytes, two bytes per character,
            // ending in the NUL that the native side reads up to.
            byte[] title = System.Text.Encoding.Unicode.GetBytes(infoText + "\0");
            System.Drawing.Color newColor =
                    System.Drawing.ColorTranslator.FromWin32(
                            GetColor(Handle, System.Drawing.ColorTranslator.ToWin32(oldTextColor), title));
            Color selectionColor = Color.FromArgb(newColor.A, newColor.R, newColor.G, newColor.B);

            TextColorRGB = new RgbColor(selectionColor.R, selectionColor.G, selectionColor.B);
        }

        /// <summary>
        /// The byte array is marshalled to the native side as a pointer to its bytes.
        /// </summary>
        [DllImport("melrarenHelper.dll")]
        public static extern int GetColor(
                IntPtr hwnd, int color, byte[] title);
        /// <summary>
        /// The HWND exists by the time the content has rendered, so it is read here for GetColor.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            Handle = (new WindowInteropHelper(overlay_window)).Handle;
        }
    }
}
