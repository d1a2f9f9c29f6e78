/*
 * Shows a payroll e-file guide in a WebView. When the view loads or its binding context changes,
 * it takes HTML from the bound EFilePayrollGuideViewModel, writes it to a cache file and points
 * the WebView at that file's URI, falling back to inline HTML if that fails.
 */
using System;
using System.IO;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using zendeDex.ViewModels.Settings;

namespace zendeDex.Views.Maui
{
	public partial class EFilePayrollGuidePageView : zendeDex.Ui.MacSafeContentView
	{
		private EFilePayrollGuideViewModel? _vm;

		public EFilePayrollGuidePageView()
		{
			InitializeComponent();
			// Hooking both Loaded and binding-context changes means the guide appears whichever
			// happens last; when both fire, the same HTML is simply reloaded.
			Loaded += (_, _) => HookViewModel();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			HookViewModel();
		}

		private void HookViewModel()
		{
			_vm = BindingContext as EFilePayrollGuideViewModel;
			// Any other context type, or blank HTML, leaves the WebView's current source
			// untouched.
			if (_vm == null || string.IsNullOrWhiteSpace(_vm.HtmlContent))
			{
				return;
			}

			LoadGuideIntoWebView(_vm.HtmlContent);
		}

		private void LoadGuideIntoWebView(string html)
		{
			try
			{
				// The fixed file name means each load overwrites the previous guide file.
				string path = Path.Combine(FileSystem.CacheDirectory, "efile-payroll-guide.html");
				File.WriteAllText(path, html);
				GuideWebView.Source = new UrlWebViewSource { Url = new Uri(path).AbsoluteUri };
			}
			catch
			{
				// Any exception from the write or the Uri construction lands here.
				GuideWebView.Source = new HtmlWebViewSource { Html = html };
			}
		}
	}
}
