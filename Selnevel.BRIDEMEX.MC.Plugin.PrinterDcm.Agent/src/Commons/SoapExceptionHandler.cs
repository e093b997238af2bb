namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons
{
    /// <summary>
    /// The message of a device's SOAP fault (DCM, ABM) for a subtask's result.
    /// </summary>
    public static class SoapExceptionHandler
    {
        /// <summary>
        /// The fault's detail text; a fault without one gives the service's generic SOAP error.
        /// </summary>
        public static string GetErrorMessage(string i_detail, string i_service)
        {
            return string.IsNullOrWhiteSpace(i_detail) ? i_service + ":soap.message.error" : i_detail.Trim();
        }
    }
}
