/*
 * QuestionAnswer extends Question with a user's reply and raises PropertyChanged when the reply
 * changes. A RADIO question keeps its reply in the Answer string. A CHECKBOX question keeps one
 * nullable flag per entry of Choices in Data, and Data's index lines up with Choices. GetState and
 * SetState find a choice's index through GetChoicePosition and then read or write that slot.
 * IsUnanswered uses the same type split to decide whether a reply is still missing.
 */
using System.ComponentModel;

namespace RenveVan.Data
{
    public class QuestionAnswer : Question, INotifyPropertyChanged
    {
        private string _answer;
        /// <summary>
        /// One flag per choice, where null means not chosen yet and true or false is an explicit
        /// reply.
        /// </summary>
        private bool?[] _data;

        public QuestionAnswer()
        {
        }

        public QuestionAnswer(Question question)
        {
            Id = question.Id;
            Type = question.Type;
            Text = question.Text;
            // Arrays are reference types, so this copy shares the question's Choices array rather
            // than duplicating it.
            Choices = question.Choices;
        }
        
        public string Answer
        {
            get => _answer;
            set
            {
                if (value == _answer) return;
                _answer = value;
                OnPropertyChanged(nameof(Answer));
            }
        }
        
        public bool?[] Data
        {
            get
            {
                // The array is created on first read, and only for CHECKBOX. For example, three
                // choices give {null, null, null}, which IsUnanswered reports as unanswered until
                // every slot is set.
                if (Type.Equals("CHECKBOX") && _data == null)
                {
                    _data = new bool?[Choices.Length];
                }

                return _data;
            }
            set
            {
                // This compares array references, so assigning a different array with equal
                // contents still raises PropertyChanged.
                if (value == _data) return;
                _data = value;
                OnPropertyChanged(nameof(Data));
            }
        }

        public bool? GetState(string choice)
        {
            if (!Type.Equals("CHECKBOX")) throw new System.NotImplementedException();

            var position = GetChoicePosition(choice);
            if (position == -1) return null;
            // If Data was replaced by an array shorter than Choices, the missing positions read as
            // false instead of indexing past the end.
            return position < Data.Length ? Data[position] : false;
        }

        public void SetState(string choice, bool? newState)
        {
            if (!Type.Equals("CHECKBOX")) throw new System.NotImplementedException();

            var position = GetChoicePosition(choice);
            // The write goes into the existing array, so no PropertyChanged is raised for Data. An
            // unknown choice is ignored.
            if (position != -1) Data[position] = newState;
        }

        private int GetChoicePosition(string choice)
        {
            // string.Equals is an exact, case-sensitive match. If Choices holds duplicates, the
            // first index wins, and no match returns -1.
            var position = -1;
            for (var i = 0; i < Choices.Length; i++)
            {
                if (!Choices[i].Equals(choice)) continue;
                
                position = i;
                break;
            }

            return position;
        }
        
        public bool IsUnanswered()
        {
            // Any type other than CHECKBOX or RADIO is always reported as answered.
            var unanswered = false;

            // A false flag counts as a reply, so only a null slot makes a CHECKBOX question
            // unanswered.
            if (Type.Equals("CHECKBOX"))
            {
                foreach (var item in Data)
                {
                    if (item != null) continue;
                    
                    unanswered = true;
                    break;
                }
            }
            else if (Type.Equals("RADIO"))
            {
                unanswered = Answer == null;
            }
            
            return unanswered;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
