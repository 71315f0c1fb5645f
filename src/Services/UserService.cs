/*
 * Reads and writes User rows through DataContext and hashes passwords with ASP.NET Core Identity's
 * PasswordHasher. Most methods report a missing user as null instead of throwing. Lookups by name,
 * e-mail or identifier eager-load Device, while existence checks, counts and updates load only the
 * user. Updates find the user by key, change the tracked entity and call SaveChangesAsync. E-mail
 * comparisons ignore case, while username and phone comparisons are exact.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Enums;
using zenneDex.Interfaces;
using zenneDex.Requests;
using zenneDex.Responses;

namespace zenneDex.Services
{
    /// <summary>
    /// Accounts: lookups, paging by role, profile and password changes. Every path that saves a
    /// password stores it hashed.
    /// </summary>
    public class UserService
    {
        private readonly DataContext _context;
        private readonly IFileStorageService _fileStorageService;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Shared by SaveUserAsync, VerifyPassword and UpdateUserPasswordAsync, so a hash written
        /// by one can be checked by the others.
        /// </summary>
        private readonly PasswordHasher<User> _passwordHasher = new();

        public UserService(DataContext context, IFileStorageService fileStorageService, IConfiguration configuration)
        {
            _context = context;
            _fileStorageService = fileStorageService;
            _configuration = configuration;
        }

        /// <summary>
        /// Base query for the Find methods, so any user they return has Device loaded.
        /// </summary>
        private IQueryable<User> UsersWithDevice() => _context.Users.Include(u => u.Device);

        public async Task<User?> FindByUsernameAsync(string username) =>
            await UsersWithDevice().FirstOrDefaultAsync(u => u.Username == username);

        /// <summary>
        /// Both sides are lower-cased, so addresses that differ only in letter case match.
        /// </summary>
        public async Task<User?> FindByEmailAsync(string email) =>
            await UsersWithDevice().FirstOrDefaultAsync(u => u.Email.ToLower() == email.ToLower());

        /// <summary>
        /// The identifier is a username or an e-mail address.
        /// </summary>
        public async Task<User?> FindByLoginIdentifierAsync(string identifier) =>
            await UsersWithDevice().FirstOrDefaultAsync(u => u.Username == identifier || u.Email.ToLower() == identifier.ToLower());

        public async Task<bool> ExistByEmailAsync(string email) =>
            await _context.Users.AnyAsync(u => u.Email.ToLower() == email.ToLower());

        /// <summary>
        /// Phone numbers must match exactly, character for character.
        /// </summary>
        public async Task<bool> ExistByPhoneNumberAsync(string phoneNumber) =>
            await _context.Users.AnyAsync(u => u.PhoneNumber == phoneNumber);

        public async Task<long> GetUserCountAsync() => await _context.Users.LongCountAsync();

        /// <summary>
        /// Letters and digits of the name, lower-cased, then the next user number:
        /// "Sara Ali" with 4 users gives "saraali_5".
        /// </summary>
        public string GenerateUsername(string? name, long userCount)
        {
            var stem = new string((name ?? "").Where(char.IsLetterOrDigit).ToArray()).ToLower();
            // An empty or symbol-only name falls back to the stem "user". For example, "!!" with 9
            // users gives "user_10".
            return $"{(stem.Length == 0 ? "user" : stem)}_{userCount + 1}";
        }

        /// <summary>
        /// Any result other than Failed passes, including SuccessRehashNeeded. The stored hash is
        /// not rewritten here.
        /// </summary>
        public bool VerifyPassword(User user, string password) =>
            _passwordHasher.VerifyHashedPassword(user, user.Password, password) != PasswordVerificationResult.Failed;

        public async Task<User> SaveUserAsync(User user)
        {
            // The incoming Password is treated as plain text and replaced by its hash before the
            // insert, so callers must pass the raw value.
            user.Password = _passwordHasher.HashPassword(user, user.Password);
            _context.Users.Add(user);
            await _context.SaveChangesAsync();
            return user;
        }

        public async Task<User> SaveSubAdminAsync(User user)
        {
            // Sets the role before saving, overriding any role the caller gave.
            user.Role = RoleEnum.ROLE_SUB_ADMIN;
            return await SaveUserAsync(user);
        }

        public async Task<User> UpdateUserAsync(User user)
        {
            // Update marks the whole entity as modified, so every column is written, including
            // Password as it stands on the object.
            _context.Users.Update(user);
            await _context.SaveChangesAsync();
            return user;
        }

        public async Task<PagedResult<User>> GetPagedUsersByCriteriaAsync(int page, int size, RoleEnum role, string? search)
        {
            // Only users with exactly this role are counted and returned.
            var query = _context.Users.Where(u => u.Role == role);
            if (!string.IsNullOrWhiteSpace(search))
            {
                // Name, e-mail and username are compared lower-cased. The phone is matched against
                // the lower-cased term as stored, and null phones are skipped.
                var term = search.ToLower();
                query = query.Where(u => u.Name.ToLower().Contains(term) || u.Email.ToLower().Contains(term)
                                         || u.Username.ToLower().Contains(term) || (u.PhoneNumber != null && u.PhoneNumber.Contains(term)));
            }

            // Counted before paging, so TotalCount covers every match and not just this page.
            var totalCount = await query.CountAsync();
            // Pages are zero-based and ordered newest Timestamp first. For example, page 2 with
            // size 10 skips 20 users and takes users 21 to 30.
            var items = await query.OrderByDescending(u => u.Timestamp).Skip(page * size).Take(size).ToListAsync();
            return new PagedResult<User>(items, totalCount, page, size);
        }

        public async Task<User?> ToggleUserActiveStatusAsync(long userId)
        {
            var user = await _context.Users.FindAsync(userId);
            if (user == null) return null;

            // Flips the flag on each call, so two calls restore the original state.
            user.Active = !user.Active;
            await _context.SaveChangesAsync();
            return user;
        }

        public async Task<User?> UpdateSubAdminPrivilegesAsync(long userId, List<SubAdminPrivilegesEnum> privileges)
        {
            var user = await _context.Users.FindAsync(userId);
            if (user == null) return null;

            // Replaces the whole privilege list, so an empty list removes every privilege.
            user.SubAdminsPrivilegesList = privileges;
            await _context.SaveChangesAsync();
            return user;
        }

        public async Task<User?> UpdateUserProfileAsync(long userId, UpdateProfileRequest request)
        {
            var user = await _context.Users.FindAsync(userId);
            if (user == null) return null;

            ApplyProfile(user, request);
            await _context.SaveChangesAsync();
            return user;
        }

        /// <summary>
        /// Fails with "User not found", "EMAIL_EXISTS" or "PHONE_EXISTS" when the e-mail or phone
        /// given belongs to another user.
        /// </summary>
        public async Task<(User? User, string? Error)> UpdateUserBasicInfoAsync(long userId, UpdateUserBasicInfoRequest request)
        {
            var user = await _context.Users.FindAsync(userId);
            if (user == null) return (null, "User not found");

            // The user's own row is excluded, so resubmitting an unchanged e-mail or phone passes.
            // E-mail is checked first, so a clash on both reports EMAIL_EXISTS.
            if (request.Email != null && await _context.Users.AnyAsync(u => u.Id != userId && u.Email.ToLower() == request.Email.ToLower()))
                return (null, "EMAIL_EXISTS");
            if (request.PhoneNumber != null && await _context.Users.AnyAsync(u => u.Id != userId && u.PhoneNumber == request.PhoneNumber))
                return (null, "PHONE_EXISTS");

            if (request.Email != null) user.Email = request.Email;
            ApplyProfile(user, request);
            await _context.SaveChangesAsync();
            return (user, null);
        }

        private static void ApplyProfile(User user, UpdateProfileRequest request)
        {
            // Only non-null members overwrite, so null leaves the stored value and a field cannot
            // be cleared this way.
            if (request.Name != null) user.Name = request.Name;
            if (request.PhoneNumber != null) user.PhoneNumber = request.PhoneNumber;
            if (request.Gendre != null) user.Gendre = request.Gendre;
            if (request.City != null) user.City = request.City;
            if (request.Country != null) user.Country = request.Country;
        }

        public async Task<User?> UpdateUserPasswordAsync(long userId, UpdatePasswordRequest request)
        {
            var user = await _context.Users.FindAsync(userId);
            if (user == null) return null;

            // Throws instead of returning null, which keeps a wrong old password distinct from a
            // missing user.
            if (!VerifyPassword(user, request.OldPassword))
                throw new InvalidOperationException("Old password is not correct.");

            user.Password = _passwordHasher.HashPassword(user, request.NewPassword);
            await _context.SaveChangesAsync();
            return user;
        }

        /// <summary>
        /// The username of a valid token issued by TokenService, or null.
        /// </summary>
        public string? GetUserNameFromToken(string token)
        {
            try
            {
                // Any validation failure, such as a bad signature, wrong issuer or audience, or an
                // expired token, lands in the catch and yields null.
                var principal = new JwtSecurityTokenHandler().ValidateToken(token, TokenService.ValidationParameters(_configuration), out _);
                return principal.FindFirstValue(ClaimTypes.Name);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Delegates to IFileStorageService.SaveFileAsync and passes subDirectory through
        /// unchanged.
        /// </summary>
        public async Task<FileModel> ProcessFileAsync(IFormFile file, string subDirectory) =>
            await _fileStorageService.SaveFileAsync(file, subDirectory);
    }
}
