/*
 * Builds, in code, the cell and column-header views for FilePage's grid columns. Each builder's
 * CreateContent makes a new view tree on every call. The cell builders make a Grid holding one
 * Label whose Text is bound through a value converter. FindStaticConverter finds that converter by
 * searching the given parent values, then the running Application. The header builders make a
 * horizontal StackLayout with a thin grey separator followed by a named header Label, and
 * ThemeStyles supplies every font size and text colour.
 */
using System.Collections.Generic;
using syrinex.ui.style;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace syrinex.ui {
	public partial class FilePage : Grid, IFlagListener, IInitializable {
		/// <summary>
		/// Searches in array order, so a key found on an earlier element hides the same key further
		/// along; the first hit is cast to IValueConverter, and that cast throws
		/// InvalidCastException if the resource is of another type.
		/// </summary>
		static IValueConverter FindStaticConverter(object[] parentValues, string key) {
			foreach (var value in parentValues) {
				if (value is VisualElement element && element.Resources.TryGetValue(key, out var elementResource))
					return (IValueConverter)elementResource;
				if (value is Application application && application.Resources.TryGetValue(key, out var applicationResource))
					return (IValueConverter)applicationResource;
			}
			// Reached only when no parent value holds the key; if Application.Current is null the
			// lookup skips straight to the exception below.
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var currentResource))
				return (IValueConverter)currentResource;
			// A missing key surfaces here, while the cell content is being created, rather than
			// when the template object is built.
			throw new KeyNotFoundException("StaticResource not found for key " + key);
		}

		private sealed partial class BoundGridBuilder {
			internal object CreateContent() {
				var fontSize = ThemeStyles.DataFontSize;
				var textColor = ThemeStyles.RowTextColor;
				var label = new Label();
				var grid = new Grid();
				// Each grid gets its own name scope, so names registered inside one row's content
				// cannot collide with those of another row.
				NameScope.SetNameScope(grid, new NameScope());
				var converter = FindStaticConverter(Arguments, global::Module.z<string>(37828968));
				// The binding has no Source, so it resolves against the BindingContext the label
				// inherits, and the converter turns that value into display text.
				var binding = new Binding(global::Module.ae<string>(956611840), BindingMode.Default, converter);
				label.SetBinding(Label.TextProperty, binding);
				label.SetValue(Label.FontSizeProperty, fontSize);
				label.SetValue(Label.TextColorProperty, textColor);
				label.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
				// The 10-unit left margin is the same as the header label's left margin, which
				// keeps cell text roughly aligned under its header.
				label.SetValue(View.MarginProperty, new Thickness(10, 0, 0, 0));
				grid.Children.Add(label);
				return grid;
			}
		}

		/// <summary>
		/// Header content for one column; its text is fixed rather than bound.
		/// </summary>
		private sealed class ColumnHeaderTemplate3 {
			internal object[] ParentValues;
			internal FilePage Page;

			internal object CreateContent() {
				var separator = new BoxView();
				var textColor = ThemeStyles.HeaderTextColor;
				var fontSize = ThemeStyles.HeaderFontSize;
				var headerText = new Label();
				var layout = new StackLayout();
				INameScope nameScope = new NameScope();
				NameScope.SetNameScope(layout, nameScope);
				// Registers the label under a name in the layout's own scope, so a lookup by that
				// name within this header finds this instance.
				nameScope.RegisterName(global::Module.ac<string>(911647116), headerText);
				// A freshly created Label has no StyleId, so this branch runs on every call.
				if (headerText.StyleId == null) {
					headerText.StyleId = global::Module.ab<string>(-121102880);
				}
				layout.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
				separator.SetValue(Element.ClassIdProperty, global::Module.w<string>(1039759236));
				// A width of 1 with vertical Fill draws a one-unit vertical line; the 7-unit top
				// and bottom margins keep it short of the header's edges.
				separator.SetValue(VisualElement.WidthRequestProperty, 1d);
				separator.SetValue(View.VerticalOptionsProperty, LayoutOptions.Fill);
				separator.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
				separator.SetValue(BoxView.ColorProperty, new Color(0.8039215803146362, 0.8039215803146362, 0.8039215803146362, 1));
				separator.SetValue(View.MarginProperty, new Thickness(0, 7, 0, 7));
				layout.Children.Add(separator);
				headerText.SetValue(Label.TextColorProperty, textColor);
				headerText.SetValue(Label.TextProperty, global::Module.ad<string>(-776439937));
				headerText.SetValue(Label.FontSizeProperty, fontSize);
				// The string is parsed into a FontAttributes value in invariant form, and an
				// unrecognised value makes the converter throw.
				headerText.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString(global::Module.w<string>(613568838)));
				headerText.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
				headerText.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
				headerText.SetValue(View.MarginProperty, new Thickness(10, 0, 0, 0));
				layout.Children.Add(headerText);
				return layout;
			}
		}

		/// <summary>
		/// Works the same as BoundGridBuilder but reads its converter scope from the ParentValues
		/// field.
		/// </summary>
		private sealed class AltBoundGridBuilder {
			internal object[] ParentValues;
			internal FilePage Page;

			internal object CreateContent() {
				var fontSize = ThemeStyles.DataFontSize;
				var textColor = ThemeStyles.RowTextColor;
				var label = new Label();
				var grid = new Grid();
				NameScope.SetNameScope(grid, new NameScope());
				// ParentValues must be assigned before this call, because FindStaticConverter's
				// foreach throws NullReferenceException on a null array.
				var converter = FindStaticConverter(ParentValues, global::Module.aa<string>(-1891267718));
				var binding = new Binding(global::Module.aa<string>(1388574921), BindingMode.Default, converter);
				label.SetBinding(Label.TextProperty, binding);
				label.SetValue(Label.FontSizeProperty, fontSize);
				label.SetValue(Label.TextColorProperty, textColor);
				label.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
				label.SetValue(View.MarginProperty, new Thickness(10, 0, 0, 0));
				grid.Children.Add(label);
				return grid;
			}
		}

		/// <summary>
		/// Mirrors ColumnHeaderTemplate3 with its own name, separator id and text; setting Text
		/// before TextColor here does not change the result.
		/// </summary>
		private sealed class ColumnHeaderTemplate4 {
			internal object[] ParentValues;
			internal FilePage Page;

			internal object CreateContent() {
				var separator = new BoxView();
				var textColor = ThemeStyles.HeaderTextColor;
				var fontSize = ThemeStyles.HeaderFontSize;
				var headerText = new Label();
				var layout = new StackLayout();
				INameScope nameScope = new NameScope();
				NameScope.SetNameScope(layout, nameScope);
				nameScope.RegisterName(global::Module.ab<string>(-1896373186), headerText);
				if (headerText.StyleId == null) {
					headerText.StyleId = global::Module.v<string>(1515208065);
				}
				layout.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
				separator.SetValue(Element.ClassIdProperty, global::Module.ab<string>(809550258));
				separator.SetValue(VisualElement.WidthRequestProperty, 1d);
				separator.SetValue(View.VerticalOptionsProperty, LayoutOptions.Fill);
				separator.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
				separator.SetValue(BoxView.ColorProperty, new Color(0.8039215803146362, 0.8039215803146362, 0.8039215803146362, 1));
				separator.SetValue(View.MarginProperty, new Thickness(0, 7, 0, 7));
				layout.Children.Add(separator);
				headerText.SetValue(Label.TextProperty, global::Module.ad<string>(-1452428372));
				headerText.SetValue(Label.TextColorProperty, textColor);
				headerText.SetValue(Label.FontSizeProperty, fontSize);
				headerText.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString(global::Module.aa<string>(504392309)));
				headerText.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
				headerText.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
				headerText.SetValue(View.MarginProperty, new Thickness(10, 0, 0, 0));
				layout.Children.Add(headerText);
				return layout;
			}
		}

		private sealed partial class ColumnCellTemplate4 {
			internal object[] ExtraValues;
			internal FilePage Page;
		}
	}
}
