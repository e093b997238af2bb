/*
 * Delivery states, each pinned to an explicit integer value.
 */
namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    public enum DeliveryStatus
    {
        WaitCom = 0,
        New = 1,
        DeliveryWait = 2,
        Receiving = 3,
        Received = 4,
        Updating = 5,
        Complete = 6,
        Error = 7,
        Cancel = 8,
        /// <summary>
        /// Negative values sit apart from the zero-to-eight sequence above.
        /// </summary>
        NotExist = -1,
        UpdateUnnecessary = -2,
        PreDeliveryError = -3,
    }
}
