/*
 * One selectable company row: a fixed id and name, a bindable selection flag and a label combining
 * both.
 */
using System;

namespace zendeDex.ViewModels.Backup;

public sealed class RestoreCompanySelectionItem : ViewModelBase
{
    private bool _isSelected;

    public RestoreCompanySelectionItem(Guid companyId, string companyName, bool isSelected)
    {
        CompanyId = companyId;
        CompanyName = companyName;
        _isSelected = isSelected;
    }

    public Guid CompanyId { get; }
    public string CompanyName { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    /// <summary>
    /// Built from read-only parts, so it never changes and raises no notification; it reads like
    /// "Name (guid)".
    /// </summary>
    public string DisplayLabel => $"{CompanyName} ({CompanyId})";
}
