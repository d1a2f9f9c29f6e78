/*
 * Shows FIRE text that was generated elsewhere for one company and year, and saves it as a text
 * file where the user chooses. The close command just runs the window's close action.
 */
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.Ui;
using System.IO;
using Microsoft.Win32;
using zendeDex.ViewModels;

namespace zendeDex.ViewModels.YearEnd;

public sealed class FIREPreviewViewModel : ViewModelBase
{
    private readonly Company _company;
    private readonly int _year;
    private readonly string _fireContent;

    public FIREPreviewViewModel(Company company, int year, string fireContent, Action closeWindow)
    {
        _company = company;
        _year = year;
        _fireContent = fireContent;
        SaveCommand = new AsyncRelayCommand(SaveAsync);
        CloseCommand = new RelayCommand(closeWindow);
    }

    public string ContentText => _fireContent;
    public ICommand SaveCommand { get; }
    public ICommand CloseCommand { get; }

    /// <summary>
    /// Creates the default folder, built from the company name and year, before the dialog opens so
    /// the dialog can start there. For year 2024 the suggested name is FIRE_2024.txt. Cancelling
    /// writes nothing, and write errors appear in a message instead of propagating.
    /// </summary>
    private async Task SaveAsync()
    {
        var defaultDir = YearEndOutputPaths.GetDefaultYearEndDirectory(_company.Name, _year);
        Directory.CreateDirectory(defaultDir);
        var dialog = new SaveFileDialog
        {
            InitialDirectory = defaultDir,
            FileName = $"FIRE_{_year}.txt",
            DefaultExt = ".txt",
            Filter = "Text (*.txt)|*.txt|All files (*.*)|*.*"
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            await File.WriteAllTextAsync(dialog.FileName, _fireContent);
            await UiDialogHelper.ShowInfoAsync("FIRE Preview", "FIRE file saved.").ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            await UiDialogHelper.ShowInfoAsync("FIRE Preview", "Failed to save: " + ex.Message).ConfigureAwait(true);
        }
    }
}
