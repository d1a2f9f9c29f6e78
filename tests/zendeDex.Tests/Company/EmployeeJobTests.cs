using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.DirectDeposit;
using zendeDex.Models.Portal;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.DirectDeposit;
using zendeDex.Services.Portal;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.EmployeeScreens;
using zendeDex.ViewModels.Employees;

namespace zendeDex.Tests.Company;

/// <summary>Manage employees: the employee card and the roster, through their view models.</summary>
[Collection("Home")]
public class EmployeeJobTests : TempHome, IDisposable
{
    /// <summary>
    /// Records each navigation call in order. RunIds keeps the ids handed to the selected-run
    /// overload.
    /// </summary>
    private sealed class RecordingShell : ICompanyShellNavigation
    {
        public List<string> Calls { get; } = new();
        public IReadOnlyCollection<Guid>? RunIds { get; private set; }
        public void ShowHome() => Calls.Add("Home");
        public void OpenSetupGuide() => Calls.Add("Guide");
        public void ShowEmployeeList() => Calls.Add("List");
        public void ShowAddEmployee(Guid? employeeId) => Calls.Add($"Card:{employeeId}");
        public void ShowPayrollSchedule() => Calls.Add("Schedule");
        public void ShowPayrollCalendar() => Calls.Add("Calendar");
        public void ShowPayrollLiabilities() => Calls.Add("Liabilities");
        public void ShowRunPayroll() => Calls.Add("Run");
        public void ShowRunPayroll(DateTime payPeriodStart, DateTime payPeriodEnd, DateTime payDate) => Calls.Add("Run");
        public void ShowRunPayroll(IReadOnlyCollection<Guid> employeeIds) { RunIds = employeeIds; Calls.Add("RunSelected"); }
        public void ShowRunPayroll(Employee employee) => Calls.Add("Run");
        public void ShowPaycheckHistory(Guid employeeId) => Calls.Add($"Paychecks:{employeeId}");
    }

    /// <summary>
    /// Records alert messages for failure output. Every confirm answers yes, so archive and delete
    /// go ahead without a prompt.
    /// </summary>
    private sealed class Dialogs : IDialogService
    {
        public List<string> Alerts { get; } = new();
        public Task ShowAlertAsync(string title, string message, string cancel = "OK") { Alerts.Add(message); return Task.CompletedTask; }
        public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel") => Task.FromResult(true);
    }

    /// <summary>The open-file dialog: answers with the file the test prepared.</summary>
    private sealed class Picker : IFilePickerService
    {
        /// <summary>
        /// The path the next open-file request returns. A null answer acts as a cancelled pick.
        /// </summary>
        public string? Next { get; set; }
        public Task<string?> PickOpenFileAsync(string title, IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes) => Task.FromResult(Next);
        public Task<string?> PickSaveFileAsync(string title, string suggestedFileName, IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes, string? initialDirectory = null) => Task.FromResult<string?>(null);
        public Task<FolderPickResult?> PickFolderAsync(string title, string? initialDirectory = null) => Task.FromResult<FolderPickResult?>(null);
    }

    /// <summary>
    /// Read before the constructor installs the test doubles, so Dispose can put these back.
    /// </summary>
    private readonly IDialogService _previousDialog = UiServiceLocator.Dialog;
    private readonly IFilePickerService _previousPicker = UiServiceLocator.FilePicker;
    private readonly Dialogs _dialogs = new();
    private readonly Picker _picker = new();
    private readonly CompanyDbContextFactory _companyDbs = new();
    private readonly EmployeeService _employees;
    private readonly RecordingShell _shell = new();

    /// <summary>Every thread counts as the main thread, as on a screen where commands run on it.</summary>
    static EmployeeJobTests() => InlineMainThread.Use();

    public EmployeeJobTests()
    {
        UiServiceLocator.Dialog = _dialogs;
        UiServiceLocator.FilePicker = _picker;
        // A single employee service over the shared company database factory. Cards, prenotes and
        // assertions all read the same data.
        _employees = new EmployeeService(_companyDbs);
    }

    void IDisposable.Dispose()
    {
        UiServiceLocator.Dialog = _previousDialog;
        UiServiceLocator.FilePicker = _previousPicker;
    }

    private async Task Until(Func<bool> done, Func<string> state)
    {
        // Polls every 25 ms for up to 600 tries, about 15 seconds. The assert checks once more,
        // and on failure reports the state plus any alerts.
        for (var i = 0; i < 600 && !done(); i++)
            await Task.Delay(25);
        Assert.True(done(), state() + string.Join("|", _dialogs.Alerts));
    }

    private EmployeeCardViewModel OpenCard(Guid companyId, Guid? employeeId, CompanyService companies) =>
        new(companyId, employeeId, _employees, new PrenoteService(_companyDbs, _employees), new PortalManagementService(_companyDbs),
            companies, new YtdCalculator(_companyDbs), new zendeDex.Services.Payroll.WorkersCompService(_companyDbs), _picker, _shell);

    [Fact]
    public async Task An_employee_added_and_edited_on_the_card_keeps_w4_state_setup_direct_deposit_prenote_and_archive()
    {
        var companies = new CompanyService(TestDatabases.CreateAppFactory());
        var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Lotus Salon", EIN = "12-3456789", State = "NC" });
        var card = OpenCard(company.Id, null, companies);
        // A new card fills the work state from the company's state once it loads, so the test
        // waits for that before saving.
        await Until(() => card.WorkState == "NC", () => card.WorkState);
        Assert.True(card.IsNewEmployee);

        card.SaveCommand.Execute(null);
        // An empty card is refused before anything is written.
        await Until(() => card.StatusMessage == AppResources.EmployeeCard_StatusFirstLastNameRequired, () => card.StatusMessage);

        var e = card.Employee;
        (e.FirstName, e.LastName, e.Ssn, e.Dob, e.HireDate, e.PayRate, e.StoreAssignment) =
            ("Ana", "Souza", "123-45-6789", new DateTime(1990, 4, 2), new DateTime(2024, 1, 8), 20m, "Main");
        // A Maryland address turns on the local jurisdiction field, labelled for MD.
        card.AddressState = "MD";
        Assert.True(card.ShowLocalJurisdiction);
        Assert.Equal(AppResources.EmployeeCard_MdLocalJurisdiction, card.LocalJurisdictionLabel);
        e.LocalTaxJurisdictionCode = "BALT";
        // Index 1 is the filing status that reads back as "Married Filing Jointly" below.
        card.SelectedFilingStatusIndex = 1;
        card.TaxSetup.StateTaxStatus = "Married Filing Jointly";
        card.TaxSetup.StateWithholdingAllowances = 2;

        // No W-4 on file yet: saved, but not ready for payroll.
        card.SaveCommand.Execute(null);
        await Until(() => card.StatusMessage == AppResources.EmployeeCard_StatusSavedNotEligible, () => card.StatusMessage);
        Assert.False(card.IsNewEmployee);
        card.W4OnFile = true;
        card.SaveCommand.Execute(null);
        await Until(() => card.StatusMessage == AppResources.EmployeeCard_StatusSavedEligible, () => card.StatusMessage);

        var id = card.Employee.Id;
        var setup = (await _employees.GetTaxSetupAsync(company.Id, id))!;
        // The federal W-4 version defaults to 2020OrLater until a different one is chosen.
        Assert.Equal(("Married Filing Jointly", "2020OrLater", true, "Married Filing Jointly", 2m),
            (setup.FilingStatus, setup.FederalW4Version, setup.W4OnFile, setup.StateTaxStatus, setup.StateWithholdingAllowances));
        Assert.Equal(("Ana Souza", "MD", "BALT"), ((await _employees.GetByIdAsync(company.Id, id))!.FullName, card.Employee.AddressState, card.Employee.LocalTaxJurisdictionCode));

        // A 2019 W-4 with allowances, and a raise.
        card.SelectedW4VersionIndex = 1;
        Assert.True(card.IsLegacyW4);
        card.TaxSetup.FederalWithholdingAllowances = 3;
        card.Employee.PayRate = 22m;
        card.SaveCommand.Execute(null);
        // The raise is logged as a pay-rate change, so its audit entry shows that this save went
        // through.
        await Until(() => card.AuditLogs.Any(l => l.Action == AppResources.EmployeeCard_AuditActionPayRateChanged), () => card.StatusMessage);
        Assert.Equal(("2019OrEarlier", 3m), ((await _employees.GetTaxSetupAsync(company.Id, id))!.FederalW4Version, (await _employees.GetTaxSetupAsync(company.Id, id))!.FederalWithholdingAllowances));
        Assert.Contains(card.AuditLogs, l => l.Action == "EmployeeCreated");
        Assert.Equal(3, card.AuditLogs.Count(l => l.Action == AppResources.EmployeeCard_AuditActionTaxSetupChanged));

        // Direct deposit: saved with its prenote pending, paid only once the prenote is approved.
        (card.NewBankName, card.NewRoutingNumber, card.NewAccountNumber) = ("First Bank", "021000021", "987654321");
        card.SaveDirectDepositCommand.Execute(null);
        await Until(() => card.DirectDepositAccounts.Count == 1, () => card.StatusMessage);
        var account = card.DirectDepositAccounts[0];
        // The account number reads back as entered. A single account takes the remainder, and its
        // prenote starts pending.
        Assert.Equal((PrenoteStatus.Pending, "987654321", DepositAllocationType.Remainder), (account.PrenoteStatus, account.AccountNumberEncrypted, account.DepositType));
        // The audit details show only the last four digits of the account.
        Assert.Contains(card.AuditLogs, l => l.Action == "PrenoteCreated" && l.Details.Contains("****4321"));
        card.SelectedDirectDepositAccount = account;
        card.MarkPrenoteApprovedCommand.Execute(null);
        await Until(() => card.StatusMessage == AppResources.EmployeeCard_StatusPrenoteApproved, () => card.StatusMessage);
        Assert.Equal(PrenoteStatus.Approved, (await _employees.GetDirectDepositAccountsAsync(company.Id, id)).Single().PrenoteStatus);

        // Contact, note, document and avatar.
        (card.NewContactName, card.NewContactPhone, card.NewContactRelationship) = ("Bao Souza", "555-0100", "Spouse");
        card.AddContactCommand.Execute(null);
        await Until(() => card.EmergencyContacts.Count == 1, () => card.StatusMessage);
        card.NewNoteText = "Great with clients.";
        card.AddPerformanceNoteCommand.Execute(null);
        await Until(() => card.PerformanceNotes.Count == 1, () => card.StatusMessage);
        // The file must exist before the command runs, because the upload copies it to a path of
        // its own.
        _picker.Next = Path.Combine(Home, "w4.pdf");
        File.WriteAllText(_picker.Next, "%PDF-1.4");
        card.UploadDocumentCommand.Execute(null);
        await Until(() => card.Documents.Count == 1, () => card.StatusMessage);
        Assert.True(File.Exists(card.Documents[0].FilePath));
        _picker.Next = Path.Combine(Home, "ana.png");
        // The bytes are arbitrary. The test only checks that an avatar is now present.
        File.WriteAllBytes(_picker.Next, new byte[] { 1, 2, 3 });
        card.PickEmployeeAvatarCommand.Execute(null);
        await Until(() => card.HasAvatarImage, () => card.StatusMessage);

        // Portal access from the card: a reset hands out a new temporary password, disable locks it.
        await new PortalManagementService(_companyDbs).InviteEmployeeAsync(company.Id, id, "ana@example.com");
        // A fresh card shows everything was saved, and it picks up the portal invite made outside
        // the card.
        var reopened = OpenCard(company.Id, id, companies);
        await Until(() => reopened.ShowEmployeePortalSummary, () => reopened.StatusMessage);
        Assert.Equal(("2019OrEarlier", 22m, 1, 1), (reopened.TaxSetup.FederalW4Version, reopened.Employee.PayRate, reopened.DirectDepositAccounts.Count, reopened.EmergencyContacts.Count));
        reopened.ResetPortalAccessCommand.Execute(null);
        // A reset reports the new temporary password in the status message.
        await Until(() => reopened.StatusMessage.Contains("Temp!"), () => reopened.StatusMessage);
        reopened.DisablePortalAccessCommand.Execute(null);
        await Until(() => reopened.StatusMessage == AppResources.EmployeeCard_StatusPortalAccessDisabled, () => reopened.StatusMessage);
        Assert.Equal(PortalInviteStatus.Disabled, reopened.Employee.PortalInviteStatus);

        reopened.ArchiveCommand.Execute(null);
        await Until(() => reopened.StatusMessage == AppResources.EmployeeCard_StatusArchived, () => reopened.StatusMessage);
        var archived = (await _employees.GetByIdAsync(company.Id, id))!;
        // Archiving makes the employee inactive rather than deleting them.
        Assert.Equal((EmployeeStatus.Inactive, false), (archived.Status, archived.IsActive));
        Assert.Equal(AppResources.EmployeeCard_StatusArchived, reopened.EmployeeStatusDisplay);

        reopened.BackCommand.Execute(null);
        await Until(() => _shell.Calls.Contains("List"), () => string.Join(",", _shell.Calls));
    }

    [Fact]
    public async Task Direct_deposit_saved_and_deleted_on_the_card_sets_whether_the_run_pays_the_employee_by_deposit()
    {
        var world = await zendeDex.Tests.Payroll.PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var card = OpenCard(world.CompanyId, employee.Id, world.Companies);
        await Until(() => card.EmployeeNameDisplay == "Ana Souza", () => card.StatusMessage);
        (card.NewBankName, card.NewRoutingNumber, card.NewAccountNumber) = ("First Bank", "021000021", "987654321");
        card.SaveDirectDepositCommand.Execute(null);
        await Until(() => card.StatusMessage == AppResources.EmployeeCard_StatusDirectDepositSaved, () => card.StatusMessage);

        var run = zendeDex.Tests.Payroll.RunPayrollScreenTests.NewRun(world, new DateTime(2026, 11, 29), new DateTime(2026, 12, 12), new DateTime(2026, 12, 18));
        await Until(() => run.IsPayrollEmployeesReady && run.Employees.Count == 1, () => run.StatusMessage);
        // A saved direct deposit account makes the run pay this employee by deposit.
        Assert.True(run.Employees[0].IsDirectDeposit);

        card.SelectedDirectDepositAccount = card.DirectDepositAccounts[0];
        card.DeleteDirectDepositCommand.Execute(null);
        // Deleting the only account turns direct deposit off on the employee record.
        await Until(() => !_employees.GetByIdAsync(world.CompanyId, employee.Id).Result!.DirectDepositEnabled, () => card.StatusMessage);
    }

    [Fact]
    public async Task The_roster_filters_by_search_and_status_remembers_them_and_hands_rows_to_the_shell()
    {
        var companyId = Guid.NewGuid();
        Employee Add(string first, string last, EmployeeStatus status, string job)
        {
            var employee = new Employee { Id = Guid.NewGuid(), CompanyId = companyId, FirstName = first, LastName = last, Status = status, JobTitle = job, PayRate = 18m };
            // Added straight through the service, with no card involved.
            _employees.AddAsync(companyId, employee).GetAwaiter().GetResult();
            return employee;
        }

        var ana = Add("Ana", "Souza", EmployeeStatus.Active, "Nail tech");
        var bao = Add("Bao", "Tran", EmployeeStatus.Terminated, "Receptionist");
        var chi = Add("Chi", "Le", EmployeeStatus.Active, "Manager");
        var settings = new SettingsService();
        var list = new EmployeeListViewModel(companyId, _employees, new PaycheckService(_companyDbs), settings, _shell);
        await Until(() => list.Employees.Count == 3, () => list.Employees.Count.ToString());

        // Search also matches the job title, ignoring case: "nail" finds "Nail tech".
        list.SearchText = "nail";
        Assert.Equal(new[] { ana.Id }, list.Employees.Select(r => r.Id));
        // The search is cleared so only the status filter applies.
        list.SearchText = "";
        list.SelectedStatusFilter = "Terminated";
        Assert.Equal(new[] { bao.Id }, list.Employees.Select(r => r.Id));
        list.SelectedStatusFilter = "Active";
        Assert.Equal(new[] { ana.Id, chi.Id }, list.Employees.Select(r => r.Id));
        list.SelectedViewMode = "Table";
        Assert.True(list.IsTableView);
        // The view mode is saved to settings in the background, so the test polls for it.
        await Until(() => settings.LoadAsync().GetAwaiter().GetResult().EmployeeListViewMode == "Table", () => "not saved");
        Assert.Equal("Active", (await settings.LoadAsync()).EmployeeListStatusFilter);

        // Under the Active filter, row 1 is Chi, and the shell receives his id.
        list.OpenEmployeeCommand.Execute(list.Employees[1]);
        list.Employees[0].IsSelected = true;
        list.RunSelectedPayrollCommand.Execute(null);
        list.AddEmployeeCommand.Execute(null);
        // Add passes a null id, which formats as "Card:".
        Assert.Equal(new[] { $"Card:{chi.Id}", "RunSelected", "Card:" }, _shell.Calls);
        Assert.Equal(new[] { ana.Id }, _shell.RunIds);

        // A new roster of the same company starts from the remembered filter.
        var again = new EmployeeListViewModel(companyId, _employees, new PaycheckService(_companyDbs), settings, _shell);
        // Two rows, because the remembered Active filter hides the terminated employee.
        await Until(() => again.Employees.Count == 2, () => again.Employees.Count.ToString());
        Assert.Equal("Active", again.SelectedStatusFilter);
    }
}
