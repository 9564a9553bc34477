/*
 * Keeps the application's colour theme as pairs of background and hover brushes, looked up by the
 * public current theme name, with DarkGreen-based fallbacks when the name has no entry. The static
 * constructor and Refresh each store one pair under the key "Red". Refresh also writes the
 * resulting brushes into the application resources ThemeBgColor and ThemeHoverColor, so UI that
 * refers to those keys picks up the new colours. The hover brush comes from GetContrast.
 * GetContrast swaps near-gray colours for fixed vivid ones, converts to hue, saturation and
 * brightness, turns the hue by 180 degrees and converts back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Media;

namespace MeldaRa
{
    /// <summary>
    /// Pairs a background brush with the brush used for hover highlighting. The constructor takes
    /// the background first and the hover brush second, the reverse of the field order.
    /// </summary>
    public class MelraRenTheme
    {
        public SolidColorBrush hoverBrush;
        public SolidColorBrush bgBrush;

        public MelraRenTheme(SolidColorBrush bg, SolidColorBrush hover)
        {
            hoverBrush = hover;
            bgBrush = bg;
        }
    }
    //--------------------------------------------------------------------------------------
    public static class ThemesManager
    {
        /// <summary>
        /// Keyed by theme name. Refresh clears it before adding, so it holds at most one entry at a
        /// time.
        /// </summary>
        private static readonly Dictionary<string, MelraRenTheme> themes = new Dictionary<string, MelraRenTheme>();
        
        /// <summary>
        /// Public and writable. Both getters look this name up, and a name with no entry makes them
        /// return the DarkGreen-based fallbacks.
        /// </summary>
        public static string currentThemeName = "Green";

        /// <summary>
        /// Runs before the class is first used, so the dictionary already holds an entry even if
        /// Refresh is never called. That entry's hover brush is the contrast of DarkGreen.
        /// </summary>
        static ThemesManager()
        {
            SolidColorBrush bgColor = Brushes.DarkGreen;

            themes.Add("Red", new MelraRenTheme(bgColor,
                GetContrast(bgColor.Color, true)));
        }

        //----------------------------------------------------------------------------------
        // Refresh
        //
        // a new color has been chosen, update resources and refresh
        //----------------------------------------------------------------------------------
        public static void Refresh(System.Windows.Media.Color cl)
        {
            // Clearing is needed because Dictionary.Add throws ArgumentException when the key
            // already exists, and Refresh always adds under the same key.
            themes.Clear();

            SolidColorBrush bgColor = new SolidColorBrush(cl);

            // The hover brush is derived from the chosen colour with its alpha kept.
            themes.Add("Red", new MelraRenTheme(bgColor,
                GetContrast(bgColor.Color, true)));
           // The theme must already be stored, because GetBgBrush and GetHoverBrush read back from
           // the dictionary through currentThemeName rather than using the local brushes.
           Application.Current.Resources["ThemeBgColor"] = GetBgBrush();
           Application.Current.Resources["ThemeHoverColor"] = GetHoverBrush();

        }
        //--------------------------------------------------------------------------------------
        // GetHoverBrush
        // 
        // return contrasting brush for hilighting.  
        //--------------------------------------------------------------------------------------
        public static SolidColorBrush GetHoverBrush()
        {
            // TryGetValue leaves theme null when the key is missing, which the null check below
            // relies on.
            themes.TryGetValue(currentThemeName, out MelraRenTheme theme);
      
            if (theme == null)
            {
                // The fallback is computed again on each call, so every call returns a new brush.
                return GetContrast(Brushes.DarkGreen.Color, true);
            }
            return theme.hoverBrush;
        }
        
        //--------------------------------------------------------------------------------------
        // GetBgBrush
        // 
        // return background brush.  
        //--------------------------------------------------------------------------------------
        public static SolidColorBrush GetBgBrush()
        {
            themes.TryGetValue(currentThemeName, out MelraRenTheme theme);

            if (theme == null)
            {
                return Brushes.DarkGreen;
            }
            return theme.bgBrush;
        }

        //--------------------------------------------------------------------------------------
        // GetContrast
        //
        // get a contrast color to the chosen source color
        //--------------------------------------------------------------------------------------
        public static SolidColorBrush GetContrast(Color source, bool preserveOpacity)
        {
            // Color is a struct, so contrastColor starts as a copy of source. Only the near-gray
            // case below changes its channels, and its alpha is never read again.
            Color contrastColor = source;
            // Integer average of the three channels; the sum is at most 765. For example,
            // DarkGreen (0,100,0) gives 33.
            byte avg = (byte)((source.R + source.G + source.B) / 3);

            int deltaR = Math.Abs(source.R - avg);
            int deltaG = Math.Abs(source.G - avg);
            int deltaB = Math.Abs(source.B - avg);

            // All three channels within 20 of the average means a near-gray colour, whose hue
            // rotation would change little, so it is replaced by a fixed colour. DarkGreen's
            // deltas are 33, 67 and 33, so it skips this block.
            if ((deltaR < 20) && (deltaG < 20) && (deltaB < 20))
            {
                // 123 splits dark from light grays: dark ones become (50,230,220) and light ones
                // (255,255,50). For example, (128,128,128) takes the light branch.
                if (avg < 123)
                {

                    contrastColor.B = 220;
                    contrastColor.G = 230;
                    contrastColor.R = 50;
                }
                else
                {

                    contrastColor.R = 255;
                    contrastColor.G = 255;
                    contrastColor.B = 50;
                }
            }

            // With preserveOpacity true, the source alpha is kept. With false, alpha is raised to
            // at least 0x7F (127) and any higher value is kept. Both calls in this class pass
            // true.
            byte opacity = source.A;

            if (!preserveOpacity)
            {
                opacity = Math.Max(source.A, (byte)0x7F);
            }

            // convert rgb to hsb
            RGB rgb = new RGB();
            // Channels stay on the 0–255 scale. Both conversions work on whatever scale they are
            // given, so brightness and the converted RGB are also 0–255.
            rgb.R = contrastColor.R;
            rgb.G = contrastColor.G;
            rgb.B = contrastColor.B;
            HSB hsb = ConvertToHSB(rgb);

            // rotate hue to the opposite side
            if (hsb.H < 180d)
            {
                hsb.H += 180;
            }
            else
            {
                hsb.H -= 180;
            }
            // convert hsb to rgb
            rgb = ConvertToRGB(hsb);

            // The byte casts truncate fractions. DarkGreen: hue 300, S 1, B 100 gives (100,0,100).
            // Gray 128: (255,255,50) has hue 60, which becomes 240 and gives about (50,50,255);
            // rounding in doubles can leave a channel one lower.
            SolidColorBrush brush = new SolidColorBrush(
                new System.Windows.Media.Color()
                {
                    A = opacity,
                    R = (byte)rgb.R,
                    G = (byte)rgb.G,
                    B = (byte)rgb.B
                });

            return brush;
        }

        //---------------------------------------------------------------------------------
        // ConvertToRGB
        // 
        // create rgb structure
        //---------------------------------------------------------------------------------
        internal static RGB ConvertToRGB(HSB hsb)
        {
            // Standard HSB-to-RGB. C is the chroma (S times B), Hp is the 60-degree sector from 0
            // to 6, X is the middle component, and m lifts all three channels so the largest
            // equals B.
            double C, Hp, X, m;
            double r, g, b;

            C = hsb.S * hsb.B;
            Hp = hsb.H / 60d;
            // The % operator on double keeps the fraction. For Hp 5, 5 % 2 is 1, so X equals C.
            X = C * (1 - Math.Abs(Hp % 2 - 1));

            r = 0.0;
            g = 0.0;
            b = 0.0;

            // Each sector sets two of the three channels and leaves the third at zero. Hp exactly
            // 6 (hue 360) falls into the last, inclusive branch. An Hp outside 0–6 matches no
            // branch, which leaves a gray of value m.
            if (Hp >= 0 && Hp < 1)
            {
                r = C;
                g = X;
            }
            else if (Hp >= 1 && Hp < 2)
            {
                r = X;
                g = C;
            }
            else if (Hp >= 2 && Hp < 3)
            {
                g = C;
                b = X;
            }
            else if (Hp >= 3 && Hp < 4)
            {
                g = X;
                b = C;
            }
            else if (Hp >= 4 && Hp < 5)
            {
                r = X;
                b = C;
            }
            else if (Hp >= 5 && Hp <= 6)
            {
                r = C;
                b = X;
            }

            // For DarkGreen's rotated hue, B 100 and C 100 give m 0, so the channels stay
            // (100,0,100).
            m = hsb.B - C;

            return new RGB()
            {
                R = r + m,
                G = g + m,
                B = b + m
            };

        }

        //---------------------------------------------------------------------------------
        // ConvertToHSB
        // 
        // create hsb structure
        //---------------------------------------------------------------------------------
        internal static HSB ConvertToHSB(RGB rgb)
        {
            // Hue is returned in degrees, saturation as a 0–1 ratio, and brightness as the largest
            // channel on the input's scale.
            double r, g, b, Cmax, Cmin, delta, hue, saturation, brightness;

            r = rgb.R;
            g = rgb.G;
            b = rgb.B;

            Cmax = Max(r, g, b);
            Cmin = Min(r, g, b);
            delta = Cmax - Cmin;

            hue = 0.0;
            // When delta is 0 (r, g and b equal), hue and saturation both stay 0. When r ties with
            // another channel for the maximum, the r branch wins because it is tested first.
            if (delta != 0)
            {
                // hue
                if (Cmax == r)
                {
                    hue = ((g - b) / delta);
                }
                else if (Cmax == g)
                {
                    hue = ((b - r) / delta + 2);
                }
                else
                {
                    hue = ((r - g) / delta + 4);
                }
            }
            // The raw sector value lies between -1 and 5 and is scaled to degrees. For example,
            // (255,0,51) gives (0-51)/255 = -0.2, then -12, which wraps to 348.
            hue = hue * 60;
            if (hue < 0)
            {
                hue += 360;
            }

            brightness = Cmax;
            saturation = 0.0;
            if (delta != 0)
            {
                // A nonzero delta implies Cmax is above zero for nonnegative channels, so this
                // division cannot divide by zero.
                saturation = delta / brightness;
            }

            return new HSB()
            {
                H = hue,
                S = saturation,
                B = brightness
            };
        }

        //----------------------------------------------------------------------------------
        // Max
        // 
        // helper function for conversion routines
        //----------------------------------------------------------------------------------
        private static double Max(double d1, double d2, double d3)
        {
            // Takes the larger of the first two values, then compares it with the third.
            return (d1 > d2) ? Math.Max(d1, d3) : Math.Max(d2, d3);
        }

        //----------------------------------------------------------------------------------
        // Min
        //
        // helper function for conversion routines
        //----------------------------------------------------------------------------------
        private static double Min(double d1, double d2, double d3)
        {
            // Takes the smaller of the first two values, then compares it with the third.
            return (d1 < d2) ? Math.Min(d1, d3) : Math.Min(d2, d3);
        }

        //---------------------------------------------------------------------
        // RGB to HSB structs
        //---------------------------------------------------------------------
        internal struct RGB
        {
            /// <summary>
            /// Doubles keep fractions through both conversions until the final byte casts in
            /// GetContrast.
            /// </summary>
            internal double R;
            internal double G;
            internal double B;
        }

        internal struct HSB
        {
            /// <summary>
            /// H is in degrees, S is a 0–1 ratio, and B uses the same scale as the RGB input.
            /// </summary>
            internal double H;
            internal double S;
            internal double B;
        }

    }
}
