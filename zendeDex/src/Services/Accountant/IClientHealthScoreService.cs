/*
 * Synchronous contract that turns a health score input into a result.
 */
using zendeDex.Models.Accountant;

namespace zendeDex.Services.Accountant;

public interface IClientHealthScoreService
{
    ClientHealthScoreResult Calculate(ClientHealthScoreInput input);
}
