/*
 * Declares the device-side features the app calls on the phone: notifications, sounds, badges,
 * handing data to mail, browser, phone, maps, Skype, clipboard, calendar and address book, plus
 * version and hardware queries, stored credentials and pending notifications.
 */
using System;
using Xamarin.Essentials;

using RenveVan.Data;

namespace RenveVan.Services
{
	public interface IPhoneFeatureService
	{
		double AccessibilitySizeFactor { get; }

		void Notify(string message);
		void Vibrate();
		void PlaySystemSound(bool success);
		void UpdateApplicationBadge(int value);

		bool Email(string emailAddress);
		bool Email(string emailAddress, string subject);
		bool Browse(string websiteUrl);
		bool OpenTwitter(string twitterName);
		bool Call(string phoneNumber);
		bool SendSms(string phoneNumber);
		bool Map(string address);
		bool Map(string address, string name, double latitude, double longitude);
		bool Skype(string skypeName);
		string GetTextFromClipboard();
		void SendTextToClipboard(string text);
		bool AddToCalendar(CalendarEvent calendarEvent);
		bool AddToAddressBook(Member member);
		/// <summary>
		/// Picking a contact returns nothing directly. The chosen member arrives later through the
		/// PickFromAddressBookCompleted event, so callers subscribe to it before calling this.
		/// </summary>
		void PickFromAddressBook();
		event EventHandler<RenveVan.EventArguments.MemberEventArgs> PickFromAddressBookCompleted;

		string GetPackageVersion();
		string GetPackageVersion(bool shortVersion);
		string GetHardwareVersion();

		bool HasTopNotch();

		string GetSoftwareVersion();

		/// <summary>
		/// These properties hold the same three values that SaveCredentials takes.
		/// </summary>
		int MultiDistrict { get; set; }
		string Username { get; set; }
		string Password { get; set; }
		bool EnableExternalScanner { get; set; }

		void SaveCredentials(string username, string password, int multiDistrict);
		void DiscardCredentials();
		bool IsNewVersionInstalled();
		string GetNotificationDeviceToken();
		/// <summary>
		/// Pop suggests the last notification is handed over and removed on retrieval.
		/// </summary>
		NotificationEvent PopLastNotification();
	}
}
