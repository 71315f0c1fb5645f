/*
 * Start-up seeding that checks for existing data before each step, so it adds nothing once the
 * currency table has rows and an admin user exists.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using zenneDex.Entities;
using zenneDex.Enums;
using zenneDex.Services;

namespace zenneDex.Data
{
    /// <summary>
    /// Runs at start: applies the schema, loads the currency list file into an empty table and
    /// creates the first ADMIN from the "Admin" settings when there is none.
    /// </summary>
    public static class DataSeeder
    {
        /// <summary>
        /// Must run inside a scope, as Program.cs does, because DataContext and UserService are
        /// scoped. Migrating first makes sure the tables exist before the queries below.
        /// </summary>
        public static async Task SeedAsync(IServiceProvider services)
        {
            var context = services.GetRequiredService<DataContext>();
            await context.Database.MigrateAsync();

            // The currency file is read only when the table is empty, so later edits to the file
            // never reach a database that already has currencies. Property names in the file are
            // snake_case.
            if (!await context.Currencies.AnyAsync())
            {
                await using var file = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Data", "currencies.json"));
                var list = await JsonSerializer.DeserializeAsync<CurrencyJsonWrapper>(file,
                    new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower });
                context.Currencies.AddRange(list!.Currencies);
                await context.SaveChangesAsync();
            }

            if (!await context.Users.AnyAsync(u => u.Role == RoleEnum.ROLE_ADMIN))
            {
                var admin = services.GetRequiredService<IConfiguration>().GetSection("Admin");
                // The admin is saved through UserService rather than added straight to Users, so
                // SaveUserAsync handles the new user. Name falls back to an empty string, but
                // Username, Email and Password have no fallback.
                await services.GetRequiredService<UserService>().SaveUserAsync(new User
                {
                    Username = admin["Username"]!,
                    Name = admin["Name"] ?? "",
                    Email = admin["Email"]!,
                    Password = admin["Password"]!,
                    Role = RoleEnum.ROLE_ADMIN
                });
            }
        }
    }
}
