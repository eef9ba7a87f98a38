/*
 * Builds a modal page that edits a single property of a PropertyViewModel, choosing its editor
 * each time the binding context changes, according to the view model's Type. Most editors bind
 * straight to the view model's "Value" or "Address.*" paths, so edits reach the view model as the
 * user types, while radio buttons and the address pickers write through event handlers instead.
 * The toolbar's Save checks numeric input, persists when PersistAutomatically is set and closes
 * the modal. Cancel restores the earlier value before closing. The address editor may have to
 * fetch countries first, and its pickers are only filled once they have arrived.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using RenveVan.Data;
using RenveVan.ViewModels;
using GarbeRex.Controls;
using Localization;
using Syncfusion.SfPicker.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditPropertyPage : ContentPage
	{
		/// <summary>
		/// The view model.
		/// </summary>
		PropertyViewModel viewModel;

		/// <summary>
		/// Constructor.
		/// </summary>
		public EditPropertyPage()
		{
			InitializeComponent();

			// Clearing first leaves Save and Cancel as the page's only toolbar items; Cancel's
			// priority of -1 orders it apart from Save.
			ToolbarItems.Clear();

			//
			// Add the save button.
			//
			ToolbarItems.Add(new ToolbarItem(Localize.Translate("Action.Save"), "", this.OnSave));

			//
			// Add the cancel button.
			//
			ToolbarItems.Add(new ToolbarItem(Localize.Translate("Action.Cancel"), "", this.OnCancel, priority: -1));
		}

		/// <summary>
		/// Invoked when the binding context has changed.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// A context that is not a PropertyViewModel returns early and leaves the previous
			// Content untouched; otherwise the whole layout is rebuilt from scratch.
			viewModel = BindingContext as PropertyViewModel;
			if (viewModel == null)
				return;

			var layout = new StackLayout { Padding = Styles.FormStyles.ListItemPadding(), VerticalOptions = LayoutOptions.Fill };

			// By default the editor is scrolled and titled by a floating hint; each case below
			// switches off what it cannot use.
			bool useScroll = true;
			bool wantTitle = true;
			View editView = null;
			View focusEntry = null;
			// A type with no case leaves editView null, so the page shows only an empty padded
			// layout.
			switch (viewModel.Type)
			{
				case PropertyViewModel.PropertyType.Text:
					focusEntry = editView = CreateInputText();
					break;
				case PropertyViewModel.PropertyType.Numeric:
					focusEntry = editView = CreateInputNumeric();
					wantTitle = false;
					break;
				case PropertyViewModel.PropertyType.Radio:
					focusEntry = editView = CreateInputRadio();
					useScroll = false;
					wantTitle = false;
					break;
				case PropertyViewModel.PropertyType.Textarea:
					focusEntry = editView = CreateInputTextarea();
					break;
				case PropertyViewModel.PropertyType.Email:
					focusEntry = editView = CreateInputText(Keyboard.Email);
					break;
				case PropertyViewModel.PropertyType.Telephone:
					focusEntry = editView = CreateInputText(Keyboard.Telephone);
					break;
				case PropertyViewModel.PropertyType.Url:
					focusEntry = editView = CreateInputText(Keyboard.Url);
					break;
				case PropertyViewModel.PropertyType.NullableYearDate:
					editView = CreateNullableYearDatePicker();
					useScroll = false;
					wantTitle = false;
					break;
				case PropertyViewModel.PropertyType.StructuredAddress:
					// The address editor builds its own hinted fields, so it hands back its street
					// entry through the out parameter as the control to focus.
					editView = CreateStructuredAddress(out focusEntry);
					wantTitle = false;
					break;
			}

			if (editView != null)
			{
				// With a title, the bound "Title" becomes the SfTextInputLayout hint; without one,
				// a separate label is placed above the editor.
				if (wantTitle)
				{
					var inputLayout = new SfTextInputLayout { InputView = editView };
					inputLayout.SetBinding(SfTextInputLayout.HintProperty, "Title");
					layout.Children.Add(inputLayout);
				}
				else
				{
					layout.Children.Add(CreateTitleLabel());
					layout.Children.Add(editView);
				}
			}

			// Radio groups and the year picker are placed directly rather than in a ScrollView.
			if (useScroll)
				Content = new ScrollView { Content = layout };
			else
				Content = layout;

			//
			// If the edit widget is a text entry, focus the entry as this will trigger the soft keyboard.
			//
			if (focusEntry != null)
			{
				// Returning false makes the timer fire once, half a second after the new content
				// is assigned; the date picker leaves focusEntry null and gets no focus.
				Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
					{
						focusEntry.Focus();
						return false;
					}
				);
			}
		}

		/// <summary>
		/// Create a text entry.
		/// </summary>
		View CreateInputText(Keyboard keyboard = null)
		{
			//
			// Create the text entry using a clearable entry.
			//
			var entry = new ClearableEntry();
			entry.SetBinding(Entry.TextProperty, "Value");

			//
			// If a keyboard was specified use it, otherwise leave it blank for the default.
			//
			if (keyboard != null)
				entry.Keyboard = keyboard;

			return entry;
		}

		/// <summary>
		/// Builds a numeric spinner with 40-unit image buttons, bound to the same "Value" path as
		/// the text editors.
		/// </summary>
		View CreateInputNumeric()
		{
			var updown = new Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown { HeightRequest = 40 };
			updown.DecrementButtonSettings = new Syncfusion.SfNumericUpDown.XForms.UpDownButtonSettings
			{
				ButtonHeight = 40,
				ButtonWidth = 40,
				ButtonView = new Grid
				{
					HeightRequest = 40,
					WidthRequest = 40,
					Children =
					{
						new Image { Source = "Misc_Decrement", Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center }
					}
				}
			};
			updown.IncrementButtonSettings = new Syncfusion.SfNumericUpDown.XForms.UpDownButtonSettings
			{
				ButtonHeight = 40,
				ButtonWidth = 40,
				ButtonView = new Grid
				{
					HeightRequest = 40,
					WidthRequest = 40,
					Children =
					{
						new Image { Source = "Misc_Increment", Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center }
					}
				}
			};

			// Whatever text the spinner writes to Value may carry a decimal suffix, which OnSave
			// strips on Android before parsing.
			updown.SetBinding(Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown.ValueProperty, "Value");

			return updown;
		}

		/// <summary>
		/// Create a radio group with options listed down the page.
		/// </summary>
		View CreateInputRadio()
		{
			SfRadioGroup group = new SfRadioGroup();

			// One button per choice, and only a choice equal to the current Answer starts checked.
			foreach (var option in viewModel.QuestionAnswer.Choices)
			{
				var button = new SfRadioButton
				{
					Text = option,
					IsChecked = option.Equals(viewModel.QuestionAnswer.Answer),
					LineBreakMode = Syncfusion.XForms.Buttons.LineBreakMode.WordWrap,
					Margin = new Thickness(0, 10)
				};
				// The selection is not bound; it reaches the view model only through this handler.
				button.StateChanged += Option_StateChanged;

				group.Children.Add(button);
			}
					
			return group;
		}
		void Option_StateChanged(object sender, StateChangedEventArgs e)
		{
			// IsChecked is nullable, and only a change to true writes Value, so the unchecked
			// event from the previously selected button is ignored.
			if (e.IsChecked.HasValue && e.IsChecked.Value)
				viewModel.Value = (sender as SfRadioButton).Text;
		}

		/// <summary>
		/// Create a text area.
		/// </summary>
		View CreateInputTextarea()
		{
			//
			// Create the text area.
			//
			var editor = new Editor { VerticalOptions = LayoutOptions.FillAndExpand, AutoSize = EditorAutoSizeOption.TextChanges };
			editor.SetBinding(Editor.TextProperty, "Value");

			return editor;
		}

		View CreateNullableYearDatePicker()
		{
			// If the current year is Y, the picker offers years from Y - 105 through Y - 16.
			var picker = new Controls.NullableDatePicker(DateTime.Today.Year - 105, DateTime.Today.Year - 16, true, true) { ShowHeader = false, ShowColumnHeader = false, ShowFooter = false };
			picker.SetBinding(SfPicker.SelectedItemProperty, "Value", converter: new ValueConverters.NullableDateConverter(true));

			return picker;
		}

		View CreateStructuredAddress(out View focusEntry)
		{
			StackLayout address = new StackLayout();

			// The street entry is both the first field and the one focused when the page opens.
			var street = focusEntry = new ClearableEntry();
			street.SetBinding(Entry.TextProperty, "Address.Street");

			address.Children.Add(new SfTextInputLayout
			{
				InputView = street,
				Hint = Localize.Translate("EditProperty.StructuredAddress.Street")
			});

			var pobox = new ClearableEntry();
			pobox.SetBinding(Entry.TextProperty, "Address.PoBox");

			address.Children.Add(new SfTextInputLayout
			{
				InputView = pobox,
				Hint = Localize.Translate("EditProperty.StructuredAddress.PoBox")
			});

			var postalCode = new ClearableEntry();
			postalCode.SetBinding(Entry.TextProperty, "Address.PostalCode");

			address.Children.Add(new SfTextInputLayout
			{
				InputView = postalCode,
				Hint = Localize.Translate("EditProperty.StructuredAddress.PostalCode")
			});

			var city = new ClearableEntry();
			city.SetBinding(Entry.TextProperty, "Address.City");

			address.Children.Add(new SfTextInputLayout
			{
				InputView = city,
				Hint = Localize.Translate("EditProperty.StructuredAddress.City")
			});

			var statePicker = new Picker();
			var stateInput = new SfTextInputLayout
			{
				InputView = statePicker,
				Hint = Localize.Translate("EditProperty.StructuredAddress.State")
			};
			// The state field stays hidden until a country with states sets HasStates.
			stateInput.SetBinding(IsVisibleProperty, "HasStates");
			address.Children.Add(stateInput);

			var countryPicker = new Picker();
			// This binding to Countries coexists with the ItemsSource assigned directly in
			// SetUpCountryAndStatePickers.
			countryPicker.SetBinding(Picker.ItemsSourceProperty, "Countries");
			address.Children.Add(new SfTextInputLayout
			{
				InputView = countryPicker,
				Hint = Localize.Translate("EditProperty.StructuredAddress.Country")
			});

			//
			// Fetch countries if not loaded.
			//
			if (viewModel.Countries == null || viewModel.Countries.Count == 0)
			{
				// This handler removes itself at the first completed fetch and then fires
				// SetUpCountryAndStatePickers. The pickers are filled only after the countries arrive.
				EventHandler fetched = null;
				fetched = (object sender, EventArgs e) =>
				{
					viewModel.FetchCountriesCompleted -= fetched;
					SetUpCountryAndStatePickers(countryPicker, statePicker);
				};
				viewModel.FetchCountriesCompleted += fetched;
				// The handler is subscribed before the fetch starts, so a completion raised during
				// this call is not missed.
				viewModel.FetchCountries();
			}
			else
			{
				SetUpCountryAndStatePickers(countryPicker, statePicker);
			}

			return address;
		}

		/// <summary>
		/// Fills the country picker, then wires the country and state pickers to the view model's
		/// address. Call it only once Countries has been loaded.
		/// </summary>
		void SetUpCountryAndStatePickers(Picker countryPicker, Picker statePicker)
		{
			countryPicker.ItemsSource = viewModel.Countries;
			// This handler is attached before the saved country is preselected below, so that
			// preselection runs it too, loading that country's states and selecting the saved
			// state.
			countryPicker.SelectedIndexChanged += (object sender, EventArgs e) =>
			{
				var country = (sender as Picker).SelectedItem as Country;
				if (country != null)
				{
					viewModel.Address.Country = country.Id;
					// HasStates drives the state field's visibility through the binding set up in
					// CreateStructuredAddress.
					viewModel.HasStates = country.States.Count > 0;
					if (viewModel.HasStates)
					{
						var states = new ObservableCollection<State>(country.States);
						statePicker.ItemsSource = states;

						// The saved state Id is looked up in the new list so the picker shows it,
						// and an empty Id selects nothing.
						if (!string.IsNullOrEmpty(viewModel.Address.State))
						{
							foreach (var state in states)
							{
								if (state.Id.Equals(viewModel.Address.State))
								{
									statePicker.SelectedItem = state;
									break;
								}
							}
						}
					}

					//
					// Clear the state field if the country does not have states, or not this one.
					//
					if (!viewModel.HasStates || !country.States.Any(state => state.Id.Equals(viewModel.Address.State)))
						viewModel.Address.State = null;
				}
			};

			foreach (var country in viewModel.Countries)
			{
				// Countries are matched by Id; with no match no country is selected and HasStates
				// keeps its prior value.
				if (country.Id.Equals(viewModel.Address.Country))
				{
					countryPicker.SelectedItem = country;
					viewModel.HasStates = country.States.Count > 0;
					break;
				}
			}

			// Each state pick stores only the state's Id, and a null selection leaves the saved
			// state unchanged.
			statePicker.SelectedIndexChanged += (object sender, EventArgs e) =>
			{
				var state = (sender as Picker).SelectedItem as State;
				if (state != null)
				{
					viewModel.Address.State = state.Id;
				}
			};
		}

		/// <summary>
		/// Create a title label for the entry.
		/// </summary>
		View CreateTitleLabel()
		{
			var titleLabel = new Label { FontSize = Styles.FormStyles.TextFontSize };
			titleLabel.SetBinding(Label.TextProperty, "Title");
			titleLabel.SetDynamicResource(Label.TextColorProperty, "TextSecondaryColor");

			// The 20-unit top padding separates the title from the content above it.
			StackLayout layout = new StackLayout { Padding = new Thickness(0, 20, 0, 0) };
			layout.Children.Add(titleLabel);

			return layout;
		}

		/// <summary>
		/// Action for the cancel button.
		/// </summary>
		protected void OnCancel()
		{
			//
			// Restore the original value.
			//
			viewModel.Value = viewModel.QuestionAnswer != null ? viewModel.QuestionAnswer.Answer : viewModel.OriginalValue;
			// Address fields are bound directly to Address.*, so Value alone cannot undo them;
			// re-setting Field is what refreshes them.
			if (viewModel.Address != null)
			{
				//
				// Refresh the address properties by re-assigning the field.
				//
				viewModel.Field = viewModel.Field;
			}

			//
			// Close the modal window.
			//
			Navigation.PopModalAsync();
		}

		/// <summary>
		/// Action for the save button.
		/// </summary>
		protected void OnSave()
		{
			//
			// Strip the trailing decimal number on Android.
			//
			if (viewModel.Type.Equals(PropertyViewModel.PropertyType.Numeric))
			{
				// An empty value skips the numeric check and is saved as it is.
				if (!string.IsNullOrEmpty(viewModel.Value))
				{
					if (Device.RuntimePlatform.Equals("Android"))
					{
						// For example "12.0" becomes "12", which then parses; "12.5" is left as it
						// is and fails below.
						if (viewModel.Value.EndsWith(".0", StringComparison.CurrentCulture))
							viewModel.Value = viewModel.Value.Substring(0, viewModel.Value.Length - 2);
					}

					// Non-integers and negatives show an error and return, keeping the page open
					// without persisting; a valid number goes on to be persisted if
					// PersistAutomatically is set, and the modal is closed.
					if (!Int32.TryParse(viewModel.Value, out int number) || number < 0)
					{
						DisplayAlert(Localize.Translate("Dialog.Error.Title"), Localize.Translate("EditProperty.NotNumeric"), "OK");
						return;
					}
				}
			}

			//
			// Save the property value.
			//
			if (viewModel.PersistAutomatically)
				viewModel.Persist();

			//
			// Close the modal window.
			//
			Navigation.PopModalAsync();
		}
	}
}
