/*
 * Lifecycle states of a year-end job, from pending through running to completion or failure.
 */
namespace zendeDex.Models.YearEnd;
public enum YearEndJobStatus { Pending, Running, Completed, Failed }
