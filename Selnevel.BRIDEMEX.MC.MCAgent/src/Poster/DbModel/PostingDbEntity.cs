/*
 * Describes the posting rows stored in SYS_Postings and a lighter digest of them. A new
 * PostingEntity gets its own Guid key, a separate Guid string as PostingId, the current UTC time
 * and a JSON media type. Url, Category and Node have no default and are required, and Body and
 * Path may stay null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.MCAgent.Poster.DbModel
{
    [Table("SYS_Postings")]
    public class PostingEntity
    {
        [Key]
        public Guid Id { get; set; } = Guid.NewGuid();

        [Required]
        public string PostingId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Required has no effect on an int, so an unset SeqNo is stored as 0.
        /// </summary>
        [Required]
        public int SeqNo { get; set; }

        [Required]
        public DateTime PostedAt { get; set; } = DateTime.UtcNow;

        [Required]
        public string Url { get; set; }

        [Required]
        public string Category { get; set; }

        [Required]
        public string Node { get; set; }

        [Required]
        public string MediaType { get; set; } = "application/json";

        public string Body { get; set; }

        public string Path { get; set; }
    }

    /// <summary>
    /// Carries the identifying and ordering fields of a posting without Url, MediaType, Body or
    /// Path. NowPosting has no counterpart in PostingEntity, so whoever builds the digest must set
    /// it.
    /// </summary>
    public class PostingDigest
    {
        public Guid Id { get; set; }
        public string PostingId { get; set; }
        public int SeqNo { get; set; }
        public DateTime PostedAt { get; set; }
        public string Category { get; set; }
        public string Node { get; set; }
        public bool NowPosting { get; set; }
    }
}
