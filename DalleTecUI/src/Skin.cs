/*
 * Holds the application's visual palette as public static fields that can be reassigned, grouped
 * into nested static classes by control kind, so every window reads the same values and a change
 * made at run time is seen by later readers. Nothing here draws; it supplies Color values, one
 * Brush, a few flags, an int and a width. Several fields are initialised from other fields.
 * Because Color is a value type, each such copy is taken once, when its owning class is
 * initialised, and does not follow later assignments to the source field.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DalleTec.UI
{
    static class Skin
    {
        /// <summary>
        /// Many nested-class fields copy this value. Reassigning it after those classes have been
        /// initialised leaves their copies unchanged. A change made before a nested class is first
        /// used is picked up by that class.
        /// </summary>
        public static Color GlobalTextColor = Color.White;

        public static Color PhoneNumberColor = Color.White;
        public static Color LightTextColor = Color.White;

        public static Color HighlightColor = Color.White;
        public static Color RegisterButtonColor = Color.FromArgb(248, 231, 62);
        public static Color ScrStatusAltTextColor = Color.Gainsboro;
        public static Color BtnCloseColor = Color.Transparent;
        public static Color OverLayColor = Color.FromArgb(3, 97, 189);
        public static Color OverLayButton = Color.White;
        public static Color ComboBorderColor = Color.FromArgb(3, 97, 189);
        public static Color DisabledColor = Color.Gainsboro;
        /// <summary>
        /// The four-argument FromArgb puts alpha first, so 40 of 255 gives roughly 16% opacity: a
        /// faint light wash over what lies beneath rather than a solid grey.
        /// </summary>
        public static Color FocusedColor = Color.FromArgb(40, 240, 240, 240);
        public static Color TooltipBackColor = Color.FromArgb(53, 56, 73);
        public static Color OverlayThreats = Color.FromArgb(248, 231, 62);
        /// <summary>
        /// The hex text and the colour parsed from it below give the same red, green and blue as
        /// the 248, 231, 62 used by RegisterButtonColor and OverlayThreats.
        /// </summary>
        public static string ScreenBeforeCleanHtmlColor = "#f8e73e";
        /// <summary>
        /// Static fields initialise in textual order. This line must stay below
        /// ScreenBeforeCleanHtmlColor, or it would read that string while it is still null.
        /// </summary>
        public static Color OverlayPart2AndNeedLicense = ColorTranslator.FromHtml(ScreenBeforeCleanHtmlColor);
        public static Color FlatAppearanceMouseOverBackColor = Color.FromArgb(255, 76, 76);
        public static Color PopAboutTextColor = Color.FromArgb(124, 130, 161);
        public static Color LabelDisabledTextColor = Color.FromArgb(151, 159, 170);

        public static class List
        {
            public static Color BackgroundColor = Color.Transparent;
            public static Color HeaderColor = Color.FromArgb(40, 240, 240, 240);
            public static Color HeaderClickedColor = Color.Gray;
            public static Color BorderColor = Color.FromArgb(120, 240, 240, 240);
            public static Color ItemColor = Color.White;
            public static Color GridColor = Color.FromArgb(120, 240, 240, 240);
            public static Color SelectionColor = Color.FromArgb(101, 105, 126);
            public static Color SelectedTextColor = Color.White;
            public static Color AsteriksColor = Color.Orange;

            /// <summary>
            /// This copies GridColor's value at initialisation and must stay below GridColor.
            /// Declared earlier, it would read default(Color) instead of the grid colour;
            /// LighterBorderColor depends on BorderColor in the same way.
            /// </summary>
            public static Color ColorGridColorHorizontal = GridColor;
            public static Color LighterHeaderColor = Color.FromArgb(89, 89, 89);
            public static Color LighterGridColor = Color.FromArgb(63, 63, 63);
            public static Color LighterHeaderTextColor = Color.White;
            public static Color BlackTextColor = Color.Black;
            public static Color LighterBorderColor = BorderColor;
            public static Color LighterItemColor = Color.FromArgb(155, 160, 168);
            /// <summary>
            /// Kept as a float, the type GDI+ pen widths use.
            /// </summary>
            public static float GridLineWidth = 4;
        }

        public static class ScrollBar
        {
            /// <summary>
            /// This FromArgb overload keeps White's red, green and blue and replaces only alpha.
            /// With 140, 40 and 80, the border is the most opaque, the channel the faintest and the
            /// thumb in between.
            /// </summary>
            public static Color BorderColor = Color.FromArgb(140, Color.White);
            public static Color ChannelColor = Color.FromArgb(40, Color.White);
            public static Color ThumbColor = Color.FromArgb(80, Color.Gainsboro);
        }

        /// <summary>
        /// All five Color fields are White, so a caller picking one by status gets the same colour;
        /// only the brush differs.
        /// </summary>
        public static class LabelCtpColor
        {
            public static Color ColorNeutral = Color.White;
            public static Color ColorGreen = Color.White;
            public static Color ColorOrange = Color.White;
            public static Color ColorOrangeDark = Color.White;
            public static Color ColorRed = Color.White;
            /// <summary>
            /// A single SolidBrush shared by every reader, created once when this class is
            /// initialised, in the same 248, 231, 62 yellow as the overlay colours.
            /// </summary>
            public static Brush ColorRedCryptedText= new SolidBrush(Color.FromArgb(248, 231, 62));
        }

        /// <summary>
        /// Most cell states use the same 240 grey and differ only in alpha: weekend 20; background,
        /// weekdays, header and footer 40; day 60; focus 80; selected 120. A more active state is
        /// therefore more opaque.
        /// </summary>
        public static class Calendar
        {
            public static Color BorderColor = Color.FromArgb(100, 240, 240, 240);
            public static Color TodayColor = Color.White;
            
            public static bool ShowToday = false;
            public static bool ShowWeekdays = true;
            public static int FirstDayOfWeek = 2;

            public static Color BackgroundColor = Color.FromArgb(40, 240, 240, 240);
            
            public static Color DayBackgroundColor = Color.FromArgb(60, 240, 240, 240);
            public static Color DayBorderColor = Color.Black;
            /// <summary>
            /// These GlobalTextColor copies, and the ones further down, take its value at the
            /// moment Calendar is initialised.
            /// </summary>
            public static Color DayDateColor = GlobalTextColor;
            public static Color DayTextColor = GlobalTextColor;
            
            public static Color DisabledBackColor = Color.Gainsboro;
            public static Color DisabledDateColor = GlobalTextColor;
            public static Color DisabledTextColor = Color.LightGray;
            
            public static Color FocusBackColor = Color.FromArgb(80, 240, 240, 240);
            public static Color FocusBorderColor = Color.FromArgb(120, 240, 240, 240);
            public static Color FocusDateColor = Color.White;
            public static Color FocusTextColor = Color.White;

            public static Color SelectedBackColor = Color.FromArgb(120, 240, 240, 240);
            public static Color SelectedBorderColor = Color.FromArgb(120, 240, 240, 240);
            public static Color SelectedDateColor = GlobalTextColor;
            public static Color SelectedTextColor = GlobalTextColor;

            public static Color TrailingBackColor = Color.White;
            public static Color TrailingDateColor = Color.LightGray;
            public static Color TrailingTextColor = Color.LightGray;

            public static Color WeekendBackColor = Color.FromArgb(20, 240, 240, 240);
            public static Color WeekendDateColor = Color.LightGray;
            public static Color WeekendTextColor = Color.LightGray;
            
            public static Color WeekdaysColor = Color.FromArgb(40, 240, 240, 240);
            public static Color WeekdaysBorderColor = Color.FromArgb(20, 240, 240, 240);
            public static Color WeekdaysTextColor = GlobalTextColor;

            public static Color WeeknumbersBackColor = Color.FromArgb(40, 240, 240, 240);
            public static Color WeeknumbersBorderColor = Color.White;
            public static Color WeeknumbersTextColor = Color.Silver;

            public static Color FooterBackColor = Color.FromArgb(40, 240, 240, 240);
            public static Color FooterTextColor = GlobalTextColor;
      
            public static Color HeaderBackColor = Color.FromArgb(40, 240, 240, 240);
            public static Color HeaderTextColor = GlobalTextColor;            
        }

        /// <summary>
        /// Only the disabled entries differ from White. DisabledTextColor is White at alpha 80,
        /// about 31%; DisabledTextColorOrangeButton is an opaque grey-blue.
        /// </summary>
        public static class Button
        {
            public static Color TextColor = Color.White;
            public static Color DarkTextColor = Color.White;
            public static Color ScanTextColor = Color.White;
            public static Color CleanTextColor = Color.White;
            public static Color PressedTextColor = Color.White;
            public static Color DisabledTextColor = Color.FromArgb(80, Color.White);
            public static Color HoverTextColor = Color.White;
            public static Color DisabledTextColorOrangeButton = Color.FromArgb(101, 110, 121);
            
        }

        public static class CheckBox
        {
            public static Color NormalColor = GlobalTextColor;
            /// <summary>
            /// AlternateColor is an opaque muted grey-blue, while NormalColor copies
            /// GlobalTextColor at initialisation.
            /// </summary>
            public static Color AlternateColor = Color.FromArgb(158, 163, 183);
        }

        public static class ComboBox
        {
            public static Color BorderColor = Color.White;
        }

        /// <summary>
        /// Over the same 240 grey, hover at 100 is more opaque than press at 80, which in turn is
        /// more opaque than checked at 60. The border is strongest at 120.
        /// </summary>
        public static class RadioButton
        {
            public static Color BackColor = Color.Transparent;
            public static Color BorderColor = Color.FromArgb(120, 240, 240, 240);
            public static Color CheckedBackColor = Color.FromArgb(60, 240, 240, 240);
            public static Color MouseDownBackColor = Color.FromArgb(80, 240, 240, 240);
            public static Color MouseOverBackColor = Color.FromArgb(100, 240, 240, 240);
        }

        /// <summary>
        /// The resting BackColor is near-black 4, 4, 4 at alpha 40, a faint darkening. Press and
        /// hover switch to the light 240 grey at 40 and 80.
        /// </summary>
        public static class SanboxAddButton {
            public static Color BackColor = Color.FromArgb(40, 4, 4, 4);
            public static Color BorderColor = Color.FromArgb(80, 240, 240, 240);
            public static Color MouseDownBackColor = Color.FromArgb(40, 240, 240, 240);
            public static Color MouseOverBackColor = Color.FromArgb(80, 240, 240, 240);
        }

        /// <summary>
        /// TextColor and HighlightColor both copy GlobalTextColor, so they start out identical.
        /// </summary>
        public static class CustomFields
        {
            public static Color TextColor = GlobalTextColor;
            public static Color BackColor = Color.Transparent;
            public static Color HighlightColor = GlobalTextColor;
        }

        public static class DimForm
        {
            public static Color DimColor = Color.Black;
        }

        public static class ProgressBar
        {
            /// <summary>
            /// Color.Empty differs from Transparent: its IsEmpty is true, so code can tell an unset
            /// colour apart from a chosen one.
            /// </summary>
            public static Color BorderColor = Color.Empty;
            public static Color BackColor = Color.FromArgb(25, 26, 37);
            public static Color ProgressColor = Color.White;
        }

        /// <summary>
        /// Both banner colours are fully opaque, using the three-argument FromArgb.
        /// </summary>
        public static class Banner
        {
            public static Color SuccessColor = Color.FromArgb(19, 154, 35);
            public static Color FailedColor = Color.FromArgb(217, 203, 40);
        }
        /// <summary>
        /// Both text box colours are White and are not tied to GlobalTextColor, so reassigning that
        /// field does not change them.
        /// </summary>
        public static class TextBox
        {
            public static Color TextColor = Color.White;
            public static Color LightTextColor = Color.White;
        }
    }
}
