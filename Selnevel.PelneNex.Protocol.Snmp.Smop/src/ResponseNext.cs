/*
 * Pairs a serializable name with its response OIDs, finds one OID by exact name, and renders them
 * all as indented text.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
	[Serializable]
	[DataContract]
	public class ResponseNext
	{
		[DataMember]
		public string Name
		{
			get;
			set;
		}


		[DataMember]
		public ResponseOid[] Next
		{
			get;
			set;
		}


		public static ResponseOid Find(ResponseOid[] i_oids, String i_string)
		{
			try
			{
				// First throws InvalidOperationException when nothing matches; the catch turns
				// that miss into null.
				return i_oids.First(o => o.Name == i_string);
			}
			catch (InvalidOperationException)
			{
				return null;
			}
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(Name).Append(":").Append(Environment.NewLine);
			foreach (ResponseOid oid in Next)
			{
				// One leading space indents each OID under the name line.
				sb.Append(" ").Append(oid.ToString()).Append(Environment.NewLine);
			}

			return sb.ToString();
		}
	}
}
