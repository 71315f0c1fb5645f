/*
 * Builds the list of sub-admin privileges from every member of SubAdminPrivilegesEnum, pairing a
 * readable name with the member's own name as its value.
 */
using zenneDex.Enums;
using zenneDex.Responses;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace zenneDex.Services
{
    public class SubAdminService
    {
        public List<PrivilegeResponse> GetSubAdminPrivileges()
        {
            return Enum.GetValues<SubAdminPrivilegesEnum>()
                .Select(e =>
                {
                    var enumValue = e.ToString();

                    // Extracting Display Name
                    var name = enumValue;
                    var memberInfo = typeof(SubAdminPrivilegesEnum).GetMember(enumValue).FirstOrDefault();
                    var displayAttr = memberInfo?.GetCustomAttribute<DisplayAttribute>();

                    // The Display attribute's Name is used only when it is present and non-empty;
                    // otherwise PrivilegeName and PrivilegeValue are both the member name.
                    if (displayAttr != null && !string.IsNullOrEmpty(displayAttr.Name))
                    {
                        name = displayAttr.Name;
                    }

                    return new PrivilegeResponse
                    {
                        PrivilegeName = name,
                        PrivilegeValue = enumValue
                    };
                })
                .ToList();
        }
       
    }
}
