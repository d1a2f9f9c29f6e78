using zendeDex.Ui;
using Microsoft.Maui.ApplicationModel;
using System.IO.Compression;
#if WINDOWS
using System.IO;
using zendeDex.Helpers.eFile.WindowsToolbelt.Upload;
#endif
#if ANDROID
using Android.Content;
using Android.Graphics.Pdf;
using Android.OS;
using Android.Provider;
using AndroidX.Core.Content;
using AndroidFile = Android.Net.Uri;
using AndroidPath = System.IO.Path;
using AndroidStream = System.IO.Stream;
#else
using AndroidFile = System.String;
using AndroidPath = System.IO.Path;
using AndroidStream = System.IO.Stream;
#endif

namespace zendeDex.Views.Maui.Modules.ReportsHub;

public partial class ProductionEFileCenterModuleView : MacSafeContentView
{
    /// <summary>The view itself; the row buttons bind their commands through its BindingContext.</summary>
    private MacSafeContentView PageRoot;

    public ProductionEFileCenterModuleView()
    {
        InitializeComponent();
    }
}
