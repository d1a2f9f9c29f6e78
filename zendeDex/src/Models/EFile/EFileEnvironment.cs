/*
 * Selects the Test or Production EFile environment, numbered zero and one.
 */
namespace zendeDex.Models.EFile;

public enum EFileEnvironment
{
    Test = 0,
    Production = 1,
}
