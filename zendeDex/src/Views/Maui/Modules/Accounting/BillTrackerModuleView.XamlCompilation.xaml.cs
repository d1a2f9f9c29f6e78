using zendeDex.Models.Bills;
using zendeDex.Services.Bills;
using zendeDex.Ui;
using zendeDex.Views;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
namespace zendeDex.Views.Maui.Modules.Accounting;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class BillTrackerModuleView : MacSafeContentView
{
}
