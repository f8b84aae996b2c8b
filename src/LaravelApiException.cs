/*
 * Turns a failed HTTP response from the backend into an exception carrying the status, an error
 * code and any per-field messages. FromResponse parses the JSON body into the private ErrorBody
 * shape, and a parse failure or null result falls back to a code built from the status.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Thrown when the Laravel API returns an error (validation, auth, wallet...).
/// </summary>
public class LaravelApiException : Exception
{
    public int StatusCode { get; }
    public string Code { get; }
    public Dictionary<string, string[]> FieldErrors { get; }

    public LaravelApiException(int statusCode, string code, string message, Dictionary<string, string[]> fieldErrors = null)
        : base(message)
    {
        StatusCode = statusCode;
        Code = code;
        // Stays null when the body had no errors object.
        FieldErrors = fieldErrors;
    }

    public static LaravelApiException FromResponse(int statusCode, string body)
    {
        try
        {
            var parsed = JsonConvert.DeserializeObject<ErrorBody>(body);
            if (parsed != null)
            {
                return new LaravelApiException(
                    statusCode,
                    parsed.Code ?? $"http_{statusCode}",
                    parsed.Message ?? "Request failed.",
                    parsed.Errors);
            }
        }
        catch { }

        // Used when the body is not a JSON object: a 503 with an HTML page gives Code "http_503"
        // and the page as Message, and an empty body gives "Request failed."
        return new LaravelApiException(statusCode, $"http_{statusCode}", string.IsNullOrEmpty(body) ? "Request failed." : body);
    }

    private class ErrorBody
    {
        public string Message;
        public string Code;
        public Dictionary<string, string[]> Errors;
    }
}
