// Stand-in web app for the outside servers the program calls over HTTP, run on this machine in
// their place: the Google, Facebook, LinkedIn and Instagram sign-in endpoints, the Thawani hosted
// checkout, the fal.ai image endpoints and the CalviNopress shipping API. Each answers in the shape
// the program reads, from the request it is given; nothing is forwarded anywhere.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();

// ---- OAuth providers ------------------------------------------------------------------------
// A code "code-<login>" is accepted (the login being letters, digits, '.', '_' or '-'); any other
// code is refused. The token carries the login, and the profile is derived from it:
// <login>@example.com, named after the login.
static string? LoginFromCode(string? code) =>
    code != null && code.StartsWith("code-") && code.Length > 5 && code[5..].All(c => char.IsLetterOrDigit(c) || c is '.' or '_' or '-')
        ? code[5..] : null;

async Task<IResult> ExchangeCode(HttpRequest request, string provider)
{
    var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
    string? Param(string name) => form?[name].FirstOrDefault() ?? request.Query[name].FirstOrDefault();
    var login = LoginFromCode(Param("code"));
    if (string.IsNullOrEmpty(Param("client_id")) || string.IsNullOrEmpty(Param("client_secret")))
        return Results.Json(new { error = "invalid_client" }, statusCode: 401);
    if (login == null)
        return Results.Json(new { error = "invalid_grant", error_description = "Unknown authorization code." }, statusCode: 400);
    var token = $"token-{provider}-{login}";
    // user_id comes from string.GetHashCode, which .NET randomizes per process, so the same login
    // gets a different id after a restart. Instagram keeps a user's id fixed.
    return provider == "instagram"
        ? Results.Json(new { access_token = token, user_id = Math.Abs(login.GetHashCode() % 100000) })
        : Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
}

IResult Profile(HttpRequest request, string provider)
{
    var token = request.Headers.Authorization.FirstOrDefault()?.Replace("Bearer ", "") ?? request.Query["access_token"].FirstOrDefault();
    var prefix = $"token-{provider}-";
    if (token == null || !token.StartsWith(prefix))
        return Results.Json(new { error = "invalid_token" }, statusCode: 401);
    var login = token[prefix.Length..];
    var id = $"{provider}-{login}";
    var email = $"{login}@example.com";
    var name = char.ToUpper(login[0]) + login[1..];
    return provider switch
    {
        "linkedin" => Results.Json(new { sub = id, email, name }),
        "instagram" => Results.Json(new { id, username = login }),
        _ => Results.Json(new { id, email, name })
    };
}

app.MapPost("/google/token", (HttpRequest r) => ExchangeCode(r, "google"));
app.MapGet("/google/userinfo", (HttpRequest r) => Profile(r, "google"));
app.MapGet("/facebook/oauth/access_token", (HttpRequest r) => ExchangeCode(r, "facebook"));
app.MapGet("/facebook/me", (HttpRequest r) => Profile(r, "facebook"));
app.MapPost("/linkedin/accessToken", (HttpRequest r) => ExchangeCode(r, "linkedin"));
app.MapGet("/linkedin/userinfo", (HttpRequest r) => Profile(r, "linkedin"));
app.MapPost("/instagram/access_token", (HttpRequest r) => ExchangeCode(r, "instagram"));
app.MapGet("/instagram/me", (HttpRequest r) => Profile(r, "instagram"));

// ---- Thawani checkout -----------------------------------------------------------------------
// Sessions live in memory and stay unpaid; only the test hook below marks one paid.
var sessions = new ConcurrentDictionary<string, JsonObject>();

app.MapPost("/thawani/api/v1/checkout/session", async (HttpRequest request) =>
{
    if (string.IsNullOrEmpty(request.Headers["thawani-api-key"]))
        return Results.Json(new { success = false, code = 4001, description = "Missing API key." }, statusCode: 401);
    var body = await request.ReadFromJsonAsync<JsonObject>();
    var products = body?["products"] as JsonArray;
    if (products == null || products.Count == 0 || string.IsNullOrEmpty((string?)body!["client_reference_id"]))
        return Results.Json(new { success = false, code = 4002, description = "client_reference_id and products are required." }, statusCode: 400);
    var total = products.Sum(p => (long?)p?["unit_amount"] * ((long?)p?["quantity"] ?? 1) ?? 0);
    var session = new JsonObject
    {
        ["session_id"] = $"checkout_{Guid.NewGuid():N}",
        ["client_reference_id"] = (string?)body["client_reference_id"],
        ["payment_status"] = "unpaid",
        ["total_amount"] = total,
        ["success_url"] = (string?)body["success_url"],
        ["cancel_url"] = (string?)body["cancel_url"]
    };
    sessions[(string)session["session_id"]!] = session;
    return Results.Json(new { success = true, code = 2004, description = "Session generated successfully", data = session });
});

app.MapGet("/thawani/api/v1/checkout/session/{id}", (string id, HttpRequest request) =>
    string.IsNullOrEmpty(request.Headers["thawani-api-key"])
        ? Results.Json(new { success = false, code = 4001, description = "Missing API key." }, statusCode: 401)
        : sessions.TryGetValue(id, out var session)
            ? Results.Json(new { success = true, code = 2000, description = "Session retrieved", data = session })
            : Results.Json(new { success = false, code = 4040, description = "Session not found." }, statusCode: 404));

// Test hook: the customer completing the hosted payment page.
app.MapPost("/thawani/test/sessions/{id}/pay", (string id) =>
{
    if (!sessions.TryGetValue(id, out var session)) return Results.NotFound();
    session["payment_status"] = "paid";
    return Results.Ok();
});

// ---- fal.ai ---------------------------------------------------------------------------------
// Answers with the URL of a PNG image it makes, sized from image_size.
IResult FalImage(JsonObject? body, HttpRequest request, bool edit)
{
    if (!(request.Headers.Authorization.FirstOrDefault()?.StartsWith("Key ") ?? false))
        return Results.Json(new { detail = "Missing authorization key." }, statusCode: 401);
    var prompt = (string?)body?["prompt"];
    if (string.IsNullOrWhiteSpace(prompt) || (edit && string.IsNullOrEmpty((string?)body!["image_url"])))
        return Results.Json(new { detail = edit ? "prompt and image_url are required." : "prompt is required." }, statusCode: 422);
    var (width, height) = ((string?)body!["image_size"]) switch
    {
        "landscape_16_9" => (1024, 576),
        "portrait_16_9" => (576, 1024),
        "landscape_4_3" => (1024, 768),
        "portrait_4_3" => (768, 1024),
        _ => (512, 512)
    };
    // The URL carries only the size, and the PNG served for it is a gradient (red rising from left
    // to right, green from top to bottom, blue fixed at 128). The prompt never shapes the picture,
    // whereas fal.ai generates the image from it.
    var url = $"{request.Scheme}://{request.Host}/fal/images/{width}x{height}.png";
    return Results.Json(new
    {
        images = new[] { new { url, width, height, content_type = "image/png" } },
        timings = new { inference = 0.1 },
        seed = Random.Shared.Next(),
        has_nsfw_concepts = new[] { false },
        prompt
    });
}

app.MapPost("/fal/fal-ai/flux/schnell", (JsonObject? body, HttpRequest r) => FalImage(body, r, false));
app.MapPost("/fal/fal-ai/flux/schnell/image-to-image", (JsonObject? body, HttpRequest r) => FalImage(body, r, true));
app.MapGet("/fal/images/{width:int}x{height:int}.png", (int width, int height) =>
    width is > 0 and <= 4096 && height is > 0 and <= 4096 ? Results.File(Png(width, height), "image/png") : Results.BadRequest());

// ---- CalviNopress shipping ------------------------------------------------------------------
var awbCounter = 0;

app.MapPost("/calvinopress/login", (JsonObject body) =>
    string.IsNullOrEmpty((string?)body["username"]) || string.IsNullOrEmpty((string?)body["password"])
        ? Results.Json(new { status = false, message = "Invalid credentials" }, statusCode: 401)
        : Results.Json(new { status = true, message = "Login successful", data = new { token = $"cn-{body["username"]}" } }));

app.MapPost("/calvinopress/v2/orders", (JsonObject body, HttpRequest request) =>
{
    if (!(request.Headers.Authorization.FirstOrDefault()?.StartsWith("Bearer cn-") ?? false))
        return Results.Json(new { status = false, message = "Unauthorized" }, statusCode: 401);
    if (body["PackageDetails"] is not JsonArray { Count: > 0 } || body["consigneeOrderDetails"] == null)
        return Results.Json(new { status = false, message = "PackageDetails and consigneeOrderDetails are required." }, statusCode: 422);
    var awb = $"CN{Interlocked.Increment(ref awbCounter):D8}";
    return Results.Json(new { status = true, message = "Order created", data = new { order_awb_number = awb, shippingRef = (string?)body["shippingRef"] } });
});

app.MapGet("/calvinopress/me", (HttpRequest request) =>
{
    var token = request.Headers.Authorization.FirstOrDefault()?.Replace("Bearer ", "");
    return token == null || !token.StartsWith("cn-")
        ? Results.Json(new { status = false, message = "Unauthorized" }, statusCode: 401)
        : Results.Json(new { status = true, data = new { username = token[3..], company = "Print shop" } });
});

app.Run();

// A solid-colour RGB PNG of the given size.
static byte[] Png(int width, int height)
{
    var raw = new byte[height * (width * 3 + 1)];
    for (var y = 0; y < height; y++)
        for (var x = 0; x < width; x++)
        {
            var i = y * (width * 3 + 1) + 1 + x * 3;
            (raw[i], raw[i + 1], raw[i + 2]) = ((byte)(x * 255 / width), (byte)(y * 255 / height), 128);
        }
    using var data = new MemoryStream();
    using (var zlib = new ZLibStream(data, CompressionLevel.Fastest)) zlib.Write(raw);
    using var png = new MemoryStream();
    png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
    void Chunk(string type, byte[] content)
    {
        var bytes = System.Text.Encoding.ASCII.GetBytes(type).Concat(content).ToArray();
        png.Write(BigEndian((uint)content.Length));
        png.Write(bytes);
        png.Write(BigEndian(Crc32(bytes)));
    }
    Chunk("IHDR", [.. BigEndian((uint)width), .. BigEndian((uint)height), 8, 2, 0, 0, 0]);
    Chunk("IDAT", data.ToArray());
    Chunk("IEND", []);
    return png.ToArray();
}

static byte[] BigEndian(uint value) => [(byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value];

static uint Crc32(byte[] bytes)
{
    var crc = 0xFFFFFFFFu;
    foreach (var b in bytes)
    {
        crc ^= b;
        for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
    }
    return ~crc;
}
