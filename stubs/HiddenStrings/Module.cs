// Stand-in for the obfuscator's hidden string table ("Module"), which is not in the tree and can't be had.
// It decodes nothing: every call returns a placeholder key made of the letter and the number
// ("ae-1360604556"), usable as a file name, URL path segment and header name, as string, char[] or UTF-8 bytes.
using System;
using System.Text;

public static class Module
{
    /// <summary>Placeholder for the hidden identifier that prefixes the effect names (TooltipEffect).</summary>
    public const string Id = "Id";

    private static T Key<T>(string letter, int number)
    {
        string key = letter + number.ToString(System.Globalization.CultureInfo.InvariantCulture);
        if (typeof(T) == typeof(string)) return (T)(object)key;
        if (typeof(T) == typeof(char[])) return (T)(object)key.ToCharArray();
        if (typeof(T) == typeof(byte[])) return (T)(object)Encoding.UTF8.GetBytes(key);
        throw new NotSupportedException("hidden table entry of type " + typeof(T));
    }

    public static T q<T>(int n) => Key<T>("q", n);
    public static T r<T>(int n) => Key<T>("r", n);
    public static T t<T>(int n) => Key<T>("t", n);
    public static T u<T>(int n) => Key<T>("u", n);
    public static T v<T>(int n) => Key<T>("v", n);
    public static T w<T>(int n) => Key<T>("w", n);
    public static T z<T>(int n) => Key<T>("z", n);
    public static T aa<T>(int n) => Key<T>("aa", n);
    public static T ab<T>(int n) => Key<T>("ab", n);
    public static T ac<T>(int n) => Key<T>("ac", n);
    public static T ad<T>(int n) => Key<T>("ad", n);
    public static T ae<T>(int n) => Key<T>("ae", n);
}

/// <summary>A second hidden-string call of the obfuscator (keyed by text): the same kind of placeholder key.</summary>
public static class TestObfuscation
{
    public static T O<T>(string key) => (T)(object)("O" + key);
}
