namespace zendeDex.ViewModels.Landing;

/// <summary>Which legal document to open, and whether Back returns to settings instead of the landing page.</summary>
public sealed record LegalDocumentNavigation(LegalDocumentKind Kind, bool ReturnToSettings = false);
