using System.ComponentModel.DataAnnotations.Schema;

namespace zenneDex.Entities
{
    /// <summary>
    /// The device a user last signed in from, with the token it was given.
    /// </summary>
    [Table("user_devices")]
    public class UserDevice
    {
        [Column("id")]
        public long Id { get; set; }

        [Column("user_id")]
        public long UserId { get; set; }

        [Column("device_type")]
        public string DeviceType { get; set; } = string.Empty;

        [Column("device_id")]
        public string DeviceId { get; set; } = string.Empty;

        [Column("ip")]
        public string? Ip { get; set; }

        [Column("last_jwt")]
        public string? LastJwt { get; set; }

        [Column("push_notification_token")]
        public string? PushNotificationToken { get; set; }
    }

    /// <summary>
    /// The region of a texture slot in UV space, stored as jsonb.
    /// </summary>
    public class UvCoordinates
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
