/*
 * Modal page for editing social network handles. When a SocialNetworksViewModel becomes the
 * binding context, it builds an explanation label and one text field per network, each two-way
 * bound to the property of the same name on the view model's Networks object. Leaving a field runs
 * Sanitize for that network and sets the field's error state from the result. Saving unfocuses the
 * fields and then executes SaveCommand; the view model's SaveCompleted event closes the page and
 * its Error event shows an alert.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenveVan.Data;
using RenveVan.ViewModels;
using RenveVan.ViewModels.Persons;
using GarbeRex.Styles;
using GarbeRex.Controls;
using Syncfusion.XForms.TextInputLayout;
using GarbeRex.Views;

namespace GarbeRex.Views.Persons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditSocialNetworksPage : IPhoneXAwareContentPage
    {
        /// <summary>
        /// Set from the binding context; while it is null, OnSave does nothing and no fields are
        /// built.
        /// </summary>
        SocialNetworksViewModel viewModel;
        /// <summary>
        /// Holds each entry made by CreateField, so OnSave can take focus away from all of them.
        /// </summary>
        List<ClearableEntry> entries = new List<ClearableEntry>();

        public EditSocialNetworksPage()
        {
            InitializeComponent();

            Container = UxPage;

            ToolbarItems.Clear();
            ToolbarItems.Add(new ToolbarItem(Localization.Localize.Translate("Action.Save"), "", OnSave));
            // Cancel closes the modal page without running SaveCommand, so unsaved edits are not
            // saved.
            ToolbarItems.Add(new ToolbarItem(Localization.Localize.Translate("Action.Cancel"), "", () => {
                Navigation.PopModalAsync();
            }, ToolbarItemOrder.Default, -1));
        }

        public void OnSave()
        {
            if (viewModel == null)
                return;

            // Removing focus from a field still being edited lets its Unfocused handler sanitize
            // the value before the save runs.
            foreach (var entry in entries)
                entry.Unfocus();

            viewModel.SaveCommand?.Execute(null);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            viewModel = BindingContext as SocialNetworksViewModel;

            if (viewModel == null)
                return;

            viewModel.Error += (sender, e) =>
            {
                DisplayAlert(Localization.Localize.Translate("Dialog.Error.Title"), e.Exception.Message, "OK");
            };

            viewModel.SaveCompleted += (sender, e) =>
            {
                Navigation.PopModalAsync();
            };

            // The whole field list is rebuilt for each new view model, using padding for the
            // current orientation.
            UxContainer.Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = FormStyles.ListItemPadding(GetOrientation()),
                Children = {
                    new Label
                    {
                        Text = Localization.Localize.Translate("EditSocialNetwork.Explanation")
                    },
                    CreateField(viewModel, "Skype"),
                    CreateField(viewModel, "Twitter"),
                    CreateField(viewModel, "Facebook"),
                    CreateField(viewModel, "LinkedIn"),
                    CreateField(viewModel, "Xing"),
                    CreateField(viewModel, "Instagram"),
                    CreateField(viewModel, "Flickr"),
                    CreateField(viewModel, "YouTube"),
                    CreateField(viewModel, "Pinterest"),
                }
            };
        }

        View CreateField(SocialNetworksViewModel viewModel, string type)
        {
            var entry = new ClearableEntry
            {
                Keyboard = Keyboard.Url
            };
            // The network name is the binding path, so each name passed here must match a property
            // on Networks; for example, "Skype" binds to Networks.Skype.
            entry.SetBinding(Entry.TextProperty, new Binding
            {
                Source = viewModel.Networks,
                Path = type,
                Mode = BindingMode.TwoWay
            });

            SfTextInputLayout inputLayout = new SfTextInputLayout
            {
                InputView = entry,
                Hint = type,
                HelperText = Localization.Localize.Translate("EditSocialNetwork.Type." + type),
                ErrorText = Localization.Localize.Translate("EditSocialNetwork.Type." + type),
                Margin = new Thickness(0, 10, 0, 0)
            };

            entry.Unfocused += (sender, e) =>
            {
                // When Sanitize returns false, the field is marked in error and shows ErrorText;
                // when it returns true, the error is cleared.
                inputLayout.HasError = !viewModel.Networks.Sanitize(type, false);
            };

            entries.Add(entry);

            return inputLayout;
        }
    }
}
