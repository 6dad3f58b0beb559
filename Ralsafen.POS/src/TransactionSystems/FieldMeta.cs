namespace Ralsafen.POS.TransactionSystems;

/// <summary>
/// The tag under which a message field travels; MessageReader fills the property from it.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class FieldMeta(string tag) : Attribute
{
    public string Tag { get; } = tag;
}

/// <summary>
/// The terminal sent bytes that do not follow the protocol.
/// </summary>
public class InvalidTerminalOperationException : Exception
{
}
