/*
 * Serializable record that pairs one first name with a list of shift strings. The constructor
 * starts the list empty, so Shifts is non-null until it is reassigned.
 */
using System;
using System.Collections.Generic;

namespace SelleRix.Util;

[Serializable]
public class PersonShiftConnection
{
    private string _firstName;

    private List<string> _shifts;

    public PersonShiftConnection()
    {
        this._shifts = new List<string>();
    }



    public string FirstName
    {
        get => _firstName;
        set => _firstName = value;
    }

    public List<string> Shifts
    {
        get => _shifts;
        set => _shifts = value;
    }
}
