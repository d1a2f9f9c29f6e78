using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace zendeDex.Tests;

internal static class ViewButtons
{
    /// <summary>
    /// The button of the view (bound to its view model) that runs the command; a list's rows are
    /// built from its item template for the item given, as the screen shows them.
    /// </summary>
    public static Button For(Element view, ICommand command, object? item = null)
    {
        var buttons = new List<Button>();
        void Walk(Element element)
        {
            if (element is Button button)
                buttons.Add(button);
            if (item is not null && element is ItemsView { ItemTemplate: { } template })
                Row(template);
            if (item is not null && element is Layout layout && BindableLayout.GetItemTemplate(layout) is { } rowTemplate)
                Row(rowTemplate);
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child);
            if (element is IVisualTreeElement visual)
                foreach (var child in visual.GetVisualChildren().OfType<Element>().Except(((IElementController)element).LogicalChildren))
                    Walk(child);
        }

        void Row(DataTemplate template)
        {
            var row = (Element)template.CreateContent();
            row.Parent = view;
            ((BindableObject)row).BindingContext = item;
            Walk(row);
        }

        Walk(view);
        // With an item, only the buttons of that item's row count, not those of rows the list already shows.
        return Assert.Single(buttons.Where(b => ReferenceEquals(b.Command, command) && (item is null || ReferenceEquals(b.BindingContext, item))).DistinctBy(b => b.Text));
    }
}
