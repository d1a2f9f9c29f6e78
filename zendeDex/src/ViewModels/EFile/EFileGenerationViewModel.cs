/*
 * Builds e-file XML for one company and lets the user open the result or turn the selection into a
 * transmission package. The selected form, year and quarter feed GenerateAsync, which maps payroll
 * data into a form payload, serializes and validates it against that form's schema off the UI
 * thread, saves it to disk, and then publishes OutputPath, ValidationErrors and ValidationStatus.
 * CreateTransmissionPackageAsync hands the same selection to the packaging service and, on
 * success, invokes the outbox navigation callback. IsBusy and OutputPath drive command
 * availability: every change to either asks WPF to re-query the CanExecute checks.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.EFile.Models;
using zendeDex.EFile.Models.EFile;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.EFile;
using zendeDex.Services.Ui;

namespace zendeDex.ViewModels.EFile;

public sealed class EFileGenerationViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly Company _company;
    private readonly PayrollToEFileMapper _mapper;
    private readonly EFileXmlGenerator _xmlGenerator;
    private readonly IEFileService _eFileService;
    private readonly EFilePackagingService _packagingService;
    private readonly Action _navigateToOutbox;

    private PayrollEFileFormType _selectedFormType;
    private int _selectedYear;
    private int _selectedQuarter;
    private string _outputPath;
    private string _validationStatus;
    private bool _isBusy;

    public EFileGenerationViewModel(
        Guid companyId,
        Company company,
        PayrollToEFileMapper mapper,
        EFileXmlGenerator xmlGenerator,
        IEFileService eFileService,
        EFilePackagingService packagingService,
        Action navigateToOutbox,
        PayrollEFileFormType formType)
    {
        _companyId = companyId;
        _company = company;
        _mapper = mapper;
        _xmlGenerator = xmlGenerator;
        _eFileService = eFileService;
        _packagingService = packagingService;
        _navigateToOutbox = navigateToOutbox;

        AvailableForms = Enum.GetValues<PayrollEFileFormType>();
        // Offers the current year and the two before it; the first entry, the current year,
        // becomes the default selection below.
        AvailableYears = new ObservableCollection<int> { DateTime.Today.Year, DateTime.Today.Year - 1, DateTime.Today.Year - 2 };
        AvailableQuarters = new[] { 1, 2, 3, 4 };
        ValidationErrors = new ObservableCollection<string>();
        _selectedFormType = formType;
        _selectedYear = AvailableYears[0];
        // Maps today's month to its calendar quarter: for May, (5 - 1) / 3 + 1 = 2.
        _selectedQuarter = ((DateTime.Today.Month - 1) / 3) + 1;
        _outputPath = string.Empty;
        _validationStatus = string.Empty;

        GenerateXmlCommand = new AsyncRelayCommand(GenerateAsync, CanGenerateXml);
        CreateTransmissionPackageCommand = new AsyncRelayCommand(CreateTransmissionPackageAsync, CanCreateTransmissionPackage);
        OpenXmlCommand = new RelayCommand(OpenXml, CanOpenXml);
    }

    public IReadOnlyList<PayrollEFileFormType> AvailableForms { get; }
    public ObservableCollection<int> AvailableYears { get; }
    public IReadOnlyList<int> AvailableQuarters { get; }
    public ObservableCollection<string> ValidationErrors { get; }

    public PayrollEFileFormType SelectedFormType
    {
        get => _selectedFormType;
        set
        {
            if (SetProperty(ref _selectedFormType, value))
            {
                // IsQuarterEnabled is computed from the form type, so its change has to be raised
                // here by hand.
                OnPropertyChanged(nameof(IsQuarterEnabled));
            }
        }
    }

    public int SelectedYear
    {
        get => _selectedYear;
        set => SetProperty(ref _selectedYear, value);
    }

    public int SelectedQuarter
    {
        get => _selectedQuarter;
        set => SetProperty(ref _selectedQuarter, value);
    }

    /// <summary>
    /// Only Form941 and Nc5 are quarterly; for Form940 and Nc3 the quarter picker is disabled,
    /// though SelectedQuarter keeps its value.
    /// </summary>
    public bool IsQuarterEnabled =>
        SelectedFormType is PayrollEFileFormType.Form941 or PayrollEFileFormType.Nc5;

    public string OutputPath
    {
        get => _outputPath;
        private set
        {
            if (SetProperty(ref _outputPath, value))
            {
                // CanOpenXml depends on OutputPath, so the Open command is re-evaluated when the
                // path changes.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string ValidationStatus
    {
        get => _validationStatus;
        private set => SetProperty(ref _validationStatus, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                // All three commands check !IsBusy, so each busy change makes WPF re-run their
                // CanExecute checks.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public ICommand GenerateXmlCommand { get; }
    public ICommand CreateTransmissionPackageCommand { get; }
    public ICommand OpenXmlCommand { get; }

    private async Task GenerateAsync()
    {
        IsBusy = true;
        ValidationStatus = "Generating XML…";
        try
        {
            // Quarterly forms pass SelectedQuarter; annual forms ignore it. Mapping runs with
            // ConfigureAwait(true), so the code after it resumes on the captured context.
            object payload = SelectedFormType switch
            {
                PayrollEFileFormType.Form941 => await _mapper
                    .MapForm941Async(_companyId, _company, SelectedYear, SelectedQuarter)
                    .ConfigureAwait(true),
                PayrollEFileFormType.Form940 => await _mapper
                    .MapForm940Async(_companyId, _company, SelectedYear)
                    .ConfigureAwait(true),
                PayrollEFileFormType.Nc5 => await _mapper
                    .MapNc5Async(_companyId, _company, SelectedYear, SelectedQuarter)
                    .ConfigureAwait(true),
                PayrollEFileFormType.Nc3 => await _mapper
                    .MapNc3Async(_companyId, _company, SelectedYear)
                    .ConfigureAwait(true),
                _ => throw new InvalidOperationException("Unsupported e-file form type."),
            };

            // Picks the schema from the form type read here, after the mapping await, so the
            // payload and schema come from the same selection as long as it has not changed during
            // that await.
            var schemaPath = EFileXmlGenerator.ResolveSchemaPath(SelectedFormType);
            // Serialization and validation run on the thread pool; resuming on the captured
            // context lets the collection and property updates below happen there.
            EFileXmlGenerationResult result = await Task
                .Run(() => _xmlGenerator.SerializeAndValidate(payload, schemaPath))
                .ConfigureAwait(true);

            var outputDir = EFileOutputPaths.GetDefaultEFileDirectory(_company.Name, SelectedYear);
            // Creates the per-company, per-year folder if it is missing; CreateDirectory does
            // nothing when it already exists.
            Directory.CreateDirectory(outputDir);
            var outputFile = Path.Combine(outputDir, BuildOutputFileName());
            await _eFileService.SaveXmlToDiskAsync(result.Xml, outputFile).ConfigureAwait(true);

            // The file is saved and published even when schema validation fails; only the status
            // text and the error list show the difference.
            OutputPath = outputFile;
            ValidationErrors.Clear();
            foreach (var error in result.ValidationErrors)
            {
                ValidationErrors.Add(error);
            }

            ValidationStatus = result.IsValid
                ? "Valid XML generated."
                : "Generated with schema validation errors.";
        }
        catch (Exception ex)
        {
            ValidationStatus = "Generation failed.";
            // Replaces any earlier errors with the exception message alone; OutputPath still holds
            // the previous successful file.
            ValidationErrors.Clear();
            ValidationErrors.Add(ex.Message);
            await UiDialogHelper.ShowInfoAsync("E-File XML Generation", "Failed to generate e-file XML: " + ex.Message).ConfigureAwait(true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Quarterly forms put the quarter in the name, so Form941 for year Y, quarter 2 becomes
    /// Form941_Y_Q2.xml; annual forms get one name per form and year.
    /// </summary>
    private string BuildOutputFileName()
    {
        return SelectedFormType switch
        {
            PayrollEFileFormType.Form941 => $"Form941_{SelectedYear}_Q{SelectedQuarter}.xml",
            PayrollEFileFormType.Form940 => $"Form940_{SelectedYear}.xml",
            PayrollEFileFormType.Nc5 => $"NC5_{SelectedYear}_Q{SelectedQuarter}.xml",
            PayrollEFileFormType.Nc3 => $"NC3_{SelectedYear}.xml",
            _ => $"EFile_{SelectedYear}.xml",
        };
    }

    private void OpenXml()
    {
        // Before the first generation OutputPath is empty, File.Exists returns false, and the
        // method does nothing.
        if (!File.Exists(OutputPath))
        {
            return;
        }

        try
        {
            // With UseShellExecute, the file opens in whatever application the shell associates
            // with .xml.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = OutputPath,
                UseShellExecute = true,
            });
        }
        catch (Exception ex)
        {
            UiDialogHelper.ShowInfoAsync("E-File XML", "Unable to open XML file: " + ex.Message);
        }
    }

    private async Task CreateTransmissionPackageAsync()
    {
        // This guard returns before IsBusy is set, so the commands stay enabled after the dialog.
        if (_packagingService == null)
        {
            await UiDialogHelper.ShowInfoAsync("E-File Packaging", "Packaging service is not initialized. Restart the app and try again.").ConfigureAwait(true);
            return;
        }

        IsBusy = true;
        ValidationStatus = "Creating transmission package…";
        try
        {
            // The packaging call runs on the thread pool with its inner await not returning to the
            // UI context; the outer await resumes on the captured context for the status update.
            // The filing type is always Original, and SelectedQuarter is passed even for annual
            // forms.
            var package = await Task.Run(async () => await _packagingService.CreateTransmissionPackageAsync(
                _companyId,
                _company,
                SelectedFormType,
                SelectedYear,
                SelectedQuarter,
                EFileFilingType.Original).ConfigureAwait(false)).ConfigureAwait(true);

            ValidationStatus = "Transmission package created: " + package.SerializedPackagePath;
            // Returns control to the caller once, so navigation runs in a later continuation after
            // the status text is set.
            await Task.Yield();
            // Navigation happens only on success; a failure is reported by the catch below and the
            // user stays on this view.
            _navigateToOutbox?.Invoke();
        }
        catch (Exception ex)
        {
            ValidationStatus = "Packaging failed.";
            await UiDialogHelper.ShowInfoAsync("E-File Packaging", "Failed to create transmission package: " + ex.Message).ConfigureAwait(true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// The command parameter is ignored; availability depends only on IsBusy.
    /// </summary>
    private bool CanGenerateXml(object parameter)
    {
        return !IsBusy;
    }

    private bool CanCreateTransmissionPackage(object parameter)
    {
        return !IsBusy;
    }

    private bool CanOpenXml()
    {
        return !IsBusy && File.Exists(OutputPath);
    }
}
