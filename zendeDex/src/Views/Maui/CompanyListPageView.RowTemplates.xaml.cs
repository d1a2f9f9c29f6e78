/*
 * Builds the two MAUI item templates for the company list, both typed against
 * CompanyListRowViewModel. The full template shows identity, address, status, security and
 * integrity badge lines, plus a passcode entry that only appears for protected rows. The compact
 * template shows only the name, raw EIN, state and inline status. Both templates end with a pair
 * of buttons whose commands and captions come from the caller. Each button passes its own row as
 * the command parameter, so one page-level command can serve every row.
 */
using System.Net.Mail;
using System.Windows.Input;
using zendeDex.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using zendeDex.Ui;

namespace zendeDex.Views.Maui;

public partial class CompanyListPageView : MacSafeContentView
{
    /// <summary>
    /// Takes the two converters and three commands as arguments, so every row built from this
    /// template shares the same instances. The returned template holds them in its factory closure.
    /// </summary>
    internal static DataTemplate CreateCompanyRowTemplate(
        IValueConverter colorConverter,
        IValueConverter invertedBoolConverter,
        ICommand togglePasscodeCommand,
        ICommand primaryCommand,
        string primaryText,
        ICommand secondaryCommand,
        string secondaryText)
    {
        // MAUI calls this factory each time it needs a new row view, so each row gets its own
        // controls. The bindings then resolve against whatever row model is set as that view's
        // BindingContext.
        return new DataTemplate(() =>
        {
            var legalName = new Label { FontAttributes = FontAttributes.Bold };
            legalName.SetBinding(Label.TextProperty, static (CompanyListRowViewModel row) => row.LegalName);

            var ein = new Label();
            ein.SetBinding(Label.TextProperty, static (CompanyListRowViewModel row) => row.EinDisplay);

            var address = new Label();
            address.SetBinding(Label.TextProperty, static (CompanyListRowViewModel row) => row.AddressDisplay);

            var activeStatus = new Label();
            activeStatus.SetBinding(Label.TextProperty, static (CompanyListRowViewModel row) => row.ActiveStatusDisplay);

            var security = new Label();
            security.SetBinding(Label.TextProperty, static (CompanyListRowViewModel row) => row.SecurityLabel);
            // Colour values pass through colorConverter, so the same converter must accept
            // SecurityForeground, IntegrityBadgeForeground and IntegrityBadgeBackground.
            security.SetBinding(Label.TextColorProperty, static (CompanyListRowViewModel row) => row.SecurityForeground, converter: colorConverter);

            var badgeText = new Label();
            badgeText.SetBinding(Label.TextProperty, static (CompanyListRowViewModel row) => row.IntegrityBadgeText);
            badgeText.SetBinding(Label.TextColorProperty, static (CompanyListRowViewModel row) => row.IntegrityBadgeForeground, converter: colorConverter);

            var badge = new Border { Padding = new Thickness(6, 2), Content = badgeText };
            badge.SetBinding(VisualElement.BackgroundColorProperty, static (CompanyListRowViewModel row) => row.IntegrityBadgeBackground, converter: colorConverter);

            var passcodeEntry = new Entry();
            // This binding is two-way, so text typed into the entry is written back to
            // EnteredPasscode on the row model. The commands can then read the passcode from the
            // row they receive.
            passcodeEntry.SetBinding(Entry.TextProperty, static (CompanyListRowViewModel row) => row.EnteredPasscode, mode: BindingMode.TwoWay);
            // IsPassword is not bound directly. It takes IsPasscodeVisible after it passes through
            // invertedBoolConverter, so whether the text is masked depends on that converter's
            // output.
            passcodeEntry.SetBinding(Entry.IsPasswordProperty, static (CompanyListRowViewModel row) => row.IsPasscodeVisible, converter: invertedBoolConverter);

            var toggleButton = new Button { Command = togglePasscodeCommand };
            toggleButton.SetBinding(Button.TextProperty, static (CompanyListRowViewModel row) => row.PasscodeVisibilityText);
            // The row itself is the command parameter, so the one shared toggle command knows
            // which row's visibility to change.
            toggleButton.SetBinding(Button.CommandParameterProperty, static (CompanyListRowViewModel row) => row);

            var passcodeRow = new HorizontalStackLayout { Spacing = 6, Children = { passcodeEntry, toggleButton } };
            // Hides the entry and its toggle together for rows where IsPasscodeProtected is false.
            // The bindings stay in place while hidden.
            passcodeRow.SetBinding(VisualElement.IsVisibleProperty, static (CompanyListRowViewModel row) => row.IsPasscodeProtected);

            var statusMessage = new Label();
            statusMessage.SetBinding(Label.TextProperty, static (CompanyListRowViewModel row) => row.InlineStatusMessage);

            // The caption is fixed per template rather than bound, so every row shows the same
            // primaryText.
            var primaryButton = new Button { Text = primaryText, Command = primaryCommand };
            primaryButton.SetBinding(Button.CommandParameterProperty, static (CompanyListRowViewModel row) => row);

            var secondaryButton = new Button { Text = secondaryText, Command = secondaryCommand };
            secondaryButton.SetBinding(Button.CommandParameterProperty, static (CompanyListRowViewModel row) => row);

            return new VerticalStackLayout
            {
                Spacing = 4,
                Padding = new Thickness(8),
                Children =
                {
                    legalName,
                    ein,
                    address,
                    activeStatus,
                    security,
                    badge,
                    passcodeRow,
                    statusMessage,
                    new HorizontalStackLayout { Spacing = 6, Children = { primaryButton, secondaryButton } }
                }
            };
        });
    }

    /// <summary>
    /// Takes no converters or passcode command because this layout has no coloured labels, badge or
    /// passcode entry.
    /// </summary>
    internal static DataTemplate CreateCompactCompanyRowTemplate(
        ICommand primaryCommand,
        string primaryText,
        ICommand secondaryCommand,
        string secondaryText)
    {
        return new DataTemplate(() =>
        {
            var legalName = new Label { FontAttributes = FontAttributes.Bold };
            legalName.SetBinding(Label.TextProperty, static (CompanyListRowViewModel row) => row.LegalName);

            var ein = new Label();
            // Binds the raw EIN and State properties, where the full template uses the EinDisplay
            // and AddressDisplay strings.
            ein.SetBinding(Label.TextProperty, static (CompanyListRowViewModel row) => row.EIN);

            var state = new Label();
            state.SetBinding(Label.TextProperty, static (CompanyListRowViewModel row) => row.State);

            var statusMessage = new Label();
            statusMessage.SetBinding(Label.TextProperty, static (CompanyListRowViewModel row) => row.InlineStatusMessage);

            var primaryButton = new Button { Text = primaryText, Command = primaryCommand };
            primaryButton.SetBinding(Button.CommandParameterProperty, static (CompanyListRowViewModel row) => row);

            var secondaryButton = new Button { Text = secondaryText, Command = secondaryCommand };
            secondaryButton.SetBinding(Button.CommandParameterProperty, static (CompanyListRowViewModel row) => row);

            return new VerticalStackLayout
            {
                Spacing = 4,
                Padding = new Thickness(8),
                Children =
                {
                    legalName,
                    ein,
                    state,
                    statusMessage,
                    new HorizontalStackLayout { Spacing = 6, Children = { primaryButton, secondaryButton } }
                }
            };
        });
    }
}
