/*
 * Holds a JSON-bound batch of SNMP operations (gets, walks, next requests and sets) and runs it
 * against one target address through an SnmpRequester built from SnmpParameters. Gets and walks
 * may name other gets as references. Gets are sent in rounds: each round sends only the gets whose
 * references are already filled in, and their returned values are then written into the gets and
 * walks that refer to them. Resolution state lives in m_gets, m_referenceTable and m_references,
 * which each single-parameter execution rebuilds before use. Multi-parameter overloads repeat the
 * whole execution with each parameter set until the agent answers with an expected status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop {
	[DataContract]
	public class SmopRequest {
		/// <summary>
		/// Each type constant is the decimal string of a SnmpSetRequest.VarBindType value, which is
		/// the same form setAllResponseStrategy reads back with int.Parse from RequestOid.Type.
		/// </summary>
		public static readonly String INTEGER = ((int)SnmpSetRequest.VarBindType.INTEGER).ToString();
		public static readonly String OCTETSTRING = ((int)SnmpSetRequest.VarBindType.OCTETSTRING).ToString();
		public static readonly String NULL = ((int)SnmpSetRequest.VarBindType.NULL).ToString();
		public static readonly String OBJECTIDENTIFIRE = ((int)SnmpSetRequest.VarBindType.OBJECTIDENTIFIRE).ToString();
		public static readonly String IPADDRESS = ((int)SnmpSetRequest.VarBindType.IPADDRESS).ToString();
		public static readonly String COUNTER32 = ((int)SnmpSetRequest.VarBindType.COUNTER32).ToString();
		public static readonly String GAUGE32 = ((int)SnmpSetRequest.VarBindType.GAUGE32).ToString();
		public static readonly String TIMETICKS = ((int)SnmpSetRequest.VarBindType.TIMETICKS).ToString();
		public static readonly String OPAQUE = ((int)SnmpSetRequest.VarBindType.OPAQUE).ToString();
		public static readonly String COUNTER64 = ((int)SnmpSetRequest.VarBindType.COUNTER64).ToString();

		/// <summary>
		/// Statuses that end the multi-parameter loops: any response carrying one of these counts
		/// as an answer from the agent, so no further parameter sets are tried.
		/// </summary>
		private static SmopResponse.ErrorStatus[] ExpectedStatuses = new SmopResponse.ErrorStatus[] {
			SmopResponse.ErrorStatus.NoError,
			SmopResponse.ErrorStatus.NoSuchName,
			SmopResponse.ErrorStatus.BadValue,
			SmopResponse.ErrorStatus.InconsistentName,
			SmopResponse.ErrorStatus.InconsistentValue,
			SmopResponse.ErrorStatus.WrongEncoding,
			SmopResponse.ErrorStatus.WrongLength,
			SmopResponse.ErrorStatus.WrongType,
			SmopResponse.ErrorStatus.WrongValue
		};

		/// <summary>
		/// Working list of gets still to be sent; it starts as a new list with the same items as
		/// Gets, and entries are removed as their values arrive.
		/// </summary>
		IList<RequestOid> m_gets;
		/// <summary>
		/// One entry per reference: Key is the name of the get or walk holding the reference, Value
		/// is the referenced name.
		/// </summary>
		IList<KeyValuePair<String, String>> m_referenceTable;
		/// <summary>
		/// Distinct referenced names whose values have not arrived yet; setReferenceValue removes
		/// each name once it has been delivered.
		/// </summary>
		IList<String> m_references;

		[DataMember]
		public IList<RequestOid> Gets { get; set; }

		[DataMember]
		public IList<RequestWalk> Walks { get; set; }

		[DataMember]
		public IList<RequestWalk> Nexts { get; set; }

		[DataMember]
		public IList<RequestOid> Sets { get; set; }

		/// <summary>
		/// The string is encoded as UTF-8 bytes and parsed through the stream overload.
		/// </summary>
		public static SmopRequest Parse(String i_json) {
			using (var ms = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(i_json))) {
				return Parse(ms);
			}
		}
		public static SmopRequest Parse(Byte[] i_json) {
			using (var ms = new System.IO.MemoryStream(i_json)) {
				return Parse(ms);
			}
		}
		/// <summary>
		/// DataContractJsonSerializer does not run the constructor, so members absent from the JSON
		/// come back null; they are replaced with empty lists so the execution code can enumerate
		/// them without null checks.
		/// </summary>
		public static SmopRequest Parse(System.IO.Stream i_stream) {
			var serializer = new DataContractJsonSerializer(typeof(SmopRequest));
			var smop = serializer.ReadObject(i_stream) as SmopRequest;
			if (smop.Gets == null) {
				smop.Gets = new List<RequestOid>();
			}
			if (smop.Walks == null) {
				smop.Walks = new List<RequestWalk>();
			}
			if (smop.Nexts == null) {
				smop.Nexts = new List<RequestWalk>();
			}
			if (smop.Sets == null) {
				smop.Sets = new List<RequestOid>();
			}
			return smop;
		}
		/// <summary>
		/// Only the four DataMember lists are written; the private resolution fields are not part
		/// of the JSON.
		/// </summary>
		public String ToJson() {
			using (var ms = new System.IO.MemoryStream()) {
				var serializer = new DataContractJsonSerializer(typeof(SmopRequest));
				serializer.WriteObject(ms, this);
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		public SmopRequest() {
			Gets = new List<RequestOid>();
			Walks = new List<RequestWalk>();
			Nexts = new List<RequestWalk>();
			Sets = new List<RequestOid>();
		}

		/// <summary>
		/// The Get variants send ready gets as one batched request and all sets as one request; the
		/// GetAll variants send one request per OID and leave out values the agent reports as
		/// missing.
		/// </summary>
		public SmopResponse GetResponse(IPAddress i_target, SnmpParameters i_parameters, IDictionary<String, String> i_map = null) {
			return getResponse(i_target, i_parameters, null, i_map, getResponseStrategy, setResponseStrategy);
		}
		public SmopResponse GetAllResponse(IPAddress i_target, SnmpParameters i_parameters, IDictionary<String, String> i_map = null) {
			return getResponse(i_target, i_parameters, null, i_map, getAllResponseStrategy, setAllResponseStrategy);
		}
		public SmopResponse GetResponse(IPAddress i_target, SnmpParameters i_parameters, SnmpPreferences io_prefs, IDictionary<String, String> i_map = null) {
			return getResponse(i_target, i_parameters, io_prefs, i_map, getResponseStrategy, setResponseStrategy);
		}
		public SmopResponse GetAllResponse(IPAddress i_target, SnmpParameters i_parameters, SnmpPreferences io_prefs, IDictionary<String, String> i_map = null) {
			return getResponse(i_target, i_parameters, io_prefs, i_map, getAllResponseStrategy, setAllResponseStrategy);
		}
		public async Task<SmopResponse> GetResponseAsync(IPAddress i_target, SnmpParameters i_parameters, IDictionary<String, String> i_map = null) {
			return await getResponseAsync(i_target, i_parameters, null, i_map, getResponseStrategyAsync, setResponseStrategy).ConfigureAwait(false);
		}
		public async Task<SmopResponse> GetAllResponseAsync(IPAddress i_target, SnmpParameters i_parameters, IDictionary<String, String> i_map = null) {
			return await getResponseAsync(i_target, i_parameters, null, i_map, getAllResponseStrategyAsync, setAllResponseStrategy).ConfigureAwait(false);
		}
		public async Task<SmopResponse> GetResponseAsync(IPAddress i_target, SnmpParameters i_parameters, SnmpPreferences io_prefs, IDictionary<String, String> i_map = null) {
			return await getResponseAsync(i_target, i_parameters, io_prefs, i_map, getResponseStrategyAsync, setResponseStrategy).ConfigureAwait(false);
		}
		public async Task<SmopResponse> GetAllResponseAsync(IPAddress i_target, SnmpParameters i_parameters, SnmpPreferences io_prefs, IDictionary<String, String> i_map = null) {
			return await getResponseAsync(i_target, i_parameters, io_prefs, i_map, getAllResponseStrategyAsync, setAllResponseStrategy).ConfigureAwait(false);
		}

		/// <summary>
		/// These overloads try each SnmpParameters in the collection's order and report which one
		/// produced the returned response.
		/// </summary>
		public ResponseWithParams GetResponse(IPAddress i_target, ICollection<SnmpParameters> i_parameters, IDictionary<String, String> i_map = null) {
			return getResponse(i_target, i_parameters, null, i_map, false);
		}
		public ResponseWithParams GetAllResponse(IPAddress i_target, ICollection<SnmpParameters> i_parameters, IDictionary<String, String> i_map = null) {
			return getResponse(i_target, i_parameters, null, i_map, true);
		}
		public ResponseWithParams GetResponse(IPAddress i_target, ICollection<SnmpParameters> i_parameters, SnmpPreferences io_prefs, IDictionary<String, String> i_map = null) {
			return getResponse(i_target, i_parameters, io_prefs, i_map, false);
		}
		public ResponseWithParams GetAllResponse(IPAddress i_target, ICollection<SnmpParameters> i_parameters, SnmpPreferences io_prefs, IDictionary<String, String> i_map = null) {
			return getResponse(i_target, i_parameters, io_prefs, i_map, true);
		}
		public async Task<ResponseWithParams> GetResponseAsync(IPAddress i_target, ICollection<SnmpParameters> i_parameters, IDictionary<String, String> i_map = null) {
			return await getResponseAsync(i_target, i_parameters, null, i_map, false).ConfigureAwait(false);
		}
		public async Task<ResponseWithParams> GetAllResponseAsync(IPAddress i_target, ICollection<SnmpParameters> i_parameters, IDictionary<String, String> i_map = null) {
			return await getResponseAsync(i_target, i_parameters, null, i_map, true).ConfigureAwait(false);
		}
		public async Task<ResponseWithParams> GetResponseAsync(IPAddress i_target, ICollection<SnmpParameters> i_parameters, SnmpPreferences io_prefs, IDictionary<String, String> i_map = null) {
			return await getResponseAsync(i_target, i_parameters, io_prefs, i_map, false).ConfigureAwait(false);
		}
		public async Task<ResponseWithParams> GetAllResponseAsync(IPAddress i_target, ICollection<SnmpParameters> i_parameters, SnmpPreferences io_prefs, IDictionary<String, String> i_map = null) {
			return await getResponseAsync(i_target, i_parameters, io_prefs, i_map, true).ConfigureAwait(false);
		}

		/// <summary>
		/// Each attempt runs a full execution. An exception is stored and the loop moves on to the
		/// next parameter set. A null response or an unexpected status also moves on. After the
		/// loop, the stored exception is rethrown only if the final response is null. An empty
		/// collection returns a ResponseWithParams holding two nulls. If no attempt gives an
		/// expected status, the last response is returned together with the last parameters tried.
		/// </summary>
		ResponseWithParams getResponse(IPAddress i_target, ICollection<SnmpParameters> i_parameters, SnmpPreferences io_prefs, IDictionary<String, String> i_map, bool i_isAll) {
			var exception = default(Exception);
			var response = default(SmopResponse);
			var parameters = default(SnmpParameters);
			foreach (var p in i_parameters) {
				try {
					parameters = p;
					response = i_isAll
						? getResponse(i_target, p, io_prefs, i_map, getAllResponseStrategy, setAllResponseStrategy)
						: getResponse(i_target, p, io_prefs, i_map, getResponseStrategy, setResponseStrategy);
					if (response != null && ExpectedStatuses.Contains(response.Status)) {
						break;
					}
				} catch (Exception ex) {
					exception = ex;
				}
			}
			if (response == null && exception != null) {
				throw exception;
			}

			return new ResponseWithParams(
				response,
				parameters
			);
		}
		/// <summary>
		/// Same loop as the synchronous version, awaiting each attempt in turn so the parameter
		/// sets are still tried one after another.
		/// </summary>
		async Task<ResponseWithParams> getResponseAsync(IPAddress i_target, ICollection<SnmpParameters> i_parameters, SnmpPreferences io_prefs, IDictionary<String, String> i_map, bool i_isAll) {
			var exception = default(Exception);
			var response = default(SmopResponse);
			var parameters = default(SnmpParameters);
			foreach (var p in i_parameters) {
				try {
					parameters = p;
					response = i_isAll
						? await getResponseAsync(i_target, p, io_prefs, i_map, getAllResponseStrategyAsync, setAllResponseStrategy)
						: await getResponseAsync(i_target, p, io_prefs, i_map, getResponseStrategyAsync, setResponseStrategy);
					if (response != null && ExpectedStatuses.Contains(response.Status)) {
						break;
					}
				} catch (Exception ex) {
					exception = ex;
				}
			}
			if (response == null && exception != null) {
				throw exception;
			}

			return new ResponseWithParams(
				response,
				parameters
			);
		}
		/// <summary>
		/// The order of steps matters. The map is applied and the reference table is built from the
		/// fresh m_gets copy. Verification then rejects any reference that does not name a get.
		/// Gets run first because their values fill in the references that walks depend on. Nexts
		/// are run as given, since their references are neither mapped nor collected. Sets run last
		/// and receive the response so the requester can update it.
		/// </summary>
		SmopResponse getResponse(IPAddress i_target, SnmpParameters i_parameters, SnmpPreferences io_prefs, IDictionary<String, String> i_map,
			Func<IPAddress, SnmpRequester, IList<ResponseOid>> i_strategy, Func<IPAddress, SnmpRequester, SmopResponse, IList<ResponseOid>> i_strategySet) {
			var requester = i_parameters.CreateRequester(io_prefs);
			var response = new SmopResponse();
			m_gets = Gets.ToList();
			if (i_map != null) {
				mapReferences(i_map);
			}
			createReferences();
			createBinds();
			if (!verifyReferences()) {
				throw new InvalidOperationException("unresolved reference(s) exist.");
			}
			// get/getNext
			foreach (var got in i_strategy.Invoke(i_target, requester)) {
				response.Gets.Add(got);
			}
			// walk
			foreach (var w in Walks) {
				var values = walk(i_target, requester, w.Oids.ToArray());
				response.Walks.Add(new ResponseWalk() { Name = w.Name, Walk = values });
			}
			// next
			foreach (var w in Nexts) {
				var values = next(i_target, requester, w.Oids.ToArray());
				response.Nexts.Add(new ResponseNext() { Name = w.Name, Next = values });
			}
			// set
			if (Sets.Count > 0) {
				foreach (var got in i_strategySet.Invoke(i_target, requester, response)) {
					response.Sets.Add(got);
				}
			}

			return response;
		}
		/// <summary>
		/// Mirrors the synchronous execution step for step; only the get strategy, walks and nexts
		/// are awaited, while the set strategy stays synchronous.
		/// </summary>
		async Task<SmopResponse> getResponseAsync(IPAddress i_target, SnmpParameters i_parameters, SnmpPreferences io_prefs, IDictionary<String, String> i_map,
			Func<IPAddress, SnmpRequester, Task<IList<ResponseOid>>> i_strategy, Func<IPAddress, SnmpRequester, SmopResponse, IList<ResponseOid>> i_strategySet) {
			var requester = i_parameters.CreateRequester(io_prefs);
			var response = new SmopResponse();
			m_gets = Gets.ToList();
			if (i_map != null) {
				mapReferences(i_map);
			}
			createReferences();
			createBinds();
			if (!verifyReferences()) {
				throw new InvalidOperationException("unresolved reference(s) exist.");
			}
			// get/getNext
			foreach (var got in await i_strategy.Invoke(i_target, requester)) {
				response.Gets.Add(got);
			}
			// walk
			foreach (var w in Walks) {
				var values = await walkAsync(i_target, requester, w.Oids.ToArray());
				response.Walks.Add(new ResponseWalk() { Name = w.Name, Walk = values });
			}
			// next
			foreach (var w in Nexts) {
				var values = await nextAsync(i_target, requester, w.Oids.ToArray());
				response.Nexts.Add(new ResponseNext() { Name = w.Name, Next = values });
			}
			// set
			if (Sets.Count > 0) {
				foreach (var got in i_strategySet.Invoke(i_target, requester, response)) {
					response.Sets.Add(got);
				}
			}

			return response;
		}

		/// <summary>
		/// Each pass sends every get that is ready in one Get request, then delivers each result to
		/// its dependents and drops it from m_gets. A get that was waiting may become ready for the
		/// next pass. Example: A has no references and B references A; pass one sends A and writes
		/// A's value into B; pass two sends B. If gets remain but none is ready, no pass can
		/// progress, so it throws.
		/// </summary>
		IList<ResponseOid> getResponseStrategy(IPAddress i_target, SnmpRequester i_requester) {
			var gots = new List<ResponseOid>();
			while (m_gets.Count > 0) {
				var oids = getOidsWithoutReference();
				if (oids.Length == 0) {
					throw new InvalidOperationException("may be circular reference exist.");
				}

				var got = get(i_target, i_requester, oids);
				// get returns null when the requester returns no varbinds or a count that differs
				// from the number of requested OIDs.
				if (got == null) {
					throw new NotImplementedException("could not get mib oid from target.");
				}
				foreach (var r in got) {
					gots.Add(r);
					setReferenceValue(r.Name, r.GetValueAsString());
					removeFromGets(r.Name);
				}
			}
			return gots;
		}
		async Task<IList<ResponseOid>> getResponseStrategyAsync(IPAddress i_target, SnmpRequester i_requester) {
			List<ResponseOid> gots = new List<ResponseOid>();
			while (m_gets.Count > 0) {
				var oids = getOidsWithoutReference();
				if (oids.Length == 0) {
					throw new InvalidOperationException("may be circular reference exist.");
				}

				var got = await getAsync(i_target, i_requester, oids);
				if (got == null) {
					throw new NotImplementedException("could not get mib oid from target.");
				}
				foreach (var r in got) {
					gots.Add(r);
					setReferenceValue(r.Name, r.GetValueAsString());
					removeFromGets(r.Name);
				}
			}
			return gots;
		}
		/// <summary>
		/// Each ready get is sent alone with GetOne. A value is kept and delivered to dependents
		/// only when its status is NoError and its type is none of the three missing-value markers.
		/// Every get is removed from m_gets either way, so the loop still ends.
		/// </summary>
		IList<ResponseOid> getAllResponseStrategy(IPAddress i_target, SnmpRequester i_requester) {
			var gots = new List<ResponseOid>();
			while (m_gets.Count > 0) {
				var oids = getOidsWithoutReference();
				if (oids.Length == 0) {
					throw new InvalidOperationException("may be circular reference exist.");
				}

				foreach (var oid in oids) {
					var got = i_requester.GetOne(i_target, oid.Oid, oid.Name);
					if (got == null) {
						throw new NotImplementedException("could not get mib oid from target.");
					}
					if (got.Status == SmopResponse.ErrorStatus.NoError && got.Type != ResponseOid.NOSUCH && got.Type != ResponseOid.NOSUCH_INSTANCE && got.Type != ResponseOid.END_OF_MIB_VIEW) {
						gots.Add(got);
						setReferenceValue(oid.Name, got.GetValueAsString());
					}
					removeFromGets(oid.Name);
				}
			}
			return gots;
		}
		/// <summary>
		/// Awaits one GetOneAsync call at a time, with the same filtering and removal rules as the
		/// synchronous version.
		/// </summary>
		async Task<IList<ResponseOid>> getAllResponseStrategyAsync(IPAddress i_target, SnmpRequester i_requester) {
			var gots = new List<ResponseOid>();
			while (m_gets.Count > 0) {
				var oids = getOidsWithoutReference();
				if (oids.Length == 0) {
					throw new InvalidOperationException("may be circular reference exist.");
				}

				foreach (var oid in oids) {
					var got = await i_requester.GetOneAsync(i_target, oid.Oid, oid.Name);
					if (got == null) {
						throw new NotImplementedException("could not get mib oid from target.");
					}
					if (got.Status == SmopResponse.ErrorStatus.NoError && got.Type != ResponseOid.NOSUCH && got.Type != ResponseOid.NOSUCH_INSTANCE && got.Type != ResponseOid.END_OF_MIB_VIEW) {
						gots.Add(got);
						setReferenceValue(oid.Name, got.GetValueAsString());
					}
					removeFromGets(oid.Name);
				}
			}
			return gots;
		}

		/// <summary>
		/// Requested OIDs and names are split into parallel arrays, so the results are paired with
		/// names by position.
		/// </summary>
		ResponseOid[] get(IPAddress i_target, SnmpRequester i_requester, RequestOid[] i_oids) {
			var oids = i_oids.Select(o => o.Oid).ToArray();
			var names = i_oids.Select(o => o.Name).ToArray();
			var varbinds = i_requester.Get(i_target, oids);
			return varBindsToResponseOid(names, varbinds);
		}
		async Task<ResponseOid[]> getAsync(IPAddress i_target, SnmpRequester i_requester, RequestOid[] i_oids) {
			var oids = i_oids.Select(o => o.Oid).ToArray();
			var names = i_oids.Select(o => o.Name).ToArray();
			var varbinds = await i_requester.GetAsync(i_target, oids);
			return varBindsToResponseOid(names, varbinds);
		}
		/// <summary>
		/// WalkThrough gives one varbind array per row; each row is matched to the requested OIDs
		/// with the subtree-matching overload, because walked OIDs differ from the requested ones.
		/// </summary>
		ResponseOid[][] walk(IPAddress i_target, SnmpRequester i_requester, RequestOid[] i_oids) {
			var oids = i_oids.Select(o => o.Oid).ToArray();
			var names = i_oids.Select(o => o.Name).ToArray();
			var varbindsList = i_requester.WalkThrough(i_target, oids);
			return VarBindsToOids(oids, names, varbindsList);
		}
		async Task<ResponseOid[][]> walkAsync(IPAddress i_target, SnmpRequester i_requester, RequestOid[] i_oids) {
			var oids = i_oids.Select(o => o.Oid).ToArray();
			var names = i_oids.Select(o => o.Name).ToArray();
			var varbindsList = await i_requester.WalkThroughAsync(i_target, oids);
			return VarBindsToOids(oids, names, varbindsList);
		}
		/// <summary>
		/// A null result from the requester stays null and an empty result becomes an empty array;
		/// otherwise each row is converted on its own.
		/// </summary>
		ResponseOid[][] VarBindsToOids(string[] oids, string[] names, AbstractVarBind[][] varbindsList) {
			if (varbindsList != null) {
				if (varbindsList.Length == 0) {
					return new ResponseOid[][] { };
				}
				return varbindsList
					.Select(v => varBindsToResponseOid(names, oids, v))
					.ToArray();
			}
			return null;
		}
		/// <summary>
		/// GetNext results are paired with names by position only, since the returned OIDs are the
		/// successors of the requested ones.
		/// </summary>
		ResponseOid[] next(IPAddress i_target, SnmpRequester i_requester, RequestOid[] i_oids) {
			var oids = i_oids.Select(o => o.Oid).ToArray();
			var names = i_oids.Select(o => o.Name).ToArray();
			var varbinds = i_requester.GetNext(i_target, oids);
			return varBindsToResponseOid(names, varbinds);
		}
		async Task<ResponseOid[]> nextAsync(IPAddress i_target, SnmpRequester i_requester, RequestOid[] i_oids) {
			var oids = i_oids.Select(o => o.Oid).ToArray();
			var names = i_oids.Select(o => o.Name).ToArray();
			var varbinds = await i_requester.GetNextAsync(i_target, oids);
			return varBindsToResponseOid(names, varbinds);
		}

		/// <summary>
		/// A null from set (missing varbinds or a count mismatch) gives an empty list here rather
		/// than an exception.
		/// </summary>
		IList<ResponseOid> setResponseStrategy(IPAddress i_target, SnmpRequester i_requester, SmopResponse o_response) {
			var gots = new List<ResponseOid>();
			var set = this.@set(i_target, i_requester, Sets.ToArray(), ref o_response);
			if (set != null) {
				foreach (var s in set) {
					gots.Add(s);
				}
			}
			return gots;
		}

		/// <summary>
		/// One SetOne request per entry, in Sets order. Type must be a decimal integer string such
		/// as the constants above; otherwise int.Parse throws FormatException. A null result throws
		/// instead of being skipped.
		/// </summary>
		IList<ResponseOid> setAllResponseStrategy(IPAddress i_target, SnmpRequester i_requester, SmopResponse o_response) {
			var gots = new List<ResponseOid>();
			foreach (var oid in Sets) {
				var got = i_requester.SetOne(i_target, oid.Oid, oid.Name, int.Parse(oid.Type), oid.Data, ref o_response);
				if (got == null) {
					throw new NotImplementedException("could not set mib oid from target.");
				}
				gots.Add(got);
			}
			return gots;
		}

		/// <summary>
		/// Types and data are passed to the requester as strings, and o_response is passed by ref
		/// so the requester can replace or update the response object.
		/// </summary>
		ResponseOid[] set(IPAddress i_target, SnmpRequester i_requester, RequestOid[] i_oids, ref SmopResponse o_response) {
			var oids = i_oids.Select(o => o.Oid).ToArray();
			var types = i_oids.Select(o => o.Type).ToArray();
			var datas = i_oids.Select(o => o.Data).ToArray();
			var names = i_oids.Select(o => o.Name).ToArray();
			var varbinds = i_requester.Set(i_target, oids, types, datas, ref o_response);
			return varBindsToResponseOid(names, varbinds);
		}

		/// <summary>
		/// The cursor j moves forward over the requested OIDs until SnmpRequester.IsSubTreeOf
		/// accepts the pair of requested OID and varbind OID. That requested name is then used for
		/// the varbind. Because j is never reset, a row must list its varbinds in the order of the
		/// requested OIDs. Any requested OID passed over is not tried again for later varbinds in
		/// that row. If no remaining OID matches, indexing past the end of i_names throws
		/// IndexOutOfRangeException.
		/// </summary>
		ResponseOid[] varBindsToResponseOid(String[] i_names, String[] i_oids, AbstractVarBind[] i_varbinds) {
			var responseOids = new List<ResponseOid>();
			var j = 0;
			for (var i = 0; i < i_varbinds.Length; i++) {
				var varbindOid = i_varbinds[i].Oid;
				var name = default(string);
				var oid = default(uint[]);
				do {
					name = i_names[j];
					oid = SnmpRequester.StringOidToUnitOid(i_oids[j]);
					j++;
				} while (!SnmpRequester.IsSubTreeOf(oid, varbindOid));
				responseOids.Add(new ResponseOid(name, i_varbinds[i]));
			}
			return responseOids.ToArray();
		}
		/// <summary>
		/// The varbinds are paired with names by position, which is valid only when both arrays
		/// have the same length; otherwise it returns null.
		/// </summary>
		ResponseOid[] varBindsToResponseOid(String[] i_names, AbstractVarBind[] i_varbinds) {
			if (i_varbinds != null && i_varbinds.Length == i_names.Length) {
				var ros = new ResponseOid[i_names.Length];
				for (var i = 0; i < i_names.Length; i++) {
					ros[i] = new ResponseOid(i_names[i], i_varbinds[i]);
				}
				return ros;
			}
			return null;
		}

		/// <summary>
		/// References are collected from the pending gets and from walks only, so walks can depend
		/// on gets but nothing can depend on a walk's result.
		/// </summary>
		void createReferences() {
			m_referenceTable = new List<KeyValuePair<String, String>>();
			foreach (var g in m_gets) {
				foreach (var r in g.GetReferences()) {
					m_referenceTable.Add(new KeyValuePair<String, String>(g.Name, r));
				}
			}
			foreach (var w in Walks) {
				foreach (var r in w.GetReferences()) {
					m_referenceTable.Add(new KeyValuePair<String, String>(w.Name, r));
				}
			}
		}

		/// <summary>
		/// Duplicates are dropped, so a name referenced by several gets or walks is delivered once
		/// and then removed.
		/// </summary>
		void createBinds() {
			m_references = m_referenceTable.Select(r => r.Value).Distinct().ToList();
		}

		/// <summary>
		/// Every referenced name must be the name of a get. Example: if B references "A" and no get
		/// is named A, the difference holds "A" and the execution throws before any request is
		/// sent.
		/// </summary>
		bool verifyReferences() {
			// names of the gets
			var gets = m_gets.Select(o => o.Name).ToList();
			// search references not in m_gets
			var diff = m_references.Except(gets).ToArray();
			return diff.Length == 0;
		}

		/// <summary>
		/// Every map entry is offered to every pending get and walk by reference name, before the
		/// reference table is built.
		/// </summary>
		void mapReferences(IDictionary<String, String> i_map) {
			foreach (var refName in i_map.Keys) {
				foreach (var g in m_gets) {
					g.SetRefValue(refName, i_map[refName]);
				}
				foreach (var w in Walks) {
					w.SetRefValue(refName, i_map[refName]);
				}
			}
		}

		/// <summary>
		/// A get is ready when HasReference reports no outstanding reference.
		/// </summary>
		RequestOid[] getOidsWithoutReference() {
			return m_gets.Where(g => !g.HasReference()).ToArray();
		}

		/// <summary>
		/// Returns the names of the gets and walks that reference i_target.
		/// </summary>
		IList<String> getReferenceSources(String i_target) {
			return m_referenceTable.Where(r => r.Value == i_target).Select(r => r.Key).ToList();
		}

		/// <summary>
		/// Returns the names referenced by the get or walk called i_source.
		/// </summary>
		IList<String> getReferenceTargets(String i_source) {
			return m_referenceTable.Where(r => r.Key == i_source).Select(r => r.Value).ToList();
		}

		/// <summary>
		/// The value is delivered only while i_name is still pending. It is written into every get
		/// and walk that references that name, and then the name is removed from the pending list.
		/// A later result with the same name is therefore not written again.
		/// </summary>
		void setReferenceValue(String i_name, String i_value) {
			if (m_references.Contains(i_name)) {
				var referenceSource = getReferenceSources(i_name);
				foreach (var g in m_gets) {
					if (referenceSource.Contains(g.Name)) {
						g.SetRefValue(i_name, i_value);
					}
				}
				foreach (var w in Walks) {
					if (referenceSource.Contains(w.Name)) {
						w.SetRefValue(i_name, i_value);
					}
				}
				m_references.Remove(i_name);
			}
		}

		/// <summary>
		/// First throws InvalidOperationException if no pending get has this name; when names are
		/// duplicated, each call removes one match.
		/// </summary>
		void removeFromGets(String i_name) {
			var get = m_gets.First(o => o.Name == i_name);
			m_gets.Remove(get);
		}

		/// <summary>
		/// One line per get, walk and set in that order; Nexts are not included in the text.
		/// </summary>
		override public String ToString() {
			var sb = new StringBuilder();
			foreach (var get in Gets) {
				sb.Append(get.ToString()).Append(Environment.NewLine);
			}
			foreach (var w in Walks) {
				sb.Append(w.ToString()).Append(Environment.NewLine);
			}
			foreach (var set in Sets) {
				sb.Append(set.ToString()).Append(Environment.NewLine);
			}
			return sb.ToString();
		}
	}
}
