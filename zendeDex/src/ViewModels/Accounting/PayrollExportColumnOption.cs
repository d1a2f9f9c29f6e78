/*
 * Holds one named export column's selection flag and calls the supplied callback whenever that
 * flag actually changes.
 */
using System;

namespace zendeDex.ViewModels.Accounting;

public sealed class PayrollExportColumnOption : ViewModelBase
{
    private readonly Action _onChanged;
    private bool _isSelected;

    public PayrollExportColumnOption(string name, bool isSelected, Action onChanged)
    {
        Name = name;
        // Sets the field directly so the initial value does not trigger onChanged.
        _isSelected = isSelected;
        _onChanged = onChanged;
    }

    public string Name { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (!SetProperty(ref _isSelected, value))
            {
                return;
            }

            _onChanged();
        }
    }
}
