/*
 * Prepares an SSA EFW2 upload package on disk and checks that a company's SSA credentials are
 * complete, without sending anything to SSA. Credential validation loads credentials from the
 * vault, collects one message per missing field, and writes a compliance log entry whether
 * validation passes or fails. Preparation reads the current e-file environment from settings, has
 * the EFW2 generator build the file, and stops with the generator's errors if there are any.
 * Otherwise it writes a JSON metadata file beside the generated file and logs the preparation as a
 * submission attempt.
 */
using System.Text.Json;
using zendeDex.EFile.Models.EFile;
using zendeDex.Models;
using zendeDex.Models.EFile;
using zendeDex.Services.EFile.Compliance;
using zendeDex.Services.EFW2;
using zendeDex.Services.Security;

namespace zendeDex.Services.EFile.Ssa;

public sealed class SsaProductionService
{
    private readonly CredentialVaultService _vaultService;
    private readonly Efw2GeneratorService _efw2GeneratorService;
    private readonly ISettingsService _settingsService;
    private readonly EFileComplianceLogger _complianceLogger;

    public SsaProductionService(
        CredentialVaultService vaultService,
        Efw2GeneratorService efw2GeneratorService,
        ISettingsService settingsService,
        EFileComplianceLogger complianceLogger)
    {
        _vaultService = vaultService;
        _efw2GeneratorService = efw2GeneratorService;
        _settingsService = settingsService;
        _complianceLogger = complianceLogger;
    }

    /// <summary>
    /// Returns IsValid true only when credentials exist and all five checked fields are non-blank;
    /// Errors carries every failing check, not just the first.
    /// </summary>
    public async Task<CredentialValidationResult> ValidateCredentialsAsync(Guid? companyId = null, CancellationToken cancellationToken = default)
    {
        // A null companyId goes to the vault overload that takes no company, and a value goes to
        // the company-specific overload.
        var credentials = companyId is null
            ? await _vaultService.LoadSsaCredentialsAsync(cancellationToken)
            : await _vaultService.LoadSsaCredentialsAsync(companyId.Value, cancellationToken);

        var errors = new List<string>();
        if (credentials is null)
        {
            errors.Add("SSA credentials are not configured.");
        }
        else
        {
            // Every check runs on its own, so two blank fields produce two messages.
            if (string.IsNullOrWhiteSpace(credentials.SubmitterId)) errors.Add("Submitter ID is required.");
            if (string.IsNullOrWhiteSpace(credentials.TransmitterPin)) errors.Add("Transmitter PIN is required.");
            if (string.IsNullOrWhiteSpace(credentials.EmployerPin)) errors.Add("Employer PIN is required.");
            if (string.IsNullOrWhiteSpace(credentials.BsoUsername)) errors.Add("BSO username is required.");
            if (string.IsNullOrWhiteSpace(credentials.BsoPasswordEncrypted)) errors.Add("BSO password is required.");
        }

        // Logs every validation run, passing or failing; on failure the detail is the messages
        // joined with "; ", e.g. "Submitter ID is required.; BSO password is required.".
        await _complianceLogger.LogCredentialAccessAsync(
            "SSA",
            "Validate",
            errors.Count == 0,
            errors.Count == 0 ? "Valid" : string.Join("; ", errors),
            cancellationToken);

        return new CredentialValidationResult
        {
            IsValid = errors.Count == 0,
            Errors = errors
        };
    }

    public async Task<SsaPreparationResult> PrepareEfw2UploadAsync(Guid companyId, int taxYear, bool correctedW2C, CancellationToken cancellationToken = default)
    {
        var settings = await _settingsService.LoadAsync(cancellationToken);
        var environment = settings.CurrentEFileEnvironment;

        // Any environment other than Production, not just a test setting, makes the generator run
        // in test mode.
        var result = await _efw2GeneratorService.GenerateAsync(
            companyId,
            taxYear,
            testMode: environment != EFileEnvironment.Production,
            generateCorrectedW2C: correctedW2C,
            cancellationToken: cancellationToken);

        // When validation fails, no metadata file is written, nothing is logged, and both paths
        // come back empty.
        if (result.ValidationErrors.Count > 0)
        {
            return new SsaPreparationResult
            {
                IsReady = false,
                Efw2FilePath = string.Empty,
                MetadataFilePath = string.Empty,
                Errors = result.ValidationErrors.ToList()
            };
        }

        var metadata = new
        {
            TaxYear = taxYear,
            GeneratedUtc = DateTime.UtcNow,
            PackageFileName = Path.GetFileName(result.FilePath),
            Environment = environment.ToString(),
            Notes = "No live SSA BSO transmission in this phase."
        };

        // Replaces the generated file's extension, so "W2.txt" gives "W2.metadata.json" in the
        // same folder.
        var metadataPath = Path.ChangeExtension(result.FilePath, ".metadata.json");
        var metadataJson = JsonSerializer.Serialize(metadata, new JsonSerializerOptions { WriteIndented = true });
        await File.WriteAllTextAsync(metadataPath, metadataJson, cancellationToken);

        // The attempt is logged as succeeded because the package files were prepared; no network
        // call is made here.
        await _complianceLogger.LogSubmissionAttemptAsync(
            "SSA",
            environment,
            succeeded: true,
            details: $"Prepared EFW2 upload files: {result.FilePath}",
            cancellationToken: cancellationToken);

        return new SsaPreparationResult
        {
            IsReady = true,
            Efw2FilePath = result.FilePath,
            MetadataFilePath = metadataPath,
            Errors = []
        };
    }
}

/// <summary>
/// IsReady is true only when both file paths are set and Errors is empty.
/// </summary>
public sealed class SsaPreparationResult
{
    public bool IsReady { get; set; }
    public string Efw2FilePath { get; set; } = string.Empty;
    public string MetadataFilePath { get; set; } = string.Empty;
    public List<string> Errors { get; set; } = [];
}

public sealed class CredentialValidationResult
{
    public bool IsValid { get; set; }
    public List<string> Errors { get; set; } = [];
}
