namespace zendeDex.ViewModels.Landing;

/// <summary>Identifies which legal document to show on <see cref="Views.Maui.Modules.LandingModule.LegalDocumentPage" />.</summary>
public enum LegalDocumentKind
{
    /// <summary>Terms of Use / service agreement (<c>Legal/tos.htm</c>).</summary>
    TermsOfUse,

    /// <summary>Privacy Policy (<c>Legal/privacy.htm</c>).</summary>
    PrivacyPolicy
}
