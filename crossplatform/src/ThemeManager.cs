/*
 * Keeps the active theme and copies its values onto the app's Xamarin.Forms views and the static
 * UIConstants. SetSettings stores a ThemeLoader, rewrites UIConstants from fixed single keys and
 * refreshes the current SyncStatePage. WatchFile runs as an endless polling loop and, when the
 * theme file's write time changes, builds a fresh ThemeLoader and hands it to SetSettings on the
 * UI thread. ApplyToFields and ApplyToElement pass views to per-control methods. Each of those
 * turns the control's ClassId into a list of progressively shorter dotted keys and sets only the
 * properties the theme returns a value for.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using syrinex.platform;
using syrinex.ui.helper;
using Xamarin.Forms;

/// <summary>
/// Used through the static Instance. The shared _settings field is written on the UI thread by
/// SetSettings and read from the WatchFile polling thread.
/// </summary>
internal class ThemeManager {
    /// <summary>
    /// Null until SetSettings is first called. WatchFile waits for this, and ApplyToFields and
    /// ApplyToElement return early while it is null.
    /// </summary>
    private ThemeLoader _settings;

    /// <summary>
    /// The order matters: the field is assigned first, because UpdateUIConstants reads _settings,
    /// and the page is refreshed last so it sees the new constants.
    /// </summary>
    internal void SetSettings(ThemeLoader a) {
        _settings = a;
        UpdateUIConstants();
        // The null-conditional means nothing is refreshed when no SyncStatePage is current.
        SyncStatePage.Current?.Refresh();
    }

    /// <summary>
    /// Compares the label of the active settings to the argument with an ordinal, case-sensitive
    /// comparison. It reads _settings.Settings with no null check, so it needs SetSettings to have
    /// run first.
    /// </summary>
    internal bool HasFileName(string a) {
        return _settings.Settings.Label.Equals(a, StringComparison.Ordinal);
    }

    /// <summary>
    /// Blocks forever and never returns, so it must be started on its own thread. It polls once a
    /// second and reloads the theme when the backing file's write time changes.
    /// </summary>
    internal void WatchFile()
    {
        // Waits in one-second steps until SetSettings has supplied the first ThemeLoader, because
        // the snapshot below needs _settings.Settings.
        do {
            Thread.Sleep(1000);
        } while (_settings == null);
        // Baseline for change detection: the LabeledFlag in use and its file time, compared
        // against on each tick.
        var dynamicFile = _settings.Settings;
        var dynamicFileLastModified = GetLastModifiedTicks(dynamicFile);
        while (true) {
            Thread.Sleep(1000);
            var newDynamicFile = _settings.Settings;
            var newDynamicFileLastModified = GetLastModifiedTicks(newDynamicFile);
            // When the label or the IsSelected flag differs from the baseline, a different theme
            // was set through SetSettings. The new one becomes the baseline without reloading, so
            // the switch alone does not cause a second reload.
            if ((newDynamicFile.IsSelected != dynamicFile.IsSelected) ||
                (string.CompareOrdinal(newDynamicFile.Label,dynamicFile.Label) != 0))
            {
                dynamicFile = newDynamicFile;
                dynamicFileLastModified = newDynamicFileLastModified;
                continue;
            }
            // Same theme, different time: the file was written since the last tick. Any difference
            // counts, including a move to or from the -1 error value. For example, ticks 100 then
            // 250 triggers one reload, and then 250 is the new baseline.
            if (newDynamicFileLastModified != dynamicFileLastModified) {
                dynamicFileLastModified = newDynamicFileLastModified;
                // Builds a new ThemeLoader from the same label and flag so the changed file is
                // loaded again, rather than reusing the existing instance.
                var dynamicFileCopy = new ThemeLoader(newDynamicFile.Label, newDynamicFile.IsSelected);
                // SetSettings touches UIConstants and a page, so it is queued onto the main
                // thread. This loop keeps polling without waiting for that call to run.
                Device.BeginInvokeOnMainThread(() => SetSettings(dynamicFileCopy));
            }
        }
    }

    /// <summary>
    /// Gives the change-detection stamp for a theme: 0 when IsSelected is set, -1 when the lookup
    /// throws, and otherwise the UTC last-write ticks of a path under LocalAppDataFolder built from
    /// two Module values around the label.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private long GetLastModifiedTicks(LabeledFlag a) {
        try {
            // With IsSelected set the stamp is always 0, so WatchFile never sees a time change and
            // never reloads that theme.
            if (a.IsSelected)
                return 0;
            // File.GetLastWriteTimeUtc does not throw for a missing file; it returns a fixed value
            // in the year 1601. So a file that later appears still shows up as a change.
            return File.GetLastWriteTimeUtc(Path.Combine(PlatformSupport.LocalAppDataFolder,
                Module.ae<string>(990046236),
                a.Label, Module.q<string>(-438608463)))
                .Ticks;
        }
        catch (Exception) {
            // Any exception, such as an invalid character in the label, maps to -1 instead of
            // ending the polling thread.
            return -1;
        }
    }

    /// <summary>
    /// Returns the stored loader as is, which is null before the first SetSettings.
    /// </summary>
    internal ThemeLoader GetSettings() {
        return _settings;
    }

    /// <summary>
    /// Created when the type initializes, so Instance is never null. The setter is private and is
    /// not reassigned here.
    /// </summary>
    internal static ThemeManager Instance { get; private set; } = new ThemeManager();


    /// <summary>
    /// Splits a dotted key at '.' and returns every leading prefix, longest first, joined with the
    /// string from Module.ae. For "A.B.C", with that string written as s, the result is ["AsBsC",
    /// "AsB", "A"]. The array always has one entry per part, and a key with no dot gives a
    /// one-entry array.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private string[] ExpandKey(string a) {
        var parts = a.Split('.');
        var result = new string[parts.Length];
        for (var i = 0; i < parts.Length; i++)
            result[i] = String.Join(Module.ae<string>(1972418928), parts, 0, parts.Length - i);
        return result;
    }

    /// <summary>
    /// Copies theme values into the static UIConstants. Each lookup passes a single fixed key with
    /// no ExpandKey fallback, and any key that gives no value leaves the constant as it was after
    /// Reinitialize.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateUIConstants()
    {
        // Runs before the overrides, so every value below is written on top of what Reinitialize
        // leaves behind.
        UIConstants.Reinitialize();

        var newColor = _settings.GetBackgroundColor(new[] { Module.z<string>(1370681014) });
        if (newColor != null) {
            // Color channels are doubles from 0 to 1, while the constants hold 0–255 integers. The
            // cast truncates, so 0.5 gives 127 (127.5 rounded down) and 1.0 gives 255.
            UIConstants.MENU_TOP_R = (int)(255 * newColor.Value.R);
            UIConstants.MENU_TOP_G = (int)(255 * newColor.Value.G);
            UIConstants.MENU_TOP_B = (int)(255 * newColor.Value.B);
        }

        var newColor2 = _settings.GetBackgroundColor(new[] { Module.z<string>(-1069750283) });
        if (newColor2 != null) {
            UIConstants.MENU_SIDE_R = (int)(255 * newColor2.Value.R);
            UIConstants.MENU_SIDE_G = (int)(255 * newColor2.Value.G);
            UIConstants.MENU_SIDE_B = (int)(255 * newColor2.Value.B);
        }

        var newColor3 = _settings.GetBackgroundColor(new[] { Module.z<string>(2053426417) });
        if (newColor3 != null) {
            UIConstants.MENU_HOVER_BACKGROUND_R = (int)(255 * newColor3.Value.R);
            UIConstants.MENU_HOVER_BACKGROUND_G = (int)(255 * newColor3.Value.G);
            UIConstants.MENU_HOVER_BACKGROUND_B = (int)(255 * newColor3.Value.B);
        }

        // App background uses the same scaling. The variable numbering does not follow the order
        // of the steps; only the key passed in sets which constant is written.
        var newColor12 = _settings.GetBackgroundColor(new[] { Module.q<string>(846141220) });
        if (newColor12 != null) {
            UIConstants.APP_BACKGROUND_R = (int)(255 * newColor12.Value.R);
            UIConstants.APP_BACKGROUND_G = (int)(255 * newColor12.Value.G);
            UIConstants.APP_BACKGROUND_B = (int)(255 * newColor12.Value.B);
        }

        // Menu widths come from GetMinWidth and are stored as they are, with no scaling.
        var newInteger1 = _settings.GetMinWidth(new[] { Module.ac<string>(172354654) });
        if (newInteger1 != null) {
            UIConstants.MENU_WIDTH_OPEN = newInteger1.Value;
        }

        var newInteger2 = _settings.GetMinWidth(new[] { Module.ac<string>(2089303754) });
        if (newInteger2 != null) {
            UIConstants.MENU_WIDTH_CLOSED = newInteger2.Value;
        }

        var newColor4 = _settings.GetBackgroundColor(new[] { Module.ad<string>(1068949109) });
        if (newColor4 != null) {
            UIConstants.TOOLTIP_BACKGROUND_R = (int)(255 * newColor4.Value.R);
            UIConstants.TOOLTIP_BACKGROUND_G = (int)(255 * newColor4.Value.G);
            UIConstants.TOOLTIP_BACKGROUND_B = (int)(255 * newColor4.Value.B);
        }

        var newColor5 = _settings.GetTextColor(new[] { Module.q<string>(-228330735) });

        if (newColor5 != null) {
            UIConstants.TOOLTIP_TEXT_COLOR_R = (int)(255 * newColor5.Value.R);
            UIConstants.TOOLTIP_TEXT_COLOR_G = (int)(255 * newColor5.Value.G);
            UIConstants.TOOLTIP_TEXT_COLOR_B = (int)(255 * newColor5.Value.B);
        }

        // Unlike the per-view methods, which skip only null, an empty family name is also skipped
        // here.
        var newString = _settings.GetFontFamily(new[] { Module.ab<string>(2010699914) });
        if (!(string.IsNullOrEmpty(newString))) {
            UIConstants.TOOLTIP_FONT_FAMILY = newString;
        }

        // Tooltip opacity is copied without clamping or scaling.
        var newOpacity = _settings.GetOpacity(new[] { Module.aa<string>(869276379) });
        if (newOpacity != null) {
            UIConstants.TOOLTIP_OPACITY = newOpacity.Value;
        }

        var newColor9 = _settings.GetBackgroundColor(new[] { Module.ae<string>(-2125711251) });
        if (newColor9 != null) {
            UIConstants.SELECTED_FILE_BACKGROUND_COLOR_R = (int)(255 * newColor9.Value.R);
            UIConstants.SELECTED_FILE_BACKGROUND_COLOR_G = (int)(255 * newColor9.Value.G);
            UIConstants.SELECTED_FILE_BACKGROUND_COLOR_B = (int)(255 * newColor9.Value.B);
        }

        var newColor6 = _settings.GetTextColor(new[] { Module.q<string>(1184833306) });

        if (newColor6 != null) {
            UIConstants.HEADER_TEXT_COLOR_R = (int)(255 * newColor6.Value.R);
            UIConstants.HEADER_TEXT_COLOR_G = (int)(255 * newColor6.Value.G);
            UIConstants.HEADER_TEXT_COLOR_B = (int)(255 * newColor6.Value.B);
        }
        
        var newColor7 = _settings.GetTextColor(new[] { Module.aa<string>(257212366) });

        if (newColor7 != null) {
            UIConstants.ROW_TEXT_COLOR_R = (int)(255 * newColor7.Value.R);
            UIConstants.ROW_TEXT_COLOR_G = (int)(255 * newColor7.Value.G);
            UIConstants.ROW_TEXT_COLOR_B = (int)(255 * newColor7.Value.B);
        }
        
        var newColor10 = _settings.GetTextColor(new[] { Module.ad<string>(-1504799954) });
        if (newColor10 != null) {
            UIConstants.SYNC_TEXT_COLOR_R = (int)(255 * newColor10.Value.R);
            UIConstants.SYNC_TEXT_COLOR_G = (int)(255 * newColor10.Value.G);
            UIConstants.SYNC_TEXT_COLOR_B = (int)(255 * newColor10.Value.B);
        }

        var newColor11 = _settings.GetTextColor(new[] { Module.z<string>(-977694846) });
        if (newColor11 != null) {
            UIConstants.SYNC_TEXT_PROGRESS_COLOR_R = (int)(255 * newColor11.Value.R);
            UIConstants.SYNC_TEXT_PROGRESS_COLOR_G = (int)(255 * newColor11.Value.G);
            UIConstants.SYNC_TEXT_PROGRESS_COLOR_B = (int)(255 * newColor11.Value.B);
        }

        var newColor13 = _settings.GetBackgroundColor(new[] { Module.w<string>(1018915871) });
        if (newColor13 != null) {
            UIConstants.SELECTED_ROW_BACKGROUND_COLOR_R = (int)(255 * newColor13.Value.R);
            UIConstants.SELECTED_ROW_BACKGROUND_COLOR_G = (int)(255 * newColor13.Value.G);
            UIConstants.SELECTED_ROW_BACKGROUND_COLOR_B = (int)(255 * newColor13.Value.B);
        }

        var newColor14 = _settings.GetTextColor(new[] { Module.ad<string>(-1438993754) });
        if (newColor14 != null) {
            UIConstants.LICENSE_TEXT_COLOR_R = (int)(255 * newColor14.Value.R);
            UIConstants.LICENSE_TEXT_COLOR_G = (int)(255 * newColor14.Value.G);
            UIConstants.LICENSE_TEXT_COLOR_B = (int)(255 * newColor14.Value.B);
        }

        var newColor15 = _settings.GetTextColor(new[] { Module.v<string>(950307902) });
        if (newColor15 != null) {
            UIConstants.ACTIVATE_TEXT_COLOR_R = (int)(255 * newColor15.Value.R);
            UIConstants.ACTIVATE_TEXT_COLOR_G = (int)(255 * newColor15.Value.G);
            UIConstants.ACTIVATE_TEXT_COLOR_B = (int)(255 * newColor15.Value.B);
        }

        var newColor16 = _settings.GetTextColor(new[] { Module.v<string>(-330752602) });
        if (newColor16 != null) {
            UIConstants.ACTIVATE_ERROR_TEXT_COLOR_R = (int)(255 * newColor16.Value.R);
            UIConstants.ACTIVATE_ERROR_TEXT_COLOR_G = (int)(255 * newColor16.Value.G);
            UIConstants.ACTIVATE_ERROR_TEXT_COLOR_B = (int)(255 * newColor16.Value.B);
        }

        // The selected-image tint reads the theme's border color, not its text or background
        // color.
        var newColor17 = _settings.GetBorderColor(new[] { Module.q<string>(904536917) });
        if (newColor17 != null) {
            UIConstants.SELECTED_IMAGE_COLOR_R = (int)(255 * newColor17.Value.R);
            UIConstants.SELECTED_IMAGE_COLOR_G = (int)(255 * newColor17.Value.G);
            UIConstants.SELECTED_IMAGE_COLOR_B = (int)(255 * newColor17.Value.B);
        }

        var newColor18 = _settings.GetTextColor(new[] { Module.ae<string>(1247565904) });
        if (newColor18 != null) {
            UIConstants.WEBVIEW_TEXT_COLOR_R = (int)(255 * newColor18.Value.R);
            UIConstants.WEBVIEW_TEXT_COLOR_G = (int)(255 * newColor18.Value.G);
            UIConstants.WEBVIEW_TEXT_COLOR_B = (int)(255 * newColor18.Value.B);
        }

        var newColor19 = _settings.GetTextColor(new[] { Module.t<string>(-1318095694) });
        if (newColor19 != null) {
            UIConstants.WEBVIEW_LINK_TEXT_COLOR_R = (int)(255 * newColor19.Value.R);
            UIConstants.WEBVIEW_LINK_TEXT_COLOR_G = (int)(255 * newColor19.Value.G);
            UIConstants.WEBVIEW_LINK_TEXT_COLOR_B = (int)(255 * newColor19.Value.B);
        }

        var newColor20 = _settings.GetBackgroundColor(new[] { Module.v<string>(-1234324170) });
        if (newColor20 != null) {
            UIConstants.WEBVIEW_MESSAGE_BACKGROUND_R = (int)(255 * newColor20.Value.R);
            UIConstants.WEBVIEW_MESSAGE_BACKGROUND_G = (int)(255 * newColor20.Value.G);
            UIConstants.WEBVIEW_MESSAGE_BACKGROUND_B = (int)(255 * newColor20.Value.B);
        }

        var newColor21 = _settings.GetTextColor(new[] { Module.t<string>(-2118277420) });
        if (newColor21 != null) {
            UIConstants.MESSAGE_ADDITIONAL_TEXTCOLOR_R = (int)(255 * newColor21.Value.R);
            UIConstants.MESSAGE_ADDITIONAL_TEXTCOLOR_G = (int)(255 * newColor21.Value.G);
            UIConstants.MESSAGE_ADDITIONAL_TEXTCOLOR_B = (int)(255 * newColor21.Value.B);
        }
    }

    /// <summary>
    /// Themes each non-null non-public instance field of the object. GetFields with these flags
    /// returns non-public fields of the runtime type and inherited protected or internal ones, but
    /// not private fields of base classes.
    /// </summary>
    internal void ApplyToFields(object a)
    {
        if (_settings == null) return;
        var allFields = a.GetType().GetFields(BindingFlags.Instance|BindingFlags.NonPublic);
        foreach (var fieldInfo in allFields) {
            // Dispatch uses the field's declared type, not the stored object's type, so a field
            // declared as a base type such as View is matched only by the checks that type passes.
            var type = fieldInfo.FieldType;
            var view = fieldInfo.GetValue(a);
            // Fields that are still null, such as controls not yet created, are skipped.
            if (view == null) continue;

            ApplyToView(view, type);
        }
    }

    /// <summary>
    /// Unlike ApplyToFields, this dispatches on the element's runtime type, so subclasses get the
    /// handler for their base control.
    /// </summary>
    internal void ApplyToElement(VisualElement a)
    {
        if (_settings == null) return;
        var type = a.GetType();
        ApplyToView(a, type);
    }

    /// <summary>
    /// Every check is separate rather than else-if. A type that passes more than one check gets
    /// each matching handler in this order, and a type that passes none is left unchanged.
    /// </summary>
    private void ApplyToView(object view, Type type)
    {
        if (typeof(Label).IsAssignableFrom(type))
            ApplyToLabel((Label)view);
        if (typeof(Xamarin.Forms.Button).IsAssignableFrom(type))
            ApplyToButton((Xamarin.Forms.Button)view);
        if (typeof(Entry).IsAssignableFrom(type))
            ApplyToEntry((Entry)view);
        if (typeof(Switch).IsAssignableFrom(type))
            ApplyToSwitch((Switch)view);
        if (typeof(Picker).IsAssignableFrom(type))
            ApplyToPicker((Picker)view);
        if (typeof(Span).IsAssignableFrom(type))
            ApplyToSpan((Span)view);
        if (typeof(BoxView).IsAssignableFrom(type))
            ApplyToBoxView((BoxView)view);
        if (typeof(Editor).IsAssignableFrom(type))
            ApplyToEditor((Editor)view);
        if (typeof(Frame).IsAssignableFrom(type))
            ApplyToFrame((Frame)view);

        // Checked last, so for a type that also passes an earlier check these values are applied
        // after that handler's.
        if (typeof(EfficientControls.Switch).IsAssignableFrom(type))
            ApplyToEfficientSwitch((EfficientControls.Switch)view);
    }

    /// <summary>
    /// Builds the lookup keys from a prefix plus the label's ClassId and applies each theme value
    /// that is found. Properties with no value keep their current setting.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ApplyToLabel(Label view)
    {
        // A null ClassId concatenates as an empty string, so the lookup uses the prefix alone.
        var serverId = view.ClassId;
        // InputTransparent is what picks the disabled colors here; IsEnabled is not consulted.
        var disabled = view.InputTransparent;

        // For a ClassId "x.y", ExpandKey gives the full prefixed key, then one with the last
        // segment dropped, and so on. The array is ordered from most to least specific.
        var serverIdParts = ExpandKey(Module.z<string>(-1738111682) + serverId);

        // When disabled, the disabled text color is tried first and the normal one is used if it
        // gives null. When enabled, only the normal color is looked up.
        var textColor = (disabled ? _settings.GetDisabledTextColor(serverIdParts) : null) ?? _settings.GetTextColor(serverIdParts);
        if (textColor != null)
            view.TextColor = textColor.Value;

        var backgroundColor = (disabled ? _settings.GetDisabledBackgroundColor(serverIdParts) : null) ?? _settings.GetBackgroundColor(serverIdParts);
        if (backgroundColor != null)
            view.BackgroundColor = backgroundColor.Value;

        var size = _settings.GetFontSize(serverIdParts);
        if (size != null)
            view.FontSize = size.Value;

        var fontAttributes = _settings.GetFontAttributes(serverIdParts);
        if (fontAttributes != null)
            view.FontAttributes = fontAttributes.Value;

        var margin = _settings.GetMargin(serverIdParts);
        if (margin != null)
            view.Margin = margin.Value;

        var padding = _settings.GetPadding(serverIdParts);
        if (padding != null)
            view.Padding = padding.Value;

        var decoration = _settings.GetTextDecorations(serverIdParts);
        if (decoration != null)
            view.TextDecorations = decoration.Value;

        var spacing = _settings.GetCharacterSpacing(serverIdParts);
        if (spacing != null)
            view.CharacterSpacing = spacing.Value;

        var lineHeight = _settings.GetLineHeight(serverIdParts);
        if (lineHeight != null)
            view.LineHeight = lineHeight.Value;

        var horizontalTextAlignment = _settings.GetHorizontalTextAlignment(serverIdParts);
        if (horizontalTextAlignment != null)
            view.HorizontalTextAlignment = horizontalTextAlignment.Value;

        var verticalTextAlignment = _settings.GetVerticalTextAlignment(serverIdParts);
        if (verticalTextAlignment != null)
            view.VerticalTextAlignment = verticalTextAlignment.Value;

        // The font family is checked only for null, so an empty string from the theme is still
        // assigned.
        var fontFamily = _settings.GetFontFamily(serverIdParts);
        if (fontFamily != null)
            view.FontFamily = fontFamily;

        var minWidth = _settings.GetMinWidth(serverIdParts);
        if (minWidth != null)
            view.MinimumWidthRequest = minWidth.Value;

        var minHeight = _settings.GetMinHeight(serverIdParts);
        if (minHeight != null)
            view.MinimumHeightRequest = minHeight.Value;

        var lineBreakMode = _settings.GetLineBreakMode(serverIdParts);
        if (lineBreakMode != null)
            view.LineBreakMode = lineBreakMode.Value;

        var opacity = _settings.GetOpacity(serverIdParts);
        if (opacity != null)
            view.Opacity = opacity.Value;

        var verticalOptions = _settings.GetVerticalOptions(serverIdParts);
        if (verticalOptions != null)
            view.VerticalOptions = verticalOptions.Value;

        var horizontalOptions = _settings.GetHorizontalOptions(serverIdParts);
        if (horizontalOptions != null)
            view.HorizontalOptions = horizontalOptions.Value;
    }

    /// <summary>
    /// Same lookup and disabled fallback as the label path, with a different key prefix, plus the
    /// button-only corner radius, border color and border width.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ApplyToButton(Xamarin.Forms.Button view)
    {
        var serverId = view.ClassId;
        var disabled = view.InputTransparent;

        // The key prefix differs per control type, so a label and a button with the same ClassId
        // resolve different keys.
        var serverIdParts = ExpandKey(Module.ab<string>(-785523643) + serverId);

        var textColor = (disabled ? _settings.GetDisabledTextColor(serverIdParts) : null) ?? _settings.GetTextColor(serverIdParts);
        if (textColor != null)
            view.TextColor = textColor.Value;

        var backgroundColor = (disabled ? _settings.GetDisabledBackgroundColor(serverIdParts) : null) ?? _settings.GetBackgroundColor(serverIdParts);
        if (backgroundColor != null)
            view.BackgroundColor = backgroundColor.Value;

        var size = _settings.GetFontSize(serverIdParts);
        if (size != null)
            view.FontSize = size.Value;

        var fontAttributes = _settings.GetFontAttributes(serverIdParts);
        if (fontAttributes != null)
            view.FontAttributes = fontAttributes.Value;

        var margin = _settings.GetMargin(serverIdParts);
        if (margin != null)
            view.Margin = margin.Value;

        var padding = _settings.GetPadding(serverIdParts);
        if (padding != null)
            view.Padding = padding.Value;

        var fontFamily = _settings.GetFontFamily(serverIdParts);
        if (fontFamily != null)
            view.FontFamily = fontFamily;

        var minWidth = _settings.GetMinWidth(serverIdParts);
        if (minWidth != null)
            view.MinimumWidthRequest = minWidth.Value;

        var minHeight = _settings.GetMinHeight(serverIdParts);
        if (minHeight != null)
            view.MinimumHeightRequest = minHeight.Value;

        var opacity = _settings.GetOpacity(serverIdParts);
        if (opacity != null)
            view.Opacity = opacity.Value;

        var verticalOptions = _settings.GetVerticalOptions(serverIdParts);
        if (verticalOptions != null)
            view.VerticalOptions = verticalOptions.Value;

        var horizontalOptions = _settings.GetHorizontalOptions(serverIdParts);
        if (horizontalOptions != null)
            view.HorizontalOptions = horizontalOptions.Value;

        var cornerRadius = _settings.GetCornerRadius(serverIdParts);
        if (cornerRadius != null)
            view.CornerRadius = cornerRadius.Value;

        // Border color follows the same disabled-first fallback as the text and background colors.
        var borderColor = (disabled ? _settings.GetDisabledBorderColor(serverIdParts) : null) ?? _settings.GetBorderColor(serverIdParts);
        if (borderColor != null)
            view.BorderColor = borderColor.Value;

        var borderWidth = _settings.GetBorderWidth(serverIdParts);
        if (borderWidth != null)
            view.BorderWidth = borderWidth.Value;
    }

    /// <summary>
    /// Text-entry styling follows the label pattern; it has no padding or line settings but adds a
    /// placeholder color.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ApplyToEntry(Entry view)
    {
        var serverId = view.ClassId;
        var disabled = view.InputTransparent;

        var serverIdParts = ExpandKey(Module.aa<string>(-288690259) + serverId);

        var textColor = (disabled ? _settings.GetDisabledTextColor(serverIdParts) : null) ?? _settings.GetTextColor(serverIdParts);
        if (textColor != null)
            view.TextColor = textColor.Value;

        var backgroundColor = (disabled ? _settings.GetDisabledBackgroundColor(serverIdParts) : null) ?? _settings.GetBackgroundColor(serverIdParts);
        if (backgroundColor != null)
            view.BackgroundColor = backgroundColor.Value;

        var size = _settings.GetFontSize(serverIdParts);
        if (size != null)
            view.FontSize = size.Value;

        var fontAttributes = _settings.GetFontAttributes(serverIdParts);
        if (fontAttributes != null)
            view.FontAttributes = fontAttributes.Value;

        var margin = _settings.GetMargin(serverIdParts);
        if (margin != null)
            view.Margin = margin.Value;

        var spacing = _settings.GetCharacterSpacing(serverIdParts);
        if (spacing != null)
            view.CharacterSpacing = spacing.Value;

        var horizontalTextAlignment = _settings.GetHorizontalTextAlignment(serverIdParts);
        if (horizontalTextAlignment != null)
            view.HorizontalTextAlignment = horizontalTextAlignment.Value;

        var verticalTextAlignment = _settings.GetVerticalTextAlignment(serverIdParts);
        if (verticalTextAlignment != null)
            view.VerticalTextAlignment = verticalTextAlignment.Value;

        var fontFamily = _settings.GetFontFamily(serverIdParts);
        if (fontFamily != null)
            view.FontFamily = fontFamily;

        var minWidth = _settings.GetMinWidth(serverIdParts);
        if (minWidth != null)
            view.MinimumWidthRequest = minWidth.Value;

        var minHeight = _settings.GetMinHeight(serverIdParts);
        if (minHeight != null)
            view.MinimumHeightRequest = minHeight.Value;

        var opacity = _settings.GetOpacity(serverIdParts);
        if (opacity != null)
            view.Opacity = opacity.Value;

        var verticalOptions = _settings.GetVerticalOptions(serverIdParts);
        if (verticalOptions != null)
            view.VerticalOptions = verticalOptions.Value;

        var horizontalOptions = _settings.GetHorizontalOptions(serverIdParts);
        if (horizontalOptions != null)
            view.HorizontalOptions = horizontalOptions.Value;

        // The placeholder color has no disabled variant and is applied whatever the value of
        // InputTransparent.
        var placeHolderColor = _settings.GetPlaceholderColor(serverIdParts);
        if (placeHolderColor != null)
            view.PlaceholderColor = placeHolderColor.Value;
    }

    /// <summary>
    /// Switches get layout, opacity and background only. InputTransparent is not read, so there is
    /// no disabled styling.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ApplyToSwitch(Switch view)
    {
        var serverId = view.ClassId;

        var serverIdParts = ExpandKey(Module.w<string>(-2085287917) + serverId);

        var backgroundColor = _settings.GetBackgroundColor(serverIdParts);
        if (backgroundColor != null)
            view.BackgroundColor = backgroundColor.Value;

        var margin = _settings.GetMargin(serverIdParts);
        if (margin != null)
            view.Margin = margin.Value;
        
        var minWidth = _settings.GetMinWidth(serverIdParts);
        if (minWidth != null)
            view.MinimumWidthRequest = minWidth.Value;

        var minHeight = _settings.GetMinHeight(serverIdParts);
        if (minHeight != null)
            view.MinimumHeightRequest = minHeight.Value;

        var opacity = _settings.GetOpacity(serverIdParts);
        if (opacity != null)
            view.Opacity = opacity.Value;

        var verticalOptions = _settings.GetVerticalOptions(serverIdParts);
        if (verticalOptions != null)
            view.VerticalOptions = verticalOptions.Value;

        var horizontalOptions = _settings.GetHorizontalOptions(serverIdParts);
        if (horizontalOptions != null)
            view.HorizontalOptions = horizontalOptions.Value;
    }

    /// <summary>
    /// Pickers use the disabled fallback for text color only.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ApplyToPicker(Picker view)
    {
        var serverId = view.ClassId;
        var disabled = view.InputTransparent;

        var serverIdParts = ExpandKey(Module.t<string>(467000728) + serverId);

        var textColor = (disabled ? _settings.GetDisabledTextColor(serverIdParts) : null) ?? _settings.GetTextColor(serverIdParts);
        if (textColor != null)
            view.TextColor = textColor.Value;

        // Background has no disabled variant here, unlike the label, button and entry paths.
        var backgroundColor = _settings.GetBackgroundColor(serverIdParts);
        if (backgroundColor != null)
            view.BackgroundColor = backgroundColor.Value;

        // The title color is applied separately from the text color.
        var titleColor = _settings.GetTitleColor(serverIdParts);
        if (titleColor != null)
            view.TitleColor = titleColor.Value;

        var margin = _settings.GetMargin(serverIdParts);
        if (margin != null)
            view.Margin = margin.Value;

        var minWidth = _settings.GetMinWidth(serverIdParts);
        if (minWidth != null)
            view.MinimumWidthRequest = minWidth.Value;

        var minHeight = _settings.GetMinHeight(serverIdParts);
        if (minHeight != null)
            view.MinimumHeightRequest = minHeight.Value;

        var opacity = _settings.GetOpacity(serverIdParts);
        if (opacity != null)
            view.Opacity = opacity.Value;

        var verticalOptions = _settings.GetVerticalOptions(serverIdParts);
        if (verticalOptions != null)
            view.VerticalOptions = verticalOptions.Value;

        var horizontalOptions = _settings.GetHorizontalOptions(serverIdParts);
        if (horizontalOptions != null)
            view.HorizontalOptions = horizontalOptions.Value;
    }

    /// <summary>
    /// Spans get only the text color, font size and family, with no disabled handling.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ApplyToSpan(Span view)
    {
        var serverId = view.ClassId;

        var serverIdParts = ExpandKey(Module.t<string>(-2080573783) + serverId);

        var textColor = _settings.GetTextColor(serverIdParts);
        if (textColor != null)
            view.TextColor = textColor.Value;

        var size = _settings.GetFontSize(serverIdParts);
        if (size != null)
            view.FontSize = size.Value;

        var fontFamily = _settings.GetFontFamily(serverIdParts);
        if (fontFamily != null)
            view.FontFamily = fontFamily;
    }

    /// <summary>
    /// BoxView's fill Color and its BackgroundColor come from separate lookups, so a theme can set
    /// either or both.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ApplyToBoxView(BoxView view)
    {
        var serverId = view.ClassId;

        var serverIdParts = ExpandKey(Module.ab<string>(-928732112) + serverId);

        var boxViewColor = _settings.GetBoxColor(serverIdParts);
        if (boxViewColor != null)
            view.Color = boxViewColor.Value;

        var backgroundColor = _settings.GetBackgroundColor(serverIdParts);
        if (backgroundColor != null)
            view.BackgroundColor = backgroundColor.Value;
    }

    /// <summary>
    /// Editors take only the text color from the theme.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ApplyToEditor(Editor view)
    {
        var serverId = view.ClassId;

        var serverIdParts = ExpandKey(Module.w<string>(867809775) + serverId);

        var textColor = _settings.GetTextColor(serverIdParts);
        if (textColor != null)
            view.TextColor = textColor.Value;
    }

    /// <summary>
    /// Frames take their background and border from the theme. Frames whose ClassId ends with a
    /// given suffix show the border only while BorderFrame marks them as custom-focused.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ApplyToFrame(Frame view)
    {
        var serverId = view.ClassId;
        // Read before the lookups; it matters only inside the suffix branch below.
        var isFocused = BorderFrame.GetIsCustomFocusedProperty(view);

        var serverIdParts = ExpandKey(Module.u<string>(1383565193) + serverId);

        var backgroundColor = _settings.GetBackgroundColor(serverIdParts);
        if (backgroundColor != null)
            view.BackgroundColor = backgroundColor.Value;

        // The default border color for any frame whose ClassId lacks the suffix.
        Color? borderColor = _settings.GetBorderColor(serverIdParts);

        // For a suffixed frame that is not focused, the border becomes Transparent, which is
        // non-null and so is always assigned. When it is focused, the theme border is fetched
        // again and may be null, which leaves the border unchanged.
        if (serverId != null && serverId.EndsWith(Module.ae<string>(1360759454), StringComparison.Ordinal)) {
            borderColor = isFocused ? _settings.GetBorderColor(serverIdParts) : Xamarin.Forms.Color.Transparent;
        }

        if (borderColor != null)
            view.BorderColor = borderColor.Value;
    }

    /// <summary>
    /// Applies the on and off background colors, border and text to the EfficientControls switch.
    /// None of these has a disabled variant.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ApplyToEfficientSwitch(EfficientControls.Switch view)
    {
        var serverId = view.ClassId;

        var serverIdParts = ExpandKey(Module.u<string>(1649318223) + serverId);
        // The on and off backgrounds are separate lookups, so a theme may override one state and
        // leave the other at its current color.
        var backgroundColorOn = _settings.GetSwitchOnColor(serverIdParts);
        if (backgroundColorOn != null) {
            view.BackgroundSwitchOn = backgroundColorOn.Value;
        }

        var backgroundColorOff = _settings.GetSwitchOffColor(serverIdParts);
        if (backgroundColorOff != null) {
            view.BackgroundSwitchOff = backgroundColorOff.Value;
        }

        var borderColor = _settings.GetBorderColor(serverIdParts);
        if (borderColor != null) {
            view.BorderColor = borderColor.Value;
        }

        var textColor = _settings.GetTextColor(serverIdParts);
        if (textColor != null)
            view.TextColor = textColor.Value;
    }
}
