// Stand-in for the Google.Apis.Calendar.v3 client library, which NuGet does not serve here.
// It holds only the members that TimesheetService calls: an events list request sent over HTTP
// by the served Google.Apis package to the Initializer's BaseUri (Google's calendar v3 address
// when none is set), and the event data that the program reads from its answer.
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public CalendarService(Initializer initializer) : base(initializer)
        {
            Events = new EventsResource(this);
        }

        public EventsResource Events { get; }

        public override IList<string> Features => [];
        public override string Name => "calendar";
        public override string BaseUri => BaseUriOverride ?? "https://www.googleapis.com/calendar/v3/";
        public override string BasePath => "calendar/v3/";
        public override string BatchUri => BaseUri + "batch";
        public override string BatchPath => "batch/calendar/v3";

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }
    }

    public class EventsResource(IClientService service)
    {
        public ListRequest List(string calendarId) => new(service, calendarId);

        public class ListRequest : ClientServiceRequest<Events>
        {
            public ListRequest(IClientService service, string calendarId) : base(service)
            {
                CalendarId = calendarId;
                InitParameters();
            }

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public string CalendarId { get; }

            [RequestParameter("timeMin", RequestParameterType.Query)]
            public string? TimeMinRaw { get; private set; }

            [RequestParameter("timeMax", RequestParameterType.Query)]
            public string? TimeMaxRaw { get; private set; }

            [RequestParameter("singleEvents", RequestParameterType.Query)]
            public bool? SingleEvents { get; set; }

            public DateTimeOffset? TimeMinDateTimeOffset
            {
                get => TimeMinRaw is null ? null : DateTimeOffset.Parse(TimeMinRaw);
                set => TimeMinRaw = value?.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
            }

            public DateTimeOffset? TimeMaxDateTimeOffset
            {
                get => TimeMaxRaw is null ? null : DateTimeOffset.Parse(TimeMaxRaw);
                set => TimeMaxRaw = value?.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
            }

            public override string MethodName => "list";
            public override string HttpMethod => "GET";
            public override string RestPath => "calendars/{calendarId}/events";

            protected override void InitParameters()
            {
                base.InitParameters();
                foreach (var (name, type) in new[] { ("calendarId", "path"), ("timeMin", "query"), ("timeMax", "query"), ("singleEvents", "query") })
                    RequestParameters.Add(name, new Google.Apis.Discovery.Parameter { Name = name, IsRequired = type == "path", ParameterType = type });
            }
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    /// <summary>
    /// The library's Events also carries nextPageToken for further result pages; this stub reads
    /// only items, so a caller gets no sign that more pages exist.
    /// </summary>
    public class Events
    {
        [JsonProperty("items")]
        public IList<Event> Items { get; set; } = [];
    }

    public class Event
    {
        [JsonProperty("summary")]
        public string? Summary { get; set; }

        [JsonProperty("start")]
        public EventDateTime Start { get; set; } = new();

        [JsonProperty("end")]
        public EventDateTime End { get; set; } = new();
    }

    /// <summary>
    /// The library's EventDateTime also holds date, which all-day events use in place of dateTime;
    /// this stub does not read it, so an all-day event arrives with DateTime null and no date at
    /// all.
    /// </summary>
    public class EventDateTime
    {
        [JsonProperty("dateTime")]
        public DateTime? DateTime { get; set; }
    }
}
