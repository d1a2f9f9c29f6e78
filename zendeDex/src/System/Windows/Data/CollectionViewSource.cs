/*
 * Each GetDefaultView call wraps the given sequence in a new ListCollectionView.
 */
namespace System.Windows.Data;

public static class CollectionViewSource
{
    public static ICollectionView GetDefaultView(System.Collections.IEnumerable source)
    {
        return new zendeDex.Services.Ui.Compat.ListCollectionView(source);
    }
}
