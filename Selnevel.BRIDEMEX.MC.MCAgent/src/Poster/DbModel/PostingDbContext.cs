/*
 * Entity Framework context on the DefaultConnection connection, exposing the SYS_Postings table.
 */
using System.Data.Entity;

namespace Selnevel.BRIDEMEX.MC.MCAgent.Poster.DbModel
{
    class PostingDbContext : DbContext
    {
        public PostingDbContext() : base("DefaultConnection")
        {}

        public DbSet<PostingEntity> SYS_Postings { get; set; }
    }
}
