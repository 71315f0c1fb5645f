/*
 * Notification record linking an optional sender and receiver user, an optional action id,
 * subject, content, an action kind, a status and a log url. ToMap flattens it into a string
 * dictionary.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using zenneDex.Enums;

namespace zenneDex.Entities
{

    [Table("notificationmodel")]
    public class NotificationModel
    {
        /// <summary>
        /// Column name "notificatoin_id" is used as it stands in the table.
        /// </summary>
        [Key]
        [Column("notificatoin_id")]
        public long Id { get; set; }

        public User? Sender { get; set; }

        /// <summary>
        /// Each user navigation has its own nullable id, so a notification can have no sender or no
        /// receiver.
        /// </summary>
        [Column("SenderId")]
        public long? SenderId { get; set; }

        public User? Reciver { get; set; }

        [Column("ReciverId")]
        public long? ReciverId { get; set; }

        [Column("action_id")]
        public long? ActionId { get; set; }

        [Column("subject")]
        public string? Subject { get; set; }

        [Column("content")]
        public string? Content { get; set; }

        /// <summary>
        /// New notifications start with action IDLE and status WAITING.
        /// </summary>
        [Column("action")]
        public Action Action { get; set; } = Action.IDLE;

        [Column("status")]
        public states Status { get; set; } = states.WAITING;

        [Column("logUrl")]
        public string? LogUrl { get; set; }

        [Column("timestmp")]
        public DateTime Timestmp { get; set; }

        // Constructor to set default values
        public NotificationModel()
        {
            // Stamps creation time in UTC; loaded rows overwrite it.
            Timestmp = DateTime.UtcNow;
        }

        // Mapping function to convert attributes into a key-value map
        public Dictionary<string, string> ToMap()
        {
            // Every value becomes a string: null ids and texts become "", enums use their member
            // names, and the timestamp uses the round-trip "o" format. A notification with no
            // sender gives "sender" as "". LogUrl goes under the key "logoUrl".
            return new Dictionary<string, string>
            {
                { "id", Id.ToString() },
                { "sender", SenderId?.ToString() ?? "" },  // Handling nullable property
                { "reciver", ReciverId?.ToString() ?? "" },  // Handling nullable property
                { "actionId", ActionId?.ToString() ?? "" },  // Handling nullable property
                { "status", Status.ToString() },
                { "subject", Subject ?? "" },  // Handling nullable property
                { "content", Content ?? "" },  // Handling nullable property
                { "action", Action.ToString() },
                { "logoUrl", LogUrl ?? "" },  // Handling nullable property
                { "timestmp", Timestmp.ToString("o") } // ISO 8601 format for datetime
            };
        }
    }
}
