/*
 * Declares the runtime model type for the company context; its constructor does no setup.
 */
namespace zendeDex.Database.CompiledModels
{
    public partial class CompanyDbContextModel : Microsoft.EntityFrameworkCore.Metadata.RuntimeModel
    {
        public CompanyDbContextModel()
        {
        }
    }
}
