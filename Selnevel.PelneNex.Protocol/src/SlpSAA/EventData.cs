/*
 * Pairs one received SAAdvertisement with the endpoint it came from and the time it arrived. All
 * three values are set once in the constructor, and the private setters keep them read-only to
 * callers afterward.
 */
namespace Selnevel.PelneNex.Protocol.SlpSAA
{
	using System;
	using System.Net;
	using Selnevel.PelneNex.Protocol.Slp.Message;

	///----------------------------------------------------------------------------
	/// <summary>
	/// Class EventData
	/// </summary>
	///----------------------------------------------------------------------------
	public class EventData
	{
		///----------------------------------------------------------------------------
		/// <summary>
		/// CONSTRUCT
		/// </summary>
		/// <param name="i_endPoint">IPEndPoint</param>
		/// <param name="i_data">SAAadvertisement</param>
		/// <param name="i_rcvTime">Receive Time</param>
		///----------------------------------------------------------------------------
		public EventData(IPEndPoint i_endPoint,SAAdvertisement i_data, DateTime i_rcvTime)
		{
			// Arguments are stored as given with no checks, so a null endpoint or message passes
			// through unchanged.
			this.RcvEndPoint = i_endPoint;
			this.RcvSAAMessage = i_data;
			this.RcvDateTime = i_rcvTime;
		}

		///----------------------------------------------------------------------------
		/// <summary>
		/// Candidate
		/// </summary>
		///----------------------------------------------------------------------------
        public IPEndPoint RcvEndPoint { get; private set; }
        public SAAdvertisement RcvSAAMessage { get; private set; }
        /// <summary>
        /// Holds the time the caller passed in; nothing here reads the clock.
        /// </summary>
        public DateTime RcvDateTime { get; private set; }
	}
}
