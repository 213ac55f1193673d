using System.Text.RegularExpressions;

/// <summary>Checks of what the user types: an e-mail address is one '@' between a name and a dotted domain, no spaces.</summary>
internal static class TextSanitizer
{
    private static readonly Regex Email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$");

    internal static bool IsValidEmail(string text) => text != null && Email.IsMatch(text);

    internal static bool IsEmailValid(string text) => IsValidEmail(text);
}
