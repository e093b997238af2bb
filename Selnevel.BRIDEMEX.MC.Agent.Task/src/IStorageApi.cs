/*
 * Reads a file by path, and saves file data under a path, node, id and sequence number.
 */
using System;
using System.IO;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    public interface IStorageApi
    {
        FileInfo GetFile(string i_path);
        void SaveFile(string i_path, string i_node, Guid i_id, int i_seqNo, FileInfo i_data);
    }
}
