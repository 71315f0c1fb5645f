/*
 * Request shapes for sign-in, profile and password changes and sub-admin accounts, plus a generic
 * wrapper that places any payload under Data. The profile types nest by inheritance: the
 * basic-info request adds Email to the profile fields, and the sub-admin request adds account
 * fields to the privilege list.
 */
using zenneDex.Enums;

namespace zenneDex.Requests
{
    public class SignInRequest
    {
        /// <summary>
        /// Every sign-in field is nullable, so any of them may be absent after binding.
        /// </summary>
        public string? LoginIdentifier { get; set; }
        public string? Password { get; set; }
        public string? DeviceType { get; set; }
        public string? DeviceId { get; set; }
        public string? Ip { get; set; }
        public string? Tokendevice { get; set; }
    }

    public class UpdateProfileRequest
    {
        public string? Name { get; set; }
        public string? PhoneNumber { get; set; }
        public Gendre? Gendre { get; set; }
        public string? City { get; set; }
        public string? Country { get; set; }
    }

    public class UpdateUserBasicInfoRequest : UpdateProfileRequest
    {
        public string? Email { get; set; }
    }

    public class UpdatePasswordRequest
    {
        public string OldPassword { get; set; } = string.Empty;
        public string NewPassword { get; set; } = string.Empty;
    }

    public class UpdateSubAdminPrivilegesRequest
    {
        /// <summary>
        /// Starts empty. UserService.UpdateSubAdminPrivilegesAsync stores the list as given,
        /// replacing the previous one.
        /// </summary>
        public List<SubAdminPrivilegesEnum> Privileges { get; set; } = new();
    }

    public class SubAdminRequest : UpdateSubAdminPrivilegesRequest
    {
        public string Name { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string? PhoneNumber { get; set; }
        public string? City { get; set; }
        public string? Country { get; set; }
        public string? OfficeRole { get; set; }
    }

    /// <summary>
    /// Wraps a payload so that it serializes under a single Data member.
    /// </summary>
    public class SuccessResponse<T>
    {
        public T Data { get; set; }

        public SuccessResponse(T data)
        {
            Data = data;
        }
    }
}
