/*
 * Holds the app's fixed relative paths under Data and Resources, timesheet source names, font file
 * names, Google API file names and keys, and month-name lists. None of it changes at run time.
 */
using System.Collections.Generic;

namespace SelleRix.Util;

public static class Constants
{

    public const string DataPath = "Data";
    public const string SavedVariablesPath = "Data/SavedVariables";
    public const string PersonsPath = "Data/SavedVariables/Persons.xml";
    public const string ShiftsPath = "Data/SavedVariables/Shifts.xml";
    public const string ConnectionsPath = "Data/SavedVariables/Conections.xml";
    public const string ExportPath = "Data/Output";
    /// <summary>
    /// ShiftPlanPath and TimesheetPath end in a slash, so a file name can be appended by plain
    /// string concatenation.
    /// </summary>
    public const string ShiftPlanPath = "Data/Output/ShiftPlans/";
    public const string TimesheetPath = "Data/Output/Timesheets/";
    public const string TimesheetResource = "Resources/templates/timesheet.xlsx";
    public static readonly string TimeSheetSourceRandom = "Random";
    public static readonly string TimeSheetSourceGoogle = "Google";
    public static readonly string TimeSheetSourceRandomGoogle = "RandomGoogle";
    public const string FontPath = "Resources/font/";
    public const string FontEmblem = "Emblem.ttf";
    public const string FontRoboto = "Roboto.ttf";
    public const string GoogleApiFilePath = "/googleapi.txt";
    public const string GoogleClientId = "GoogleClientId";
    public const string GoogleClientSecret = "GoogleClientSecret";
    public const string GoogleApiFileResource = "Resources/templates/googleapi.txt";
    public const string GoogleApiTokenPath = "/googleapitoken.txt";
    /// <summary>
    /// Index 0 is a placeholder so a month number 1 to 12 picks its name directly; for example,
    /// Months[3] is March. There are 13 entries in all.
    /// </summary>
    public static readonly List<string> Months = new List<string>()
    {
        "ERROR!",
        "January","February","March","April","May","June","July","August","September","October","November","December"
    };


    /// <summary>
    /// Same layout as Months, so MonthsGerman[3] is März.
    /// </summary>
    public static readonly List<string> MonthsGerman = new List<string>()
    {
        "ERROR!",
        "Januar","Februar", "März", "April", "Mai", "Juni", "Juli", "August", "September","Oktober", "November", "Dezember"
    };



}
