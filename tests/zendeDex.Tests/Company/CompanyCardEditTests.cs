using Microsoft.Extensions.DependencyInjection;
using zendeDex.Bootstrap;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Subscription;
using zendeDex.Services.Ui;
using zendeDex.ViewModels;
using zendeDex.ViewModels.CompanyProfiles;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Company;

/// <summary>The company card opened for an existing company, as the list's edit opens it: record lock, archive, delete.</summary>
[Collection("Home")]
public class CompanyCardEditTests : TempHome
{
    /// <summary>
    /// Accepts every confirmation, so archive and delete go ahead without a prompt.
    /// </summary>
    private sealed class Yes : IDialogService
    {
        public Task ShowAlertAsync(string title, string message, string cancel = "OK") => Task.CompletedTask;
        public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel") => Task.FromResult(true);
    }

    /// <summary>
    /// Commands run inline on the calling thread, as in AccountJobTests.
    /// </summary>
    static CompanyCardEditTests() => InlineMainThread.Use();

    [Fact]
    public async Task The_card_holds_the_record_lock_archives_then_deletes_the_company_and_lets_the_lock_go()
    {
        var previous = UiServiceLocator.Dialog;
        UiServiceLocator.Dialog = new Yes();
        // Uses the app's own service registrations, so the card runs with the same wiring as the
        // program.
        using var services = new ServiceCollection().AddPayrollCoreServices().AddPayrollNavigationServices().BuildServiceProvider();
        // Hooks the app's static entry points, such as App.LockService, to this provider before
        // the card reads them.
        AppServiceStaticsBootstrap.Wire(services);
        App.FeatureGate = services.GetRequiredService<FeatureGateService>();
        try
        {
            var navigation = services.GetRequiredService<NavigationService>();
            var main = services.GetRequiredService<MainWindowViewModel>();
            // After AttachMain, NavigateTo sets main.CurrentViewModel, which the test reads back.
            navigation.AttachMain(main);
            var companies = services.GetRequiredService<ICompanyService>();
            var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Lotus Salon", EIN = "12-3456789", IsActive = true });

            navigation.NavigateTo<CompanyCardViewModel>(company.Id);
            var card = Assert.IsType<CompanyCardViewModel>(main.CurrentViewModel);
            // The card holds the lock under the company id in "N" form: any other key is refused
            // while that key may still edit.
            await Until(() => !App.LockService.CanEdit(company.Id, "CompanyCard", Guid.NewGuid().ToString("N"))
                && App.LockService.CanEdit(company.Id, "CompanyCard", company.Id.ToString("N")), () => card.StatusMessage);
            Assert.False(card.IsReadOnlyLockMode);

            card.ArchiveCommand.Execute(null);
            await Until(() => card.StatusMessage == AppResources.CompanyCard_StatusArchived, () => card.StatusMessage);
            Assert.False((await companies.GetByIdAsync(company.Id))!.IsActive);
            Assert.Contains(AppResources.CompanyCard_AuditActionCompanyArchived, (await companies.GetAuditLogsAsync(company.Id)).Select(l => l.Action));

            card.DeleteCompanyCommand.Execute(null);
            await Until(() => main.CurrentViewModel is CompanyListViewModel, () => card.StatusMessage);
            Assert.Null(await companies.GetByIdAsync(company.Id));
            // After deletion even the card's own key can no longer edit the record.
            Assert.False(App.LockService.CanEdit(company.Id, "CompanyCard", company.Id.ToString("N")));
        }
        finally
        {
            UiServiceLocator.Dialog = previous;
            App.FeatureGate = null!;
        }
    }

    /// <summary>
    /// Returns a fixed path for open and nothing for save or folder picks.
    /// </summary>
    private sealed class Picks(string? path) : IFilePickerService
    {
        public Task<string?> PickOpenFileAsync(string title, IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes) => Task.FromResult(path);
        public Task<string?> PickSaveFileAsync(string title, string suggestedFileName, IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes, string? initialDirectory = null) => Task.FromResult<string?>(null);
        public Task<FolderPickResult?> PickFolderAsync(string title, string? initialDirectory = null) => Task.FromResult<FolderPickResult?>(null);
    }

    [Fact]
    public async Task The_card_sets_and_clears_the_avatar_reveals_the_data_file_and_backups_folder_and_opens_the_backup_center()
    {
        // These are process-wide, so they are saved here and restored in finally.
        var (previousDialog, previousPicker, previousServices, previousPath) = (UiServiceLocator.Dialog, UiServiceLocator.FilePicker, App.Services, Environment.GetEnvironmentVariable("PATH"));
        var services = zendeDex.Tests.Backup.ProgramWindow.Start();
        App.Services = services;
        // The Mac's "open" (Finder reveal), here a script that notes what it was asked to show.
        var bin = Directory.CreateDirectory(Path.Combine(Home, "bin")).FullName;
        var opened = Path.Combine(Home, "opened.txt");
        // Each call appends its arguments as one line, so the file ends with one line per reveal.
        File.WriteAllText(Path.Combine(bin, "open"), $"#!/bin/sh\necho \"$@\" >> '{opened}'\n");
        File.SetUnixFileMode(Path.Combine(bin, "open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // Prepended so this "open" is found before the system one.
        Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + previousPath);
        try
        {
            UiServiceLocator.Dialog = new Yes();
            var navigation = services.GetRequiredService<NavigationService>();
            var main = services.GetRequiredService<MainWindowViewModel>();
            navigation.AttachMain(main);
            var companies = services.GetRequiredService<ICompanyService>();
            var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Lotus Salon", EIN = "12-3456789", IsActive = true });
            // Opening and disposing a company context first, so the company data file exists
            // before it is revealed.
            await using (new zendeDex.Database.CompanyDbContextFactory().CreateDbContext(company.Id)) { }
            var photo = Path.Combine(Home, "logo.png");
            // A few bytes are enough, since the copy is compared byte for byte.
            File.WriteAllBytes(photo, [0x89, 0x50, 0x4E, 0x47]);
            navigation.NavigateTo<CompanyCardViewModel>(company.Id);
            var card = Assert.IsType<CompanyCardViewModel>(main.CurrentViewModel);
            await Until(() => card.Company.Id == company.Id && !App.LockService.CanEdit(company.Id, "CompanyCard", Guid.NewGuid().ToString("N")), () => card.StatusMessage);

            UiServiceLocator.FilePicker = new Picks(photo);
            card.PickCompanyAvatarCommand.Execute(null);
            // Polls the stored record rather than the view model, because the save finishes after
            // the command returns.
            await Until(() => (companies.GetByIdAsync(company.Id).Result!.AvatarImagePath ?? "").EndsWith("avatar.png"), () => card.StatusMessage);
            var avatar = card.Company.AvatarImagePath!;
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(avatar));
            UiServiceLocator.FilePicker = new Picks(null);
            // A cancelled pick (null path) leaves the avatar as it was. Clearing then drops the
            // stored path and deletes the copied file.
            card.PickCompanyAvatarCommand.Execute(null);
            card.ClearCompanyAvatarCommand.Execute(null);
            await Until(() => companies.GetByIdAsync(company.Id).Result!.AvatarImagePath is null, () => card.StatusMessage);
            Assert.False(File.Exists(avatar));

            card.OpenCompanyDataFileCommand.Execute(null);
            Assert.Equal(AppResources.CompanyCard_StatusOpenedCompanyDataFileLocation, card.StatusMessage);
            card.OpenCompanyBackupsFolderCommand.Execute(null);
            Assert.Equal(AppResources.CompanyCard_StatusOpenedCompanyBackupsFolder, card.StatusMessage);
            await Until(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 2, () => "nothing revealed");
            // The two reveals run as separate processes, so their lines may come in either order.
            var lines = File.ReadAllLines(opened);
            // The data file is revealed with "-R", which selects it, while the backups folder is
            // opened as a plain path.
            Assert.Contains("-R " + zendeDex.Database.DatabasePathHelper.GetCompanyDatabaseFilePath(company.Id), lines);
            var folder = Assert.Single(lines, line => !line.StartsWith("-R "));
            Assert.True(Directory.Exists(folder) && folder.Contains(company.Id.ToString("N")), folder);

            card.OpenBackupCenterCommand.Execute(null);
            var hub = await zendeDex.Tests.Backup.ProgramWindow.ModalAsync<zendeDex.ViewModels.Backup.BackupRestoreHubViewModel>();
            // The backup center opens on the backup tab, at index 0.
            Assert.Equal((true, 0), (hub.ShowBackupTab, hub.SelectedTabIndex));
            Assert.Equal(AppResources.CompanyCard_StatusOpenedBackupCenter, card.StatusMessage);
        }
        finally
        {
            (UiServiceLocator.Dialog, UiServiceLocator.FilePicker, App.Services) = (previousDialog, previousPicker, previousServices);
            Environment.SetEnvironmentVariable("PATH", previousPath);
            zendeDex.Tests.Backup.ProgramWindow.Stop();
            services.Dispose();
        }
    }
}
