using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
    /// <summary>
    ///     Class that represents an agent entity
    /// </summary>
    [Table("SYS_Agents")]
    public class AgentEntity
    {
        /// <summary>
        ///     Gets or sets the agent identifier.
        /// </summary>
        /// <value>The agent identifier.</value>
        [Key]
        public Guid AgentId { get; set; }

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [StringLength(200)]
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        [Required]
        public int State { get; set; }

        /// <summary>
        ///     Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        [Required]
        public int Status { get; set; }

        /// <summary>
        ///     Gets or sets the ip address.
        /// </summary>
        /// <value>The ip address.</value>
        [StringLength(50)]
        public string IPAddress { get; set; }

        /// <summary>
        ///     Gets or sets the ip v4 addresses.
        /// </summary>
        /// <value>The ip v4 addresses.</value>
        public string IPv4Addresses { get; set; }

        /// <summary>
        ///     Gets or sets the fqd ns.
        /// </summary>
        /// <value>The fqd ns.</value>
        public string FQDNs { get; set; }

        /// <summary>
        ///     Gets or sets the creation date.
        /// </summary>
        /// <value>The creation date.</value>
        [Required]
        public DateTime CreationDate { get; set; }

        /// <summary>
        ///     Gets or sets the versions.
        /// </summary>
        /// <value>The versions.</value>
        [StringLength(2000)]
        public string Versions { get; set; }

        /// <summary>
        ///     Gets or sets the diagnosis.
        /// </summary>
        /// <value>
        ///     The diagnosis.
        /// </value>
        [StringLength(2000)]
        public string Diagnosis { get; set; }

        /// <summary>
        ///     Gets or sets the k.
        /// </summary>
        /// <value>The k.</value>
        [Required]
        public byte[] K { get; set; }

        /// <summary>
        ///     Gets or sets the newK.
        /// </summary>
        /// <value>The NewK.</value>
        public byte[] NewK { get; set; }

        /// <summary>
        ///     Gets or sets the timezone.
        /// </summary>
        /// <value>The timezone.</value>
        [Required]
        [StringLength(50)]
        public string Timezone { get; set; }

        /// <summary>
        ///     Gets or sets the HTTPS listener port number.
        /// </summary>
        /// <value>The HTTPS listener port number.</value>
        public int HttpsPort { get; set; } = 443;

        /// <summary>
        ///     Gets or sets the HTTP listener port number that will be used for clear http calls.
        /// </summary>
        /// <value>The HTTP listener port number.</value>
        public int HttpPort { get; set; } = 10080;

        /// <summary>
        ///     Gets or sets the last modified.
        /// </summary>
        /// <value>The last modified.</value>
        [Required]
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Internal navigation property, so it is left out of the public model and loaded lazily by
        /// Entity Framework.
        /// </summary>
        virtual internal ICollection<DeviceDefaultCredentialsEntity> Credentials { get; set; }
    }
}
