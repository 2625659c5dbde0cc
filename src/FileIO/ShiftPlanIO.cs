/*
 * Renders a ShiftPlan into a 1000×850 image of five weekday columns and three time rows. The image
 * can be saved as PNG under a per-font export folder or converted for display in Avalonia.
 * GetNamesDict first turns the plan's shift triples into a (row, column) map of first names, which
 * the drawing loop reads for every cell. The layout uses fixed 150-pixel columns and 200-pixel
 * rows, with the first column and first row kept for labels.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using SelleRix.Model;
using SelleRix.Util;
using SkiaSharp;
using Bitmap = Avalonia.Media.Imaging.Bitmap;

namespace SelleRix.FileIO;


public static class ShiftPlanIO
{
    private static void CheckFileSystem()
    {
        if (!Directory.Exists(Constants.DataPath))
        {
            Directory.CreateDirectory(Constants.DataPath);
        }
        if (!Directory.Exists(Constants.ExportPath))
        {
            Directory.CreateDirectory(Constants.ExportPath);
        }
        if (!Directory.Exists(Constants.ShiftPlanPath))
        {
            Directory.CreateDirectory(Constants.ShiftPlanPath);
        }
    }
    /// <summary>
    /// The font file is loaded from FontPath plus the given name. The plan needs at least five
    /// shift triples, since every cell for rows 1 to 3 and columns 1 to 5 is read from the name
    /// map.
    /// </summary>
    public static SKImage GenerateShiftPlanPng(ShiftPlan shiftPlan, string font)
    {
        Dictionary<(int, int), List<string>> names = GetNamesDict(shiftPlan);
        using var bitmap = new SKBitmap(1000, 850);

        using var canvas = new SKCanvas(bitmap);
        using var typeface = SKTypeface.FromFile(Constants.FontPath + font);
        using var titleFont = new SKFont(typeface){Size=24};
        using var borderPaint = new SKPaint { Color = SKColors.LightGray, Style = SKPaintStyle.Stroke, StrokeWidth = 5 };
        using var paintGray = new SKPaint { Color = SKColors.Gray };
        using var paintBlack = new SKPaint { Color = SKColors.Black };

        canvas.Clear(SKColors.White);
        
        using (var headingFont = new SKFont(typeface))
        {
            headingFont.Size = 40; 
        
            string blackText = "Schichtplan ";
            string grayText = "IT-Service";

            float blackTextWidth = headingFont.MeasureText(blackText);
            float startX = 50;
            float startY = 100;

            canvas.DrawText(blackText, startX, startY, headingFont, paintBlack);
            // The second part starts where the measured first part ends, so both read as one line
            // in two colors.
            canvas.DrawText(grayText, startX + blackTextWidth, startY, headingFont, paintGray);
        }
        
        var weekdays = new[] { "Montag", "Dienstag", "Mittwoch", "Donnerstag", "Freitag" };
        for (int i = 1; i < 6; i++)
        {
            string text = weekdays[i-1];
            float textWidth = titleFont.MeasureText(text);
            // Centers the label in its column: for i = 2 and a text 90 wide, x = 300 + 30 = 330.
            // The y value is 176, just above the grid's top edge at 200.
            float x = (i*150) + (150 - textWidth) / 2;
            float y = 200-titleFont.Size; 

            canvas.DrawText(text, x, y, titleFont, paintBlack);
        }
        
        // Index 0 is a blank so that times[j] lines up with grid row j.
        var times = new[] {" ", "Ab 9 Uhr", "Ab 14 Uhr", "Ab 16 Uhr" };
        for (int j = 1; j < 4; j++)
        {
            string text = times[j];
            float textWidth = titleFont.MeasureText(text);
            float x = (150 - textWidth) / 2;
            // Places the baseline near the row middle: for j = 1 and size 24, y = 200 + 112 = 312.
            float y = (j*200) + (200 + titleFont.Size) / 2;

            canvas.DrawText(text, x, y, titleFont, paintBlack);
        }
        
        
        for (int j = 1; j < 4; j++)
        {
            for (int i = 1; i < 6; i++)
            {
                int x = i * 150;
                int y = j * 200;
                
                canvas.DrawRect(new SKRect(x, y, x + 150, y + 200), borderPaint);

                int counter = 0;
                foreach (var name in names[(j, i)])
                {
                    counter++;
                    string text = name;
                    float textWidth = titleFont.MeasureText(text);
                    float textx = x + ((150 - textWidth) / 2);
                    // Stacks names around the cell's vertical middle: with two names at size 24,
                    // the first baseline is y + 100 and the second y + 124.
                    float texty = y + 100 - names[(j, i)].Count * titleFont.Size / 2 + counter * titleFont.Size;

                    canvas.DrawText(text, textx, texty, titleFont, paintBlack);
                }

            }
        }
        
        return SKImage.FromBitmap(bitmap);
    }

    public static void ExportShiftPlan(SKImage image, int id, string font)
    {
        CheckFileSystem();
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        
        // Each font gets its own folder, and File.Create overwrites an earlier plan with the same
        // id.
        if (!Directory.Exists(Constants.ShiftPlanPath + "/" + font + "/"))
        {
            Directory.CreateDirectory(Constants.ShiftPlanPath + "/" + font + "/");
        }
        
        using var stream = File.Create(Constants.ShiftPlanPath + "/" + font + "/" + $"ShiftPlan_{id}.png");
        data.SaveTo(stream);
    }

    public static IImage ConvertToIImage(SKImage image)
    {
        using var skBitmap = SKBitmap.FromImage(image);

        var stream = new MemoryStream();
        skBitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
        // Rewinds so the Bitmap reads the PNG from its first byte.
        stream.Seek(0, SeekOrigin.Begin);
        
        return new Bitmap(stream);
    }

    private static Dictionary<(int,int),List<String>> GetNamesDict(ShiftPlan shiftPlan)
    {
        Dictionary<(int,int), List<String>> result = new Dictionary<(int,int), List<string>>();
        int column = 0;
        int line = 1;

        // Each triple becomes one column, numbered from 1, and Item1 to Item3 fill rows 1 to 3. A
        // null shift still gets an empty list so the drawing code finds the key.
        foreach (var tuple in shiftPlan.Shifts)
        {
            column++;
            
            result[(line,column)] = new List<String>();
            if (tuple.Item1 != null)
            {
                foreach (var person in tuple.Item1.Persons)
                {
                    result[(line,column)].Add(person.FirstName);
                }
            }

            line++;
            result[(line,column)] = new List<String>();
            if (tuple.Item2 != null)
            {
                foreach (var person in tuple.Item2.Persons)
                {
                    result[(line,column)].Add(person.FirstName);
                }
            }
            line++;
            result[(line,column)] = new List<String>();
            if (tuple.Item3 != null)
            {
                foreach (var person in tuple.Item3.Persons)
                {
                    result[(line,column)].Add(person.FirstName);
                }
            }
            line=1;
        }

        return result;
    }
}
