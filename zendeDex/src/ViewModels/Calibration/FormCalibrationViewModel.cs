/*
 * View models for calibrating form fields. CalibrationFieldItem holds one field's position, font
 * size, page and selection state, and normalizes out-of-range values. FormCalibrationViewModel
 * exposes a display name and a close command.
 */
using System;
using System.Windows.Input;
using zendeDex.Models.Tax;
using zendeDex.Services;
using Microsoft.Win32;

namespace zendeDex.ViewModels.Calibration;

public sealed class CalibrationFieldItem : ViewModelBase
{
    private double _x;
    private double _y;
    private double _fontSize;
    private int _page;
    private bool _isSelected;

    public string FieldName { get; set; } = string.Empty;

    /// <summary>
    /// Negative coordinates are stored as 0. For example, setting X to -3 stores 0.
    /// </summary>
    public double X { get => _x; set => SetProperty(ref _x, Math.Max(0, value)); }
    public double Y { get => _y; set => SetProperty(ref _y, Math.Max(0, value)); }
    /// <summary>
    /// A zero or negative font size falls back to 11. A zero or negative page falls back to 1.
    /// </summary>
    public double FontSize { get => _fontSize; set => SetProperty(ref _fontSize, value <= 0 ? 11 : value); }
    public int Page { get => _page; set => SetProperty(ref _page, value <= 0 ? 1 : value); }
    public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
}

public sealed class FormCalibrationViewModel : ViewModelBase
{
    public FormCalibrationViewModel(
        string formKey,
        string displayName,
        IFormFieldMapService formFieldMapService,
        Action close)
    {
        DisplayName = displayName;
        CloseCommand = new RelayCommand(close);
    }

    public string DisplayName { get; }

    public ICommand CloseCommand { get; }
}
