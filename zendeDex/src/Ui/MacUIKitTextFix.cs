/*
 * Walks a view tree and removes each control's own font family so the default or styled font
 * applies. Labels, buttons and label spans also get their bold or italic attributes set to none,
 * while anything using the icon font is left alone. ApplyTo walks the visual tree when the root
 * supports it and otherwise recurses through logical children. Both paths send each view through
 * FixControl.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace zendeDex.Ui;

/// <summary>
/// Resets font family and font attributes on text controls in a view tree,
/// leaving labels and spans that use the Fluent icon font untouched.
/// </summary>
public static class MacUIKitTextFix
{
    /// <summary>
    /// Compared ignoring case, so "fluenticons" also counts as the icon font.
    /// </summary>
    private const string FluentIconFamily = "FluentIcons";

    public static void ApplyTo(IView? root)
    {
        if (root is null)
            return;

        // The descendant list is flat, so no recursion is needed here; elements that are not views
        // are skipped.
        if (root is IVisualTreeElement treeRoot)
        {
            foreach (var child in treeRoot.GetVisualTreeDescendants())
            {
                if (child is not IView view)
                    continue;

                FixControl(view);
            }

            return;
        }

        ApplyDeepLogical(root);
    }

    /// <summary>
    /// Fallback for roots that are not visual-tree elements: fixes the view, then descends
    /// depth-first through logical children that are views; a view that is not an Element ends the
    /// branch.
    /// </summary>
    private static void ApplyDeepLogical(IView view)
    {
        FixControl(view);

        if (view is not Element element)
            return;

        foreach (var logicalChild in element.LogicalChildren)
        {
            if (logicalChild is IView child)
                ApplyDeepLogical(child);
        }
    }

    private static void FixControl(IView view)
    {
        switch (view)
        {
            case Label label:
                // An icon label is skipped entirely, so its formatted-text spans are not touched
                // either.
                if (UsesFluentIconFont(label))
                {
                    // Keep the icon typeface.
                    break;
                }

                // ClearValue drops the local font family so a style or the default applies;
                // FontAttributes is instead set to None as a local value, written only when it
                // differs.
                label.ClearValue(Label.FontFamilyProperty);
                if (label.FontAttributes != FontAttributes.None)
                    label.FontAttributes = FontAttributes.None;
                FixFormattedText(label);
                break;

            case Button button:
                button.ClearValue(Button.FontFamilyProperty);
                if (button.FontAttributes != FontAttributes.None)
                    button.FontAttributes = FontAttributes.None;
                break;

            // Pickers, entries, editors, radio buttons and search bars only lose their font
            // family; their FontAttributes stay as they are.
            case Picker picker:
                picker.ClearValue(Picker.FontFamilyProperty);
                break;

            case Entry entry:
                entry.ClearValue(Entry.FontFamilyProperty);
                break;

            case Editor editor:
                editor.ClearValue(Editor.FontFamilyProperty);
                break;

            case RadioButton radio:
                radio.ClearValue(RadioButton.FontFamilyProperty);
                break;

            case SearchBar searchBar:
                searchBar.ClearValue(SearchBar.FontFamilyProperty);
                break;
        }
    }

    private static void FixFormattedText(Label label)
    {
        if (label.FormattedText is null)
            return;

        foreach (var span in label.FormattedText.Spans)
        {
            if (UsesFluentIconSpan(span))
                continue;

            span.ClearValue(Span.FontFamilyProperty);
            if (span.FontAttributes != FontAttributes.None)
                span.FontAttributes = FontAttributes.None;
        }
    }

    private static bool UsesFluentIconFont(Label label)
    {
        var fontFamily = label.FontFamily;
        return !string.IsNullOrWhiteSpace(fontFamily)
            && string.Equals(fontFamily, FluentIconFamily, StringComparison.OrdinalIgnoreCase);
    }

    private static bool UsesFluentIconSpan(Span span)
    {
        var fontFamily = span.FontFamily;
        return !string.IsNullOrWhiteSpace(fontFamily)
            && string.Equals(fontFamily, FluentIconFamily, StringComparison.OrdinalIgnoreCase);
    }
}
