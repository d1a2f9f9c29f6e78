/*
 * Declares enums, an interface and a constant class inside System.Printing and System.Windows
 * namespaces, so these type names exist within this program. Members carry explicit values, and
 * several enums give more than one name to the same value.
 */
namespace System.Printing
{
    public enum PageOrientation
    {
        Portrait = 0,
        Landscape = 1,
    }
}

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        /// <summary>
        /// No member has value 2, so casting 2 to MessageBoxButton gives an unnamed value.
        /// </summary>
        YesNoCancel = 3,
        YesNo = 4,
    }

    public enum MessageBoxImage
    {
        None = 0,
        /// <summary>
        /// Error, Hand and Stop all share 16, and the other pairs likewise share 48 and 64. Compare
        /// values rather than names, because ToString may return any of the aliases.
        /// </summary>
        Error = 16,
        Hand = 16,
        Stop = 16,
        Question = 32,
        Exclamation = 48,
        Warning = 48,
        Asterisk = 64,
        Information = 64,
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        /// <summary>
        /// Yes and No are 6 and 7, with no members for 3 through 5.
        /// </summary>
        Yes = 6,
        No = 7,
    }

    public enum WindowStartupLocation
    {
        Manual = 0,
        CenterScreen = 1,
        CenterOwner = 2,
    }
}

namespace System.Windows.Controls
{
    public enum ScrollBarVisibility
    {
        Disabled = 0,
        Auto = 1,
        Hidden = 2,
        Visible = 3,
    }

    public enum TextWrapping
    {
        Wrap = 0,
        NoWrap = 1,
    }
}

namespace System.Windows.Data
{
    /// <summary>
    /// A filterable, countable view over a collection that raises collection-change notifications.
    /// Refresh is the member a caller invokes after changing Filter.
    /// </summary>
    public interface ICollectionView : System.Collections.IEnumerable, System.Collections.Specialized.INotifyCollectionChanged
    {
        Predicate<object> Filter { get; set; }

        bool CanFilter { get; }

        int Count { get; }

        void Refresh();
    }
}

namespace System.Windows.Media.Imaging
{
    public static class BitmapCacheOption
    {
        /// <summary>
        /// This is a static class with an int constant rather than an enum, so OnLoad is compared
        /// as a plain int.
        /// </summary>
        public const int OnLoad = 0;
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// Four dispatcher priorities numbered zero through three, with Normal as the default.
    /// </summary>
    public enum DispatcherPriority
    {
        Normal = 0,
        Background = 1,
        ApplicationIdle = 2,
        Loaded = 3,
    }
}
