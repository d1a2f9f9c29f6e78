#nullable enable
using System;
using System.Net;

namespace zendeDex.Services.Onboarding;

/// <summary>
/// Onboarding API call failed with a non-success status (caller may inspect <see cref="StatusCode"/>).
/// </summary>
public sealed class OnboardingApiException : InvalidOperationException
{
    public OnboardingApiException(string endpoint, HttpStatusCode statusCode, string responseBody, string message)
        : base(message)
    {
        Endpoint = endpoint;
        StatusCode = statusCode;
        // A null body becomes empty, so ResponseBody is never null.
        ResponseBody = responseBody ?? string.Empty;
    }

    public string Endpoint { get; }

    public HttpStatusCode StatusCode { get; }

    /// <summary>
    /// Numeric form of StatusCode, e.g. NotFound gives 404.
    /// </summary>
    public int StatusCodeInt => (int)StatusCode;

    public string ResponseBody { get; }
}
