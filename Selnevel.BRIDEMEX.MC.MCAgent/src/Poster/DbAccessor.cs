using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.MCAgent.Poster.DbModel;

namespace Selnevel.BRIDEMEX.MC.MCAgent.Poster
{
    /// <summary>
    /// The stored postings (table SYS_Postings).
    /// </summary>
    class DbAccessor : DbDisposable<PostingDbContext>
    {
        public IEnumerable<PostingDigest> GetPostings()
        {
            return db.SYS_Postings.OrderBy(p => p.PostedAt).Select(p => new PostingDigest
            {
                Id = p.Id, PostingId = p.PostingId, SeqNo = p.SeqNo, PostedAt = p.PostedAt, Category = p.Category, Node = p.Node
            }).ToList();
        }

        public PostingEntity GetPosting(Guid i_id)
        {
            return db.SYS_Postings.Find(i_id);
        }

        public void AddPosting(PostingEntity i_post)
        {
            db.SYS_Postings.Add(i_post);
            db.SaveChanges();
        }

        public void DeletePosting(Guid i_id)
        {
            DeletePostings(new List<Guid> { i_id });
        }

        public void DeletePostings(ICollection<Guid> i_ids)
        {
            if (i_ids.Count == 0)
                return;
            var posts = db.SYS_Postings.Where(p => i_ids.Contains(p.Id)).ToList();
            db.SYS_Postings.RemoveRange(posts);
            db.SaveChanges();
        }
    }
}
