/*
 * Builds the payroll garnishment view, whose constructor only loads the layout declared in XAML.
 */
using zendeDex.Models;
using zendeDex.Models.Garnishments;
using zendeDex.Resources.Strings;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace zendeDex.Views.Maui.Modules.Modals.Payroll;

/// <summary>在薪資模組內顯示「薪資扣款 + 子女扶養費」設定與交易紀錄。
/// 左欄：員工清單；
/// 中欄：選定員工的扣款指令清單，可新增、儲存、刪除；
/// 右欄：選定指令的編輯欄位與交易紀錄。</summary>
public partial class GarnishmentSetupModuleView : Ui.MacSafeContentView
{
    public GarnishmentSetupModuleView()
    {
        // Must run first, since named controls from the XAML stay null until it does.
        InitializeComponent();
    }
}
