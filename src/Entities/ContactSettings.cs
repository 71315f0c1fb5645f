/*
 * Contact details record in contact_settings: email, phone, address, map link, working hours and a
 * list of email recipients, stamped with an UTC update time at creation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace zenneDex.Entities
{

    [Table("contact_settings")]
    public class ContactSettings
    {
        [Key]
        [Column("id")]
        public int Id { get; set; }

        [Column("email")]
        public string Email { get; set; } = string.Empty;

        [Column("phone")]
        public string Phone { get; set; } = string.Empty;

        [Column("address")]
        public string Address { get; set; } = string.Empty;

        [Column("map_url")]
        public string MapUrl { get; set; } = string.Empty;

        [Column("working_hours")]
        public string WorkingHours { get; set; } = string.Empty;

        /// <summary>
        /// A whole list maps to one column, so the database provider must support list-valued
        /// columns for this to store.
        /// </summary>
        [Column("email_recipients")]
        public List<string> EmailRecipients { get; set; } = new List<string>();

        [Column("updated_at")]
        public DateTime UpdatedAt { get; set; }



        /// <summary>
        /// Only UpdatedAt is set here; nothing in this class refreshes it on later edits.
        /// </summary>
        public ContactSettings()
        {
            UpdatedAt = DateTime.UtcNow;
        }
    }

}
