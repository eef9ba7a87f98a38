/*
 * SocialActivitiesData groups social activities with their currency code, categories, statistics
 * and an edit-permission flag.
 */
using System.Collections.Generic;

namespace RenveVan.Data
{
    public class SocialActivitiesData
    {
        public IList<SocialActivity> SocialActivities { get; set; }

        public string AmountCurrency { get; set; }

        public IList<SocialActivityCategory> Categories { get; set; }

        public SocialActivitiesStatistics Statistics { get; set; }

        public bool CanEdit { get; set; }
    }
}
