using System.Security.Claims;

namespace zenneDex.Utils
{
    public static class ClaimsPrincipalExtensions
    {
        /// <summary>
        /// ADMIN and SUB_ADMIN reach every user's records; a USER only their own.
        /// </summary>
        public static bool IsOwnerOrStaff(this ClaimsPrincipal user, long userId) =>
            !user.IsInRole("USER") || user.FindFirstValue(ClaimTypes.NameIdentifier) == userId.ToString();
    }
}
