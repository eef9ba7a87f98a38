/*
 * Carries a member's identity as event data. It can be built empty, from a full Member, or from a
 * search-history entry.
 */
using System;
using RenveVan.Data;

namespace RenveVan.EventArguments
{
    public class MemberEventArgs : EventArgs
    {
        public int Id { get; private set; }
        public string Uuid { get; private set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Tag { get; set; }
        public Member Member { get; private set; }

        public MemberEventArgs()
        {
        }

        /// <summary>
        /// Copies the identifying fields and keeps a reference to the Member; member must not be
        /// null.
        /// </summary>
        public MemberEventArgs(Member member)
        {
            this.Id = member.Id;
            this.Uuid = member.Uuid;
            this.Name = member.Name;
            this.FirstName = member.FirstName;
            this.LastName = member.LastName;
            this.Email = member.Email;
            this.Member = member;
        }

        /// <summary>
        /// Only Uuid and Name are available here, so Id stays 0 and Member stays null. Handlers
        /// must check Member before using it.
        /// </summary>
        public MemberEventArgs(SearchHistoryMember member)
        {
            this.Uuid = member.Uuid;
            this.Name = member.Name;
        }
    }
}
