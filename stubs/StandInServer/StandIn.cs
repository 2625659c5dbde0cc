// Stand-in server for three outside servers that can't be reached from here, bound to loopback:
// - the holiday API: Hesse's public holidays of a year, computed here;
// - Google's OAuth token endpoint, a plain sign-in stand-in: any refresh token gets an access token;
// - the Google Calendar events list: events read from a JSON file on each request.
// Start: dotnet run --project stubs/StandInServer -- --urls http://127.0.0.1:5080 --events events.json
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace StandInServer;

public static class StandIn
{
    public static void Main(string[] args) => Create(args).Run();

    /// <summary>
    /// The events file holds an array of { "calendarId", "summary", "start", "end" } with times
    /// as "yyyy-MM-ddTHH:mm:ss".
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var eventsFile = app.Configuration["events"] ?? "events.json";
        var accessTokens = new ConcurrentDictionary<string, bool>();

        app.MapGet("/api/", (int jahr, string nur_land) =>
            nur_land == "HE" ? Results.Json(HesseHolidays(jahr)) : Results.NotFound());

        app.MapPost("/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (form["grant_type"] != "refresh_token" || string.IsNullOrEmpty(form["refresh_token"]))
                return Results.BadRequest(new { error = "invalid_grant" });
            var accessToken = Guid.NewGuid().ToString("N");
            accessTokens[accessToken] = true;
            return Results.Json(new { access_token = accessToken, token_type = "Bearer", expires_in = 3600 });
        });

        app.MapGet("/calendar/v3/calendars/{calendarId}/events",
            (string calendarId, DateTimeOffset timeMin, DateTimeOffset timeMax, HttpRequest request) =>
            {
                var authorization = request.Headers.Authorization.ToString();
                if (!authorization.StartsWith("Bearer ") || !accessTokens.ContainsKey(authorization[7..]))
                    return Results.Unauthorized();
                var items = JsonNode.Parse(File.ReadAllText(eventsFile))!.AsArray()
                    .Where(item => (string)item!["calendarId"]! == calendarId
                                   && DateTimeOffset.Parse((string)item["end"]!) > timeMin
                                   && DateTimeOffset.Parse((string)item["start"]!) < timeMax)
                    .Select(item => new
                    {
                        summary = (string?)item!["summary"],
                        start = new { dateTime = (string)item["start"]! },
                        end = new { dateTime = (string)item["end"]! }
                    });
                return Results.Json(new { items });
            });

        return app;
    }

    private static Dictionary<string, object> HesseHolidays(int year)
    {
        var easter = EasterSunday(year);
        var holidays = new Dictionary<string, DateTime>
        {
            ["Neujahrstag"] = new(year, 1, 1),
            ["Karfreitag"] = easter.AddDays(-2),
            ["Ostermontag"] = easter.AddDays(1),
            ["Tag der Arbeit"] = new(year, 5, 1),
            ["Christi Himmelfahrt"] = easter.AddDays(39),
            ["Pfingstmontag"] = easter.AddDays(50),
            ["Fronleichnam"] = easter.AddDays(60),
            ["Tag der Deutschen Einheit"] = new(year, 10, 3),
            ["1. Weihnachtstag"] = new(year, 12, 25),
            ["2. Weihnachtstag"] = new(year, 12, 26)
        };
        return holidays.ToDictionary(holiday => holiday.Key,
            holiday => (object)new { datum = holiday.Value.ToString("yyyy-MM-dd"), hinweis = "" });
    }

    /// <summary>
    /// Gauss's Easter computation for the Gregorian calendar.
    /// </summary>
    private static DateTime EasterSunday(int year)
    {
        int a = year % 19, b = year / 100, c = year % 100, d = b / 4, e = b % 4;
        int f = (b + 8) / 25, g = (b - f + 1) / 3, h = (19 * a + b - d - g + 15) % 30;
        int i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7, m = (a + 11 * h + 22 * l) / 451;
        int month = (h + l - 7 * m + 114) / 31, day = (h + l - 7 * m + 114) % 31 + 1;
        return new DateTime(year, month, day);
    }
}
