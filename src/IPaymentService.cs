/*
 * Declares asynchronous payment operations keyed by long order and payment ids: add a payment to
 * an order with amount, discount and currency, change or read its status, delete it, and list
 * payments. It can also start a hosted checkout for an order, which returns a string, and check
 * and update a payment from a session id.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using zenneDex.Entities;

public interface IPaymentService
{
    Task<PaymentModel> AddPaymentToOrder(long orderId, decimal amount, decimal discount, string currency);
    Task<PaymentModel> UpdatePaymentStatus(long paymentId, PaymentStatus status);
    Task<bool> DeletePayment(long paymentId);
    Task<PaymentModel> GetPaymentById(long paymentId);
    Task<List<PaymentModel>> GetAllPayments();
    Task<List<PaymentModel>> GetPaymentsByOrderId(long orderId);
    Task<PaymentModel> UpdateStatus(long paymentId, PaymentStatus newStatus);
    Task<string> PayOrderWithThawani(long orderId, decimal unitAmount, string successUrl, string cancelUrl);
    Task<bool> CheckAndUpdatePaymentStatus(string sessionId);
}
