// Stand-in for the phone's IPhoneFeatureService: device actions print what the phone does; sign-in settings persist in phone.json.
using System;
using System.IO;
using System.Text.Json;
using RenveVan.Data;
using RenveVan.EventArguments;
using RenveVan.Services;
using Xamarin.Essentials;

namespace Phone
{
    public class PhoneFeatureService : IPhoneFeatureService
    {
        /// <summary>What the phone keeps for the app in phone.json.</summary>
        class State { public int MultiDistrict; public string Username, Password, DeviceToken; public bool EnableExternalScanner; }

        static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };
        readonly Host host;
        readonly string file;
        readonly State state;
        string clipboard;

        public PhoneFeatureService(Host host)
        {
            this.host = host;
            file = Path.Combine(host.DataDir, "phone.json");
            state = System.IO.File.Exists(file) ? JsonSerializer.Deserialize<State>(System.IO.File.ReadAllText(file), json) : new State();
            state.DeviceToken ??= "phone-" + Guid.NewGuid().ToString("N");
            Save();
        }

        void Save() => System.IO.File.WriteAllText(file, JsonSerializer.Serialize(state, json));

        static bool Say(string line)
        {
            Console.WriteLine("Phone: " + line);
            return true;
        }

        public double AccessibilitySizeFactor => 1;
        public void Notify(string message) => Say("toast \"" + message + "\"");
        public void Vibrate() => Say("vibrates");
        public void PlaySystemSound(bool success) => Say("plays the " + (success ? "success" : "failure") + " sound");
        public void UpdateApplicationBadge(int value) => Say("the app icon's badge shows " + value);
        public bool Email(string emailAddress) => Say("writes an e-mail to " + emailAddress);
        public bool Email(string emailAddress, string subject) => Say("writes an e-mail to " + emailAddress + " about \"" + subject + "\"");
        public bool Browse(string websiteUrl) => Say("browses " + websiteUrl);
        public bool OpenTwitter(string twitterName) => Say("opens Twitter at " + twitterName);
        public bool Call(string phoneNumber) => Say("calls " + phoneNumber);
        public bool SendSms(string phoneNumber) => Say("writes an SMS to " + phoneNumber);
        public bool Map(string address) => Say("shows on the map " + address);
        public bool Map(string address, string name, double latitude, double longitude) =>
            Say("shows on the map " + name + ", " + address + " (" + latitude + ", " + longitude + ")");
        public bool Skype(string skypeName) => Say("opens Skype for " + skypeName);
        public string GetTextFromClipboard() => clipboard;
        public void SendTextToClipboard(string text)
        {
            clipboard = text;
            Say("copies to the clipboard: " + text);
        }
        public bool AddToCalendar(CalendarEvent calendarEvent) =>
            Say("adds to the calendar: " + calendarEvent.Title + ", " + calendarEvent.StartDate.ToString("g") +
                (calendarEvent.EndDate.HasValue ? " - " + calendarEvent.EndDate.Value.ToString("g") : "") +
                (calendarEvent.AllDay ? " (all day)" : "") + (calendarEvent.Location == null ? "" : ", " + calendarEvent.Location.Name));
        public bool AddToAddressBook(Member member) =>
            Say("adds to the address book: " + member.FullName + (string.IsNullOrEmpty(member.Email) ? "" : ", " + member.Email));

        /// <summary>The contact comes from the user: "contact First Last e-mail".</summary>
        public async void PickFromAddressBook()
        {
            var answer = await host.Ask("contact", "pick a contact: contact <first name> <last name> <e-mail>, or answer cancel");
            if (answer == null) return;
            var words = answer.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string email = words.Length > 1 && words[^1].Contains('@') ? words[^1] : "";
            int names = words.Length - (email.Length > 0 ? 1 : 0);
            var contact = new MemberEventArgs
            {
                FirstName = names > 0 ? words[0] : "",
                LastName = string.Join(" ", words, Math.Min(1, names), Math.Max(0, names - 1)),
                Email = email,
            };
            contact.Name = (contact.FirstName + " " + contact.LastName).Trim();
            PickFromAddressBookCompleted?.Invoke(this, contact);
        }
        public event EventHandler<MemberEventArgs> PickFromAddressBookCompleted;

        /// <summary>The installed package's version name (e.g. 1.0.0) or, in full, its build code (1000000 for 1.0.0.0).</summary>
        public string GetPackageVersion() => GetPackageVersion(true);
        public string GetPackageVersion(bool shortVersion)
        {
            var v = AppInfo.Version;
            return shortVersion ? AppInfo.VersionString : $"{v.Major}{v.Minor:00}{Math.Max(0, v.Build):00}{Math.Max(0, v.Revision):00}";
        }
        public string GetHardwareVersion() => "Phone stand-in";
        public string GetSoftwareVersion() => "Android";
        public bool HasTopNotch() => false;

        public int MultiDistrict { get => state.MultiDistrict; set { state.MultiDistrict = value; Save(); } }
        public string Username { get => state.Username; set { state.Username = value; Save(); } }
        public string Password { get => state.Password; set { state.Password = value; Save(); } }
        public bool EnableExternalScanner { get => state.EnableExternalScanner; set { state.EnableExternalScanner = value; Save(); } }

        public void SaveCredentials(string username, string password, int multiDistrict)
        {
            (state.Username, state.Password, state.MultiDistrict) = (username, password, multiDistrict);
            Save();
        }

        public void DiscardCredentials() => SaveCredentials(null, null, 0);

        public bool IsNewVersionInstalled() => VersionTracking.IsFirstLaunchForCurrentVersion;
        public string GetNotificationDeviceToken() => state.DeviceToken;

        public NotificationEvent PopLastNotification()
        {
            var notification = host.PendingNotification;
            host.PendingNotification = null;
            return notification;
        }
    }
}
