/*
 * Assembles an outgoing terminal message as a stream made of a one-byte message type followed by
 * tag/value pairs. Create starts a builder, and the With methods set tags; a later call for the
 * same tag replaces the earlier value. Build writes the type and then the pairs in ordinal tag
 * order to a TransportMessageStream, and afterwards clears the pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ralsafen.POS.TransactionSystems;

public class TerminalMessageBuilder
{
    private TerminalDataTypes _terminalDataType;
    /// <summary>
    /// Ordinal sorting fixes the written order by tag text regardless of call order, for example
    /// "00", "03", "05", "17", "52".
    /// </summary>
    private readonly SortedDictionary<string, string> _payload
        = new(StringComparer.Ordinal);

    private TerminalMessageBuilder(TerminalDataTypes terminalDataTypes)
    {
        _terminalDataType = terminalDataTypes;
    }

    /// <summary>
    /// Позволяет изменить тип сообщения после создания билдера.
    /// </summary>
    /// <param name="terminalDataType">Новый тип сообщения</param>
    /// <returns>the current TerminalMessageBuilder instance for fluent chaining.</returns>
    public TerminalMessageBuilder WithDataType(TerminalDataTypes terminalDataType)
    {
        _terminalDataType = terminalDataType;
        return this;
    }

    /// <summary>
    /// Creates a new instance of the TerminalMessageBuilder class for fluent message construction.
    /// </summary>
    /// <param name="terminalDataType">The message type.</param>
    /// <returns>A new TerminalMessageBuilder instance that can be used to build messages using method chaining.</returns>
    public static TerminalMessageBuilder Create(TerminalDataTypes terminalDataType)
    {
        return new TerminalMessageBuilder(terminalDataType);
    }

    public TerminalMessageBuilder WithSessionNumber(int sessionNumber) => WithTag("00", sessionNumber.ToString());
    public TerminalMessageBuilder WithOriginalSessionNumber(string sessionNumber) => WithTag("18", sessionNumber);
    /// <summary>
    /// The amount is sent in hundredths, truncated toward zero: 12.345 becomes 1234.5 and then
    /// "1234". An amount whose hundredths exceed the int range throws OverflowException.
    /// </summary>
    public TerminalMessageBuilder WithAmount(decimal amount) => WithTag("05", ((int)(amount * 100)).ToString());
    /// <summary>
    /// Writes the enum's underlying value as a single character, not the enum's name.
    /// </summary>
    public TerminalMessageBuilder WithOperation(TerminalOperation operation) => WithTag("03", ((char)operation).ToString());
    public TerminalMessageBuilder WithChequeNumber(string value) => WithTag("17", value);
    public TerminalMessageBuilder WithCurrencyCode(string currencyCode = "980") => WithTag("52", currencyCode);
    public TerminalMessageBuilder WithRrn(string rrn) => WithTag("43", rrn);
    public TerminalMessageBuilder WithClientVersion(string value) => WithTag("62", value);
    public TerminalMessageBuilder WithClientName(string value) => WithTag("63", value);

    private TerminalMessageBuilder WithTag(string tag, string value)
    {
        if (_payload.ContainsKey(tag)) _payload[tag] = value;
        else _payload.Add(tag, value);
        return this;
    }

    public Stream Build()
    {
        try
        {
            var outStream = new TransportMessageStream();
            outStream.WriteByte((byte)_terminalDataType);

            // The keys are copied to an array so the loop can recognise the last pair. The third
            // argument is false only for that final pair.
            var keys = _payload.Keys.ToArray();
            for (int idx = 0; idx < keys.Length; idx++)
            {
                var tag = keys[idx];
                var value = _payload[tag];
                outStream.Write(tag, value, idx < keys.Length - 1);
            }

            // Rewinding lets the caller read the message from its first byte.
            outStream.Seek(0, SeekOrigin.Begin);
            return outStream;
        }
        finally
        {
            // This runs even if writing throws, so after Build the builder holds no tags and must
            // be refilled before building again. The message type set earlier is kept.
            _payload.Clear();
        }
    }
}
