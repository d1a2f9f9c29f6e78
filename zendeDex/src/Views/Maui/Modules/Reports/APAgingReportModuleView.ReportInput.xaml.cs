using System;
using zendeDex.Services;
using zendeDex.Services.Reports;
using zendeDex.Ui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace zendeDex.Views.Maui.Modules.Reports;

public sealed class APAgingReportInput
{
    /// <summary>
    /// Defaults to the device's local date, captured when each input object is created, so a
    /// long-open screen keeps that day.
    /// </summary>
    public DateOnly AppearsOnOrBefore { get; set; } = DateOnly.FromDateTime(DateTime.Today);
}

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class APAgingReportModuleView : MacSafeContentView
{
}
