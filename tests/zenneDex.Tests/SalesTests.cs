/*
 * Offers, orders, payments, gateway checkout and invoices are tested end to end through the HTTP
 * API of one shared test host, signed in as the seeded admin, a fresh buyer or a second user.
 * SalesData saves the starting rows through the program's own services or DataContext in
 * short-lived DI scopes, with generated names so tests sharing one database never collide.
 * Responses are read as JsonElement and totals are checked against worked sums, often followed by
 * reading rows straight from a new scope. The gateway tests first store checkout settings through
 * the admin settings endpoint, then use a separate static HttpClient to read gateway sessions and
 * mark them paid.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Enums;
using zenneDex.Services;

namespace zenneDex.Tests;

/// <summary>Rows the sales and customization tests start from, saved through the program's services.</summary>
public static class SalesData
{
    /// <summary>
    /// Saves a new ROLE_USER through UserService in its own scope and returns the saved user with
    /// the plain password literal, so callers can sign in as that user. The 10-character slice of a
    /// dashless Guid keeps the username and email unique across tests that share the database.
    /// </summary>
    public static async Task<(User User, string Password)> UserAsync(AppFactory app)
    {
        using var scope = app.Services.CreateScope();
        // "N" formats the Guid as 32 hex digits with no dashes, and [..10] keeps the first ten.
        var tag = Guid.NewGuid().ToString("N")[..10];
        var user = await app.Service<UserService>(scope).SaveUserAsync(new User
        {
            Username = $"buyer_{tag}", Name = "Buyer", Email = $"buyer_{tag}@example.com",
            Password = "buyer-pass", Role = RoleEnum.ROLE_USER
        });
        // This returns the literal given above, not the saved Password property, so sign-in gets
        // the text the user would type.
        return (user, "buyer-pass");
    }

    /// <summary>A sellable product at 2.5 and a customizable product at 4.</summary>
    public static async Task<(SellableProduct Sellable, CustomizableProduct Customizable)> ProductsAsync(AppFactory app)
    {
        // The scope and its DataContext are disposed on return, so the returned entities are
        // detached and only their Ids are useful to callers.
        using var scope = app.Services.CreateScope();
        var context = app.Service<DataContext>(scope);
        // Both products share one category whose type is Both, so a single category row serves the
        // sellable and the customizable product.
        var category = new ProductCategory { ProductType = ProductTypeEnum.Both };
        var sellable = new SellableProduct { Price = 2.5, StockQuantity = 10, Category = category, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
        var customizable = new CustomizableProduct { BasePrice = 4m, Category = category };
        // AddRange also brings in the shared category, so one SaveChangesAsync writes all three
        // rows and fills in the generated Ids the tests read afterwards.
        context.AddRange(sellable, customizable);
        await context.SaveChangesAsync();
        return (sellable, customizable);
    }

    /// <summary>
    /// Builds a one-file multipart form whose part name is the form field the upload endpoint
    /// binds, here always "image". A new form is made on each call because a posted HttpContent
    /// should not be sent twice.
    /// </summary>
    public static MultipartFormDataContent Image(string field, string name = "picture.png")
    {
        var form = new MultipartFormDataContent();
        var file = new ByteArrayContent([137, 80, 78, 71, 13, 10, 26, 10, 1, 2, 3]);
        // The part carries an image/png content type so the upload is treated as a PNG picture.
        file.Headers.ContentType = new("image/png");
        form.Add(file, field, name);
        return form;
    }
}

/// <summary>
/// Joining the "app" collection shares one AppFactory host and database with the other test
/// classes, and xUnit runs tests in one collection one after another.
/// </summary>
[Collection("app")]
public class SalesTests(AppFactory app)
{
    /// <summary>
    /// A plain client outside the test host that calls the gateway at its local port directly, to
    /// read a session or mark it paid the way a real buyer would.
    /// </summary>
    private static readonly HttpClient Gateway = new();

    /// <summary>
    /// Builds the list of { languageTag, value } pairs the offer endpoints take for localized title
    /// and description.
    /// </summary>
    private static object[] Localized(string en, string ar) =>
        [new { languageTag = "en", value = en }, new { languageTag = "ar", value = ar }];

    /// <summary>
    /// Turns a localized-value array into sorted "tag:value" strings, so the asserts do not depend
    /// on the order the API returns the languages in.
    /// </summary>
    private static string[] Values(JsonElement list) =>
        list.EnumerateArray().Select(v => v.GetProperty("languageTag").GetString() + ":" + v.GetProperty("value").GetString()).Order().ToArray();

    [Fact]
    public async Task Offers_CreateReadUpdateStatusImagesAndDelete()
    {
        var admin = await app.SignInAsync();
        var name = Guid.NewGuid().ToString("N");
        // The offer is active, public and featured, so it should pass every filter used below; its
        // one product refers to product id "7" only by text.
        var created = await (await admin.PostAsJsonAsync("api/Offers", new
        {
            type = "BUNDLE", status = "DRAFT", offerPrice = 9.5m, discountType = "FIXED", isActive = true, isPublic = true, isFeatured = true,
            title = Localized("Pack " + name, "حزمة"), description = Localized("Two mugs", "كوبان"),
            products = new[] { new { productId = "7", quantity = 2, unitPrice = 3m, productName = "Mug", isCustomizableProduct = false } }
        })).JsonAsync();
        var id = created.GetProperty("id").GetInt32();
        // Same owner, but isActive is false, so the active and public listings below should leave
        // it out while the admin's full list keeps it.
        var hidden = await (await admin.PostAsJsonAsync("api/Offers", new { type = "BUNDLE", status = "DRAFT", isActive = false, title = Localized("Hidden " + name, "مخفي") })).JsonAsync();

        var filtered = await (await admin.GetAsync("api/Offers/get-with-filters?active=true&isFeatured=true&isPublic=true")).JsonAsync();
        // Single fails if the filtered list has the offer twice or not at all.
        var listed = filtered.EnumerateArray().Single(o => o.GetProperty("id").GetInt32() == id);
        Assert.Equal(["ar:حزمة", "en:Pack " + name], Values(listed.GetProperty("dynamicValueTitles")));
        Assert.Equal(["ar:كوبان", "en:Two mugs"], Values(listed.GetProperty("dynamicValueDescriptions")));
        Assert.DoesNotContain(filtered.EnumerateArray(), o => o.GetProperty("id").GetInt32() == hidden.GetProperty("id").GetInt32());

        // The update sends only an English title and no description, and replaces the product list
        // with a single line.
        var updated = await (await admin.PutAsJsonAsync($"api/Offers/{id}", new
        {
            type = "BUNDLE", offerPrice = 8m, isActive = true, isPublic = true, title = new[] { new { languageTag = "en", value = "Renamed " + name } },
            products = new[] { new { productId = "9", quantity = 1, unitPrice = 8m, productName = "Cap", isCustomizableProduct = true } }
        })).JsonAsync();
        var product = updated.GetProperty("products").EnumerateArray().Single();
        Assert.Equal(8m, updated.GetProperty("offerPrice").GetDecimal());
        Assert.Equal("Cap", product.GetProperty("productName").GetString());

        // Publishing goes through its own PATCH endpoint, which answers 204 with no body.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.PatchAsJsonAsync($"api/Offers/{id}/status", new { status = "PUBLISHED" })).StatusCode);
        var banner = await (await admin.PostAsync($"api/Offers/upload-banner-image/{id}", SalesData.Image("image"))).JsonAsync();
        // The product image is attached to the offer-product line, using the id of the line that
        // came back from the update, not a catalog product id.
        var productImage = await (await admin.PostAsync($"api/Offers/upload-product-image/{product.GetProperty("id").GetInt32()}", SalesData.Image("image"))).JsonAsync();

        // An anonymous client reads the offer through the public endpoint, so publishing, the
        // banner and the product image must all be visible without sign-in.
        var offer = await (await app.CreateClient().GetAsync($"api/Public/get_offer_by_id/{id}")).JsonAsync();
        Assert.Equal("PUBLISHED", offer.GetProperty("status").GetString());
        Assert.Equal(banner.GetProperty("id").GetInt64(), offer.GetProperty("bannerImage").GetProperty("id").GetInt64());
        Assert.Equal(productImage.GetProperty("id").GetInt64(), offer.GetProperty("products")[0].GetProperty("productImage").GetProperty("id").GetInt64());
        var byAdmin = await (await admin.GetAsync($"api/Offers/{id}")).JsonAsync();
        Assert.Equal("Cap", byAdmin.GetProperty("products")[0].GetProperty("productName").GetString());
        var renamed = (await (await admin.GetAsync("api/Offers/get-with-filters")).JsonAsync()).EnumerateArray().Single(o => o.GetProperty("id").GetInt32() == id);
        // The titles list now holds only the English value sent in the update, while the two
        // descriptions, left out of the update, are still there.
        Assert.Equal(["en:Renamed " + name], Values(renamed.GetProperty("dynamicValueTitles")));
        Assert.Equal(2, Values(renamed.GetProperty("dynamicValueDescriptions")).Length);

        var publicIds = (await (await app.CreateClient().GetAsync("api/Public/all_offers_list")).JsonAsync()).EnumerateArray().Select(o => o.GetProperty("id").GetInt32()).ToList();
        Assert.Contains(id, publicIds);
        Assert.DoesNotContain(hidden.GetProperty("id").GetInt32(), publicIds);
        // The admin's unfiltered list still holds the inactive offer that the public list leaves
        // out.
        Assert.Contains((await (await admin.GetAsync("api/Offers")).JsonAsync()).EnumerateArray(), o => o.GetProperty("id").GetInt32() == hidden.GetProperty("id").GetInt32());

        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"api/Offers/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/Offers/{id}")).StatusCode);
        // A second delete of the same id gives 404, not 204.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"api/Offers/{id}")).StatusCode);
        using var scope = app.Services.CreateScope();
        // The deleted offer's localized values are removed too: no DynamicValues row with the
        // renamed title is left.
        Assert.False(await app.Service<DataContext>(scope).DynamicValues.AnyAsync(v => v.Value == "Renamed " + name));
    }

    [Fact]
    public async Task Offers_PartialUpdateKeepsAmounts_OfferOrderedAtItsPrice()
    {
        var admin = await app.SignInAsync();
        var (user, _) = await SalesData.UserAsync(app);
        // The offer is created with its price, original total and discount, with no title and no
        // products.
        var id = (await (await admin.PostAsJsonAsync("api/Offers", new { type = "BUNDLE", status = "ACTIVE", offerPrice = 4.4m, originalTotal = 6m, discountAmount = 1.6m })).JsonAsync()).GetProperty("id").GetInt64();

        // The partial update sends no amounts, so the three values set at creation must come back
        // unchanged.
        var updated = await (await admin.PutAsJsonAsync($"api/Offers/{id}", new { isActive = true, title = Localized("Kept", "محفوظ") })).JsonAsync();
        // The order names only the offer, so its total comes from the offer price alone: 4.4.
        var order = await (await admin.PostAsJsonAsync("api/Order", new { userId = user.Id, offerIds = new[] { id } })).JsonAsync();

        Assert.Equal((4.4m, 6m, 1.6m), (updated.GetProperty("offerPrice").GetDecimal(), updated.GetProperty("originalTotal").GetDecimal(), updated.GetProperty("discountAmount").GetDecimal()));
        Assert.Equal(4.4m, order.GetProperty("totalAmount").GetDecimal());
    }

    [Fact]
    public async Task Orders_CreateTotalsReadPageUpdateStatusAddressAndDelete()
    {
        var admin = await app.SignInAsync();
        var (user, _) = await SalesData.UserAsync(app);
        var (sellable, customizable) = await SalesData.ProductsAsync(app);
        var offer = await (await admin.PostAsJsonAsync("api/Offers", new { type = "BUNDLE", status = "ACTIVE", offerPrice = 6m })).JsonAsync();
        Guid designId;
        using (var scope = app.Services.CreateScope())
        {
            // A completed design saved straight into the database for the buyer and the
            // customizable product; its Guid Id is set by the time SaveChangesAsync returns.
            var design = new UserCustomization { UserId = user.Id, ProductId = customizable.Id, Status = CustomizationStatusEnum.Completed };
            app.Service<DataContext>(scope).UserCustomizations.Add(design);
            await app.Service<DataContext>(scope).SaveChangesAsync();
            designId = design.Id;
        }

        // 2 x 2.5 + 3 x 4 (customization of the 4.00 product) + 1 x 4 + offer 6 - discount 1.5 = 25.5
        var created = await (await admin.PostAsJsonAsync("api/Order", new
        {
            userId = user.Id, discount = 1.5m,
            sellableProducts = new[] { new { id = sellable.Id, quantity = 2 }, new { id = -1, quantity = 5 } },
            userCustomizables = new[] { new { id = designId.ToString(), quantity = 3 } },
            customizableProducts = new[] { new { id = customizable.Id, quantity = 1 } },
            offerIds = new[] { offer.GetProperty("id").GetInt64() }
        })).JsonAsync();
        var id = created.GetProperty("id").GetInt64();
        // The sellable line with id -1 adds nothing to the 25.5, so an unknown product id is
        // passed over rather than refusing the order.
        Assert.Equal(25.5m, created.GetProperty("totalAmount").GetDecimal());
        // Four lines: the sellable product, the design, the customizable product and the offer;
        // the unknown id makes no line.
        Assert.Equal(4, created.GetProperty("orderItems").GetArrayLength());

        var order = await (await admin.GetAsync($"api/Order/{id}")).JsonAsync();
        // The one line whose userCustomizationId is not null is the design line; it also carries
        // the design's customizable product id.
        var line = order.GetProperty("orderItems").EnumerateArray().Single(i => i.GetProperty("userCustomizationId").ValueKind != JsonValueKind.Null);
        Assert.Equal(designId, line.GetProperty("userCustomization").GetProperty("id").GetGuid());
        Assert.Equal(customizable.Id, line.GetProperty("customizableProductId").GetInt64());

        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsync($"api/Order/status/{id}?status=PROCESSING", null)).StatusCode);
        // Status 2 is the value the order has after the PROCESSING update, as the later read
        // shows, so the buyer's one order is found; status 0 finds none.
        var page = await (await admin.GetAsync($"api/Order/get-all-orders-pg?userId={user.Id}&status=2&size=5")).JsonAsync();
        Assert.Equal(1, page.GetProperty("totalCount").GetInt32());
        Assert.Equal(id, page.GetProperty("items")[0].GetProperty("id").GetInt64());
        Assert.Equal(0, (await (await admin.GetAsync($"api/Order/get-all-orders-pg?userId={user.Id}&status=0")).JsonAsync()).GetProperty("totalCount").GetInt32());

        // Items replaced: 2.5 + 4 - discount 0.5 = 6
        var updated = await (await admin.PutAsJsonAsync($"api/Order/{id}", new { discount = 0.5m, sellableProductIds = new[] { sellable.Id }, customizableProductIds = new[] { customizable.Id } })).JsonAsync();
        Assert.Equal(6m, updated.GetProperty("totalAmount").GetDecimal());
        var address = await (await admin.PatchAsJsonAsync($"api/Order/update-shipping-address/{id}", new { addressLine1 = "Way 12", city = "Muscat" })).JsonAsync();
        Assert.Equal("Muscat", address.GetProperty("userAddress").GetProperty("city").GetString());

        order = await (await admin.GetAsync($"api/Order/{id}")).JsonAsync();
        Assert.Equal(2, order.GetProperty("orderItems").GetArrayLength());
        Assert.Equal(6m, order.GetProperty("totalAmount").GetDecimal());
        Assert.Equal(2, order.GetProperty("status").GetInt32());
        Assert.Equal("Way 12", order.GetProperty("userAddress").GetProperty("addressLine1").GetString());
        // Only the first address line and city were sent; the country comes back as Oman.
        Assert.Equal("Oman", order.GetProperty("userAddress").GetProperty("country").GetString());

        // A new discount alone is taken off the lines: 2.5 + 4 - 1 = 5.5
        Assert.Equal(5.5m, (await (await admin.PutAsJsonAsync($"api/Order/{id}", new { discount = 1m })).JsonAsync()).GetProperty("totalAmount").GetDecimal());

        // The buyer reads the order but changes only its address; another user reaches none of it.
        var buyer = await app.SignInAsync(user.Username, "buyer-pass");
        var (other, otherPassword) = await SalesData.UserAsync(app);
        var stranger = await app.SignInAsync(other.Username, otherPassword);
        await (await buyer.GetAsync($"api/Order/{id}")).JsonAsync();
        // The buyer can read the order and change its address, but status, item, discount and
        // delete requests all give 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await buyer.PutAsync($"api/Order/status/{id}?status=PAID", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await buyer.PutAsJsonAsync($"api/Order/{id}", new { discount = 6.5m })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await buyer.DeleteAsync($"api/Order/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await stranger.GetAsync($"api/Order/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await stranger.PatchAsJsonAsync($"api/Order/update-shipping-address/{id}", new { city = "Sur" })).StatusCode);
        // A stranger asking for the buyer's orders is not refused; the page just comes back empty.
        Assert.Equal(0, (await (await stranger.GetAsync($"api/Order/get-all-orders-pg?userId={user.Id}")).JsonAsync()).GetProperty("totalCount").GetInt32());
        // With no userId given, the buyer's own page holds the one order.
        Assert.Equal(1, (await (await buyer.GetAsync("api/Order/get-all-orders-pg")).JsonAsync()).GetProperty("totalCount").GetInt32());

        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"api/Order/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/Order/{id}")).StatusCode);
        // Once the order is gone, a status change on it gives 404 rather than 403.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PutAsync($"api/Order/status/{id}?status=PAID", null)).StatusCode);
    }

    /// <summary>
    /// Creates, as admin, an order for the user with one sellable line of the given quantity and
    /// returns its id.
    /// </summary>
    private async Task<long> OrderAsync(HttpClient admin, long userId, int sellableId, int quantity) =>
        (await (await admin.PostAsJsonAsync("api/Order", new { userId, sellableProducts = new[] { new { id = sellableId, quantity } } })).JsonAsync()).GetProperty("id").GetInt64();

    [Fact]
    public async Task Payments_AddReadListUpdateStatusAndDelete_UnknownOrderRefused()
    {
        var admin = await app.SignInAsync();
        var (user, _) = await SalesData.UserAsync(app);
        var (sellable, _) = await SalesData.ProductsAsync(app);
        var orderId = await OrderAsync(admin, user.Id, sellable.Id, 2);

        // long.MaxValue matches no order, so the payment is refused with 400 and a message that
        // the order does not exist.
        var unknown = await admin.PostAsJsonAsync("api/Payment/add-payment", new { orderId = long.MaxValue, amount = 5m });
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        Assert.Contains("does not exist", await unknown.Content.ReadAsStringAsync());

        var added = await (await admin.PostAsJsonAsync("api/Payment/add-payment", new { orderId, amount = 5m, discount = 0.5m, currency = "OMR" })).JsonAsync();
        var id = added.GetProperty("id").GetInt64();
        var payment = await (await admin.GetAsync($"api/Payment/get-payment-by-id/{id}")).JsonAsync();
        // A new payment keeps the amount, discount and currency sent and starts at status 0.
        Assert.Equal((orderId, 5m, 0.5m, "OMR", 0), (payment.GetProperty("orderId").GetInt64(), payment.GetProperty("amount").GetDecimal(),
            payment.GetProperty("discount").GetDecimal(), payment.GetProperty("currency").GetString(), payment.GetProperty("status").GetInt32()));
        Assert.Contains((await (await admin.GetAsync("api/Payment/all-payments-list")).JsonAsync()).EnumerateArray(), p => p.GetProperty("id").GetInt64() == id);

        // The buyer reads the payment but neither lists, marks nor deletes payments; another user cannot read it.
        var buyer = await app.SignInAsync(user.Username, "buyer-pass");
        var (other, otherPassword) = await SalesData.UserAsync(app);
        await (await buyer.GetAsync($"api/Payment/get-payment-by-id/{id}")).JsonAsync();
        Assert.Equal(HttpStatusCode.Forbidden, (await (await app.SignInAsync(other.Username, otherPassword)).GetAsync($"api/Payment/get-payment-by-id/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await buyer.GetAsync("api/Payment/all-payments-list")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await buyer.PatchAsJsonAsync($"api/Payment/update-payment-status/{id}", PaymentStatus.Paid)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await buyer.DeleteAsync($"api/Payment/delete-payment{id}")).StatusCode);

        // The status is sent as the bare enum value in the JSON body, and the updated payment
        // comes back in the response.
        var paid = await (await admin.PatchAsJsonAsync($"api/Payment/update-payment-status/{id}", PaymentStatus.Paid)).JsonAsync();
        Assert.Equal((int)PaymentStatus.Paid, paid.GetProperty("status").GetInt32());
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PatchAsJsonAsync($"api/Payment/update-payment-status/{long.MaxValue}", PaymentStatus.Paid)).StatusCode);

        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"api/Payment/delete-payment{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/Payment/get-payment-by-id/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"api/Payment/delete-payment{id}")).StatusCode);
    }

    [Fact]
    public async Task Thawani_PayOrderThenConfirm_UnpaidCancelsPaidMakesInvoice()
    {
        var admin = await app.SignInAsync();
        var (user, password) = await SalesData.UserAsync(app);
        var buyer = await app.SignInAsync(user.Username, password);
        // The buyer's bearer token is copied into the confirm query string, because the browser
        // client sends no Authorization header.
        var token = buyer.DefaultRequestHeaders.Authorization!.Parameter;
        var (sellable, _) = await SalesData.ProductsAsync(app);
        var orderId = await OrderAsync(admin, user.Id, sellable.Id, 3);
        // Turning off auto-redirect lets the test read the Location header of the confirm response
        // instead of following it.
        var browser = app.CreateClient(new() { AllowAutoRedirect = false });

        // With empty gateway settings, confirming gives 406 and starting a checkout gives a
        // message containing "missing".
        await (await admin.PutAsJsonAsync("api/admin/oauth-settings", new { thawaniRoot = "", thawaniApiKey = "" })).JsonAsync();
        Assert.Equal(HttpStatusCode.NotAcceptable, (await browser.GetAsync($"api/Public/confirm-payment?token={token}&orderId={orderId}")).StatusCode);
        Assert.Contains("missing", await (await buyer.PostAsJsonAsync("api/Payment/thawani-pay-order", new { orderId, unitAmount = 1m })).Content.ReadAsStringAsync());

        await (await admin.PutAsJsonAsync("api/admin/oauth-settings", new
        {
            thawaniRoot = "http://127.0.0.1:5099/thawani", thawaniCheckoutModelUrl = "http://127.0.0.1:5099/checkout/",
            thawaniApiKey = "sk-test", thawaniPublicKey = "pk-test"
        })).JsonAsync();
        // With settings in place but no session yet on the order, confirming gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await browser.GetAsync($"api/Public/confirm-payment?token={token}&orderId={orderId}")).StatusCode);
        var redirect = (await (await buyer.PostAsJsonAsync("api/Payment/thawani-pay-order", new
        {
            orderId, unitAmount = 1m, successUrl = "http://shop.example/ok", cancelUrl = "http://shop.example/cancel"
        })).JsonAsync()).GetProperty("redirectUrl").GetString();

        string session;
        using (var scope = app.Services.CreateScope())
            session = (await app.Service<DataContext>(scope).Orders.SingleAsync(o => o.Id == orderId)).ThawaniSessionId!;
        // The redirect is the checkout address, then "pay/", the session id stored on the order,
        // and the public key as the key parameter.
        Assert.Equal($"http://127.0.0.1:5099/checkout/pay/{session}?key=pk-test", redirect);
        var gateway = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:5099/thawani/api/v1/checkout/session/{session}") { Headers = { { "thawani-api-key", "sk-test" } } };
        var held = (await (await Gateway.SendAsync(gateway)).JsonAsync()).GetProperty("data");
        // The session references the order by its id as text and holds 7500 while the order total
        // is 3 x 2.5 = 7.5, so the gateway amount is 1000 times the order amount.
        Assert.Equal((orderId.ToString(), 7500), (held.GetProperty("client_reference_id").GetString(), held.GetProperty("total_amount").GetInt32()));

        var unpaid = await browser.GetAsync($"api/Public/confirm-payment?token={token}&orderId={orderId}");
        // The session is not paid yet, so confirming redirects to the shop's cancel page.
        Assert.Equal("https://printshop.example/payment/cancel", unpaid.Headers.Location!.ToString());

        (await Gateway.PostAsync($"http://127.0.0.1:5099/thawani/test/sessions/{session}/pay", null)).EnsureSuccessStatusCode();
        // After the session is paid, a forged token still gets 401, so the token is checked before
        // the payment is.
        Assert.Equal(HttpStatusCode.Unauthorized, (await browser.GetAsync($"api/Public/confirm-payment?token=forged&orderId={orderId}")).StatusCode);
        var confirmed = await browser.GetAsync($"api/Public/confirm-payment?token={token}&orderId={orderId}");
        Assert.Equal($"https://printshop.example/payment/success?orderId={orderId}", confirmed.Headers.Location!.ToString());

        using (var scope = app.Services.CreateScope())
        {
            var context = app.Service<DataContext>(scope);
            // Reading in a new scope shows what confirm saved: the order is PAID with one Paid OMR
            // payment of 7.5, and a PAID invoice for the buyer has one line for the sellable
            // product.
            var order = await context.Orders.Include(o => o.Payments).SingleAsync(o => o.Id == orderId);
            var invoice = await context.Invoices.Include(i => i.InvoiceItems).SingleAsync(i => i.OrderId == orderId);
            Assert.Equal(OrderStatus.PAID, order.Status);
            Assert.Equal((7.5m, PaymentStatus.Paid, "OMR"), (order.Payments.Single().Amount, order.Payments.Single().Status, order.Payments.Single().Currency));
            Assert.Equal((7.5m, InvoiceStatus.PAID, user.Id), (invoice.TotalAmount, invoice.Status, invoice.UserId));
            Assert.Equal(sellable.Id, invoice.InvoiceItems.Single().SellableProductId);
        }
    }

    [Fact]
    public async Task CheckAndUpdatePaymentStatus_MarksOnlyAPaidSession()
    {
        var admin = await app.SignInAsync();
        var (user, _) = await SalesData.UserAsync(app);
        var (sellable, _) = await SalesData.ProductsAsync(app);
        await (await admin.PutAsJsonAsync("api/admin/oauth-settings", new
        {
            thawaniRoot = "http://127.0.0.1:5099/thawani", thawaniCheckoutModelUrl = "http://127.0.0.1:5099/checkout", thawaniApiKey = "sk-test", thawaniPublicKey = "pk-test"
        })).JsonAsync();
        // The paid order gets a manual Submitted payment first, so after the check it should hold
        // two payments.
        var paidOrder = await OrderAsync(admin, user.Id, sellable.Id, 1);
        var unpaidOrder = await OrderAsync(admin, user.Id, sellable.Id, 2);
        await admin.PostAsJsonAsync("api/Payment/add-payment", new { orderId = paidOrder, amount = 1m });

        using var scope = app.Services.CreateScope();
        var payments = app.Service<IPaymentService>(scope);
        // Called straight on the service with a unitAmount of 0; each call opens a gateway session
        // and stores its id on the order.
        await payments.PayOrderWithThawani(paidOrder, 0m, "http://shop.example/ok", "http://shop.example/cancel");
        await payments.PayOrderWithThawani(unpaidOrder, 0m, "http://shop.example/ok", "http://shop.example/cancel");
        var context = app.Service<DataContext>(scope);
        var sessions = await context.Orders.Where(o => o.Id == paidOrder || o.Id == unpaidOrder).ToDictionaryAsync(o => o.Id, o => o.ThawaniSessionId!);
        (await Gateway.PostAsync($"http://127.0.0.1:5099/thawani/test/sessions/{sessions[paidOrder]}/pay", null)).EnsureSuccessStatusCode();

        Assert.True(await payments.CheckAndUpdatePaymentStatus(sessions[paidOrder]));
        Assert.False(await payments.CheckAndUpdatePaymentStatus(sessions[unpaidOrder]));
        // A session id the gateway does not know also gives false.
        Assert.False(await payments.CheckAndUpdatePaymentStatus("checkout_unknown"));

        // Clearing the tracker makes the next query load fresh rows, so the service's changes are
        // seen instead of the entities this context already holds.
        context.ChangeTracker.Clear();
        var orders = await context.Orders.Include(o => o.Payments).Where(o => o.Id == paidOrder || o.Id == unpaidOrder).ToDictionaryAsync(o => o.Id);
        Assert.Equal(OrderStatus.PAID, orders[paidOrder].Status);
        // Ordered by CreatedAt: the manual payment stays Submitted and the later payment is Paid.
        Assert.Equal([PaymentStatus.Submitted, PaymentStatus.Paid], orders[paidOrder].Payments.OrderBy(p => p.CreatedAt).Select(p => p.Status));
        Assert.Equal(OrderStatus.PENDING, orders[unpaidOrder].Status);
        // The unpaid order has one Submitted payment although no payment was added by hand, so
        // that one comes from starting the checkout.
        Assert.Equal(PaymentStatus.Submitted, orders[unpaidOrder].Payments.Single().Status);
    }

    [Fact]
    public async Task Invoices_CreateForOrderAndWithoutOne_ReadPageStatsAndDelete()
    {
        var admin = await app.SignInAsync();
        var (user, _) = await SalesData.UserAsync(app);
        var (sellable, customizable) = await SalesData.ProductsAsync(app);
        var orderId = await OrderAsync(admin, user.Id, sellable.Id, 4);

        // Order lines 4 x 2.5 + customizable 4 = 14, less 10 % = 12.6, plus tax 2 = 14.6
        var forOrder = await (await admin.PostAsJsonAsync("api/Invoice", new
        {
            orderId, userId = user.Id, discountPercentage = 10, taxAmount = 2m, customizableProductIds = new[] { customizable.Id }
        })).JsonAsync();
        // 10 % of 14 is 1.4, the discount returned; 14 - 1.4 + 2 = 14.6.
        Assert.Equal((14.6m, 1.4m), (forOrder.GetProperty("totalAmount").GetDecimal(), forOrder.GetProperty("discountAmount").GetDecimal()));
        // No order: one is made; 2.5 with no discount and no tax
        var alone = await (await admin.PostAsJsonAsync("api/Invoice", new { userId = user.Id, sellableProductIds = new[] { sellable.Id } })).JsonAsync();
        Assert.Equal(2.5m, alone.GetProperty("totalAmount").GetDecimal());
        // With no orderId, the invoice makes a new order of its own for the same user, totalling
        // 2.5.
        Assert.NotEqual(orderId, alone.GetProperty("orderId").GetInt64());

        var invoice = await (await admin.GetAsync($"api/Invoice/{forOrder.GetProperty("id").GetInt64()}")).JsonAsync();
        Assert.Equal(2, invoice.GetProperty("invoiceItems").GetArrayLength());
        Assert.Equal(user.Username, invoice.GetProperty("userName").GetString());
        var order = await (await admin.GetAsync($"api/Order/{orderId}")).JsonAsync();
        // Making the invoice also changes the order: its total becomes the invoice total, 14.6,
        // and the customizable product is added as a second line.
        Assert.Equal(14.6m, order.GetProperty("totalAmount").GetDecimal());
        Assert.Equal(2, order.GetProperty("orderItems").GetArrayLength());
        var madeOrder = await (await admin.GetAsync($"api/Order/{alone.GetProperty("orderId").GetInt64()}")).JsonAsync();
        Assert.Equal((2.5m, user.Id), (madeOrder.GetProperty("totalAmount").GetDecimal(), madeOrder.GetProperty("userId").GetInt64()));

        var page = await (await admin.GetAsync($"api/Invoice/get-all-invoices-pg?userId={user.Id}&size=1")).JsonAsync();
        // The user has two invoices; size=1 keeps one on the page while totalCount still counts
        // both.
        Assert.Equal((2, 1), (page.GetProperty("totalCount").GetInt32(), page.GetProperty("items").GetArrayLength()));
        var stats = await (await admin.GetAsync($"api/Invoice/invoices-stats?userId={user.Id}")).JsonAsync();
        // 14.6 + 2.5 = 17.1, all of it counted as paid and none as pending.
        Assert.Equal((17.1m, 17.1m, 0m), (stats.GetProperty("totalInvoicesAmount").GetDecimal(), stats.GetProperty("totalPaidInvoicesAmount").GetDecimal(), stats.GetProperty("totalPendingInvoicesAmount").GetDecimal()));

        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"api/Invoice/{alone.GetProperty("id").GetInt64()}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/Invoice/{alone.GetProperty("id").GetInt64()}")).StatusCode);
        // With the 2.5 invoice deleted, only the 14.6 invoice is left in the stats.
        Assert.Equal(14.6m, (await (await admin.GetAsync($"api/Invoice/invoices-stats?userId={user.Id}")).JsonAsync()).GetProperty("totalInvoicesAmount").GetDecimal());
    }
}
