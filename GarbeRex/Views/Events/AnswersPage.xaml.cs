/*
 * Shows an event's questions for one person, seeded from that person's saved answers, and above
 * them an optional section for attendance, ticket and attending comment. The Mode passed in
 * decides whether the page is read-only, has an edit toggle in the toolbar, or starts in editing
 * with the attendance section shown. The table is built once a matching binding context arrives.
 * Text answers and the comment are edited on modal pages and written back when those pages
 * disappear. Checkbox changes go straight to the service and are reverted if the call fails, and
 * HasChanged records any accepted edit.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RenveVan.Data;
using RenveVan.ViewModels;
using RenveVan.ViewModels.Events;
using GarbeRex.Controls.TableView;
using Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.Events
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnswersPage : ContentPage
    {
        // private
        AnswersViewModel viewModel;
        /// <summary>
        /// Only created in EnableModification mode; ToggleEdit relabels it between edit and cancel.
        /// </summary>
        ToolbarItem editLink;
        private bool _isEditing;
        /// <summary>
        /// Only set in ForceModification mode for a non-member when the event has a ticket;
        /// UpdateQuestionsVisibility hides it together with the questions.
        /// </summary>
        TVCell TicketCell;
        TVTextCell CommentCell;
        /// <summary>
        /// Index in tableView.Items of the first question section; the registration or comment
        /// section, if any, sits before it.
        /// </summary>
        int QuestionsStartPosition = 0;
        

        // public
        public enum Mode
        {
            /// <summary>
            /// DisableModification is read-only, EnableModification adds an edit toggle, and
            /// ForceModification starts editing and adds the attendance and ticket cells.
            /// </summary>
            DisableModification = 0,
            EnableModification = 1,
            ForceModification = 2
        }

        Mode EditingMode { get; set; }

        /// <summary>
        /// Cells bind IsEnabled and ShowDisclosure to this property by name, so PropertyChanged is
        /// raised only when the value actually changes.
        /// </summary>
        public bool IsEditing
        {
            get
            {
                return _isEditing;
            }
            set
            {
                if (value != _isEditing)
                {
                    _isEditing = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Set to true after a changed answer, a changed comment or a successful checkbox update;
        /// nothing here resets it after construction.
        /// </summary>
        public bool HasChanged { get; private set; }
        /// <summary>
        /// True in both editable modes; it makes the comment cell appear even when the person has
        /// no stored comment.
        /// </summary>
        bool IsReviewer { get; set; }

        public AnswersPage(Mode mode)
        {
            InitializeComponent();

            EditingMode = mode;
            IsReviewer = mode != Mode.DisableModification;
            HasChanged = false;

            // The toolbar is replaced by a single edit item, so editing starts off until the user
            // taps it.
            if (mode == Mode.EnableModification)
            {
                editLink = new ToolbarItem(Localize.Translate("Action.Edit"), "", () => ToggleEdit());
                ToolbarItems.Clear();
                ToolbarItems.Add(editLink);
            }
            else if (mode == Mode.ForceModification)
            {
                // ForceModification gets no toggle and stays in editing for the page's lifetime.
                IsEditing = true;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Any other binding context is ignored and no table is built.
            viewModel = BindingContext as AnswersViewModel;

            if (viewModel == null)
                return;

            InitializeTableView();
        }

        void InitializeTableView()
        {
            // Every insert below sits between BatchBegin and BatchCommit, so the table is updated
            // in one batch.
            tableView.BatchBegin();

            // Create question answer list
            var questionAnswers = new List<QuestionAnswer>();
            // Each event question gets a QuestionAnswer whose answer defaults to empty; the first
            // saved answer with the same Id supplies Answer and Data, and saved answers matching
            // no question are dropped.
            foreach (Question question in viewModel.CalendarEvent.AllQuestions)
            {
                QuestionAnswer qa = new QuestionAnswer(question);
                questionAnswers.Add(qa);
                qa.Answer = "";

                if (viewModel.Person.Answers != null)
                {
                    foreach (QuestionAnswer answer in viewModel.Person.Answers)
                    {
                        if (answer.Id == question.Id)
                        {
                            qa.Answer = answer.Answer;
                            qa.Data = answer.Data;
                            break;
                        }
                    }
                }
            }

            // Build questions
            int position = 0;
            TVTableSection registrationSection = null;
            // This matches the two conditions below, so the section is created only when it will
            // get the attending switch, the ticket cell or both.
            if (EditingMode == Mode.ForceModification && (viewModel.CalendarEvent.HasRegistration || (viewModel.CalendarEvent.HasTicket && !viewModel.Person.Type.Equals("MEMBER"))))
            {
                // Is attending section
                registrationSection = new TVTableSection(true) { Title = Localize.Translate("Event.Group.Registration") };
                tableView.Insert(position++, registrationSection);
            }

            if (EditingMode == Mode.ForceModification)
            {
                // Registred
                if (viewModel.CalendarEvent.HasRegistration)
                {
                    var isAttendingSwitch = new TVSwitchCell(false)
                    {
                        Text = String.Format(Localize.Translate("Event.Action.IsAttending"), viewModel.Person.FullName),
                        IsOn = viewModel.IsAttending
                    };
                    // Toggling asks the view model to update attendance; the questions are shown
                    // or hidden only when UpdateAttendingStatusCompleted fires, using the switch
                    // state at that moment.
                    isAttendingSwitch.StateChanged += (s, e) => viewModel.UpdateAttendingStatus(isAttendingSwitch.IsOn.Value);
                    registrationSection.Add(isAttendingSwitch);

                    viewModel.UpdateAttendingStatusCompleted += (s, e) => UpdateQuestionsVisibility(isAttendingSwitch.IsOn);
                }

                // Ticket
                if (viewModel.CalendarEvent.HasTicket && !viewModel.Person.Type.Equals("MEMBER"))
                {
                    TicketCell = new TVImageCell()
                    {
                        ImageSource = "Events_Ticket",
                        Text = Localize.Translate("Event.Ticket"),
                        ShowDisclosure = true,
                        Command = new Command(() => viewModel.FetchTicketUrl(viewModel.Person.Id))
                    };
                    registrationSection.Add(TicketCell);
                }
            }

            // Attending comment
            if (viewModel.Person.HasAdditionalInformation || IsReviewer)
            {
                // Without additional information, a reviewer still gets an empty comment cell to
                // fill in.
                var comment = viewModel.Person.HasAdditionalInformation? viewModel.Person.AdditionalInformation["comment"] : string.Empty;
                CommentCell = new TVTextCell(false)
                {
                    Detail = comment,
                    Command = new Command(() => EditAttendingComment(), () => IsEditing)
                };
                CommentCell.SetBinding(IsEnabledProperty, new Binding() { Source = this, Path = "IsEditing" });
                CommentCell.SetBinding(TVTextCell.ShowDisclosureProperty, new Binding() { Source = this, Path = "IsEditing" });

                // Without a registration section, the comment gets its own section titled with the
                // comment label and the cell has no text of its own; inside the registration
                // section, the cell carries that label instead.
                if (registrationSection == null)
                {
                    // If not already created (edition mode), create attending section
                    registrationSection = new TVTableSection(true) { Title = Localize.Translate("Event.AttendingComment") };
                    tableView.Insert(position++, registrationSection);
                }
                else
                {
                    CommentCell.Text = Localize.Translate("Event.AttendingComment");
                }
                registrationSection.Add(CommentCell);
            }

            // Questions and answers
            QuestionsStartPosition = position;
            PopulateQuestionsAndAnswers(questionAnswers, position);

            if (EditingMode == Mode.ForceModification)
            {
                // Questions start hidden unless the person is already attending.
                UpdateQuestionsVisibility(viewModel.IsAttending);
            }
            tableView.BatchCommit();
        }

        void PopulateQuestionsAndAnswers(IEnumerable<QuestionAnswer> questionAnswers, int insertPosition)
        {
            TVTableSection section = null;
            // With no HEADER question, each checkbox question gets its own section titled by its
            // text, and the next question opens a new default section. Example: TEXT, CHECKBOX,
            // TEXT becomes a Questions section, a checkbox section, then a second Questions
            // section. With any HEADER, checkboxes stay in the current section.
            bool multipleSection = true;
            foreach (QuestionAnswer qa in questionAnswers)
            {
                if (qa.Type.Equals("HEADER"))
                {
                    // If a section header is found, checkboxes stay in the current section
                    multipleSection = false;
                    break;
                }
            }

            foreach (var questionAnswer in questionAnswers)
            {
                string title = Localize.Translate("Event.Group.Questions");
                bool createNewSection = false;
                // A HEADER always opens a new section titled by its text and adds no cell itself,
                // because the switch below has no case for it.
                if (questionAnswer.Type.Equals("HEADER"))
                {
                    title = questionAnswer.Text;
                    createNewSection = true;
                }
                if (section == null || createNewSection)
                {
                    section = new TVTableSection(true) { Title = title };
                    tableView.Insert(insertPosition++, section);
                }

                switch (questionAnswer.Type)
                {
                    case "DESCRIPTION":
                        section.Add(
                            new TVTextCell(false)
                            {
                                Detail = questionAnswer.Text
                            }
                        );
                        break;
                    case "RADIO":
                    case "TEXTAREA":
                    case "NUMERIC":
                    case "TEXT":
                        var cell = new TVTextCell(false)
                        {
                            Text = questionAnswer.Text,
                            Command = new Command(() => EditProperty(questionAnswer), () => IsEditing)
                        };
                        cell.SetBinding(IsEnabledProperty, new Binding() { Source = this, Path = "IsEditing" });
                        cell.SetBinding(TVTextCell.ShowDisclosureProperty, new Binding() { Source = this, Path = "IsEditing" });
                        // Detail follows the Answer property, so the value written back after
                        // editing is what the cell shows.
                        cell.SetBinding(TVTextCell.DetailProperty, new Binding() { Source = questionAnswer, Path = "Answer" });
                        section.Add(cell);
                        break;
                    case "CHECKBOX":
                        TVTableSection checkboxSection;
                        // A checkbox that comes first in a section uses that still-empty section
                        // instead of inserting another one.
                        if (section.Count == 0 || !multipleSection)
                        {
                            checkboxSection = section;
                        }
                        else
                        {
                            checkboxSection = new TVTableSection(true) { Title = questionAnswer.Text };
                            tableView.Insert(insertPosition++, checkboxSection);
                        }
                        foreach (string val in questionAnswer.Choices)
                        {
                            // The state is nullable and is assigned as is, so the switch reflects
                            // whatever GetState reports for that choice.
                            bool? state = questionAnswer.GetState(val);
                            var switchCell = new TVSwitchCell(false)
                            {
                                Text = val,
                                Tag = questionAnswer
                            };
                            switchCell.IsOn = state;
                            switchCell.SetBinding(TVSwitchCell.IsEnabledProperty, new Binding() { Source = this, Path = "IsEditing"});
                            // Each choice becomes its own switch, and Tag carries the
                            // QuestionAnswer so the shared handler knows which question to update.
                            switchCell.StateChanged += CheckboxToggled;
                            checkboxSection.Add(switchCell);
                        }
                        if (multipleSection)
                        {
                            section = null;
                        }
                        break;
                }
            }
        }

        void UpdateQuestionsVisibility(bool? isAttending)
        {
            // A null state counts as not attending, so questions are hidden until attendance is
            // confirmed.
            bool showQuestions = isAttending == true;
            if (TicketCell != null)
            {
                TicketCell.IsVisible = showQuestions;
            }
            // Every section from QuestionsStartPosition to the end is treated as a question
            // section, including checkbox sections inserted along the way.
            for (int i = QuestionsStartPosition; i < tableView.Items.Count; i++)
            {
                tableView.Items[i].IsVisible = showQuestions;
            }
        }


        public void ToggleEdit()
        {
            IsEditing = !IsEditing;

            editLink.Text = Localize.Translate(
                 IsEditing ? "Action.Cancel" : "Action.Edit");
        }

        public void EditProperty(QuestionAnswer questionAnswer)
        {
            // Type stays at its default for any other question type; storedAnswer keeps the
            // unmodified answer so the Disappearing handler can compare against it.
            PropertyViewModel.PropertyType type = default(PropertyViewModel.PropertyType);
            string value = questionAnswer.Answer;
            string storedAnswer = questionAnswer.Answer;

            switch (questionAnswer.Type)
            {
                case "RADIO":
                    type = PropertyViewModel.PropertyType.Radio;
                    break;
                case "TEXTAREA":
                    type = PropertyViewModel.PropertyType.Textarea;
                    break;
                case "NUMERIC":
                    type = PropertyViewModel.PropertyType.Numeric;
                    // A non-integer answer is cleared and an empty one becomes "0", so "abc" and
                    // "" both open the editor as "0" while "12" stays "12".
                    if (!int.TryParse(value, out _))
                        value = null;
                    if (string.IsNullOrEmpty(value))
                        value = "0";
                    break;
                case "TEXT":
                    type = PropertyViewModel.PropertyType.Text;
                    break;
                default:
                    break;
            }

            var propertyViewModel = new PropertyViewModel(App.PhoneFeatureService, App.Service, viewModel.CalendarEvent, viewModel.Person)
            {
                QuestionAnswer = questionAnswer,
                Type = type,
                Title = questionAnswer.Text,
                Value = value
            };
            var propertyPage = new EditPropertyPage()
            {
                Title = Localize.Translate("EditProperty.Title.Answer"),
                BindingContext = propertyViewModel
            };
            // HasChanged is set only when the answer differs from the stored one, and the answer
            // is written back either way.
            propertyPage.Disappearing += (sender, e) =>
            {
                // This compares against the stored answer, so for a numeric answer coerced to "0",
                // keeping "0" still counts as a change when the stored answer differed.
                if (propertyViewModel.Value != storedAnswer)
                {
                    HasChanged = true;
                }
                questionAnswer.Answer = propertyViewModel.Value;
            };
            // The push is not awaited; the result arrives only through the Disappearing handler
            // above.
            Navigation.PushModalAsync(new NavigationPage(propertyPage));
        }

        public void EditAttendingComment()
        {
            // Value and OriginalValue both start from the text the cell shows now, not from the
            // person's stored information.
            var propertyViewModel = new PropertyViewModel(App.PhoneFeatureService, App.Service, viewModel.CalendarEvent, viewModel.Person)
            {
                Value = CommentCell.Detail,
                OriginalValue = CommentCell.Detail,
                Type = PropertyViewModel.PropertyType.Textarea,
                Title = Localize.Translate("Event.AttendingComment")
            };
            var propertyPage = new EditPropertyPage()
            {
                Title = Localize.Translate("EditProperty.Title.Answer"),
                BindingContext = propertyViewModel
            };
            propertyPage.Disappearing += (sender, e) =>
            {
                // Only a different value updates the cell and sets HasChanged; nothing in this
                // method sends the comment to the service.
                if (propertyViewModel.Value != CommentCell.Detail)
                {
                    CommentCell.Detail = propertyViewModel.Value;
                    HasChanged = true;
                }
            };

            Navigation.PushModalAsync(new NavigationPage(propertyPage));
        }

        public void CheckboxToggled(object sender, EventArgs e)
        {
            // Switches without a QuestionAnswer tag, or any other sender, are ignored.
            if (!(sender is TVSwitchCell switchCell))
                return;

            var questionAnswer = switchCell.Tag as QuestionAnswer;

            if (questionAnswer == null)
                return;

            // The token is never cancelled here; it is passed to both the service call and the
            // continuation.
            var tokenSource = new CancellationTokenSource();
            CancellationToken ct = tokenSource.Token;

            switchCell.IsBusy = true;
            // The previous state is captured before the model is updated, so a failed call can
            // restore both the model and the switch.
            var oldState = questionAnswer.GetState(switchCell.Text);
            questionAnswer.SetState(switchCell.Text, switchCell.IsOnStrict);
            // The event's AttendingComment is sent along with the changed choice on every toggle.
            App.Service.UpdateEventAnswerAsync(viewModel.CalendarEvent, viewModel.Person.Id, viewModel.CalendarEvent.AttendingComment, questionAnswer, switchCell.Text, ct).ContinueWith((t) =>
            {
                // A faulted call or a false result puts the switch and the model back to the state
                // they had before the toggle.
                if (t.IsFaulted || !t.Result)
                {
                    switchCell.IsOn = oldState;
                    questionAnswer.SetState(switchCell.Text, oldState);
                }
                else
                {
                    HasChanged = true;
                }
                // The busy indicator is cleared on every path, whether the update succeeded or was
                // reverted.
                switchCell.IsBusy = false;
            }, ct, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
