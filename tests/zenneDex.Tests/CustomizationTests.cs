/*
 * End-to-end tests that drive the running app over HTTP through clients from the shared AppFactory
 * fixture, plus direct database and storage reads through a service scope. They cover the
 * customization lifecycle: create, add or replace steps, complete, list, update and delete, with
 * the owner and admin checks at each step. They also cover mockup file upload into S3, copying
 * data-URL and remote images under /uploads, the fal proxy, and the Gemini image service resolved
 * from the container. Step, Steps and Ids build request bodies and flatten JSON answers into
 * arrays that can be compared directly. Each test seeds its own users and products through
 * SalesData.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Amazon.S3;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using zenneDex.Data;
using zenneDex.Interfaces;
using zenneDex.Requests;

namespace zenneDex.Tests;

/// <summary>
/// Classes in the "app" collection share one AppFactory instance, and xUnit runs them one after
/// another rather than in parallel.
/// </summary>
[Collection("app")]
public class CustomizationTests(AppFactory app)
{
    /// <summary>
    /// Talks directly to the local server on port 5099, outside the app's test client; the
    /// store-image test uses it to fetch the bytes the app is expected to copy.
    /// </summary>
    private static readonly HttpClient StandIns = new() { BaseAddress = new Uri("http://127.0.0.1:5099/") };

    /// <summary>
    /// Builds one step body with a single text field. stepOrder equals stepId and formElementId is
    /// stepId * 10, so step 2 uses element 20. A userMockup of 10.5 by 20 is attached only when a
    /// fileId is given.
    /// </summary>
    private static object Step(long stepId, string? name, string value, long? fileId = null) => new
    {
        stepId, stepOrder = (int)stepId, stepName = name,
        fieldValues = new[] { new { formElementId = stepId * 10, fieldName = "text", fieldLabel = "Text", inputType = 0, fieldValue = value } },
        userMockup = fileId == null ? null : new { printWidth = 10.5, printHeight = 20, fileId }
    };

    /// <summary>
    /// Flattens steps into "id:name:values" strings sorted by stepOrder, so the comparison does not
    /// depend on the order the server answers in. For example, step 1 named "Front 2" with the
    /// value "Hi" becomes "1:Front 2:Hi"; several field values would be joined with commas.
    /// </summary>
    private static string[] Steps(JsonElement customization) => customization.GetProperty("steps").EnumerateArray()
        .OrderBy(s => s.GetProperty("stepOrder").GetInt32())
        .Select(s => $"{s.GetProperty("stepId")}:{s.GetProperty("stepName").GetString()}:{string.Join(",", s.GetProperty("fieldValues").EnumerateArray().Select(v => v.GetProperty("fieldValue").GetString()))}")
        .ToArray();

    /// <summary>
    /// Reads the "id" Guid of each element of a JSON array, in the order the server returned them.
    /// </summary>
    private static Guid[] Ids(JsonElement list) => list.EnumerateArray().Select(c => c.GetProperty("id").GetGuid()).ToArray();

    [Fact]
    public async Task Customizations_CreateSaveStepsCompleteListUpdateAndDelete()
    {
        var (user, password) = await SalesData.UserAsync(app);
        var buyer = await app.SignInAsync(user.Username, password);
        var admin = await app.SignInAsync();
        var (_, product) = await SalesData.ProductsAsync(app);
        var (_, otherProduct) = await SalesData.ProductsAsync(app);
        // The file is uploaded first so that its id can be attached to step mockups below.
        var file = await (await buyer.PostAsync("api/UserCustomizations/upload-files", SalesData.Image("file"))).JsonAsync();
        var fileId = file.GetProperty("id").GetInt64();

        var created = await buyer.PostAsJsonAsync("api/UserCustomizations/create-costomization", new { productId = product.Id, steps = new[] { Step(1, "Front", "Hello", fileId) } });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var customization = await created.JsonAsync();
        var id = customization.GetProperty("id").GetGuid();
        // The mockup comes back with a nested file whose url must equal the url of the upload
        // record.
        var mockup = customization.GetProperty("steps")[0].GetProperty("userMockup");
        Assert.Equal((user.Id, "InProgress"), (customization.GetProperty("userId").GetInt64(), customization.GetProperty("status").GetString()));
        Assert.Equal((10.5, file.GetProperty("url").GetString()), (mockup.GetProperty("printWidth").GetDouble(), mockup.GetProperty("file").GetProperty("url").GetString()));
        // An unknown product answers 404, and a customization with no steps answers 400.
        Assert.Equal(HttpStatusCode.NotFound, (await buyer.PostAsJsonAsync("api/UserCustomizations/create-costomization", new { productId = long.MaxValue, steps = new[] { Step(1, "Front", "x") } })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await buyer.PostAsJsonAsync("api/UserCustomizations/create-costomization", new { productId = product.Id, steps = Array.Empty<object>() })).StatusCode);

        // The customization just created is the latest in-progress one for this product.
        var last = await (await buyer.GetAsync($"api/UserCustomizations/user/last-customization-in-progress/{product.Id}")).JsonAsync();
        Assert.Equal(id, last.GetProperty("id").GetGuid());

        await (await buyer.PostAsJsonAsync($"api/UserCustomizations/save-new-step-in-customization/{id}", Step(2, "Back", "World", fileId))).JsonAsync();
        // Saving stepId 1 again replaces the existing step instead of adding a third, so the list
        // holds the renamed step 1 and the new step 2.
        var saved = await (await buyer.PostAsJsonAsync($"api/UserCustomizations/save-new-step-in-customization/{id}", Step(1, "Front 2", "Hi"))).JsonAsync();
        Assert.Equal(["1:Front 2:Hi", "2:Back:World"], Steps(saved));
        // A step name of only whitespace is refused, and a customization id that does not exist
        // answers 404.
        Assert.Equal(HttpStatusCode.BadRequest, (await buyer.PostAsJsonAsync($"api/UserCustomizations/save-new-step-in-customization/{id}", Step(3, " ", "x"))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await buyer.PostAsJsonAsync($"api/UserCustomizations/save-new-step-in-customization/{Guid.NewGuid()}", Step(3, "New", "x"))).StatusCode);

        // Another user can neither read nor change this customization.
        var (other, otherPassword) = await SalesData.UserAsync(app);
        // The stranger is signed in and authenticated, so each call below answers 403 rather than
        // 401 or 404.
        var stranger = await app.SignInAsync(other.Username, otherPassword);
        Assert.Equal(HttpStatusCode.Forbidden, (await stranger.GetAsync($"api/UserCustomizations/get-customization-by-id/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await stranger.PostAsJsonAsync($"api/UserCustomizations/save-new-step-in-customization/{id}", Step(3, "Theirs", "x"))).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await stranger.PostAsync($"api/UserCustomizations/make-customization-status-compleate/{id}", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await stranger.PutAsJsonAsync($"api/UserCustomizations/update-customization/{id}", new { totalPrice = 1m })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await stranger.DeleteAsync($"api/UserCustomizations/delete-customization/{id}")).StatusCode);

        // Completing works once; a second completion, a new step and the in-progress lookup all
        // answer 400 afterwards.
        var completed = await (await buyer.PostAsync($"api/UserCustomizations/make-customization-status-compleate/{id}", null)).JsonAsync();
        Assert.Equal("Completed", completed.GetProperty("status").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, (await buyer.PostAsync($"api/UserCustomizations/make-customization-status-compleate/{id}", null)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await buyer.PostAsJsonAsync($"api/UserCustomizations/save-new-step-in-customization/{id}", Step(3, "Late", "x"))).StatusCode);
        // With its only customization completed, the buyer has none in progress for this product,
        // and the lookup answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await buyer.GetAsync($"api/UserCustomizations/user/last-customization-in-progress/{product.Id}")).StatusCode);

        var read = await (await buyer.GetAsync($"api/UserCustomizations/get-customization-by-id/{id}")).JsonAsync();
        Assert.Equal(["1:Front 2:Hi", "2:Back:World"], Steps(read));
        // Step 2 keeps the file id it was saved with, even after step 1 was replaced.
        Assert.Equal(fileId, read.GetProperty("steps").EnumerateArray().Single(s => s.GetProperty("stepId").GetInt64() == 2).GetProperty("userMockup").GetProperty("fileId").GetInt64());
        Assert.Equal([id], Ids(await (await buyer.GetAsync("api/UserCustomizations/user-all-compleate-customizations/customizations")).JsonAsync()));
        Assert.Equal([id], Ids(await (await buyer.GetAsync($"api/UserCustomizations/user/all-compleate-customizations-product/{product.Id}")).JsonAsync()));
        // The per-product list is filtered by product, so a different product of the same buyer
        // gives an empty list.
        Assert.Empty(Ids(await (await buyer.GetAsync($"api/UserCustomizations/user/all-compleate-customizations-product/{otherProduct.Id}")).JsonAsync()));
        // Contains rather than Equal, because the admin list also holds customizations made by
        // other tests.
        Assert.Contains(id, Ids(await (await admin.GetAsync("api/UserCustomizations/admin/all")).JsonAsync()));
        Assert.Equal(HttpStatusCode.Forbidden, (await buyer.GetAsync("api/UserCustomizations/admin/all")).StatusCode);

        // The update both renames step 2 and sets the totals; the numeric status 3 is answered as
        // the name "Ordered".
        var updated = await (await buyer.PutAsJsonAsync($"api/UserCustomizations/update-customization/{id}", new { stepId = 2, stepName = "Back 2", totalPrice = 13.5m, status = 3 })).JsonAsync();
        Assert.Equal(("Ordered", 13.5m), (updated.GetProperty("status").GetString(), updated.GetProperty("totalPrice").GetDecimal()));
        Assert.Equal(["1:Front 2:Hi", "2:Back 2:World"], Steps(await (await buyer.GetAsync($"api/UserCustomizations/get-customization-by-id/{id}")).JsonAsync()));

        // After a delete, reading and deleting again both answer 404.
        Assert.Equal(HttpStatusCode.NoContent, (await buyer.DeleteAsync($"api/UserCustomizations/delete-customization/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await buyer.GetAsync($"api/UserCustomizations/get-customization-by-id/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await buyer.DeleteAsync($"api/UserCustomizations/delete-customization/{id}")).StatusCode);
        using var scope = app.Services.CreateScope();
        // The customization's step rows are gone from the database too, not only the customization
        // itself.
        Assert.False(await app.Service<DataContext>(scope).Set<zenneDex.Entities.UserCustomizationStep>().AnyAsync(s => s.UserCustomizationId == id));
    }

    [Fact]
    public async Task UploadFiles_StoresTheFileAndAnswersItsRecord()
    {
        var (user, password) = await SalesData.UserAsync(app);
        var buyer = await app.SignInAsync(user.Username, password);

        var file = await (await buyer.PostAsync("api/UserCustomizations/upload-files", SalesData.Image("file", "design.png"))).JsonAsync();
        // A multipart body without a file part answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await buyer.PostAsync("api/UserCustomizations/upload-files", new MultipartFormDataContent())).StatusCode);

        // SalesData.Image produces an 11-byte body, and the record keeps the given name and the
        // PNG content type.
        Assert.Equal(("design.png", "image/png", 11L), (file.GetProperty("name").GetString(), file.GetProperty("type").GetString(), file.GetProperty("size").GetInt64()));
        using var scope = app.Services.CreateScope();
        var row = await app.Service<DataContext>(scope).FileModels.SingleAsync(f => f.Id == file.GetProperty("id").GetInt64());
        // The object key is the URL path with its leading slash removed, and it must fall under
        // the UserCustomizationMockup/ prefix.
        var key = new Uri(row.Url).AbsolutePath.TrimStart('/');
        Assert.StartsWith("UserCustomizationMockup/", key);
        // The object is read back from the "zennedex" bucket to prove that the bytes were actually
        // stored, not just recorded.
        using var stored = await app.Service<IAmazonS3>(scope).GetObjectAsync("zennedex", key);
        using var bytes = new MemoryStream();
        await stored.ResponseStream.CopyToAsync(bytes);
        Assert.Equal(11, bytes.Length);
    }

    [Fact]
    public async Task StoreImage_SavesDataUrlsAndRemoteImagesUnderUploads()
    {
        var client = app.CreateClient();
        // Nine arbitrary bytes, sent inline as a base64 data URL.
        byte[] png = [137, 80, 78, 71, 13, 10, 26, 10, 42];
        var remote = await StandIns.GetByteArrayAsync("fal/images/64x32.png");

        // Each pair is an image URL and the exact bytes expected at its permanent URL: first
        // inline data, then a remote image.
        foreach (var (imageUrl, expected) in new[] { ("data:image/png;base64," + Convert.ToBase64String(png), png), ("http://127.0.0.1:5099/fal/images/64x32.png", remote) })
        {
            var stored = await (await client.PostAsJsonAsync("api/Upload/store-image", new { imageUrl })).JsonAsync();
            var url = new Uri(stored.GetProperty("permanentUrl").GetString()!);
            // The permanent URL path is /uploads/ followed by the returned fileName, and the app
            // serves those bytes back unchanged.
            Assert.Equal($"/uploads/{stored.GetProperty("fileName").GetString()}", url.AbsolutePath);
            Assert.Equal(expected, await client.GetByteArrayAsync(url.AbsolutePath));
        }
        // Base64 that cannot be decoded surfaces as a 500, not a 400.
        Assert.Equal(HttpStatusCode.InternalServerError, (await client.PostAsJsonAsync("api/Upload/store-image", new { imageUrl = "data:image/png;base64,@@" })).StatusCode);
        // Remote images come from the fal.ai hosts only.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/Upload/store-image", new { imageUrl = "https://localhost:4568/zennedex" })).StatusCode);
    }

    [Fact]
    public async Task FalProxy_ForwardsMethodBodyAndQuery_WithoutTargetRefused()
    {
        var client = app.CreateClient();
        // Builds a proxy request with the target in the x-fal-target-url header; JSON content is
        // attached only when a body is given, so GETs go out with none.
        HttpRequestMessage Proxy(HttpMethod method, string path, string target, object? body = null)
        {
            var request = new HttpRequestMessage(method, "api/FalProxy/" + path) { Content = body == null ? null : JsonContent.Create(body) };
            request.Headers.Add("x-fal-target-url", target);
            return request;
        }

        // The proxied answer echoes the prompt and carries the image url given by the target.
        var image = await (await client.SendAsync(Proxy(HttpMethod.Post, "fal-ai/flux/schnell", "http://127.0.0.1:5099/fal/fal-ai/flux/schnell", new { prompt = "a red mug", image_size = "landscape_4_3" }))).JsonAsync();
        Assert.Equal("a red mug", image.GetProperty("prompt").GetString());
        Assert.Equal("http://127.0.0.1:5099/fal/images/1024x768.png", image.GetProperty("images")[0].GetProperty("url").GetString());

        // The target's 422 and its error text are passed back through the proxy unchanged.
        var refused = await client.SendAsync(Proxy(HttpMethod.Post, "fal-ai/flux/schnell", "http://127.0.0.1:5099/fal/fal-ai/flux/schnell", new { prompt = "" }));
        Assert.Equal(HttpStatusCode.UnprocessableEntity, refused.StatusCode);
        Assert.Contains("prompt is required", await refused.Content.ReadAsStringAsync());

        // A GET whose answer depends on the query it carries.
        var token = await (await client.SendAsync(Proxy(HttpMethod.Get, "token?code=code-proxied&client_id=a&client_secret=b", "http://127.0.0.1:5099/facebook/oauth/access_token"))).JsonAsync();
        // The token is only right if the query string on the proxy path reached the target.
        Assert.Equal("token-facebook-proxied", token.GetProperty("access_token").GetString());

        // Without the target header the proxy answers 400 before contacting anything.
        var missing = await client.PostAsJsonAsync("api/FalProxy/fal-ai/flux/schnell", new { prompt = "x" });
        Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
        // Only the fal.ai hosts of the settings (here the stand-in at 127.0.0.1:5099) are reached.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.SendAsync(Proxy(HttpMethod.Post, "fal-ai/flux/schnell", "http://localhost:5099/fal/fal-ai/flux/schnell", new { prompt = "a red mug" }))).StatusCode);
    }

    /// <summary>
    /// Reads a PNG's size from its data URI. It strips the 22-character "data:image/png;base64,"
    /// prefix, then reads big-endian 32-bit integers at byte offsets 16 and 20, where PNG stores
    /// width and height. For example, the bytes 00 00 04 00 give 1024.
    /// </summary>
    private static (int Width, int Height) PngSize(string dataUri)
    {
        Assert.StartsWith("data:image/png;base64,", dataUri);
        var bytes = Convert.FromBase64String(dataUri[22..]);
        int Int(int at) => bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
        return (Int(16), Int(20));
    }

    [Fact]
    public async Task GeminiService_GeneratesAndEditsImages_SizedFromTheAspectRatio()
    {
        using var scope = app.Services.CreateScope();
        var gemini = app.Service<IGeminiService>(scope);

        // Each aspect ratio maps to a fixed pixel size; a null ratio falls back to 512 by 512, the
        // same as "1:1".
        foreach (var (ratio, size) in new[] { ("16:9", (1024, 576)), ("9:16", (576, 1024)), ("4:3", (1024, 768)), ("3:4", (768, 1024)), ("1:1", (512, 512)), (null, (512, 512)) })
        {
            var image = await gemini.GenerateImageAsync(new GeminiImageRequest { Prompt = "a blue cap", AspectRatio = ratio });
            // The size decoded from the image data and the reported Width and Height must agree.
            Assert.Equal(size, PngSize(image.Url));
            Assert.Equal(size, (image.Width, image.Height));
        }

        var source = await gemini.GenerateImageAsync(new GeminiImageRequest { Prompt = "a plain mug" });
        // Edits accept either a full data URI or only the base64 after its 22-character prefix,
        // and the output size follows the edit's own aspect ratio.
        var edited = await gemini.EditImageAsync(new GeminiEditRequest { Prompt = "make it green", AspectRatio = "9:16", ImageBase64 = source.Url });
        var fromRaw = await gemini.EditImageAsync(new GeminiEditRequest { Prompt = "make it green", AspectRatio = "4:3", ImageBase64 = source.Url[22..] });
        Assert.Equal((576, 1024), PngSize(edited.Url));
        Assert.Equal((1024, 768), PngSize(fromRaw.Url));

        // An empty prompt makes both calls throw HttpRequestException rather than return an empty
        // image.
        await Assert.ThrowsAsync<HttpRequestException>(() => gemini.GenerateImageAsync(new GeminiImageRequest { Prompt = "" }));
        await Assert.ThrowsAsync<HttpRequestException>(() => gemini.EditImageAsync(new GeminiEditRequest { Prompt = "", ImageBase64 = source.Url }));
    }
}
