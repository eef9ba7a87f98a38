/*
 * Connects the app to a remote member-directory API that returns JSON strings, and turns those
 * strings into the app's data objects, lists and success flags. LoginAsync must run first. It
 * picks a server base URI from the multi district id or from a demo username, builds and
 * authenticates the shared Client, and every later call goes through that Client. Most members
 * reach it through a null-conditional call, so before login they return their empty or default
 * result. Nearly every method runs its blocking client call on a background task, parses the reply
 * with Newtonsoft, and often skips items that fail to deserialize, reporting them to App Center
 * Crashes with the raw JSON. The shared helpers Json2Members and Json2MemberGroups parse member
 * arrays and give each member photo URIs under Client.BaseUri.
 */
namespace RenveVan.Services
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Net.Http;
  using System.Threading;
  using System.Threading.Tasks;
  using RenveVan.Data;
  using Localization;
  using Microsoft.AppCenter.Crashes;
  using Newtonsoft.Json;
  using Newtonsoft.Json.Linq;
  using Xamarin.Forms;
  using Region = RenveVan.Data.Region;

  /// <summary>
  /// Directory service for the RenveVan API
  /// </summary>
  public class RenveVanDirectoryService : IDirectoryService
  {
    /// <summary>
    /// Client for the API
    /// </summary>
    public RenveVanClient Client { get; set; }

    /// <summary>
    /// Getter for the base URI
    /// </summary>
    /// <param name="multiDistrict">Multi district id</param>
    /// <param name="username">Username</param>
    /// <returns>Base URI</returns>
    private string GetBaseUri(int multiDistrict, string username)
    {
      // An empty string means the district has no server. LoginAsync treats an empty result as
      // "not supported" and returns null without creating a client.
      string uri = string.Empty;
      // The active check runs before the demo check, so a demo username only works together with a
      // multi district id that IsActive accepts.
      if (!this.IsActive(multiDistrict))
      {
        return uri;
      }

      // Demo accounts pick their own host. Everything after "@demo." becomes the host name, and
      // the route prefix has no index.php.
      if (username.Contains("@demo."))
      {
        return "https://" + username.Substring(username.IndexOf("@demo.", StringComparison.Ordinal) + 6) + "/?route=";
      }

      // Each active district maps to its own server, and every URI ends with an empty route
      // parameter. Any id that IsActive accepts needs a case here as well, otherwise login
      // silently returns null for that id.
      switch (multiDistrict)
      {
        case 102: // Switzerland
          uri = "https://md102.example/index.php?eID=renvevan_api&route=";
          break;
        case 103: // France
          uri = "https://md103.example/index.php?eID=renvevan_api&route=";
          break;
        case 111: // Germany
          uri = "https://md111.example/index.php?eID=renvevan_api&route=";
          break;
        case 114: // Austria
          uri = "https://md114.example/index.php?eID=renvevan_api&route=";
          break;
      }

      // Ids with no case here keep the empty string, but IsActive has already turned those away
      // above.
      return uri;
    }

    /// <summary>
    /// Check if a multi district is active from the list of enabled multi districts
    /// </summary>
    /// <param name="multiDistrict">Multi district id</param>
    /// <returns>Is the multi district active?</returns>
    public bool IsActive(int multiDistrict)
    {
      // Only the four ids listed in the switch below return true. Every other value, including
      // zero and negative numbers, returns false.
      bool enabled = false;

      // This list has to stay in step with the switch in GetBaseUri, because login uses this check
      // to decide whether a server exists at all.
      switch (multiDistrict)
      {
        case 102: // Switzerland
          enabled = true;
          break;
        case 103: // France
          enabled = true;
          break;
        case 111: // Germany
          enabled = true;
          break;
        case 114: // Austria
          enabled = true;
          break;
      }

      return enabled;
    }

    /// <summary>
    /// Get the target multi district id
    /// </summary>
    /// <param name="multiDistrict">Multi district id</param>
    /// <returns>LC Base multi district id</returns>
    public int GetMultiDistrictId(int multiDistrict)
    {
      // Ids with no case pass through unchanged. For example, 111 becomes 62, while an unlisted id
      // such as 999 comes back as 999.
      int target = multiDistrict;
      switch (multiDistrict)
      {
        case 102: // Switzerland
          target = 53;
          break;
        case 103: // France
          target = 14;
          break;
        case 111: // Germany
          target = 62;
          break;
        case 114: // Austria
          target = 65;
          break;
      }

      return target;
    }

    /// <summary>
    /// Login from member directory
    /// </summary>
    /// <param name="multiDistrict">Multi district</param>
    /// <param name="username">Username</param>
    /// <param name="password">Password</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Full name of the user successfully logged in</returns>
    public Task<string> LoginAsync(int multiDistrict, string username, string password, CancellationToken cancellationToken)
    {
      // The token passed to StartNew only stops the task if it has not yet started. It does not
      // interrupt Authenticate once that call is running.
      return Task.Factory.StartNew(() =>
      {
        // The username matters here as well as the district, because a demo username overrides the
        // server chosen by district.
        string baseUri = this.GetBaseUri(multiDistrict, username);
        if (!string.IsNullOrEmpty(baseUri))
        {
          // Replaces the shared client. Every other method reads this property, so a second login
          // moves all later calls to the new server and credentials.
          this.Client = new RenveVanClient(baseUri)
          {
            Credentials = new Credentials()
            {
              Username = username,
              Password = password,
            },
          };

          // Authentication must finish before GetUserName is called, because that name becomes the
          // task's result for the caller.
          this.Client.Authenticate();
          return this.Client.GetUserName();
        }
        else
        {
          // A null result tells the caller that the district (or demo host) could not be resolved
          // to a server.
          return null;
        }
      }, cancellationToken);
    }

    /// <summary>
    /// Logout
    /// </summary>
    public void Logout()
    {
      // Does nothing if no login has happened. The client instance is kept afterwards, because
      // this property is not cleared here.
      this.Client?.Logout();
    }

    /// <summary>
    /// Register device tokens
    /// </summary>
    /// <param name="previousDeviceToken">Previous device token</param>
    /// <param name="currentDeviceToken">Current device token</param>
    /// <returns>Result of the operation</returns>
    public Task<bool> RegisterDeviceTokensAsync(string previousDeviceToken, string currentDeviceToken)
    {
      // This method takes no cancellation token, so the task always starts once scheduled.
      return Task.Factory.StartNew(() =>
      {
        var json = this.Client?.RegisterDeviceTokens(previousDeviceToken, currentDeviceToken);
        // Returns false when there is no client or the reply is empty. Otherwise the result is the
        // reply's "success" value cast to bool.
        return (!string.IsNullOrEmpty(json) && (bool)JObject.Parse(json)["success"]);
      });
    }

    /// <summary>
    /// Get the URI to a calendar subscription file
    /// </summary>
    /// <returns>URI to an iCal file</returns>
    public string GetCalendarSubscriptionUri()
    {
      // A synchronous pass-through that returns null before login. The current UI locale is sent
      // along with the request.
      return this.Client?.GetCalendarSubscriptionUri(Localize.Locale);
    }

    /// <summary>
    /// Get selected release information from a JSON dictionary
    /// </summary>
    /// <param name="runtimePlatform">Runtime platform</param>
    /// <returns>Selected release information</returns>
    public Task<AppRelease> GetReleaseInformationAsync(string runtimePlatform)
    {
      return Task.Factory.StartNew(() =>
      {
        AppRelease release = null;

        // This is a static client call, so release information can be read before any login.
        var json = RenveVanClient.GetReleaseInformation();
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          // A reply of "{}" has no values and leaves the result null.
          if (data.HasValues)
          {
            try
            {
              // Selects the entry for this platform under "releases". A missing "releases" key, a
              // missing platform key or a shape that does not match throws inside the try, and the
              // result stays null.
              release = JsonConvert.DeserializeObject<AppRelease>(data["releases"][runtimePlatform].ToString());
            }
            catch (Exception)
            {
            }
          }
        }

        return release;
      });
    }

    /// <summary>
    /// Perform a search
    /// </summary>
    /// <param name="query">Query string</param>
    /// <param name="sizeLimit">Size limit</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Search results</returns>
    public Task<MembersSearchResult> SearchAsync(string query, int sizeLimit, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        // The result starts out empty so the caller always gets a non-null member list, even when
        // no search is made.
        MembersSearchResult result = new MembersSearchResult()
        {
          Members = new List<Member>(),
          MembersRestricted = 0,
        };

        // Queries shorter than four characters never reach the server. For example, "abc" returns
        // the empty result, while "abcd" triggers a search if the client is authenticated.
        if (query.Length >= 4 && this.Client.IsAuthenticated())
        {
          var json = this.Client.Search(query);
          if (!string.IsNullOrEmpty(json))
          {
            JObject data = JObject.Parse(json);
            // A reply with "success" false leaves the result empty, the same as no reply.
            if ((bool)data["success"])
            {
              // Appends to the list created above; members that fail to parse are reported and
              // left out.
              this.Json2Members(data, result.Members);
              // "membersRestricted" is optional in the reply; without it the count stays at the
              // initial 0.
              if (data.ContainsKey("membersRestricted"))
              {
                result.MembersRestricted = (int)data["membersRestricted"];
              }
            }
          }
        }

        return result;
      }, cancellationToken);
    }

    /// <summary>
    /// Load the calendar
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Calendar</returns>
    public Task<IList<CalendarEvent>> LoadCalendarAsync(CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        // Always returns a list. It is empty when there is no client, no reply or no success.
        IList<CalendarEvent> events = new List<CalendarEvent>();

        var json = this.Client?.LoadCalendar(Localize.Locale);
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            // Each event is deserialized on its own, so one malformed event is reported and
            // skipped while the others are still returned.
            foreach (var child in ((JArray)data["events"]).Children().ToList())
            {
              try
              {
                var calendarEvent = JsonConvert.DeserializeObject<CalendarEvent>(child.ToString());
                events.Add(calendarEvent);
              }
              catch (Exception ex)
              {
                var properties = new Dictionary<string, string>()
                {
                  { "event", child.ToString() },
                };
                // The raw JSON of the failing event is attached so the bad payload can be seen in
                // the crash report.
                Crashes.TrackError(ex, properties);
              }
            }
          }
        }

        return events;
      }, cancellationToken);
    }

    /// <summary>
    /// Update event data
    /// </summary>
    /// <param name="calendarEvent">Calendar event</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Is updated?</returns>
    public Task<bool> UpdateCalendarAsync(CalendarEvent calendarEvent, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        // The event id is passed separately from the event object, together with the current
        // locale.
        var json = this.Client?.UpdateCalendar(calendarEvent.Id, calendarEvent, Localize.Locale);
        // Returns true only for a non-empty reply whose "success" is true.
        return (!string.IsNullOrEmpty(json) && (bool)JObject.Parse(json)["success"]);
      }, cancellationToken);
    }

    /// <summary>
    /// Update an event answer
    /// </summary>
    /// <param name="calendarEvent">Calendar event</param>
    /// <param name="memberId">Member ID</param>
    /// <param name="comments">Member comments</param>
    /// <param name="questionAnswer">Question and answer</param>
    /// <param name="choice">Choice</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Is updated?</returns>
    public Task<bool> UpdateEventAnswerAsync(CalendarEvent calendarEvent, int? memberId, string comments, QuestionAnswer questionAnswer, string choice, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        // A null member id is passed through to the client unchanged.
        var json = this.Client?.UpdateEventAnswer(calendarEvent.Id, memberId, comments, questionAnswer, choice, Localize.Locale);
        return (!string.IsNullOrEmpty(json) && (bool)JObject.Parse(json)["success"]);
      }, cancellationToken);
    }

    /// <summary>
    /// Load registration and answers
    /// </summary>
    /// <param name="eventId">Event ID</param>
    /// <param name="memberId">Member ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Registration and answers</returns>
    public Task<RegistrationAnswers> FetchRegistrationAndAnswersAsync(int eventId, int memberId, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        // Stays null when there is no reply or "success" is false, so callers can tell "no data"
        // apart from an empty registration.
        RegistrationAnswers registration = null;

        var json = this.Client?.FetchRegistrationAndAnswers(eventId, memberId, Localize.Locale);
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            // The attendance values are read as strings; a missing key gives null.
            registration = new RegistrationAnswers()
            {
              Attending = (string)data["attending"],
              AttendingComment = (string)data["attendingComment"],
            };

            // Questions and Answers stay null when the reply has no "questions" key. With the key
            // present they become lists, which may end up empty.
            if (data.ContainsKey("questions"))
            {
              registration.Questions = new List<Question>();
              registration.Answers = new List<QuestionAnswer>();

              // Questions are indexed by id so that the answers below can be matched to their
              // question.
              Dictionary<int, Question> questions = new Dictionary<int, Question>();
              var children = data["questions"]?.Children().ToList();
              if (children != null)
              {
                foreach (var child in children)
                {
                  try
                  {
                    var question = JsonConvert.DeserializeObject<Question>(child.ToString());
                    // The dictionary Add runs before the list Add. A second question with a
                    // duplicate id throws here, is swallowed, and is left out of both collections.
                    questions.Add(question.Id, question);
                    registration.Questions.Add(question);
                  }
                  catch (Exception)
                  {
                  }
                }
              }

              // An answer whose questionId matches no parsed question is dropped.
              var answers = data["answers"]?.Children().ToList();
              if (answers != null)
              {
                foreach (var answer in answers)
                {
                  if (questions.ContainsKey((int)answer["questionId"]))
                  {
                    // The answer object is built from its question, so its Type and Choices come
                    // from that question.
                    var questionAnswer = new QuestionAnswer(questions[(int)answer["questionId"]])
                    {
                      Answer = (string)answer["answer"],
                    };

                    // For checkbox questions, the answer's "data" array holds one nullable bool
                    // per choice, in the same order as the choices.
                    if (questionAnswer.Type.Equals("CHECKBOX"))
                    {
                      // Choices
                      var choices = answer["data"].Children().ToList();
                      // States are applied only when the counts match. For example, choices [A, B,
                      // C] with data [true, null, false] set A true, B null and C false. With two
                      // data values, all three states are left untouched.
                      if (questionAnswer.Choices.Length == choices.Count)
                      {
                        for (int index = 0; index < questionAnswer.Choices.Length; index++)
                        {
                          var value = questionAnswer.Choices[index];
                          var state = (bool?)choices[index];
                          questionAnswer.SetState(value, state);
                        }
                      }
                    }

                    // Answers are added in the order the server sent them, whatever their question
                    // order.
                    registration.Answers.Add(questionAnswer);
                  }
                }
              }
            }
          }
        }

        return registration;
      }, cancellationToken);
    }

    /// <summary>
    /// To confirm the attendance of a member
    /// </summary>
    /// <param name="barcode">Barcode</param>
    /// <param name="calendarEvent">Event</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Is confirmed?</returns>
    public Task<QrCodeResponse> ConfirmAttendance(string barcode, CalendarEvent calendarEvent, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        // The client call happens before the default response is built, so the network request is
        // made even if the reply is empty.
        var json = this.Client?.ConfirmAttendance(barcode, calendarEvent);

        // The default is a failure with a generic message. This is exactly what gets returned when
        // there is no reply.
        QrCodeResponse qr = new QrCodeResponse()
        {
          Success = false,
          Message = Localize.Translate("Barcode.Error.Unknown"),
        };

        if (!string.IsNullOrEmpty(json))
        {
          var data = JObject.Parse(json);
          // The member is filled in only when a "data" object exists and contains "member";
          // otherwise it stays null.
          if (data.ContainsKey("data"))
          {
            qr.Member = (data["data"] as JObject).ContainsKey("member") ? JsonConvert.DeserializeObject<Member>(data["data"]["member"].ToString()) : null;
          }

          // The server's "success" flag replaces the default failure.
          qr.Success = (bool)data["success"];
          if (qr.Success)
          {
            // A success clears the generic error message, so normal check-ins show no text.
            qr.Message = string.Empty;
            // A "DELEGATE" status on success switches the message to the delegate notice.
            if (((string)data["data"]["status"]) == "DELEGATE")
            {
              qr.Message = Localize.Translate("Barcode.Message.Delegate");
            }
          }
          else
          {
            // Error: display message to user
            int errorCode = (int)data["errorCode"];
            try
            {
              // The translation key is built from the numeric error code. For example, code 409
              // looks up "Barcode.Error.409".
              qr.Message = Localize.Translate("Barcode.Error." + errorCode);
              // For code 409, the translated text is used as a format string: {0} is the reviewer
              // and {1} is the date parsed from "errorInfo".
              if (errorCode == 409)
              {
                var reviewer = (string)data["errorInfo"]["reviewer"];
                var date = DateTime.Parse((string)data["errorInfo"]["date"]);
                qr.Message = string.Format(qr.Message, reviewer, date);
              }
            }
            catch (ArgumentException)
            {
              // Any ArgumentException raised in this block puts back the generic message. One
              // example is DateTime.Parse getting a null date.
              qr.Message = Localize.Translate("Barcode.Error.Unknown");
            }
          }
        }

        // The result is never null; a failure shows up as Success false with a message.
        return qr;
      }, cancellationToken);
    }

    /// <summary>
    /// Get attending members
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Attending members</returns>
    public Task<Dictionary<string, List<object>>> GetEventAttendingMembersAsync(int id, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        // All five keys are always present, even on failure, so callers can index any of them
        // without checking first.
        Dictionary<string, List<object>> members = new Dictionary<string, List<object>>()
        {
          { "members", new List<object>() },
          { "absent", new List<object>() },
          { "unknown", new List<object>() },
          { "questions", new List<object>() },
          { "statistics", new List<object>() },
        };

        var json = this.Client?.GetEventAttendingMembers(id, Localize.Locale);
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            // Comments are indexed by member id and attached to members in every list further
            // down.
            Dictionary<int, string> comments = new Dictionary<int, string>();

            // "comments" is optional; without it no member gets a comment.
            var children = data["comments"]?.Children().ToList();
            if (children != null)
            {
              foreach (var comment in children)
              {
                comments.Add((int)comment["member"], (string)comment["content"]);
              }
            }

            // Questions are indexed by id for answer matching. A question that fails to parse or
            // repeats an id is skipped without a report.
            Dictionary<int, Question> questions = new Dictionary<int, Question>();

            children = data["questions"]?.Children().ToList();
            if (children != null)
            {
              foreach (var question in children)
              {
                try
                {
                  questions.Add((int)question["id"], JsonConvert.DeserializeObject<Question>(question.ToString()));
                }
                catch (Exception)
                {
                }
              }
            }

            // This maps a member id to that member's matched answers, which are attached only to
            // attending members further down.
            Dictionary<int, List<QuestionAnswer>> answersDictionary = new Dictionary<int, List<QuestionAnswer>>();

            var answers = data["answers"]?.Children().ToList();
            if (answers != null)
            {
              foreach (var memberAnswer in answers)
              {
                List<QuestionAnswer> answerList = new List<QuestionAnswer>();

                // Each entry in "answers" holds one member's answers under "content".
                var contents = memberAnswer["content"]?.Children().ToList();
                foreach (var content in contents)
                {
                  // Answers whose question id has no parsed question are dropped, the same as in
                  // FetchRegistrationAndAnswersAsync.
                  if (questions.ContainsKey((int)content["questionId"]))
                  {
                    var questionAnswer = new QuestionAnswer(questions[(int)content["questionId"]])
                    {
                      Answer = (string)content["answer"],
                    };

                    // Uses the same checkbox rule as above: one nullable bool per choice, applied
                    // only when the counts match.
                    if (questionAnswer.Type.Equals("CHECKBOX"))
                    {
                      // Choices
                      var choices = content["data"].Children().ToList();
                      if (questionAnswer.Choices.Length == choices.Count)
                      {
                        for (int valueIndex = 0; valueIndex < questionAnswer.Choices.Length; valueIndex++)
                        {
                          var value = questionAnswer.Choices[valueIndex];
                          var state = (bool?)choices[valueIndex];
                          questionAnswer.SetState(value, state);
                        }
                      }
                    }

                    answerList.Add(questionAnswer);
                  }
                }

                // Members whose answers all went unmatched get no entry, so they end up with no
                // Answers array rather than an empty one.
                if (answerList.Any())
                {
                  answersDictionary.Add((int)memberAnswer["member"], answerList);
                }
              }
            }

            // One pass fills every result list. The "questions" and "statistics" keys get special
            // handling, and the other three read member arrays of the same name.
            foreach (var key in members.Keys)
            {
              // The questions come from the dictionary built above, not from reading the reply
              // again.
              if (key == "questions")
              {
                // Add questions
                foreach (var question in questions.Values)
                {
                  members["questions"].Add(question);
                }
              }
              else if (key == "statistics")
              {
                // "statistics" is optional in the reply, unlike the three member lists.
                if (data.ContainsKey(key))
                {
                  children = data[key].Children().ToList();
                  foreach (var child in children)
                  {
                    try
                    {
                      var statistics = JsonConvert.DeserializeObject<AnswerStatistics>(child.ToString());
                      members[key].Add(statistics);
                    }
                    catch (Exception ex)
                    {
                      var properties = new Dictionary<string, string>()
                      {
                        { "id", id.ToString() },
                        { "statistics", child.ToString() },
                      };
                      // The event id is attached to the crash report so a failed statistic can be
                      // traced to its event.
                      Crashes.TrackError(ex, properties);
                    }
                  }
                }
              }
              else
              {
                // Add member to the corresponding list
                children = data[key].Children().ToList();
                // "members", "absent" and "unknown" are each read from the array with that name in
                // the reply.
                foreach (var child in children)
                {
                  try
                  {
                    var member = JsonConvert.DeserializeObject<Member>(child.ToString());
                    // The photo base is the client's base URI plus "/members/photo/", the same as
                    // for members everywhere else in this class.
                    member.InitializePhotos(this.Client.BaseUri + "/members/photo/");
                    // Entries of type "MEMBER" show their club on the info line; all other entries
                    // show who invited them.
                    member.InfoLineField = member.Type.Equals("MEMBER") ? "Club" : "InvitedBy";

                    // A comment is attached only if it is non-blank after trimming, so
                    // whitespace-only comments are ignored.
                    if (comments.ContainsKey(member.Id))
                    {
                      string comment = comments[member.Id].Trim();
                      if (!string.IsNullOrEmpty(comment))
                      {
                        member.AddAdditionalInformation("comment", comment);
                      }
                    }

                    // Answers are attached only to the attending "members" list, never to the
                    // absent or unknown lists.
                    if (key.Equals("members") && answersDictionary.ContainsKey(member.Id))
                    {
                      member.Answers = answersDictionary[member.Id].ToArray();
                    }

                    members[key].Add(member);
                  }
                  catch (Exception ex)
                  {
                    var properties = new Dictionary<string, string>()
                    {
                      { "event", id.ToString() },
                      { "member", child.ToString() },
                    };
                    // A member that fails to parse is reported together with the event id and left
                    // out of its list.
                    Crashes.TrackError(ex, properties);
                  }
                }
              }
            }
          }
        }

        return members;
      }, cancellationToken);
    }

    /// <summary>
    /// Get event
    /// </summary>
    /// <param name="id">Event ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Complete event</returns>
    public Task<CalendarEvent> GetCompleteEventAsync(int id, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        // Stays null when there is no reply or the reply cannot be deserialized.
        CalendarEvent calendarEvent = null;
        var json = this.Client?.GetEvent(id, Localize.Locale);
        if (!string.IsNullOrEmpty(json))
        {
          try
          {
            // The whole reply is the event itself, with no "success" wrapper, unlike the list
            // endpoints.
            calendarEvent = JsonConvert.DeserializeObject<CalendarEvent>(json);
            // Guest persons are optional. Each guest that is present gets photo URIs with the same
            // base as other members.
            if (calendarEvent.GuestPersons != null)
            {
              foreach (var member in calendarEvent.GuestPersons)
              {
                member.InitializePhotos(this.Client.BaseUri + "/members/photo/");
              }
            }
          }
          catch (Exception ex)
          {
            var properties = new Dictionary<string, string>()
                    {
                      { "id", id.ToString() },
                      { "event", json },
                    };
            // The full reply is attached to the report, since the whole event failed.
            Crashes.TrackError(ex, properties);
          }
        }

        return calendarEvent;
      }, cancellationToken);
    }

    /// <summary>
    /// Get event creation data
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>New event data</returns>
    public Task<NewEventData> GetCreateEventDataAsync(CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        NewEventData newEventData = null;
        var json = this.Client?.GetCreateEvent();
        if (!string.IsNullOrEmpty(json))
        {
          try
          {
            // The reply is the creation data itself. A failure leaves the result null and sends a
            // report without extra properties.
            newEventData = JsonConvert.DeserializeObject<NewEventData>(json);
          }
          catch (Exception ex)
          {
            Crashes.TrackError(ex);
          }
        }

        return newEventData;
      }, cancellationToken);
    }

    /// <summary>
    /// Create an event
    /// </summary>
    /// <param name="newEvent">New event</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Is created?</returns>
    public Task<bool> CreateEventAsync(NewEvent newEvent, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        var json = this.Client?.CreateEvent(newEvent);
        // Returns true only for a non-empty reply whose "success" is true.
        return (!string.IsNullOrEmpty(json) && (bool)JObject.Parse(json)["success"]);
      }, cancellationToken);
    }

    /// <summary>
    /// Invite a member to an event
    /// </summary>
    /// <param name="eventId">Event ID</param>
    /// <param name="memberUuid">Member UUID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Is updated?</returns>
    public Task<bool> InviteMemberToEventAsync(int eventId, string memberUuid, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        bool success = false;
        // Returns false when there is no client or no reply.
        var json = this.Client?.InviteMemberToEvent(eventId, memberUuid);
        if (!string.IsNullOrEmpty(json))
        {
          try
          {
            // Parsing happens inside the try, so malformed JSON gives false plus a crash report
            // instead of a faulted task.
            var data = JObject.Parse(json);
            success = (bool)data["success"];
          }
          catch (Exception ex)
          {
            var properties = new Dictionary<string, string>()
                    {
                      { "eventId", eventId.ToString() },
                      { "memberUuid", memberUuid },
                      { "json", json },
                    };
            Crashes.TrackError(ex, properties);
          }
        }

        return success;
      }, cancellationToken);
    }

    /// <summary>
    /// Invite a guest to an event
    /// </summary>
    /// <param name="eventId">Event ID</param>
    /// <param name="firstName">First name</param>
    /// <param name="lastName">Last name</param>
    /// <param name="email">Email</param>
    /// <param name="message">Optional message</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Is updated?</returns>
    public Task<bool> InviteGuestToEventAsync(int eventId, string firstName, string lastName, string email, string message, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        bool success = false;
        // The optional message is passed through unchanged, null included.
        var json = this.Client?.InviteGuestToEvent(eventId, firstName, lastName, email, message);
        if (!string.IsNullOrEmpty(json))
        {
          try
          {
            // Parsing happens inside the try, so malformed JSON gives false plus a crash report.
            var data = JObject.Parse(json);
            success = (bool)data["success"];
          }
          catch (Exception ex)
          {
            var properties = new Dictionary<string, string>
            {
              { "eventId", eventId.ToString() },
              { "firstName", firstName },
              { "json", json },
            };
            Crashes.TrackError(ex, properties);
          }
        }

        return success;
      }, cancellationToken);
    }

    /// <summary>
    /// Invite a partner to an event
    /// </summary>
    /// <param name="eventId">Event ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Is updated?</returns>
    public Task<bool> InvitePartnerToEventAsync(int eventId, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        bool success = false;
        // The request carries only the event id.
        var json = this.Client?.InvitePartnerToEvent(eventId);
        if (!string.IsNullOrEmpty(json))
        {
          try
          {
            // Parsing happens inside the try, so malformed JSON gives false plus a crash report.
            var data = JObject.Parse(json);
            success = (bool)data["success"];
          }
          catch (Exception ex)
          {
            var properties = new Dictionary<string, string>
            {
              { "eventId", eventId.ToString() },
              { "json", json },
            };
            Crashes.TrackError(ex, properties);
          }
        }

        return success;
      }, cancellationToken);
    }

    /// <summary>
    /// Update or review participant
    /// </summary>
    /// <param name="eventId">Event ID</param>
    /// <param name="memberId">Member ID</param>
    /// <param name="isAttending">Attending</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Is updated?</returns>
    public Task<bool> UpdateOrReviewParticipantAsync(int eventId, int memberId, bool isAttending, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        bool success = false;
        // The attendance flag decides the participant's status in the update or review.
        var json = this.Client?.UpdateOrReviewParticipant(eventId, memberId, isAttending);
        if (!string.IsNullOrEmpty(json))
        {
          try
          {
            // Parsing happens inside the try, so malformed JSON gives false plus a crash report.
            var data = JObject.Parse(json);
            success = (bool)data["success"];
          }
          catch (Exception ex)
          {
            var properties = new Dictionary<string, string>()
                    {
                      { "eventId", eventId.ToString() },
                      { "memberId", memberId.ToString() },
                      { "isAttending", isAttending.ToString() },
                      { "json", json },
                    };
            Crashes.TrackError(ex, properties);
          }
        }

        return success;
      }, cancellationToken);
    }

    /// <summary>
    /// Get multi-district
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Multi-district</returns>
    public Task<MultiDistrict> GetMultiDistrictAsync(int id, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        MultiDistrict multiDistrict = null;
        var json = this.Client?.GetMultiDistrict(id);
        if (!string.IsNullOrEmpty(json))
        {
          try
          {
            // The reply is the multi district object itself, with no "success" wrapper.
            multiDistrict = JsonConvert.DeserializeObject<MultiDistrict>(json);
          }
          catch (Exception ex)
          {
            var properties = new Dictionary<string, string>()
                    {
                      { "id", id.ToString() },
                      { "multi district", json },
                    };
            Crashes.TrackError(ex, properties);
          }
        }

        return multiDistrict;
      }, cancellationToken);
    }

    /// <summary>
    /// Get multi-district committee members
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Committee members</returns>
    public Task<IList<MemberGroup>> GetMultiDistrictCommitteeMembersAsync(int id, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        IList<MemberGroup> list = new List<MemberGroup>();

        var json = this.Client?.GetMultiDistrictCommitteeMembers(id, Localize.Locale);
        // The helper leaves the list empty when the reply is null or empty, or when "success" is
        // false.
        this.Json2MemberGroups(json, list);

        return list;
      }, cancellationToken);
    }

    /// <summary>
    /// Get district
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>District</returns>
    public Task<District> GetDistrictAsync(int id, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        District district = null;
        var json = this.Client?.GetDistrict(id);
        if (!string.IsNullOrEmpty(json))
        {
          try
          {
            // The reply is the district object itself, with no "success" wrapper.
            district = JsonConvert.DeserializeObject<District>(json);
          }
          catch (Exception ex)
          {
            var properties = new Dictionary<string, string>()
                    {
                      { "id", id.ToString() },
                      { "district", json },
                    };
            Crashes.TrackError(ex, properties);
          }
        }

        return district;
      }, cancellationToken);
    }

    /// <summary>
    /// Get district committee members
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Committee members</returns>
    public Task<IList<MemberGroup>> GetDistrictCommitteeMembersAsync(int id, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        IList<MemberGroup> list = new List<MemberGroup>();

        var json = this.Client?.GetDistrictCommitteeMembers(id, Localize.Locale);
        // Groups are parsed by the shared helper, which also sets photo URIs for their members.
        this.Json2MemberGroups(json, list);

        return list;
      }, cancellationToken);
    }

    /// <summary>
    /// Get region
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Region</returns>
    public Task<Region> GetRegionAsync(int id, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        Region region = null;
        var json = this.Client?.GetRegion(id);
        if (!string.IsNullOrEmpty(json))
        {
          try
          {
            // The reply is the region object itself, with no "success" wrapper.
            region = JsonConvert.DeserializeObject<Region>(json);
          }
          catch (Exception ex)
          {
            var properties = new Dictionary<string, string>()
                    {
                      { "id", id.ToString() },
                      { "region", json },
                    };
            Crashes.TrackError(ex, properties);
          }
        }

        return region;
      }, cancellationToken);
    }

    /// <summary>
    /// Get region committee members
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Committee members</returns>
    public Task<IList<MemberGroup>> GetRegionCommitteeMembersAsync(int id, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        IList<MemberGroup> list = new List<MemberGroup>();

        var json = this.Client?.GetRegionCommitteeMembers(id, Localize.Locale);
        // Groups are parsed by the shared helper, which also sets photo URIs for their members.
        this.Json2MemberGroups(json, list);

        return list;
      }, cancellationToken);
    }

    /// <summary>
    /// Get zone committee members
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Committee members</returns>
    public Task<IList<MemberGroup>> GetZoneCommitteeMembersAsync(int id, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        IList<MemberGroup> list = new List<MemberGroup>();

        var json = this.Client?.GetZoneCommitteeMembers(id, Localize.Locale);
        // Groups are parsed by the shared helper, which also sets photo URIs for their members.
        this.Json2MemberGroups(json, list);

        return list;
      }, cancellationToken);
    }

    /// <summary>
    /// Get clubs
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Clubs and MD countries</returns>
    public Task<ClubsMDCountries> GetClubsAsync(CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        // Both lists start out empty, so callers get non-null lists even when the request fails.
        ClubsMDCountries result = new ClubsMDCountries()
        {
          Clubs = new List<Club>(),
          MDCountries = new List<MDCountry>(),
        };

        var json = this.Client?.GetClubs();
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            foreach (var child in ((JArray)data["clubs"]).Children().ToList())
            {
              try
              {
                var club = JsonConvert.DeserializeObject<Club>(child.ToString());
                // Clubs without a foundation date are left out of the result without a report.
                if (club.DateFoundation != null)
                {
                  result.Clubs.Add(club);
                }
              }
              catch (Exception ex)
              {
                var properties = new Dictionary<string, string>()
                {
                  { "club", child.ToString() },
                };
                Crashes.TrackError(ex, properties);
              }
            }

            // Multi district countries are read from "multiDistricts" in the same reply, and each
            // entry is parsed on its own.
            foreach (var child in ((JArray)data["multiDistricts"]).Children().ToList())
            {
              try
              {
                var mdCountry = JsonConvert.DeserializeObject<MDCountry>(child.ToString());
                result.MDCountries.Add(mdCountry);
              }
              catch (Exception ex)
              {
                var properties = new Dictionary<string, string>()
                {
                  { "multiDistrict", child.ToString() },
                };
                Crashes.TrackError(ex, properties);
              }
            }
          }
        }

        return result;
      }, cancellationToken);
    }

    /// <summary>
    /// Get club
    /// </summary>
    /// <param name="uuid">UUID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Club</returns>
    public Task<Club> GetClubAsync(string uuid, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        Club club = null;
        var json = this.Client?.GetClub(uuid);
        if (!string.IsNullOrEmpty(json))
        {
          try
          {
            // The reply is the club object itself, with no "success" wrapper.
            club = JsonConvert.DeserializeObject<Club>(json);
          }
          catch (Exception ex)
          {
            var properties = new Dictionary<string, string>()
                    {
                      { "uuid", uuid },
                      { "club", json },
                    };
            Crashes.TrackError(ex, properties);
          }
        }

        return club;
      }, cancellationToken);
    }

    /// <summary>
    /// Get club members
    /// </summary>
    /// <param name="uuid">UUID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Members</returns>
    public Task<IList<Member>> GetClubMembersAsync(string uuid, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        IList<Member> list = new List<Member>();

        var json = this.Client?.GetClubMembers(uuid);
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            // Only a reply with "success" true is parsed. The helper reads its "members" array.
            this.Json2Members(data, list);
          }
        }

        return list;
      }, cancellationToken);
    }

    /// <summary>
    /// Get club committee members
    /// </summary>
    /// <param name="uuid">UUID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Committee members</returns>
    public Task<IList<MemberGroup>> GetClubCommitteeMembersAsync(string uuid, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        IList<MemberGroup> list = new List<MemberGroup>();

        var json = this.Client?.GetClubCommitteeMembers(uuid, Localize.Locale);
        // Groups are parsed by the shared helper, which also sets photo URIs for their members.
        this.Json2MemberGroups(json, list);

        return list;
      }, cancellationToken);
    }

    /// <summary>
    /// Get club calendar
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Events</returns>
    public Task<IList<CalendarEvent>> GetClubEventsAsync(int id, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        IList<CalendarEvent> events = new List<CalendarEvent>();

        var json = this.Client?.GetClubEvents(id, Localize.Locale);
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            // Each event is deserialized on its own. Failures are reported with the club id and
            // skipped.
            foreach (var child in ((JArray)data["events"]).Children().ToList())
            {
              try
              {
                var calendarEvent = JsonConvert.DeserializeObject<CalendarEvent>(child.ToString());
                events.Add(calendarEvent);
              }
              catch (Exception ex)
              {
                var properties = new Dictionary<string, string>()
                {
                  { "club", id.ToString() },
                  { "event", child.ToString() },
                };
                Crashes.TrackError(ex, properties);
              }
            }
          }
        }

        return events;
      }, cancellationToken);
    }

    /// <summary>
    /// Get club activities
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Social activities</returns>
    public Task<SocialActivitiesData> GetClubActivitiesAsync(int id, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        // Both lists start out empty, so a failed request still returns a usable object.
        SocialActivitiesData data = new SocialActivitiesData()
        {
          SocialActivities = new List<SocialActivity>(),
          Categories = new List<SocialActivityCategory>(),
        };

        // Categories are looked up by id so that statistics and activities share the same category
        // instances as the Categories list.
        Dictionary<int, SocialActivityCategory> categoriesById = new Dictionary<int, SocialActivityCategory>();

        var json = this.Client?.GetClubActivities(id, Localize.Locale);
        if (!string.IsNullOrEmpty(json))
        {
          JObject content = JObject.Parse(json);
          if ((bool)content["success"])
          {
            data.AmountCurrency = (string)content["amountCurrency"];
            // "canEdit" is cast straight to bool, so this key has to be in every successful reply.
            data.CanEdit = (bool)content["canEdit"];

            // Add categories
            foreach (var child in ((JArray)content["categories"]).Children().ToList())
            {
              // Categories arrive in groups. The group name is copied onto each category in that
              // group.
              string group = (string)child["group"];

              foreach (var category in ((JArray)child["items"]).Children().ToList())
              {
                try
                {
                  var socialActivityCategory = JsonConvert.DeserializeObject<SocialActivityCategory>(category.ToString());
                  socialActivityCategory.Group = group;

                  // The list Add runs before the dictionary Add. With a duplicate id, both entries
                  // stay in the list, the lookup keeps the first, and the second is reported.
                  data.Categories.Add(socialActivityCategory);
                  categoriesById.Add(socialActivityCategory.Id, socialActivityCategory);
                }
                catch (Exception ex)
                {
                  var properties = new Dictionary<string, string>()
                  {
                    { "club", id.ToString() },
                    { "category", category.ToString() },
                  };
                  Crashes.TrackError(ex, properties);
                }
              }
            }

            // Statistics
            try
            {
              // Each activity in every statistics distribution gets its full category object
              // through its CategoryId.
              data.Statistics = JsonConvert.DeserializeObject<SocialActivitiesStatistics>(content["statistics"].ToString());
              foreach (var distribution in data.Statistics.Distribution)
              {
                foreach (var activity in distribution.Value)
                {
                  // An unknown CategoryId throws here. The empty catch then gives up on linking
                  // the rest, so Statistics may be only partly linked.
                  activity.Category = categoriesById[activity.CategoryId];
                }
              }
            }
            catch (Exception)
            {
            }

            // Activities
            foreach (var child in ((JArray)content["activities"]).Children().ToList())
            {
              try
              {
                var socialActivity = JsonConvert.DeserializeObject<SocialActivity>(child.ToString());
                // Activities without a category are kept as they are; only those that have one are
                // linked.
                if (socialActivity.Category != null)
                {
                  // A known id is replaced by the shared instance from the category list.
                  if (categoriesById.ContainsKey(socialActivity.Category.Id))
                  {
                    socialActivity.Category = categoriesById[socialActivity.Category.Id];
                  }
                  else
                  {
                    // Unknown ids fall back to the category with id 98. If that id is missing too,
                    // the lookup throws and the activity is reported and skipped.
                    socialActivity.Category = categoriesById[98];
                  }
                }

                data.SocialActivities.Add(socialActivity);
              }
              catch (Exception ex)
              {
                var properties = new Dictionary<string, string>()
                {
                  { "club", id.ToString() },
                  { "activity", child.ToString() },
                };
                Crashes.TrackError(ex, properties);
              }
            }
          }
        }

        return data;
      }, cancellationToken);
    }

    /// <summary>
    /// Update club activity
    /// </summary>
    /// <param name="clubId">Club ID</param>
    /// <param name="activity">Social activity</param>
    /// <param name="publish">Publish activity</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Is updated?</returns>
    public Task<bool> UpdateClubActivityAsync(int clubId, SocialActivity activity, bool publish, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        bool result = false;
        var json = this.Client?.UpdateClubActivity(clubId, activity, publish);
        if (!string.IsNullOrEmpty(json))
        {
          // "success" is read only for a non-empty reply; otherwise the result stays false.
          result = (bool)JObject.Parse(json)["success"];
        }

        return result;
      }, cancellationToken);
    }

    /// <summary>
    /// Delete club activity
    /// </summary>
    /// <param name="clubId">Club ID</param>
    /// <param name="activity">Social activity</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Is updated?</returns>
    public Task<bool> DeleteClubActivityAsync(int clubId, SocialActivity activity, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        bool result = false;
        var json = this.Client?.DeleteClubActivity(clubId, activity);
        if (!string.IsNullOrEmpty(json))
        {
          // "success" is read only for a non-empty reply; otherwise the result stays false.
          result = (bool)JObject.Parse(json)["success"];
        }

        return result;
      }, cancellationToken);
    }

    /// <summary>
    /// Get member
    /// </summary>
    /// <param name="usernameOrUuid">Username or UUID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Member</returns>
    public Task<Member> GetMemberAsync(string usernameOrUuid, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        Member member = null;
        // The same call serves both lookups; the client receives whichever of username or UUID was
        // given.
        var json = this.Client?.GetMember(usernameOrUuid);
        if (!string.IsNullOrEmpty(json))
        {
          try
          {
            // The reply is the member itself, with no "success" wrapper. Photos use the usual base
            // under Client.BaseUri.
            member = JsonConvert.DeserializeObject<Member>(json);
            member.InitializePhotos(this.Client.BaseUri + "/members/photo/");
          }
          catch (Exception ex)
          {
            var properties = new Dictionary<string, string>()
                    {
                      { "usernameOrUuid", usernameOrUuid },
                      { "member", json },
                    };
            Crashes.TrackError(ex, properties);
          }
        }

        return member;
      }, cancellationToken);
    }

    /// <summary>
    /// Get member history
    /// </summary>
    /// <param name="uuid">UUID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>History</returns>
    public Task<IList<HistoryLine>> GetMemberHistoryAsync(string uuid, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        IList<HistoryLine> history = new List<HistoryLine>();

        var json = this.Client?.GetMemberHistory(uuid, Localize.Locale);
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            // History entries are read from "entries", and each line is parsed on its own.
            foreach (var child in ((JArray)data["entries"]).Children().ToList())
            {
              try
              {
                var line = JsonConvert.DeserializeObject<HistoryLine>(child.ToString());
                history.Add(line);
              }
              catch (Exception ex)
              {
                var properties = new Dictionary<string, string>()
                {
                  { "uuid", uuid },
                  { "line", child.ToString() },
                };
                Crashes.TrackError(ex, properties);
              }
            }
          }
        }

        return history;
      }, cancellationToken);
    }

    /// <summary>
    /// Update social network extendend data of a member
    /// </summary>
    /// <param name="uuid">UUID</param>
    /// <param name="networks">Media</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Updated social networks</returns>
    public Task<SocialNetworks> UpdateSocialNetworksAsync(string uuid, SocialNetworks networks, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        SocialNetworks socialNetworks = null;

        var json = this.Client?.UpdateSocialNetworks(uuid, networks);
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            try
            {
              // Returns the server's updated networks rather than the ones sent. A missing or
              // malformed "socialNetworks" value gives null without a report.
              socialNetworks = JsonConvert.DeserializeObject<SocialNetworks>(data["socialNetworks"].ToString());
            }
            catch (Exception)
            {
            }
          }
        }

        return socialNetworks;
      }, cancellationToken);
    }

    /// <summary>
    /// Update profile field
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="property">Property</param>
    /// <param name="value">Value</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Status and value</returns>
    public Task<UpdateProfileFieldResponse> UpdateMemberPropertyAsync(int id, string property, string value, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        // Both overloads share one private method, which checks the runtime type of the value.
        return this.UpdateMemberProperty(id, property, value);
      }, cancellationToken);
    }

    /// <summary>
    /// Update profile field
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="property">Property</param>
    /// <param name="address">Address</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Status and value</returns>
    public Task<UpdateProfileFieldResponse> UpdateMemberPropertyAsync(int id, string property, Address address, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        // Passing the address as an object lets the shared method choose the address client call.
        return this.UpdateMemberProperty(id, property, address);
      }, cancellationToken);
    }

    /// <summary>
    /// Update profile field
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="property">Property</param>
    /// <param name="value">Value</param>
    /// <returns>Status and value</returns>
    private UpdateProfileFieldResponse UpdateMemberProperty(int id, string property, object value)
    {
      // Stays null unless the reply holds exactly one field that deserializes.
      UpdateProfileFieldResponse updateResponse = null;

      string json;
      // Address values and string values go to different client overloads, and both send the
      // current locale.
      if (value is Address address)
      {
        json = this.Client?.UpdateMemberProperty(id, property, address, Localize.Locale);
      }
      else
      {
        // Any value that is not an Address is cast to string. The public overloads only ever pass
        // a string here.
        json = this.Client?.UpdateMemberProperty(id, property, (string)value, Localize.Locale);
      }

      if (!string.IsNullOrEmpty(json))
      {
        JObject data = JObject.Parse(json);
        try
        {
          // The reply lists the updated fields under "fields", and only the case with exactly one
          // field is accepted. For example, a reply with two fields returns null.
          var fields = ((JArray)data["fields"]).Children().ToList();
          if (fields.Count == 1)
          {
            // The first child token of that single field is deserialized into the response.
            updateResponse = JsonConvert.DeserializeObject<UpdateProfileFieldResponse>(fields.First().First().ToString());

            // Address updates come back with Value as a raw JObject, so it is turned into an
            // Address so the caller gets the same type it sent.
            if (value is Address)
            {
              updateResponse.Value = JsonConvert.DeserializeObject<Address>((updateResponse.Value as JObject).ToString());
            }
          }
        }
        catch (Exception)
        {
        }
      }

      return updateResponse;
    }

    /// <summary>
    /// Fetch list of address countries
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Address countries</returns>
    public Task<IList<Country>> GetAddressCountriesAsync(CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        IList<Country> list = new List<Country>();

        var json = this.Client?.GetAddressCountries();
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            // Countries are read from "countries", and each entry is parsed on its own.
            foreach (var child in ((JArray)data["countries"]).Children().ToList())
            {
              try
              {
                var country = JsonConvert.DeserializeObject<Country>(child.ToString());
                list.Add(country);
              }
              catch (Exception ex)
              {
                var properties = new Dictionary<string, string>()
                {
                  { "country", child.ToString() },
                };
                Crashes.TrackError(ex, properties);
              }
            }
          }
        }

        return list;
      }, cancellationToken);
    }

    /// <summary>
    /// Get conventions
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Conventions</returns>
    public Task<IList<Convention>> GetConventionsAsync(CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        IList<Convention> list = new List<Convention>();

        var json = this.Client?.GetConventions();
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            foreach (var child in ((JArray)data["conventions"]).Children().ToList())
            {
              try
              {
                var convention = JsonConvert.DeserializeObject<Convention>(child.ToString());
                // The council chairperson is optional and gets photo URIs only when present.
                convention.CouncilChairperson?.InitializePhotos(this.Client.BaseUri + "/members/photo/");

                list.Add(convention);
              }
              catch (Exception ex)
              {
                var properties = new Dictionary<string, string>()
                {
                  { "convention", child.ToString() },
                };
                Crashes.TrackError(ex, properties);
              }
            }
          }
        }

        return list;
      }, cancellationToken);
    }

    /// <summary>
    /// Load news
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Articles</returns>
    public Task<IList<NewsArticle>> LoadNewsAsync(CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        IList<NewsArticle> articles = new List<NewsArticle>();

        var json = this.Client?.LoadNews(Localize.Locale);
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            foreach (var child in ((JArray)data["news"]).Children().ToList())
            {
              try
              {
                var article = JsonConvert.DeserializeObject<NewsArticle>(child.ToString());
                // Each article gets photo URIs with the member photo base before it is added.
                article.InitializePhotos(this.Client.BaseUri + "/members/photo/");

                articles.Add(article);
              }
              catch (Exception ex)
              {
                var properties = new Dictionary<string, string>()
                {
                  { "news", child.ToString() },
                };
                Crashes.TrackError(ex, properties);
              }
            }
          }
        }

        return articles;
      }, cancellationToken);
    }

    /// <summary>
    /// Load news subscription
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Custom subscription</returns>
    public Task<bool> GetIsCustomNewsSubscriptionAsync(CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        bool isCustomSubscription = false;

        // This call does not check for a client first.
        var json = this.Client.LoadNewsSubscription();
        if (!string.IsNullOrEmpty(json))
        {
          // The reply's "success" flag is not checked. "auto" false means a custom subscription,
          // so "auto": true gives false.
          isCustomSubscription = !(bool)JObject.Parse(json)["auto"];
        }

        return isCustomSubscription;
      }, cancellationToken);
    }

    /// <summary>
    /// Load news subscription
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>News sources</returns>
    public Task<IList<NewsSource>> GetNewsSubscriptionAsync(CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        IList<NewsSource> sources = new List<NewsSource>();

        // This endpoint is the same one GetIsCustomNewsSubscriptionAsync uses. Here only the
        // "sources" array is read.
        var json = this.Client?.LoadNewsSubscription();
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            foreach (var child in ((JArray)data["sources"]).Children().ToList())
            {
              try
              {
                var source = JsonConvert.DeserializeObject<NewsSource>(child.ToString());
                sources.Add(source);
              }
              catch (Exception ex)
              {
                var properties = new Dictionary<string, string>()
                {
                  { "source", child.ToString() },
                };
                Crashes.TrackError(ex, properties);
              }
            }
          }
        }

        return sources;
      }, cancellationToken);
    }

    /// <summary>
    /// Update news sources
    /// </summary>
    /// <param name="sources">List of sources</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Is updated?</returns>
    public Task<bool> UpdateNewsSourcesAsync(List<NewsSource> sources, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        // Source ids are joined with commas. For example, ids 3, 7 and 12 give "3,7,12", and an
        // empty list sends an empty string.
        string sourceIds = string.Empty;
        foreach (NewsSource source in sources)
        {
          // A comma goes in only once something has been written, so the text never starts with a
          // comma.
          if (sourceIds.Length > 0)
          {
            sourceIds += ",";
          }

          sourceIds += source.Id.ToString();
        }

        // This call does not check for a client first.
        var json = this.Client.UpdateNewsSubscription(sourceIds);
        return (!string.IsNullOrEmpty(json) && (bool)JObject.Parse(json)["success"]);
      }, cancellationToken);
    }

    /// <summary>
    /// Get news sources
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>News sources</returns>
    public Task<IList<NewsSource>> GetNewsSourcesAsync(CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        IList<NewsSource> sources = new List<NewsSource>();

        var json = this.Client?.LoadNewsSources();
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            foreach (var child in ((JArray)data["sources"]).Children().ToList())
            {
              try
              {
                var source = JsonConvert.DeserializeObject<NewsSource>(child.ToString());
                sources.Add(source);
              }
              catch (Exception ex)
              {
                var properties = new Dictionary<string, string>()
                {
                  { "source", child.ToString() },
                };
                Crashes.TrackError(ex, properties);
              }
            }
          }
        }

        return sources;
      }, cancellationToken);
    }

    /// <summary>
    /// Share news
    /// </summary>
    /// <param name="newsArticle">News</param>
    /// <param name="target">Area ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Status</returns>
    public Task<string> ShareNewsAsync(NewsArticle newsArticle, int target, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        // There are three outcomes. An empty string means no reply, "SUCCESS" means shared, and
        // anything else is the server's "error" text.
        string status = string.Empty;

        var json = this.Client?.ShareNews(newsArticle.Id, target);
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            status = "SUCCESS";
          }
          else
          {
            // A missing "error" key gives null rather than an empty string.
            status = (string)data["error"];
          }
        }

        return status;
      }, cancellationToken);
    }

    /// <summary>
    /// Load member inbox
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of operation items</returns>
    public Task<IList<InboxOperationItem>> LoadMemberInboxAsync(CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        IList<InboxOperationItem> items = new List<InboxOperationItem>();

        var json = this.Client?.LoadMemberInbox();
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            foreach (var child in ((JArray)data["operations"]).Children().ToList())
            {
              try
              {
                // Operations that fail to parse are dropped without a crash report, unlike most
                // lists in this class.
                var operation = JsonConvert.DeserializeObject<InboxOperationItem>(child.ToString());
                items.Add(operation);
              }
              catch (Exception)
              {
              }
            }
          }
        }

        return items;
      }, cancellationToken);
    }

    /// <summary>
    /// Confirm a member inbox operation
    /// </summary>
    /// <param name="id">Operation ID</param>
    /// <param name="code">Code</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Is confirmed?</returns>
    public Task<bool> ConfirmMemberInboxOperationAsync(int id, string code, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        var json = this.Client?.ConfirmMemberInboxOperation(id, code);
        bool success = false;

        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          // "success" is cast to bool on any non-empty reply, so this key has to be present.
          success = (bool)data["success"];
          if (success)
          {
            // Notify about the changed username
            string username = (string)data["username"];
            if (!string.IsNullOrEmpty(username))
            {
              // When the operation changed the username, subscribers to the "USERNAME_CHANGED"
              // message get the new username. This class is the sender.
              MessagingCenter.Send<object, string>(this, "USERNAME_CHANGED", username);
            }
          }
        }

        return success;
      }, cancellationToken);
    }

    /// <summary>
    /// Dismiss a member inbox operation
    /// </summary>
    /// <param name="id">Operation ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Is dismissed?</returns>
    public Task<bool> DismissMemberInboxOperationAsync(int id, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        var json = this.Client?.DismissMemberInboxOperation(id);
        // Returns true only for a non-empty reply whose "success" is true.
        return (!string.IsNullOrEmpty(json) && (bool)JObject.Parse(json)["success"]);
      }, cancellationToken);
    }

    /// <summary>
    /// Create session for URI
    /// </summary>
    /// <param name="domain">Domain</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Redirection URI</returns>
    public Task<string> CreateSessionForDomainAsync(string domain, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        // An empty string means there was no reply. A reply without "redirect" gives null.
        string uri = string.Empty;

        var json = this.Client?.CreateSessionForDomain(domain);
        if (!string.IsNullOrEmpty(json))
        {
          // The reply's "success" flag is not checked here; only "redirect" is read.
          uri = (string)JObject.Parse(json)["redirect"];
        }

        return uri;
      }, cancellationToken);
    }

    /// <summary>
    /// Get an event ticket URI
    /// </summary>
    /// <param name="eventId">Event ID</param>
    /// <param name="registrationId">Registration ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>URI of the ticket</returns>
    public Task<string> GetEventTicketURIAsync(int eventId, int registrationId, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        string uri = string.Empty;

        var json = this.Client?.GetEventTicketURI(eventId, registrationId);
        if (!string.IsNullOrEmpty(json))
        {
          // The reply's "success" flag is not checked here; only "redirect" is read.
          uri = (string)JObject.Parse(json)["redirect"];
        }

        return uri;
      }, cancellationToken);
    }

    /// <summary>
    /// Update member background image
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="bytes">Bytes</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>URI of background image</returns>
    public Task<string> UpdateMemberBackgroundImageAsync(int id, byte[] bytes, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        string backgroundImage = null;

        // The raw image bytes are passed to the client unchanged.
        var json = this.Client?.UpdateMemberBackgroundImage(id, bytes);
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            // Returns the image URI from the server, or null when there is no reply or no success.
            backgroundImage = (string)data["backgroundImage"];
          }
        }

        return backgroundImage;
      }, cancellationToken);
    }

    /// <summary>
    /// Update club background image
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="bytes">Bytes</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>URI of background image</returns>
    public Task<string> UpdateClubBackgroundImageAsync(int id, byte[] bytes, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        string backgroundImage = null;

        // The raw image bytes are passed to the client unchanged.
        var json = this.Client?.UpdateClubBackgroundImage(id, bytes);
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            // Returns the image URI from the server, or null when there is no reply or no success.
            backgroundImage = (string)data["backgroundImage"];
          }
        }

        return backgroundImage;
      }, cancellationToken);
    }

    /// <summary>
    /// Fetch share configuration
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Share configuration</returns>
    public Task<ShareConfiguration> FetchShareConfigurationAsync(int id, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        ShareConfiguration configuration = null;

        var json = this.Client?.FetchShareConfiguration(id, Localize.Locale);
        if (!string.IsNullOrEmpty(json))
        {
          try
          {
            // The reply is the configuration itself, with no "success" wrapper.
            configuration = JsonConvert.DeserializeObject<ShareConfiguration>(json);
          }
          catch (Exception ex)
          {
            var properties = new Dictionary<string, string>()
                    {
                      { "id", id.ToString() },
                      { "configuration", json },
                    };
            Crashes.TrackError(ex, properties);
          }
        }

        return configuration;
      }, cancellationToken);
    }

    /// <summary>
    /// Update share configuration
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="configuration">Configuration to update</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Share configuration</returns>
    public Task<ShareConfiguration> UpdateShareConfigurationAsync(int id, ShareConfiguration configuration, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        // The parameter is reused as the result. With no reply or a parse failure, the caller gets
        // back the configuration it sent.
        var json = this.Client?.UpdateShareConfiguration(id, configuration, Localize.Locale);
        if (!string.IsNullOrEmpty(json))
        {
          try
          {
            // On success the server's version replaces the one that was sent.
            configuration = JsonConvert.DeserializeObject<ShareConfiguration>(json);
          }
          catch (Exception ex)
          {
            var properties = new Dictionary<string, string>()
                    {
                      { "id", id.ToString() },
                      { "configuration", json },
                    };
            Crashes.TrackError(ex, properties);
          }
        }

        return configuration;
      }, cancellationToken);
    }

    /// <summary>
    /// Get files
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>File list</returns>
    public Task<IList<File>> GetFilesAsync(CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        // Always returns a list, and it is replaced wholesale once "files" parses.
        IList<File> files = new List<File>();

        var json = this.Client?.GetFiles(Localize.Locale);
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            try
            {
              string server = (string)data["server"];

              files = JsonConvert.DeserializeObject<List<File>>(data["files"].ToString());
              // Links are rewritten only when the reply names a server; otherwise each file keeps
              // the Link it was deserialized with.
              if (!string.IsNullOrEmpty(server))
              {
                foreach (var file in files)
                {
                  // The link keeps a literal "{0}" placeholder for later formatting. For example,
                  // server "s/" and file "a.pdf" give "s/{0}/a.pdf", because the trailing slash is
                  // trimmed first.
                  file.Link = server.TrimEnd('/') + "/{0}/" + file.Name;
                }
              }
            }
            catch (Exception)
            {
            }
          }
        }

        return files;
      }, cancellationToken);
    }

    /// <summary>
    /// Get a URI to download a file
    /// </summary>
    /// <param name="file">File</param>
    /// <param name="forceDownload">Force download</param>
    /// <returns>A URI</returns>
    public string GetFileURI(File file, bool forceDownload)
    {
      // A synchronous pass-through that returns null before login.
      return this.Client?.GetFileURI(file, forceDownload);
    }

    /// <summary>
    /// Get digimags
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Digimags</returns>
    public Task<IList<Digimag>> GetDigimagsAsync(CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        IList<Digimag> digimags = new List<Digimag>();

        var json = this.Client?.GetDigimags(Localize.Locale);
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            try
            {
              // The list is read from the "digimag" key. A failure leaves the empty list without a
              // report.
              digimags = JsonConvert.DeserializeObject<List<Digimag>>(data["digimag"].ToString());
            }
            catch (Exception)
            {
            }
          }
        }

        return digimags;
      }, cancellationToken);
    }

    /// <summary>
    /// Get member's function history
    /// </summary>
    /// <param name="uuid">UUID</param>
    /// <param name="functionId">Function ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Function history</returns>
    public Task<FunctionHistory> GetClubFunctionHistoryAsync(string uuid, int functionId, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        FunctionHistory functionHistory = null;

        var json = this.Client?.GetClubFunctionHistory(uuid, functionId, Localize.Locale);
        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            // Created only when the request succeeds; otherwise the result stays null.
            functionHistory = new FunctionHistory()
            {
              Function = (string)data["function"],
              Members = new List<Member>(),
            };

            // The members of the function history are read from the reply's "members" array.
            this.Json2Members(data, functionHistory.Members);
          }
        }

        return functionHistory;
      }, cancellationToken);
    }

    /// <summary>
    /// Get member's function history
    /// </summary>
    /// <param name="level">Level of history</param>
    /// <param name="id">UUID</param>
    /// <param name="functionId">Function ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Function history</returns>
    public Task<FunctionHistory> GetFunctionHistoryAsync(string level, int id, int functionId, CancellationToken cancellationToken)
    {
      return Task.Factory.StartNew(() =>
      {
        FunctionHistory functionHistory = null;

        // Level matching is exact and case sensitive. Anything other than "zone", "region" or
        // "district", null included, uses the multi district endpoint.
        var json = level switch
        {
          "zone" => this.Client?.GetZoneFunctionHistory(id, functionId, Localize.Locale),
          "region" => this.Client?.GetRegionFunctionHistory(id, functionId, Localize.Locale),
          "district" => this.Client?.GetDistrictFunctionHistory(id, functionId, Localize.Locale),
          _ => this.Client?.GetMultiDistrictFunctionHistory(id, functionId, Localize.Locale),
        };

        if (!string.IsNullOrEmpty(json))
        {
          JObject data = JObject.Parse(json);
          if ((bool)data["success"])
          {
            // Created only when the request succeeds; otherwise the result stays null.
            functionHistory = new FunctionHistory()
            {
              Function = (string)data["function"],
              Members = new List<Member>(),
            };

            this.Json2Members(data, functionHistory.Members);
          }
        }

        return functionHistory;
      }, cancellationToken);
    }

    /// <summary>
    /// Transform data to list of members
    /// </summary>
    /// <param name="data">Data</param>
    /// <param name="list">List</param>
    private void Json2Members(JObject data, IList<Member> list)
    {
      // The caller must pass a reply that contains a "members" array. Parsed members are appended
      // to the given list and never replace it.
      foreach (var child in ((JArray)data["members"]).Children().ToList())
      {
        try
        {
          var member = JsonConvert.DeserializeObject<Member>(child.ToString());
          // Every member parsed here gets the same photo base: the client's base URI plus
          // "/members/photo/".
          member.InitializePhotos(this.Client.BaseUri + "/members/photo/");
          list.Add(member);
        }
        catch (Exception ex)
        {
          var properties = new Dictionary<string, string>()
          {
            { "member", child.ToString() },
          };
          // A member that fails to parse is reported with its raw JSON and left out, and the rest
          // continue.
          Crashes.TrackError(ex, properties);
        }
      }
    }

    /// <summary>
    /// Transform data to list of member groups
    /// </summary>
    /// <param name="json">JSON</param>
    /// <param name="list">List</param>
    private void Json2MemberGroups(string json, IList<MemberGroup> list)
    {
      // Null or empty JSON leaves the list untouched, so callers get back the empty list they
      // passed in.
      if (!string.IsNullOrEmpty(json))
      {
        JObject data = JObject.Parse(json);
        if ((bool)data["success"])
        {
          // Groups are read from "groups" only after "success" is true.
          foreach (var child in ((JArray)data["groups"]).Children().ToList())
          {
            try
            {
              var group = JsonConvert.DeserializeObject<MemberGroup>(child.ToString());
              // Each member in the group gets photo URIs before the group is added.
              foreach (var member in group.Members)
              {
                member.InitializePhotos(this.Client.BaseUri + "/members/photo/");
              }

              // A group is added only after all its members have been prepared. A failure anywhere
              // in the group skips the whole group and reports it.
              list.Add(group);
            }
            catch (Exception ex)
            {
              var properties = new Dictionary<string, string>()
              {
                { "group", child.ToString() },
              };
              Crashes.TrackError(ex, properties);
            }
          }
        }
      }
    }
  }
}
