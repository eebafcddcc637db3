/*
 * Shared outcome envelope. Success defaults to false, so any result not built through Ok,
 * including Fail and the client's error paths, counts as failed. The generic form adds the Result
 * payload.
 */
namespace ZenmeLin.Common.Models.Api;

public class ApiResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }

    public static ApiResult Ok() => new() { Success = true };
    public static ApiResult Fail(string errorMessage) => new() { ErrorMessage = errorMessage };
}

public class ApiResult<T> : ApiResult
{
    public T? Result { get; set; }

    public static ApiResult<T> Ok(T result) => new() { Success = true, Result = result };
    public static new ApiResult<T> Fail(string errorMessage) => new() { ErrorMessage = errorMessage };
}
