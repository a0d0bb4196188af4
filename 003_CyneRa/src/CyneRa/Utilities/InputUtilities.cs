/*
 * Checks user-entered email addresses and usernames against regular expressions, ignoring case;
 * null or empty input always fails.
 */
using System.Text.RegularExpressions;

namespace CyneRa.Utilities
{
    public class InputUtilities
    {
        /// <summary>
        /// Case-insensitive matching lets the upper-case classes accept lower-case addresses;
        /// top-level parts must be 2 or more letters.
        /// </summary>
        public const string emailValidationRegex = "^[A-Z0-9._%+-]+@(?:[A-Z0-9-]+\\.)+(?:[A-Z]{2,}|museum)$";
        public const string usernameValidationRegex = @"[^!@#$%^&*()<>?/|~`;:""'\,+=]";



        public static bool IsEmailCorrect(string email)
        {
            return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, emailValidationRegex, RegexOptions.IgnoreCase);
        }


        public static bool IsUsernameCorrect(string username)
        {
            if (string.IsNullOrEmpty(username))
                return false;

            // The negated class is repeated exactly username.Length times and anchored at the end,
            // so every character must avoid the listed symbols. For "bob" the pattern ends in
            // "{3}$", and "bo!b" fails.
            string check = usernameValidationRegex + "{" + username.Length + "}$";



            return !string.IsNullOrEmpty(username) && Regex.IsMatch(username, check, RegexOptions.IgnoreCase);
        }
    }
}
