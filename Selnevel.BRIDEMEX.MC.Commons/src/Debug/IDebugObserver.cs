namespace Selnevel.BRIDEMEX.MC.Commons.Debug
{
    /// <summary>
    /// Interface to observe internal status.
    /// 
    /// Each library/service should implement this interface to output current status (including attributes etc.)
    /// and register to RemoteCommandClient (MC.Debug.RemoteCommandClient).
    /// </summary>
    public interface IDebugObserver
    {
        /// <summary>
        /// Interface to observe internal status.
        /// </summary>
        /// <returns>Output string.</returns>
        string Observe();
    }
}
