/*
 * Lets the user edit a social activity's category on a page bound to its view model. When the
 * binding context becomes that view model, its errors are sent to crash tracking and shown in an
 * alert, and the category picker is set to the activity's current category. Picking a category
 * writes it back to the activity.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using RenveVan.ViewModels.SocialActivities;
using GarbeRex.Views.SocialActivities;
using Localization;

namespace GarbeRex.Views.SocialActivities
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SocialActivityPage : IPhoneXAwareContentPage
	{
		private SocialActivityViewModel viewModel;

		public SocialActivityPage()
		{
			InitializeComponent();
			this.Container = this.uxPage;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			this.viewModel = this.BindingContext as SocialActivityViewModel;
			if (this.viewModel == null) return;

			this.viewModel.Error += (sender, e) =>
			{
				Crashes.TrackError(e.Exception);
				DisplayAlert(Localize.Translate("Dialog.Error.Title"), e.Exception.Message, "OK");
			};

			this.BindingContext = this.viewModel;

			if (this.viewModel.SocialActivity.Category != null)
			{
				var i = 0;
				// Finds the category's position by == (for example, categories A, B, C with B
				// selected give index 1); with no match the picker keeps its selection.
				foreach (var category in this.viewModel.Categories)
				{
					if (category == this.viewModel.SocialActivity.Category)
					{
						this.uxCategory.SelectedIndex = i;
						break;
					}
					i++;
				}
			}
		}

		void Category_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			var picker = sender as Picker;
			// Setting SelectedIndex above also raises this event, which writes the matched
			// category back to the activity.
			this.viewModel.SocialActivity.Category = (RenveVan.Data.SocialActivityCategory)picker.SelectedItem;
		}
	}
}
