/*
 * Builds in code the cell template that a Telerik ListView uses to show one booking: an accent bar
 * beside a white frame that holds a two-column grid of six icon and value rows. LoadDataTemplate
 * assembles the view tree. CreateIconLabel and CreateValueLabel make the labels for columns 0 and
 * 1 and bind them to the list item. Every color and converter comes from FindResource, which
 * searches parentValues before the application's resources.
 */
namespace DorveLor.Core.Pages {
	using System.Collections.Generic;
	using Telerik.XamarinForms.DataControls.ListView;
	using Xamarin.Forms;

	public partial class ScheduledBookingsListPage : global::Xamarin.Forms.ContentPage {
		private sealed partial class BookingCellTemplate {
		/// <summary>
		/// Elements whose Resources dictionaries FindResource searches, in array order; when null,
		/// only application resources are searched.
		/// </summary>
		internal object[] parentValues;

		/// <summary>
		/// Each call builds a new cell and view tree, so no control instance is shared between
		/// cells.
		/// </summary>
		internal object LoadDataTemplate() {
			var cell = new ListViewTemplateCell();

			var rootGrid = new Grid { Margin = new Thickness(0, 0) };
			rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var outerStack = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Spacing = 0,
				Padding = new Thickness(5),
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetColumn(outerStack, 0);

			var accentBar = new BoxView {
				WidthRequest = 3,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = (Color)FindResource("PrimaryBlue")
			};
			outerStack.Children.Add(accentBar);

			var frame = new Frame {
				HasShadow = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(5, 5, 2, 5),
				BackgroundColor = Color.White
			};

			var innerStack = new StackLayout { Spacing = 0 };

			var detailsGrid = new Grid {
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowSpacing = 2.0
			};
			detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });
			detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			// One auto-height row for each of the six icon and value pairs added below.
			for (int row = 0; row < 6; row++)
				detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			// Rows 0 and 2 pass no visibility path, so their icons are never bound. The other
			// icons bind visibility to the same path as their value label, so icon and value
			// follow the same property.
			detailsGrid.Children.Add(CreateIconLabel(0, "\uF017", null));
			// hideWhenEmpty is false here, so the time label gets no visibility binding.
			detailsGrid.Children.Add(CreateValueLabel(0, "FriendlyTime", "AccentColor", false));

			detailsGrid.Children.Add(CreateIconLabel(1, "\uF15B", "FriendlyConsultationType"));
			detailsGrid.Children.Add(CreateValueLabel(1, "FriendlyConsultationType", "PrimaryBlue", true));

			detailsGrid.Children.Add(CreateIconLabel(2, "\uF007", null));
			detailsGrid.Children.Add(CreateValueLabel(2, "FriendlyName", "PrimaryBlue", false));

			detailsGrid.Children.Add(CreateIconLabel(3, "\uF073", "FriendlyDOB"));
			detailsGrid.Children.Add(CreateValueLabel(3, "FriendlyDOB", "PrimaryBlue", true));

			detailsGrid.Children.Add(CreateIconLabel(4, "\uF2C2", "IdentificationNo"));
			detailsGrid.Children.Add(CreateValueLabel(4, "IdentificationNo", "PrimaryBlue", true));

			detailsGrid.Children.Add(CreateIconLabel(5, "\uF095", "ContactNumber"));
			detailsGrid.Children.Add(CreateValueLabel(5, "ContactNumber", "PrimaryBlue", true));

			innerStack.Children.Add(detailsGrid);
			frame.Content = innerStack;
			outerStack.Children.Add(frame);
			rootGrid.Children.Add(outerStack);
			// The root grid becomes the cell's view; the horizontal outer stack inside it places
			// the accent bar and then the frame.
			cell.View = rootGrid;
			return cell;
		}

		private Label CreateIconLabel(int row, string glyph, string visibilityPath) {
			var label = new Label {
				TextColor = (Color)FindResource("AccentColor"),
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(0, 0, 0, 0),
				Text = glyph,
				StyleClass = new List<string> { "FAIcon" },
				FontSize = 20,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow(label, row);
			Grid.SetColumn(label, 0);
			// A null path leaves IsVisible unbound; otherwise IsVisible is bound to that path
			// through the InverseNullOrEmptyConverter resource.
			if (visibilityPath != null)
				label.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath, converter: (IValueConverter)FindResource("InverseNullOrEmptyConverter")));
			return label;
		}

		private Label CreateValueLabel(int row, string path, string colorKey, bool hideWhenEmpty) {
			var label = new Label {
				TextColor = (Color)FindResource(colorKey),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(label, row);
			Grid.SetColumn(label, 1);
			// The binding has no Source, so it resolves against the cell's BindingContext, the
			// list item.
			label.SetBinding(Label.TextProperty, new Binding(path));
			if (hideWhenEmpty)
				label.SetBinding(VisualElement.IsVisibleProperty, new Binding(path, converter: (IValueConverter)FindResource("InverseNullOrEmptyConverter")));
			return label;
		}

		/// <summary>
		/// The first parent element holding the key wins, then Application.Current.Resources. A
		/// missing key throws KeyNotFoundException while the cell is built, and the casts at the
		/// call sites throw InvalidCastException if the stored value has another type.
		/// </summary>
		private object FindResource(string key) {
			if (parentValues != null) {
				foreach (var parent in parentValues) {
					// Entries that are not VisualElements, or that have no Resources, are skipped.
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
						return value;
				}
			}
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
				return appValue;
			throw new KeyNotFoundException($"StaticResource not found for key {key}");
		}
		}
	}
}
