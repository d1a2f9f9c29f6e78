namespace zendeDex.Ui;

/// <summary>
/// Segoe Fluent Icons / Segoe MDL2 glyph codes shared by the company menu buttons
/// and the collapsed-menu hover flyout so both show the same icon.
/// </summary>
public static class CompanyMenuGlyphs
{
    public const string Home = "\uE80F";
    public const string Employee = "\uE716";
    public const string Vendors = "\uE8D1";
    public const string Report = "\uE9D9";
    public const string Income = "\uEB42";
    public const string Expense = "\uE734";
    public const string Bills = "\uE8A1";
    public const string Finance = "\uE9D2";
    public const string AccountsReceivable = "\uE8EC";
    public const string EFileSetup = "\uE898";
    public const string PayrollCalendar = "\uE787";
    /// <summary>
    /// PayrollCalendar and YearEnd share the same glyph, so those two menu items show the same
    /// icon.
    /// </summary>
    public const string PayrollLiabilities = "\uE8C8";
    public const string Alerts = "\uEA8F";
    public const string Compliance = "\uE72E";
    /// <summary>
    /// Same code as PayrollCalendar; changing one does not change the other.
    /// </summary>
    public const string YearEnd = "\uE787";
    public const string Portal = "\uE902";
    public const string Users = "\uE77B";
    public const string AskAi = "\uE99A";
    public const string MenuExpand = "\uE76C";
    public const string MenuCollapse = "\uE76B";
}

/// <summary>Shared outline glyph styling for app header/footer menu items using FluentIcons font.</summary>
public static class ShellMenuGlyphs
{
    public const string Companies = "\uE821";
    public const string AddCompany = "\uE710";
    public const string RestoreCompany = "\uE777";
    /// <summary>
    /// Same code as CompanyMenuGlyphs.Compliance, so the shell and company menus show one icon.
    /// </summary>
    public const string Compliance = "\uE72E";
    /// <summary>
    /// Same glyph as the company menu Portal entry.
    /// </summary>
    public const string ClientConsole = "\uE902";
    public const string TaxUpdates = "\uE895";
    public const string Settings = "\uE713";
    public const string SetupGuide = "\uE8FD";
    public const string RefreshPackage = "\uE72C";
    /// <summary>
    /// Same glyph as AccountsReceivable in the company menu.
    /// </summary>
    public const string BillingPortal = "\uE8EC";
    public const string DebugReset = "\uE946";
    /// <summary>
    /// Same glyph as the company menu Home button.
    /// </summary>
    public const string BackToLanding = "\uE80F";
    public const string SwitchAccount = "\uE748";
    public const string ExitApp = "\uE7E8";
    public const string HelpPhone = "\uE717";
    /// <summary>
    /// Same glyph as the company menu Users entry.
    /// </summary>
    public const string Account = "\uE77B";
}

/// <summary>Fluent icon font used by left/right menu glyphs.</summary>
public static class ShellMenuIconFont
{
    /// <summary>
    /// Must match the font alias registered with the app, or every glyph above renders as a missing
    /// character.
    /// </summary>
    public const string Family = "FluentIcons";
}
