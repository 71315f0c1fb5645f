/*
 * Records payments against orders in the database and runs a hosted checkout through
 * ThawaniServices. The plain methods load payments by key, change them and save through the shared
 * DataContext. The checkout takes two calls. PayOrderWithThawani opens a session, stores the
 * session id on the order, adds a Submitted payment and returns a redirect URL. Later,
 * CheckAndUpdatePaymentStatus fetches that session and, when it reports paid, marks the order PAID
 * and its newest payment Paid. The order id travels between the two calls as the session's client
 * reference.
 */
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Enums;
using Microsoft.EntityFrameworkCore;
using zenneDex.Responses;

namespace zenneDex.Services
{
    public class PaymentService : IPaymentService
    {
        private readonly DataContext _context;
        private readonly ThawaniServices _thawani;


        public PaymentService(DataContext context, ThawaniServices thawani)
        {
            _context = context;
            _thawani = thawani;
        }

        /// <summary>
        /// Loads the order first, so an unknown id fails with a readable message before anything is
        /// added. Each new payment starts as Submitted with a UTC timestamp.
        /// </summary>
        public async Task<PaymentModel> AddPaymentToOrder(long orderId, decimal amount,decimal discount,string currency)
        {
            var order = await _context.Orders
                .FirstOrDefaultAsync(o => o.Id == orderId);
    
            if (order == null)
                throw new Exception($"Order #{orderId} does not exist in the database. Check if the ID is correct.");

            var payment = new PaymentModel
            {
                Order = order,           // Link navigation property
                OrderId = order.Id,      // Set the foreign key
                Amount = amount,
                Discount = discount,
                Currency = currency,
                Status = PaymentStatus.Submitted,
                CreatedAt = DateTime.UtcNow
            };

            _context.Payments.Add(payment);
    
            // A DbUpdateException from the save is rethrown as a plain Exception that carries only
            // the inner provider message. Callers see the database's reason instead of the EF
            // wrapper.
            try 
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateException ex)
            {
                // This catches Psql errors like Foreign Key violations (Error 23503)
                throw new Exception("Database rejected the payment: " + ex.InnerException?.Message);
            }

            return payment;
        }

        /// <summary>
        /// Returns null when no payment has that key; otherwise it sets the status and saves.
        /// FindAsync can return an entity the context already tracks without querying again.
        /// </summary>
        public async Task<PaymentModel?> UpdatePaymentStatus(long paymentId, PaymentStatus status)
        {
            var payment = await _context.Payments.FindAsync(paymentId);
            if (payment == null) return null;

            payment.Status = status;
            await _context.SaveChangesAsync();
            return payment;
        }

        /// <summary>
        /// Returns false for an unknown id and true once the row is removed and saved.
        /// </summary>
        public async Task<bool> DeletePayment(long paymentId)
        {
            var payment = await _context.Payments.FindAsync(paymentId);
            if (payment == null) return false;

            _context.Payments.Remove(payment);
            await _context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Includes the order so callers can read it; the other getters leave Order unloaded.
        /// </summary>
        public async Task<PaymentModel?> GetPaymentById(long paymentId)
        {
            return await _context.Payments
                .Include(p => p.Order)
                .FirstOrDefaultAsync(p => p.Id == paymentId);
        }

        public async Task<List<PaymentModel>> GetAllPayments()
        {
            return await _context.Payments.ToListAsync();
        }

        public async Task<List<PaymentModel>> GetPaymentsByOrderId(long orderId)
        {
            return await _context.Payments
                .Where(p => p.OrderId == orderId)
                .ToListAsync();
        }

        /// <summary>
        /// Behaves like UpdatePaymentStatus: it returns null for an unknown id, and otherwise sets
        /// the status and saves.
        /// </summary>
        public async Task<PaymentModel?> UpdateStatus(long paymentId, PaymentStatus newStatus)
        {
            var payment = await _context.Payments.FindAsync(paymentId);
            if (payment == null)
            {
                return null;
            }

            payment.Status = newStatus;
            await _context.SaveChangesAsync();

            return payment;
        }


        public async Task<string> PayOrderWithThawani(long orderId, decimal unitAmount, string successUrl, string cancelUrl)
        {
            // The amount sent and recorded comes from the order's TotalAmount.
            var order = await _context.Orders.FirstOrDefaultAsync(o => o.Id == orderId);
            if (order == null) throw new Exception("Order not found");

            // unit_amount is the order total times 1000, rounded and then cast to int; a total of
            // 12.345 becomes 12345.
            var payload = new
            {
                client_reference_id = order.Id.ToString(), // Reference for webhook
                mode = "payment",
                products = new[]
                {
                    new { name = $"Order Payment {order.Id}", quantity = 1, unit_amount = (int)Math.Round(order.TotalAmount * 1000) }
                },
                success_url = successUrl,
                cancel_url = cancelUrl
            };

            // Get sessionId from InitiatePayment
            var sessionId = await _thawani.InitiatePayment(payload);

            // Save session_id into order
            order.ThawaniSessionId = sessionId;

            // Record the payment
            var payment = new PaymentModel
            {
                OrderId = order.Id,
                Amount = order.TotalAmount,
                Status = PaymentStatus.Submitted, // initial state
                CreatedAt = DateTime.UtcNow,
                Currency = "OMR"
            };
            // The session id on the order and the new payment are saved together by one
            // SaveChangesAsync after the session call. If InitiatePayment throws, nothing is
            // saved.
            _context.Payments.Add(payment);

            await _context.SaveChangesAsync();

            return await _thawani.BuildRedirectUrl(sessionId);
        }

        /// <summary>
        /// Returns true only when the session reports "paid", its client reference parses as a long
        /// and that order exists. Every other case returns false and changes nothing.
        /// </summary>
        public async Task<bool> CheckAndUpdatePaymentStatus(string sessionId)
        {

            var thawaniSession = await _thawani.GetSession(sessionId);
            // success response contains client_reference_id and status fields
            if (thawaniSession != null && thawaniSession.Data.PaymentStatus == "paid")
            {
                if (long.TryParse(thawaniSession.Data.ClientReferenceId, out long orderId))
                {
                    var order = await _context.Orders
                        .Include(o => o.Payments)
                        .FirstOrDefaultAsync(o => o.Id == orderId);

                    if (order != null)
                    {
                        order.Status = zenneDex.Enums.OrderStatus.PAID;
                        // Picks the newest payment by CreatedAt, and earlier payments keep their
                        // status. If the order has no payments, only the order becomes PAID.
                        var payment = order.Payments.OrderByDescending(p => p.CreatedAt).FirstOrDefault();
                        if (payment != null)
                        {
                            payment.Status = PaymentStatus.Paid;
                        }
                        // Calling again with the same paid session writes the same values again
                        // and still returns true.
                        await _context.SaveChangesAsync();
                        return true;
                    }
                }
            }
            return false;
        }

    }
}
