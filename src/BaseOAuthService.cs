/*
 * Signs in a user coming from an external identity provider. It looks the user up by e-mail and
 * creates an account the first time that e-mail is seen. It refuses an e-mail already registered
 * under another provider, and it refuses an inactive account. It then issues a token. The result
 * tuple carries User and Token on success, or only ErrorMessage on refusal.
 */
using zenneDex.Models;
using zenneDex.Services;
using zenneDex.Enums;
using zenneDex.Entities;
using System;
using System.Threading.Tasks;

public abstract class BaseOAuthService
{
    protected readonly UserService _userService;
    protected readonly TokenService _tokenService;

    protected BaseOAuthService(UserService userService, TokenService tokenService)
    {
        _userService = userService;
        _tokenService = tokenService;
    }

    protected async Task<(User? User, string? Token, string? ErrorMessage)> SignInUserAsync(ExternalUserData externalUser, Provider provider)
    {
        // 1. Find or Create User
        var user = await _userService.FindByLoginIdentifierAsync(externalUser.Email);
        
        if (user == null)
        {
            // The new username is built from the provider's name and the current user count.
            long userCount = await _userService.GetUserCountAsync();
            string username = _userService.GenerateUsername(externalUser.Name, userCount);

            var newUser = new User
            {
                Email = externalUser.Email,
                Name = externalUser.Name,
                Username = username,
                Role = RoleEnum.ROLE_USER,
                Provider = provider,
                Active = true,
                Password = Guid.NewGuid().ToString() 
            };

            user = await _userService.SaveUserAsync(newUser);
        }
        else if (user.Provider != provider)
        {
            // User exists but with a different auth method
            return (null, null, $"Email already registered via {user.Provider}.");
        }

        // An account just created above has Active set to true, so only an existing account can be
        // refused here.
        if (!user.Active)
        {
            return (null, null, "Account is deactivated.");
        }

        // 2. Create Token
        var token = _tokenService.CreateToken(user);
        
        return (user, token, null);
    }
}
