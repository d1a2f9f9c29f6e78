/*
 * Builds the payroll corrections view, whose constructor only loads the layout and controls
 * declared in its paired XAML markup.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Layouts;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using zendeDex.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using zendeDex.Ui;
using Microsoft.Maui.Storage;

namespace zendeDex.Views.Maui.Modules.Modals.Payroll;

[XamlCompilation(XamlCompilationOptions.Skip)]
public partial class PayrollCorrectionsModuleView : MacSafeContentView
{
	public PayrollCorrectionsModuleView()
	{
		// Because XAML compilation is skipped for this class, this call parses the markup at
		// runtime, so markup errors show up as exceptions when the view is built rather than at
		// compile time.
		InitializeComponent();
	}
}
