/*
 * Pairs a group name with the members listed under it.
 */
using System.Collections.Generic;

namespace RenveVan.Data
{
    public class MemberGroup
    {
        public string Name { get; set; }
        public List<Member> Members { get; set; }
    }
}
