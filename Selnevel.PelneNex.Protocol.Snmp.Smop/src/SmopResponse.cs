/*
 * Holds the results of one round of SNMP operations as four lists (gets, walks, nexts, sets) plus
 * an overall error status. The constructor starts every list empty. The lookup methods search one
 * list by Name, ToJson serializes the object through its DataMember properties, and ToString
 * renders a plain-text listing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    [Serializable]
    [DataContract]
    public class SmopResponse
    {
        [DataMember]
        public IList<ResponseOid> Gets { get; set; }
        [DataMember]
        public IList<ResponseWalk> Walks { get; set; }
        [DataMember]
        public IList<ResponseNext> Nexts { get; set; }
        [DataMember]
        public IList<ResponseOid> Sets { get; set; }
        [DataMember]
        public ErrorStatus Status { get; set; }

        /// <summary>
        /// Serializes through DataContractJsonSerializer into a memory buffer and decodes the bytes
        /// as UTF-8, the encoding that serializer writes by default; Status comes out as its
        /// integer value.
        /// </summary>
        public string ToJson()
        {
            using (var ms = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(SmopResponse))
                    .WriteObject(ms, this);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }


        /// <summary>
        /// Returns the first Gets entry whose Name equals i_name, or null when none matches; with
        /// duplicate names only the earliest is reachable. GetWalk, GetNext and SetOid follow the
        /// same pattern on their own lists.
        /// </summary>
        public ResponseOid GetOid(string i_name)
        {
            try
            {
                return Gets.First(o => o.Name == i_name);
            }
            catch (InvalidOperationException)
            {
                // First throws InvalidOperationException when nothing matches, and that becomes
                // null; other exceptions, such as one from a null list, are rethrown.
                return null;
            }
            catch
            {
                throw;
            }
        }

        public ResponseWalk GetWalk(string i_name)
        {
            try
            {
                return Walks.First(o => o.Name == i_name);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            catch
            {
                throw;
            }
        }

        public ResponseNext GetNext(string i_name)
        {
            try
            {
                return Nexts.First(o => o.Name == i_name);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            catch
            {
                throw;
            }
        }

        public ResponseOid SetOid(string i_name)
        {
            try
            {
                return Sets.First(o => o.Name == i_name);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Empty lists let callers Add at once and let ToString and the lookups run on a fresh
        /// object without null checks.
        /// </summary>
        public SmopResponse()
        {
            Gets = new List<ResponseOid>();
            Walks = new List<ResponseWalk>();
            Nexts = new List<ResponseNext>();
            Sets = new List<ResponseOid>();
        }

        /// <summary>
        /// Appends Gets, then Walks, then Sets, each on its own line through its own ToString;
        /// Nexts and Status are not written.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            foreach (ResponseOid g in Gets)
                sb.Append(g.ToString()).Append(Environment.NewLine);
            foreach (ResponseWalk w in Walks)
                sb.Append(w.ToString()).Append(Environment.NewLine);
            foreach (ResponseOid s in Sets)
                sb.Append(s.ToString()).Append(Environment.NewLine);

            return sb.ToString();
        }

        /// <summary>
        /// Implicit values count up from 0 in SNMP error-status order, so TooBig is 1, GenErr is 5
        /// and InconsistentName is 18.
        /// </summary>
        public enum ErrorStatus
        {
            NoError = 0,
            TooBig,
            NoSuchName,
            BadValue,
            ReadOnly,
            GenErr,
            NoAccess,
            WrongType,
            WrongLength,
            WrongEncoding,
            WrongValue,
            NoCreation,
            InconsistentValue,
            ResourceUnavailable,
            CommitFailed,
            UndoFailed,
            AuthorizationError,
            NotWritable,
            InconsistentName
        }
    }
}
