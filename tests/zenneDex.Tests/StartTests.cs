/*
 * Checks that the host starts with its schema migrated and its languages seeded, that the seeded
 * admin can sign in while wrong or missing credentials get 401, and that the public currency list
 * is served.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using zenneDex.Data;

namespace zenneDex.Tests;

[Collection("app")]
public class StartTests(AppFactory app)
{
    [Fact]
    public async Task Start_AppliesSchemaAndAnswersHealth()
    {
        var response = await app.CreateClient().GetAsync("health");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        using var scope = app.Services.CreateScope();
        var context = app.Service<DataContext>(scope);
        // Entity Framework migration ids start with a 14-digit timestamp and an underscore, so
        // [15..] leaves the migration name, and exactly one migration is applied.
        Assert.Equal(["InitialDatabaseSetup"], (await context.Database.GetAppliedMigrationsAsync()).Select(m => m[15..]));
        Assert.Equal(["ar", "en", "fr"], await context.Languages.Select(l => l.Tag).OrderBy(t => t).ToListAsync());
    }

    [Fact]
    public async Task SignIn_SeededAdminReadsCurrentUser_WrongPasswordRefused()
    {
        var admin = await app.SignInAsync("admin@printshop.example");
        var me = await (await admin.GetAsync("api/v1/user/current_user")).JsonAsync();
        // Signing in with the wrong password for "admin" must give 401 rather than a token.
        var wrong = await app.CreateClient().PostAsJsonAsync("api/v1/user/sign_in", new { loginIdentifier = "admin", password = "not-it" });

        Assert.Equal("admin@printshop.example", me.GetProperty("email").GetString());
        // The seeded admin's role is 0 in the JSON.
        Assert.Equal(0, me.GetProperty("role").GetInt32());
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.CreateClient().GetAsync("api/v1/user/current_user")).StatusCode);
    }

    [Fact]
    public async Task Currencies_ListsTheShippedFile()
    {
        var currencies = await (await app.CreateClient().GetAsync("api/Public/get-all-currencies")).JsonAsync();

        var omr = currencies.EnumerateArray().Single(c => c.GetProperty("code").GetString() == "OMR");
        // The currency list has exactly 24 entries, and OMR is the one marked as the default.
        Assert.Equal(24, currencies.GetArrayLength());
        Assert.Equal("Omani Rial", omr.GetProperty("english_name").GetString());
        Assert.True(omr.GetProperty("isDefault").GetBoolean());
    }
}
