/*
 * Messages holds string constants naming app events and commands, such as authentication, feature
 * locking, event reminders, inbox refresh and orientation change. Each value is its constant's
 * name in upper snake case, and all eighteen values are distinct.
 */
namespace RenveVan
{
    /// <summary>
    /// Const values are compiled into every referencing assembly, so changing one requires
    /// rebuilding those callers as well.
    /// </summary>
    public static class Messages
    {
        public const string Authentication = "AUTHENTICATION";
        
        public const string FeaturesUnlocked = "FEATURES_UNLOCKED";
        
        public const string FeaturesLocked = "FEATURES_LOCKED";
        
        public const string MemberLoaded = "MEMBER_LOADED";
        
        public const string UsernameChanged = "USERNAME_CHANGED";
        
        public const string RefreshShortcuts = "REFRESH_SHORTCUTS";
        
        public const string EventsUpdating = "EVENTS_UPDATING";
        
        public const string EventsUnanswered = "EVENTS_UNANSWERED";
        
        public const string CanReviewEventTickets = "CAN_REVIEW_EVENT_TICKETS";
        
        public const string Accept = "ACCEPT";
        
        public const string Decline = "DECLINE";
        
        public const string PingEvents = "PING_EVENTS";
        
        public const string EventToday = "EVENT_TODAY";
        
        public const string EventTomorrow = "EVENT_TOMORROW";
        
        public const string EventSoon = "EVENT_SOON";
        
        public const string RefreshInbox = "REFRESH_INBOX";
        
        public const string NewsSubscriptionUpdated = "NEWS_SUBSCRIPTION_UPDATED";
        
        public const string OrientationChanged = "ORIENTATION_CHANGED";
    }
}
