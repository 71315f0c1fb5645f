/*
 * Drives the content-management HTTP API end to end through the shared app fixture. Each test
 * signs in an admin client, runs create, update, status, upload and delete calls, then reads the
 * results back through both the admin routes and the anonymous public routes. Each test marks its
 * data with a random tag from Unique, so its rows can be picked out of lists that other tests also
 * fill; list checks use Contains or filter by that tag instead of counting everything. Uploaded
 * files are checked against the object held by the IAmazonS3 service under the URL's path.
 * Database checks resolve DataContext from a new DI scope.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Amazon.S3;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using zenneDex.Data;

namespace zenneDex.Tests;

/// <summary>
/// Tests in the "app" xUnit collection share one AppFactory instance and do not run in parallel
/// with each other, so settings written here (branding, contact, languages) persist into later
/// tests in the collection.
/// </summary>
[Collection("app")]
public class CmsTests(AppFactory app)
{
    /// <summary>
    /// Takes the first ten hex characters of a GUID in "N" format, which has no hyphens. This is
    /// enough to make names and emails distinct per run so assertions can find this test's rows.
    /// </summary>
    private static string Unique() => Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// Builds the localized-value payload the CMS endpoints take: an array of languageTag/value
    /// pairs, here always one English and one Arabic entry.
    /// </summary>
    private static object Localized(string en, string ar) => new[] { new { languageTag = "en", value = en }, new { languageTag = "ar", value = ar } };

    /// <summary>
    /// Single throws if the tag is absent or repeated, so reading a value this way also asserts
    /// exactly one entry per tag.
    /// </summary>
    private static string Text(JsonElement list, string tag) =>
        list.EnumerateArray().Single(v => v.GetProperty("languageTag").GetString() == tag).GetProperty("value").GetString()!;

    /// <summary>
    /// Sends the text as a one-part multipart body under the given form field and file name,
    /// labelled image/png whatever the file name says. The content is the UTF-8 bytes of the text,
    /// so a stored copy can be compared back as a string.
    /// </summary>
    private static MultipartFormDataContent File(string field, string content, string name = "pic.png")
    {
        var file = new ByteArrayContent(Encoding.UTF8.GetBytes(content));
        file.Headers.ContentType = new("image/png");
        return new MultipartFormDataContent { { file, field, name } };
    }

    /// <summary>The bytes the S3 stand-in holds under the key of a stored file's URL.</summary>
    private async Task<string> StoredAsync(string url)
    {
        var s3 = app.Services.GetRequiredService<IAmazonS3>();
        // The object key is the URL path without its leading slash, for example a path /x/pic.png
        // gives key x/pic.png in the "zennedex" bucket. Disposing the response releases its
        // stream.
        using var stored = await s3.GetObjectAsync("zennedex", new Uri(url).AbsolutePath.TrimStart('/'));
        return await new StreamReader(stored.ResponseStream).ReadToEndAsync();
    }

    [Fact]
    public async Task Blogs_CreateReadUpdateStatusImageDelete()
    {
        var tag = Unique();
        var admin = await app.SignInAsync();
        // Creates a blog with English and Arabic title and body. The id in the response drives
        // every later call.
        var created = await (await admin.PostAsJsonAsync("api/v1/cms/blogs",
            new { titleDynamic = Localized("Title " + tag, "عنوان"), contentDynamic = Localized("Body", "نص") })).JsonAsync();
        var id = created.GetProperty("id").GetInt32();

        // The update sends only author, title and published and leaves contentDynamic out; the
        // Body assertion below shows that omitted fields keep their stored value.
        var updated = await (await admin.PutAsJsonAsync($"api/v1/cms/blogs/{id}",
            new { author = "Editor", titleDynamic = Localized("New " + tag, "جديد"), published = true })).JsonAsync();
        // Runs after the update set published to true, so the read seeing false shows this status
        // patch took effect.
        await (await admin.PatchAsJsonAsync($"api/v1/cms/blogs/{id}/status", new { published = false })).JsonAsync();
        // The "image" field name must match what the upload route reads. The response describes
        // the stored file by id and url.
        var image = await (await admin.PostAsync($"api/v1/cms/blogs/{id}/upload-image", File("image", "blog-" + tag))).JsonAsync();
        var read = await (await admin.GetAsync($"api/v1/cms/blogs/{id}")).JsonAsync();
        // The public routes are called with anonymous clients from CreateClient, showing they need
        // no sign-in.
        var publicRead = await (await app.CreateClient().GetAsync($"api/Public/get-blog-by-id/{id}")).JsonAsync();
        var publicList = await (await app.CreateClient().GetAsync("api/Public/get-all-blogs")).JsonAsync();
        var adminList = await (await admin.GetAsync("api/v1/cms/blogs")).JsonAsync();

        Assert.Equal("عنوان", Text(created.GetProperty("titleDynamic"), "ar"));
        Assert.Equal("New " + tag, Text(updated.GetProperty("titleDynamic"), "en"));
        Assert.Equal("Body", Text(updated.GetProperty("contentDynamic"), "en"));
        // The update sent a two-entry title, so a count of 2 shows its entries were not appended
        // to the two created ones.
        Assert.Equal(2, read.GetProperty("titleDynamic").GetArrayLength());
        Assert.Equal("Editor", read.GetProperty("author").GetString());
        Assert.False(read.GetProperty("published").GetBoolean());
        Assert.Equal(image.GetProperty("id").GetInt64(), read.GetProperty("image").GetProperty("id").GetInt64());
        Assert.Equal("blog-" + tag, await StoredAsync(read.GetProperty("image").GetProperty("url").GetString()!));
        // The answered URL serves the file, fetched as a browser does: a *.localhost host is this machine.
        using var browser = new HttpClient(new SocketsHttpHandler { ConnectCallback = async (context, token) =>
        {
            // Every connection goes to IPv4 loopback on the URL's port, whatever host name the URL
            // carries, so the host name is never resolved.
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            await socket.ConnectAsync(IPAddress.Loopback, context.DnsEndPoint.Port, token);
            // With ownsSocket set to true, disposing the stream also closes the socket.
            return new NetworkStream(socket, ownsSocket: true);
        } });
        Assert.Equal("blog-" + tag, await browser.GetStringAsync(image.GetProperty("url").GetString()));
        Assert.Equal("جديد", Text(publicRead.GetProperty("titleDynamic"), "ar"));
        Assert.Contains(publicList.EnumerateArray(), b => b.GetProperty("id").GetInt32() == id);
        Assert.Contains(adminList.EnumerateArray(), b => b.GetProperty("id").GetInt32() == id);

        // After the 204 answer, the public read gives 404 and no DynamicValues row holds the
        // updated title, so the blog's localized values are removed with it.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"api/v1/cms/blogs/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await app.CreateClient().GetAsync($"api/Public/get-blog-by-id/{id}")).StatusCode);
        using var scope = app.Services.CreateScope();
        Assert.False(await app.Service<DataContext>(scope).DynamicValues.AnyAsync(v => v.Value == "New " + tag));
    }

    [Fact]
    public async Task Blogs_UnknownIdAndMissingFileRefused_OrphanUploadRemoved()
    {
        var tag = Unique();
        var admin = await app.SignInAsync();

        // Blog 987654 is not created by any test here. The upload with a real file gets 404, and
        // the last assertion shows that no FileModels row with this unique file name remains
        // afterwards.
        var upload = await admin.PostAsync("api/v1/cms/blogs/987654/upload-image", File("image", "x", $"orphan-{tag}.png"));
        // An empty multipart body sent to the same unknown id gets 400, not 404, so a missing file
        // is reported ahead of an unknown id.
        var empty = await admin.PostAsync("api/v1/cms/blogs/987654/upload-image", new MultipartFormDataContent());

        Assert.Equal(HttpStatusCode.NotFound, upload.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("api/v1/cms/blogs/987654")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PutAsJsonAsync("api/v1/cms/blogs/987654", new { author = "x" })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync("api/v1/cms/blogs/987654")).StatusCode);
        // The admin blog list without sign-in is refused with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.CreateClient().GetAsync("api/v1/cms/blogs")).StatusCode);
        using var scope = app.Services.CreateScope();
        Assert.False(await app.Service<DataContext>(scope).FileModels.AnyAsync(f => f.Name == $"orphan-{tag}.png"));
    }

    [Fact]
    public async Task Faqs_CreatePartialUpdateStatusPageDelete()
    {
        var tag = Unique();
        var admin = await app.SignInAsync();
        // The FAQ body carries both the flat EN/AR fields and the localized arrays, and both forms
        // are read back below.
        var created = await (await admin.PostAsJsonAsync("api/v1/cms/faqs", new
        {
            questionEN = "Q " + tag, questionAR = "س", answerEN = "A", answerAR = "ج",
            question = Localized("Q " + tag, "س"), answer = Localized("A", "ج")
        })).JsonAsync();
        var id = created.GetProperty("id").GetInt32();

        // This partial update sends only the answer fields. The question must survive, which is
        // checked through questionEN and through the localized question on read.
        var updated = await (await admin.PutAsJsonAsync($"api/v1/cms/faqs/{id}", new { answerEN = "A2", answer = Localized("A2", "ج2") })).JsonAsync();
        await (await admin.PatchAsJsonAsync($"api/v1/cms/faqs/{id}/status", new { active = false })).JsonAsync();
        var read = await (await admin.GetAsync($"api/v1/cms/faqs/get-by-id/{id}")).JsonAsync();
        // A size of 200 leaves room for this FAQ among rows that other tests have added.
        var page = await (await admin.GetAsync("api/v1/cms/faqs/get-faqs-paginated?page=0&size=200")).JsonAsync();
        // With size=1, the public page must hold exactly one item, while totalCount reports at
        // least one.
        var publicPage = await (await app.CreateClient().GetAsync("api/Public/get-all-faqs-paginated?page=0&size=1")).JsonAsync();
        var publicRead = await (await app.CreateClient().GetAsync($"api/Public/get-faq-by-id/{id}")).JsonAsync();
        var publicList = await (await app.CreateClient().GetAsync("api/Public/get-all-faq")).JsonAsync();

        Assert.Equal("Q " + tag, updated.GetProperty("questionEN").GetString());
        Assert.Equal("A2", updated.GetProperty("answerEN").GetString());
        Assert.Equal("Q " + tag, Text(read.GetProperty("question"), "en"));
        Assert.Equal("ج2", Text(read.GetProperty("answer"), "ar"));
        Assert.False(read.GetProperty("active").GetBoolean());
        Assert.Contains(page.GetProperty("items").EnumerateArray(), f => f.GetProperty("id").GetInt32() == id);
        Assert.Single(publicPage.GetProperty("items").EnumerateArray());
        Assert.True(publicPage.GetProperty("totalCount").GetInt32() >= 1);
        Assert.Equal("A2", publicRead.GetProperty("answerEN").GetString());
        Assert.Contains(publicList.EnumerateArray(), f => f.GetProperty("id").GetInt32() == id);

        // After the delete, the public read, the update and the status patch all answer 404.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"api/v1/cms/faqs/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await app.CreateClient().GetAsync($"api/Public/get-faq-by-id/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PutAsJsonAsync($"api/v1/cms/faqs/{id}", new { answerEN = "x" })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PatchAsJsonAsync($"api/v1/cms/faqs/{id}/status", new { active = true })).StatusCode);
        using var scope = app.Services.CreateScope();
        // No localized value holding the question text remains after the delete.
        Assert.False(await app.Service<DataContext>(scope).DynamicValues.AnyAsync(v => v.Value == "Q " + tag));
    }

    [Fact]
    public async Task Branding_PartialUpdateAndUploadsShowInNextRead()
    {
        var tag = Unique();
        var admin = await app.SignInAsync();
        // Each of the two PUTs sets different fields. The read shows that the first PUT's colour
        // and name survive the second, so a branding PUT only changes the fields it is sent.
        await (await admin.PutAsJsonAsync("api/v1/cms/branding", new { primaryColor = "#112233", platformName = "Shop " + tag })).JsonAsync();
        await (await admin.PutAsJsonAsync("api/v1/cms/branding", new { accentColor = "#445566" })).JsonAsync();
        // Each upload kind has its own route and field name, logo or favicon. The favicon is sent
        // with an .ico name but still labelled image/png.
        var logo = await (await admin.PostAsync("api/v1/cms/branding/upload/logo", File("logo", "logo-" + tag))).JsonAsync();
        var favicon = await (await admin.PostAsync("api/v1/cms/branding/upload/favicon", File("favicon", "icon-" + tag, "icon.ico"))).JsonAsync();

        // The branding read route takes an anonymous client, unlike its PUT, which is refused with
        // 401 below.
        var read = await (await app.CreateClient().GetAsync("api/v1/cms/branding")).JsonAsync();
        var publicRead = await (await app.CreateClient().GetAsync("api/Public/get-branding-settings")).JsonAsync();

        Assert.Equal("#112233", read.GetProperty("primaryColor").GetString());
        Assert.Equal("#445566", read.GetProperty("accentColor").GetString());
        Assert.Equal("Shop " + tag, publicRead.GetProperty("platformName").GetString());
        Assert.Equal(logo.GetProperty("id").GetInt64(), read.GetProperty("logo").GetProperty("id").GetInt64());
        Assert.Equal(favicon.GetProperty("url").GetString(), publicRead.GetProperty("favicon").GetProperty("url").GetString());
        Assert.Equal("logo-" + tag, await StoredAsync(publicRead.GetProperty("logo").GetProperty("url").GetString()!));
        // An upload with no file part is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("api/v1/cms/branding/upload/logo", new MultipartFormDataContent())).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.CreateClient().PutAsJsonAsync("api/v1/cms/branding", new { })).StatusCode);
    }

    [Fact]
    public async Task Contact_PartialUpdateAndRecipients()
    {
        var tag = Unique();
        var admin = await app.SignInAsync();
        // Reads the contact settings before any update. The body of this read is not used.
        await (await admin.GetAsync("api/v1/cms/contact")).JsonAsync();
        await (await admin.PutAsJsonAsync("api/v1/cms/contact", new { phone = "+968 " + tag, address = "Muscat" })).JsonAsync();
        await (await admin.PutAsJsonAsync("api/v1/cms/contact", new { workingHours = "9-5" })).JsonAsync();
        await (await admin.PostAsJsonAsync("api/v1/cms/contact/email-recipients", new { email = $"a.{tag}@shop.example" })).JsonAsync();
        // This address differs from the first only in letter case. The result holds a single entry
        // carrying the tag, so recipient addresses are compared without regard to case.
        var twice = await (await admin.PostAsJsonAsync("api/v1/cms/contact/email-recipients", new { email = $"A.{tag}@SHOP.example" })).JsonAsync();
        await (await admin.PostAsJsonAsync("api/v1/cms/contact/email-recipients", new { email = $"b.{tag}@shop.example" })).JsonAsync();
        // The email travels in a JSON body on a DELETE. HttpClient.DeleteAsync cannot carry one,
        // so the request is built by hand. The mixed-case address here removes the lowercase
        // entry.
        var removed = await (await admin.SendAsync(new HttpRequestMessage(HttpMethod.Delete, "api/v1/cms/contact/email-recipients")
        { Content = JsonContent.Create(new { email = $"A.{tag}@shop.example" }) })).JsonAsync();

        var read = await (await app.CreateClient().GetAsync("api/Public/get-contact-settings")).JsonAsync();
        var recipients = read.GetProperty("emailRecipients").EnumerateArray().Select(e => e.GetString()).Where(e => e!.Contains(tag));

        Assert.Single(twice.GetProperty("emailRecipients").EnumerateArray(), e => e.GetString()!.Contains(tag));
        Assert.DoesNotContain(removed.GetProperty("emailRecipients").EnumerateArray(), e => e.GetString() == $"a.{tag}@shop.example");
        // Only the b address carrying this tag remains in the public view.
        Assert.Equal([$"b.{tag}@shop.example"], recipients);
        Assert.Equal("+968 " + tag, read.GetProperty("phone").GetString());
        Assert.Equal("Muscat", read.GetProperty("address").GetString());
        Assert.Equal("9-5", read.GetProperty("workingHours").GetString());
    }

    [Fact]
    public async Task Carousel_CreateFilterUpdateImageDelete()
    {
        var tag = Unique();
        var admin = await app.SignInAsync();
        // Both slides are created without an order, and the second gets the next number after the
        // first.
        var first = await (await admin.PostAsJsonAsync("api/Carousel", new { title = Localized("Slide " + tag, "شريحة"), redirectUrl = "/a" })).JsonAsync();
        var second = await (await admin.PostAsJsonAsync("api/Carousel", new { title = Localized("Off " + tag, "x"), status = false })).JsonAsync();
        var id = first.GetProperty("id").GetInt64();
        Assert.Equal(first.GetProperty("order").GetInt32() + 1, second.GetProperty("order").GetInt32());

        // Creating a slide with an order already held is refused with 406 NotAcceptable.
        var duplicate = await admin.PostAsJsonAsync("api/Carousel", new { order = first.GetProperty("order").GetInt32() });
        Assert.Equal(HttpStatusCode.NotAcceptable, duplicate.StatusCode);

        // Picks an order ten past the second slide's.
        var order = second.GetProperty("order").GetInt32() + 10;
        // The patch sets buttonText, the new order and status true. The title is not sent, and the
        // assertion below shows it stays as created.
        var updated = await (await admin.PatchAsJsonAsync($"api/Carousel/update/{id}",
            new { buttonText = Localized("Go", "اذهب"), order, status = true })).JsonAsync();
        var image = await (await admin.PostAsync($"api/Carousel/upload-carousel-image/{id}", File("image", "slide-" + tag))).JsonAsync();

        // The status query filters the list. The second slide, created with status false, appears
        // only in the inactive list.
        var active = await (await admin.GetAsync("api/Carousel/get-all-list?status=true")).JsonAsync();
        var inactive = await (await admin.GetAsync("api/Carousel/get-all-list?status=false")).JsonAsync();
        var publicList = await (await app.CreateClient().GetAsync("api/Public/get-all-carousels-list")).JsonAsync();
        var byId = await (await admin.GetAsync($"api/Carousel/get-by-id/{id}")).JsonAsync();
        var publicById = await (await app.CreateClient().GetAsync($"api/Public/get-carousel-by-id/{id}")).JsonAsync();

        var listed = active.EnumerateArray().Single(c => c.GetProperty("id").GetInt64() == id);
        Assert.Equal("Slide " + tag, Text(updated.GetProperty("title"), "en"));
        Assert.Equal("اذهب", Text(listed.GetProperty("buttonText"), "ar"));
        // The list item gives the uploaded image as imageUrl, which matches the url in the upload
        // response.
        Assert.Equal(image.GetProperty("url").GetString(), listed.GetProperty("imageUrl").GetString());
        Assert.Equal(order, listed.GetProperty("order").GetInt32());
        Assert.DoesNotContain(active.EnumerateArray(), c => c.GetProperty("id").GetInt64() == second.GetProperty("id").GetInt64());
        Assert.Contains(inactive.EnumerateArray(), c => c.GetProperty("id").GetInt64() == second.GetProperty("id").GetInt64());
        // Both tagged slides appear in the public list, including the one created with status
        // false, so this list does not filter by status.
        Assert.Equal(2, publicList.EnumerateArray().Count(c => c.GetProperty("title").EnumerateArray().Any(t => t.GetProperty("value").GetString()!.EndsWith(tag))));
        Assert.Equal("/a", byId.GetProperty("redirectUrl").GetString());
        Assert.Equal("شريحة", Text(publicById.GetProperty("title"), "ar"));

        // After the delete, the public read, the patch and the image upload on this id all answer
        // 404.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"api/Carousel/delete/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await app.CreateClient().GetAsync($"api/Public/get-carousel-by-id/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PatchAsJsonAsync($"api/Carousel/update/{id}", new { order = 1 })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PostAsync($"api/Carousel/upload-carousel-image/{id}", File("image", "x"))).StatusCode);
    }

    [Fact]
    public async Task Languages_UpdateDropsUnknownTagsKeepsMandatory()
    {
        var admin = await app.SignInAsync();
        var available = await (await admin.GetAsync("api/Translation/available-languages")).JsonAsync();
        // Exactly en, ar and fr are available, in that order.
        Assert.Equal(["en", "ar", "fr"], available.EnumerateArray().Select(l => l.GetProperty("tag").GetString()));

        // The update lists fr twice and an unknown xx. The result keeps fr once, drops xx, and
        // puts en and ar after it even though neither was sent.
        var updated = await (await admin.PutAsJsonAsync("api/Translation/update-active-languages-translation", new[] { "fr", "xx", "fr" })).JsonAsync();
        var read = await (await admin.GetAsync("api/Translation/active-transaction-languages")).JsonAsync();
        var publicRead = await (await app.CreateClient().GetAsync("api/Public/active-transaction-languages")).JsonAsync();
        // An empty tag list is refused with 400.
        var empty = await admin.PutAsJsonAsync("api/Translation/update-active-languages-translation", Array.Empty<string>());
        // Sets the active tags to just en, with the same mandatory handling, after this test's
        // reads are done.
        await (await admin.PutAsJsonAsync("api/Translation/update-active-languages-translation", new[] { "en" })).JsonAsync();

        Assert.Equal(["fr", "en", "ar"], updated.GetProperty("activeLanguageTags").EnumerateArray().Select(t => t.GetString()));
        // Only the set of activeLanguages is checked, by sorting the tags, not the order the
        // server returns them in.
        Assert.Equal(["ar", "en", "fr"], updated.GetProperty("activeLanguages").EnumerateArray().Select(l => l.GetProperty("tag").GetString()).Order());
        Assert.Equal(["fr", "en", "ar"], read.GetProperty("activeLanguageTags").EnumerateArray().Select(t => t.GetString()));
        Assert.Equal(["ar", "en", "fr"], publicRead.GetProperty("activeLanguages").EnumerateArray().Select(l => l.GetProperty("tag").GetString()).Order());
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
    }

    [Fact]
    public async Task PlatformSettings_PartialUpdatePublicViewAndReportMails()
    {
        var tag = Unique();
        var admin = await app.SignInAsync();
        // The two PUTs touch different keys. The read below shows that the first key survives the
        // second PUT.
        await (await admin.PutAsJsonAsync("api/admin/oauth-settings", new { canvaKey = "canva-" + tag })).JsonAsync();
        await (await admin.PutAsJsonAsync("api/admin/oauth-settings", new { googleClientId = "g-id", googleClientSecret = "g-secret" })).JsonAsync();
        var read = await (await admin.GetAsync("api/admin/oauth-settings")).JsonAsync();
        var publicRead = await (await app.CreateClient().GetAsync("api/Public/get-setting")).JsonAsync();

        Assert.Equal("canva-" + tag, read.GetProperty("canvaKey").GetString());
        Assert.Equal("g-secret", read.GetProperty("googleClientSecret").GetString());
        // A field this test never sends still has a stored value, asserted to start with fixed
        // text containing a {{1}} placeholder.
        Assert.StartsWith("Hi {{1}}!", read.GetProperty("twilioShippmentTemplate").GetString());
        Assert.Equal("g-id", publicRead.GetProperty("googleClientId").GetString());
        // The public view carries googleClientId but has no googleClientSecret property at all.
        Assert.False(publicRead.TryGetProperty("googleClientSecret", out _));

        var report = await (await admin.GetAsync("api/admin/oauth-settings/report-mails-settings")).JsonAsync();
        var list = report.GetProperty("adminEmailList").EnumerateArray().Select(e => e.GetString()).ToList();
        // Sends the existing list plus one new address, so the recipients already stored are kept.
        await (await admin.PatchAsJsonAsync("api/admin/oauth-settings/report-mails-settings",
            new { weeklyReports = false, adminEmailList = list.Append($"r.{tag}@shop.example") })).JsonAsync();
        var after = await (await admin.GetAsync("api/admin/oauth-settings/report-mails-settings")).JsonAsync();

        Assert.False(after.GetProperty("weeklyReports").GetBoolean());
        Assert.Contains($"r.{tag}@shop.example", after.GetProperty("adminEmailList").EnumerateArray().Select(e => e.GetString()));
        // Patches back the report settings read at the start, so weeklyReports and the email list
        // return to their earlier values.
        await (await admin.PatchAsJsonAsync("api/admin/oauth-settings/report-mails-settings", report)).JsonAsync();
    }
}
