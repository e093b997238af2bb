using System.Collections.Generic;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// A node in a tree of TLV encodings. Constructed types hold child nodes, and enumerating a
    /// node yields those children.
    /// </summary>
    public interface ITlvComponent : IEnumerable<ITlvComponent>
    {
        /// <summary>
        /// Add TLV
        /// </summary>
        /// <param name="i_iTlvComponent">TLV component</param>
        void Add(ITlvComponent i_iTlvComponent);

        /// <summary>
        /// Get children list
        /// </summary>
        /// <returns>List of TLV components</returns>
        IList<ITlvComponent> GetChildrenList();

        /// <summary>
        /// Determine if a child element exists
        /// </summary>
        /// <returns>If exists, return true, if not, return false</returns>
        bool HasChild();

        /// <summary>
        /// Get data type
        /// </summary>
        /// <returns>Data type</returns>
        int GetDataType();

        /// <summary>
        /// Get lentgh in byte array
        /// </summary>
        int GetLentghInByteArray();

        /// <summary>
        /// Convert to byte array
        /// </summary>
        /// <returns>Byte array</returns>
        byte[] ToByteArray();
    }
}
