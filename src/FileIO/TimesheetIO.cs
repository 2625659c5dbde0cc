/*
 * Exports each person's monthly timesheets as Excel files into a folder per first name, filling a
 * template workbook. Before writing, CheckFileSystem creates the needed folders and tries to open
 * every existing file under the timesheet folder exclusively. If one fails, its code is returned
 * and nothing is exported. For each timesheet the template is reopened, person, month and year are
 * set, start and end times go into one row per day, and formulas compute daily and total hours.
 */
using SelleRix.Model;
using SelleRix.Service;
using SelleRix.Util;
using OfficeOpenXml;

namespace SelleRix.FileIO;

public static class TimesheetIO
{
    /// <summary>
    /// Returns 0 when ready, otherwise the CheckFileLock code of the first file that fails. Files
    /// in Timesheets/ and in its person folders are probed.
    /// </summary>
    private static int CheckFileSystem(List<Person> persons)
    {
        if (!Directory.Exists(Constants.DataPath))
        {
            Directory.CreateDirectory(Constants.DataPath);
        }

        if (!Directory.Exists(Constants.ExportPath))
        {
            Directory.CreateDirectory(Constants.ExportPath);
        }

        if (!Directory.Exists(Constants.TimesheetPath))
        {
            Directory.CreateDirectory(Constants.TimesheetPath);
        }

        foreach (var person in persons)
        {
            if (!Directory.Exists(Constants.TimesheetPath + person.FirstName))
            {
                Directory.CreateDirectory(Constants.TimesheetPath + person.FirstName);
            }
        }

        foreach (var filePath in Directory.GetFiles(Constants.TimesheetPath, "*", SearchOption.AllDirectories))
        {
            int result = CheckFileLock(filePath);
            if (result != 0)
            {
                return result;
            }
        }

        return 0;
    }

    /// <summary>
    /// Opening read-write with no sharing throws an IOException when another process has the file
    /// open, giving 1. Any other failure, such as missing access rights, gives 2.
    /// </summary>
    private static int CheckFileLock(string filePath)
    {
        try
        {
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                return 0;
            }
        }
        catch (IOException)
        {
            return 1;
        }
        catch (Exception)
        {
            return 2;
        }
    }
    
    public static int ExportTimesheets(List<Person> persons)
    {
        int errorCode = CheckFileSystem(persons);
        if (errorCode != 0)
        {
            return errorCode;
        }

        var fileInfo = new FileInfo(Constants.TimesheetResource);
        // The current year is used for every sheet, whatever year the entries belong to.
        string year = DateTime.Today.Year.ToString();

        foreach (var person in persons)
        {
            string dirPath = Constants.TimesheetPath + person.FirstName;

            foreach (var timesheet in person.Timesheets)
            {
                // The template is loaded afresh for each timesheet, so values from the previous
                // person or month never carry over.
                using (var package = new ExcelPackage(fileInfo))
                {
                    var worksheet = package.Workbook.Worksheets[0];

                    int monthIndex = Constants.Months.IndexOf(timesheet.Month);
                    int lastDay = DateTime.DaysInMonth(int.Parse(year), monthIndex);
                    string monthGerman = Constants.MonthsGerman[monthIndex];
                    
                    worksheet.Cells[4, 4].Value = person.Surname;
                    worksheet.Cells[4, 5].Value = person.FirstName;
                    worksheet.Cells[10, 4].Value = monthGerman;
                    worksheet.Cells[10, 6].Value = year;

                    string formattedLastDay = lastDay < 10 ? $"0{lastDay}" : $"{lastDay}";
                    string formattedMonthIndex = monthIndex < 10 ? $"0{monthIndex}" : $"{monthIndex}";
                    // Zero-pads day and month; for example, lastDay 30 and monthIndex 4 give
                    // "30.04." followed by the year.
                    worksheet.Cells[52, 2].Value = $"{formattedLastDay}.{formattedMonthIndex}.{year}";
                    
                    foreach (var tupel in timesheet.Value)
                    {
                        // Day d goes to row 16 + d, so days 1 to 31 fill rows 17 to 47. A zero
                        // minute is written as "00", so 9:00 becomes "9:00".
                        worksheet.Cells[16 + tupel.Item1.Day, 2].Value =
                            tupel.Item1.Hour + ":" + (tupel.Item1.Minute == 0 ? "00" : tupel.Item1.Minute.ToString());
                        worksheet.Cells[16 + tupel.Item1.Day, 3].Value =
                            tupel.Item2.Hour + ":" + (tupel.Item2.Minute == 0 ? "00" : tupel.Item2.Minute.ToString());
                        if (tupel.Item3)
                        {
                            worksheet.Cells[16 + tupel.Item1.Day, 5].Value = "1:00";
                        }
                    }
                    
                    // Column D is end minus start, F is D minus E, and F48 totals F over all 31
                    // day rows.
                    for (int row = 17; row <= 47; row++)
                    {
                        worksheet.Cells[row, 4].Formula = $"SUM(C{row}-B{row})";
                        worksheet.Cells[row, 6].Formula = $"SUM(D{row}-E{row})";
                    }
                    worksheet.Cells[48, 6].Formula = $"SUM(F17:F47)";
                    
                    package.SaveAs(new FileInfo($"{dirPath}/{Constants.MonthsGerman.IndexOf(monthGerman):D2} - {monthGerman}.xlsx"));
                }
            }
        }

        return 0;
    }
    
}
