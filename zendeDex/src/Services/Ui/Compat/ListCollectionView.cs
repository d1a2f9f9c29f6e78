using System.Collections;
using System.Collections.Specialized;
using System.Windows.Data;

namespace zendeDex.Services.Ui.Compat;

/// <summary>
/// Filtered view over a list for WPF-style <see cref="CollectionViewSource.GetDefaultView"/> callers.
/// Enumeration applies <see cref="Filter"/> to the live source; a source change or
/// <see cref="Refresh"/> raises a Reset.
/// </summary>
public sealed class ListCollectionView : ICollectionView
{
    private readonly IEnumerable _source;

    public ListCollectionView(IEnumerable source)
    {
        _source = source ?? throw new ArgumentNullException(nameof(source));
        if (source is INotifyCollectionChanged changed)
            changed.CollectionChanged += (_, _) => Refresh();
    }

    public event NotifyCollectionChangedEventHandler? CollectionChanged;

    public Predicate<object> Filter { get; set; }

    public bool CanFilter => true;

    public int Count => this.Cast<object>().Count();

    public void Refresh() =>
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

    public IEnumerator GetEnumerator()
    {
        foreach (var item in _source)
        {
            if (Filter is null || Filter(item))
                yield return item;
        }
    }
}
