/*
 * Declares a single read call that returns a company's timeline events for a TimelineQuery.
 */
using zendeDex.Models.Timeline;

namespace zendeDex.Services.Timeline;

/// <summary>Query side: read merged TimelineEvents.</summary>
public interface ITimelineService
{
    Task<IReadOnlyList<TimelineEvent>> GetTimelineAsync(Guid companyId, TimelineQuery query, CancellationToken cancellationToken = default);
}
