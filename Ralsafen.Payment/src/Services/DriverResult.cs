/*
 * Describes a driver call's outcome as a success flag plus optional primary and extended error
 * codes and texts. Successes share one instance, failures come from Failed or from a Vchasno
 * response, and ToString turns a failure into display text.
 */
using Kasa.Vchasno.Client.Models;

namespace Ralsafen.Payment.Services;

public record DriverResult
{
    /// <summary>
    /// Sharing is harmless because properties are init-only; a with expression makes a copy.
    /// </summary>
    private static readonly DriverResult _success = new(true);
    public DriverResult(bool Success, int? ErrorCode = null, string? ErrorText = null, int? ErrorExCode = null, string? ErrorExText = null)
    {
        this.Success = Success;
        this.ErrorCode = ErrorCode;
        this.ErrorText = ErrorText;
        this.ErrorExCode = ErrorExCode;
        this.ErrorExText = ErrorExText;
    }

    public bool Success { get; init; }
    public int? ErrorCode { get; init; }
    public string? ErrorText { get; init; }
    public int? ErrorExCode { get; init; }
    public string? ErrorExText { get; init; }

    public static DriverResult Successed() => _success;

    public static DriverResult FromVchasno<T>(Response<T>? response) where T : Kasa.Vchasno.Client.Models.Responses.BaseInfoResponse
    {
        // A missing response is a failure with no text, so ToString falls back to the generic
        // message.
        if (response == null) return new DriverResult(Success: false);
        if (response.ResultAction is ResultActions.Ok) return Successed();
        // Any result other than Ok keeps only the response's error text, with no codes.
        return new DriverResult(Success: false, ErrorText: response.ErrorText);
    }

    public static DriverResult Failed(int ErrorCode, string ErrorText, int ErrorExCode, string? ErrorExText = null)
    {
        return new DriverResult(false, ErrorCode, ErrorText, ErrorExCode, ErrorExText);
    }

    public override string ToString()
    {
        if (Success) return "";
        // For example, ErrorText "Timeout" and ErrorExText "port" give "Timeout (port)";
        // ErrorExText alone is ignored.
        if (!string.IsNullOrWhiteSpace(ErrorText) && !string.IsNullOrWhiteSpace(ErrorExText)) return $"{ErrorText} ({ErrorExText})";
        if (!string.IsNullOrWhiteSpace(ErrorText)) return ErrorText ?? "";
        return "Помилка";
    }
}
