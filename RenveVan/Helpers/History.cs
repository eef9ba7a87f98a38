/*
 * Keeps an observable, most-recent-first list of searched members. The list is loaded from
 * Settings.SearchHistory when the class is first used and written back after every change. Adding
 * moves an entry with the same Uuid to the front and caps the list at 15 entries.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RenveVan.Data;

namespace RenveVan.Helpers
{
    public static class History
    {
        private const int MaxRecentMembers = 15;

        static History()
        {
            RecentMembers = new ObservableCollection<SearchHistoryMember>();

            foreach (var entry in Settings.SearchHistory)
            {
                // A stored line that SearchHistoryMember cannot be built from is skipped, so one
                // bad line does not stop the rest from loading.
                try {
                    RecentMembers.Add(new SearchHistoryMember(entry));
                } catch (System.Exception ex) {
                    // ignored
                }
            }
        }
        
        public static ObservableCollection<SearchHistoryMember> RecentMembers { get; }

        public static void AddRecentMember(Member member)
        {
            // Check for already existing member
            foreach (var recentMember in RecentMembers)
            {
                // Removing inside the foreach works only because the loop breaks right after;
                // continuing would throw on the modified collection.
                if (recentMember.Uuid == member.Uuid)
                {
                    RecentMembers.Remove(recentMember);
                    break;
                }
            }
            
            RecentMembers.Insert(0, new SearchHistoryMember
            {
                Uuid = member.Uuid,
                Name = member.NameAndFunctionCode,
            });

            // Drops the oldest entries from the end until at most MaxRecentMembers remain.
            while (RecentMembers.Count > MaxRecentMembers)
            {
                RecentMembers.RemoveAt(RecentMembers.Count - 1);
            }

            PersistRecentMembers();
        }

        public static void RemoveRecentMember(SearchHistoryMember member)
        {
            RecentMembers.Remove(member);
            PersistRecentMembers();
        }

        public static void ClearRecentMembers()
        {
            RecentMembers.Clear();
            PersistRecentMembers();
        }

        /// <summary>
        /// Each entry is stored through ToString, and the SearchHistoryMember string constructor
        /// used at load must accept that form.
        /// </summary>
        private static void PersistRecentMembers()
        {
            List<string> stringList = new List<string>();

            foreach (var recentMember in RecentMembers)
            {
                stringList.Add(recentMember.ToString());
            }

            Settings.SearchHistory = stringList.ToArray();
        }
    }
}
