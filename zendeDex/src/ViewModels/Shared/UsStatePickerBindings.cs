/*
 * Wraps the catalog's state options for a picker. Setting a code or choosing an option updates the
 * selection and its capability hint, raises change notifications, and can fire CodeChanged with
 * the normalized code. The constructor selects its initial code without firing the event.
 */
using System;
using System.Collections.ObjectModel;
using zendeDex.Models.Compliance;
using zendeDex.Services.Compliance;

namespace zendeDex.ViewModels.Shared;

/// <summary>
/// Shared state-selection bindings.
/// Keeps state options and capability hints in one place.
/// </summary>
public sealed class UsStatePickerBindings : ViewModelBase
{
    private UsStateOption? _selected;
    private string _capabilityHint = string.Empty;

    public UsStatePickerBindings(string? initialCode = null)
    {
        Options = new ObservableCollection<UsStateOption>(StateComplianceCatalog.AllOptions);
        // notify: false keeps CodeChanged silent here, since no handler can have subscribed before
        // construction ends.
        SetCode(StateComplianceCatalog.NormalizeOrDefault(initialCode), notify: false);
    }

    public ObservableCollection<UsStateOption> Options { get; }

    public UsStateOption? Selected
    {
        get => _selected;
        set
        {
            if (!SetProperty(ref _selected, value))
            {
                return;
            }

            // Clearing the selection stores null and notifies, but leaves the hint unchanged and
            // fires no CodeChanged.
            if (value is null)
            {
                return;
            }

            SetCode(value.Code, notify: true);
        }
    }

    /// <summary>
    /// Falls back to "NC" while nothing is selected, for example after Selected was set to null.
    /// </summary>
    public string SelectedCode => _selected?.Code ?? "NC";

    public string CapabilityHint
    {
        get => _capabilityHint;
        private set => SetProperty(ref _capabilityHint, value);
    }

    public event Action<string>? CodeChanged;

    public void SetCode(string? code, bool notify = true)
    {
        var normalized = StateComplianceCatalog.NormalizeOrDefault(code);
        var option = StateComplianceCatalog.FindOption(normalized);
        // Assigns the field rather than Selected, so Selected's setter is not re-entered and
        // CodeChanged fires at most once. A code the catalog cannot find leaves the selection null
        // and the hint empty.
        _selected = option;
        CapabilityHint = option?.CapabilitySummary ?? string.Empty;
        OnPropertyChanged(nameof(Selected));
        OnPropertyChanged(nameof(SelectedCode));

        if (notify)
        {
            CodeChanged?.Invoke(normalized);
        }
    }
}
