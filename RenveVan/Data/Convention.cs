/*
 * Describes a convention along with its council chairperson and that person's club. Its display
 * properties return null or a placeholder when those are absent instead of throwing.
 */
using System;
using Xamarin.Forms;

namespace RenveVan.Data
{
    public class Convention
    {
        public int Year { get; set; }
        public string Location { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Uri { get; set; }
        public Member CouncilChairperson { get; set; }
        public Club CouncilChairpersonClub { get; set; }

        /// <summary>
        /// Formats the year span that ends in Year: for Year 2024 it yields "2023/24", the second
        /// part coming from {1:yy} on January 1 of Year. Year must lie in 1 to 9999, or the
        /// DateTime constructor throws, including for the default 0.
        /// </summary>
        public string LionsYear
        {
            get
            {
                DateTime date = new DateTime(Year,1,1);
                return String.Format("{0}/{1:yy}", Year - 1, date);
            }
        }

        public string ChairpersonName
        {
            get
            {
                return CouncilChairperson?.Name;
            }
        }
        
        public Boolean ChairpersonActive
        {
            get
            {
                return CouncilChairperson != null && CouncilChairperson.Active;
            }
        }

        /// <summary>
        /// Without a chairperson, a bundled placeholder image file is returned instead of null.
        /// </summary>
        public ImageSource ChairpersonPhotoSource
        {
            get
            {
                if (CouncilChairperson == null)
                {
                    return ImageSource.FromFile("Placeholder.jpg");
                }
                return CouncilChairperson.PhotoSource;
            }
        }

        public string ChairpersonClub
        {
            get
            {
                return CouncilChairpersonClub?.Name;
            }
        }
    }
}
