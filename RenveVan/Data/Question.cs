/*
 * Describes a question with its type, text, optional choices, and price and time texts for
 * display.
 */
using System.Collections.Generic;

namespace RenveVan.Data
{
    public class Question
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string Text { get; set; }
        public string[] Choices { get; set; }
        public string Price { get; set; }
        public string TimeSpan { get; set; }

        /// <summary>
        /// Joins the non-empty Price and TimeSpan with " | ". Price "10" and TimeSpan "1h" give "10
        /// | 1h"; only one of them gives it alone, and neither gives "". TimeSpan here is a string
        /// property, not System.TimeSpan.
        /// </summary>
        public string Infos
        {
            get
            {
                var parts = new List<string>();
                if (!string.IsNullOrEmpty(Price))
                {
                    parts.Add(Price);
                }
                if (!string.IsNullOrEmpty(TimeSpan))
                {
                    parts.Add(TimeSpan);
                }
                return string.Join(" | ", parts);
            }
        }
    }
}
