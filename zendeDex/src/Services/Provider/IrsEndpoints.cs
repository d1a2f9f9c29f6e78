namespace zendeDex.Services.Provider;

/// <summary>MeF A2A addresses of one e-file environment (see <see cref="IrsProductionEndpointCatalog"/>).</summary>
public sealed record MeFEndpoints(string SubmitEndpoint, string AckEndpoint);

/// <summary>IRIS A2A intake, status/acknowledgment and OAuth token addresses of one e-file environment.</summary>
public sealed record IrisEndpoints(string IntakeEndpoint, string StatusOrAckEndpoint, string OAuthTokenEndpoint);
