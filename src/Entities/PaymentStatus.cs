/*
 * Payment states without explicit numbers, so they take 0 to 3 in declared order.
 */
using zenneDex.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenneDex.Entities
{
    public enum PaymentStatus
    {
        Submitted,
        Paid,
        Unpaid,
        CANCELLED
    }
}
