/*
 * The statistics classes are plain records. Distribution maps each string key to per-category
 * activity entries, and Totals maps each key to summed counts.
 */
using System.Collections.Generic;

namespace RenveVan.Data
{
    public class SocialActivitiesStatistics
    {
        public Dictionary<string, IList<CategoryActivities>> Distribution { get; set; }

        public Dictionary<string, ActivityTotals> Totals { get; set; }
    }

    /// <summary>
    /// Each entry carries both the category id and the category object, plus an activity count and
    /// two string-keyed integer weight maps.
    /// </summary>
    public class CategoryActivities
    {
        public int CategoryId { get; set; }

        public SocialActivityCategory Category { get; set; }

        public int Activities { get; set; }

        public Dictionary<string, int> Weight3Y { get; set; }

        public Dictionary<string, int> Weight5Y { get; set; }
    }

    /// <summary>
    /// All six totals are int, so each sum must stay within the int range.
    /// </summary>
    public class ActivityTotals
    {
        public int Activities { get; set; }

        public int AmountCollected { get; set; }

        public int AmountDonated { get; set; }

        public int PersonsServed { get; set; }

        public int Volunteers { get; set; }

        public int HoursWorked { get; set; }
    }
}
