/*
 * Holds tunable UI values as mutable static fields, mostly colours split into separate red, green
 * and blue integers, each between 0 and 255 here, plus a few texts. Because the fields are not
 * readonly, other code can change them at run time, and Reinitialize runs the type initializer
 * again so every field returns to the value written here.
 */
using System;
namespace syrinex.ui.helper
{
    public class UIConstants
    {
        /// <summary>
        /// Looks up the non-public static parameterless constructor, the type initializer holding
        /// the field initializers below, and invokes it with no target and no arguments, which
        /// assigns each initialized static field anew.
        /// </summary>
        public static void Reinitialize()
        {
            Type t = typeof(UIConstants);
            var ngu = t.GetConstructor(
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
                null,
                Type.EmptyTypes, null);

            ngu.Invoke(null, null);
        }

        /// <summary>
        /// Public and empty; every member is static, so an instance carries no state of its own.
        /// </summary>
        public UIConstants()
        {
        }
        
        /// <summary>
        /// The menu top and side share the same triple here but are separate fields, so either can
        /// be changed without the other.
        /// </summary>
        public static int MENU_TOP_R = 59;
        public static int MENU_TOP_G = 83;
        public static int MENU_TOP_B = 132;
        public static int MENU_SIDE_R = 59;
        public static int MENU_SIDE_G = 83;
        public static int MENU_SIDE_B = 132;

        public static int MENU_HOVER_BACKGROUND_R = 157;
        public static int MENU_HOVER_BACKGROUND_G = 188;
        public static int MENU_HOVER_BACKGROUND_B = 252;




        public static int MENU_WIDTH_OPEN = 170;
        public static int MENU_WIDTH_CLOSED = 50;

        /// <summary>
        /// Application and tooltip backgrounds are white and tooltip text black with these values;
        /// a colour change needs all three channel fields.
        /// </summary>
        public static int APP_BACKGROUND_R = 255;
        public static int APP_BACKGROUND_G = 255;
        public static int APP_BACKGROUND_B = 255;

        public static int TOOLTIP_BACKGROUND_R = 255;
        public static int TOOLTIP_BACKGROUND_G = 255;
        public static int TOOLTIP_BACKGROUND_B = 255;
        public static int TOOLTIP_TEXT_COLOR_R = 0;
        public static int TOOLTIP_TEXT_COLOR_G = 0;
        public static int TOOLTIP_TEXT_COLOR_B = 0;

        public static double TOOLTIP_OPACITY = 1;
        public static String TOOLTIP_FONT_FAMILY = null;

        public static int SELECTED_FILE_BACKGROUND_COLOR_R = 202;
        public static int SELECTED_FILE_BACKGROUND_COLOR_G = 225;
        public static int SELECTED_FILE_BACKGROUND_COLOR_B = 255;

        public static int HEADER_TEXT_COLOR_R = 0;
        public static int HEADER_TEXT_COLOR_G = 0;
        public static int HEADER_TEXT_COLOR_B = 0;
        public static int ROW_TEXT_COLOR_R = 0;
        public static int ROW_TEXT_COLOR_G = 0;
        public static int ROW_TEXT_COLOR_B = 0;
        public static int SYNC_TEXT_COLOR_R = 255;
        public static int SYNC_TEXT_COLOR_G = 0;
        public static int SYNC_TEXT_COLOR_B = 0;

        public static int SYNC_TEXT_PROGRESS_COLOR_R = 144;
        public static int SYNC_TEXT_PROGRESS_COLOR_G = 144;
        public static int SYNC_TEXT_PROGRESS_COLOR_B = 145;

        public static int SELECTED_ROW_TEXT_COLOR_R = 255;
        public static int SELECTED_ROW_TEXT_COLOR_G = 255;
        public static int SELECTED_ROW_TEXT_COLOR_B = 255;
        /// <summary>
        /// Selected rows show white text on a blue background, the reverse of the black row text
        /// above.
        /// </summary>
        public static int SELECTED_ROW_BACKGROUND_COLOR_R = 35;
        public static int SELECTED_ROW_BACKGROUND_COLOR_G = 137;
        public static int SELECTED_ROW_BACKGROUND_COLOR_B = 239;

        public static int FAKEBUTTON_HOVER_BACKGROUND_R = 212;
        public static int FAKEBUTTON_HOVER_BACKGROUND_G = 234;
        public static int FAKEBUTTON_HOVER_BACKGROUND_B = 255;

        public static int LICENSE_TEXT_COLOR_R = 0;
        public static int LICENSE_TEXT_COLOR_G = 0;
        public static int LICENSE_TEXT_COLOR_B = 0;

        public static int ACTIVATE_TEXT_COLOR_R = 0;
        public static int ACTIVATE_TEXT_COLOR_G = 0;
        public static int ACTIVATE_TEXT_COLOR_B = 0;

        public static int ACTIVATE_ERROR_TEXT_COLOR_R = 255;
        public static int ACTIVATE_ERROR_TEXT_COLOR_G = 0;
        public static int ACTIVATE_ERROR_TEXT_COLOR_B = 0;

        public static int SELECTED_IMAGE_COLOR_R = 255;
        public static int SELECTED_IMAGE_COLOR_G = 0;
        public static int SELECTED_IMAGE_COLOR_B = 0;

        public static int WEBVIEW_TEXT_COLOR_R = 0;
        public static int WEBVIEW_TEXT_COLOR_G = 0;
        public static int WEBVIEW_TEXT_COLOR_B = 0;

        public static int WEBVIEW_LINK_TEXT_COLOR_R = 0;
        public static int WEBVIEW_LINK_TEXT_COLOR_G = 0;
        public static int WEBVIEW_LINK_TEXT_COLOR_B = 255;

        public static int WEBVIEW_MESSAGE_BACKGROUND_R = 235;
        public static int WEBVIEW_MESSAGE_BACKGROUND_G = 244;
        public static int WEBVIEW_MESSAGE_BACKGROUND_B = 252;



        /// <summary>
        /// Declared in R, B, G order; all three are 255 here, so uses must go by field name rather
        /// than position.
        /// </summary>
        public static int MESSAGE_ADDITIONAL_TEXTCOLOR_R = 255;
        public static int MESSAGE_ADDITIONAL_TEXTCOLOR_B = 255;
        public static int MESSAGE_ADDITIONAL_TEXTCOLOR_G = 255;

        /// <summary>
        /// Texts of the file list's sync column and the file page's title; PAUSED_SHORT and FILES are not in the
        /// tree, so they are placeholder keys.
        /// </summary>
        public const String DOTDOTDOT = "...";
        /// <summary>
        /// Constants are fixed when code using them is built, so they cannot change at run time and
        /// Reinitialize leaves them as they are.
        /// </summary>
        public const String PERCENT = "%";
        public const String PAUSED_SHORT = "PAUSED_SHORT";
        public const String FILES = "FILES";
    }
}
