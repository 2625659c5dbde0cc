/*
 * Keeps two files under the data folder: a key=value settings file, seeded from a bundled template
 * the first time it is missing, and a file holding one token string. Each reader first runs its
 * matching check, which creates the folder and the file when absent and returns false in that
 * case. So a first run yields an empty dictionary or a null token. Read errors are printed to the
 * console instead of thrown.
 */
using SelleRix.Util;

namespace SelleRix.FileIO;

public static class GoogleApiLoader
{
    /// <summary>
    /// Returns true only when the settings file already existed; when it is created from the
    /// template, the result is false even though the file now has content.
    /// </summary>
    public static bool CheckFileSystem_ReadFile()
    {
        if (!Directory.Exists(Constants.DataPath))
        {
            Directory.CreateDirectory(Constants.DataPath);
        }
        
        if (!File.Exists(Constants.DataPath + Constants.GoogleApiFilePath))
        {
            File.Create(Constants.DataPath + Constants.GoogleApiFilePath).Close();
            File.WriteAllLines(Constants.DataPath + Constants.GoogleApiFilePath,File.ReadAllLines(Constants.GoogleApiFileResource));
            return false;
        }

        return true;
    }

    public static bool CheckFileSystem_ReadToken()
    {
        if (!Directory.Exists(Constants.DataPath))
        {
            Directory.CreateDirectory(Constants.DataPath);
        }
        
        if (!File.Exists(Constants.DataPath + Constants.GoogleApiTokenPath))
        {
            // An empty file is left behind, so the next call returns true, and ReadToken then
            // reads empty text and still returns null.
            File.Create(Constants.DataPath + Constants.GoogleApiTokenPath).Close();
            return false;
        }

        return true;
    }

    public static Dictionary<string,string> ReadFile()
    {
        if (!CheckFileSystem_ReadFile())
        {
            return new Dictionary<string, string>();
        }
        
        Dictionary<string,string> dictionary = new Dictionary<string,string>(); 
        try
        {
            string[] lines = File.ReadAllLines(Constants.DataPath + Constants.GoogleApiFilePath);
            foreach (string zeile in lines)
            {
                // Splits at the first '=' only, so "a=b=c" gives key "a" and value "b=c". Lines
                // without '=' are skipped, and a repeated key keeps its last value.
                string[] teile = zeile.Split(new[] { '=' }, 2); 
                if (teile.Length == 2)
                {
                    string schluessel = teile[0].Trim();
                    string wert = teile[1].Trim();      
                    if (!string.IsNullOrEmpty(schluessel))
                    {
                        dictionary[schluessel] = wert;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Fehler beim Lesen der Datei: " + ex.Message);
        }
        return dictionary;
    }

    public static void WriteToken(string token)
    {
        // DataPath is not created here, so one of the check methods must have run first or
        // File.Create fails.
        if (File.Exists(Constants.DataPath + Constants.GoogleApiTokenPath))
        {
            File.Delete(Constants.DataPath + Constants.GoogleApiTokenPath);
        }
        
        File.Create(Constants.DataPath + Constants.GoogleApiTokenPath).Close();
        File.WriteAllText(Constants.DataPath + Constants.GoogleApiTokenPath,token);
    }
    
    public static string? ReadToken()
    {
        if (!CheckFileSystem_ReadToken())
        {
            return null;
        }

        string? token = null;
        try
        {
            token = File.ReadAllText(Constants.DataPath + Constants.GoogleApiTokenPath);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Fehler beim Lesen der Datei: " + ex.Message);
        }

        if (!string.IsNullOrEmpty(token))
        {
            return token;
        }
        else
        {
            return null;
        }
    }
    
    
}
