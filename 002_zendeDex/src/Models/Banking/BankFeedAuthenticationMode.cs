namespace zendeDex.Models.Banking;

/// <summary>How a bank feed request is authorised: a stored API key, or an OAuth client-credentials token.</summary>
public enum BankFeedAuthenticationMode
{
    ApiKey,
    OAuthClientCredentials
}
