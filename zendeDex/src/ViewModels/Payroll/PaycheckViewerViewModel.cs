/*
 * Shows one paycheck as a rendered check preview, with print, PDF export and close actions. The
 * constructor wires the commands, formats the subtitle and starts loading the preview without
 * awaiting it. Print and export stay disabled until that load sets CheckPreview. Loading resolves
 * a template name from company settings, then fetches and seeds the layout and builds the preview
 * visual. Any failure during loading leaves the preview null. Print and export both pass the same
 * preview element to the PDF export service.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using zendeDex.Models;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Printing;

namespace zendeDex.ViewModels.Payroll
{
    public sealed class PaycheckViewerViewModel : ViewModelBase
    {
        private readonly Guid _companyId;
        private readonly Company _company;
        private readonly Paycheck _paycheck;
        private readonly string _payeeName;
        private readonly ICheckLayoutService _checkLayoutService;
        private readonly IPdfExportService _pdfExportService;
        private readonly Action _closeWindow;
        private System.Windows.FrameworkElement? _checkPreview;
        private string _subtitle = string.Empty;

        public PaycheckViewerViewModel(
            Guid companyId,
            Company company,
            Paycheck paycheck,
            string payeeName,
            ICheckLayoutService checkLayoutService,
            IPdfExportService pdfExportService,
            Action closeWindow)
        {
            _companyId = companyId;
            _company = company;
            _paycheck = paycheck;
            _payeeName = payeeName;
            _checkLayoutService = checkLayoutService;
            _pdfExportService = pdfExportService;
            _closeWindow = closeWindow;

            // These can-execute checks read CheckPreview, which is filled in asynchronously later,
            // so both commands start disabled.
            PrintCommand = new RelayCommand(PrintCheck, () => CheckPreview is not null);
            ExportPdfCommand = new AsyncRelayCommand(ExportPdfAsync, _ => CheckPreview is not null);
            CloseCommand = new RelayCommand(closeWindow);

            Subtitle = string.Format(
                CultureInfo.CurrentCulture,
                AppResources.PaycheckViewer_SubtitleFormat,
                payeeName,
                paycheck.PayDate);

            // The discarded task cannot fault unobserved, because the whole body of
            // LoadPreviewAsync sits inside a catch-all try.
            _ = LoadPreviewAsync();
        }

        public Paycheck Paycheck => _paycheck;

        public bool IsDirectDeposit => _paycheck.IsDirectDeposit;

        public System.Windows.FrameworkElement? CheckPreview
        {
            get => _checkPreview;
            private set => SetProperty(ref _checkPreview, value);
        }

        public string Subtitle
        {
            get => _subtitle;
            private set => SetProperty(ref _subtitle, value);
        }

        public System.Windows.Input.ICommand PrintCommand { get; }

        public System.Windows.Input.ICommand ExportPdfCommand { get; }

        public System.Windows.Input.ICommand CloseCommand { get; }

        private async Task LoadPreviewAsync()
        {
            try
            {
                // An empty or whitespace template name falls back to "StandardThreeCheck", and the
                // three-up preprint flag helps pick the stored template name.
                var layoutName = PaycheckCheckPreviewRenderer.ResolveLayoutStorageTemplateName(
                    string.IsNullOrWhiteSpace(_company.CheckTemplateName) ? "StandardThreeCheck" : _company.CheckTemplateName,
                    _company.CheckThreeUpPreprintLayout);
                var layout = await _checkLayoutService.GetLayoutAsync(_companyId, layoutName, null);
                // The fetched layout is seeded before the preview is built from it.
                await _checkLayoutService.EnsureLayoutSeededAsync(_companyId, layout);

                CheckPreview = PaycheckCheckPreviewRenderer.Build(
                    _checkLayoutService,
                    _company,
                    _paycheck,
                    _payeeName,
                    layout);

                // Can-execute depends on CheckPreview rather than on a command property, so WPF
                // must be told to requery for the buttons to enable.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
            catch
            {
                // A failure in resolving, fetching, seeding or building ends with no preview,
                // which keeps print and export disabled.
                CheckPreview = null;
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        private void PrintCheck()
        {
            // This repeats the can-execute check in case the method runs while no preview exists.
            if (CheckPreview is null)
                return;

            // The job title uses the current culture's short date pattern "d".
            _pdfExportService.PrintReport(CheckPreview, $"Paycheck - {_payeeName} - {_paycheck.PayDate:d}");
        }

        private async Task ExportPdfAsync()
        {
            if (CheckPreview is null)
                return;

            // Spaces in the payee name become underscores and the date becomes eight digits, so
            // payee "A B" yields "Paycheck_A_B_" followed by the digits and ".pdf".
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "PDF files (*.pdf)|*.pdf",
                FileName = $"Paycheck_{_payeeName.Replace(' ', '_')}_{_paycheck.PayDate:yyyyMMdd}.pdf"
            };
            // ShowDialog returns a nullable bool, and both false and null (cancel or close) stop
            // the export.
            if (dialog.ShowDialog() != true)
                return;

            await _pdfExportService.ExportReportAsync(CheckPreview, dialog.FileName);
        }
    }
}
