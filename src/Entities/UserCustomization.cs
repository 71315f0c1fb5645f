/*
 * Entities that record a user's progress through a customizable product. A UserCustomization has
 * ordered steps, and each step holds the values entered for its form fields plus at most one
 * mockup. Table and column names are set in snake_case by attributes. Timestamps default to the
 * UTC time at construction, so a new object carries them before it is saved. Step and field names
 * are stored as plain strings next to the ids of the step and form element they refer to.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using zenneDex.Enums;

namespace zenneDex.Entities
{
    /// <summary>
    /// Status starts as InProgress, and Product is the navigation for ProductId.
    /// </summary>
    [Table("user_customizations")]
    public class UserCustomization
    {
        [Column("id")]
        public Guid Id { get; set; }

        [Column("user_id")]
        public long UserId { get; set; }

        [Column("product_id")]
        public long ProductId { get; set; }

        public CustomizableProduct? Product { get; set; }

        [Column("progress_id")]
        public string? ProgressId { get; set; }

        [Column("status")]
        public CustomizationStatusEnum Status { get; set; } = CustomizationStatusEnum.InProgress;

        [Column("started_at")]
        public DateTime StartedAt { get; set; } = DateTime.UtcNow;

        [Column("completed_at")]
        public DateTime? CompletedAt { get; set; }

        [Column("total_price")]
        public decimal TotalPrice { get; set; }

        [Column("order_id")]
        public long? OrderId { get; set; }

        [Column("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        [Column("updated_at")]
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Starts empty, never null, so steps can be added without a null check.
        /// </summary>
        public List<UserCustomizationStep> Steps { get; set; } = new();
    }

    [Table("user_customization_steps")]
    public class UserCustomizationStep
    {
        [Column("id")]
        public Guid Id { get; set; }

        [Column("user_customization_id")]
        public Guid UserCustomizationId { get; set; }

        /// <summary>
        /// Left out of JSON, so serializing a customization with its steps does not loop back to
        /// the parent.
        /// </summary>
        [JsonIgnore]
        public UserCustomization? UserCustomization { get; set; }

        [Column("step_id")]
        public long StepId { get; set; }

        [Column("step_order")]
        public int StepOrder { get; set; }

        [Column("step_name")]
        public string StepName { get; set; } = string.Empty;

        [Column("is_completed")]
        public bool IsCompleted { get; set; }

        [Column("completed_at")]
        public DateTime? CompletedAt { get; set; }

        public List<UserCustomizationFieldValue> FieldValues { get; set; } = new();

        /// <summary>
        /// At most one mockup per step, linked through UserMockup.UserCustomizationStepId.
        /// </summary>
        public UserMockup? UserMockup { get; set; }

        [Column("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        [Column("updated_at")]
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    }

    [Table("user_customization_field_values")]
    public class UserCustomizationFieldValue
    {
        [Column("id")]
        public Guid Id { get; set; }

        [Column("user_customization_step_id")]
        public Guid UserCustomizationStepId { get; set; }

        [Column("form_element_id")]
        public long FormElementId { get; set; }

        [Column("field_name")]
        public string FieldName { get; set; } = string.Empty;

        [Column("field_label")]
        public string FieldLabel { get; set; } = string.Empty;

        /// <summary>
        /// Stored as the enum; the DTO shows it as a string.
        /// </summary>
        [Column("input_type")]
        public InputTypeEnum InputType { get; set; }

        /// <summary>
        /// Values of every input type are kept as text.
        /// </summary>
        [Column("field_value")]
        public string FieldValue { get; set; } = string.Empty;

        [Column("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        [Column("updated_at")]
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    }

    [Table("user_mockups")]
    public class UserMockup
    {
        [Column("id")]
        public Guid Id { get; set; }

        [Column("user_customization_step_id")]
        public Guid UserCustomizationStepId { get; set; }

        [Column("print_width")]
        public double? PrintWidth { get; set; }

        [Column("print_height")]
        public double? PrintHeight { get; set; }

        [Column("file_id")]
        public long? FileId { get; set; }

        /// <summary>
        /// File and Thumbnail both point at FileModel; DataContext wires the Thumbnail key.
        /// </summary>
        public FileModel? File { get; set; }

        [Column("thumbnail_file_id")]
        public long? ThumbnailFileId { get; set; }

        public FileModel? Thumbnail { get; set; }

        /// <summary>
        /// Maps to the column timestmp, and the attribute must match that exact name in the
        /// database.
        /// </summary>
        [Column("timestmp")]
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    }
}
