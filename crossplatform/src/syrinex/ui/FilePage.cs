/*
 * Declares part of FilePage, a Grid that also implements IFlagListener and IInitializable, along
 * with static state and nested builder classes that construct Xamarin.Forms views in code rather
 * than from markup. Each builder's Build method creates a new visual tree on every call.
 * ColumnHeaderTemplate1 returns a styled header Label, and ColumnHeaderTemplate2 returns a
 * horizontal StackLayout with a thin divider BoxView before a header Label. ColumnCellTemplate1
 * returns a two-column Grid holding a bound Image and a bound Label. Text colour and size come
 * from ThemeStyles, and every created element is registered with VisualDiagnostics together with a
 * source position.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;

using syrinex.ui.helper;
using System.IO;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms.Xaml;
using System.Reflection;
using Xamarin.Forms.Internals;
using syrinex.helper;

namespace syrinex.ui
{
    public partial class FilePage : Grid, IFlagListener, IInitializable
    {
        /// <summary>
        /// Static, so one array is shared by all FilePage instances; it starts as null, so any
        /// reader has to handle the case where nothing has been assigned yet.
        /// </summary>
        internal static string[] SelectedPaths = null;
        /// <summary>
        /// Starts at -1L and, being static, holds a single value for every FilePage instance until
        /// some code assigns it.
        /// </summary>
        internal static long LastSelectedIndex = -1L;
        /// <summary>
        /// Starts false and, being static, stays as last assigned across all FilePage instances
        /// rather than resetting per page.
        /// </summary>
        internal static bool IsLoaded = false;

        /// <summary>
        /// Each Build call returns a new Label, which matters because a Xamarin.Forms element can
        /// belong to only one parent at a time.
        /// </summary>
        private sealed class ColumnHeaderTemplate1
        {
            internal object[] Arguments;
            internal FilePage Page;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal object Build()
            {

                var _Label = new global::Xamarin.Forms.Label();
                // RegisterSourceInfo records a URI, concatenated from three strings, plus a line
                // and column position (95, 30) for visual diagnostics; the Label's layout and text
                // do not depend on it.
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_Label, new global::System.Uri((global::Module.ae<string>(1905866653) + (global::Module.ad<string>(539911878) + global::Module.ab<string>(1023681919))), global::System.UriKind.RelativeOrAbsolute), 95, 30);
                {
                    // A new NameScope for each built Label keeps the name registered below local
                    // to that instance, so building many headers never registers the same name
                    // twice in one scope.
                    var nameScope = new global::Xamarin.Forms.Internals.NameScope();
                    global::Xamarin.Forms.Internals.NameScope.SetNameScope(_Label, nameScope);
                    ((global::Xamarin.Forms.Internals.INameScope)nameScope).RegisterName((global::Module.z<string>(-1458074619)), _Label);
                    // StyleId is filled only while still null, so an earlier value is kept; here
                    // it receives the same string that is also used for Text below.
                    if (_Label.StyleId == null)
                    {
                        _Label.StyleId = (global::Module.w<string>(-1112245727));
                    }
                }
                {
                    // Colour and font size are read from ThemeStyles once, at build time, and
                    // stored as fixed values, so later changes there reach only headers built
                    // afterwards.
                    var color = global::syrinex.ui.style.ThemeStyles.HeaderTextColor;
                    _Label.SetValue(global::Xamarin.Forms.Label.TextProperty, (global::Module.w<string>(-1112245727)));
                    _Label.SetValue(global::Xamarin.Forms.Label.TextColorProperty, color);
                    var __f = global::syrinex.ui.style.ThemeStyles.HeaderFontSize;
                    _Label.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, __f);
                    // FontAttributesConverter parses the string the same way a XAML FontAttributes
                    // attribute would be parsed.
                    _Label.SetValue(global::Xamarin.Forms.Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString((global::Module.aa<string>(504392309))));
                    _Label.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                    _Label.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
                    // Thickness takes left, top, right, bottom, so this indents the text 10 units
                    // from the left edge and adds no other spacing.
                    _Label.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(10, 0, 0, 0));
                }
                return _Label;
            }
        }

        /// <summary>
        /// Builds the cell content: a Grid whose first column shows an Image and whose second shows
        /// a Label, both bound to properties of the cell's BindingContext.
        /// </summary>
        private sealed class ColumnCellTemplate1
        {
            internal object[] Arguments;
            internal FilePage Page;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal object Build()
            {

                var _ColumnDefinition = new global::Xamarin.Forms.ColumnDefinition();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_ColumnDefinition, new global::System.Uri((global::Module.q<string>(-76522619) + (global::Module.aa<string>(-1358645760) + global::Module.ae<string>(-997660164))), global::System.UriKind.RelativeOrAbsolute), 102, 38);
                {
                    // Widths are parsed from strings by GridLengthTypeConverter, the same
                    // conversion a Width attribute goes through in XAML.
                    var width = new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString((global::Module.r<string>(-1497782466)));
                    _ColumnDefinition.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, width);
                }
                var _ColumnDefinition1 = new global::Xamarin.Forms.ColumnDefinition();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_ColumnDefinition1, new global::System.Uri((global::Module.aa<string>(164446895) + (global::Module.w<string>(539272695) + global::Module.z<string>(-1973017585))), global::System.UriKind.RelativeOrAbsolute), 103, 38);
                {
                    var width = new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString((global::Module.q<string>(764351765)));
                    _ColumnDefinition1.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, width);
                }
                var _Image = new global::Xamarin.Forms.Image();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_Image, new global::System.Uri((global::Module.u<string>(-924443187) + (global::Module.z<string>(-801226989) + global::Module.t<string>(931486423))), global::System.UriKind.RelativeOrAbsolute), 105, 34);
                {
                    // Grid.Column 0 puts the image in the first ColumnDefinition added to the Grid
                    // below; the Label uses column 1.
                    _Image.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
                    var bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                    global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(bindingExtension, new global::System.Uri((global::Module.z<string>(-572039670) + (global::Module.ad<string>(539911878) + global::Module.r<string>(248251753))), global::System.UriKind.RelativeOrAbsolute), 105, 56);
                    // The path has to be set before ProvideValue, which creates the binding from
                    // the extension's properties as they are at that moment.
                    bindingExtension.Path = (global::Module.r<string>(-1276446294));
                    var Image_SetBinding_Value = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                    // The binding resolves against the Image's BindingContext, which it inherits
                    // from the Grid returned by Build once that Grid receives one.
                    _Image.SetBinding(global::Xamarin.Forms.Image.SourceProperty, Image_SetBinding_Value);
                    _Image.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(10, 0, 0, 0));
                    // A 50-unit WidthRequest plus the 10-unit left margin means the image needs
                    // about 60 units across when its column gives it that much room.
                    _Image.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 50d);
                }
                var _Label2 = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_Label2, new global::System.Uri((global::Module.w<string>(1545622496) + (global::Module.u<string>(360368776) + global::Module.v<string>(-1779182742))), global::System.UriKind.RelativeOrAbsolute), 106, 34);
                {
                    _Label2.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
                    // A separate BindingExtension is created for the Label, so the Image's and the
                    // Label's bindings are independent objects with their own paths.
                    var bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                    global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(bindingExtension, new global::System.Uri((global::Module.r<string>(-1785173584) + (global::Module.q<string>(238760926) + global::Module.u<string>(-1234149404))), global::System.UriKind.RelativeOrAbsolute), 106, 56);
                    bindingExtension.Path = (global::Module.u<string>(1728967046));
                    var Label_SetBinding_Value = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                    _Label2.SetBinding(global::Xamarin.Forms.Label.TextProperty, Label_SetBinding_Value);
                    // Cell text uses the data font size and row colour from ThemeStyles, unlike
                    // the header builders, which use the header values.
                    var __f = global::syrinex.ui.style.ThemeStyles.DataFontSize;
                    _Label2.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, __f);
                    var color = global::syrinex.ui.style.ThemeStyles.RowTextColor;
                    _Label2.SetValue(global::Xamarin.Forms.Label.TextColorProperty, color);
                    _Label2.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                    _Label2.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(10, 0, 0, 0));
                }
                var _Grid = new global::Xamarin.Forms.Grid();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_Grid, new global::System.Uri((global::Module.t<string>(-416455728) + (global::Module.v<string>(1008831158) + global::Module.ae<string>(-997660164))), global::System.UriKind.RelativeOrAbsolute), 100, 30);
                {
                    // The root Grid gets its own NameScope, keeping any names in one built cell
                    // apart from those in other cells.
                    var nameScope = new global::Xamarin.Forms.Internals.NameScope();
                    global::Xamarin.Forms.Internals.NameScope.SetNameScope(_Grid, nameScope);
                }
                {
                    // Column definitions are added in order, so the first becomes column 0 and the
                    // second column 1, matching the Grid.Column values already set on the Image
                    // and the Label.
                    _Grid.ColumnDefinitions.Add(_ColumnDefinition);
                }
                {
                    _Grid.ColumnDefinitions.Add(_ColumnDefinition1);
                }
                {
                    // The Image is added before the Label; since they sit in different columns,
                    // this order does not make them overlap.
                    _Grid.Children.Add(_Image);
                }
                {
                    _Grid.Children.Add(_Label2);
                }
                return _Grid;
            }
        }

        /// <summary>
        /// Builds a header that draws a thin vertical divider, then the header text, laid out left
        /// to right.
        /// </summary>
        private sealed class ColumnHeaderTemplate2
        {
            internal object[] Arguments;
            internal FilePage Page;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal object Build()
            {

                var _StackLayout = new global::Xamarin.Forms.StackLayout();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_StackLayout, new global::System.Uri((global::Module.ad<string>(-973268583) + (global::Module.z<string>(-801226989) + global::Module.r<string>(248251753))), global::System.UriKind.RelativeOrAbsolute), 114, 30);
                // The NameScope is declared outside the block because the Label is registered in
                // it further down.
                var nameScope = new global::Xamarin.Forms.Internals.NameScope();
                {
                    global::Xamarin.Forms.Internals.NameScope.SetNameScope(_StackLayout, nameScope);
                    _StackLayout.SetValue(global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Horizontal);
                }
                {
                    var _BoxView = new global::Xamarin.Forms.BoxView();
                    global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_BoxView, new global::System.Uri((global::Module.ac<string>(644776210) + (global::Module.q<string>(238760926) + global::Module.v<string>(-1779182742))), global::System.UriKind.RelativeOrAbsolute), 115, 34);
                    _BoxView.SetValue(global::Xamarin.Forms.Element.ClassIdProperty, (global::Module.u<string>(465439193)));
                    // A 1-unit WidthRequest with Fill vertical options draws a one-unit-wide line
                    // running the header's height, less the 7-unit top and bottom margins set
                    // below.
                    _BoxView.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 1d);
                    _BoxView.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);
                    _BoxView.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
                    // Each colour channel is 0.8039…, that is 205/255 of full intensity, with
                    // alpha 1, so the divider is a fully opaque light grey.
                    _BoxView.SetValue(global::Xamarin.Forms.BoxView.ColorProperty, new global::Xamarin.Forms.Color(0.8039215803146362, 0.8039215803146362, 0.8039215803146362, 1d));
                    _BoxView.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0, 7, 0, 7));
                    // The divider is added before the Label, so in the horizontal StackLayout it
                    // appears to the Label's left.
                    _StackLayout.Children.Add(_BoxView);
                }
                var _Label = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_Label, new global::System.Uri((global::Module.u<string>(-924443187) + (global::Module.ae<string>(-594145584) + global::Module.t<string>(931486423))), global::System.UriKind.RelativeOrAbsolute), 116, 34);
                {
                    ((global::Xamarin.Forms.Internals.INameScope)nameScope).RegisterName((global::Module.w<string>(-786222457)), _Label);
                    // Same keep-if-already-set rule for StyleId as in ColumnHeaderTemplate1, but
                    // here the StyleId string comes from a different lookup than the Text string.
                    if (_Label.StyleId == null)
                    {
                        _Label.StyleId = (global::Module.ad<string>(715046550));
                    }
                }
                {
                    var color = global::syrinex.ui.style.ThemeStyles.HeaderTextColor;
                    _Label.SetValue(global::Xamarin.Forms.Label.TextProperty, (global::Module.q<string>(-310120190)));
                    _Label.SetValue(global::Xamarin.Forms.Label.TextColorProperty, color);
                    var __f = global::syrinex.ui.style.ThemeStyles.HeaderFontSize;
                    _Label.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, __f);
                    _Label.SetValue(global::Xamarin.Forms.Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString((global::Module.ab<string>(1227519388))));
                    _Label.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                    _Label.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
                    // The 10-unit left margin puts space between the divider and the header text.
                    _Label.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(10, 0, 0, 0));
                }
                {
                    _StackLayout.Children.Add(_Label);
                }
                return _StackLayout;
            }
        }

        private sealed partial class BoundGridBuilder
        {
            /// <summary>
            /// Carries the same pair of fields, Arguments and Page, as the three template builder
            /// classes above.
            /// </summary>
            internal object[] Arguments;
            internal FilePage Page;
        }
    }
}
