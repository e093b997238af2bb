using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using static Selnevel.PelneNex.Protocol.Snmp.Message.Constants;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    /// <summary>
    /// Provide Get,Set,Walk and Test Method of Snmp Protocol.
    /// </summary>
    public abstract class SnmpRequester
    {
        #region protected method for template pattern

        /// <summary>
        /// Get request operation.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_request">GetRequest or GetNextRequest or GetBulkRequest.</param>
        /// <param name="i_oids">Array of OID array.</param>
        /// <returns>GetResponse Message.</returns>
        protected abstract GetResponse GetTemplate(IPAddress i_target, AbstractPdu i_request, uint[][] i_oids);
        protected abstract Task<GetResponse> GetTemplateAsync(IPAddress i_target, AbstractPdu i_request, uint[][] i_oids);

        /// <summary>
        /// Set request operation.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_request">SetRequest.</param>
        /// <param name="i_oids">Array of OID array.</param>
        /// <param name="i_types">Array of VarBind type.</param>
        /// <param name="i_data">Array of Data.</param>
        /// <returns>GetResponse Message.</returns>
        protected abstract GetResponse SetTemplate(IPAddress i_target, AbstractPdu i_request, uint[][] i_oids, int[] i_types, byte[][] i_data);

        #endregion

        //
        // Get 
        //

        /// <summary>
        /// Get operation.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_oids">Array of Oid array.</param>
        /// <returns>OVarBind Array.</returns>
        public AbstractVarBind[] Get(IPAddress i_target, string[] i_oids)
        {
            var request = new GetRequest();

            var oids = StringOidsToUnitOids(i_oids);
            var response = this.GetTemplate(i_target, request, oids);

            // Null means either no response or an error status. The two cases are not told apart.
            if (response != null)
            {
                if (response.ErrorStatus == 0)
                {
                    return response.GetVarBindList();
                }
            }

            return null;
        }

        /// <summary>
        /// Get operation.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_oids">Array of Oid array.</param>
        /// <returns>OVarBind Array.</returns>
        public async Task<AbstractVarBind[]> GetAsync(IPAddress i_target, string[] i_oids)
        {
            var request = new GetRequest();

            var oids = StringOidsToUnitOids(i_oids);
            var response = await this.GetTemplateAsync(i_target, request, oids);

            // Null means either no response or an error status. The two cases are not told apart.
            if (response != null)
            {
                if (response.ErrorStatus == 0)
                {
                    return response.GetVarBindList();
                }
            }

            return null;
        }

        /// <summary>
        /// Get operation.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_oid">Oid.</param>
        /// <returns>OID data.</returns>
        public ResponseOid GetOne(IPAddress i_target, string i_oid, string i_name)
        {
            var request = new GetRequest();

            var oids = StringOidsToUnitOids(new string[] { i_oid });
            var response = this.GetTemplate(i_target, request, oids);

            if (response != null)
            {
                if (response.ErrorStatus == 0)
                {
                    var vbs = response.GetVarBindList();
                    // Assumes a successful response carries at least one varbind.
                    return new ResponseOid(i_name, vbs[0]);
                }
                else if (ErrorStatus.NoSuchName == response.ErrorStatus)
                {
                    // A missing object gets -1 in this slot so callers can tell it apart from
                    // other errors, which get 0.
                    return new ResponseOid(i_name, i_oid, -1, null, (SmopResponse.ErrorStatus)response.ErrorStatus);
                }
                else
                {
                    return new ResponseOid(i_name, i_oid, 0, null, (SmopResponse.ErrorStatus)response.ErrorStatus);
                }
            }

            // No response at all gives null, unlike an error status, which still yields a
            // ResponseOid.
            return null;
        }

        /// <summary>
        /// Get operation.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_oid">Oid.</param>
        /// <returns>OID data.</returns>
        public async Task<ResponseOid> GetOneAsync(IPAddress i_target, string i_oid, string i_name)
        {
            var request = new GetRequest();

            var oids = StringOidsToUnitOids(new string[] { i_oid });
            var response = await this.GetTemplateAsync(i_target, request, oids);

            if (response != null)
            {
                if (response.ErrorStatus == 0)
                {
                    var vbs = response.GetVarBindList();
                    // Assumes a successful response carries at least one varbind.
                    return new ResponseOid(i_name, vbs[0]);
                }
                else if (ErrorStatus.NoSuchName == response.ErrorStatus)
                {
                    // A missing object gets -1 in this slot so callers can tell it apart from
                    // other errors, which get 0.
                    return new ResponseOid(i_name, i_oid, -1, null, (SmopResponse.ErrorStatus)response.ErrorStatus);
                }
                else
                {
                    return new ResponseOid(i_name, i_oid, 0, null, (SmopResponse.ErrorStatus)response.ErrorStatus);
                }
            }

            // No response at all gives null, unlike an error status, which still yields a
            // ResponseOid.
            return null;
        }

        //
        // Set 
        //

        /// <summary>
        /// Set operation.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_oids">Set oid array.</param>
        /// <param name="i_type">VarBind type Array.</param>
        /// <param name="i_data">Set data Array.</param>
        /// <param name="o_response">Response keeper.</param>
        /// <returns>OVarBind Array.</returns>
        public AbstractVarBind[] Set(IPAddress i_target, string[] i_oids, string[] i_types, byte[][] i_data, ref SmopResponse o_response)
        {
            var request = new SetRequest();

            var oids = StringOidsToUnitOids(i_oids);
            // Each type string must parse as an integer, or FormatException is thrown before
            // anything is sent. i_types and i_data run in parallel with i_oids.
            var types = Array.ConvertAll(i_types, t => int.Parse(t));
            var response = this.SetTemplate(i_target, request, oids, types, i_data);

            if (response != null)
            {
                // The status is written only when a response arrived. With no response, o_response
                // keeps whatever the caller put in it.
                o_response.Status = (SmopResponse.ErrorStatus)response.ErrorStatus;

                // A response with a non-zero error status returns null, the same as no response.
                // The cause is left in o_response.Status.
                if (response.ErrorStatus == 0)
                {
                    return response.GetVarBindList();
                }
            }

            return null;
        }

        /// <summary>
        /// Set operation.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_oid">Set oid.</param>
        /// <param name="i_type">VarBind type.</param>
        /// <param name="i_data">Set data.</param>
        /// <param name="o_response">Response keeper.</param>
        /// <returns>OVarBind Array.</returns>
        public ResponseOid SetOne(IPAddress i_target, string i_oid, string i_name, int i_type, byte[] i_data, ref SmopResponse o_response)
        {
            var request = new SetRequest();

            var oids = StringOidsToUnitOids(new string[] { i_oid });
            var types = new int[] { i_type };
            var datas = new byte[][] { i_data };
            var response = this.SetTemplate(i_target, request, oids, types, datas);

            if (response != null)
            {
                o_response.Status = (SmopResponse.ErrorStatus)response.ErrorStatus;

                if (response.ErrorStatus == 0)
                {
                    var vbs = response.GetVarBindList();
                    // Assumes a successful response carries at least one varbind.
                    return new ResponseOid(i_name, vbs[0]);
                }
                else
                {
                    // Any error status, including a missing object, is reported with 0 in this
                    // slot.
                    return new ResponseOid(i_name, i_oid, 0, null, (SmopResponse.ErrorStatus)response.ErrorStatus);
                }
            }

            return null;
        }

        //
        // Walk 
        //

        /// <summary>
        /// MIB information is repeatedly GetNext request and Walk data acquisition.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_oids">Oid.</param>
        /// <returns>OVarBindCollection Array.</returns>
        public AbstractVarBind[][] Walk(IPAddress i_target, string[] i_oids)
        {
            var oids = StringOidsToUnitOids(i_oids);
            return walk(i_target, oids);
        }

        /// <summary>
        /// MIB information is repeatedly GetNext request and Walk data acquisition.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_oids">Oid.</param>
        /// <returns>OVarBindCollection Array.</returns>
        public async Task<AbstractVarBind[][]> WalkAsync(IPAddress i_target, string[] i_oids)
        {
            var oids = StringOidsToUnitOids(i_oids);
            return await walkAsync(i_target, oids);
        }

        /// <summary>
        /// MIB information is repeatedly GetNext request and Walk data acquisition.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_root">Root oids.</param>
        /// <returns>OVarBindCollection Array.</returns>
        private AbstractVarBind[][] walk(IPAddress i_target, uint[][] i_root)
        {
            return walk(i_target, i_root, null);
        }

        /// <summary>
        /// MIB information is repeatedly GetNext request and Walk data acquisition.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_root">Root oids.</param>
        /// <returns>OVarBindCollection Array.</returns>
        private async Task<AbstractVarBind[][]> walkAsync(IPAddress i_target, uint[][] i_root)
        {
            return await walkAsync(i_target, i_root, null);
        }

        /// <summary>
        /// MIB information is repeatedly GetNext request and Walk data acquisition.
        /// Use first request response as Walk data.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_root">Root oids.</param>
        /// <param name="i_first">First response data.</param>
        /// <returns>OVarBindCollection Array.</returns>
        private AbstractVarBind[][] walk(IPAddress i_target, uint[][] i_root, AbstractVarBind[] i_first)
        {
            uint[][] req = i_root;
            var result = new List<AbstractVarBind[]>();

            // With no roots, no request is sent and an empty array is returned.
            if (i_root.Length != 0)
            {
                uint[][] next = req;

                if (i_first != null)
                {
                    next = VarBindListToOidList(i_first);
                    // The pre-fetched row is stored as the first result and the walk continues
                    // from its OIDs. The first GetNext is therefore not sent twice.
                    result.Add(i_first);
                }

                while (true)
                {
                    var request = new GetNextRequest();
                    var response = this.GetTemplate(i_target, request, next);

                    // A missing or failed response ends the walk quietly and keeps the rows
                    // gathered so far.
                    if (response == null || response.ErrorStatus != 0)
                    {
                        break;
                    }

                    var vbs = response.GetVarBindList();

                    // Only the first varbind is checked for end-of-view. The other columns are
                    // left to the subtree test below.
                    if (vbs[0] is EndOfMibView)
                    {
                        break;
                    }

                    next = VarBindListToOidList(vbs);

                    // The walk ends as soon as any column leaves its root subtree. It also ends if
                    // the number of returned varbinds differs from the number of roots. Rows are
                    // compared against the original roots in req, not against the moving cursor.
                    if (IsSubTreeOf(req, next))
                    {
                        if (AreSameIndex(next))
                        {
                            result.Add(vbs);
                        }
                        else
                        {
                            // The columns came back on different rows. Every column is moved to
                            // one below the highest row index so the next GetNext lines them up
                            // again. For example, last sub-identifiers 3, 5, 5 all become 4, and
                            // the next request then returns row 5 for each column that has it. The
                            // row that is behind is skipped, not added. uint arithmetic is
                            // unchecked here, so a highest index of 0 wraps to 4294967295.
                            next = SetIndex(next, GetMaxIndex(next) - 1);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// MIB information is repeatedly GetNext request and Walk data acquisition.
        /// Use first request response as Walk data.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_root">Root oids.</param>
        /// <param name="i_first">First response data.</param>
        /// <returns>OVarBindCollection Array.</returns>
        private async Task<AbstractVarBind[][]> walkAsync(IPAddress i_target, uint[][] i_root, AbstractVarBind[] i_first)
        {
            uint[][] req = i_root;
            var result = new List<AbstractVarBind[]>();

            if (i_root.Length != 0)
            {
                uint[][] next = req;

                if (i_first != null)
                {
                    next = VarBindListToOidList(i_first);
                    result.Add(i_first);
                }

                while (true)
                {
                    var request = new GetNextRequest();
                    var response = await this.GetTemplateAsync(i_target, request, next);

                    // A missing or failed response ends the walk quietly and keeps the rows
                    // gathered so far.
                    if (response == null || response.ErrorStatus != 0)
                    {
                        break;
                    }

                    var vbs = response.GetVarBindList();

                    if (vbs[0] is EndOfMibView)
                    {
                        break;
                    }

                    next = VarBindListToOidList(vbs);

                    if (IsSubTreeOf(req, next))
                    {
                        if (AreSameIndex(next))
                        {
                            result.Add(vbs);
                        }
                        else
                        {
                            // The columns came back on different rows. Every column is moved to
                            // one below the highest row index so the next GetNext lines them up
                            // again. For example, last sub-identifiers 3, 5, 5 all become 4. uint
                            // arithmetic is unchecked here, so a highest index of 0 wraps to
                            // 4294967295.
                            next = SetIndex(next, GetMaxIndex(next) - 1);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return result.ToArray();
        }

        //
        // Test 
        //

        /// <summary>
        /// Set retrieved index data to all oids.
        /// </summary>
        /// <param name="i_oids">target oids.</param>
        /// <param name="i_index">Target Index.</param>
        private uint[][] SetIndex(uint[][] i_oids, uint i_index)
        {
            foreach (uint[] u in i_oids)
            {
                u[u.Length - 1] = i_index;
            }

            return i_oids;
        }

        /// <summary>
        /// Add OVarBindCollection to Valuable OVarBind.
        /// </summary>
        /// <param name="io_request">A SetRequest class object.</param>
        /// <param name="i_oids">Oid Array.</param>
        /// <param name="i_types">OVarBind type Array.</param>
        /// <param name="i_data">DataArray.</param>
        protected void addVarBind(AbstractPdu io_request, uint[][] i_oids, int[] i_types, byte[][] i_data)
        {
            int j = 0;

            foreach (uint[] u in i_oids)
            {
                byte[] b = i_data[j];

                // i_types and i_data are read by the same position as i_oids, so both must be at
                // least as long as i_oids. An unknown type adds nothing, so the request can carry
                // fewer varbinds than oids.
                switch ((SnmpSetRequest.VarBindType)i_types[j])
                {
                    case SnmpSetRequest.VarBindType.IPADDRESS:
                        io_request.AddVarBind(new IpAddress(u, b));
                        break;
                    case SnmpSetRequest.VarBindType.INTEGER:
                        // BitConverter uses the machine byte order and needs at least 4 bytes from
                        // offset 0. Otherwise it throws ArgumentException.
                        io_request.AddVarBind(new Integer(u, BitConverter.ToInt32(b, 0)));
                        break;
                    case SnmpSetRequest.VarBindType.GAUGE32:
                        io_request.AddVarBind(new Gauge32(u, BitConverter.ToUInt32(b, 0)));
                        break;
                    case SnmpSetRequest.VarBindType.COUNTER32:
                        io_request.AddVarBind(new Counter32(u, BitConverter.ToUInt32(b, 0)));
                        break;
                    case SnmpSetRequest.VarBindType.COUNTER64:
                        // Needs at least 8 bytes in machine byte order.
                        io_request.AddVarBind(new Counter64(u, BitConverter.ToUInt64(b, 0)));
                        break;
                    case SnmpSetRequest.VarBindType.OCTETSTRING:
                        io_request.AddVarBind(new OctetString(u, b));
                        break;
                    case SnmpSetRequest.VarBindType.OBJECTIDENTIFIRE:
                        // Each byte becomes one sub-identifier, so every sub-identifier of the
                        // value lies in 0 to 255.
                        uint[] oid = new uint[b.Length];
                        Array.Copy(b, oid, b.Length);
                        io_request.AddVarBind(new ObjectIdentifier(u, oid));
                        break;
                    case SnmpSetRequest.VarBindType.TIMETICKS:
                        io_request.AddVarBind(new TimeTicks(u, BitConverter.ToUInt32(b, 0)));
                        break;
                    case SnmpSetRequest.VarBindType.OPAQUE:
                        io_request.AddVarBind(new Opaque(u, b));
                        break;

                    default:
                        break;
                }

                j++;
            }
        }

        /// <summary>
        /// MIB information is repeatedly GetNext request and Walk data acquisition.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_oids">Start Oids.</param>
        /// <returns></returns>
        public AbstractVarBind[][] WalkThrough(IPAddress i_target, string[] i_oids)
        {
            var oids = StringOidsToUnitOids(i_oids);

            var vbl = new List<AbstractVarBind[]>();

            var request = new GetNextRequest();
            var response = this.GetTemplate(i_target, request, oids);

            // A failed first request gives an empty array, not null.
            if (response == null || response.ErrorStatus != 0)
            {
                return vbl.ToArray();
            }

            var vbs = response.GetVarBindList();
            var kv = getValidRootAndVarBinds(oids, vbs);

            // The first response is passed in as the opening row, so this walk starts after it.
            return walk(i_target, kv.Key, kv.Value);
        }

        /// <summary>
        /// MIB information is repeatedly GetNext request and Walk data acquisition.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_oids">Start Oids.</param>
        /// <returns></returns>
        public async Task<AbstractVarBind[][]> WalkThroughAsync(IPAddress i_target, string[] i_oids)
        {
            var all = StringOidsToUnitOids(i_oids);

            var result = new List<AbstractVarBind[]>();

            var request = new GetNextRequest();
            var response = await this.GetTemplateAsync(i_target, request, all);

            // A failed first request gives an empty array, not null.
            if (response == null || response.ErrorStatus != 0)
            {
                return result.ToArray();
            }

            var vbs = response.GetVarBindList();
            var kv = getValidRootAndVarBinds(all, vbs);

            return walk(i_target, kv.Key, kv.Value);
        }

        /// <summary>
        /// GetNext one time.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_oids">Oids.</param>
        /// <returns></returns>
        public AbstractVarBind[] GetNext(IPAddress i_target, string[] i_oids)
        {
            var all = StringOidsToUnitOids(i_oids);

            var request = new GetNextRequest();
            var response = this.GetTemplate(i_target, request, all);

            if (response == null || response.ErrorStatus != 0)
            {
                return null;
            }

            var vbs = response.GetVarBindList();
            // Columns already outside their subtree are dropped, so the result can be shorter than
            // i_oids or empty.
            return getValidRootAndVarBinds(all, vbs).Value;
        }

        /// <summary>
        /// GetNext one time.
        /// </summary>
        /// <param name="i_target">Target IP Address.</param>
        /// <param name="i_oids">Oids.</param>
        /// <returns></returns>
        public async Task<AbstractVarBind[]> GetNextAsync(IPAddress i_target, string[] i_oids)
        {
            var all = StringOidsToUnitOids(i_oids);

            var request = new GetNextRequest();
            var response = await this.GetTemplateAsync(i_target, request, all);

            if (response == null || response.ErrorStatus != 0)
            {
                return null;
            }

            var vbs = response.GetVarBindList();
            return getValidRootAndVarBinds(all, vbs).Value;
        }

        /// <summary>
        /// Keeps only the roots whose first GetNext answer is still inside that root's subtree,
        /// paired by position with that answer. If the response has a different number of varbinds
        /// than there are roots, both arrays are empty. The walk then sends nothing and returns an
        /// empty result.
        /// </summary>
        private KeyValuePair<uint[][], AbstractVarBind[]> getValidRootAndVarBinds(uint[][] i_root, AbstractVarBind[] i_first)
        {
            var all = new List<uint[]>();
            var data = new List<AbstractVarBind>();

            var next = VarBindListToOidList(i_first);
            if (i_root.Length == next.Length)
            {
                for (int i = 0; i < i_root.Length; i++)
                {
                    if (IsSubTreeOf(i_root[i], next[i]))
                    {
                        all.Add(i_root[i]);
                        data.Add(i_first[i]);
                    } 
                }
            }

            return new KeyValuePair<uint[][], AbstractVarBind[]>(all.ToArray(), data.ToArray());
        }

        /// <summary>
        /// Convert an array of string Oid to an array of uint array oid.
        /// </summary>
        /// <param name="i_oids"></param>
        /// <returns></returns>
        internal static uint[][] StringOidsToUnitOids(string[] i_oids)
        {
            // A null array throws ArgumentNullException. The order of the OIDs is kept, and later
            // steps pair values by this position.
            return i_oids.Select(s => StringOidToUnitOid(s)).ToArray();
        }

        /// <summary>
        /// Convert a string Oid to a uint array oid.
        /// </summary>
        /// <param name="i_oid"></param>
        /// <returns></returns>
        internal static uint[] StringOidToUnitOid(string i_oid)
        {
            uint[] ret;
            Utility.StringOidToUintArray(i_oid, out ret);
            return ret;
        }

        /// <summary>
        /// Convert oid 2d arrat frim varbind array .
        /// </summary>
        /// <param name="i_varbinds"></param>
        /// <returns></returns>
        internal static uint[][] VarBindListToOidList(AbstractVarBind[] i_varbinds)
        {
            // The returned arrays are the varbinds' own Oid values. Writing into them, as SetIndex
            // does, writes through to the varbinds.
            return i_varbinds.Select(v => v.Oid).ToArray();
        }

        /// <summary>
        /// Compare two oid arrays and return whether it was the parent or child of the array.
        /// </summary>
        /// <param name="i_roots"></param>
        /// <param name="i_children"></param>
        /// <returns></returns>
        internal static bool IsSubTreeOf(uint[][] i_roots, uint[][] i_children)
        {
            // Lists of different length never match, so a response with a dropped or extra varbind
            // ends a walk.
            if (i_roots.Length != i_children.Length)
            {
                return false;
            }

            for (int i = 0; i < i_roots.Length; i++)
            {
                if (!IsSubTreeOf(i_roots[i], i_children[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compare two oid arrays and return whether it was the parent or child of the array.
        /// </summary>
        /// <param name="i_root"></param>
        /// <param name="i_leaf"></param>
        /// <returns></returns>
        internal static bool IsSubTreeOf(uint[] i_root, uint[] i_leaf)
        {
            // A leaf must be strictly longer than its root, so an OID equal to the root does not
            // count as under it. For example, root 1.3.6.1.2.1.2.2.1.2 contains
            // 1.3.6.1.2.1.2.2.1.2.3, but not itself.
            if (i_leaf.Length <= i_root.Length)
            {
                return false;
            }

            for (int i = 0; i < i_root.Length; i++)
            {
                if (i_root[i] != i_leaf[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Check the same index of Oids.
        /// </summary>
        /// <param name="i_oids"></param>
        /// <returns></returns>
        internal static bool AreSameIndex(uint[][] i_oids)
        {
            // True only when every OID ends in the same sub-identifier. An empty list gives false.
            return i_oids.Select(o => o[o.Length - 1]).Distinct().Count() == 1;
        }

        /// <summary>
        /// Get max index of Oids.
        /// </summary>
        /// <param name="i_oids"></param>
        /// <returns></returns>
        internal static uint GetMaxIndex(uint[][] i_oids)
        {
            // Throws InvalidOperationException on an empty list.
            return i_oids.Select(o => o[o.Length - 1]).Max();
        }
    }
}
