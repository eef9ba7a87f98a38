/*
 * RegistrationAnswers bundles an attendance reply and its comment with the questions asked and the
 * QuestionAnswer objects that hold the replies.
 */
using System.Collections.Generic;

namespace RenveVan.Data
{
    public class RegistrationAnswers
    {
        public string Attending { get; set; }
        
        public string AttendingComment { get; set; }

        public List<Question> Questions { get; set; }

        public List<QuestionAnswer> Answers { get; set; }
    }
}
