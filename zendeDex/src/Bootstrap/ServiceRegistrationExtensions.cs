/*
 * Registers the app's services as singletons. Once a provider exists, it copies UI services into
 * static locators and runs startup. AddPayrollCoreServices must run on the collection before the
 * provider is built, and the other two public methods take that built provider.
 * InitializeAppServicesAsync loads settings, applies the theme, font scale and culture, fills
 * static App properties, refreshes the workspace subscription and hooks device heartbeat events.
 * It then starts two unawaited background tasks, one for tax table sync and one for daily
 * reminders. The new-device handler reads UiServiceLocator.Dialog, so WireUiServiceLocator has to
 * run before that event can fire.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zendeDex.Database;
using zendeDex.Services;
using zendeDex.Services.Compliance;
using zendeDex.Services.Diagnostics;
using zendeDex.Services.Localization;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;
using zendeDex.Services.TimeTracking;
using zendeDex.Services.Ui;

namespace zendeDex.Bootstrap;

public static class ServiceRegistrationExtensions
{
    /// <summary>
    /// Each registration is a singleton, so a service is built once per provider, on first request,
    /// and then shared. The same collection is returned for chaining.
    /// </summary>
    public static IServiceCollection AddPayrollCoreServices(this IServiceCollection services)
    {
        services.AddSingleton<IDialogService, MauiDialogService>();
        services.AddSingleton<IFilePickerService, MauiFilePickerService>();
        services.AddSingleton<ISecurityScopedFolderService, SecurityScopedFolderService>();
        services.AddSingleton<IPrintService, MauiPrintService>();
        services.AddSingleton<IAppLifecycleService, MauiAppLifecycleService>();
        services.AddSingleton<IPdfExportService, PdfExportService>();
        // The lambda runs on first resolve, not here. The out value from Initialize is discarded
        // and only the returned factory is kept.
        services.AddSingleton<AppDbContextFactory>(_ =>
        {
            return AppDatabaseBootstrap.Initialize(out var _);
        });
        // Maps the interface to the already registered AppDbContextFactory instance, so both
        // lookups share one object and Initialize runs once per provider.
        services.AddSingleton<IDbContextFactory<AppDbContext>>(sp => sp.GetRequiredService<AppDbContextFactory>());
        services.AddSingleton<ISettingsService, SettingsService>();
        services.AddSingleton<OnboardingStateService>();
        services.AddSingleton<IOnboardingApiService, OnboardingApiService>();
        services.AddSingleton<DeviceIdentityService>();
        services.AddSingleton<DeviceHeartbeatService>();
        services.AddSingleton<SubscriptionService>();
        services.AddSingleton<FeatureGateService>();
        services.AddSingleton<Localizer>();
        services.AddSingleton<ILocalizationService, LocalizationService>();
        services.AddSingleton<IUiFontScaleService, UiFontScaleService>();
        services.AddSingleton<ICompanyDbContextFactory, CompanyDbContextFactory>();
        services.AddSingleton<ICompanyService, CompanyService>();
        services.AddSingleton<IEmployeeService, EmployeeService>();
        services.AddSingleton<ITaxBundleService, TaxBundleService>();
        services.AddSingleton<ITaxSyncService, TaxSyncService>();
        services.AddSingleton<ITaxTableReader, TaxTableReader>();
        services.AddSingleton<IFormFieldMapService, FormFieldMapService>();
        services.AddSingleton<IFormOverlayService, FormOverlayService>();
        services.AddSingleton<IPaycheckService, PaycheckService>();
        services.AddSingleton<IYtdCalculator, YtdCalculator>();
        services.AddSingleton<IOvertimeCalculationService, OvertimeCalculationService>();
        services.AddSingleton<ITimeTrackingService, TimeTrackingService>();
        services.AddSingleton<ITimesheetService, TimesheetService>();
        services.AddSingleton<zendeDex.Services.Payroll.SalonManagement.ISalonManagementPayrollImportService, zendeDex.Services.Payroll.SalonManagement.SalonManagementPayrollImportService>();
        services.AddSingleton<IPayrollCalculator, PayrollCalculator>();

        return services;
    }

    /// <summary>
    /// Copies five services into static UiServiceLocator properties. GetRequiredService throws if a
    /// service is unregistered, and any properties assigned before that throw stay set.
    /// </summary>
    public static void WireUiServiceLocator(IServiceProvider services)
    {
        UiServiceLocator.Dialog = services.GetRequiredService<IDialogService>();
        UiServiceLocator.FilePicker = services.GetRequiredService<IFilePickerService>();
        UiServiceLocator.SecurityScopedFolders = services.GetRequiredService<ISecurityScopedFolderService>();
        UiServiceLocator.Print = services.GetRequiredService<IPrintService>();
        UiServiceLocator.Lifecycle = services.GetRequiredService<IAppLifecycleService>();
    }

    public static async Task InitializeAppServicesAsync(IServiceProvider services)
    {
        // Settings load first because the theme comes from the returned snapshot. With
        // ConfigureAwait(false), the later steps may continue off the calling thread.
        var settingsSnapshot = await services.GetRequiredService<ISettingsService>().LoadAsync().ConfigureAwait(false);
        ThemeApplier.Apply(settingsSnapshot.Theme);
        await services.GetRequiredService<IUiFontScaleService>().ApplyPersistedScaleAsync().ConfigureAwait(false);
        await services.GetRequiredService<ILocalizationService>().ApplyPersistedCultureAsync().ConfigureAwait(false);

        var onboardingState = services.GetRequiredService<OnboardingStateService>();
        App.FeatureGate = services.GetRequiredService<FeatureGateService>();
        // This object is built by hand around the onboarding state singleton rather than resolved
        // from the provider, and it is refreshed before App.Services is set.
        App.WorkspaceSubscription = new WorkspaceSubscriptionAccess(onboardingState);
        await App.WorkspaceSubscription.RefreshAsync().ConfigureAwait(false);
        App.DeviceHeartbeat = services.GetRequiredService<DeviceHeartbeatService>();
        App.Services = services;
        // Runs after App.DeviceHeartbeat is assigned, and attaches to that same singleton
        // instance.
        RegisterDeviceHeartbeatHandlers(services);
        AppServiceStaticsBootstrap.Wire(services);

        // This task is not awaited, so the method returns before the sync finishes. The catch logs
        // failures to CrashLog, since an exception in a discarded task would otherwise go
        // unobserved.
        _ = Task.Run(async () =>
        {
            try
            {
                await TaxTableBootstrap.EnsureBundledTaxTablesAsync(services.GetRequiredService<ITaxSyncService>())
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                CrashLog.Write("TaxTableBootstrap", ex);
            }
        });

        // The day's deadline alerts are saved, then the reminders that are due go out.
        _ = Task.Run(async () =>
        {
            try
            {
                // ActivatorUtilities builds the scheduler from constructor arguments supplied by
                // the provider, without the scheduler being registered. A throw here skips the
                // dispatch, because both calls share one try block.
                await ActivatorUtilities.CreateInstance<Services.Scheduler.DailyReminderScheduler>(services).RunIfDueAsync(DateTime.Today).ConfigureAwait(false);
                await App.LiabilityReminderDispatcher!.DispatchAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                CrashLog.Write("DailyReminders", ex);
            }
        });
    }

    /// <summary>
    /// Attaches two handlers. One handles the device going inactive; the other handles new devices
    /// by showing a confirmation that may open device management.
    /// </summary>
    private static void RegisterDeviceHeartbeatHandlers(IServiceProvider services)
    {
        var heartbeat = services.GetRequiredService<DeviceHeartbeatService>();
        // Starts HandleAsync and discards its task, so the event raiser does not wait for it.
        heartbeat.DeviceNoLongerActive += (_, _) => _ = RemoteSessionEndedHandler.HandleAsync(heartbeat);
        heartbeat.NewDevicesDetected += (_, e) =>
        {
            // The work is queued to the main thread, so the dialog and navigation run there
            // whatever thread raised the event.
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    string body;
                    // For one device, the name is MachineName, or DeviceId when MachineName is
                    // blank. The first-seen time is shown in local short date-time form, or as the
                    // unknown text when it is null. For example, MachineName "  " with DeviceId
                    // "abc" gives the name "abc".
                    if (e.NewDevices.Count == 1)
                    {
                        var d = e.NewDevices[0];
                        var name = string.IsNullOrWhiteSpace(d.MachineName) ? d.DeviceId : d.MachineName;
                        var firstSeen = d.FirstSeenUtc?.ToLocalTime().ToString("g") ?? Resources.Strings.AppResources.BackupRestore_ValueUnknown;
                        body = string.Format(Resources.Strings.AppResources.NewDevice_AlertBodyFormat, name, firstSeen);
                    }
                    else
                    {
                        // For several devices, the same name fallback applies and the names are
                        // joined, so two devices A and B give a count of 2 and "A, B".
                        var names = string.Join(", ", e.NewDevices.Select(d =>
                            string.IsNullOrWhiteSpace(d.MachineName) ? d.DeviceId : d.MachineName));
                        body = string.Format(Resources.Strings.AppResources.NewDevice_MultipleBodyFormat, e.NewDevices.Count, names);
                    }

                    var dialog = UiServiceLocator.Dialog;
                    // ConfigureAwait(true) keeps the continuation on the main thread, where
                    // navigation happens.
                    var accept = await dialog.ShowConfirmAsync(
                        Resources.Strings.AppResources.NewDevice_AlertTitle,
                        body,
                        "Yes",
                        "No").ConfigureAwait(true);
                    // Declining, or having no navigation service yet, ends the handler without
                    // navigating.
                    if (!accept || App.Navigation == null)
                    {
                        return;
                    }

                    App.Navigation.NavigateTo<zendeDex.ViewModels.Settings.ManageDevicesViewModel>(null);
                }
                catch
                {
                    // Non-critical UX; never crash shell heartbeat callbacks.
                }
            });
        };
    }
}

public static class TaxTableBootstrap
{
    /// <summary>
    /// Syncs bundled federal and state tax tables for last year, this year and next year, only
    /// where HasBundledTaxDataFile reports a file. Each sync is caught and logged under a key
    /// naming the jurisdiction and year, so one failure does not stop the rest.
    /// </summary>
    public static async Task EnsureBundledTaxTablesAsync(ITaxSyncService taxSync, CancellationToken cancellationToken = default)
    {
        // The three years always differ, so the set holds three items. OrderBy yields Y-1, Y, Y+1
        // for the current year Y.
        var years = new HashSet<int> { DateTime.Today.Year, DateTime.Today.Year - 1, DateTime.Today.Year + 1 };
        foreach (var year in years.OrderBy(y => y))
        {
            if (taxSync.HasBundledTaxDataFile("FEDERAL", year))
            {
                try
                {
                    await taxSync.SyncFederalAsync(year, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    CrashLog.Write($"TaxTableBootstrap.SyncFederal.{year}", ex);
                }
            }

            foreach (var code in StateComplianceCatalog.PayrollWithholdingStateCodes)
            {
                if (!taxSync.HasBundledTaxDataFile(code, year))
                {
                    continue;
                }

                try
                {
                    await taxSync.SyncStateAsync(code, year, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    CrashLog.Write($"TaxTableBootstrap.SyncState.{code}.{year}", ex);
                }
            }
        }
    }
}
