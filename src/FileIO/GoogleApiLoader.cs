namespace SelleRix.FileIO;

public static class GoogleApiLoader
{
    /// <summary>
    /// On first run this copies the template and returns false, so ReadFile yields an empty
    /// dictionary that time.
    /// </summary>
    public static bool CheckFileSystem_ReadFile()
    {
        if (!Directory.Exists("Data"))
        {
            Directory.CreateDirectory("Data");
        }
        
        if (!File.Exists("Data/googleapi.txt"))
        {
            File.Create("Data/googleapi.txt").Close();
            File.WriteAllLines("Data/googleapi.txt",File.ReadAllLines("Resources/templates/googleapi.txt"));
            return false;
        }

        return true;
    }

    /// <summary>
    /// A missing token file is created empty and reported as false.
    /// </summary>
    public static bool CheckFileSystem_ReadToken()
    {
        if (!Directory.Exists("Data"))
        {
            Directory.CreateDirectory("Data");
        }
        
        if (!File.Exists("Data/googleapitoken.txt"))
        {
            File.Create("Data/googleapitoken.txt").Close();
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
            string[] lines = File.ReadAllLines("Data/googleapi.txt");
            foreach (string zeile in lines)
            {
                // Splits at the first '=' only, so values may contain '='. Lines without '=' or
                // with a blank key are skipped, and a repeated key keeps its last value.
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
        // The token file is replaced as a whole.
        if (File.Exists("Data/googleapitoken.txt"))
        {
            File.Delete("Data/googleapitoken.txt");
        }
        
        File.Create("Data/googleapitoken.txt").Close();
        File.WriteAllText("Data/googleapitoken.txt",token);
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
            token = File.ReadAllText("Data/googleapitoken.txt");
        }
        catch (Exception ex)
        {
            Console.WriteLine("Fehler beim Lesen der Datei: " + ex.Message);
        }

        // An empty token file counts as no token.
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
