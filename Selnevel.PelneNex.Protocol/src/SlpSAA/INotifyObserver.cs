namespace Selnevel.PelneNex.Protocol.SlpSAA
{
	using System;
	using System.Net;
	using System.Collections.Generic;

	///----------------------------------------------------------------------------
	/// <summary>
	/// SLP Notify ObserverIF
	/// </summary>
	///----------------------------------------------------------------------------
	public interface INotifyObserver
	{

		///----------------------------------------------------------------------------
		/// <summary>
		/// AttributeStatus Changed Event
		/// </summary>
		/// <param name="i_source">IPAddress </param>
		/// <param name="i_url">URL</param>
		/// <param name="i_rcvTime">Receive Time</param>
		/// <param name="i_attr">Attribute Tag List</param>
		///----------------------------------------------------------------------------
		void Received(IPEndPoint i_source, string i_url, DateTime i_rcvTime , Dictionary<string, string> i_attr );

	}
}
