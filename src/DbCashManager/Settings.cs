using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    /// <summary>One setting of the cash register, keyed by a <see cref="SettingsType"/> value.</summary>
    public class Settings
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int SettingKey { get; set; }

        public string SettingValue { get; set; }
    }
}
