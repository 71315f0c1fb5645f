/*
 * Drives the catalogue HTTP API end to end through the shared AppFactory host. Each test signs in
 * as the admin and creates categories, products, steps, form elements, options, templates and
 * files through the endpoints. It then reads them back through admin and public routes, checking
 * ordering, filters, archiving, paging and error status codes. Because every test shares one
 * database, names carry a per-test tag and list queries search for it, which keeps other tests'
 * rows out of the asserted lists.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using zenneDex.Data;

namespace zenneDex.Tests;

[Collection("app")]
public class CatalogueTests(AppFactory app)
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so every test gets its own ten-character
    /// suffix. The suffix goes into the names and serves as the search term, so lists hold only
    /// that test's rows.
    /// </summary>
    private readonly string tag = Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// Builds the localized value list the API takes for names, labels and descriptions. It holds
    /// one English entry, or English plus Arabic when ar is given, which is why some reads below
    /// count two entries.
    /// </summary>
    private static object[] Names(string en, string? ar = null) => ar == null
        ? [new { value = en, languageTag = "en" }]
        : [new { value = en, languageTag = "en" }, new { value = ar, languageTag = "ar" }];

    /// <summary>
    /// Single throws when the list has no English entry or has more than one, so a reply with a
    /// duplicated language fails the test here.
    /// </summary>
    private static string En(JsonElement list) =>
        list.EnumerateArray().Single(v => v.GetProperty("languageTag").GetString() == "en").GetProperty("value").GetString()!;

    private static long Id(JsonElement e) => e.GetProperty("id").GetInt64();

    /// <summary>
    /// Keeps the reply's order, so Assert.Equal on the result checks the order the server returned
    /// as well as the members.
    /// </summary>
    private static long[] Ids(JsonElement list) => list.EnumerateArray().Select(Id).ToArray();

    /// <summary>
    /// Every part gets the same eight bytes, the content type image/png and the file name field +
    /// ".png". Tests check those names, such as "image.png", and each field name has to match the
    /// part an endpoint reads.
    /// </summary>
    private static MultipartFormDataContent Files(params string[] fields)
    {
        var form = new MultipartFormDataContent();
        foreach (var field in fields)
        {
            var part = new ByteArrayContent([137, 80, 78, 71, 13, 10, 26, 10]);
            part.Headers.ContentType = new MediaTypeHeaderValue("image/png");
            form.Add(part, field, field + ".png");
        }
        return form;
    }

    /// <summary>
    /// JsonAsync asserts a success status first, so a failing call stops the test with its status
    /// and body rather than with a parse error.
    /// </summary>
    private static async Task<JsonElement> Post(HttpClient client, string url, object body) =>
        await (await client.PostAsJsonAsync(url, body)).JsonAsync();

    private static async Task<JsonElement> Put(HttpClient client, string url, object body) =>
        await (await client.PutAsJsonAsync(url, body)).JsonAsync();

    private static async Task<JsonElement> Get(HttpClient client, string url) => await (await client.GetAsync(url)).JsonAsync();

    /// <summary>
    /// The helpers below each create one row with only the fields the tests rely on and return its
    /// id. Every call needs the signed-in admin client.
    /// </summary>
    private async Task<long> CategoryAsync(HttpClient admin, string name) =>
        Id(await Post(admin, "api/v1/product-categories/add", new { name = Names(name) }));

    /// <summary>
    /// basePrice defaults to 10; the paged test passes 10, 20 and 30 to check the price bounds.
    /// </summary>
    private async Task<long> ProductAsync(HttpClient admin, long categoryId, string name, decimal basePrice = 10) =>
        Id(await Post(admin, "api/admin/CustomizableProduct", new { names = Names(name), basePrice, categoryId }));

    /// <summary>
    /// Every step made here has stepType 1; the step tests pass other types directly.
    /// </summary>
    private async Task<long> StepAsync(HttpClient admin, long productId, int stepOrder, string name) =>
        Id(await Post(admin, "api/admin/Step", new { productId, stepOrder, stepType = 1, stepName = Names(name) }));

    /// <summary>
    /// inputType 6 is read back as "Dropdown" in the product details test.
    /// </summary>
    private async Task<long> ElementAsync(HttpClient admin, long stepId, int elementOrder, string fieldName) =>
        Id(await Post(admin, "api/admin/FormElement", new { stepId, inputType = 6, fieldName, elementOrder, label = Names(fieldName) }));

    private async Task<long> OptionAsync(HttpClient admin, long formElementId, int optionOrder, string optionValue) =>
        Id(await Post(admin, "api/admin/FormElementOption", new { formElementId, optionValue, optionOrder, optionLabel = Names(optionValue) }));

    [Fact]
    public async Task Categories_AddUpdateArchiveListAndImage()
    {
        var admin = await app.SignInAsync();
        var id = await CategoryAsync(admin, $"Cards {tag}");
        var other = await CategoryAsync(admin, $"Mugs {tag}");

        // Adding an Arabic name makes the name list two entries long, which is checked below.
        var updated = await Put(admin, $"api/v1/product-categories/update-category/{id}", new { name = Names($"Business Cards {tag}", "بطاقات") });
        // One toggle archives the category, so it appears only in the archived list and the other
        // category only in the active one.
        var archived = await (await admin.PutAsync($"api/v1/product-categories/toggle-archive/{id}", null)).JsonAsync();
        var image = await (await admin.PostAsync($"api/v1/product-categories/upload-category-image/{id}", Files("image"))).JsonAsync();
        var read = await Get(admin, $"api/v1/product-categories/get-category-by-id/{id}");
        // The upper-case search still finds "Business Cards", which shows that matching ignores
        // case and works inside the name.
        var archivedList = await Get(admin, $"api/v1/product-categories/get-all-cateogies-list?search=CARDS%20{tag}&archive=true");
        var activeList = await Get(admin, $"api/v1/product-categories/get-all-cateogies-list?search={tag}&archive=false");
        // page counts from zero. With size 1, totalCount is 2 for both tagged categories while
        // items holds only the first one, which the assert shows is the category made later.
        var page = await Get(admin, $"api/v1/product-categories/get-all-cateogies-paginated?search={tag}&page=0&size=1");
        // Called through the public route without a token.
        var publicPage = await Get(app.CreateClient(), $"api/Public/get-all-products-cateogies-paginated?search={tag}&archive=true");

        Assert.Equal($"Business Cards {tag}", En(updated.GetProperty("name")));
        Assert.Equal(2, updated.GetProperty("name").GetArrayLength());
        Assert.True(archived.GetProperty("archive").GetBoolean());
        Assert.Equal(Id(image), Id(read.GetProperty("image")));
        Assert.Equal("image.png", read.GetProperty("image").GetProperty("name").GetString());
        Assert.Equal([id], Ids(archivedList));
        Assert.Equal([other], Ids(activeList));
        Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
        Assert.Equal([other], Ids(page.GetProperty("items")));
        Assert.Equal([id], Ids(publicPage.GetProperty("items")));
        // An id that no row has gets NotFound on read, toggle, update and image upload.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("api/v1/product-categories/get-category-by-id/999999999")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PutAsync("api/v1/product-categories/toggle-archive/999999999", null)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PutAsJsonAsync("api/v1/product-categories/update-category/999999999", new { archive = true })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PostAsync("api/v1/product-categories/upload-category-image/999999999", Files("image"))).StatusCode);
    }

    [Fact]
    public async Task CategoryProducts_ListsBothKindsOfTheCategory()
    {
        var admin = await app.SignInAsync();
        var category = await CategoryAsync(admin, $"Mixed {tag}");
        // A sellable product and a customizable product share the category, and the public route
        // reports them in separate lists.
        var sellable = Id(await Post(admin, "api/v1/cms/sellable-products/add", new { productNameEN = $"Pen {tag}", price = 2.0, categoryId = category }));
        var customizable = await ProductAsync(admin, category, $"Shirt {tag}");

        var result = await Get(app.CreateClient(), $"api/Public/get-category-products/{category}");

        // There is one entry because only the requested category is returned, with totalCount 1.
        var data = Assert.Single(result.GetProperty("items").EnumerateArray());
        Assert.Equal([(long)sellable], Ids(data.GetProperty("products")));
        Assert.Equal([customizable], Ids(data.GetProperty("customizableProducts")));
        Assert.Equal(1, result.GetProperty("totalCount").GetInt32());
        Assert.Equal(HttpStatusCode.NotFound, (await app.CreateClient().GetAsync("api/Public/get-category-products/999999999")).StatusCode);
    }

    [Fact]
    public async Task SellableProducts_CrudFiltersAndPriceBounds()
    {
        var admin = await app.SignInAsync();
        var category = await CategoryAsync(admin, $"Stationery {tag}");
        // Creates a sellable product in this test's category with the given status and returns its
        // id.
        async Task<long> Add(string name, double price, int status) => Id(await Post(admin, "api/v1/cms/sellable-products/add", new
        {
            productNameEN = $"{name} {tag}", productNameAR = "منتج", price, stockQuantity = 5.0, status, categoryId = category,
            names = Names($"{name} {tag}"), descriptions = Names("Plain")
        }));
        // Prices 10, 20 and 30 give a low, a middle and a high value for the bound check. Status 2
        // is read back below as Discontinued.
        var cheap = await Add("Pencil", 10, 0);
        var middle = await Add("Notebook", 20, 0);
        var dear = await Add("Binder", 30, 2);

        // The list comes newest first, as dear, middle, cheap, which is the reverse of the order
        // they were made.
        var list = await Get(admin, $"api/v1/cms/sellable-products/all-sellable-products-list?search={tag}&categoryId={category}");
        var discontinued = await Get(admin, $"api/v1/cms/sellable-products/all-sellable-products-list?search={tag}&status=Discontinued");
        // The bounds leave out both ends. Of prices 10, 20 and 30, only 20 lies strictly between
        // lowPrice 10 and highPrice 30, so items is [middle] and totalCount is 1. This query runs
        // before the price update below.
        var bounded = await Get(admin, $"api/v1/cms/sellable-products/all-sellable-products-paginator?search={tag}&lowPrice=10&highPrice=30");
        // Only price and names are sent; the category stays, since the public read still shows its
        // name.
        var updated = await Put(admin, $"api/v1/cms/sellable-products/update-sellable-product/{cheap}", new { price = 12.5, names = Names($"Red pencil {tag}") });
        var image = await (await admin.PostAsync($"api/v1/cms/sellable-products/upload-product-image/{cheap}", Files("image"))).JsonAsync();
        // A public read by id without a token returns the names, the category's name list and the
        // uploaded image.
        var read = await Get(app.CreateClient(), $"api/Public/sellable-product-by-id/{cheap}");
        // This matches "Red pencil" only because of the rename above, and it matches in any case.
        var publicList = await Get(app.CreateClient(), $"api/Public/all-sellable-products-list?search=PENCIL%20{tag}");
        // Page 1 of size 2 over the three products, newest first, holds only the third one, cheap,
        // while totalCount still counts all 3.
        var publicPage = await Get(app.CreateClient(), $"api/Public/all-sellable-products-paginator?search={tag}&page=1&size=2");
        // Delete replies with NoContent and no body, so JsonAsync is not used here.
        var deleted = await admin.DeleteAsync($"api/v1/cms/sellable-products/delete-sellable-product/{dear}");

        Assert.Equal([dear, middle, cheap], Ids(list));
        Assert.Equal([dear], Ids(discontinued));
        Assert.Equal([middle], Ids(bounded.GetProperty("items")));
        Assert.Equal(1, bounded.GetProperty("totalCount").GetInt32());
        Assert.Equal(12.5, updated.GetProperty("price").GetDouble());
        Assert.Equal($"Red pencil {tag}", En(read.GetProperty("names")));
        Assert.Equal($"Stationery {tag}", En(read.GetProperty("categoryName")));
        Assert.Equal(Id(image), Id(read.GetProperty("image")));
        Assert.Equal([cheap], Ids(publicList));
        Assert.Equal([cheap], Ids(publicPage.GetProperty("items")));
        Assert.Equal(3, publicPage.GetProperty("totalCount").GetInt32());
        Assert.Equal(HttpStatusCode.NoContent, deleted.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/v1/cms/sellable-products/sellable-product-by-id/{dear}")).StatusCode);
        // An unknown category on add or on update gives BadRequest, not NotFound.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("api/v1/cms/sellable-products/add", new { categoryId = 999999999 })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PutAsJsonAsync($"api/v1/cms/sellable-products/update-sellable-product/{middle}", new { categoryId = 999999999 })).StatusCode);
    }

    [Fact]
    public async Task CustomizableProducts_CreateUpdateReadListAndDelete()
    {
        var admin = await app.SignInAsync();
        var category = await CategoryAsync(admin, $"Apparel {tag}");
        // The second tier has no maxQuantity, and that reads back as JSON null, which makes the
        // tier open-ended.
        var created = await Post(admin, "api/admin/CustomizableProduct", new
        {
            names = Names($"Hoodie {tag}", "هودي"), descriptions = Names("Warm"), basePrice = 25.5m, categoryId = category,
            allowedQuantities = new[] { 10m, 20.5m }, unitWeight = 0.4m,
            quantityPricingConfig = new { tiers = new object[] { new { minQuantity = 1, maxQuantity = 9, pricePerUnit = 3m }, new { minQuantity = 10, pricePerUnit = 2.5m, deliveryImpact = 1m } } }
        });
        var id = Id(created);
        var read = await Get(admin, $"api/admin/CustomizableProduct/{id}");
        // Here quantityPricingConfig is sent as a one-element array rather than an object. The
        // reread below finds its single tier at tiers[0] with pricePerUnit 4.
        var updated = await Put(admin, $"api/admin/CustomizableProduct/{id}", new
        {
            basePrice = 30m, names = Names($"Zip hoodie {tag}"), allowedQuantities = new[] { 50m },
            quantityPricingConfig = new[] { new { tiers = new[] { new { minQuantity = 5, pricePerUnit = 4m } } } }
        });
        // Read through the public route without a token; the category and descriptions from
        // creation are still returned.
        var reread = await Get(app.CreateClient(), $"api/Public/get-customizable-product-by-id/{id}");
        var image = await (await admin.PostAsync($"api/admin/CustomizableProduct/upload-image/{id}", Files("image"))).JsonAsync();
        var details = await Get(admin, $"api/admin/CustomizableProduct/get-all-product-details-by-id/{id}");
        // A second product in the category is archived through update. It checks that archived
        // products drop out of the admin list, the category lists and the public detail, but stay
        // in the public list when includeArchived=true.
        var archived = await ProductAsync(admin, category, $"Old hoodie {tag}");
        await Put(admin, $"api/admin/CustomizableProduct/{archived}", new { archive = true });
        // The admin list is not filtered by tag, so membership is checked with Contains instead of
        // equality.
        var active = Ids(await Get(admin, "api/admin/CustomizableProduct"));
        var all = Ids(await Get(app.CreateClient(), "api/Public/get-all-customizable-products?includeArchived=true"));
        var byCategory = await Get(app.CreateClient(), $"api/Public/get-all-customizable-products-by-category/{category}");
        var adminByCategory = await Get(admin, $"api/admin/CustomizableProduct/category/{category}");
        var archivedDetails = await app.CreateClient().GetAsync($"api/Public/get-customizable-product-by-id/{archived}");

        var tiers = read.GetProperty("quantityPricingConfig").GetProperty("tiers");
        Assert.Equal([10m, 20.5m], read.GetProperty("allowedQuantities").EnumerateArray().Select(q => q.GetDecimal()));
        Assert.Equal(2.5m, tiers[1].GetProperty("pricePerUnit").GetDecimal());
        Assert.Equal(JsonValueKind.Null, tiers[1].GetProperty("maxQuantity").ValueKind);
        Assert.Equal("هودي", read.GetProperty("names").EnumerateArray().Single(n => n.GetProperty("languageTag").GetString() == "ar").GetProperty("value").GetString());
        Assert.Equal($"Zip hoodie {tag}", En(updated.GetProperty("names")));
        Assert.Equal(30m, reread.GetProperty("basePrice").GetDecimal());
        Assert.Equal([50m], reread.GetProperty("allowedQuantities").EnumerateArray().Select(q => q.GetDecimal()));
        Assert.Equal(4m, reread.GetProperty("quantityPricingConfig").GetProperty("tiers")[0].GetProperty("pricePerUnit").GetDecimal());
        Assert.Equal($"Apparel {tag}", En(reread.GetProperty("category").GetProperty("name")));
        Assert.Equal("Warm", En(reread.GetProperty("descriptions")));
        Assert.Equal(Id(image), Id(details.GetProperty("image")));
        Assert.Contains(id, active);
        Assert.DoesNotContain(archived, active);
        Assert.Contains(archived, all);
        Assert.Equal([id], Ids(byCategory));
        Assert.Equal([id], Ids(adminByCategory));
        Assert.Equal(HttpStatusCode.NotFound, archivedDetails.StatusCode);

        // Delete returns a message body, and a second delete of the same id gives NotFound.
        Assert.Equal("Product deleted successfully", (await (await admin.DeleteAsync($"api/admin/CustomizableProduct/{id}")).JsonAsync()).GetProperty("message").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/admin/CustomizableProduct/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"api/admin/CustomizableProduct/{id}")).StatusCode);
        // An unknown category on create gives BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("api/admin/CustomizableProduct", new { categoryId = 999999999 })).StatusCode);
    }

    [Fact]
    public async Task CustomizableProductsPaged_PriceBoundsAndSearch()
    {
        var admin = await app.SignInAsync();
        var category = await CategoryAsync(admin, $"Prints {tag}");
        var cheap = await ProductAsync(admin, category, $"Poster {tag}", 10);
        var middle = await ProductAsync(admin, category, $"Canvas {tag}", 20);
        await ProductAsync(admin, category, $"Frame {tag}", 30);

        // Both bounds leave out equal prices: 10 and 30 drop out and only the 20 product, middle,
        // remains.
        var bounded = await Get(app.CreateClient(), $"api/Public/get-all-customizable-products-pg?categoryId={category}&lowPrice=10&highPrice=30");
        // The upper-case search still finds the poster, so matching ignores case.
        var searched = await Get(app.CreateClient(), $"api/Public/get-all-customizable-products-pg?search=POSTER%20{tag}");

        Assert.Equal([middle], Ids(bounded.GetProperty("items")));
        Assert.Equal(1, bounded.GetProperty("totalCount").GetInt32());
        Assert.Equal([cheap], Ids(searched.GetProperty("items")));
    }

    [Fact]
    public async Task ProductDetails_StepsElementsAndOptionsInOrder()
    {
        var admin = await app.SignInAsync();
        var product = await ProductAsync(admin, await CategoryAsync(admin, $"Ordered {tag}"), $"Mug {tag}");
        // Steps are made in order 2, 1, 0, and elements and options in order 2, 1. The reply's
        // order can therefore only come from the order fields, not from creation.
        var second = await StepAsync(admin, product, 2, "Colour");
        var first = await StepAsync(admin, product, 1, "Size");
        var hidden = await StepAsync(admin, product, 0, "Hidden");
        // The archived step with order 0 would sort first, but the detail leaves it out.
        await Put(admin, $"api/admin/Step/{hidden}", new { archive = true });
        var laterElement = await ElementAsync(admin, first, 2, "handle");
        var element = await ElementAsync(admin, first, 1, "size");
        var large = await OptionAsync(admin, element, 2, "L");
        var small = await OptionAsync(admin, element, 1, "S");

        var detail = await Get(app.CreateClient(), $"api/Public/get-customizable-product-by-id/{product}");

        var steps = detail.GetProperty("steps");
        // Only the two live steps appear, sorted by stepOrder.
        Assert.Equal([first, second], Ids(steps));
        Assert.Equal("Size", En(steps[0].GetProperty("stepName")));
        Assert.Equal([element, laterElement], Ids(steps[0].GetProperty("formElements")));
        Assert.Equal("Dropdown", steps[0].GetProperty("formElements")[0].GetProperty("inputType").GetString());
        // Options are sorted by optionOrder, so S (1) comes before L (2).
        Assert.Equal([small, large], Ids(steps[0].GetProperty("formElements")[0].GetProperty("options")));
        Assert.Equal("S", En(steps[0].GetProperty("formElements")[0].GetProperty("options")[0].GetProperty("optionLabel")));
    }

    [Fact]
    public async Task Mockups_AddUpdateAndDelete()
    {
        var admin = await app.SignInAsync();
        var product = await ProductAsync(admin, await CategoryAsync(admin, $"Mockups {tag}"), $"Cap {tag}");

        // Sizes travel as query parameters, and both files as form parts named file and thumbnail.
        var added = await (await admin.PostAsync($"api/admin/CustomizableProduct/{product}/add-mockup?name=Front&designWidth=100&designHeight=50&printWidth=20&printHeight=10", Files("file", "thumbnail"))).JsonAsync();
        var mockup = Id(added);
        var fileId = added.GetProperty("fileId").GetInt64();
        // Only name, printWidth and a new file are sent. The asserts show that printHeight and the
        // thumbnail keep their values while the file id changes.
        var updated = await (await admin.PutAsync($"api/admin/CustomizableProduct/update-mockup/{mockup}?name=Back&printWidth=25", Files("file"))).JsonAsync();
        var read = await Get(admin, $"api/admin/CustomizableProduct/{product}");
        var deleted = await admin.DeleteAsync($"api/admin/CustomizableProduct/delete-mockup/{mockup}");
        var after = await Get(admin, $"api/admin/CustomizableProduct/{product}");

        Assert.Equal("Front", added.GetProperty("name").GetString());
        Assert.Equal(100, added.GetProperty("designWidth").GetDouble());
        Assert.Equal("thumbnail.png", added.GetProperty("thumbnail").GetProperty("name").GetString());
        Assert.NotEqual(fileId, updated.GetProperty("fileId").GetInt64());
        var stored = Assert.Single(read.GetProperty("mockups").EnumerateArray());
        Assert.Equal("Back", stored.GetProperty("name").GetString());
        Assert.Equal(25, stored.GetProperty("printWidth").GetDouble());
        Assert.Equal(10, stored.GetProperty("printHeight").GetDouble());
        Assert.Equal(updated.GetProperty("fileId").GetInt64(), Id(stored.GetProperty("file")));
        Assert.Equal(added.GetProperty("thumbnailFileId").GetInt64(), Id(stored.GetProperty("thumbnail")));
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        Assert.Empty(after.GetProperty("mockups").EnumerateArray());
        // Checks the database directly that deleting the mockup also removed its current file row.
        // The scope keeps the DataContext alive for the query.
        using var scope = app.Services.CreateScope();
        Assert.False(await app.Service<DataContext>(scope).FileModels.AnyAsync(f => f.Id == updated.GetProperty("fileId").GetInt64()));
        // Once the mockup is deleted, update and delete both give NotFound. A product that does
        // not exist makes add-mockup give BadRequest.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PutAsync($"api/admin/CustomizableProduct/update-mockup/{mockup}?name=X", null)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"api/admin/CustomizableProduct/delete-mockup/{mockup}")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("api/admin/CustomizableProduct/999999999/add-mockup?name=X", Files("file"))).StatusCode);
    }

    [Fact]
    public async Task ThreeD_ConfigSlotsAndFiles()
    {
        var admin = await app.SignInAsync();
        var product = await ProductAsync(admin, await CategoryAsync(admin, $"3D {tag}"), $"Bottle {tag}");

        // The first PATCH sets the preview flag, the model config and one texture slot; JsonAsync
        // only checks for success here.
        await (await admin.PatchAsJsonAsync($"api/admin/CustomizableProduct/{product}/3d-config", new
        {
            has3DPreview = true,
            threeDConfig = new { modelType = 0, primitiveType = 1, scale = new[] { 1.0, 2.0, 1.0 }, cameraOrbit = "0deg 75deg 2m", color = "#ffffff" },
            textureSlots = new[] { new { name = "label", textureType = 0, uvCoordinates = new { x = 0.1, y = 0.2, width = 0.5, height = 0.25 } } }
        })).JsonAsync();
        // 3d-data answers a client that has no token.
        var first = await Get(app.CreateClient(), $"api/admin/CustomizableProduct/{product}/3d-data");
        var slot = Id(first.GetProperty("textureSlots")[0]);
        // The second PATCH sends only slots. The slot with an existing id is updated in place and
        // the slot without an id is added. The flag and config left out keep their earlier values,
        // as the asserts show.
        await (await admin.PatchAsJsonAsync($"api/admin/CustomizableProduct/{product}/3d-config", new
        {
            textureSlots = new object[] { new { id = slot, name = "wrap", uvCoordinates = new { x = 0.0, y = 0.0, width = 1.0, height = 0.5 } }, new { name = "cap", textureType = 1 } }
        })).JsonAsync();
        // Attaches a file to the updated slot; the returned fileId is then read back on that slot.
        var slotFile = await (await admin.PutAsync($"api/admin/CustomizableProduct/update-texture-slot-file/{slot}", Files("file"))).JsonAsync();
        // The two form parts become the product's UV map and model file, and are read back under
        // those names.
        await (await admin.PutAsync($"api/admin/CustomizableProduct/{product}/update-3d-files", Files("uvMapImage", "threeDModelFile"))).JsonAsync();
        var data = await Get(app.CreateClient(), $"api/admin/CustomizableProduct/{product}/3d-data");
        var detail = await Get(app.CreateClient(), $"api/Public/get-customizable-product-by-id/{product}");

        var config = data.GetProperty("threeDConfig");
        Assert.True(data.GetProperty("has3DPreview").GetBoolean());
        Assert.Equal([1.0, 2.0, 1.0], config.GetProperty("scale").EnumerateArray().Select(s => s.GetDouble()));
        Assert.Equal(1, config.GetProperty("primitiveType").GetInt32());
        Assert.Equal("0deg 75deg 2m", config.GetProperty("cameraOrbit").GetString());
        Assert.Equal(0.25, first.GetProperty("textureSlots")[0].GetProperty("uvCoordinates").GetProperty("height").GetDouble());
        // Slots are sorted by id before checking, so the older, updated slot comes first and the
        // added one second, whatever order the reply uses.
        var slots = data.GetProperty("textureSlots").EnumerateArray().OrderBy(Id).ToArray();
        Assert.Equal(2, slots.Length);
        Assert.Equal("wrap", slots[0].GetProperty("name").GetString());
        Assert.Equal(1.0, slots[0].GetProperty("uvCoordinates").GetProperty("width").GetDouble());
        Assert.True(slotFile.GetProperty("fileId").GetInt64() > 0);
        Assert.Equal(slotFile.GetProperty("fileId").GetInt64(), slots[0].GetProperty("fileId").GetInt64());
        Assert.Equal("cap", slots[1].GetProperty("name").GetString());
        Assert.Equal(1, slots[1].GetProperty("textureType").GetInt32());
        Assert.Equal("uvMapImage.png", data.GetProperty("uvMapImage").GetProperty("name").GetString());
        Assert.Equal("threeDModelFile.png", data.GetProperty("threeDModelFile").GetProperty("name").GetString());
        Assert.Equal("wrap", detail.GetProperty("textureSlots").EnumerateArray().OrderBy(Id).First().GetProperty("name").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await app.CreateClient().GetAsync("api/admin/CustomizableProduct/999999999/3d-data")).StatusCode);
        // An unknown product gives NotFound for both the read and the config, while an unknown
        // slot on a file upload gives BadRequest.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PatchAsJsonAsync("api/admin/CustomizableProduct/999999999/3d-config", new { has3DPreview = true })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PutAsync("api/admin/CustomizableProduct/update-texture-slot-file/999999999", Files("file"))).StatusCode);
    }

    [Fact]
    public async Task Branching_LinksOnlyThisProductAndDisableClearsAll()
    {
        var admin = await app.SignInAsync();
        var category = await CategoryAsync(admin, $"Branching {tag}");
        var product = await ProductAsync(admin, category, $"Banner {tag}");
        // A second product whose step and option are put into the scenario below, to check that
        // they are not linked.
        var stranger = await ProductAsync(admin, category, $"Flag {tag}");
        var start = await StepAsync(admin, product, 1, "Start");
        var end = await StepAsync(admin, product, 2, "End");
        var option = await OptionAsync(admin, await ElementAsync(admin, start, 1, "kind"), 1, "big");
        var foreignStep = await StepAsync(admin, stranger, 1, "Other");
        var foreignOption = await OptionAsync(admin, await ElementAsync(admin, foreignStep, 1, "kind"), 1, "small");
        var scenario = new
        {
            stepConnections = new[] { new { stepId = start, targetStepId = end }, new { stepId = foreignStep, targetStepId = end } },
            optionConnections = new[] { new { optionId = option, targetStepId = end }, new { optionId = foreignOption, targetStepId = end } }
        };
        // Reads nextStepId from a step or an option and gives null when the field is JSON null or
        // not a number.
        async Task<long?> Next(string url) =>
            (await Get(admin, url)).GetProperty("nextStepId") is { ValueKind: JsonValueKind.Number } n ? n.GetInt64() : null;
        async Task<bool> Enabled() => (await Get(admin, $"api/admin/CustomizableProduct/{product}")).GetProperty("isBranchingEnabled").GetBoolean();

        // This route has no api prefix. The scenario links start to end both directly and through
        // the option.
        await (await admin.PostAsJsonAsync($"branching-scenario/{product}", scenario)).JsonAsync();
        Assert.Equal(end, await Next($"api/admin/Step/{start}"));
        Assert.Equal(end, await Next($"api/admin/FormElementOption/{option}"));
        // The other product's step and option get no next step, so only rows of the given product
        // are linked.
        Assert.Null(await Next($"api/admin/Step/{foreignStep}"));
        Assert.Null(await Next($"api/admin/FormElementOption/{foreignOption}"));
        Assert.True(await Enabled());

        // Disabling clears every link of the product and turns the flag off.
        await (await admin.DeleteAsync($"api/admin/CustomizableProduct/disable-branching/{product}")).JsonAsync();
        Assert.Null(await Next($"api/admin/Step/{start}"));
        Assert.Null(await Next($"api/admin/FormElementOption/{option}"));
        Assert.False(await Enabled());
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PostAsJsonAsync("branching-scenario/999999999", scenario)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync("api/admin/CustomizableProduct/disable-branching/999999999")).StatusCode);

        // A product goes with its steps, elements and options.
        await (await admin.DeleteAsync($"api/admin/CustomizableProduct/{product}")).JsonAsync();
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/admin/FormElementOption/{option}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/admin/Step/{end}")).StatusCode);
    }

    [Fact]
    public async Task Steps_CreateBulkUpdateReadAndDelete()
    {
        var admin = await app.SignInAsync();
        var product = await ProductAsync(admin, await CategoryAsync(admin, $"Steps {tag}"), $"Sticker {tag}");
        // This step is made with order 3 and later changed to order 4 and type 5.
        var single = await StepAsync(admin, product, 3, "Finish");
        // The bulk reply comes sorted by stepOrder, so bulk[0] is Design (order 1) and bulk[1] is
        // Colour (order 2).
        var bulk = await Post(admin, "api/admin/Step/bulk", new
        {
            productId = product,
            steps = new[] { new { stepOrder = 2, stepType = 3, stepName = Names("Colour") }, new { stepOrder = 1, stepType = 4, stepName = Names("Design") } }
        });
        var updated = await Put(admin, $"api/admin/Step/{single}", new { stepOrder = 4, stepType = 5, stepName = Names("Ship", "شحن") });
        var read = await (await app.CreateClient().GetAsync($"api/Public/get-step-by-id/{single}")).JsonAsync();
        // Archives Design. The product list afterwards holds Colour (2) and the single step (4),
        // leaving the archived step out.
        await Put(admin, $"api/admin/Step/{Id(bulk[0])}", new { archive = true });
        var byProduct = await Get(app.CreateClient(), $"api/admin/Step/product/{product}");
        var deleted = await admin.DeleteAsync($"api/admin/Step/{single}");

        Assert.Equal(["Design", "Colour"], bulk.EnumerateArray().Select(s => En(s.GetProperty("stepName"))));
        Assert.Equal(4, updated.GetProperty("stepOrder").GetInt32());
        Assert.Equal(5, read.GetProperty("stepType").GetInt32());
        Assert.Equal(2, read.GetProperty("stepName").GetArrayLength());
        Assert.Equal("Ship", En(read.GetProperty("stepName")));
        Assert.Equal([Id(bulk[1]), single], Ids(byProduct));
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/admin/Step/{single}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"api/admin/Step/{single}")).StatusCode);
        // A step for an unknown product gives BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("api/admin/Step", new { productId = 999999999, stepName = Names("X") })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PutAsJsonAsync($"api/admin/Step/{single}", new { stepOrder = 1 })).StatusCode);
    }

    [Fact]
    public async Task FormElements_PricingConfigsRoundTrip()
    {
        var admin = await app.SignInAsync();
        var step = await StepAsync(admin, await ProductAsync(admin, await CategoryAsync(admin, $"Elements {tag}"), $"Tote {tag}"), 1, "Colour");
        // Colour pricing with one free colour, one priced standard colour, and custom colours at
        // 2.5, read back field by field below.
        var colours = new
        {
            customColorsEnabled = true, customColorPrice = 2.5m, customColorDeliveryImpact = 1m,
            freeColors = new[] { new { id = "white", label = Names("White"), color = "#ffffff" } },
            standardColors = new[] { new { id = "red", label = Names("Red"), color = "#ff0000", price = (decimal?)1.5m } }
        };
        // priceConfigType 1 goes with colorPricingConfig here, and 2 goes with
        // quantityPricingConfig in the bulk call.
        var created = await Post(admin, "api/admin/FormElement", new
        {
            stepId = step, inputType = 12, fieldName = "colour", isRequired = true, elementOrder = 3, placeholder = "Pick",
            priceConfigType = 1, colorPricingConfig = colours, label = Names("Colour")
        });
        // The bulk reply is sorted by elementOrder, so bulk[0] is note and bulk[1] is qty.
        var bulk = await Post(admin, "api/admin/FormElement/bulk", new
        {
            stepId = step,
            formElements = new object[]
            {
                new { inputType = 3, fieldName = "qty", elementOrder = 2, priceConfigType = 2, label = Names("Quantity"),
                      quantityPricingConfig = new { tiers = new[] { new { minQuantity = 1, maxQuantity = (int?)49, pricePerUnit = 1m } } } },
                new { inputType = 0, fieldName = "note", elementOrder = 1, label = Names("Note") }
            }
        });
        var qty = Id(bulk[1]);
        // Replaces the qty tiers with one open tier starting at 50, and replaces the label.
        // priceConfigType is not sent and stays 2.
        await Put(admin, $"api/admin/FormElement/{qty}", new
        {
            quantityPricingConfig = new { tiers = new[] { new { minQuantity = 50, maxQuantity = (int?)null, pricePerUnit = 0.8m } } }, label = Names("Amount")
        });
        var read = await Get(app.CreateClient(), $"api/admin/FormElement/{Id(created)}");
        var reread = await Get(app.CreateClient(), $"api/admin/FormElement/{qty}");
        // The step's elements come by elementOrder: note (1), qty (2), colour (3).
        var byStep = await Get(app.CreateClient(), $"api/admin/FormElement/step/{step}");
        var deleted = await admin.DeleteAsync($"api/admin/FormElement/{Id(bulk[0])}");

        var config = read.GetProperty("colorPricingConfig");
        Assert.Equal(["note", "qty"], bulk.EnumerateArray().Select(e => e.GetProperty("fieldName").GetString()));
        Assert.True(config.GetProperty("customColorsEnabled").GetBoolean());
        Assert.Equal(2.5m, config.GetProperty("customColorPrice").GetDecimal());
        Assert.Equal("White", En(config.GetProperty("freeColors")[0].GetProperty("label")));
        Assert.Equal(1.5m, config.GetProperty("standardColors")[0].GetProperty("price").GetDecimal());
        Assert.Equal("Pick", read.GetProperty("placeholder").GetString());
        Assert.True(read.GetProperty("isRequired").GetBoolean());
        var tier = Assert.Single(reread.GetProperty("quantityPricingConfig").GetProperty("tiers").EnumerateArray());
        Assert.Equal(50, tier.GetProperty("minQuantity").GetInt32());
        Assert.Equal(0.8m, tier.GetProperty("pricePerUnit").GetDecimal());
        Assert.Equal("Amount", En(reread.GetProperty("label")));
        Assert.Equal(2, reread.GetProperty("priceConfigType").GetInt32());
        Assert.Equal([Id(bulk[0]), qty, Id(created)], Ids(byStep));
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/admin/FormElement/{Id(bulk[0])}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"api/admin/FormElement/{Id(bulk[0])}")).StatusCode);
        // Unknown step ids give BadRequest for both the single and the bulk create.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("api/admin/FormElement", new { stepId = 999999999, fieldName = "x" })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("api/admin/FormElement/bulk", new { stepId = 999999999 })).StatusCode);
    }

    [Fact]
    public async Task FormElementOptions_CreateBulkUpdateReadAndDelete()
    {
        var admin = await app.SignInAsync();
        var step = await StepAsync(admin, await ProductAsync(admin, await CategoryAsync(admin, $"Options {tag}"), $"Bag {tag}"), 1, "Size");
        var element = await ElementAsync(admin, step, 1, "size");
        // priceConfig carries price and deliveryImpact, and both are read back below.
        var created = await Post(admin, "api/admin/FormElementOption", new
        {
            formElementId = element, optionValue = "XL", optionOrder = 3, optionLabel = Names("Extra large"),
            priceConfig = new { price = 4.5m, deliveryImpact = 2m }
        });
        // The bulk reply is sorted by optionOrder, S (1) then M (2), so medium is bulk[1].
        var bulk = await Post(admin, "api/admin/FormElementOption/bulk", new
        {
            formElementId = element,
            options = new[]
            {
                new { optionValue = "M", optionOrder = 2, optionLabel = Names("Medium"), priceConfig = new { price = 1m, isBase = false } },
                new { optionValue = "S", optionOrder = 1, optionLabel = Names("Small"), priceConfig = new { price = 0m, isBase = true } }
            }
        });
        var medium = Id(bulk[1]);
        // Only price is sent in priceConfig. The label gains an Arabic entry, so it reads back
        // with two entries.
        var updated = await Put(admin, $"api/admin/FormElementOption/{medium}", new { optionValue = "M2", priceConfig = new { price = 1.25m }, optionLabel = Names("Medium+", "متوسط") });
        var read = await Get(app.CreateClient(), $"api/admin/FormElementOption/{Id(created)}");
        var reread = await Get(app.CreateClient(), $"api/admin/FormElementOption/{medium}");
        // The element's options come by optionOrder: S, M, XL.
        var byElement = await Get(app.CreateClient(), $"api/admin/FormElementOption/element/{element}");
        var deleted = await admin.DeleteAsync($"api/admin/FormElementOption/{Id(created)}");

        Assert.Equal(["S", "M"], bulk.EnumerateArray().Select(o => o.GetProperty("optionValue").GetString()));
        Assert.True(bulk[0].GetProperty("priceConfig").GetProperty("isBase").GetBoolean());
        Assert.Equal("M2", updated.GetProperty("optionValue").GetString());
        Assert.Equal(4.5m, read.GetProperty("priceConfig").GetProperty("price").GetDecimal());
        Assert.Equal(2m, read.GetProperty("priceConfig").GetProperty("deliveryImpact").GetDecimal());
        Assert.Equal(1.25m, reread.GetProperty("priceConfig").GetProperty("price").GetDecimal());
        Assert.Equal(2, reread.GetProperty("optionLabel").GetArrayLength());
        Assert.Equal([Id(bulk[0]), medium, Id(created)], Ids(byElement));
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/admin/FormElementOption/{Id(created)}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"api/admin/FormElementOption/{Id(created)}")).StatusCode);
        // An unknown element on create gives BadRequest, and so does updating the option deleted
        // just above.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("api/admin/FormElementOption", new { formElementId = 999999999 })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PutAsJsonAsync($"api/admin/FormElementOption/{Id(created)}", new { optionValue = "x" })).StatusCode);
    }

    [Fact]
    public async Task StepTemplates_CreateCloneReadListAndDelete()
    {
        var admin = await app.SignInAsync();
        var category = await CategoryAsync(admin, $"Templates {tag}");
        var product = await ProductAsync(admin, category, $"Card {tag}");
        var created = await Post(admin, "api/admin/StepTemplate", new { stepType = 3, templateName = Names($"Colour {tag}", "لون") });
        var template = Id(created);

        // A template's elements are kept on the template row; give it one with an option.
        var scratch = await StepAsync(admin, await ProductAsync(admin, category, $"Scratch {tag}"), 1, "Scratch");
        var element = await ElementAsync(admin, scratch, 1, "shade");
        var option = await OptionAsync(admin, element, 1, "dark");
        using (var scope = app.Services.CreateScope())
        {
            var context = app.Service<DataContext>(scope);
            // The change tracker sets the StepTemplateId column by name on the element, so the
            // element made under the scratch step now points at the template. The result of
            // FindAsync is taken as non-null.
            context.Entry((await context.FormElements.FindAsync(element))!).Property("StepTemplateId").CurrentValue = template;
            await context.SaveChangesAsync();
        }

        // Clones the template into the product at stepOrder 2, taking stepType 3 from the
        // template.
        var clone = await Post(admin, "api/admin/StepTemplate/clone", new { templateId = template, productId = product, stepOrder = 2 });
        var cloneId = Id(clone);
        // Renames the cloned step, element and option. The asserts then show that the template and
        // the original element and option keep their own values, so the clone made new rows.
        await Put(admin, $"api/admin/Step/{cloneId}", new { stepName = Names("Renamed") });
        var clonedElement = Assert.Single((await Get(admin, $"api/admin/FormElement/step/{cloneId}")).EnumerateArray());
        await Put(admin, $"api/admin/FormElement/{Id(clonedElement)}", new { label = Names("Changed") });
        var clonedOption = Assert.Single((await Get(admin, $"api/admin/FormElementOption/element/{Id(clonedElement)}")).EnumerateArray());
        await Put(admin, $"api/admin/FormElementOption/{Id(clonedOption)}", new { optionLabel = Names("Changed") });
        var read = await Get(admin, $"api/admin/StepTemplate/{template}");
        var all = await Get(admin, "api/admin/StepTemplate");
        var byProduct = await Get(admin, $"api/admin/Step/product/{product}");

        Assert.Equal($"Colour {tag}", En(created.GetProperty("templateName")));
        Assert.Equal(product, clone.GetProperty("productId").GetInt64());
        Assert.Equal(3, clone.GetProperty("stepType").GetInt32());
        Assert.Equal(2, clone.GetProperty("stepOrder").GetInt32());
        Assert.Equal([cloneId], Ids(byProduct));
        Assert.Equal("shade", clonedElement.GetProperty("fieldName").GetString());
        Assert.NotEqual(element, Id(clonedElement));
        Assert.Equal("dark", clonedOption.GetProperty("optionValue").GetString());
        Assert.NotEqual(option, Id(clonedOption));
        Assert.Equal($"Colour {tag}", En(read.GetProperty("templateName")));
        Assert.Equal("shade", En(read.GetProperty("formElements")[0].GetProperty("label")));
        Assert.Equal("dark", En((await Get(admin, $"api/admin/FormElementOption/{option}")).GetProperty("optionLabel")));
        Assert.Contains(template, Ids(all));

        // A template with no elements. It is deleted, and then used to show that cloning a deleted
        // template gives BadRequest.
        var plain = Id(await Post(admin, "api/admin/StepTemplate", new { stepType = 1, templateName = Names($"Plain {tag}") }));
        Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync($"api/admin/StepTemplate/{plain}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/admin/StepTemplate/{plain}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"api/admin/StepTemplate/{plain}")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("api/admin/StepTemplate/clone", new { templateId = plain, productId = product })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("api/admin/StepTemplate/clone", new { templateId = template, productId = 999999999 })).StatusCode);
        // Admin template routes refuse a client without a token with Unauthorized.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.CreateClient().GetAsync("api/admin/StepTemplate")).StatusCode);
    }
}
