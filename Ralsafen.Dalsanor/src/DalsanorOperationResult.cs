/*
 * Carries an HTTP status code and, in the generic subclass, the deserialized response. Success is
 * derived from the code alone, and instances come only from the internal Success and Failed
 * factories.
 */
using Ralsafen.Dalsanor.Models.Responses;

namespace Ralsafen.Dalsanor;

public class DalsanorOperationResult
{
    /// <summary>
    /// For example 204 counts as success, while 302 and 404 do not.
    /// </summary>
    public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
    public int StatusCode { get; }

    protected DalsanorOperationResult(int statusCode) => StatusCode = statusCode;
}
public class DalsanorOperationResult<T> : DalsanorOperationResult where T : BaseDalsanorResponse
{
    public T? Data { get; }

    private DalsanorOperationResult(int statusCode, T? data) : base(statusCode) => Data = data;

    internal static DalsanorOperationResult<T> Success(T? data, int statusCode = 200) => new(statusCode, data);
    internal static DalsanorOperationResult<T> Failed(int statusCode) => new(statusCode, null);
}
