/*
 * Builds a table section as a vertical stack holding a top line, an uppercase title bound to
 * Title, a second line, and an inner stack for the rows. Items points at that inner stack's
 * children, so every collection method works on rows only and never touches the header. Add places
 * a separator line before each row after the first. CloseSection appends the closing line to the
 * outer stack once the rows are in.
 */
using System.Collections.Generic;
using System.Linq;
using GarbeRex.ValueConverters;
using Xamarin.Forms;

namespace GarbeRex.Controls.TableView
{
	public class TVTableSection : StackLayout
	{
		#region Bindable Properties

		public static readonly BindableProperty TitleProperty = BindableProperty.Create(
			nameof(Title),
			typeof(string),
			typeof(TVTableSection),
			defaultValue: null,
			defaultBindingMode: BindingMode.OneWay);

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set
			{
				SetValue(TitleProperty, value);
				OnPropertyChanged();
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Separator lines are counted too: adding three views gives 5.
		/// </summary>
		public int Count
		{
			get
			{
				return this.Items.Count;
			}
		}

		public IList<View> Items { get; protected set; }

		#endregion

		#region Constructor

		public TVTableSection(bool hasLeftPadding = true) : base()
		{
			this.SetDynamicResource(StackLayout.BackgroundColorProperty, "SeparatorColor");
			Spacing = 0;

			// 1) Header Line
			Line line = new Line { HorizontalOptions = LayoutOptions.FillAndExpand };
			line.SetDynamicResource(BoxView.ColorProperty, "LineColor");
			Children.Add(line);

			// 2) Title
			Label title = new Label
			{
				FontSize = TVTableView.GetFontSize(13),
				Margin = new Thickness(Styles.FormStyles.ListItemPadding().Left + Styles.FormStyles.HorizontalCellPadding, 28, 15, 6)
			};
			title.SetBinding(Label.TextProperty, "Title", converter: new ToUpperConverter());
			title.SetDynamicResource(Label.TextColorProperty, "SectionTextColor");
			Children.Add(title);

			// 3) Footer Line
			line = new Line { HorizontalOptions = LayoutOptions.FillAndExpand };
			line.SetDynamicResource(BoxView.ColorProperty, "LineColor");
			Children.Add(line);

			// 4) Initialize Layout
			StackLayout stackLayout = new StackLayout()
			{
				Padding = new Thickness(hasLeftPadding ? Styles.FormStyles.ListItemPadding().Left : 0, 0, 0, 0),
				Spacing = 2
			};
			stackLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "SectionCellBackgroundColor");
			Children.Add(stackLayout);

			Items = stackLayout.Children;

			// Lets the Title binding above resolve against the section itself.
			BindingContext = this;
		}

		#endregion

		#region Public Methods

		public void Add(View view)
		{
			if (Items.Count > 0)
			{
				var line = new Line { HorizontalOptions = LayoutOptions.FillAndExpand };
				line.SetDynamicResource(BoxView.ColorProperty, "LineColor");

				// After an image cell, the separator is indented by 46 plus the horizontal cell
				// padding.
				if (Items[Items.Count - 1] is TVImageCell)
				{
					line.Margin = new Thickness(46 + Styles.FormStyles.HorizontalCellPadding, 0, 0, 0);
				}
				Items.Add(line);

			}
			Items.Add(view);
		}

		public void Add(ViewCell cell)
		{
			Add(cell.View);
		}

		/// <summary>
		/// Removes only the given view; a separator added before it remains.
		/// </summary>
		public bool Remove(View view)
		{
			return Items.Remove(view);
		}

		public bool Contains(View view)
		{
			return Items.Contains(view);
		}

		public void Clear()
		{
			this.Items.Clear();
		}

		/// <summary>
		/// Each call appends another line after the rows, so call it once after the last Add.
		/// </summary>
		public void CloseSection()
		{
			// Footer Line
			Line line = new Line { HorizontalOptions = LayoutOptions.FillAndExpand };
			line.SetDynamicResource(BoxView.ColorProperty, "LineColor");
			Children.Add(line);
		}

		#endregion
	}
}
