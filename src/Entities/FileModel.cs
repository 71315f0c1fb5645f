/*
 * Uploaded file record in File_model with name, description, url, type, size and share flag. The
 * parameterless constructor only stamps the time, the other also fills the descriptive fields.
 */
using System.Text.Json.Serialization;

namespace zenneDex.Entities
{
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("File_model")]
    public class FileModel
    {
        [Column("id")]
        public long Id { get; set; }

        [Column("file_name")]
        public string? Name { get; set; }

        [Column("description")]
        public string? Description { get; set; }

        [Column("file_url")]
        public string? Url { get; set; }

        [Column("file_type")]
        public string? Type { get; set; }

        [Column("range")]
        public int? Range { get; set; }

        [Column("share")]
        public bool Share { get; set; }

        [Column("file_size")]
        public long? Size { get; set; }

        /// <summary>
        /// Kept out of JSON output, so clients do not see the upload time.
        /// </summary>
        [JsonIgnore]
        [Column("timestmp")]
        public DateTime Timestamp { get; set; }

        public FileModel()
        {
            Timestamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Leaves Id at 0, Description and Range null and Share false; the id is only known once
        /// the record is stored.
        /// </summary>
        public FileModel(string name, string url, string type, long size)
        {
            Name = name;
            Url = url;
            Type = type;
            Size = size;
            Timestamp = DateTime.UtcNow;
        }
    }
}
