/*
 * Profile data from an external sign-in: optional email, name and phone, plus the provider's user
 * id.
 */
using System.ComponentModel.DataAnnotations;

namespace zenneDex.Models
{
    public class ExternalUserData
    {
        public string? Email { get; set; } = null;
        public string? Name { get; set; } = null;
        public string? PhoneNumber { get; set; }
        public string ProviderUserId { get; set; }
    }
}
