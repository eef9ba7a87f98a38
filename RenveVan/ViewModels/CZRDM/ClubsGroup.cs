/*
 * Splits clubs into titled groups for a grouped list, either by the first character of each club's
 * sorting name or by the year of its charter night. CreateGroups sorts the clubs first and then
 * fills the groups in that order, so clubs stay sorted within each group. Each group exposes its
 * clubs through Clubs and also by enumeration.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RenveVan.Data;

namespace RenveVan.ViewModels.CZRDM
{
    public class ClubsGroup : IEnumerable<Club>
    {
        public enum Sorting
        {
            Name,
            CharterNight
        }

        public string Title { get; private set; }
        public string ShortTitle { get; private set; }
        public List<Club> Clubs { get; private set; }

        public ClubsGroup(string title)
        {
            // ShortTitle starts equal to Title; both hold the group key, such as "1985" or "B".
            Title = ShortTitle = title;
            Clubs = new List<Club>();
        }

        public static ObservableCollection<ClubsGroup> CreateGroups(IEnumerable<Club> clubs, Sorting sorting)
        {
            IEnumerable<Club> orderedClubs;
            switch (sorting)
            {
                case Sorting.CharterNight:
                    orderedClubs = clubs.OrderBy((x) => x.CharterNight);
                    break;
                case Sorting.Name:
                default:
                    orderedClubs = clubs.OrderBy((x) => x.SortingName);
                    break;
            }

            var map = new Dictionary<string, ClubsGroup>();
            foreach (var item in orderedClubs)
            {
                string key;
                switch (sorting)
                {
                    case Sorting.CharterNight:
                        // Clubs without a charter night share the group "?"; a charter night in
                        // March 1985 gives the key "1985".
                        key = !item.CharterNight.HasValue ? "?" : item.CharterNight.Value.ToString("yyyy");
                        break;
                    case Sorting.Name:
                    default:
                        // SortingName must be non-null and non-empty, since Substring(0, 1) throws
                        // otherwise; "Brussels" gives the key "B".
                        key = item.SortingName.Substring(0, 1);
                        break;
                }
                ClubsGroup group;
                if (!map.TryGetValue(key, out group))
                {
                    group = new ClubsGroup(key);
                    map.Add(key, group);
                }
                group.Clubs.Add(item);
            }

            // Groups are reordered by title with the default string comparer, whatever order the
            // clubs were met in.
            return new ObservableCollection<ClubsGroup>(map.Values.OrderBy((x) => x.Title));
        }

        IEnumerator<Club> IEnumerable<Club>.GetEnumerator()
        {
            return Clubs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Clubs.GetEnumerator();
        }
    }
}
