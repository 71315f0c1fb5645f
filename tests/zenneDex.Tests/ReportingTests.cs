/*
 * Tests reporting and messaging services resolved straight from a DI scope. They cover
 * StatsService figures and its PDF, product sales stats, the dashboard totals, the Quartz report
 * job that mails PDFs, NotificationService storage and read state, Firebase push, Twilio SMS and
 * the shipping service. SeedSalesAsync writes a fixed set of users, orders and invoices around one
 * day, marked with a random tag so assertions can pick out its rows; the all-time dashboard tests
 * compare differences from totals read before seeding. The report and SMS tests first change admin
 * settings over HTTP, then check the outcome in mail files or in a client that records Twilio
 * requests.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using FirebaseAdmin.Messaging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MimeKit;
using Quartz;
using Quartz.Impl.Matchers;
using Quartz.Listener;
using Twilio;
using Twilio.StandIn;
using zenneDex.Data;
using zenneDex.DTOs;
using zenneDex.Entities;
using zenneDex.Enums;
using zenneDex.Requests;
using zenneDex.Responses;
using zenneDex.Services;

namespace zenneDex.Tests;

/// <summary>
/// Shares the AppFactory fixture with the other "app" classes, so the database already holds rows
/// from other tests.
/// </summary>
[Collection("app")]
public class ReportingTests(AppFactory app)
{
    /// <summary>
    /// Midnight UTC of the given day, the point from which every seeded timestamp is offset.
    /// </summary>
    private static DateTime Utc(int year, int month, int day) => new(year, month, day, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// The tag goes into the username, email and name, so each user is unique; the creation time
    /// defaults to now.
    /// </summary>
    private static User NewUser(string tag, DateTime? at = null) => new()
    {
        Username = "u" + tag, Email = $"{tag}@example.com", Password = "x", Name = "Sara " + tag,
        PhoneNumber = "0096891234567", Role = RoleEnum.ROLE_USER, Timestamp = at ?? DateTime.UtcNow
    };

    /// <summary>
    /// Carries the tag and the rows that tests refer to after seeding.
    /// </summary>
    private record Sales(string Tag, SellableProduct Mug, CustomizableProduct Card, Order Paid, Order Late);

    // On the given day: a new customer, a paid invoice of 30 (2 mugs at 5, 1 card at 20, 4 lines of
    // no product), an unpaid order late that day, a refund dated that day of an older invoice of
    // 7.5; just outside: an order and a paid invoice of 100 at midnight after, a customer that day.
    private static async Task<Sales> SeedSalesAsync(DataContext db, DateTime day)
    {
        // The first 10 hex characters of a new Guid, used to keep names and usernames apart across
        // runs.
        var tag = Guid.NewGuid().ToString("N")[..10];
        var category = new ProductCategory { Name = [new() { LanguageTag = "en", Value = "Cat " + tag }], Timestamp = day };
        var mug = new SellableProduct
        {
            Names = [new() { LanguageTag = "ar", Value = "كوب " + tag }, new() { LanguageTag = "en", Value = "Mug " + tag }],
            Price = 5, Category = category, CreatedAt = day, UpdatedAt = day
        };
        var card = new CustomizableProduct { Names = [new() { LanguageTag = "en", Value = "Card " + tag }], BasePrice = 20, Category = category, Timestamp = day };
        var customer = NewUser(tag, day.AddHours(10));
        Order NewOrder(DateTime at, decimal total, OrderStatus status, params OrderItem[] items) =>
            new() { User = customer, Timestamp = at, TotalAmount = total, Status = status, OrderItems = items.ToList() };
        // An invoice copies its order's total and reuses the order's items as its invoice items.
        Invoice NewInvoice(Order order, InvoiceStatus status, DateTime at) =>
            new() { User = customer, Order = order, Status = status, TotalAmount = order.TotalAmount, Timestamp = at, InvoiceItems = order.OrderItems };

        // Paid total 30 = 2 × 5 for the mugs + 1 × 20 for the card + 4 × 0 for the line with no
        // product.
        var paid = NewOrder(day.AddHours(8), 30, OrderStatus.PAID,
            new() { SellableProduct = mug, Quantity = 2, UnitPrice = 5 },
            new() { CustomizableProduct = card, Quantity = 1, UnitPrice = 20 },
            new() { Quantity = 4, UnitPrice = 0 });
        // At 23:30 this order still falls within the day; its total of 50 is 10 mugs at 5.
        var late = NewOrder(day.AddHours(23.5), 50, OrderStatus.PENDING, new OrderItem { SellableProduct = mug, Quantity = 10, UnitPrice = 5 });
        // Exactly midnight of the next day, so it is left out of one-day ranges. Its 9 mugs at 10
        // give 90 of item revenue, while the order total is 100.
        var nextDay = NewOrder(day.AddDays(1), 100, OrderStatus.PAID, new OrderItem { SellableProduct = mug, Quantity = 9, UnitPrice = 10 });
        // Dated ten days earlier and without items; only its refund, dated noon of the seeded day,
        // falls inside the range.
        var older = NewOrder(day.AddDays(-10), 7.5m, OrderStatus.PENDING);
        // The second user is created at midnight after the day, so it is not counted as a new
        // customer of the day.
        db.AddRange(NewUser(tag + "n", day.AddDays(1)),
            NewInvoice(paid, InvoiceStatus.PAID, day.AddHours(9)),
            NewInvoice(late, InvoiceStatus.SUBMITTED, day.AddHours(23.5)),
            NewInvoice(nextDay, InvoiceStatus.PAID, day.AddDays(1)),
            new Invoice { User = customer, Order = older, Status = InvoiceStatus.REFUNDED, TotalAmount = 7.5m, Timestamp = day.AddDays(-10), RefundDate = day.AddHours(12) });
        await db.SaveChangesAsync();
        return new Sales(tag, mug, card, paid, late);
    }

    /// <summary>
    /// Latin-1 maps each byte to one character, so PDF bytes can be searched as text.
    /// </summary>
    private static string Latin1(byte[] bytes) => Encoding.Latin1.GetString(bytes);

    [Fact]
    public async Task Stats_AdminStatsCoverTheWholeEndDay_AndThePdfHoldsTheFigures()
    {
        using var scope = app.Services.CreateScope();
        var stats = app.Service<StatsService>(scope);
        var day = Utc(2001, 3, 10);
        var sales = await SeedSalesAsync(app.Service<DataContext>(scope), day);

        // Start and end are the same midnight, yet the order at 23:30 is counted, so the end
        // covers its whole day. The next-day order at midnight is not.
        var result = await stats.GetAdminStatsAsync(day, day);
        var pdf = Latin1(stats.GenerateStatsPdf(result, "Stats of " + sales.Tag));

        Assert.Equal(2, result.TotalOrder);
        Assert.Equal(1, result.TotalPaidOrder);
        Assert.Equal(30, result.TotalPaidAmount);
        // The refund is counted by its refund date, even though its invoice is ten days older.
        Assert.Equal(7.5, result.RefundAmounts);
        Assert.Equal(1, result.TotalNewCustomers);
        // Only the paid order's items are counted, so the late order's 10 mugs are absent. The
        // line with no product is named "Unknown Product", and names are sorted descending so the
        // comparison does not depend on the order returned.
        Assert.Equal([("Unknown Product", 4), ("Mug " + sales.Tag, 2), ("Card " + sales.Tag, 1)],
            result.OrderItems.Select(i => (i.Name, i.Quantity)).OrderByDescending(i => i.Name));
        Assert.StartsWith("%PDF-", pdf);
        // Each figure appears as a PDF text operator "(text) Tj", with amounts written to two
        // decimals followed by OMR.
        foreach (var line in new[] { "Stats of " + sales.Tag, "Total Orders: 2", "Paid Orders: 1", "New Customers: 1",
                     "Paid Amount: 30.00 OMR", "Refunded: 7.50 OMR", "Mug " + sales.Tag, "Unknown Product" })
            Assert.Contains($"({line}) Tj", pdf);

        // A range of one day before holds none of it; no paid amount means no product breakdown.
        var before = await stats.GetAdminStatsAsync(day.AddDays(-1), day.AddDays(-1));
        // An empty day gives zero counts and no items, and the PDF then leaves out its product
        // breakdown section.
        Assert.Equal((0, 0, 0.0, 0), (before.TotalOrder, before.TotalPaidOrder, before.TotalPaidAmount, before.OrderItems.Count));
        Assert.DoesNotContain("Product Breakdown", Latin1(stats.GenerateStatsPdf(before, "Empty")));
    }

    [Fact]
    public async Task Stats_ProductStats_SellableCustomizableOrBoth_PagedFromOne()
    {
        using var scope = app.Services.CreateScope();
        var stats = app.Service<StatsService>(scope);
        var day = Utc(2002, 5, 20);
        var sales = await SeedSalesAsync(app.Service<DataContext>(scope), day);
        string Name(ProductStatDto p) => p.Names.Single(n => n.LanguageTag == "en").Value;

        // The end is the last tick of the day, so the next-day order at midnight is excluded.
        var sellable = await stats.GetProductStatsAsync(true, day, day.AddDays(1).AddTicks(-1), 1, 10);
        var customizable = await stats.GetProductStatsAsync(false, day, day.AddDays(1).AddTicks(-1), 1, 10);
        // A null kind includes both sellable and customizable products; with a page size of 1, the
        // card is on the first page and the mug on the second.
        var first = await stats.GetProductStatsAsync(null, day, day.AddDays(1).AddTicks(-1), 1, 1);
        var second = await stats.GetProductStatsAsync(null, day, day.AddDays(1).AddTicks(-1), 2, 1);
        // Ending exactly at the next midnight takes in the next-day order: 2 + 9 = 11 mugs and 10
        // + 90 = 100 of revenue.
        var twoDays = await stats.GetProductStatsAsync(true, day, day.AddDays(1), 1, 10);

        // The late order's 10 mugs are not counted, leaving 2 units and 10 of revenue from the
        // paid order.
        var mug = Assert.Single(sellable.Items);
        Assert.Equal(("Mug " + sales.Tag, 2, 10m), (Name(mug), mug.UnitsSold, mug.Revenue));
        // Product stats carry every localized name of the product, here the two of the mug.
        Assert.Equal(2, mug.Names.Count);
        var card = Assert.Single(customizable.Items);
        Assert.Equal(("Card " + sales.Tag, 1, 20m), (Name(card), card.UnitsSold, card.Revenue));
        Assert.Equal((2, "Card " + sales.Tag), (first.TotalCount, Name(Assert.Single(first.Items))));
        // CurrentPage comes back as 2 for the second request, so pages are numbered from 1.
        Assert.Equal((2, 2, "Mug " + sales.Tag), (second.TotalCount, second.CurrentPage, Name(Assert.Single(second.Items))));
        Assert.Equal((11, 100m), (Assert.Single(twoDays.Items).UnitsSold, twoDays.Items[0].Revenue));
    }

    [Fact]
    public async Task Stats_DashboardAndGeneralStats_CountAllTime_ListEveryStatus()
    {
        using var scope = app.Services.CreateScope();
        var stats = app.Service<StatsService>(scope);
        var dashboardBefore = await stats.GetDashboardStatsAsync();
        var generalBefore = await stats.GetGeneralDashboardStatsAsync();

        await SeedSalesAsync(app.Service<DataContext>(scope), Utc(2003, 7, 1));
        var dashboard = await stats.GetDashboardStatsAsync();
        var general = await stats.GetGeneralDashboardStatsAsync();

        // Seeding adds 4 orders, 130 of revenue from the paid invoices (30 + 100), 2 customers,
        // and 2 pending orders (the late and the older one).
        Assert.Equal((4, 130.0, 2, 2), (dashboard.TotalOrders - dashboardBefore.TotalOrders, dashboard.TotalRevenue - dashboardBefore.TotalRevenue,
            dashboard.TotalCustomers - dashboardBefore.TotalCustomers, dashboard.PendingOrders - dashboardBefore.PendingOrders));
        Assert.Equal((4, 130.0, 2), (general.TotalOrders - generalBefore.TotalOrders, general.TotalRevenue - generalBefore.TotalRevenue,
            general.TotalUsersNumber - generalBefore.TotalUsersNumber));
        Assert.True(general.AvgOrdersAmount > 0);
        // Every OrderStatus name is listed in enum order, including statuses with a count of zero.
        Assert.Equal(Enum.GetNames<OrderStatus>(), general.OrderStatusCounts.Select(s => s.StatusName));
        int Count(GeneralStatsResponse r, OrderStatus s) => r.OrderStatusCounts.Single(c => c.StatusName == s.ToString()).Count;
        Assert.Equal((2, 2, 0), (Count(general, OrderStatus.PAID) - Count(generalBefore, OrderStatus.PAID),
            Count(general, OrderStatus.PENDING) - Count(generalBefore, OrderStatus.PENDING),
            Count(general, OrderStatus.SHIPPED) - Count(generalBefore, OrderStatus.SHIPPED)));
    }

    /// <summary>
    /// Releases Done once for each finished run of the job, whether or not the run threw. The
    /// unique Name lets the test remove exactly this listener.
    /// </summary>
    private class JobRuns : JobListenerSupport
    {
        public override string Name { get; } = "report-test-" + Guid.NewGuid();
        public SemaphoreSlim Done { get; } = new(0);

        public override Task JobWasExecuted(IJobExecutionContext context, JobExecutionException? jobException, CancellationToken cancellationToken = default)
        {
            Done.Release();
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Walks up from the test output folder to the folder that holds src/zenneDex.csproj, and reads
    /// mail files from .run/mail under it.
    /// </summary>
    private static string MailDir()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "src", "zenneDex.csproj"))) dir = dir.Parent!;
        return Path.Combine(dir.FullName, ".run", "mail");
    }

    [Fact]
    public async Task ReportJob_UnderQuartz_MailsThePdfToEachAddress_DisabledPeriodSendsNothing()
    {
        var addresses = new[] { $"boss-{Guid.NewGuid():N}@example.com", $"accounts-{Guid.NewGuid():N}@example.com" };
        var admin = await app.SignInAsync();
        // Only daily reports are enabled, so the weekly run triggered below must mail nothing.
        var patch = await admin.PatchAsJsonAsync("api/admin/oauth-settings/report-mails-settings",
            new { dailyReports = true, weeklyReports = false, monthlyReports = false, yearlyReports = false, adminEmailList = addresses });
        await patch.JsonAsync();

        var scheduler = await app.Services.GetRequiredService<ISchedulerFactory>().GetScheduler();
        var jobKey = new JobKey(nameof(ReportSchedulerJob));
        var runs = new JobRuns();
        // The listener matches only this job's key, so runs of other jobs do not release the
        // semaphore.
        scheduler.ListenerManager.AddJobListener(runs, KeyMatcher<JobKey>.KeyEquals(jobKey));
        try
        {
            // Both runs are triggered and then both are awaited, for up to 60 seconds each.
            await scheduler.TriggerJob(jobKey, new JobDataMap { ["ReportType"] = "WEEKLY" });
            await scheduler.TriggerJob(jobKey, new JobDataMap { ["ReportType"] = "DAILY" });
            for (var i = 0; i < 2; i++)
                Assert.True(await runs.Done.WaitAsync(TimeSpan.FromSeconds(60)), "the report job did not run");
        }
        finally
        {
            // Removing the listener in finally keeps it from outliving the test when a wait fails.
            scheduler.ListenerManager.RemoveJobListener(runs.Name);
        }

        // The mail folder is shared, so only messages sent to this run's unique addresses are
        // kept.
        var mails = Directory.GetFiles(MailDir(), "*.eml").Select(f => MimeMessage.Load(f))
            .Where(m => m.To.Mailboxes.Any(a => addresses.Contains(a.Address))).ToList();
        // One mail per address, each sent to a single recipient; this also shows the weekly run
        // sent none.
        Assert.Equal(addresses.Order(), mails.Select(m => m.To.Mailboxes.Single().Address).Order());
        foreach (var mail in mails)
        {
            Assert.Equal("Daily print report", mail.Subject);
            Assert.Equal("reports@mailer.example", mail.From.Mailboxes.Single().Address);
            var attachment = Assert.IsType<MimePart>(Assert.Single(mail.Attachments));
            Assert.Equal("application/pdf", attachment.ContentType.MimeType);
            Assert.StartsWith("Daily_print_report_", attachment.FileName);
            using var pdf = new MemoryStream();
            attachment.Content.DecodeTo(pdf);
            var text = Latin1(pdf.ToArray());
            Assert.StartsWith("%PDF-", text);
            // The title carries today's date as dd/MM/yyyy, with its parentheses escaped by
            // backslashes as PDF string literals require.
            Assert.Contains($"(This is a Daily Report of Print Dashboard \\({DateTime.UtcNow:dd/MM/yyyy}\\)) Tj", text);
            Assert.Contains("(Total Orders: ", text);
        }
    }

    [Fact]
    public async Task Notifications_SaveFindPageCountAndRead_OnlyTheReceiverReads()
    {
        using var scope = app.Services.CreateScope();
        var db = app.Service<DataContext>(scope);
        var notifications = app.Service<NotificationService>(scope);
        var tag = Guid.NewGuid().ToString("N")[..10];
        var (me, other) = (NewUser(tag), NewUser(tag + "o"));
        db.Users.AddRange(me, other);
        await db.SaveChangesAsync();
        var start = DateTime.UtcNow;
        var mine = new List<NotificationModel>();
        // Six statuses; the unread count below covers only the first three.
        var statuses = new[] { states.WAITING, states.DELIVERED, states.SENDING, states.READ, states.RECEIVED, states.OUT };
        for (var i = 0; i < statuses.Length; i++)
            mine.Add(await notifications.SaveAsync(new NotificationModel { ReciverId = me.Id, Subject = $"n{i}", Status = statuses[i], Timestmp = start.AddMinutes(i) }));
        var foreign = await notifications.SaveAsync(new NotificationModel { ReciverId = other.Id, Subject = "theirs" });
        // Saving an entity that already has an id updates it, so the count below stays at seven
        // rather than eight.
        mine[0].Subject = "edited";
        await notifications.SaveAsync(mine[0]);
        // Clearing the tracker makes the following reads come from the database instead of cached
        // entities.
        db.ChangeTracker.Clear();

        Assert.Equal("edited", (await notifications.FindByIdAsync(mine[0].Id)).Subject);
        Assert.Equal(7, await db.NotificationModels.CountAsync(n => n.ReciverId == me.Id || n.ReciverId == other.Id));
        // Page 1 with a page size of 4 reports all 6 of this user's notifications in TotalCount,
        // and only the items the assertion names.
        var page = await notifications.AllNotificationByUserAsync(1, 4, me);
        Assert.Equal((6, 1, 4), (page.TotalCount, page.CurrentPage, page.PageSize));
        Assert.Equal(["n1", "edited"], page.Items.Select(n => n.Subject));
        Assert.Equal(3, await notifications.AllUnreadNotificationByUserAsync(me));
        Assert.Equal(mine.Take(3).Select(n => n.Id).Order(), (await notifications.GetUnreadNotificationByUserAsync(me)).Select(n => n.Id).Order());

        // The foreign id is ignored: only the caller's own notification is marked read and
        // returned.
        var read = await notifications.ReadMyWaitingNotificationAsync([mine[1].Id, foreign.Id], me);
        Assert.Equal(mine[1].Id, Assert.Single(read).Id);
        Assert.Equal(2, await notifications.AllUnreadNotificationByUserAsync(me));
        // An empty id list reads every unread notification the caller still has, which leaves the
        // other user's count untouched.
        var rest = await notifications.ReadMyWaitingNotificationAsync([], me);
        Assert.Equal([mine[0].Id, mine[2].Id], rest.Select(n => n.Id).Order());
        Assert.Equal(0, await notifications.AllUnreadNotificationByUserAsync(me));
        Assert.Equal(1, await notifications.AllUnreadNotificationByUserAsync(other));

        // Reading another user's notification throws, while its receiver can read it and the new
        // status is saved to the database.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => notifications.ReadNotificationAsync(foreign.Id, me));
        Assert.Equal(states.READ, (await notifications.ReadNotificationAsync(foreign.Id, other)).Status);
        db.ChangeTracker.Clear();
        Assert.Equal(states.READ, (await db.NotificationModels.SingleAsync(n => n.Id == foreign.Id)).Status);
    }

    [Fact]
    public async Task Push_SendsSubjectContentAndMap_AFailureComesBackAsError()
    {
        using var scope = app.Services.CreateScope();
        var firebase = app.Service<FirebaseNotificationService>(scope);
        var notification = new NotificationModel { Id = 41, SenderId = 7, ReciverId = 9, Subject = "Order shipped", Content = "Your order is on its way", LogUrl = "https://cdn.example/logo.png" };
        var token = "device-" + Guid.NewGuid();

        var id = await firebase.SendNotificationAsync(notification, token);
        // An empty device token does not throw; the failure comes back as a string beginning with
        // "Error: ".
        var error = await firebase.SendNotificationAsync(notification, "");

        // DefaultInstance keeps the sent messages, and they are found by the id that the send
        // returned.
        var message = FirebaseMessaging.DefaultInstance.Sent.Single(s => s.Id == id).Message;
        Assert.Equal((token, "Order shipped", "Your order is on its way"), (message.Token, message.Notification!.Title, message.Notification.Body));
        // The data map holds the ids as strings, and the status "WAITING" appears although the
        // notification never set one.
        Assert.Equal(("41", "7", "9", "https://cdn.example/logo.png", "WAITING"),
            (message.Data!["id"], message.Data["sender"], message.Data["reciver"], message.Data["logoUrl"], message.Data["status"]));
        Assert.StartsWith("Error: ", error);
    }

    [Fact]
    public async Task Sms_FillsTheTemplateAndAddsThePlus_MissingPhoneOrCredentialsSendNothing()
    {
        var (sid, token) = ("AC" + Guid.NewGuid().ToString("N"), "token-" + Guid.NewGuid().ToString("N"));
        var admin = await app.SignInAsync();
        // The SMS settings are saved through the admin API, so GetOrCreateSettingsAsync below
        // reads them back.
        await (await admin.PutAsJsonAsync("api/admin/oauth-settings", new { twilioAccountSid = sid, twilioAuthToken = token, twilioPhoneNumber = "+15005550006" })).JsonAsync();
        // Twilio calls go to a client that records each request instead of sending it.
        var standIn = new StandInTwilioRestClient(sid);
        TwilioClient.Init(sid, token);
        TwilioClient.SetRestClient(standIn);
        using var scope = app.Services.CreateScope();
        var twilio = app.Service<TwilioService>(scope);
        var settings = await app.Service<OAuthSettingsService>(scope).GetOrCreateSettingsAsync();

        // The number is trimmed and gets a leading "+", as the To field shows below.
        await twilio.SendOrderTrackingSmsAsync(settings, " 96891234567 ", "Sara", 42, "CN00000042");
        // A blank number sends nothing, and so do settings without an auth token, so only the
        // first call makes a request.
        await twilio.SendOrderTrackingSmsAsync(settings, "  ", "Sara", 43, "CN00000043");
        await twilio.SendOrderTrackingSmsAsync(new OAuthSettings { TwilioAccountSid = sid, TwilioPhoneNumber = "+15005550006", TwilioShippmentTemplate = "{{1}}" }, "96891234567", "Sara", 44, "CN00000044");

        var request = Assert.Single(standIn.Requests);
        var form = request.PostParams.ToDictionary(p => p.Key, p => p.Value);
        Assert.Equal(("+96891234567", "+15005550006"), (form["To"], form["From"]));
        // The shipment template is filled with the name, the order number and the tracking key.
        Assert.Equal("Hi Sara! Great news: your order #42 has been shipped and is on its way. You can track your package here: " +
                     "https://shipping.example/tracking?awb=CN00000042. Use your tracking key CN00000042 for details.", form["Body"]);
        // The request targets the Messages resource of the account whose sid was configured.
        Assert.EndsWith($"/Accounts/{sid}/Messages.json", request.ConstructUrl().AbsolutePath);
    }

    [Fact]
    public async Task Shipping_LoginShipsPackagesAndReadsProfile_OrderWithoutAddressRefused()
    {
        using var scope = app.Services.CreateScope();
        var db = app.Service<DataContext>(scope);
        var shipping = app.Service<CalviNopressService>(scope);
        // Seeded on today's date; only the paid order gets an address below.
        var sales = await SeedSalesAsync(db, DateTime.UtcNow.Date);
        sales.Paid.UserAddress = new UserAddress { AddressLine1 = "Way 3021", City = "Seeb", Area = "Mawaleh" };
        await db.SaveChangesAsync();
        var items = sales.Paid.OrderItems.ToList();

        // Login answers JSON with the token under data.token, which the later calls pass on.
        var login = JsonDocument.Parse(await shipping.LoginAsync("print-shop", "secret")).RootElement;
        var token = login.GetProperty("data").GetProperty("token").GetString()!;
        // Two packages belong to the paid order's items; the third names an item of the late
        // order.
        var shipped = JsonDocument.Parse(await shipping.ProcessMivifenShipmentAsync(new CreateMivifenShipmentRequest
        {
            OrderId = sales.Paid.Id, ShipperContactName = "Print shop", ShipperMobile = "+968 9111 2222",
            Packages = [new() { OrderItemId = items[0].Id, Weight = 1.5 }, new() { OrderItemId = items[1].Id, Weight = 0.2 }, new() { OrderItemId = sales.Late.OrderItems.Single().Id }]
        }, token)).RootElement;
        var profile = JsonDocument.Parse(await shipping.GetMivifenProfileAsync(token)).RootElement;
        // The late order has no shipping address, so the call throws a plain Exception with the
        // message checked below.
        var refused = await Assert.ThrowsAsync<Exception>(() => shipping.ProcessMivifenShipmentAsync(
            new CreateMivifenShipmentRequest { OrderId = sales.Late.Id, Packages = [new() { OrderItemId = sales.Late.OrderItems.Single().Id }] }, token));

        db.ChangeTracker.Clear();
        var order = await db.Orders.Include(o => o.OrderItems).SingleAsync(o => o.Id == sales.Paid.Id);
        // The order keeps the AWB number the shipment answered with, and is marked shipped with
        // generated reference and batch ids.
        Assert.Equal(shipped.GetProperty("data").GetProperty("order_awb_number").GetString(), order.TrackingNumber);
        Assert.Equal(OrderStatus.SHIPPED, order.Status);
        Assert.StartsWith("PRINT_SHIPP_", order.ShippingRef);
        Assert.StartsWith("BATCH_", order.BatchId);
        // By item id, the first two items of the paid order get PKG- package numbers and the line
        // with no product gets none.
        Assert.Equal([true, true, false], order.OrderItems.OrderBy(i => i.Id).Select(i => i.PackageAwb?.StartsWith("PKG-") == true));
        Assert.Equal("print-shop", profile.GetProperty("data").GetProperty("username").GetString());
        Assert.Equal("Order or Shipping Address not found.", refused.Message);
        // The refused order keeps its PENDING status.
        Assert.Equal(OrderStatus.PENDING, (await db.Orders.SingleAsync(o => o.Id == sales.Late.Id)).Status);
    }
}
