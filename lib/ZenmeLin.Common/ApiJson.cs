/*
 * Builds the single JSON options instance the client and server share. It uses web defaults plus a
 * BigInteger converter, and it is frozen after creation.
 */
using System.Buffers;
using System.Globalization;
using System.Numerics;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZenmeLin.Common;

/// <summary>The JSON options both the API client and the API server use.</summary>
public static class ApiJson
{
    public static JsonSerializerOptions Options { get; } = Create();

    private static JsonSerializerOptions Create()
    {
        // Web defaults use camelCase names and read property names case-insensitively.
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        options.Converters.Add(new BigIntegerJsonConverter());
        // After MakeReadOnly, adding converters or changing settings on the shared instance
        // throws, and the default type resolver is filled in first.
        options.MakeReadOnly(populateMissingResolver: true);
        return options;
    }
}

/// <summary>Writes a BigInteger as a decimal string; reads a string (decimal or 0x hex) or a number.</summary>
public sealed class BigIntegerJsonConverter : JsonConverter<BigInteger>
{
    public override BigInteger Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // A number split across buffer segments is copied out of the sequence before parsing.
        // NumberStyles.Float lets exponent forms such as 1e3 parse as 1000.
        if (reader.TokenType == JsonTokenType.Number)
            return BigInteger.Parse(System.Text.Encoding.UTF8.GetString(reader.HasValueSequence ? reader.ValueSequence.ToArray() : reader.ValueSpan), NumberStyles.Float, CultureInfo.InvariantCulture);
        if (reader.TokenType != JsonTokenType.String)
            throw new JsonException($"Cannot read a BigInteger from {reader.TokenType}.");
        var text = reader.GetString()!.Trim();
        // A "0" is placed in front because AllowHexSpecifier reads a leading high digit as a sign:
        // "0xff" becomes "0ff", which is 255, where "ff" would be -1.
        if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            return BigInteger.Parse("0" + text[2..], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        // Decimal strings may have a leading sign. Surrounding whitespace was already trimmed.
        return BigInteger.Parse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Values are written as strings, never as JSON numbers, so very large values keep every digit.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, BigInteger value, JsonSerializerOptions options)
        => writer.WriteStringValue(value.ToString(CultureInfo.InvariantCulture));
}
