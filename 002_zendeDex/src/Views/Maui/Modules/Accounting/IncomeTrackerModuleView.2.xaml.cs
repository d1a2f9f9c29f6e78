using zendeDex.Data.Database;
using zendeDex.Domain.Accounting;
using zendeDex.Domain.Modules.Accounting;
using zendeDex.Services.Modules.Accounting;
using zendeDex.Ui;
using zendeDex.Ui.Templates;
using zendeDex.Ui.Translation;
using zendeDex.UI.Text;
using zendeDex.ViewModels.Income;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace zendeDex.Views.Maui.Modules.Accounting;

public partial class IncomeTrackerModuleView : MacSafeContentView
{
}
