using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.MCAgent.Poster.DbModel;

namespace Selnevel.BRIDEMEX.MC.MCAgent.Poster
{
    /// <summary>
    /// In-memory order of the stored postings (oldest first). The caller locks around every call.
    /// </summary>
    internal class DigestQueue
    {
        private readonly List<PostingDigest> m_digests;

        // Categories whose newer postings replace the older waiting ones (the tasks register them when they load).
        private static readonly HashSet<string> s_verboseCategories = new HashSet<string>();

        public static void AddVerboseCategory(string i_category)
        {
            lock (s_verboseCategories)
                s_verboseCategories.Add(i_category);
        }

        public DigestQueue(IEnumerable<PostingDigest> i_digests)
        {
            m_digests = i_digests.OrderBy(d => d.PostedAt).ToList();
        }

        public int Count => m_digests.Count;

        /// <summary>
        /// A newer posting of the same category, node and sequence number makes the waiting older
        /// ones verbose: they are removed and returned.
        /// </summary>
        public ICollection<PostingDigest> EnqueueOrReplaceVerboseDigests(PostingDigest i_digest)
        {
            bool verbose;
            lock (s_verboseCategories)
                verbose = s_verboseCategories.Contains(i_digest.Category);
            var outdated = m_digests.Where(d => verbose && !d.NowPosting && d.Category == i_digest.Category && d.Node == i_digest.Node
                && d.SeqNo == i_digest.SeqNo && d.PostingId != i_digest.PostingId && d.PostedAt <= i_digest.PostedAt).ToList();
            m_digests.RemoveAll(outdated.Contains);
            m_digests.Add(i_digest);
            return outdated;
        }

        /// <summary>
        /// The oldest posting not being posted, now marked as being posted; null if none waits.
        /// </summary>
        public PostingDigest Dequeue()
        {
            var digest = m_digests.FirstOrDefault(d => !d.NowPosting);
            if (digest != null)
                digest.NowPosting = true;
            return digest;
        }

        /// <summary>
        /// The postings of this category and node wait again, behind the others.
        /// </summary>
        public void ReQueue(string i_category, string i_node)
        {
            var retried = m_digests.Where(d => d.NowPosting && d.Category == i_category && d.Node == i_node).ToList();
            m_digests.RemoveAll(retried.Contains);
            retried.ForEach(d => d.NowPosting = false);
            m_digests.AddRange(retried);
        }

        public void Remove(PostingDigest i_digest)
        {
            m_digests.RemoveAll(d => d.Id == i_digest.Id);
        }

        /// <summary>
        /// Removes and returns the waiting postings older than the given time.
        /// </summary>
        public IEnumerable<PostingDigest> Purge(DateTime i_before)
        {
            var purged = m_digests.Where(d => !d.NowPosting && d.PostedAt < i_before).ToList();
            m_digests.RemoveAll(purged.Contains);
            return purged;
        }
    }
}
