/*
 * Stacks table sections vertically inside a content view, with no spacing between them. Items is
 * the stack's children, so the list methods here insert, remove and index sections directly in
 * display order. FillScreen appends an expanding filler with the app background colour. The static
 * GetFontSize helpers route sizes through one shared accessibility size converter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GarbeRex.ValueConverters;
using Xamarin.Forms;

namespace GarbeRex.Controls.TableView
{
	/// <summary>
	/// This class uses a combination of a vertical stacklayout with a stack layout in a contentview to mimic grouping behavior.
	/// It does not use Listview grouping.
	/// </summary> 
	public class TVTableView : ContentView
	{
		private static AccessibilitySizeConverter SizeConverter = new AccessibilitySizeConverter();

		#region Constructor

		public TVTableView()
		{
			var stackLayout = new StackLayout() { Spacing = 0 };
			this.Items = stackLayout.Children;
			this.Content = stackLayout;
		}

		#endregion

		#region Properties

		public IList<View> Items { get; private set; }

		public static readonly BindableProperty AdditionalHeightNeededProperty = BindableProperty.Create(
			nameof(AdditionalHeightNeeded),
			typeof(double),
			typeof(TVTableView),
			defaultValue: 0.0,
			defaultBindingMode: BindingMode.OneWay);

		public double AdditionalHeightNeeded
		{
			get { return (double)GetValue(AdditionalHeightNeededProperty); }
			set
			{
				SetValue(AdditionalHeightNeededProperty, value);
				OnPropertyChanged();
			}
		}

		#endregion

		#region Methods

		public void Clear()
		{
			this.Items.Clear();
		}

		public int Count
		{
			get
			{
				return Items.Count;
			}
		}

		public void Add(TVTableSection tableSection)
		{
			this.Items.Add(tableSection);
		}

		public void Insert(int index, TVTableSection tableSection)
		{
			this.Items.Insert(index, tableSection);
		}

		public void Remove(TVTableSection tableSection)
		{
			this.Items.Remove(tableSection);
		}

		public void RemoveAt(int index)
		{
			this.Items.RemoveAt(index);
		}

		public int IndexOf(TVTableSection tableSection)
		{
			return this.Items.IndexOf(tableSection);
		}

		/// <summary>
		/// The filler goes after whatever is in Items at call time, so sections added later appear
		/// below it.
		/// </summary>
		public void FillScreen()
		{
			StackLayout filler = new StackLayout()
			{
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			filler.SetDynamicResource(ContentView.BackgroundColorProperty, "backgroundColor");
			Items.Add(filler);
		}

		internal static double GetFontSize(int size)
		{
			return (double)SizeConverter.Convert(null, null, size.ToString(), null);
		}

		internal static double GetFontSize(int sizeiOS, int sizeAndroid)
		{
			// Both sizes are passed as one comma-separated string; for example, 13 and 15 become
			// "13,15".
			return (double)SizeConverter.Convert(null, null, sizeiOS.ToString() + "," + sizeAndroid.ToString(), null);
		}

		#endregion
	}
}
