/*
 * Wraps a JSON web API as one method per endpoint and returns each response as the raw string that
 * WebService produced. Callers set Credentials and call Authenticate first. It posts the
 * credentials to /authenticate and caches the parsed reply in Token. Until Token exists,
 * GetAccessToken returns null, so every guarded call returns null without touching the network.
 * Each later call asks GetAccessToken for a bearer token, which reuses the cached one or signs in
 * again when fewer than 120 seconds remain. It then builds a query list or a Newtonsoft-serialized
 * body and hands both to a WebService Get, Post, Put, Delete or binary-post helper. The user
 * getters and the two URI builders read Token or BaseUri directly instead of calling the server.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

using RenveVan.Data;
using RenveVan.Utilities;

namespace RenveVan.Services
{
    public class RenveVanClient
    {
        /// <summary>
        /// Read by GetAccessToken on every call. If it is null, or its username or password is
        /// empty, the client cannot sign in again and only reuses a cached token that is still
        /// valid.
        /// </summary>
        public Credentials Credentials { get; set; }
        /// <summary>
        /// Parsed JSON reply from /authenticate. The code reads its expires (Unix seconds),
        /// access_token, name, club, identifier and error keys. A null value means signed out, and
        /// every guarded request then short-circuits to null.
        /// </summary>
        private JObject Token { get; set; }

        /// <summary>
        /// Prefix for every endpoint path. Paths are appended with a leading slash, so a base
        /// without a trailing slash gives, for example, BaseUri + "/events/12".
        /// </summary>
        public string BaseUri { get; private set; }

        public RenveVanClient(string baseUri)
        {
            BaseUri = baseUri;
        }

        /// <summary>
        /// Forces a round trip to /authenticate when credentials are set. It returns true only if
        /// the resulting token has more than 120 seconds left. Without credentials it still returns
        /// true while a cached token is valid. An error reply from the server surfaces as an
        /// exception, not as false.
        /// </summary>
        public bool Authenticate()
        {
            return GetAccessToken(true) != null;
        }

        /// <summary>
        /// Central token logic used by nearly every request. It returns null when nothing is cached
        /// and the call is not forced, and reuses the cached token while it has more than 120
        /// seconds left. Otherwise it posts the credentials again and returns the new access_token,
        /// or null if that token is already within the 120-second margin.
        /// </summary>
        private string GetAccessToken(bool forceAuthentication = false)
        {
            if (Token == null && !forceAuthentication) // If no token, but forced -> Get NEW Token
            {
                return null;
            }

            // Current time as whole seconds since the Unix epoch, compared with the token's
            // expires value in the same unit.
            int nowUnixTime = (int) (DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;

            // Without usable credentials no sign-in is possible, so forcing has no effect here and
            // only an unexpired cached token can be returned.
            if (Credentials == null || String.IsNullOrEmpty(Credentials.Username) || String.IsNullOrEmpty(Credentials.Password))
            {
                // The 120-second margin treats a token that is about to lapse as expired. With now
                // 1000, an expires of 1120 returns null, while 1121 returns the token.
                if (Token == null || (int) Token["expires"] <= nowUnixTime + 120)
                {
                    return null;
                }

                return (string) Token["access_token"];
            }

            // Token cannot be null at this point when forceAuthentication is false, because that
            // case returned at the top. A valid token is reused; a near-expiry token or a forced
            // call falls through to a fresh sign-in.
            if (!forceAuthentication && (int) Token["expires"] >= nowUnixTime + 120)
            {
                if (Token == null || (int) Token["expires"] <= nowUnixTime + 120)
                {
                    return null;
                }

                return (string) Token["access_token"];
            }

            // The camel-case resolver turns the Credentials property names, such as Username, into
            // lower-camel JSON keys, such as username, for the request body.
            string credentialsJson = JsonConvert.SerializeObject(Credentials, new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });

            string response = WebService.Post(BaseUri + "/authenticate", credentialsJson);

            // An empty reply leaves the previous Token in place, so the expiry check below decides
            // on the old token.
            if (!String.IsNullOrEmpty(response))
            {
                Token = JObject.Parse(response);
                // An "error" key drops the cached token before the exception is thrown, so later
                // calls find no token.
                if (Token.ContainsKey("error"))
                {
                    string error = (string) Token["error"];
                    Token = null;
                    throw new Exception(error);
                }
            }

            // Same 120-second check as above, now applied to the token just received. A server
            // that issues tokens expiring within two minutes therefore makes this method return
            // null.
            if (Token == null || (int) Token["expires"] <= nowUnixTime + 120)
            {
                return null;
            }

            return (string) Token["access_token"];
        }

        /// <summary>
        /// Only the cached token is dropped. Credentials stay set, so a later Authenticate can sign
        /// in again without the caller supplying them anew.
        /// </summary>
        public void Logout()
        {
            Token = null;
        }

        /// <summary>
        /// Posts both device tokens as a JSON object with previous and current keys. A null
        /// argument is written as a JSON null, because the default serializer settings keep null
        /// values.
        /// </summary>
        public string RegisterDeviceTokens(string previousDeviceToken, string currentDeviceToken)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "previous", previousDeviceToken },
                { "current", currentDeviceToken }
            };

            return WebService.AuthenticatedPost(BaseUri + "/device/register", JsonConvert.SerializeObject(data), accessToken);
        }

        /// <summary>
        /// The search text travels as the q query parameter of a GET, not in a body.
        /// </summary>
        public string Search(string query)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            List<KeyValuePair<string, string>> serverData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("q", query)
            };

            return WebService.AuthenticatedGet(BaseUri + "/members/search", serverData, accessToken);
        }

        public string LoadCalendar(string locale)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            List<KeyValuePair<string, string>> serverData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/events", serverData, accessToken);
        }

        /// <summary>
        /// Sends only the attendance flag and comment of the event, to the path built from eventId.
        /// Any other changes to calendarEvent are not transmitted.
        /// </summary>
        public string UpdateCalendar(int eventId, CalendarEvent calendarEvent, string locale)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            Dictionary<string, object> updateDictionary = new Dictionary<string, object>
            {
                { "attending", calendarEvent.Attending },
                { "attendingComment", calendarEvent.AttendingComment }
            };

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedPost(BaseUri + "/events/" + eventId, serverQueryData, JsonConvert.SerializeObject(updateDictionary), accessToken);
        }

        /// <summary>
        /// Chooses between two request shapes. Without memberId it posts the caller's own reply to
        /// the event itself. With memberId it posts to that member's answers resource. In both
        /// shapes questionAnswer, when present, adds a question id plus either a checkbox option
        /// and its state or a free answer value.
        /// </summary>
        public string UpdateEventAnswer(int eventId, int? memberId, string comments, QuestionAnswer questionAnswer, string choice, string locale) 
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            string response;
            var updateDictionary = new Dictionary<string, object>();
            var serverQueryData = new List<KeyValuePair<string, string>> // URI arguments
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            // Own-reply shape: attendingComment is always present, and answering a question also
            // forces attending to YES.
            if (!memberId.HasValue) // No member ID in send -> I'm answering
            {
                updateDictionary.Add("attendingComment", comments);
                if (questionAnswer != null)
                {
                    updateDictionary.Add("attending", "YES");
                    var answerDictionary = new Dictionary<string, object>
                    {
                        { "question", questionAnswer.Id }
                    };
                    // For checkbox questions the chosen option name and its current state are
                    // sent. GetValueOrDefault sends the type's default when GetState has no value
                    // for that choice.
                    if (questionAnswer.Type == "CHECKBOX")
                    {
                        answerDictionary.Add("option", choice);
                        answerDictionary.Add("value", questionAnswer.GetState(choice).GetValueOrDefault());
                    }
                    else
                    {
                        answerDictionary.Add("value", questionAnswer.Answer);
                    }
                    // The question fields are nested under an answer key here, unlike the flat
                    // layout used in the member branch below.
                    updateDictionary.Add("answer", answerDictionary);
                }

                response = WebService.AuthenticatedPost(BaseUri + "/events/" + eventId, serverQueryData, JsonConvert.SerializeObject(updateDictionary), accessToken);
            }
            else // Member ID present -> I'm updating
            {
                // Member-update shape: the question fields sit at the top level, and comments are
                // sent only when there is no question to answer.
                if (questionAnswer != null)
                {
                    updateDictionary.Add("question", questionAnswer.Id);
                    if (questionAnswer.Type == "CHECKBOX")
                    {
                        updateDictionary.Add("option", choice);
                        updateDictionary.Add("value", questionAnswer.GetState(choice).GetValueOrDefault());
                    }
                    else
                    {
                        updateDictionary.Add("answer", questionAnswer.Answer);
                    }
                }
                else
                {
                    updateDictionary.Add("comments", comments);
                }

                response = WebService.AuthenticatedPost(BaseUri + "/events/" + eventId + "/members/" + memberId + "/answers", serverQueryData, JsonConvert.SerializeObject(updateDictionary), accessToken);
            }

            return response;
        }

        public string FetchRegistrationAndAnswers(int eventId, int memberId, string locale)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/events/" + eventId + "/members/" + memberId + "/answers", serverQueryData, accessToken);
        }

        /// <summary>
        /// Posts the barcode, and the event id when an event is given. metaid is added only when
        /// MetaId is positive, so a zero or negative MetaId is left out of the body instead of
        /// sent.
        /// </summary>
        public string ConfirmAttendance(string barcode, CalendarEvent calendarEvent)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            Dictionary<string, object> updateDictionary = new Dictionary<string, object>
            {
                { "barcode", barcode }
            };

            if (calendarEvent != null)
            {
                updateDictionary.Add("event", calendarEvent.Id);
                if (calendarEvent.MetaId > 0)
                {
                    updateDictionary.Add("metaid", calendarEvent.MetaId);
                }
            }

            return WebService.AuthenticatedPost(BaseUri + "/events/confirm", JsonConvert.SerializeObject(updateDictionary), accessToken);
        }

        public string GetEvent(int eventId, string locale)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/events/" + eventId, serverQueryData, accessToken);
        }
        /// <summary>
        /// Fetches data for the create-event form with no query parameters. CreateEvent posts to
        /// the same path.
        /// </summary>
        public string GetCreateEvent()
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            return WebService.AuthenticatedGet(BaseUri + "/events/create", accessToken);
        }

        /// <summary>
        /// Flattens NewEvent into the body the create endpoint expects, with the five boolean
        /// options grouped under an options object. Calendar must not be null, because its Id is
        /// read directly.
        /// </summary>
        public string CreateEvent(NewEvent newEvent)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            var options = new Dictionary<string, bool>
            {
                { "hidden", newEvent.OptionHidden },
                { "allowGuests", newEvent.OptionAllowGuests },
                { "accompanied", newEvent.OptionAccompanied },
                { "meal", newEvent.OptionMeal },
                { "numberPersons", newEvent.OptionNumberPersons }
            };
            var updateDictionary = new Dictionary<string, object>
            {
                { "calendar", newEvent.Calendar.Id },
                { "title", newEvent.Title },
                { "start", newEvent.StartDate.ToString("yyyy-MM-dd") + " " + newEvent.StartTime.ToString("hh\\:mm") },
                { "end", newEvent.EndDate.ToString("yyyy-MM-dd") + " " + newEvent.EndTime.ToString("hh\\:mm") },
                { "wholeDay", newEvent.WholeDay },
                { "registration", newEvent.RegistrationDate.ToString("yyyy-MM-dd") + " " + newEvent.RegistrationTime.ToString("hh\\:mm") },
                { "locationId", newEvent.Location?.Id },
                { "locationName", newEvent.Location?.Name },
                { "description", newEvent.Description },
                { "options", options }
            };

            return WebService.AuthenticatedPost(BaseUri + "/events/create", JsonConvert.SerializeObject(updateDictionary), accessToken);
        }

        public string GetEventAttendingMembers(int eventId, string locale)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/events/" + eventId + "/members", serverQueryData, accessToken);
        }
        /// <summary>
        /// The three invite methods post to the same invite path. The server sees a member, a guest
        /// or a partner invitation only through which body keys are present.
        /// </summary>
        public string InviteMemberToEvent(int eventId, string memberUuid)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            Dictionary<string, object> updateDictionary = new Dictionary<string, object>
            {
                { "member", memberUuid }
            };

            return WebService.AuthenticatedPost(BaseUri + "/events/" + eventId + "/members/invite", JsonConvert.SerializeObject(updateDictionary), accessToken);
        }
        public string InviteGuestToEvent(int eventId, string firstName, string lastName, string email, string message)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            Dictionary<string, object> updateDictionary = new Dictionary<string, object>
            {
                { "guest_first_name", firstName },
                { "guest_last_name", lastName },
                { "guest_email", email },
                { "guest_message", message }
            };

            return WebService.AuthenticatedPost(BaseUri + "/events/" + eventId + "/members/invite", JsonConvert.SerializeObject(updateDictionary), accessToken);
        }

        public string InvitePartnerToEvent(int eventId)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            Dictionary<string, object> updateDictionary = new Dictionary<string, object>
            {
                { "partner", true }
            };

            return WebService.AuthenticatedPost(BaseUri + "/events/" + eventId + "/members/invite", JsonConvert.SerializeObject(updateDictionary), accessToken);
        }

        /// <summary>
        /// The boolean is mapped to the YES/NO strings that the attending field uses elsewhere in
        /// this client.
        /// </summary>
        public string UpdateOrReviewParticipant(int eventId, int memberId, bool isAttending)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            Dictionary<string, object> updateDictionary = new Dictionary<string, object>
            {
                { "attending", isAttending ? "YES" : "NO" }
            };

            return WebService.AuthenticatedPost(BaseUri + "/events/" + eventId + "/members/" + memberId, JsonConvert.SerializeObject(updateDictionary), accessToken);
        }

        /// <summary>
        /// Can do more than read state. With credentials set and a near-expiry token, it triggers a
        /// sign-in and can throw on an error reply.
        /// </summary>
        public bool IsAuthenticated()
        {
            return GetAccessToken() != null;
        }

        /// <summary>
        /// These three getters read the cached reply without checking expiry, so they keep
        /// returning values from an expired token until Logout clears it.
        /// </summary>
        public string GetUserName()
        {
            if (Token == null)
            {
                return null;
            }

            return (string) Token["name"];
        }

        /// <summary>
        /// Returns 0 when signed out.
        /// </summary>
        public int GetUserClub()
        {
            if (Token == null)
            {
                return 0;
            }

            return (int) Token["club"];
        }

        public string GetUserIdentifier()
        {
            if (Token == null)
            {
                return null;
            }

            return (string) Token["identifier"];
        }

        /// <summary>
        /// Builds a calendar feed link from the user identifier instead of the access token, so it
        /// needs only a cached Token. For identifier abc and locale de it returns BaseUri +
        /// "/events/ical/abc?locale=de", using &amp; instead when BaseUri already contains a
        /// question mark.
        /// </summary>
        public string GetCalendarSubscriptionUri(string locale)
        {
            string userIdentifier = GetUserIdentifier();
            string query = (BaseUri.Contains("?") ? "&" : "?") + "locale=" + locale;
            if (userIdentifier == null)
            {
                return null;
            }

            return BaseUri + "/events/ical/" + userIdentifier + query;
        }

        /// <summary>
        /// Unlike the guarded methods above, this one and many below pass whatever GetAccessToken
        /// returned, including null, straight to WebService without an early return.
        /// </summary>
        public string GetMultiDistrict(int id)
        {
            string accessToken = GetAccessToken();

            return WebService.AuthenticatedGet(BaseUri + "/multidistricts/" + id, accessToken);
        }

        public string GetMultiDistrictCommitteeMembers(int id, string locale)
        {
            string accessToken = GetAccessToken();

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/multidistricts/" + id + "/committee", serverQueryData, accessToken);
        }
        public string GetMultiDistrictFunctionHistory(int id, int functionId, string locale)
        {
            string accessToken = GetAccessToken();

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/multidistricts/" + id + "/committee/" + functionId, serverQueryData, accessToken);
        }

        /// <summary>
        /// GetDistrict and GetRegion use the plain Get, so no token is requested or sent.
        /// </summary>
        public string GetDistrict(int id)
        {
            return WebService.Get(BaseUri + "/districts/" + id);
        }

        public string GetDistrictCommitteeMembers(int id, string locale)
        {
            string accessToken = GetAccessToken();

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/districts/" + id + "/committee", serverQueryData, accessToken);
        }
        public string GetDistrictFunctionHistory(int id, int functionId, string locale)
        {
            string accessToken = GetAccessToken();

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/districts/" + id + "/committee/" + functionId, serverQueryData, accessToken);
        }

        public string GetRegion(int id)
        {
            return WebService.Get(BaseUri + "/regions/" + id);
        }

        public string GetRegionCommitteeMembers(int id, string locale)
        {
            string accessToken = GetAccessToken();

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/regions/" + id + "/committee", serverQueryData, accessToken);
        }
        public string GetRegionFunctionHistory(int id, int functionId, string locale)
        {
            string accessToken = GetAccessToken();

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/regions/" + id + "/committee/" + functionId, serverQueryData, accessToken);
        }
        public string GetZoneCommitteeMembers(int id, string locale)
        {
            string accessToken = GetAccessToken();

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/zones/" + id + "/committee", serverQueryData, accessToken);
        }
        public string GetZoneFunctionHistory(int id, int functionId, string locale)
        {
            string accessToken = GetAccessToken();

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/zones/" + id + "/committee/" + functionId, serverQueryData, accessToken);
        }
        /// <summary>
        /// The club lookups below use a string uuid in the path, while the events and activities
        /// lookups use an integer id.
        /// </summary>
        public string GetClubs()
        {
            string accessToken = GetAccessToken();

            return WebService.AuthenticatedGet(BaseUri + "/clubs", accessToken);
        }
        public string GetClub(string uuid)
        {
            string accessToken = GetAccessToken();

            return WebService.AuthenticatedGet(BaseUri + "/clubs/" + uuid, accessToken);
        }
        public string GetClubMembers(string uuid)
        {
            string accessToken = GetAccessToken();

            return WebService.AuthenticatedGet(BaseUri + "/clubs/" + uuid + "/members", accessToken);
        }
        public string GetClubCommitteeMembers(string uuid, string locale)
        {
            string accessToken = GetAccessToken();

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/clubs/" + uuid + "/committee", serverQueryData, accessToken);
        }
        public string GetClubFunctionHistory(string uuid, int functionId, string locale)
        {
            string accessToken = GetAccessToken();

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/clubs/" + uuid + "/committee/" + functionId, serverQueryData, accessToken);
        }
        public string GetClubEvents(int id, string locale)
        {
            string accessToken = GetAccessToken();

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/clubs/" + id + "/events", serverQueryData, accessToken);
        }
        public string GetClubActivities(int id, string locale)
        {
            string accessToken = GetAccessToken();

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/clubs/" + id + "/activities", serverQueryData, accessToken);
        }

        /// <summary>
        /// status is 1 when publishing. Otherwise it is 0 only if the activity is still PLANNED and
        /// 1 for any other status. Status and Category must be non-null, because both are
        /// dereferenced. Unset optional dates are sent as JSON null.
        /// </summary>
        public string UpdateClubActivity(int clubId, SocialActivity activity, bool publish)
        {
            string accessToken = GetAccessToken();
            int status = publish ? 1 : activity.Status.Equals("PLANNED") ? 0 : 1;

            var updateDictionary = new Dictionary<string, object>
            {
                { "title", activity.Title },
                { "description", activity.Description },
                { "beneficiary", activity.Beneficiary },
                { "location", activity.Location },
                { "link", activity.Link },
                { "startDate", activity.StartDate?.ToString("yyyy-MM-dd") },
                { "endDate", activity.EndDate?.ToString("yyyy-MM-dd") },
                { "amountCollected", activity.AmountCollected },
                { "amountDonated", activity.AmountDonated },
                { "personsServed", activity.PersonsServed },
                { "volunteers", activity.Volunteers },
                { "hoursWorked", activity.HoursWorked },
                { "status", status },
                { "category", activity.Category.Id }
            };

            string result;
            // A positive Id means an existing activity, which is updated by POST to its own path.
            // An Id of zero or less creates a new one by PUT to the collection.
            if (activity.Id > 0)
            {
                result = WebService.AuthenticatedPost(BaseUri + "/clubs/" + clubId + "/activities/" + activity.Id, JsonConvert.SerializeObject(updateDictionary), accessToken);
            }
            else
            {
                result = WebService.AuthenticatedPut(BaseUri + "/clubs/" + clubId + "/activities", JsonConvert.SerializeObject(updateDictionary), accessToken);
            }

            return result;
        }

        public string DeleteClubActivity(int clubId, SocialActivity activity)
        {
            string accessToken = GetAccessToken();

            return WebService.AuthenticatedDelete(BaseUri + "/clubs/" + clubId + "/activities/" + activity.Id, accessToken);
        }

        /// <summary>
        /// The argument is percent-escaped before it goes into the path, so a value such as a b
        /// becomes a%20b and a slash cannot split the path.
        /// </summary>
        public string GetMember(string usernameOrUuid)
        {
            string accessToken = GetAccessToken();

            return WebService.AuthenticatedGet(BaseUri + "/members/" + Uri.EscapeDataString(usernameOrUuid), accessToken);
        }
        public string GetMemberHistory(string uuid, string locale)
        {
            string accessToken = GetAccessToken();

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/members/" + uuid + "/history", serverQueryData, accessToken);
        }
        /// <summary>
        /// Sends every network field on each call, so a property left null is written as JSON null
        /// in the request.
        /// </summary>
        public string UpdateSocialNetworks(string uuid, SocialNetworks networks) {
            string accessToken = GetAccessToken();

            var updateDictionary = new Dictionary<string, object>
            {
                { "skype", networks.Skype },
                { "twitter", networks.Twitter },
                { "facebook", networks.Facebook },
                { "linkedIn", networks.LinkedIn },
                { "xing", networks.Xing },
                { "instagram", networks.Instagram },
                { "flickr", networks.Flickr },
                { "youtube", networks.YouTube },
                { "pinterest", networks.Pinterest }
            };

            return WebService.AuthenticatedPost(BaseUri + "/members/" + uuid + "/socialnetworks", JsonConvert.SerializeObject(updateDictionary), accessToken);
        }
        /// <summary>
        /// The property name becomes the JSON key. The camel-case resolver also rewrites dictionary
        /// keys, so passing FirstName sends firstName.
        /// </summary>
        public string UpdateMemberProperty(int id, string property, string value, string locale)
        {
            string accessToken = GetAccessToken();

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            Dictionary<string, string> updateDictionary = new Dictionary<string, string>
            {
                { property, value }
            };

            return WebService.AuthenticatedPost(BaseUri + "/members/" + id + "/profile", serverQueryData, JsonConvert.SerializeObject(updateDictionary, new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            }), accessToken);
        }
        /// <summary>
        /// Same endpoint as the string overload, but the Address object is sent as the value, with
        /// its property names camel-cased too.
        /// </summary>
        public string UpdateMemberProperty(int id, string property, Address address, string locale) {
            string accessToken = GetAccessToken();

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            Dictionary<string, Address> updateDictionary = new Dictionary<string, Address>
            {
                { property, address }
            };

            return WebService.AuthenticatedPost(BaseUri + "/members/" + id + "/profile", serverQueryData, JsonConvert.SerializeObject(updateDictionary, new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            }), accessToken);
        }

        public string GetAddressCountries()
        {
            string accessToken = GetAccessToken();

            return WebService.AuthenticatedGet(BaseUri + "/address/countries", accessToken);
        }

        public string GetConventions()
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            return WebService.AuthenticatedGet(BaseUri + "/conventions", accessToken);
        }

        public string LoadNews(string locale)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            List<KeyValuePair<string, string>> serverData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/news", serverData, accessToken);
        }

        public string LoadNewsSubscription()
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            return WebService.AuthenticatedGet(BaseUri + "/news/subscription", accessToken);
        }

        /// <summary>
        /// newSources is passed through as one string under the sources key and is not split or
        /// validated here.
        /// </summary>
        public string UpdateNewsSubscription(string newSources)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "sources", newSources }
            };

            return WebService.AuthenticatedPost(BaseUri + "/news/subscription", JsonConvert.SerializeObject(data), accessToken);
        }

        public string LoadNewsSources()
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            return WebService.AuthenticatedGet(BaseUri + "/news/sources", accessToken);
        }
        public string ShareNews(int newsId, int target)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "news", newsId },
                { "target", target }
            };

            return WebService.AuthenticatedPost(BaseUri + "/news/share", JsonConvert.SerializeObject(data), accessToken);
        }

        public string LoadMemberInbox()
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            return WebService.AuthenticatedGet(BaseUri + "/inbox", accessToken);
        }

        /// <summary>
        /// Confirming posts a code to the inbox entry, while DismissMemberInboxOperation deletes
        /// the same path.
        /// </summary>
        public string ConfirmMemberInboxOperation(int id, string code)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            Dictionary<string, object> updateDictionary = new Dictionary<string, object>
            {
                { "code", code }
            };

            return WebService.AuthenticatedPost(BaseUri + "/inbox/" + id, JsonConvert.SerializeObject(updateDictionary), accessToken);
        }

        public string DismissMemberInboxOperation(int id)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            return WebService.AuthenticatedDelete(BaseUri + "/inbox/" + id, accessToken);
        }
        /// <summary>
        /// The domain goes in the query string of a GET; the server's reply is returned unparsed.
        /// </summary>
        public string CreateSessionForDomain(string domain)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            List<KeyValuePair<string, string>> serverData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("domain", domain)
            };

            return WebService.AuthenticatedGet(BaseUri + "/session", serverData, accessToken);
        }
        /// <summary>
        /// link=1 is always sent, and registration only when a nonzero registrationId is given.
        /// With the default of 0, the request names only the event.
        /// </summary>
        public string GetEventTicketURI(int eventId, int registrationId = 0)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            List<KeyValuePair<string, string>> serverData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("link", "1")
            };

            if (registrationId != 0)
            {
                serverData.Add(new KeyValuePair<string, string>("registration", registrationId.ToString()));
            }

            return WebService.AuthenticatedGet(BaseUri + "/events/" + eventId + "/ticket", serverData, accessToken);
        }
        /// <summary>
        /// Static and independent of BaseUri and of any sign-in state: a plain unauthenticated GET
        /// to a fixed address.
        /// </summary>
        public static string GetReleaseInformation()
        {
            return WebService.Get("https://m.memberportal.example/info.json");
        }
        /// <summary>
        /// Both background uploads label the bytes image/jpeg whatever their actual format.
        /// </summary>
        public string UpdateMemberBackgroundImage(int id, byte[] bytes)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            return WebService.AuthenticatedPostBinary(BaseUri + "/members/" + id + "/background", bytes, "image/jpeg", accessToken);
        }
        public string UpdateClubBackgroundImage(int id, byte[] bytes)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            return WebService.AuthenticatedPostBinary(BaseUri + "/clubs/" + id + "/background", bytes, "image/jpeg", accessToken);
        }
        public string FetchShareConfiguration(int id, string locale)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            List<KeyValuePair<string, string>> serverData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/members/" + id + "/share", serverData, accessToken);
        }
        /// <summary>
        /// Turns the field list into a name-to-flag map. Dictionary.Add throws if two fields share
        /// the same Field name, and a null Fields collection fails in the loop.
        /// </summary>
        public string UpdateShareConfiguration(int id, ShareConfiguration configuration, string locale)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            Dictionary<string, bool> fieldConfiguration = new Dictionary<string, bool>();
            foreach (ShareConfiguration.ShareConfigurationField field in configuration.Fields)
            {
                fieldConfiguration.Add(field.Field, field.Enable);
            }

            Dictionary<string, object> updateDictionary = new Dictionary<string, object>
            {
                { "enable", configuration.Enable },
                { "fields", fieldConfiguration }
            };

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedPost(BaseUri + "/members/" + id + "/share", serverQueryData, JsonConvert.SerializeObject(updateDictionary), accessToken);
        }
        public string GetFiles(string locale)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.AuthenticatedGet(BaseUri + "/files", serverQueryData, accessToken);
        }

        /// <summary>
        /// Builds a download link instead of making a request. The path carries the file id and the
        /// escaped access token: id 7 with token a+b gives 7/a%2Bb. When file.Link is set, it is
        /// used as a format string whose {0} receives that same pair in place of the default
        /// BaseUri + "/files/" path.
        /// </summary>
        public string GetFileURI(File file, bool forceDownload)
        {
            string accessToken = GetAccessToken();

            if (accessToken == null)
            {
                return null;
            }

            string fileToken = file.Id + "/" + Uri.EscapeDataString(accessToken);

            string uri = BaseUri + "/files/" + fileToken;
            if (!String.IsNullOrEmpty(file.Link))
            {
                uri = String.Format(file.Link, fileToken);
            }

            if (forceDownload)
            {
                // d=1 is appended with ? or &, depending on whether the link already has a query
                // string.
                uri += (uri.IndexOf('?') == -1 ? '?' : '&') + "d=1";
            }

            return uri;
        }

        /// <summary>
        /// Requests no token and uses the plain Get with only the locale parameter.
        /// </summary>
        public string GetDigimags(string locale)
        {
            List<KeyValuePair<string, string>> serverQueryData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", locale)
            };

            return WebService.Get(BaseUri + "/digimag", serverQueryData);
        }
    }
}
