/*
 * Overall outcome of a registration: success, failure or partial success, stored as 0, 1 and 2.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Model
{
    public enum RegisterResult
    {
        /// <summary>成功</summary>
        Succeeded = 0,

        /// <summary>失敗</summary>
        Failed = 1,

        /// <summary>一部失敗</summary>
        PartlySucceeded = 2
    }
}
