namespace Selnevel.PelneNex.Protocol.Slp.Message
{
	
	/// <summary>
	/// Top interface Of SLP Message
	/// </summary>
	public interface ISLPMessage
	{
		/// <summary>
		/// SLP Message header
		/// </summary>
		SlpHeader SLPHeader { get; set; }
		
	}
}
