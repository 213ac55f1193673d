/*
 * Provides theme sizes and colors for the UI, all driven by one shared font scale. FontSizes keeps
 * a single static factor, baseFontSize, starting at 1; SetScale replaces it, and each ScaledSizeN
 * getter multiplies it by N at the moment it is read. ThemeStyles maps named uses such as header
 * or folder text to those getters, builds colors from UIConstants RGB components, and returns
 * fixed margins and flex widths. Nothing is cached, so values read before SetScale use the old
 * factor, and controls built earlier keep their earlier sizes.
 */
using syrinex.ui.helper;

namespace syrinex.ui.style
{
    /// <summary>
    /// Every member is a getter computed on each read. Font sizes therefore track the current
    /// FontSizes scale, and each color getter builds a new Color from three UIConstants components.
    /// </summary>
    public static class ThemeStyles
    {
        /// <summary>
        /// font-size NaviText
        /// </summary>
        public static double NaviTextFontSize
        {
            get
            {
                return FontSizes.ScaledSize10;
            }
        }

        /// <summary>
        /// font-size FolderName
        /// </summary>
        public static double FolderNameFontSize
        {
            get
            {
                return FontSizes.ScaledSize18;
            }
        }

        /// <summary>
        /// font-size AuxFileName
        /// </summary>
        public static double AuxFileNameFontSize
        {
            get
            {
                return FontSizes.ScaledSize16;
            }
        }

        public static Xamarin.Forms.Color HeaderTextColor
        {
            get
            {
                return Xamarin.Forms.Color.FromRgb(UIConstants.HEADER_TEXT_COLOR_R, UIConstants.HEADER_TEXT_COLOR_G, UIConstants.HEADER_TEXT_COLOR_B);
            }
        }

        public static Xamarin.Forms.Color RowTextColor
        {
            get
            {
                return Xamarin.Forms.Color.FromRgb(UIConstants.ROW_TEXT_COLOR_R, UIConstants.ROW_TEXT_COLOR_G, UIConstants.ROW_TEXT_COLOR_B);
            }
        }

        public static Xamarin.Forms.Color SyncTextColor
        {
            get
            {
                return Xamarin.Forms.Color.FromRgb(UIConstants.SYNC_TEXT_COLOR_R, UIConstants.SYNC_TEXT_COLOR_G, UIConstants.SYNC_TEXT_COLOR_B);
            }
        }

        public static Xamarin.Forms.Color SyncProgressColor
        {
            get
            {
                return Xamarin.Forms.Color.FromRgb(UIConstants.SYNC_TEXT_PROGRESS_COLOR_R, UIConstants.SYNC_TEXT_PROGRESS_COLOR_G, UIConstants.SYNC_TEXT_PROGRESS_COLOR_B);
            }
        }

        public static Xamarin.Forms.Color SelectionTextColor
        {
            get
            {
                return Xamarin.Forms.Color.FromRgb(UIConstants.SELECTED_ROW_TEXT_COLOR_R, UIConstants.SELECTED_ROW_TEXT_COLOR_G, UIConstants.SELECTED_ROW_TEXT_COLOR_B);
            }
        }

        /// <summary>
        /// font-size Header
        /// </summary>
        public static double HeaderFontSize
        {
            get
            {
                // Header at 14 and data at 12 keep a fixed 7:6 ratio whatever the scale.
                return FontSizes.ScaledSize14;
            }
        }

        /// <summary>
        /// font-size Data
        /// </summary>
        public static double DataFontSize
        { 
            get
            {
                return FontSizes.ScaledSize12;
            }
        }

        /// <summary>
        /// Fixed styling for audio frames: no shadow, a light sky blue border and a 5-unit margin.
        /// </summary>
        public static bool AudioFrameShadow
        {
            get
            {
                return false;
            }
        }

        public static Xamarin.Forms.Color AudioFrameBorderColor
        {
            get
            {
                return Xamarin.Forms.Color.LightSkyBlue;
            }
        }

        public static double AudioFrameMargin
        {
            get
            {
                return 5d;
            }
        }

        /// <summary>
        /// A relative FlexBasis: 0.1 sets the item's base size to 10 percent of the flex container
        /// along its main axis.
        /// </summary>
        public static Xamarin.Forms.FlexBasis ImageWidthPercent
        {
            get
            {
                return new Xamarin.Forms.FlexBasis(0.1F, true);
            }
        }

        /// <summary>
        /// A relative basis of 71 percent; together with the image's 10 percent these two take 81
        /// percent of the main axis.
        /// </summary>
        public static Xamarin.Forms.FlexBasis SliderWidthPercent
        {
            get
            {
                return new Xamarin.Forms.FlexBasis(0.71F, true);
            }
        }
    }

    public static class FontSizes
    {
        /// <summary>
        /// Shared by every ScaledSizeN getter and by ApplyScale. The default of 1 makes ScaledSizeN
        /// equal N until SetScale runs.
        /// </summary>
        private static double baseFontSize = 1d;

        /// <summary>
        /// Sets the factor to height divided by fontSize. Example: SetScale(20, 16) gives 1.25, so
        /// ScaledSize16 becomes 20 and ScaledSize10 becomes 12.5. A fontSize of 0 yields infinity
        /// in double arithmetic, or NaN when height is also 0, and every scaled size inherits that
        /// value.
        /// </summary>
        internal static void SetScale(double height, double fontSize)
        {
            baseFontSize = height / fontSize;
        }

        /// <summary>
        /// Scales an arbitrary value by the same factor, so ApplyScale(16) equals ScaledSize16.
        /// </summary>
        internal static double ApplyScale(double height)
        {
            return baseFontSize * height;
        }

        /// <summary>
        /// The ScaledSize getters cover N from 2 through 40, each returning baseFontSize times N; a
        /// size outside that range needs ApplyScale.
        /// </summary>
        public static double ScaledSize2
        {
            get { return baseFontSize * 2d; }
        }

        public static double ScaledSize3
        {
            get { return baseFontSize * 3d; }
        }

        public static double ScaledSize4
        {
            get { return baseFontSize * 4d; }
        }

        public static double ScaledSize5
        {
            get { return baseFontSize * 5d; }
        }

        public static double ScaledSize6
        {
            get { return baseFontSize * 6d; }
        }

        public static double ScaledSize7
        {
            get { return baseFontSize * 7d; }
        }

        public static double ScaledSize8
        {
            get { return baseFontSize * 8d; }
        }

        public static double ScaledSize9
        {
            get { return baseFontSize * 9d; }
        }

        public static double ScaledSize10
        {
            get { return baseFontSize * 10d; }
        }

        public static double ScaledSize11
        {
            get { return baseFontSize * 11d; }
        }
        public static double ScaledSize12
        {
            get { return baseFontSize * 12d; }
        }
        public static double ScaledSize13
        {
            get { return baseFontSize * 13d; }
        }
        public static double ScaledSize14
        {
            get { return baseFontSize * 14d; }
        }
        public static double ScaledSize15
        {
            get { return baseFontSize * 15d; }
        }
        public static double ScaledSize16
        {
            get { return baseFontSize * 16d; }
        }
        public static double ScaledSize17
        {
            get { return baseFontSize * 17d; }
        }
        /// <summary>
        /// ThirdLicensePage uses this size for license titles: 18 at the default scale, 22.5 after
        /// SetScale(20, 16).
        /// </summary>
        public static double ScaledSize18
        {
            get { return baseFontSize * 18d; }
        }
        public static double ScaledSize19
        {
            get { return baseFontSize * 19d; }
        }
        public static double ScaledSize20
        {
            get { return baseFontSize * 20d; }
        }
        public static double ScaledSize21
        {
            get { return baseFontSize * 21d; }
        }
        public static double ScaledSize22
        {
            get { return baseFontSize * 22d; }
        }
        public static double ScaledSize23
        {
            get { return baseFontSize * 23d; }
        }
        public static double ScaledSize24
        {
            get { return baseFontSize * 24d; }
        }
        public static double ScaledSize25
        {
            get { return baseFontSize * 25d; }
        }
        public static double ScaledSize26
        {
            get { return baseFontSize * 26d; }
        }
        public static double ScaledSize27
        {
            get { return baseFontSize * 27d; }
        }
        public static double ScaledSize28
        {
            get { return baseFontSize * 28d; }
        }
        public static double ScaledSize29
        {
            get { return baseFontSize * 29d; }
        }
        /// <summary>
        /// DefaultStyles.LargeFontSize reads this, so the large font follows the same scale.
        /// </summary>
        public static double ScaledSize30
        {
            get { return baseFontSize * 30d; }
        }
        public static double ScaledSize31
        {
            get { return baseFontSize * 31d; }
        }
        public static double ScaledSize32
        {
            get { return baseFontSize * 32d; }
        }
        public static double ScaledSize33
        {
            get { return baseFontSize * 33d; }
        }
        public static double ScaledSize34
        {
            get { return baseFontSize * 34d; }
        }
        public static double ScaledSize35
        {
            get { return baseFontSize * 35d; }
        }
        public static double ScaledSize36
        {
            get { return baseFontSize * 36d; }
        }
        public static double ScaledSize37
        {
            get { return baseFontSize * 37d; }
        }
        public static double ScaledSize38
        {
            get { return baseFontSize * 38d; }
        }
        public static double ScaledSize39
        {
            get { return baseFontSize * 39d; }
        }
        /// <summary>
        /// Largest fixed step: 40 at the default scale, 50 after SetScale(20, 16).
        /// </summary>
        public static double ScaledSize40
        {
            get { return baseFontSize * 40d; }
        }
    }
}
