/*
 * Writes persons, shifts and person-to-shift links to XML files, creating the data and
 * saved-variables folders first. Links are stored as each person's first name plus the ToString
 * text of each shift, the same keys LoadPersonShiftConnections matches on. Changing Shift.ToString
 * or renaming a person therefore makes saved links stop matching on reload.
 */
using System.Xml.Serialization;
using SelleRix.Model;
using SelleRix.Service;
using SelleRix.Util;

namespace SelleRix.FileIO;

public static class SaveDataToFile
{
    private static void CheckFileSystem()
    {
        if (!Directory.Exists(Constants.DataPath))
        {
            Directory.CreateDirectory(Constants.DataPath);
        }
        if (!Directory.Exists(Constants.SavedVariablesPath))
        {
            Directory.CreateDirectory(Constants.SavedVariablesPath);
        }
    }
    
    public static void SavePersons(List<Person> persons)
    {
        // An empty list is written too, so deleted persons do not come back on the next start.
        CheckFileSystem();

        XmlSerializer serializer = new XmlSerializer(typeof(List<Person>));
        // StreamWriter replaces any existing file, so each save holds exactly the list passed in.
        using (TextWriter writer = new StreamWriter(Constants.PersonsPath))
        {
            serializer.Serialize(writer, persons);
        }
    }
    
    public static void SaveShifts(List<Shift> shifts)
    {
        CheckFileSystem();

        XmlSerializer serializer = new XmlSerializer(typeof(List<Shift>));
        using (TextWriter writer = new StreamWriter(Constants.ShiftsPath))
        {
            serializer.Serialize(writer, shifts);
        }
    }

    /// <summary>
    /// XmlSerializer cannot handle a Dictionary, so a key and its persons are kept as an entry in a
    /// list instead.
    /// </summary>
    [Serializable]
    public class DictionaryEntry
    {
        public required string Key { get; set; }
        public required List<Person> Value { get; set; }
    }

    [Serializable]
    public class SerializableDictionary
    {
        public List<DictionaryEntry> Entries { get; set; }
        public SerializableDictionary()
        {
            // Entries starts non-null so entries can be added straight after construction.
            Entries = new List<DictionaryEntry>();
        }
    }

    public static void SavePersonShiftConnections(List<Person> persons)
    {
        CheckFileSystem();
        
        List<PersonShiftConnection> connections = new List<PersonShiftConnection>();

        
        foreach (var person in persons)
        {
            // Persons without shifts are left out. If none remain, an empty list is written.
            if (person.Shifts.Count == 0)
            {
                continue;
            }
            PersonShiftConnection connection = new PersonShiftConnection();
            connection.FirstName = person.FirstName;
            foreach (var shift in person.Shifts)
            {
                // The shift is stored by its text, not its data; reloading needs an existing Shift
                // whose ToString gives the same text.
                connection.Shifts.Add(shift.ToString());
            }
            connections.Add(connection);
        }
        
        XmlSerializer serializer = new XmlSerializer(typeof(List<PersonShiftConnection>));
        using (TextWriter writer = new StreamWriter(Constants.ConnectionsPath))
        {
            serializer.Serialize(writer, connections);
        }

    }
}
