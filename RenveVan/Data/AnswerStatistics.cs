/*
 * Holds yes, no and unknown counts for one answer option.
 */
namespace RenveVan.Data
{
    public class AnswerStatistics
    {
        public string Option { get; set; }
        public int Yes { get; set; }
        public int No { get; set; }
        public int Unknown { get; set; }
    }
}
