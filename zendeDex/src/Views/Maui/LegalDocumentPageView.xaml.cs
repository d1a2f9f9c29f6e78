using zendeDex.Ui;

namespace zendeDex.Views.Maui;

/// <summary>A legal document (terms of use or privacy policy) with its way back.</summary>
public partial class LegalDocumentPageView : MacSafeContentView
{
    public LegalDocumentPageView()
    {
        InitializeComponent();
    }
}
