namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Agent.FirmwareUpdate
{
    /// <summary>
    /// アップデート要求結果
    /// </summary>
    public class UpdateRequestResult
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_deliveryId">配信ID</param>
        /// <param name="i_serialNumber">登録情報のシリアル番号</param>
        public UpdateRequestResult(long i_deliveryId, string i_serialNumber)
        {
            // Filled from the subtask contents JSON in non-batch runs; only DeliveryId is read by
            // the subtask.
            SerialNumber = i_serialNumber; //登録情報のシリアル番号
            DeliveryId = i_deliveryId;     //配信ID
        }

        /// <summary>
        /// 配信Id
        /// </summary>
        public long DeliveryId { get; set; }
        /// <summary>
        /// 登録情報のシリアル番号
        /// </summary>
        public string SerialNumber { get; set; }
    }
}
