using zendeDex.Ui;
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui.Modules.ReportsHub;

/// <summary>
/// Đối chiếu khấu trừ thuế năm (NC-3): chọn năm, lập báo cáo tổng hợp, xuất PDF / in,
/// xem trước biểu mẫu chính thức, tạo XML e-file, tạo và gửi gói truyền, căn chỉnh lớp phủ biểu mẫu.
/// Giao diện dùng khối UI chung <c>UiPageScrollStack/UiFormCard/...</c> của dự án.
/// </summary>
public partial class Nc3ModuleView : MacSafeContentView
{
public Nc3ModuleView()
{
// Builds the XAML tree, whose controls bind by name, so the BindingContext must expose those
// commands, Report, HasReport and years.
InitializeComponent();
}
}
