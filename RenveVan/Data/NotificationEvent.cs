/*
 * Names a notification target by type and id; ToString joins them, so Type "A" with Id 7 gives
 * "A:7".
 */
using System;

namespace RenveVan.Data
{
    public class NotificationEvent
    {
        public string Type { get; set; }
        public int Id { get; set; }

        public override string ToString()
        {
            return Type + ":" + Id.ToString();
        }
    }
}
