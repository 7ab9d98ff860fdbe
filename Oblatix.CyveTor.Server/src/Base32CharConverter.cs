/*
 * Maps each character of the 32-character alphabet to its index and back, one character at a time
 * with no bit packing, and decoding ignores case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class Base32CharConverter
{
    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

    private static readonly Dictionary<char, byte> CharValues = Alphabet
        .Select((character, index) => new { Char = character, Value = (byte)index })
        .ToDictionary(a => a.Char, a => a.Value);

    /// <summary>
    /// A null input returns null and an empty string gives an empty array. Any character outside
    /// the alphabet throws, so no partial result comes back.
    /// </summary>
    public static byte[] ToValues(string input)
    {
        if (input == null)
            return null;

        var values = new byte[input.Length];
        for (var i = 0; i < values.Length; i++)
            values[i] = ToValue(input[i]);
        return values;
    }

    /// <summary>
    /// The value must be 0 to 31, and a larger value throws IndexOutOfRangeException.
    /// </summary>
    public static char ToChar(byte value) => Alphabet[value];

    private static byte ToValue(char value)
    {
        // Upper-casing first makes 'c' and 'C' both give 2, and '2' gives 26.
        if (!CharValues.TryGetValue(char.ToUpper(value), out var result))
            throw new ArgumentException($"Invalid Base32 char value: {value}", nameof(value));

        return result;
    }
}
