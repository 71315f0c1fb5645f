/*
 * Calls an external shipping API whose base address comes from the CalviNopress:BaseUrl setting,
 * and records the results on orders in the database. LoginAsync and GetMivifenProfileAsync pass
 * the caller's credentials or token through and return the raw response text.
 * ProcessMivifenShipmentAsync loads an order with its user, address, items and product names. It
 * stamps a shipping reference, a batch id and per-item package codes, then posts a shipment built
 * from the requested packages. The tracking number and SHIPPED status are saved only when that
 * call succeeds. Phone numbers for both parties go through FormatMivifenPhone into +968 form.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Linq;
using zenneDex.Requests;
using zenneDex.Data;
using Microsoft.EntityFrameworkCore;
using zenneDex.Enums;

namespace zenneDex.Services
{
    public class CalviNopressService
    {
        private readonly HttpClient _http;
        private readonly DataContext _context;

        private readonly string BaseUrl;

        public CalviNopressService(HttpClient http, DataContext context, IConfiguration configuration)
        {
            _http = http;
            _context = context;
            // The null-forgiving operator only quiets the compiler. A missing setting leaves
            // BaseUrl null, which produces URLs such as "/login" with no host.
            BaseUrl = configuration["CalviNopress:BaseUrl"]!;
        }

        public async Task<string> LoginAsync(string username, string password)
        {
            var loginPayload = new { username, password };
            var response = await _http.PostAsJsonAsync($"{BaseUrl}/login", loginPayload);
            // The status code is not checked, so an error body is returned the same way as a
            // success.
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> ProcessMivifenShipmentAsync(CreateMivifenShipmentRequest req, string mivifenLoginToken, string? batchId = null)
        {
  var order = await _context.Orders
    .Include(o => o.User)
    .Include(o => o.UserAddress)
    .Include(o => o.OrderItems).ThenInclude(oi => oi.SellableProduct).ThenInclude(p => p.Names)
    .Include(o => o.OrderItems).ThenInclude(oi => oi.CustomizableProduct).ThenInclude(p => p.Names)
    .FirstOrDefaultAsync(o => o.Id == req.OrderId);

       // The consignee block needs both the order and its address, so either one missing aborts
       // the shipment.
       if (order == null || order.UserAddress == null)
                throw new Exception("Order or Shipping Address not found.");

            // 1. Generate Tracking References
            int referenceCount = await _context.Orders.CountAsync(o => o.BatchId != null);
            // Counts every order that already has a BatchId and adds one, so 41 such orders give
            // PRINT_SHIPP_42. This order's new BatchId is not saved yet, so the order is counted
            // only if it already had a BatchId.
            var shippingRef = $"PRINT_SHIPP_{referenceCount + 1}";

            order.ShippingRef = shippingRef;
            // Without a batchId, the batch is named from the UTC time to the minute, so calls
            // within the same minute share a batch.
            order.BatchId = batchId ?? $"BATCH_{DateTime.UtcNow:yyyyMMdd_HHmm}";

            var packageDetails = new List<object>();
            var performaInvoice = new List<object>();

            // 2. Map Packages -> Store Single AWB
            foreach (var pkgInput in req.Packages)
            {
                var item = order.OrderItems.FirstOrDefault(oi => oi.Id == pkgInput.OrderItemId);
                // A package that names an item not in this order is skipped without error.
                if (item == null) continue;

                // Takes the first 8 characters of a new GUID in upper case, giving for example
                // PKG-1A2B3C4D. If two packages name the same item, both are sent but the item
                // keeps only the last code.
                var generatedAwb = "PKG-" + Guid.NewGuid().ToString().Substring(0, 8).ToUpper();
                item.PackageAwb = generatedAwb;
                
                 // A sellable product's Names win whenever that product is present, even if the
                 // list is empty. The customizable product's names are used only when there is no
                 // sellable product.
                 var names = item.SellableProduct?.Names ?? item.CustomizableProduct?.Names;
// Prefer the English name, then the Arabic one
var resolvedName = names?.FirstOrDefault(n => n.LanguageTag == "en")?.Value
                   ?? names?.FirstOrDefault(n => n.LanguageTag == "ar")?.Value
                   ?? "Printed Product";

                packageDetails.Add(new
                {
                    barCode = generatedAwb,
                    weight = pkgInput.Weight,
                    width = pkgInput.Width,
                    length = pkgInput.Length,
                    height = pkgInput.Height
                });

                performaInvoice.Add(new
                {
                    hs_code = "4901", 
                    product_description = resolvedName,
                    qty = item.Quantity,
                    unit_price = item.UnitPrice,
                    item_reference = $"ITM-{item.Id}",
                    product_type = "Product",
                    unit_of_measurment = "BOX"
                });
            }

            // Reached when no package matched an item. Changes already made to the tracked order
            // and items are not saved by this method.
            if (!packageDetails.Any()) throw new Exception("PackageDetails is required.");

            var payload = new
            {
                shippingRef = shippingRef,
                orderReference = $"Order No: {order.Id}",
                productDescription = "Others",
                productType = 0,
                paymentMode = "COD",
                orderItemPrice = order.TotalAmount,
                service_type = "EXPRESS",
                delivery_schedule_time = "ALL_DAY",
                custom_pickup_type = "PICKUP",
                scheduleDelivery = "NEXTDAY",
                shippingDate = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-dd"),
                amount_to_be_paid = order.TotalAmount,
                cashonDelivery = new { isDelivery = true, checkGoods = new { } },
                consigneeOrderDetails = new
                {
                    consigneeName = !string.IsNullOrWhiteSpace(order.User.Name) ? order.User.Name : "Customer",
                    consigneMobile = FormatMivifenPhone(order.User.PhoneNumber), 
                    consigneeMobileOther = "",
                    consigneeEmail = !string.IsNullOrWhiteSpace(order.User.Email) ? order.User.Email : "customer@printshop.example",
                    consigneeAddress = !string.IsNullOrWhiteSpace(order.UserAddress.AddressLine1) ? order.UserAddress.AddressLine1 : "Oman Address",
                    subZone = !string.IsNullOrWhiteSpace(order.UserAddress.Area) ? order.UserAddress.Area : "Muscat",
                    city = !string.IsNullOrWhiteSpace(order.UserAddress.City) ? order.UserAddress.City : "Muscat",
                    state = !string.IsNullOrWhiteSpace(order.UserAddress.Region) ? order.UserAddress.Region : "Muscat",
                    country = "Oman",
                    zipCode = !string.IsNullOrWhiteSpace(order.UserAddress.ZipCode) ? order.UserAddress.ZipCode : "100",
                    latitude = "23.588", 
                    longitude = "58.284",
                    geoAddress = ""
                },
                consignerDetails = new
                {
                    differentCosigner = true,
                    consignorName = req.ShipperContactName,
                    consignorCompany = req.ShipperCompanyName,
                    consignorAddress = req.ShipperAddress,
                consignorCity = !string.IsNullOrWhiteSpace(req.ShipperCity) ? req.ShipperCity : "Muscat",
                consignorCountry = "Oman",
                consignorState = "Muscat",
                consignorInternationalCountry = "Oman",
                consignorMobile = FormatMivifenPhone(req.ShipperMobile),
                    consignorEmail = req.ShipperEmail,
                    consignorzipCode = !string.IsNullOrWhiteSpace(req.ZipCode) ? req.ZipCode : "100",
                    consignorLatitude = "23.581",
                    consignorLongitude = "58.257"
                },
                PackageDetails = packageDetails,
                performaInvoice = performaInvoice
            };

            var requestMessage = new HttpRequestMessage(HttpMethod.Post, $"{BaseUrl}/v2/orders");
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", mivifenLoginToken);
            
            // A null naming policy keeps each property name exactly as written, so the mix of
            // camelCase, snake_case and the capitalised PackageDetails goes out unchanged.
            var jsonPayload = JsonSerializer.Serialize(payload, new JsonSerializerOptions { PropertyNamingPolicy = null, WriteIndented = true });
            requestMessage.Content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

            var response = await _http.SendAsync(requestMessage);
            var resultString = await response.Content.ReadAsStringAsync();

            // Store the AWB number and mark the order as shipped on success
            if (response.IsSuccessStatusCode)
            {
                // A body that is not JSON makes Parse throw even after a success status. A status
                // that is not a success skips all saving and just returns the body.
                using (JsonDocument doc = JsonDocument.Parse(resultString))
                {
                    if (doc.RootElement.TryGetProperty("data", out var dataElement)
                        && dataElement.TryGetProperty("order_awb_number", out var awbProp))
                    {
                        order.TrackingNumber = awbProp.GetString();
                    }

                    // Marks the order shipped and saves every tracked change, including the
                    // shipping reference, batch id and package codes. This happens even when the
                    // response holds no AWB number.
                    order.Status = OrderStatus.SHIPPED;
                    await _context.SaveChangesAsync();
                }
            }

            return resultString;
        }

        public async Task<string> GetMivifenProfileAsync(string token)
        {
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"{BaseUrl}/me");
            requestMessage.Headers.Add("accept", "application/json");
            // The token is sent as the whole Authorization value, without the Bearer scheme that
            // the shipment call adds.
            requestMessage.Headers.Add("Authorization", token);

            var response = await _http.SendAsync(requestMessage);
            return await response.Content.ReadAsStringAsync();
        }

        private string FormatMivifenPhone(string phone)
        {
            if (string.IsNullOrWhiteSpace(phone)) return "+96890000000";
            // The rules below run in order on the digits only. "00968 9123 4567" and "+968 9123
            // 4567" both give +96891234567, and "9123 4567" gets the prefix added. The 968 rule
            // runs before the length check, so an 8-digit number that begins with 968 loses those
            // three digits.
            var digits = new string(phone.Where(char.IsDigit).ToArray());
            if (digits.StartsWith("00968")) return "+968" + digits.Substring(5);
            if (digits.StartsWith("968")) return "+968" + digits.Substring(3);
            if (digits.Length == 8) return "+968" + digits;
            // Any other length keeps the last 8 digits, so "0 9123 4567" becomes +96891234567.
            // Numbers with fewer than 8 digits are kept whole.
            return "+968" + new string(digits.TakeLast(8).ToArray()); // fallback
        }
    }
}
