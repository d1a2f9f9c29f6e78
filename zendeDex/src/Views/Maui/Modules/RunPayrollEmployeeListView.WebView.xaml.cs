/*
 * Hosts a Blazor web view that lists the employees of the shared payroll-run workbook and pushes
 * their rows to it as JSON. When the handler attaches, the web view is resolved and pointed at the
 * list-view page; success marks the view ready and triggers an initial send. Later changes to the
 * sheet's rows are posted to the main thread and re-sent only when the row count or the ordered
 * employee IDs differ from the last send. Sending runs on a background task under a lock: it reads
 * the temporary payroll table, adds rows not already stored, saves, re-reads the table and formats
 * both for the web view.
 */
using zendeDex.Services.Payroll;
using zendeDex.ViewModels.Employees;
using zendeDex.ViewModels.Payroll;
using Microsoft.Maui.Controls;
using System.Collections.Specialized;

namespace zendeDex.Views.Maui.Modules;

public partial class RunPayrollEmployeeListView : ContentView
{
    /// <summary>
    /// Page path passed to SetupBlazorWebView when the forwarded web view is opened.
    /// </summary>
    private const string PayrollEmployeeListViewEndpoint = "wwwroot/listview/payroll-run-employee.html";

    /// <summary>
    /// Kept so the change handler can be detached from the old collection before a new context is
    /// subscribed.
    /// </summary>
    private INotifyCollectionChanged? _sheetRowsNotifier;
    private bool _webReady;
    /// <summary>
    /// Row count plus pipe-joined employee IDs from the last send; two rows with IDs 7 and 9 give
    /// "2|7|9", and zero rows give "0|", so the first sync always differs from the empty start
    /// value.
    /// </summary>
    private string _webRouteStamp = "";
    private processing? _processing;
    private int _fmMaxWorkDaysInCurrentFrequency;
    /// <summary>
    /// Serializes background sends so table reads, inserts and saves from overlapping syncs do not
    /// interleave.
    /// </summary>
    private readonly object _sendLock = new object();

    public RunPayrollEmployeeListView()
    {
        // Setting the context here raises OnBindingContextChanged, which subscribes to the shared
        // workbook's sheet rows.
        BindingContext = RunPayrollWorkbook.Shared;
        InitializeComponent();
        ForwardWeb.CstViewer = "vwebListViewPayrollRun";
    }

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
        // Setup runs once: it is skipped while detached or after a web view has already been
        // resolved.
        if (Handler is null || ForwardWeb.BlazorWebView is not null)
            return;
        ForwardWeb.ResolveBlazorWebView();
        TryOpenListViewForward();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // Dropping the old subscription first stops a replaced workbook from still triggering
        // sends.
        UnsubscribeSheetRowsChanged();
        // Subscribes only when the sheet's Rows is non-null and raises change notifications.
        if (BindingContext is RunPayrollWorkbook { PayrollWithEmployeeSheet.Rows: { } rows } && rows is INotifyCollectionChanged coll)
        {
            _sheetRowsNotifier = coll;
            coll.CollectionChanged += OnSheetRowsChanged;
        }
    }

    protected override void OnPropertyChanged(string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == nameof(InforBindingContext) || propertyName == null)
        {
            // The processing object is built once, on the first non-null InforBindingContext;
            // later context changes do not rebuild it.
            if (InforBindingContext != null && _processing == null)
            {
                _processing = new processing();
                _processing.SetUp(InforBindingContext, null);
            }
            // A missing pay frequency falls back to 0, which yields 0 days.
            var frequency = RunPayrollWorkbook.Shared.BindingInforClient.User.CompanyInfo.PayFrrequency ?? 0;
            _fmMaxWorkDaysInCurrentFrequency = GetMaxWorkDaysInCurrentFrequency(frequency);
        }
    }

    private void TryOpenListViewForward()
    {
        var bwv = ForwardWeb.BlazorWebView;
        if (bwv is null)
            return;
        try
        {
            ForwardWeb.SetupBlazorWebView(bwv, PayrollEmployeeListViewEndpoint);
            _webReady = true;
        }
        catch (Exception ex)
        {
            // A failed setup leaves the view not ready, so row changes are ignored and no initial
            // send happens.
            _webReady = false;
            Console.WriteLine("PayrollEmployeeWebForward.SetupBlazorWebView: " + ex);
        }

        if (_webReady)
            SyncForwardToWeb(isInit: true);
    }

    private void OnSheetRowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (!_webReady)
            return;
        // Posting to the main thread makes the sync run there whatever thread raised the event.
        MainThread.BeginInvokeOnMainThread(() => SyncForwardToWeb());
    }

    private void UnsubscribeSheetRowsChanged()
    {
        if (_sheetRowsNotifier is not null)
        {
            _sheetRowsNotifier.CollectionChanged -= OnSheetRowsChanged;
            _sheetRowsNotifier = null;
        }
    }

    private void SyncForwardToWeb(bool isInit = false)
    {
        if (!_webReady || ForwardWeb.BlazorWebView is null)
            return;

        // A web view removed from the tree disables further syncs until setup succeeds again.
        if (ForwardWeb.BlazorWebView.Parent is null)
        {
            _webReady = false;
            return;
        }
        if (BindingContext is not RunPayrollWorkbook wb)
        {
            _webReady = false;
            return;
        }

        var rows = wb.PayrollWithEmployeeSheet?.Rows ?? new PayrollRunEmployeeCollection();
        var stamp = string.Concat(
            rows.Count.ToString(),
            "|",
            string.Join("|", rows.Select(r => r.EmployeeUID)));
        // Init sends always go out; otherwise an unchanged stamp skips the send, so edits to
        // fields other than the employee IDs alone do not resend.
        if (!isInit && string.Equals(stamp, _webRouteStamp, StringComparison.Ordinal))
        {
            return;
        }

        _webRouteStamp = stamp;
        ForwardWeb.BeginSendToWeb(() => SendPayrollEmployeeRowsJson(rows));
    }

    private void SendPayrollEmployeeRowsJson(PayrollRunEmployeeCollection rows)
    {
        if (ForwardWeb.BlazorWebView is null)
            return;


        lstPayrollEmployee s = new lstPayrollEmployee();
        List<int> columnRequire = new List<int>()
        {
            88,
            89,
            98,
            108,
            112,
            113,
            114,
            115,
            116,
            120,
            124,
            128,
            162,
            167,
            172,
            173,
            174,
            178,
            179,
            180,
            182,
            183,
            184,
            185,
            186,
            187,
            188,
            189,
            190,
            191
        };
        object pDataSource = null;
        // The rows are copied to a list on the calling thread before the background work starts.
        pDataSource = rows.ToList();
        _ = Task.Run(() =>
        {
            lock (_sendLock)
            {
            string SQL = $"Select * from tmpPayrollRunPayrmast";
            dynamic pDataTable = _processing.GetTable(SQL);
            ForwardWeb.BindingInfoClient = this.InforBindingContext;
            _ = Task.Run(() =>
            {
                if (pDataSource != null)
                {
                    if (pDataSource is List<TmpPayrollRunPayrmast> collection)
                    {
                        foreach (TmpPayrollRunPayrmast tmp in collection)
                        {
                            // A row counts as stored when company, payroll, run, batch and
                            // employee IDs all match; only unmatched rows are added.
                            if (((List<TmpPayrollRunPayrmast>)pDataTable).Exists((TmpPayrollRunPayrmast import) =>
                            {
                                if (import.CompanyID == tmp.CompanyID
                                    && import.PayrollId == tmp.PayrollId
                                    && import.RunPayrollId == tmp.RunPayrollId
                                    && import.BatchId == tmp.BatchId
                                    && import.EmployeeUID == tmp.EmployeeUID)
                                    return true;
                                else
                                    return false;
                            }) == false)
                            {
                                ForwardWeb._infoIn.DbContext.TmpPayrollRunPayrmasts.Add(tmp);
                            }
                        }
                    }
                    ForwardWeb._infoIn.DbContext.SaveChanges();
                }
                // Re-reading the table makes the formatted output include the rows just saved.
                pDataTable = _processing.GetTable(SQL);
            }).GetAwaiter().GetResult();

            var formattedList = s.FormatValue(pDataSource as System.Collections.IEnumerable, pDataTable, columnRequire);
            Task.Run(async () =>
            {
                await ForwardWeb.SendJsonTask(formattedList);
                // Readiness is set only after the JSON send has been awaited.
                ForwardWeb.isReady = true;
            }).GetAwaiter().GetResult();
            }
        });
    }
    /// <summary>
    /// Maps a pay-frequency code to the number of days in its period; code 4 in a 30-day month
    /// gives 30, and any code other than 1 to 4 gives 0.
    /// </summary>
    private static int GetMaxWorkDaysInCurrentFrequency(int frequency)
    {
        var dateNow = DateTime.Now;

        int diffDay = 0;
        switch (frequency)
        {
            case 1: // Hàng tuần
                diffDay = 7;
                break;
            case 2: // 2 tuần 1 lần
                diffDay = 14;
                break;
            case 3: // Nửa tháng
                diffDay = 15;
                break;
            case 4: // Hàng tháng
                // Uses the current local date, so February of a leap year gives 29.
                diffDay = DateTime.DaysInMonth(dateNow.Year, dateNow.Month);//Số ngày trong tháng hiện tại
                break;
            default:
                break;
        }
        return diffDay;
    }
}
