/*
 * Declares the contract the app uses to talk to its directory back end. It covers sign-in and
 * device tokens, calendar events and their registrations, the organisational levels
 * (multi-district, district, region, zone and club), members, news, inbox operations, shared files
 * and function history. Nearly every method is asynchronous and takes a CancellationToken. The
 * synchronous members are Client, IsActive, GetMultiDistrictId, Logout, GetCalendarSubscriptionUri
 * and GetFileURI. RegisterDeviceTokensAsync and GetReleaseInformationAsync are asynchronous but
 * are the only ones without a token.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

using RenveVan.Data;

namespace RenveVan.Services
{
	public interface IDirectoryService
	{
		/// <summary>
		/// The client has a setter as well as a getter, so callers can swap the RenveVanClient
		/// instance the service works with.
		/// </summary>
		RenveVanClient Client { get; set; }

		/// <summary>
		/// IsActive and GetMultiDistrictId take the same int multiDistrict argument as LoginAsync,
		/// so one value can be checked, mapped to an id and then used to log in.
		/// </summary>
		bool IsActive(int multiDistrict);
		int GetMultiDistrictId(int multiDistrict);

		/// <summary>
		/// Login returns a string rather than a success flag, so callers must read the result
		/// instead of testing a bool.
		/// </summary>
		Task<string> LoginAsync(int multiDistrict, string username, string password, CancellationToken cancellationToken);
		void Logout();
		/// <summary>
		/// Takes the previous token together with the current one, so a changed token can be
		/// reported alongside the token it replaces.
		/// </summary>
		Task<bool> RegisterDeviceTokensAsync(string previousDeviceToken, string currentDeviceToken);

		string GetCalendarSubscriptionUri();
		Task <AppRelease> GetReleaseInformationAsync(string runtimePlatform);
		Task<MembersSearchResult> SearchAsync(string query, int sizeLimit, CancellationToken cancellationToken);
		Task<IList<CalendarEvent>> LoadCalendarAsync(CancellationToken cancellationToken);
		Task<bool> UpdateCalendarAsync(CalendarEvent calendarEvent, CancellationToken cancellationToken);
		/// <summary>
		/// The member id is nullable, and the answer is given both as a QuestionAnswer and as a
		/// free choice string.
		/// </summary>
		Task<bool> UpdateEventAnswerAsync(CalendarEvent calendarEvent, int? memberId, string comments, QuestionAnswer questionAnswer, string choice, CancellationToken cancellationToken);
		Task<RegistrationAnswers> FetchRegistrationAndAnswersAsync(int eventId, int memberId, CancellationToken cancellationToken);
		/// <summary>
		/// This method is asynchronous despite lacking the Async suffix. It takes the scanned
		/// barcode text together with the event it is checked against.
		/// </summary>
		Task<QrCodeResponse> ConfirmAttendance(string barcode, CalendarEvent calendarEvent, CancellationToken cancellationToken);
		/// <summary>
		/// The result is untyped: string keys map to lists of object, so callers must cast each
		/// entry themselves.
		/// </summary>
		Task<Dictionary<string, List<object>>> GetEventAttendingMembersAsync(int id, CancellationToken cancellationToken);
		Task<CalendarEvent> GetCompleteEventAsync(int id, CancellationToken cancellationToken);
		Task<NewEventData> GetCreateEventDataAsync(CancellationToken cancellationToken);
		Task<bool> CreateEventAsync(NewEvent newEvent, CancellationToken cancellationToken);
		Task<bool> InviteMemberToEventAsync(int eventId, string memberUuid, CancellationToken cancellationToken);
		Task<bool> InviteGuestToEventAsync(int eventId, string firstName, string lastName, string email, string message, CancellationToken cancellationToken);
		Task<bool> InvitePartnerToEventAsync(int eventId, CancellationToken cancellationToken);
		Task<bool> UpdateOrReviewParticipantAsync(int eventId, int memberId, bool isAttending, CancellationToken cancellationToken);

		/// <summary>
		/// Multi-districts, districts and regions each have a fetch-by-id method plus a committee
		/// method, while zones only expose committee members.
		/// </summary>
		Task <MultiDistrict> GetMultiDistrictAsync(int id, CancellationToken cancellationToken);
		Task <IList<MemberGroup>> GetMultiDistrictCommitteeMembersAsync(int id, CancellationToken cancellationToken);
		Task <District> GetDistrictAsync(int id, CancellationToken cancellationToken);
		Task <IList<MemberGroup>> GetDistrictCommitteeMembersAsync(int id, CancellationToken cancellationToken);
		Task <Region> GetRegionAsync(int id, CancellationToken cancellationToken);
		Task <IList<MemberGroup>> GetRegionCommitteeMembersAsync(int id, CancellationToken cancellationToken);
		Task<IList<MemberGroup>> GetZoneCommitteeMembersAsync(int id, CancellationToken cancellationToken);

		/// <summary>
		/// Clubs are looked up here by string uuid, but the event and activity methods below
		/// identify a club by int id, so both keys must be kept at hand.
		/// </summary>
		Task <ClubsMDCountries> GetClubsAsync(CancellationToken cancellationToken);
		Task <Club> GetClubAsync(string uuid, CancellationToken cancellationToken);
		Task <IList<Member>> GetClubMembersAsync(string uuid, CancellationToken cancellationToken);
		Task <IList<MemberGroup>> GetClubCommitteeMembersAsync(string uuid, CancellationToken cancellationToken);
		Task<IList<CalendarEvent>> GetClubEventsAsync(int id, CancellationToken cancellationToken);
		Task<SocialActivitiesData> GetClubActivitiesAsync(int id, CancellationToken cancellationToken);
		/// <summary>
		/// The publish flag lets one call both save an activity and decide whether it is published.
		/// </summary>
		Task<bool> UpdateClubActivityAsync(int clubId, SocialActivity activity, bool publish, CancellationToken cancellationToken);
		Task<bool> DeleteClubActivityAsync(int clubId, SocialActivity activity, CancellationToken cancellationToken);

		/// <summary>
		/// Accepts either a username or a uuid in the same string parameter.
		/// </summary>
		Task <Member> GetMemberAsync(string usernameOrUuid, CancellationToken cancellationToken);
		Task<IList<HistoryLine>> GetMemberHistoryAsync(string uuid, CancellationToken cancellationToken);
		Task <SocialNetworks> UpdateSocialNetworksAsync(string uuid, SocialNetworks networks, CancellationToken cancellationToken);
		/// <summary>
		/// Two overloads send either a plain string value or a structured Address for the named
		/// property. Both return the same response type.
		/// </summary>
		Task<UpdateProfileFieldResponse> UpdateMemberPropertyAsync(int id, string property, string value, CancellationToken cancellationToken);
		Task<UpdateProfileFieldResponse> UpdateMemberPropertyAsync(int id, string property, Address address, CancellationToken cancellationToken);

		Task<IList<Country>> GetAddressCountriesAsync(CancellationToken cancellationToken);

		Task<IList<Convention>> GetConventionsAsync(CancellationToken cancellationToken);

		Task <IList<NewsArticle>> LoadNewsAsync(CancellationToken cancellationToken);
		Task<bool> GetIsCustomNewsSubscriptionAsync(CancellationToken cancellationToken);
		Task<IList<NewsSource>> GetNewsSubscriptionAsync(CancellationToken cancellationToken);
		Task <bool> UpdateNewsSourcesAsync(List<NewsSource> sources, CancellationToken cancellationToken);
		Task <IList<NewsSource>> GetNewsSourcesAsync(CancellationToken cancellationToken);
		Task<string> ShareNewsAsync(NewsArticle newsArticle, int target, CancellationToken cancellationToken);

		Task<IList<InboxOperationItem>> LoadMemberInboxAsync(CancellationToken cancellationToken);
		/// <summary>
		/// Confirming an inbox operation needs a code as well as the id, while dismissing needs
		/// only the id.
		/// </summary>
		Task<bool> ConfirmMemberInboxOperationAsync(int id, string code, CancellationToken cancellationToken);
		Task<bool> DismissMemberInboxOperationAsync(int id, CancellationToken cancellationToken);

		Task<string> CreateSessionForDomainAsync(string domain, CancellationToken cancellationToken);

		Task<string> GetEventTicketURIAsync(int eventId, int registrationId, CancellationToken cancellationToken);

		/// <summary>
		/// Member and club background images are sent as raw bytes, and each call returns a string
		/// result.
		/// </summary>
		Task<string> UpdateMemberBackgroundImageAsync(int id, byte[] bytes, CancellationToken cancellationToken);
		Task<string> UpdateClubBackgroundImageAsync(int id, byte[] bytes, CancellationToken cancellationToken);

		Task<ShareConfiguration> FetchShareConfigurationAsync(int id, CancellationToken cancellationToken);
		Task<ShareConfiguration> UpdateShareConfigurationAsync(int id, ShareConfiguration configuration, CancellationToken cancellationToken);

		Task <IList<File>> GetFilesAsync(CancellationToken cancellationToken);
		/// <summary>
		/// This call is synchronous, so it builds a URI without a network round trip. The
		/// forceDownload flag selects between two forms of that URI.
		/// </summary>
		string GetFileURI(File file, bool forceDownload);

		Task<IList<Digimag>> GetDigimagsAsync(CancellationToken cancellationToken);
		Task<FunctionHistory> GetClubFunctionHistoryAsync(string uuid, int functionId, CancellationToken cancellationToken);
		/// <summary>
		/// The club variant addresses a club by uuid, while this general variant takes a level name
		/// plus an int id.
		/// </summary>
		Task<FunctionHistory> GetFunctionHistoryAsync(string level, int id, int functionId, CancellationToken cancellationToken);
	}
}
