/*
 * Text checks that return true when the input holds a disallowed character, plus a helper that
 * joins person first names.
 */
using SelleRix.Model;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SelleRix.Util
{
    public static class ViewUtil
    {
        public static bool CheckNumericText(string text)
        {
            Regex regex = new("[^0-9]+");
            return regex.IsMatch(text);
        }

        public static bool CheckPersonCountText(string text)
        {
            // Any character other than 1, 2 or 3 matches, so "2" gives false and "4" gives true;
            // an empty string gives false.
            Regex regex = new("[^1-3]");
            return regex.IsMatch(text);
        }

        public static string GetEnumerableAsString(IEnumerable<object> objects)
        {
            string returnString = "";
            // Any other element type returns an empty string.
            if (objects is IEnumerable<Person>)
            {
                foreach (Person item in objects)
                    returnString += item.FirstName + ", ";
                if (returnString.Length >= 2)
                    returnString = returnString.Remove(returnString.Length - 2, 2);
            }
            return returnString;
        }
    }
}
