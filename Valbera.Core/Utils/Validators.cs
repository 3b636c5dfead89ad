/*
 * Checks only the shape of text: an email needs exactly one @, no whitespace and a dot after the
 * @, a GUID must parse, and null fails both.
 */
using System;
using System.Text.RegularExpressions;

namespace Valbera.Utils
{
    public static class Validators
    {
        public static bool ValidateEmail(string email)
        {
            return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static bool ValidateGuid(string text)
        {
            return Guid.TryParse(text, out _);
        }
    }
}
