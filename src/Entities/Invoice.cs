/*
 * Invoice for one user and one order, with total, discount, tax, status, refund date and the order
 * items it bills. Two unmapped read-only properties expose the user's id and name from the loaded
 * User when present.
 */
using zenneDex.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace zenneDex.Entities
{
    [Table("invoices")]
    public class Invoice
    {
        [Key]
        [Column("id")]
        public long Id { get; set; }


        [Column("user_id")]
        public long UserId { get; set; }
        /// <summary>
        /// Non-nullable without an initialiser, so it is null until the user is loaded or assigned.
        /// </summary>
        [JsonIgnore]
        [ForeignKey("UserId")]
        public User User { get; set; }

        [Column("order_id")]
        public long OrderId { get; set; }
        [JsonIgnore]
        [ForeignKey("OrderId")]
        public Order? Order { get; set; }

        [NotMapped]
        public long UserIdentifier 
            {
            // Uses the loaded user's Id, else the stored UserId; with User not loaded and UserId
            // 42, this returns 42.
            get => this.User?.Id ?? UserId;
            }

        [NotMapped]
        public string? UserName
        {
            // Null when User is not loaded, since there is no stored fallback for the name.
            get => this.User?.Username ;
        }

        [Column("total_amount")]
        public decimal TotalAmount { get; set; }

        [Column("invoice_date")]
        public DateTime InvoiceDate { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Held as double, while the amounts are decimal.
        /// </summary>
        [Column("discount_percentage")]
        public double DiscountPercentage { get; set; }

        /// <summary>
        /// New invoices start as SUBMITTED.
        /// </summary>
        [Column("status")]
        public InvoiceStatus Status { get; set; } = InvoiceStatus.SUBMITTED;

        [Column("refund_date")]
        public DateTime? RefundDate { get; set; }

        [Column("discount_amount")]
        public decimal DiscountAmount { get; set; }

        [Column("tax_amount")]
        public decimal TaxAmount { get; set; }

        /// <summary>
        /// Reuses OrderItem for invoice lines rather than a separate item type.
        /// </summary>
        public ICollection<OrderItem> InvoiceItems { get; set; } = new List<OrderItem>();

        [Column("timestmp")]
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    }

    
}
