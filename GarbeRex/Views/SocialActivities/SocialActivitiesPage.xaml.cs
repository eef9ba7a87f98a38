/*
 * Shows a club's social activities as a table. The constructor builds a view model, subscribes to
 * its FetchCompleted event and starts a fetch. Each completed fetch rebuilds the toolbar and the
 * table from the view model's statistics and activity list. Tapping an activity or the add button
 * opens an edit page. That page's save, publish and delete events pop back to this list and fetch
 * again, which rebuilds the table once more.
 */
using System;
using System.Collections.Generic;
using RenveVan.Data;
using RenveVan.ViewModels.SocialActivities;
using GarbeRex.Controls;
using GarbeRex.Controls.TableView.SocialActivities;
using GarbeRex.Controls.TableView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.SocialActivities
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SocialActivitiesPage : IPhoneXAwareContentPage
    {
        SocialActivitiesViewModel viewModel;

        public SocialActivitiesPage(Club club)
        {
            InitializeComponent();

            Container = uxPage;

            viewModel = new SocialActivitiesViewModel(App.PhoneFeatureService, App.Service, club);
            // Subscribe before calling Fetch so the first completion is not missed, even if it is
            // raised straight away.
            viewModel.FetchCompleted += ViewModel_FetchCompleted;
            BindingContext = viewModel;

            viewModel.Fetch();
        }

        private void ViewModel_FetchCompleted(object sender, EventArgs e)
        {
            //
            // Add edit actions if allowed
            //
            if (viewModel.CanEdit)
            {
                // This handler runs after every reload, so clearing first keeps repeated fetches
                // from stacking extra add buttons.
                ToolbarItems.Clear();

                this.ToolbarItems.Add(new ToolbarItem("", "Toolbar_Add", () =>
                {
                    // Passing null opens the editor for a new activity rather than an existing
                    // one.
                    EditSocialActivity(null);
                }));
            }

            // Rebuild from scratch on every fetch, otherwise sections from the previous load would
            // stay and be duplicated.
            tableView.Clear();

            // The overview section appears only when totals exist. The link to more statistics is
            // added only when distribution data is also present.
            if(viewModel.Statistics.Totals.Count > 0)
            {
                TVTableSection section = new TVTableSection(true)
                {
                    Title = Localization.Localize.Translate("SocialActivities.Group.Overview")
                };
                section.Add(new TVSAKeyProperties(viewModel.Statistics.Totals, viewModel.AmountFormat));

                if (viewModel.Statistics.Distribution.Count > 0)
                {
                    section.Add(new TVImageCell()
                    {
                        ImageSource = "Cells_Graph",
                        Text = Localization.Localize.Translate("SocialActivities.MoreStatistics"),
                        ShowDisclosure = true,
                        Command = new Command(() =>
                        {
                            SocialActivitiesStatisticsPage page = new SocialActivitiesStatisticsPage()
                            {
                                BindingContext = this.viewModel.Statistics
                            };
                            Navigation.PushAsync(page);
                        })
                    });
                }

                tableView.Add(section);
            }

            //
            // Maintain a dictionary of sections to be reused later
            //
            Dictionary<string, TVTableSection> sectionsByTitle = new Dictionary<string, TVTableSection>();

            //
            // Add the sections
            //
            TVTableSection currentSection;

            // Sections appear in the order their title first occurs in the list, not sorted.
            foreach (var socialActivity in viewModel.SocialActivities)
            {
                // Activities without a category get no cell and do not count toward the empty hint
                // below.
                if (socialActivity.Category == null) continue;

                // Planned activities share one localized title. Others are grouped by season, for
                // example Year 2019 gives "2019-2020", or "2019-2020 • name" when a president is
                // set. Different presidents therefore split a season into separate sections.
                string title = socialActivity.Status.Equals("PLANNED") ?
                    Localization.Localize.Translate("SocialActivities.Group.Planned") :
                    string.Format("{0}-{1}", socialActivity.Year, socialActivity.Year + 1);

                if (!string.IsNullOrEmpty(socialActivity.President))
                {
                    title += " • " + socialActivity.President;
                }

                // The dictionary keeps one section per title. A new title creates a section and
                // appends it to the table immediately.
                if (!sectionsByTitle.ContainsKey(title))
                {
                    currentSection = new TVTableSection(true)
                    {
                        Title = title
                    };
                    
                    tableView.Add(currentSection);

                    sectionsByTitle.Add(title, currentSection);
                }
                else
                {
                    currentSection = sectionsByTitle[title];
                }

                TVImageCell activityCell = new TVImageCell()
                {
                    Text = socialActivity.Title,
                    Detail = socialActivity.Dates,
                    ShowDisclosure = true,
                    Command = new Command(() =>
                    {
                        // The foreach variable is captured fresh on each iteration, so each cell
                        // opens its own activity.
                        EditSocialActivity(socialActivity);
                    })
                };

                // The binding has a Source but no Path, so the converter receives the whole
                // activity object to choose the icon.
                activityCell.SetBinding(TVImageCell.ImageSourceProperty, new Binding { Source = socialActivity, Converter = new ValueConverters.SocialActivityIconConverter() });

                currentSection.Add(activityCell);
            }

            //
            // Set visibility of empty statement
            //
            bool visible = sectionsByTitle.Count == 0;

            uxHintEmpty.IsVisible = visible && viewModel.CanEdit;
        }

        private void EditSocialActivity(SocialActivity socialActivity)
        {
            SocialActivityViewModel activityViewModel = new SocialActivityViewModel(App.PhoneFeatureService, App.Service, viewModel.Club, viewModel.AmountCurrency, socialActivity, viewModel.Categories);

            // Save and publish show a thank-you notice before returning. Delete returns without
            // one.
            activityViewModel.SaveCompleted += ThankYouBackToListAndReload;
            activityViewModel.PublishCompleted += ThankYouBackToListAndReload;
            activityViewModel.DeleteCompleted += BackToListAndReload;

            SocialActivityPage page = new SocialActivityPage()
            {
                BindingContext = activityViewModel
            };

            // The view model gets this list page, not the edit page created above.
            activityViewModel.Page = this;

            Navigation.PushAsync(page);
        }

        private void ThankYouBackToListAndReload(object sender, EventArgs e)
        {
            App.PhoneFeatureService.Notify(Localization.Localize.Translate("SocialActivity.Message.ThankYou"));
            BackToListAndReload(sender, e);
        }

        private void BackToListAndReload(object sender, EventArgs e)
        {
            // Pop the edit page, then fetch again. The fetch raises FetchCompleted, which rebuilds
            // the table with the changes.
            Navigation.PopAsync();
            viewModel.Fetch();
        }
    }
}
