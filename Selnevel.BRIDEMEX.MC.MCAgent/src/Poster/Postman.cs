using System;
using System.IO;
using Selnevel.BRIDEMEX.MC.MCAgent.Poster.DbModel;

namespace Selnevel.BRIDEMEX.MC.MCAgent.Poster
{
    /// <summary>
    /// Hands posts for the Manager to the poster queue, which stores them and sends them in the
    /// background. Program sets Instance when it starts the QueueController.
    /// </summary>
    public class Postman
    {
        private readonly QueueController m_queue;

        public static Postman Instance { get; internal set; }

        internal Postman(QueueController i_queue)
        {
            m_queue = i_queue;
        }

        public void Post(string i_path, string i_category, string i_node, string i_body)
        {
            m_queue.Enqueue(new PostingEntity { Url = i_path, Category = i_category, Node = i_node, Body = i_body });
        }

        public void Post(string i_path, string i_category, string i_node, string i_body, Guid i_postId, int i_seq)
        {
            m_queue.Enqueue(new PostingEntity { Url = i_path, Category = i_category, Node = i_node, Body = i_body, PostingId = i_postId.ToString(), SeqNo = i_seq });
        }

        /// <summary>
        /// Large data: the file is posted as a stream and deleted with the posting.
        /// </summary>
        public void Post(string i_path, string i_category, string i_node, FileInfo i_data, Guid i_postId, int i_seq)
        {
            m_queue.Enqueue(new PostingEntity { Url = i_path, Category = i_category, Node = i_node, Path = i_data.FullName, MediaType = "application/octet-stream", PostingId = i_postId.ToString(), SeqNo = i_seq });
        }
    }
}
