/*
 * Builds the item template for a submission history list, turning each
 * ProductionSubmissionHistoryRow into a single-row grid of four text columns: employer, period,
 * status and acknowledgement latency.
 */
using zendeDex.Ui;
using zendeDex.ViewModels.EFile;
using Microsoft.Maui.Controls;
namespace zendeDex.Views.Maui.Modules.ReportsHub;

public partial class ProductionEFileCenterModuleView : MacSafeContentView
{
    internal static DataTemplate CreateSubmissionHistoryRowTemplate()
    {
        // The factory lambda runs each time a row is realised, so every row gets its own grid and
        // labels.
        return new DataTemplate(() =>
        {
            // Four Star columns share the width equally; a 400-unit-wide row gives each column
            // 100.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)
                }
            };

            var employerLabel = new Label();
            // Typed bindings expect each row's binding context to be a
            // ProductionSubmissionHistoryRow.
            employerLabel.SetBinding(Label.TextProperty, static (ProductionSubmissionHistoryRow row) => row.EmployerName);
            grid.Add(employerLabel, 0, 0);

            var periodLabel = new Label();
            periodLabel.SetBinding(Label.TextProperty, static (ProductionSubmissionHistoryRow row) => row.Period);
            grid.Add(periodLabel, 1, 0);

            var statusLabel = new Label();
            statusLabel.SetBinding(Label.TextProperty, static (ProductionSubmissionHistoryRow row) => row.Status);
            grid.Add(statusLabel, 2, 0);

            var ackLatencyLabel = new Label();
            // Shows the row's preformatted display text for latency.
            ackLatencyLabel.SetBinding(Label.TextProperty, static (ProductionSubmissionHistoryRow row) => row.AckLatencyDisplay);
            grid.Add(ackLatencyLabel, 3, 0);

            return grid;
        });
    }
}
