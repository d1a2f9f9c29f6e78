/*
 * An entity class whose attributes name its table and key. Every non-nullable string defaults to
 * empty, so ExternalCode is the only member that starts out null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models.Accounting
{
    /// <summary>
    /// Ánh xạ mã trợ cấp/khoản khấu trừ sang tài khoản kế toán
    /// </summary>
    [Table("AccountMappings")]
    public class AccountMapping
    {
        /// <summary>
        /// Identity on this Guid key corresponds to the add-time value generation configured in the
        /// compiled model.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

        public string? ExternalCode { get; set; }

        public string ComponentKey { get; set; } = string.Empty;

        public string AccountCode { get; set; } = string.Empty;

        public string AccountName { get; set; } = string.Empty;

        /// <summary>
        /// CompanyId and UpdatedAt start at their default values.
        /// </summary>
        public Guid CompanyId { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string UpdatedBy { get; set; } = string.Empty;
    }
}
