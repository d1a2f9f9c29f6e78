namespace zendeDex.ViewModels.Timeline;

/// <summary>Timeline horizontal zoom: finer granularity shows more days per screen.</summary>
public enum TimelineZoomLevel
{
    /// <summary>
    /// Ordered from finest to coarsest granularity.
    /// </summary>
    Day,
    Week,
    Month,
    Quarter,
    Year
}
