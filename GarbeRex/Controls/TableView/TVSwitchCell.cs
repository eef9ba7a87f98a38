/*
 * Builds a table row with an optional icon, a title and detail label stacked on the left, and a
 * Syncfusion SfSwitch on the right that can be on, off or in an indeterminate null state. The
 * nullable IsOn property keeps the switch value, its indeterminate permission and the row colours
 * in step. The switch's own StateChanged handler writes back through IsOn, then raises the cell's
 * StateChanged only for a concrete value while the switch is not busy. Text and Detail feed two
 * computed accessibility strings, and only the label container is exposed to screen readers.
 */
using System;
using System.Runtime.CompilerServices;
using Localization;
using GarbeRex.ValueConverters;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using static GarbeRex.Styles.FormStyles;


namespace GarbeRex.Controls.TableView
{
	public class TVSwitchCell : TVCell
	{
		// Switch State
		private bool? isOn;

		// Custom bindable properties for ViewCell
		public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
			nameof(ImageSource),
			typeof(ImageSource),
			typeof(TVSwitchCell),
			defaultValue: null,
			defaultBindingMode: BindingMode.OneWay);

		public ImageSource ImageSource
		{
			get { return (ImageSource)GetValue(ImageSourceProperty); }
			set
			{
				SetValue(ImageSourceProperty, value);
				OnPropertyChanged();
			}
		}

		public static readonly BindableProperty TextProperty = BindableProperty.Create(
			nameof(Text),
			typeof(string),
			typeof(TVSwitchCell),
			defaultValue: null,
			defaultBindingMode: BindingMode.OneWay);
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set
			{
				SetValue(TextProperty, value);
				OnPropertyChanged();
				// Both accessibility strings are derived from Text and Detail, so bindings to them
				// need a change notice whenever either source changes.
				OnPropertyChanged(nameof(AccessibilityHelpText));
				OnPropertyChanged(nameof(AccessibilityHelpTextWithSwitchPosition));
			}
		}

		public static readonly BindableProperty DetailProperty = BindableProperty.Create(
			nameof(Detail),
			typeof(string),
			typeof(TVSwitchCell),
			defaultValue: null,
			defaultBindingMode: BindingMode.OneWay);
		public string Detail
		{
			get { return (string)GetValue(DetailProperty); }
			set
			{
				SetValue(DetailProperty, value);
				OnPropertyChanged();
				OnPropertyChanged(nameof(AccessibilityHelpText));
				OnPropertyChanged(nameof(AccessibilityHelpTextWithSwitchPosition));
			}
		}

		/// <summary>
		/// Example: Text "Sound" and Detail "Muted" give "Sound: Muted"; with no Text only Detail
		/// is returned, and with neither the result is an empty string.
		/// </summary>
		public string AccessibilityHelpText
		{
			get
			{
				string accessibilityHelpText = string.Empty;
				if (!string.IsNullOrEmpty(Text))
				{
					// Ensure separate phrases for the screen reader
					accessibilityHelpText += $"{Text}: ";
				}
				accessibilityHelpText += Detail;
				return accessibilityHelpText;
			}
		}


		public string AccessibilityHelpTextWithSwitchPosition
		{
			get
			{
				// Trimming drops the trailing space left when Detail is empty, so Text "Sound"
				// alone becomes "Sound:" then "Sound:." before the space and translated suffix; an
				// empty base still yields a lone period plus the suffix.
				string accessibilityHelpText = AccessibilityHelpText.Trim();
				if (!accessibilityHelpText.EndsWith(".", StringComparison.Ordinal))
				{
					// Ensure separate phrases for the screen reader
					accessibilityHelpText += ".";
				}
				accessibilityHelpText += " " + Localize.Translate("Accessibility.Helper.SwitchOnTheRight");
				return accessibilityHelpText;
			}
		}

		public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(
			nameof(IsEnabled),
			typeof(bool),
			typeof(TVSwitchCell),
			defaultValue: false,
			defaultBindingMode: BindingMode.OneWay);

		public bool IsEnabled
		{
			get { return (bool)GetValue(IsEnabledProperty); }
			set
			{
				SetValue(IsEnabledProperty, value);
				OnPropertyChanged();
			}
		}


		public static readonly BindableProperty TagProperty = BindableProperty.Create(
			nameof(Tag),
			typeof(object),
			typeof(TVSwitchCell),
			defaultValue: null,
			defaultBindingMode: BindingMode.OneWay);

		public object Tag
		{
			get { return GetValue(TagProperty); }
			set
			{
				SetValue(TagProperty, value);
				OnPropertyChanged();
			}
		}

		public bool? IsOn
		{
			get { return isOn; }
			set
			{
				isOn = value;

				// Null path: indeterminate must be allowed before the null is pushed to the switch
				// below, and the row is painted a fixed highlight colour with black text.
				if (!IsOn.HasValue)
				{
					Switch.AllowIndeterminateState = true;
					Cell.BackgroundColor = Color.FromHex("FFEA3D");
					TextLabel.TextColor = Color.Black;
				}
				else
				{
					// Reattaches the theme-driven colours, undoing the fixed ones set in the null
					// branch.
					Cell.SetDynamicResource(VisualElement.BackgroundColorProperty, "SectionCellBackgroundColor");
					TextLabel.SetDynamicResource(Label.TextColorProperty, "SectionCellPrimaryTextColor");
				}

				Switch.IsOn = isOn;

				// Indeterminate is disallowed only after a concrete value is already on the
				// switch, so the switch never holds null while that flag is off.
				if (IsOn.HasValue)
				{
					Switch.AllowIndeterminateState = false;
				}

				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Reads the switch's own value rather than the backing field, and reports false when it is
		/// null.
		/// </summary>
		public bool IsOnStrict
		{
			get
			{
				if (Switch.IsOn.HasValue)
				{
					return Switch.IsOn.Value;
				}
				return false;
			}
		}

		public bool IsBusy
		{
			get { return Switch.IsBusy; }
			set
			{
				// Skipping equal values avoids a redundant PropertyChanged for listeners.
				if (value == Switch.IsBusy)
				{
					return;
				}

				Switch.IsBusy = value;
				OnPropertyChanged();
			}
		}

		public event EventHandler StateChanged;

		/// <summary>
		/// showImage is fixed at construction: it adds a leading column and shifts the label stack
		/// and the switch one column to the right.
		/// </summary>
		public TVSwitchCell(bool showImage = false) : base()
		{
			IsEnabled = true;

			// Define Grid Columnds
			Cell.ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width=50 } };
			// Columns become 40 | star | 50 with an image, otherwise star | 50.
			if (showImage)
			{
				Cell.ColumnDefinitions.Insert(0, new ColumnDefinition { Width = 40 });
			}

			if (showImage)
			{
				Image imageIcon = new Image()
				{
					HeightRequest = 30,
					HorizontalOptions = LayoutOptions.Start
				};
				// The image and both labels are kept out of the accessibility tree so the reader
				// announces the stack once, with help text that also mentions the switch position.
				AutomationProperties.SetIsInAccessibleTree(imageIcon, false);
				imageIcon.SetBinding(Image.SourceProperty, "ImageSource");
				Cell.Children.Add(imageIcon, 0, 0);
			}

			StackLayout stackLayout = new StackLayout()
			{
				VerticalOptions = LayoutOptions.Center
			};
			AutomationProperties.SetIsInAccessibleTree(stackLayout, true);
			stackLayout.SetBinding(AutomationProperties.HelpTextProperty, nameof(AccessibilityHelpTextWithSwitchPosition));
			Cell.Children.Add(stackLayout, showImage ? 1 : 0, 0);

			// Create Labels
			TextLabel = new Label()
			{
				FontSize = TVTableView.GetFontSize((int)DetailFontSize)
			};
			TextLabel.SetDynamicResource(Label.TextColorProperty, "SectionCellPrimaryTextColor");
			TextLabel.SetBinding(Label.TextProperty, "Text");
			// IsEnabled binds to the cell explicitly through Source, whereas Text and Detail bind
			// by path against the binding context.
			TextLabel.SetBinding(Label.IsEnabledProperty, new Binding { Source = this, Path = "IsEnabled" });
			AutomationProperties.SetIsInAccessibleTree(TextLabel, false);
			stackLayout.Children.Add(TextLabel);

			var detailLabel = new Label()
			{
				FontSize = TVTableView.GetFontSize((int)TextFontSize)
			};
			detailLabel.SetDynamicResource(Label.TextColorProperty, AppProps.SectionCellSecondaryTextColor);
			detailLabel.SetBinding(Label.TextProperty, "Detail");
			detailLabel.SetBinding(Label.IsEnabledProperty, new Binding { Source = this, Path = "IsEnabled" });
			// Visibility follows Detail through NotEmptyToBooleanConverter, resolved against the
			// binding context like the label's text.
			detailLabel.SetBinding(Label.IsVisibleProperty, new Binding
			{
				Path = "Detail",
				Converter = new NotEmptyToBooleanConverter()
			});
			AutomationProperties.SetIsInAccessibleTree(detailLabel, false);
			stackLayout.Children.Add(detailLabel);

			// Create on/off switch
			Switch = CreateSwitch();
			// Every switch change is copied into IsOn, which re-runs the colour logic; subscribers
			// to the cell's StateChanged hear only concrete values set while the switch is not
			// busy.
			Switch.StateChanged += (sender, e) =>
			{
				IsOn = (sender as SfSwitch).IsOn;

				if (!Switch.IsBusy)
				{
					if (StateChanged != null)
					{
						if (IsOn.HasValue)
							StateChanged(this, new EventArgs());
					}
				}
			};
			Switch.SetBinding(SfSwitch.IsEnabledProperty, new Binding { Source = this, Path = nameof(IsEnabled) });
			// The switch itself gets the shorter help text, without the position phrase.
			Switch.SetBinding(AutomationProperties.HelpTextProperty, nameof(AccessibilityHelpText));
			Switch.VerticalOptions = LayoutOptions.Center;
			Cell.Children.Add(Switch, showImage ? 2 : 1, 0);
		}

		private SfSwitch Switch { get; set; }
		private Label TextLabel { get; set; }

		/// <summary>
		/// The switch starts indeterminate with a null value; the first IsOn assignment decides
		/// whether that permission stays.
		/// </summary>
		private SfSwitch CreateSwitch()
		{
			var switchElement = new SfSwitch()
			{
				AllowIndeterminateState = true,
				IsOn = null,
				VisualType = VisualType.Cupertino
			};

			// Read once here, so the off and border colours are fixed at creation rather than
			// following later resource changes.
			var inactiveColor = App.LookupResource<Color>("SfSwitchOffBackgroundColor");

			// Switch On
			var switchOnSettings = new DefaultSwitchSettings<OnState>()
			{
				ThumbColor = Color.White,
				ThumbBorderColor = inactiveColor,
				TrackColor = Color.LimeGreen,
				TrackBorderColor = Color.LimeGreen,
			};

			// Switch Off
			var switchOffSettings = new DefaultSwitchSettings<OffState>()
			{
				ThumbColor = Color.White,
				ThumbBorderColor = inactiveColor,
				TrackColor = inactiveColor,
				TrackBorderColor = inactiveColor,
			};

			// Switch Indeterminate
			var switchIndeterminateSettings = new DefaultSwitchSettings<IndeterminateState>()
			{
				ThumbColor = Color.White,
				ThumbBorderColor = inactiveColor,
				TrackColor = Color.FromHex("FABF0C"),
				TrackBorderColor = Color.FromHex("FABF0C"),
			};

			// One visual state group swaps the whole SwitchSettings object for each of the states
			// On, Off and Indeterminate, so colours are chosen per state instead of being set
			// directly on the switch.
			var visualStates = new VisualStateGroupList();
			var commonStateGrp = new VisualStateGroup();

			var switchOn = new VisualState() { Name = "On" };
			switchOn.Setters.Add(new Setter() { Property = SfSwitch.SwitchSettingsProperty, Value = switchOnSettings });

			var switchOff = new VisualState() { Name = "Off" };
			switchOff.Setters.Add(new Setter() { Property = SfSwitch.SwitchSettingsProperty, Value = switchOffSettings });

			var switchIndeterminate = new VisualState() { Name = "Indeterminate" };
			switchIndeterminate.Setters.Add(new Setter() { Property = SfSwitch.SwitchSettingsProperty, Value = switchIndeterminateSettings });

			commonStateGrp.States.Add(switchOn);
			commonStateGrp.States.Add(switchOff);
			commonStateGrp.States.Add(switchIndeterminate);

			visualStates.Add(commonStateGrp);
			VisualStateManager.SetVisualStateGroups(switchElement, visualStates);

			return switchElement;
		}
	}
}
