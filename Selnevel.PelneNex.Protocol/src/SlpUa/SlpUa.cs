namespace Selnevel.PelneNex.Protocol.SlpUa
{
	using System;
	using System.Net;
	using System.Collections.Generic;

	using Selnevel.PelneNex.Protocol.Slp.Message;
	using Selnevel.PelneNex.Protocol.Slp.Utility;

	/// <summary>
	/// User Agent for calling the SLP function.
	/// </summary>
	public class SlpUa
	{
		#region Constants

		///-------------------------------------------------------------------------------
		/// <summary>IPv4 Multicast Address</summary>
		///-------------------------------------------------------------------------------
		public static IPAddress IPv4MulticastAddress = IPAddress.Parse( "239.255.255.253" );
		
		///-------------------------------------------------------------------------------
		/// <summary>IPv6 Multicast Address(site-local )</summary>
		///-------------------------------------------------------------------------------
		public static List<string> IPv6MulticastAddress = new List<string>() 
		{
			"FF02::116",
			"FF02::1:12F7",
			"FF02::1:134C",
			"FF02::1:1075",
			"FF02::1:11D8",
			"FF0E::116",
			"FF0E::1:12F7",
			"FF0E::1:134C",
			"FF0E::1:1075",
			"FF0E::1:11D8",
		};

		///-------------------------------------------------------------------------------
		/// <summary>Request Language</summary>
		///-------------------------------------------------------------------------------
		private string m_language;
		
		///-------------------------------------------------------------------------------
		/// <summary>Time to live of packet(Multicast:01, Unicast:64)</summary>
		///-------------------------------------------------------------------------------
		private Int16 m_ttl;

		///-------------------------------------------------------------------------------
		/// <summary>Waiting for Timeout for the response</summary>
		///-------------------------------------------------------------------------------
		private int m_timeout;

		///-------------------------------------------------------------------------------
		/// <summary>Request Packet to Multicast/Unicast</summary>
		///-------------------------------------------------------------------------------
		private bool m_bMulticast;

		///-------------------------------------------------------------------------------
		/// <summary>receiver SLP-DA address</summary>
		///-------------------------------------------------------------------------------
		private IPAddress m_ipAddress;

		///-------------------------------------------------------------------------------
		/// <summary>slp default port</summary>
		///-------------------------------------------------------------------------------
		private int SLP_PORT = 427;
		
		#endregion

		#region Constructors
		
		///-------------------------------------------------------------------------------
		/// <summary>Constructor</summary>
		/// <param name="i_language">Request Language</param>
		///-------------------------------------------------------------------------------
		public SlpUa( string i_language )
		{
			// The language is stored as given, without a null check, and goes into every request
			// this instance builds.
			m_language = i_language;
		}
		
		#endregion

		#region Public methods
		
		///-------------------------------------------------------------------------------
		/// <summary>Transmit SrvRqt packet and get SrvRply packet</summary>
		/// <param name="i_serviceType">Request Service Type</param>
		/// <param name="i_scopeList">Request Scope List</param>
		/// <remarks>Target IP address have to set if unicast request.</remarks>
		/// <return>Address of responser List(response from Unicast is none recode list.)</return>
		///-------------------------------------------------------------------------------
		public IList<IPAddress> SrvRqst( string i_serviceType, IList<string> i_scopeList )
		{
			// Empty service types or scope lists are not rejected; only null is.
			if ( i_serviceType == null || i_scopeList == null )
			{
				throw new System.ArgumentNullException();
			}

			// The multicast flag goes into the encoded request as well as choosing the transport,
			// so set RequestMulticast before calling.
			ServiceRequest service_request = new ServiceRequest( i_serviceType, i_scopeList, m_language, m_bMulticast );

			IList<IPAddress> srv_response = new List<IPAddress>();
			try
			{
				// Reply bodies are not decoded here; every address that answered counts as a
				// responder, whatever it sent.
				foreach ( KeyValuePair<IPAddress, byte[]> message in this.sendMessage( service_request.EncodeSrvRqstMessage() ) )
				{
					// response
					srv_response.Add( message.Key );
				}
			}
			catch ( System.Net.Sockets.SocketException ex )
			{
				// Only a socket timeout is treated as "no answer". sendMessage throws before any
				// address is added, so a timeout yields an empty list. Any other socket error
				// reaches the caller.
				if (System.Net.Sockets.SocketError.TimedOut != ex.SocketErrorCode)
				{
					// rethrow
					throw;
				}
			}

			// The result is never null; with no responders it is an empty list.
			return srv_response;
		}

		///-------------------------------------------------------------------------------
		/// <summary>Transmit AttributeRequest packet and get AttributeReply packet</summary>
		/// <param name="i_serviceType">Request Service Type</param>
		/// <param name="i_scopeList">Request Scope List</param>
		/// <param name="i_tags">Request Attribute Tags</param>
		/// <remarks>Target IP address have to set if unicast request.</remarks>
		/// <return>Address of responser and Attribute List(response from Unicast is one recode dictionary.)</return>
		///-------------------------------------------------------------------------------
		public Dictionary<IPAddress, Dictionary<string, string>> AttrRqst( string i_serviceType, IList<string> i_scopeList, IList<string> i_tags )
		{
			if ( i_serviceType == null || i_scopeList == null || i_tags == null )
			{
				throw new System.ArgumentNullException();
			}

			// new Uri throws UriFormatException unless the service type parses as an absolute URI,
			// so a bare type name fails before anything is sent.
			AttributeRequest srvLoc_attribute_request = new AttributeRequest(
				new Uri( i_serviceType ), i_scopeList, i_tags, m_language, m_bMulticast );

			// Unlike SrvRqst, a socket timeout here is not caught and reaches the caller as a
			// SocketException.
			Dictionary<IPAddress, byte[]> responseList = this.sendMessage( srvLoc_attribute_request.EncodeAttrRqstMessage() );

			Dictionary<IPAddress, Dictionary<string, string>> attreply = new Dictionary<IPAddress, Dictionary<string, string>>();

			// get Response
			foreach(KeyValuePair<IPAddress, byte[]> response in responseList)
			{
				// Replies that fail to decode or carry another function ID are dropped silently,
				// so the result can have fewer entries than responders.
				ISLPMessage slp_response = SLPDecodeFactory.GetSLPMessage( response.Value );
				if ( slp_response != null && AttributeReply.FUNCTIONID_ATTRRPLY == slp_response.SLPHeader.FunctionID )
				{
					// Keys come from the sendMessage dictionary and are already unique, so Add
					// cannot hit a duplicate key.
					attreply.Add( response.Key, ( (AttributeReply)slp_response ).AttrList );
				}
			}

			return attreply;
		}
		#endregion

		#region Properties
		///-------------------------------------------------------------------------------
		/// <summary>Time to live(TTL)   Multicast:01  Unicast:1-255</summary>
		///-------------------------------------------------------------------------------
		public Int16 TTL
		{
			get { return m_ttl; }
			set { m_ttl = value; }
		}

		///-------------------------------------------------------------------------------
		/// <summary>Receive Timeout</summary>
		///-------------------------------------------------------------------------------
		public int Timeout
		{
			get { return m_timeout; }
			set { m_timeout = value; }
		}
		
		///-------------------------------------------------------------------------------
		/// <summary>Request Destination</summary>
		///-------------------------------------------------------------------------------
		public IPAddress Destination
		{
			get { return m_ipAddress; }
			set { m_ipAddress = value; }
		}

		///-------------------------------------------------------------------------------
		/// <summary>Request Packet to Multicast</summary>
		///-------------------------------------------------------------------------------
		public bool RequestMulticast
		{
			get { return m_bMulticast; }
			set { m_bMulticast = value; }
		}

		#endregion

		#region Private methods
		///-------------------------------------------------------------------------------
		/// <summary>sendMessage (must be format SLPMessage DLL)</summary>
		/// <param name="i_message">SLP Message(byte[])</param>
		/// <remarks>auto change unicast or multicast</remarks>
		/// <return>remote hostAddress, byte code </return>
		///-------------------------------------------------------------------------------
		private Dictionary<IPAddress, byte[]> sendMessage( byte[] i_message )
		{
			// Destination, Timeout and TTL are read as they are now on every call. If they were
			// never set they are null or 0, and those values go straight to the transport.
			if (m_bMulticast)
			{
				return Multicast.SendMessage(SLP_PORT, Destination, i_message, Timeout, TTL);
			}
			else
			{
				return Unicast.SendMessage(SLP_PORT, Destination, i_message, Timeout, TTL);
			}

		}
		#endregion
	}
}
