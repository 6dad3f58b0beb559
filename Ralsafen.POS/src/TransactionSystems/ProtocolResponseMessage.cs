/*
 * Turns a terminal's raw ASCII response bytes into a typed object. Parse<T> first splits the
 * buffer into tag/value string pairs with PropertyReader, which walks a span field by field. It
 * then copies each pair onto the property of T whose FieldMeta tag matches, converting the text to
 * that property's type. ProtocolResponseMessage is one such target type: it maps numeric and
 * lettered tags to response fields and decides success from its result code. Pairs whose tag has
 * no matching property are ignored, and properties whose tag is absent or whose value fails to
 * convert keep their default.
 */
using System;
using System.Collections.Generic;
using System.Reflection;


namespace Ralsafen.POS.TransactionSystems;
public class MessageReader
{
    public static T Parse<T>(Memory<byte> data)
        where T : class, new()
    {
        // The whole buffer is decoded into the dictionary before any property is set, so a
        // duplicate tag throws before T is touched.
        var keyValuePairs = Parse(data);

        return Parse<T>(keyValuePairs);
    }

    private static T Parse<T>(Dictionary<string, string> keyValuePairs)
        where T : class, new()
    {
        var properties = typeof(T).GetProperties();

        var result = new T();
        foreach (var property in properties)
        {
            // Properties without FieldMeta are never filled, even if a pair with a fitting name
            // exists.
            var attribute = property.GetCustomAttribute<FieldMeta>();
            if (attribute is not null)
            {
                var tag = attribute.Tag;
                if (keyValuePairs.TryGetValue(tag, out var strValue))
                {
                    // The conversion is chosen by exact property type. A value that fails to
                    // parse, or a type not listed below such as decimal or bool, leaves the
                    // property at its default, so "12a" for an int? property stays null.
                    if (property.PropertyType == typeof(string))
                    {
                        property.SetValue(result, strValue);
                        continue;
                    }

                    if(property.PropertyType == typeof(int) && int.TryParse(strValue, out var intValue))
                    {
                        property.SetValue(result, intValue);
                        continue;
                    }
                    if (property.PropertyType == typeof(int?) && int.TryParse(strValue, out intValue))
                    {
                        property.SetValue(result, intValue);
                        continue;
                    }

                    if (property.PropertyType == typeof(long) && long.TryParse(strValue, out var longValue))
                    {
                        property.SetValue(result, longValue);
                        continue;
                    }

                    if (property.PropertyType == typeof(long?) && long.TryParse(strValue, out longValue))
                    {
                        property.SetValue(result, longValue);
                        continue;
                    }

                    if (property.PropertyType == typeof(char) && char.TryParse(strValue, out var charValue))
                    {
                        property.SetValue(result, charValue);
                        continue;
                    }

                    if (property.PropertyType == typeof(char?) && char.TryParse(strValue, out charValue))
                    {
                        property.SetValue(result, charValue);
                        continue;
                    }

                    // The value must be exactly 14 digits in the yyyyMMddHHmmss layout under the
                    // invariant culture, and it is read as local time. Any other length or layout
                    // leaves the property unset.
                    if (property.PropertyType == typeof(DateTime?) && DateTime.TryParseExact(strValue, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out var dateTimeValue))
                    {
                        property.SetValue(result, dateTimeValue);
                        continue;
                    }
                    if (property.PropertyType == typeof(DateTime) && DateTime.TryParseExact(strValue, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out dateTimeValue))
                    {
                        property.SetValue(result, dateTimeValue);
                        continue;
                    }

                }
            }
        }

        return result;
    }

    private static Dictionary<string, string> Parse(Memory<byte> memory)
    {
        // The reader keeps only slices of this span, so no bytes are copied until the ASCII decode
        // below.
        var reader = new PropertyReader(memory.Span);

        var result = new Dictionary<string, string>();
        while (reader.Read(out var property))
        {
            // Encoding.ASCII replaces bytes above 127 with '?', so non-ASCII names and values do
            // not survive intact.
            var tag = System.Text.Encoding.ASCII.GetString(property.Name);
            var value = System.Text.Encoding.ASCII.GetString(property.Value);

            // Add is used rather than the indexer, so a tag repeated in the buffer throws
            // ArgumentException instead of overwriting the earlier value.
            result.Add(tag, value);
        }

        return result;
    }

    /// <summary>
    /// Holds two slices of the caller's buffer. As a ref struct it cannot outlive the span it
    /// points into.
    /// </summary>
    internal ref struct DataProperty(ReadOnlySpan<byte> name, ReadOnlySpan<byte> value)
    {
        public ReadOnlySpan<byte> Name { get; } = name;
        public ReadOnlySpan<byte> Value { get; } = value;
    }

    /// <summary>
    /// Forward-only cursor: each Read consumes one field plus its trailing separator by trimming
    /// the span from the front.
    /// </summary>
    internal ref struct PropertyReader(ReadOnlySpan<byte> span)
    {
        private const byte _delimeter = (byte)'=';
        private const byte _propDelimenter = (byte)ProtocolSymbols.FieldSeparator;
        private ReadOnlySpan<byte> span = span;

        public bool Read(out DataProperty result)
        {
            if (span.IsEmpty)
            {
                result = default;
                return false;
            }

            int idx = span.IndexOf(_propDelimenter);
            // When no separator is left, the final field is everything except its last byte. A
            // remaining "05=100X" gives length 6 and field "05=100", and the span then becomes
            // empty.
            int stop = idx < 0 ? span.Length - 1 : idx;

            var length = stop;
            // A zero length stops reading entirely. A separator at the start of the remaining span
            // therefore ends the message, and any later fields are not returned; a single leftover
            // byte without a separator also stops here.
            if (length <= 0)
            {
                result = default;
                return false;
            }

            var propSpan = span[..length];
            span = span[(length + 1)..];

            // The name ends at the first '=', so a value may itself contain '='. For example,
            // "ab=c=d" yields name "ab" and value "c=d".
            length = propSpan.IndexOf(_delimeter);

            var nameSpan = propSpan[..length];
            var valueSpan = propSpan[(length + 1)..];

            result = new(nameSpan, valueSpan);

            return true;
        }
    }
}


public class ProtocolResponseMessage
{
    [FieldMeta("00")]
    public int? SessionNumber { get; set; }
    [FieldMeta("01")]
    public string? PAN { get; set; }

    [FieldMeta("02")]
    public string? CardHolder { get; set; }

    [FieldMeta("03")]
    public string? Operation { get; set; }

    [FieldMeta("04")]
    public string? CardName { get; set; }

    /// <summary>
    /// Amount stays as the raw text; it is not converted to a number like the int and long tags
    /// are.
    /// </summary>
    [FieldMeta("05")]
    public string? Amount { get; set; }

    [FieldMeta("06")]
    public string? ResultCode { get; set; }

    public bool IsOk()
    {
        // A null ResultCode gives false. The four numeric codes are compared case-sensitively with
        // ==, while the letter codes ignore case, so "ok" and "y1" also count as success.
        return ResultCode == "00"
            || ResultCode == "000"
            || ResultCode == "001"
            || ResultCode == "05"
            || string.Equals(ResultCode, "OK", StringComparison.OrdinalIgnoreCase)
            || string.Equals(ResultCode, "OFF", StringComparison.OrdinalIgnoreCase)
            || string.Equals(ResultCode, "Y1", StringComparison.OrdinalIgnoreCase)
            || string.Equals(ResultCode, "Y2", StringComparison.OrdinalIgnoreCase)
            || string.Equals(ResultCode, "Y3", StringComparison.OrdinalIgnoreCase);
    }

    [FieldMeta("07")]
    public string? AuthorCode { get; set; }

    [FieldMeta("10")]
    public string? Flag { get; set; }

    [FieldMeta("11")]
    public string? FlagAdd { get; set; }

    [FieldMeta("15")]
    public int? NewAmount { get; set; }

    [FieldMeta("17")]
    public string? ChequeNumber { get; set; }

    [FieldMeta("18")]
    public int? OriginalSessionNumber { get; set; }

    [FieldMeta("43")]
    public string? Rrn { get; set; }

    [FieldMeta("44")]
    public string? AccountNumber { get; set; }

    [FieldMeta("49")]
    public string? TerminalName { get; set; }

    [FieldMeta("50")]
    public string? TerminalId { get; set; }

    [FieldMeta("51")]
    public string? MerchId { get; set; }

    [FieldMeta("52")]
    public int? Currency { get; set; }

    [FieldMeta("53")]
    public string? CurrencyName { get; set; }

    [FieldMeta("54")]
    public int? FeeAmount { get; set; }

    [FieldMeta("55")]
    public long? CountDown_AMT { get; set; }
    
    [FieldMeta("56")]
    public long? Bonus_AMT { get; set; }
    
    [FieldMeta("57")]
    public long? AUTH_AMT { get; set; }
    
    [FieldMeta("58")]
    public string? Rrn2 { get; set; }

    /// <summary>
    /// Filled only from a 14-digit yyyyMMddHHmmss value; any other text leaves it null.
    /// </summary>
    [FieldMeta("59")]
    public DateTime? DATE_TIME_TRANS { get; set; }

    [FieldMeta("60")]
    public string? ExpireDate { get; set; }

    [FieldMeta("61")]
    public int? ChequeCount { get; set; }

    [FieldMeta("65")]
    public string? TerminalSerialNumber { get; set; }

    [FieldMeta("66")]
    public string? TIdList { get; set; }

    [FieldMeta("67")]
    public string? PMS_SERIAL_NO { get; set; }

    [FieldMeta("BLV03")]
    public string? SignatureRequired { get; set; }

    /// <summary>
    /// True for "y" or "Y" only. A null or any other value gives false.
    /// </summary>
    public bool IsSignatureRequired => string.Equals(SignatureRequired, "y", StringComparison.OrdinalIgnoreCase);
}
