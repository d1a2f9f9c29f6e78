/*
 * Wraps one discovered company candidate for a list row, turning its kind, employee count and
 * database size into localized labels; AttachConfirmMessage combines DisplayName and SourceLabel
 * for the confirmation dialog.
 */
using zendeDex.Models;
using zendeDex.Resources.Strings;

namespace zendeDex.ViewModels.AccountSetup;

public sealed class DiscoverLocalCompanyRowViewModel
{
    public DiscoverLocalCompanyRowViewModel(LocalCompanyCandidate candidate)
    {
        Candidate = candidate;
    }

    public LocalCompanyCandidate Candidate { get; }

    public string DisplayName => Candidate.DisplayName;

    /// <summary>
    /// A blank OwnerStoreId is shown as a dash, and a kind with no label of its own falls back to
    /// the enum member name.
    /// </summary>
    public string SourceLabel => Candidate.Kind switch
    {
        LocalCompanyCandidateKind.OtherAccount => string.Format(
            AppResources.DiscoverCompanies_SourceOtherAccountFormat,
            string.IsNullOrWhiteSpace(Candidate.OwnerStoreId) ? "—" : Candidate.OwnerStoreId),
        LocalCompanyCandidateKind.UnassignedRegistry => AppResources.DiscoverCompanies_SourceUnassigned,
        LocalCompanyCandidateKind.OrphanDatabaseFile => AppResources.DiscoverCompanies_SourceOrphanDb,
        _ => Candidate.Kind.ToString()
    };

    public string EmployeeLabel => string.Format(
        AppResources.DiscoverCompanies_EmployeeCountFormat,
        Candidate.EmployeeCount);

    public string SizeLabel => FormatBytes(Candidate.DatabaseBytes);

    public string AttachConfirmMessage => string.Format(
        AppResources.DiscoverCompanies_AttachConfirmBodyFormat,
        Candidate.DisplayName,
        SourceLabel);

    /// <summary>
    /// Zero or negative sizes give a dash. Below 1 MiB the value is shown in KB, otherwise in MB,
    /// with at most one decimal: 1536 gives 1.5 KB and 5,500,000 gives 5.2 MB.
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        if (bytes <= 0)
        {
            return "—";
        }

        if (bytes < 1024 * 1024)
        {
            return $"{bytes / 1024.0:0.#} KB";
        }

        return $"{bytes / (1024.0 * 1024.0):0.#} MB";
    }
}
