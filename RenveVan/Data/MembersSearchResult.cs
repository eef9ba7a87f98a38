/*
 * Carries a member search's results together with the integer MembersRestricted.
 */
using System.Collections.Generic;

namespace RenveVan.Data
{
    public class MembersSearchResult
    {
        public IList<Member> Members { get; set; }
        public int MembersRestricted { get; set; }
    }
}
