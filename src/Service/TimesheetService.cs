/*
 * Builds monthly timesheets for persons, either from events in two Google calendars or from a
 * generated working pattern. Each timesheet entry is a start, an end and a flag, and CalcHours
 * counts a flagged entry one hour less. The calendar path authenticates with a stored refresh
 * token or interactively and collects each person's events month by month. When randomize is set,
 * it then trims months above Hours * 4 and fills months below that with pattern slots on free
 * weekdays. The random path fills every month from scratch with the same slot shapes, holidays and
 * weekends.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using SelleRix.FileIO;
using SelleRix.Model;
using SelleRix.Util;

namespace SelleRix.Service;

public class TimesheetService(AppService appService)
{
    private readonly AppService _appService = appService;

    /// <summary>
    /// Prefix and suffix of the default holiday query; the year goes between them and a fixed
    /// region code follows the suffix.
    /// </summary>
    private const string HolidayApiUriPart1 = "https://feiertage-api.de/api/?jahr=";
    private const string HolidayApiUriPart2 = "&nur_land=";

    /// <summary>
    /// Google's flow settings, with the token server taken from GOOGLE_TOKEN_URI when it is set.
    /// </summary>
    private class FlowInitializer() : GoogleAuthorizationCodeFlow.Initializer(GoogleAuthConsts.OidcAuthorizationUrl,
        Environment.GetEnvironmentVariable("GOOGLE_TOKEN_URI") ?? GoogleAuthConsts.OidcTokenUrl,
        GoogleAuthConsts.RevokeTokenUrl);

    /// <summary>
    /// Returns without doing anything when the client id or secret is missing or empty in the
    /// loaded API settings. Timesheets are appended to each person's list, so calling this twice
    /// leaves two entries per month, and GetTimeSheetByMonth then returns the earlier one.
    /// </summary>
    public async Task GenerateGoogleTimeSheets(List<Person> persons, bool randomize)
    {
        var googleApis = GoogleApiLoader.ReadFile();

        if (!googleApis.ContainsKey(Constants.GoogleClientId) || !googleApis.ContainsKey(Constants.GoogleClientSecret)) return;
        if (googleApis[Constants.GoogleClientId].Equals(string.Empty) || googleApis[Constants.GoogleClientSecret].Equals(string.Empty)) return;


        // A read-only calendar scope is enough because events are only listed.
        string[] scopes = [CalendarService.Scope.CalendarReadonly];

        var clientSecrets = new ClientSecrets
        {
            ClientId = googleApis[Constants.GoogleClientId],
            ClientSecret = googleApis[Constants.GoogleClientSecret]
        };

        var refreshToken = GoogleApiLoader.ReadToken();

        UserCredential credential;

        // Tries the stored refresh token first; if the refresh reports failure or throws, the
        // interactive browser flow runs instead and its new refresh token is saved for the next
        // run.
        try
        {
            var token = new Google.Apis.Auth.OAuth2.Responses.TokenResponse
            {
                RefreshToken = refreshToken
            };

            // "user" is the key that identifies the credential, and the same key is passed to the
            // interactive broker below.
            credential = new UserCredential(new GoogleAuthorizationCodeFlow(new FlowInitializer
            {
                ClientSecrets = clientSecrets
            }), "user", token);

            var success = await credential.RefreshTokenAsync(CancellationToken.None);

            if (!success)
            {
                credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(clientSecrets, scopes, "user",
                    CancellationToken.None);
                GoogleApiLoader.WriteToken(credential.Token.RefreshToken);
            }
        }
        catch (Exception e)
        {
            credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(clientSecrets, scopes, "user",
                CancellationToken.None);
            GoogleApiLoader.WriteToken(credential.Token.RefreshToken);
        }

        // BaseUri is read from GOOGLE_CALENDAR_URI, so the endpoint can be redirected through the
        // environment.
        var service = new CalendarService(new BaseClientService.Initializer
        {
            HttpClientInitializer = credential,
            ApplicationName = "MirovioShiftPlanner",
            BaseUri = Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_URI")
        });

        foreach (var person in persons)
        {
            // Months[0] is skipped, and each other entry's position in Constants.Months is used as
            // the calendar month number, so position 3 means March. The query range runs from the
            // first day at 00:00:00 to the last day at 23:59:59 of the current year.
            foreach (var month in Constants.Months)
            {
                if (month == Constants.Months[0])
                    continue;

                List<(DateTime, DateTime, bool)> timesheetValue = [];

                var currentYear = DateTime.Now;
                DateTime firstDateOfMonth = new(currentYear.Year, Constants.Months.IndexOf(month), 1, 0, 0, 0);
                DateTime lastDateOfMonth = new(currentYear.Year, Constants.Months.IndexOf(month),
                    DateTime.DaysInMonth(currentYear.Year, Constants.Months.IndexOf(month)), 23, 59, 59);

                var eventsRequest = service.Events.List("shift-calendar-a@group.calendar.google.com");
                eventsRequest.TimeMinDateTimeOffset = firstDateOfMonth;
                eventsRequest.TimeMaxDateTimeOffset = lastDateOfMonth;
                // SingleEvents expands recurring events into individual instances, so each
                // occurrence is counted separately.
                eventsRequest.SingleEvents = true;

                var requestWebService = service.Events.List("shift-calendar-b@group.calendar.google.com");
                requestWebService.TimeMinDateTimeOffset = firstDateOfMonth;
                requestWebService.TimeMaxDateTimeOffset = lastDateOfMonth;
                requestWebService.SingleEvents = true;

                var eventsItm = await eventsRequest.ExecuteAsync();
                var eventsWeb = await requestWebService.ExecuteAsync();

                // Only timed events are used: all-day events lack Start.DateTime and are skipped.
                // Events whose summary is missing or does not contain the person's first name,
                // checked as a plain substring, are skipped as well.
                foreach (var eventItem in eventsItm.Items)
                {
                    if (!eventItem.Start.DateTime.HasValue) continue;
                    if (!eventItem.End.DateTime.HasValue || eventItem.Summary?.Contains(person.FirstName) != true) continue;
                    var startTime = eventItem.Start.DateTime.Value;
                    var endTime = eventItem.End.DateTime.Value;
                    // Events from the first calendar get the break flag when they end at 14:00 or
                    // later (hour above 13), so 08:00 to 15:00 counts as 6 hours in CalcHours.
                    timesheetValue.Add((startTime, endTime, endTime.Hour > 13));
                }


                foreach (var eventItem in eventsWeb.Items)
                {
                    if (!eventItem.Start.DateTime.HasValue) continue;
                    if (!eventItem.End.DateTime.HasValue || eventItem.Summary?.Contains(person.FirstName) != true) continue;
                    var startTime = eventItem.Start.DateTime.Value;
                    var endTime = eventItem.End.DateTime.Value;
                    // Events from the second calendar never get the break flag and count their
                    // full length.
                    timesheetValue.Add((startTime, endTime, false));
                }


                person.Timesheets.Add(new Timesheet(month, timesheetValue));
            }

            // Trimming runs first so that every month is at or below Hours * 4 before
            // CheckForNotEnoughHours adds slots up to exactly that total.
            if (!randomize) continue;
            CheckForTooMuchHours(person);
            await CheckForNotEnoughHours(person);
        }
    }

    /// <summary>
    /// Every person with a non-empty pattern gets one timesheet per month totalling exactly Hours *
    /// 4, built by cycling the pattern over working days from the 1st. Persons whose Hours give an
    /// empty pattern (zero or less) are skipped and get no timesheets.
    /// </summary>
    public async Task GenerateRandomTimeSheets(List<Person> persons)
    {
        foreach (var person in persons)
        {
            var pattern = GetPattern(person.Hours);

            if (pattern.Count == 0)
                continue;

            // Holidays and weekends are loaded again for each person, so each person costs one
            // holiday request.
            var holidays = await GetHolidays();
            var weekends = GetWeekends();

            var maximumHours = person.Hours * 4;

            foreach (var month in Constants.Months)
            {
                if (month == Constants.Months[0])
                    continue;

                List<(DateTime, DateTime, bool)> timesheetItems = [];
                var sumOfAllHours = 0;
                var indexOfPattern = 0;
                var dayToCheck = 1;
                // The last day of the month is the 1st plus one month minus one day, e.g. 29 for
                // February in a leap year.
                var endOfMonth = new DateTime(DateTime.Now.Year, Constants.Months.IndexOf(month), dayToCheck)
                    .AddMonths(1).AddDays(-1).Day;
                // Each pattern sums to Hours, so four passes through it reach Hours * 4 exactly.
                // For example, Hours 15 gives pattern 6, 6, 2, 1 and a target of 60 over 16
                // working days.
                while (sumOfAllHours != maximumHours)
                {
                    var currentYear = DateTime.Now;
                    var currentDay = new DateTime(currentYear.Year, Constants.Months.IndexOf(month), dayToCheck);

                    // Holidays and weekends use up a day without advancing the pattern.
                    if (holidays.Contains(currentDay) || weekends.Contains(currentDay))
                    {
                        dayToCheck++;
                        continue;
                    }

                    var patternHours = pattern[indexOfPattern];

                    switch (patternHours)
                    {
                        // The six-hour slot spans 09:00 to 16:00 and is flagged, so CalcHours
                        // deducts one hour and the seven-hour span counts as 6.
                        case 6:
                        {
                            var start = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, 9, 0, 0);
                            var end = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, 16, 0, 0);
                            timesheetItems.Add((start, end, true));
                            sumOfAllHours += 6;
                            break;
                        }
                        // The 4-, 2- and 1-hour slots are unflagged and counted in full; only the
                        // 2-hour slot starts in the afternoon, at 14:00.
                        case 4:
                        {
                            var start = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, 9, 0, 0);
                            var end = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, 13, 0, 0);
                            timesheetItems.Add((start, end, false));
                            sumOfAllHours += 4;
                            break;
                        }
                        case 2:
                        {
                            var start = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, 14, 0, 0);
                            var end = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, 16, 0, 0);
                            timesheetItems.Add((start, end, false));
                            sumOfAllHours += 2;
                            break;
                        }
                        case 1:
                        {
                            var start = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, 9, 0, 0);
                            var end = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, 10, 0, 0);
                            timesheetItems.Add((start, end, false));
                            sumOfAllHours += 1;
                            break;
                        }
                    }

                    dayToCheck++;

                    // If the month's working days run out before the target is met, generation
                    // stops with an exception, and timesheets already added for earlier persons
                    // and months stay in place.
                    if (dayToCheck > endOfMonth && sumOfAllHours != maximumHours)
                        throw new Exception("Too many hours!");

                    // Wraps around so the pattern repeats across the month.
                    indexOfPattern = (indexOfPattern + 1) % pattern.Count;
                }

                person.Timesheets.Add(new Timesheet(month, timesheetItems));
            }
        }
    }

    /// <summary>
    /// Collects Saturdays and Sundays, starting on 1 January of the current year and stepping one
    /// day at a time through the year's day count.
    /// </summary>
    private List<DateTime> GetWeekends()
    {
        var weekends = new List<DateTime>();

        var start = new DateTime(DateTime.Now.Year, 1, 1);
        var end = new DateTime(DateTime.Now.Year, 12, 31);

        for (var i = 0; i <= end.DayOfYear; i++)
        {
            var date = start.AddDays(i);
            if (date.DayOfWeek is DayOfWeek.Sunday or DayOfWeek.Saturday)
            {
                weekends.Add(date);
            }
        }

        return weekends;
    }

    /// <summary>
    /// Builds the query from HOLIDAY_API_URI (or the default prefix), the current year, the suffix
    /// and a fixed region code. Each top-level property of the JSON reply must hold an object whose
    /// first value is a date string of year, month and day separated by '-'. These parts are parsed
    /// as integers into a DateTime. A failed request or a reply of a different shape is written to
    /// the console and rethrown to the caller.
    /// </summary>
    private async Task<List<DateTime>> GetHolidays()
    {
        List<DateTime> holidays = [];
        var url = $"{Environment.GetEnvironmentVariable("HOLIDAY_API_URI") ?? HolidayApiUriPart1}{DateTime.Now.Year}{HolidayApiUriPart2}HE";

        using HttpClient client = new();

        try
        {
            var response = await client.GetAsync(url);
            response.EnsureSuccessStatusCode();

            var responseBody = await response.Content.ReadAsStringAsync();

            var options = new JsonSerializerOptions()
            {
                PropertyNameCaseInsensitive = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };

            var deserializedObject = JsonSerializer.Deserialize<JsonObject>(responseBody, options);

            foreach (var keyValuePair in deserializedObject!)
            {
                var date = JsonSerializer.Deserialize<JsonObject>(keyValuePair.Value)!.First()
                    .Value!.ToString().Split("-");

                holidays.Add(new DateTime(int.Parse(date[0]), int.Parse(date[1]), int.Parse(date[2])));
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }

        return holidays;
    }

    /// <summary>
    /// Greedy split of personHours into slot sizes 6, 4, 2 and 1, largest first, so the parts sum
    /// exactly to personHours; e.g. 15 gives 6, 6, 2, 1 and 9 gives 6, 2, 1. Zero or negative input
    /// returns an empty list.
    /// </summary>
    private List<int> GetPattern(int personHours)
    {
        var remainingHours = 0;

        List<int> result = [];

        while (remainingHours < personHours)
        {
            if (remainingHours + 6 <= personHours)
            {
                result.Add(6);
                remainingHours += 6;
            }
            else if (remainingHours + 4 <= personHours)
            {
                result.Add(4);
                remainingHours += 4;
            }
            else if (remainingHours + 2 <= personHours)
            {
                result.Add(2);
                remainingHours += 2;
            }
            else if (remainingHours + 1 <= personHours)
            {
                result.Add(1);
                remainingHours += 1;
            }
            else if (remainingHours + 2 > personHours)
            {
                return [];
            }
        }

        return result;
    }

    /// <summary>
    /// Drops the last entries of each month until its counted hours are at most Hours * 4. Removal
    /// follows list order, so with calendar data the events from the second calendar are removed
    /// first.
    /// </summary>
    private void CheckForTooMuchHours(Person person)
    {
        foreach (var timesheet in person.Timesheets)
        {
            while (person.Hours * 4 < CalcHours(timesheet))
            {
                timesheet.Value.RemoveAt(timesheet.Value.Count - 1);
            }
        }
    }

    /// <summary>
    /// Sums entry lengths in hours, deducts one hour from each flagged entry and truncates the
    /// total to int. For example, a flagged 09:00–16:00 entry plus 14:00–15:30 gives 6 + 1.5 = 7.5
    /// and returns 7.
    /// </summary>
    private int CalcHours(Timesheet timesheet)
    {
        var value = 0.0;
        foreach (var item in timesheet.Value)
        {
            if (item.Item3)
                value += (item.Item2 - item.Item1).TotalHours - 1;
            else
                value += (item.Item2 - item.Item1).TotalHours;
        }

        return (int)value;
    }

    /// <summary>
    /// Tops each month up to exactly Hours * 4 by adding pattern slots on weekdays that are not
    /// holidays and have no entry yet. The pattern is built from the month's shortfall: Hours 10
    /// with 31 counted hours needs 9, giving 6, 2, 1. A timesheet must exist for every month, as
    /// GenerateGoogleTimeSheets creates them.
    /// </summary>
    private async Task CheckForNotEnoughHours(Person person)
    {
        var holidays = await GetHolidays();
        var weekends = GetWeekends();

        var maximumHours = person.Hours * 4;

        foreach (var month in Constants.Months)
        {
            if (month == Constants.Months[0]) continue;
            var timesheet = person.GetTimeSheetByMonth(month);

            var timesheetValue = timesheet!.Value;
            var hours = CalcHours(timesheet);
            var pattern = GetPattern(person.Hours * 4 - hours);

            var indexOfPattern = 0;
            var dayToCheck = 1;
            var endOfMonth = new DateTime(DateTime.Now.Year, Constants.Months.IndexOf(month), dayToCheck)
                .AddMonths(1).AddDays(-1).Day;
            while (hours != maximumHours)
            {
                var currentYear = DateTime.Now;
                var currentDay = new DateTime(currentYear.Year, Constants.Months.IndexOf(month), dayToCheck);

                // Days that already hold any entry are skipped too, so generated slots never share
                // a day with an existing entry.
                if (holidays.Contains(currentDay) || weekends.Contains(currentDay) ||
                    CheckForDayIsNotEmpty(currentDay, timesheetValue))
                {
                    dayToCheck++;
                    continue;
                }

                var patternHours = pattern[indexOfPattern];

                switch (patternHours)
                {
                    case 6:
                    {
                        var start = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, 9, 0, 0);
                        var end = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, 16, 0, 0);
                        timesheetValue.Add((start, end, true));
                        hours += 6;
                        break;
                    }
                    case 4:
                    {
                        var start = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, 9, 0, 0);
                        var end = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, 13, 0, 0);
                        timesheetValue.Add((start, end, false));
                        hours += 4;
                        break;
                    }
                    case 2:
                    {
                        var start = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, 14, 0, 0);
                        var end = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, 16, 0, 0);
                        timesheetValue.Add((start, end, false));
                        hours += 2;
                        break;
                    }
                    case 1:
                    {
                        var start = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, 9, 0, 0);
                        var end = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, 10, 0, 0);
                        timesheetValue.Add((start, end, false));
                        hours++;
                        break;
                    }
                }

                dayToCheck++;

                // Running out of free days before the shortfall is covered throws an exception
                // that names the person.
                if (dayToCheck > endOfMonth && hours != maximumHours)
                    throw new Exception("Too many hours for Person " + person.FirstName + "!");

                indexOfPattern = (indexOfPattern + 1) % pattern.Count;
            }
        }
    }

    /// <summary>
    /// Compares only the day of month of each entry's start with currentDay, ignoring month and
    /// year; returns true on the first match and false for an empty list.
    /// </summary>
    private bool CheckForDayIsNotEmpty(DateTime currentDay, List<(DateTime, DateTime, bool)> timesheetValue)
    {
        foreach (var (startDate, _, _) in timesheetValue)
        {
            if (startDate.Date.Day == currentDay.Day)
            {
                return true;
            }
        }

        return false;
    }
}
