/*
 * Restores persons, shifts and the links between them from XML files, returning empty lists when a
 * file is missing. LoadPersonShiftConnections must run after persons and shifts are loaded. It
 * rebuilds links by matching stored first names and shift texts against those existing objects,
 * and attaches each match through the person service.
 */
using System.Xml.Serialization;
using SelleRix.Model;
using SelleRix.Service;
using SelleRix.Util;

namespace SelleRix.FileIO;

public static class LoadDataFromFile
{
    private static void CheckFileSystem()
    {
        if (!Directory.Exists(Constants.DataPath))
        {
            Directory.CreateDirectory(Constants.DataPath);
        }
    }
    
    public static List<Person> LoadPersons()
    {
        CheckFileSystem();

        // Only DataPath is created; a missing file counts as no saved data rather than as an
        // error.
        if (!File.Exists(Constants.PersonsPath))
        {
            return new List<Person>();
        }

        XmlSerializer deserializer = new XmlSerializer(typeof(List<Person>));
        using (TextReader reader = new StreamReader(Constants.PersonsPath))
        {
            return (List<Person>)deserializer.Deserialize(reader);
        }
    }

    public static List<Shift> LoadShifts()
    {
        CheckFileSystem();

        if (!File.Exists(Constants.ShiftsPath))
        {
            return new List<Shift>();
        }
        
        XmlSerializer deserializer = new XmlSerializer(typeof(List<Shift>));
        using (TextReader reader = new StreamReader(Constants.ShiftsPath))
        {
            return (List<Shift>)deserializer.Deserialize(reader);
        }
    }

    public static void LoadPersonShiftConnections(List<Person> persons, List<Shift> shifts, AppService appService)
    {
        CheckFileSystem();
        if (!File.Exists(Constants.ConnectionsPath))
        {
            return;
        }
        
        List<PersonShiftConnection> connections;
        XmlSerializer deserializer = new XmlSerializer(typeof(List<PersonShiftConnection>));
        using (TextReader reader = new StreamReader(Constants.ConnectionsPath))
        {
            connections = (List<PersonShiftConnection>)deserializer.Deserialize(reader);
        }

        // Every person whose FirstName equals the stored name gets the shifts, so two persons
        // sharing a first name both receive them. A shift matches when its ToString text is in the
        // stored list.
        foreach (var connection in connections)
        {
            foreach (var person in persons)
            {
                if (connection.FirstName.Equals(person.FirstName))
                {
                    foreach (var shift in shifts)
                    {
                        if (connection.Shifts.Contains(shift.ToString()))
                        {
                            appService.PersonService.AddShiftToPerson(person,shift);
                        }
                    }
                }
            }
        }
    }
}
