/*
 * Hosts the web program in-process for tests, on its own PostgreSQL database. The constructor
 * drops that database so a run starts without rows left over from an earlier one. ConfigureWebHost
 * then points the program at it under the StandIns environment. SignInAsync returns a client
 * carrying a bearer token, and JsonAsync fails a test with the status and body before it parses
 * anything.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace zenneDex.Tests;

/// <summary>
/// The program as it starts itself, on a fresh PostgreSQL database and the stand-ins that
/// stubs/start.sh runs (settings from appsettings.StandIns.json).
/// </summary>
public class AppFactory : WebApplicationFactory<Program>
{
    private const string Postgres = "Host=localhost;Port=5432;Username=postgres;Password=postgres";
    /// <summary>
    /// Set ZENNEDEX_TEST_DB to run against a database with another name.
    /// </summary>
    private static readonly string Database = Environment.GetEnvironmentVariable("ZENNEDEX_TEST_DB") ?? "zennedex_test";

    public AppFactory()
    {
        // Connects to the postgres database, because PostgreSQL cannot drop the database the
        // session is connected to.
        using var connection = new NpgsqlConnection(Postgres + ";Database=postgres");
        connection.Open();
        // FORCE ends other sessions on the database, so the drop does not fail while they are
        // still open.
        new NpgsqlCommand($"DROP DATABASE IF EXISTS {Database} WITH (FORCE)", connection).ExecuteNonQuery();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseEnvironment("StandIns");
        builder.UseSetting("ConnectionStrings:DefaultConnection", Postgres + ";Database=" + Database);
    }

    public T Service<T>(IServiceScope scope) where T : notnull => scope.ServiceProvider.GetRequiredService<T>();

    public async Task<HttpClient> SignInAsync(string login = "admin", string password = "change-me-admin")
    {
        var client = CreateClient();
        var response = await client.PostAsJsonAsync("api/v1/user/sign_in", new { loginIdentifier = login, password });
        response.EnsureSuccessStatusCode();
        var token = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }
}

/// <summary>
/// Test classes marked [Collection("app")] share one AppFactory, so the drop runs once for all of
/// them.
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFactory> { }

public static class JsonExtensions
{
    public static async Task<JsonElement> JsonAsync(this HttpResponseMessage response)
    {
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode}: {await response.Content.ReadAsStringAsync()}");
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }
}
