/*
 * Runs the account features end to end over HTTP against the shared app: editing one's own profile
 * and password, signing in through OAuth callbacks, and an admin managing customers and
 * sub-admins. Accounts are created either through add_sub_admin or directly through UserService
 * and are then signed in as themselves, so ownership and role checks meet real callers. OAuth
 * tests first store provider keys, then send codes of the form code-{login} and read the outcome
 * from the redirect's query. Refusals are checked by status code and by the plain-text message in
 * the body.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using zenneDex.Entities;
using zenneDex.Enums;
using zenneDex.Services;

namespace zenneDex.Tests;

/// <summary>
/// The constructor receives the AppFactory shared by every class in the xUnit "app" collection, and
/// classes in one collection never run in parallel. Data therefore builds up in one app across the
/// tests, which is why each test tags its records with Unique() and then searches only for that
/// tag.
/// </summary>
[Collection("app")]
public class AccountTests(AppFactory app)
{
    /// <summary>
    /// Takes the first ten of the 32 hex digits that the "N" format gives, e.g. "3f2a9c01be". The
    /// tag goes into usernames, emails and phone numbers so that searches and the "already exists"
    /// checks only meet this test's own records.
    /// </summary>
    private static string Unique() => Guid.NewGuid().ToString("N")[..10];

    private async Task<JsonElement> AddSubAdminAsync(HttpClient admin, string tag, string password, string? phone = null) =>
        await (await admin.PostAsJsonAsync("api/SubAdmin/add_sub_admin", new
        {
            name = "Sub " + tag, email = $"sub.{tag}@shop.example", password, phoneNumber = phone,
            privileges = new[] { SubAdminPrivilegesEnum.CATEGORIES_READ, SubAdminPrivilegesEnum.ORDERS_WRITE }
        })).JsonAsync();

    /// <summary>
    /// Stores a client id and secret for all four providers through the admin settings endpoint.
    /// Each OAuth test calls this before any callback.
    /// </summary>
    private async Task SetProviderKeysAsync() =>
        await (await (await app.SignInAsync()).PutAsJsonAsync("api/admin/oauth-settings", new
        {
            googleClientId = "g-id", googleClientSecret = "g-secret", facebookAppId = "f-id", facebookAppSecret = "f-secret",
            linkedInClientId = "l-id", linkedInClientSecret = "l-secret", instagramAppId = "i-id", instagramAppSecret = "i-secret"
        })).JsonAsync();

    /// <summary>
    /// Redirects are not followed, so the test receives the 302 itself and can read the token, role
    /// or error from the Location query instead of landing on the front-end page.
    /// </summary>
    private HttpClient NoRedirectClient() => app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    [Fact]
    public async Task OwnAccount_ReadsAndUpdatesProfile()
    {
        var tag = Unique();
        var id = (await AddSubAdminAsync(await app.SignInAsync(), tag, "first-pass")).GetProperty("id").GetInt64();
        var me = await app.SignInAsync($"sub.{tag}@shop.example", "first-pass");

        // "gendre" is the property name the endpoint binds; the gender value is sent together with
        // the name and city in one patch.
        var updated = await (await me.PatchAsJsonAsync($"api/v1/user/update_User_profile/{id}",
            new { name = "Renamed " + tag, city = "Muscat", gendre = Gendre.FEMALE })).JsonAsync();
        var current = await (await me.GetAsync("api/v1/user/current_user")).JsonAsync();

        Assert.Equal("Renamed " + tag, updated.GetProperty("name").GetString());
        Assert.Equal(id, current.GetProperty("id").GetInt64());
        Assert.Equal("Renamed " + tag, current.GetProperty("name").GetString());
        Assert.Equal("Muscat", current.GetProperty("city").GetString());
        // The account was created through add_sub_admin, so its role is ROLE_SUB_ADMIN even though
        // it edits its own profile through the user endpoints.
        Assert.Equal((int)RoleEnum.ROLE_SUB_ADMIN, current.GetProperty("role").GetInt32());
        // 987654321 serves as an id that no test creates; even the client that added the sub-admin
        // gets 404 for it.
        Assert.Equal(HttpStatusCode.NotFound, (await (await app.SignInAsync()).PatchAsJsonAsync("api/v1/user/update_User_profile/987654321", new { name = "x" })).StatusCode);

        // Another signed-in user cannot change this profile.
        var (other, otherPassword) = await SalesData.UserAsync(app);
        var stranger = await app.SignInAsync(other.Username, otherPassword);
        // A plain user gets 403 for someone else's profile, and reading the profile again shows
        // the name that was set earlier.
        Assert.Equal(HttpStatusCode.Forbidden, (await stranger.PatchAsJsonAsync($"api/v1/user/update_User_profile/{id}", new { name = "Taken" })).StatusCode);
        Assert.Equal("Renamed " + tag, (await (await me.GetAsync("api/v1/user/current_user")).JsonAsync()).GetProperty("name").GetString());
    }

    [Fact]
    public async Task UpdatePassword_ChecksOldOne_NewOneSignsIn()
    {
        var tag = Unique();
        var id = (await AddSubAdminAsync(await app.SignInAsync(), tag, "old-pass")).GetProperty("id").GetInt64();
        var me = await app.SignInAsync($"sub.{tag}@shop.example", "old-pass");
        var (other, otherPassword) = await SalesData.UserAsync(app);
        var stranger = await app.SignInAsync(other.Username, otherPassword);
        // The stranger sends the correct old password and is still refused, so the refusal depends
        // on whose account it is and not on the password.
        Assert.Equal(HttpStatusCode.Forbidden, (await stranger.PatchAsJsonAsync($"api/v1/user/update_password/{id}", new { oldPassword = "old-pass", newPassword = "taken" })).StatusCode);

        var wrong = await me.PatchAsJsonAsync($"api/v1/user/update_password/{id}", new { oldPassword = "nope", newPassword = "new-pass" });
        // A wrong old password answers 406 with a plain-text body rather than JSON, so the body is
        // read as a string.
        Assert.Equal(HttpStatusCode.NotAcceptable, wrong.StatusCode);
        Assert.Equal("Old password is not correct.", await wrong.Content.ReadAsStringAsync());

        await (await me.PatchAsJsonAsync($"api/v1/user/update_password/{id}", new { oldPassword = "old-pass", newPassword = "new-pass" })).JsonAsync();
        // A fresh client with no bearer token tries the old password. The 401 shows the change
        // replaced it, and the sign-in that follows with "new-pass" shows the new one works.
        var old = await app.CreateClient().PostAsJsonAsync("api/v1/user/sign_in", new { loginIdentifier = $"sub.{tag}@shop.example", password = "old-pass" });

        Assert.Equal(HttpStatusCode.Unauthorized, old.StatusCode);
        await app.SignInAsync($"sub.{tag}@shop.example", "new-pass");
    }

    [Fact]
    public async Task OAuthCallbacks_CreateUserAndRedirectWithToken()
    {
        await SetProviderKeysAsync();
        // Instagram is left out of this loop and tested in the next method. Each round uses a
        // fresh login, so every callback meets an email that no account holds yet.
        foreach (var provider in new[] { "google", "facebook", "linkedin" })
        {
            var login = provider + Unique();
            // A code of the form code-{login} yields the profile email {login}@example.com, which
            // the test checks against current_user below.
            var response = await NoRedirectClient().GetAsync($"api/v1/oauth/{provider}/callback?code=code-{login}");

            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            var query = QueryHelpers.ParseQuery(response.Headers.Location!.Query);
            Assert.Equal("ROLE_USER", query["role"].ToString());
            var client = app.CreateClient();
            // The token taken from the redirect query is used on its own as the bearer token,
            // which shows the callback issues a working sign-in token.
            client.DefaultRequestHeaders.Authorization = new("Bearer", query["token"].ToString());
            var me = await (await client.GetAsync("api/v1/user/current_user")).JsonAsync();
            Assert.Equal($"{login}@example.com", me.GetProperty("email").GetString());
            Assert.Equal((int)RoleEnum.ROLE_USER, me.GetProperty("role").GetInt32());
        }
    }

    [Fact]
    public async Task OAuth_InstagramSignsIn_OtherProviderEmailAndUnknownCodeRefused()
    {
        await SetProviderKeysAsync();
        var login = "insta" + Unique();
        using (var scope = app.Services.CreateScope())
        {
            // Instagram goes through InstagramOAuthService in a scope rather than through HTTP.
            // Its user's email is {login}@instagram.com, not @example.com as for the other
            // providers.
            var (user, token, error) = await app.Service<InstagramOAuthService>(scope).HandleLoginCallbackAsync($"code-{login}");
            Assert.Null(error);
            Assert.Equal($"{login}@instagram.com", user!.Email);
            Assert.Equal(Provider.INSTAGRAM, user.Provider);
            // Decoding the returned token through UserService gives back the username of the
            // created user.
            Assert.Equal(user.Username, app.Service<UserService>(scope).GetUserNameFromToken(token!));
        }

        var taken = "taken" + Unique();
        // The first Google callback makes a Google user whose email is {taken}@example.com.
        // Facebook then presents the same code, and therefore the same email, and is refused.
        await NoRedirectClient().GetAsync($"api/v1/oauth/google/callback?code=code-{taken}");
        var refused = await NoRedirectClient().GetAsync($"api/v1/oauth/facebook/callback?code=code-{taken}");
        var unknown = await NoRedirectClient().GetAsync("api/v1/oauth/google/callback?code=bogus");

        Assert.Equal("Email already registered via GOOGLE.", QueryHelpers.ParseQuery(refused.Headers.Location!.Query)["error"].ToString());
        // Errors are sent to the front end's /oauth/error page with the message in the "error"
        // query parameter.
        Assert.StartsWith("https://printshop.example/oauth/error", refused.Headers.Location.ToString());
        // "bogus" lacks the code- prefix, so the Google exchange fails and the message names the
        // provider.
        Assert.Equal("Google code exchange failed.", QueryHelpers.ParseQuery(unknown.Headers.Location!.Query)["error"].ToString());

        // A deactivated account gets no token from its provider either.
        long takenId;
        using (var scope = app.Services.CreateScope())
            takenId = (await app.Service<UserService>(scope).FindByEmailAsync($"{taken}@example.com"))!.Id;
        // The Google user starts out active, so a single toggle deactivates it. A second Google
        // callback for the same login is then refused instead of issuing a token.
        await (await (await app.SignInAsync()).PatchAsync($"api/v1/customers/toggle-active/{takenId}", null)).JsonAsync();
        var deactivated = await NoRedirectClient().GetAsync($"api/v1/oauth/google/callback?code=code-{taken}");
        Assert.Equal("Account is deactivated.", QueryHelpers.ParseQuery(deactivated.Headers.Location!.Query)["error"].ToString());
    }

    /// <summary>
    /// Saves the customer directly through UserService in its own scope, skipping HTTP. The account
    /// gets ROLE_USER and the password "cust-pass", which the tests later use to try signing in.
    /// </summary>
    private async Task<User> SaveCustomerAsync(string tag, string? phone = null)
    {
        using var scope = app.Services.CreateScope();
        return await app.Service<UserService>(scope).SaveUserAsync(new User
        {
            Username = "cust_" + tag, Name = "Customer " + tag, Email = $"cust.{tag}@shop.example",
            Password = "cust-pass", PhoneNumber = phone, Role = RoleEnum.ROLE_USER
        });
    }

    [Fact]
    public async Task Customers_ListSearchToggleAndUpdate()
    {
        var tag = Unique();
        var customer = await SaveCustomerAsync(tag);
        var admin = await app.SignInAsync();
        // A sub-admin with the same tag is added on purpose. The search for {tag} matches both
        // cust_{tag} and sub.{tag}@..., so a totalCount of 1 shows that the customers list leaves
        // sub-admins out.
        await AddSubAdminAsync(admin, tag, "pass");

        var page = await (await admin.GetAsync($"api/v1/customers/get_all_customers?search={tag}&size=10")).JsonAsync();
        Assert.Equal(1, page.GetProperty("totalCount").GetInt32());
        Assert.Equal(customer.Id, page.GetProperty("items")[0].GetProperty("id").GetInt64());

        // The customer starts active, so one toggle turns it off. The sign-in right after it then
        // fails with 401.
        var toggled = await (await admin.PatchAsync($"api/v1/customers/toggle-active/{customer.Id}", null)).JsonAsync();
        var signIn = await app.CreateClient().PostAsJsonAsync("api/v1/user/sign_in", new { loginIdentifier = customer.Email, password = "cust-pass" });
        Assert.False(toggled.GetProperty("active").GetBoolean());
        Assert.Equal(HttpStatusCode.Unauthorized, signIn.StatusCode);

        var info = await (await admin.PatchAsJsonAsync($"api/v1/customers/customer-basic-info/{customer.Id}",
            new { email = $"new.{tag}@shop.example", phoneNumber = "+968" + tag })).JsonAsync();
        var found = await (await admin.GetAsync($"api/v1/customers/get_all_customers?search=new.{tag}")).JsonAsync();
        Assert.Equal($"new.{tag}@shop.example", info.GetProperty("email").GetString());
        Assert.Equal("+968" + tag, found.GetProperty("items")[0].GetProperty("phoneNumber").GetString());
        Assert.Equal("Customer " + tag, found.GetProperty("items")[0].GetProperty("name").GetString());
    }

    [Fact]
    public async Task CustomerBasicInfo_RefusesTakenEmailOrPhoneAndUnknownId()
    {
        var tag = Unique();
        var customer = await SaveCustomerAsync(tag);
        // A second customer, tagged {tag}b, holds the phone "+1"+tag, so that number is already
        // taken when the first customer tries to use it.
        await SaveCustomerAsync(tag + "b", "+1" + tag);
        var admin = await app.SignInAsync();

        var email = await admin.PatchAsJsonAsync($"api/v1/customers/customer-basic-info/{customer.Id}", new { email = "ADMIN@printshop.example" });
        // The name "changed" is sent together with the taken phone. The search below still finds
        // "Customer {tag}", so the refused patch changed nothing.
        var phone = await admin.PatchAsJsonAsync($"api/v1/customers/customer-basic-info/{customer.Id}", new { phoneNumber = "+1" + tag, name = "changed" });
        var unknown = await admin.PatchAsJsonAsync("api/v1/customers/customer-basic-info/987654321", new { name = "x" });
        var toggleUnknown = await admin.PatchAsync("api/v1/customers/toggle-active/987654321", null);

        Assert.Equal(HttpStatusCode.NotAcceptable, email.StatusCode);
        Assert.Equal("Email already exists", await email.Content.ReadAsStringAsync());
        Assert.Equal("Phone number already exists", await phone.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, toggleUnknown.StatusCode);
        var page = await (await admin.GetAsync($"api/v1/customers/get_all_customers?search=cust.{tag}@")).JsonAsync();
        Assert.Equal("Customer " + tag, page.GetProperty("items")[0].GetProperty("name").GetString());
    }

    [Fact]
    public async Task SubAdmins_PrivilegesAddUpdateList()
    {
        var tag = Unique();
        var admin = await app.SignInAsync();
        var privileges = await (await admin.GetAsync("api/SubAdmin/get-subadmin-privileges")).JsonAsync();
        var first = privileges[0];
        // Each entry pairs a display name ("Dashboard Stats Read") with the enum member's name.
        // The array length is checked against the enum's size to show that every member is listed.
        Assert.Equal("Dashboard Stats Read", first.GetProperty("privilegeName").GetString());
        Assert.Equal("DASHBOARD_STATS_READ", first.GetProperty("privilegeValue").GetString());
        Assert.Equal(Enum.GetValues<SubAdminPrivilegesEnum>().Length, privileges.GetArrayLength());

        var added = await AddSubAdminAsync(admin, tag, "sub-pass", "+2" + tag);
        var id = added.GetProperty("id").GetInt64();
        Assert.Equal((int)RoleEnum.ROLE_SUB_ADMIN, added.GetProperty("role").GetInt32());
        var subAdmin = await app.SignInAsync($"sub.{tag}@shop.example", "sub-pass");
        Assert.Equal(id, (await (await subAdmin.GetAsync("api/v1/user/current_user")).JsonAsync()).GetProperty("id").GetInt64());

        // Sets the privileges to INVOICES_READ alone. The check at the end of the test finds
        // exactly that one value, so the update replaces the two granted at creation instead of
        // adding to them.
        await (await admin.PutAsJsonAsync($"api/SubAdmin/update_sub_admin_privileges/{id}",
            new { privileges = new[] { SubAdminPrivilegesEnum.INVOICES_READ } })).JsonAsync();
        // Only an admin grants privileges or adds sub-admins.
        Assert.Equal(HttpStatusCode.Forbidden, (await subAdmin.PutAsJsonAsync($"api/SubAdmin/update_sub_admin_privileges/{id}",
            new { privileges = Enum.GetValues<SubAdminPrivilegesEnum>() })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await subAdmin.PostAsJsonAsync("api/SubAdmin/add_sub_admin", new { name = "x", email = $"made.{tag}@shop.example", password = "p" })).StatusCode);
        // Listing sub-admins is allowed for the sub-admin, and searching its own tag returns only
        // its own record.
        var page = await (await subAdmin.GetAsync($"api/SubAdmin/get_sub_admins?search={tag}")).JsonAsync();
        var listed = Assert.Single(page.GetProperty("items").EnumerateArray());
        Assert.Equal(id, listed.GetProperty("id").GetInt64());
        Assert.Equal([(int)SubAdminPrivilegesEnum.INVOICES_READ], listed.GetProperty("subAdminsPrivilegesList").EnumerateArray().Select(p => p.GetInt32()));
    }

    [Fact]
    public async Task AddSubAdmin_RefusesEmptyFieldsTakenEmailAndPhone()
    {
        var tag = Unique();
        var admin = await app.SignInAsync();
        await AddSubAdminAsync(admin, tag, "pass", "+3" + tag);

        // Returns the status code together with the raw text body, so each refusal below can be
        // compared as one tuple.
        async Task<(HttpStatusCode, string)> Add(object body)
        {
            var response = await admin.PostAsJsonAsync("api/SubAdmin/add_sub_admin", body);
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        Assert.Equal((HttpStatusCode.NotAcceptable, "Email and password can't be null or empty."), await Add(new { name = "a", email = "x@y.z", password = "" }));
        // "SUB." in capitals still collides with the sub.{tag} address added above, so the
        // existing-email check ignores case.
        Assert.Equal((HttpStatusCode.NotAcceptable, "Email already exists."), await Add(new { name = "a", email = $"SUB.{tag}@shop.example", password = "p" }));
        Assert.Equal((HttpStatusCode.NotAcceptable, "Phone number already exists."), await Add(new { name = "a", email = $"other.{tag}@shop.example", password = "p", phoneNumber = "+3" + tag }));
        // An unknown id gives 404 even when the privilege list sent is empty.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PutAsJsonAsync("api/SubAdmin/update_sub_admin_privileges/987654321", new { privileges = Array.Empty<int>() })).StatusCode);
    }
}
