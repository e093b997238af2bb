namespace Selnevel.BRIDEMEX.MC.CdsService.WS.Common
{
    /// <summary>
    /// Constants shared by the CDS side for its exchanges with the GW side.
    /// </summary>
    public static class WsCommonConst
    {
        /// <summary>
        /// HTTP protocol
        /// </summary>
        public const string HTTP_PROTOCOL_HTTP = "http";

        /// <summary>
        /// HTTPS protocol
        /// </summary>
        public const string HTTP_PROTOCOL_HTTPS = "https";
        
        /// <summary>
        /// Template of HTTP requests URL
        /// Thead format
        /// [http/https] :// [Host] :[Port] / [API-Path] /
        /// </summary>
        public const string HTTP_URL_FMT_COMMON = "{0}://{1}:{2}/{3}/";


        /// <summary>
        /// 装置ファームウェアバージョン一括取得要求の最大件数（CDSサーバとGWサーバ間）
        /// </summary>
        public const int GET_DEVICE_VER_REQUEST_MAX_DEVICE_COUNT = 100;

        /// <summary>
        /// 装置配信状態一括取得要求の最大件数（CDSサーバとGWサーバ間）
        /// </summary>
        public const int GET_DELIVERY_STS_REQUEST_MAX_DEVICE_COUNT = 100;

        #region Url

        public const string URL_CDS = "cds";         

        /// <summary>
        ///  WS request dest data band API
        /// </summary>
        public const string STORAGE_API_PATH = "api/v1/storages";

        /// <summary>
        /// This path segment is used without a leading or trailing slash.
        /// </summary>
        public const string AGENT_STORAGE_API_PATH = "cache";

        #endregion

        #region DeliveryTimeout

        /// <summary>
        /// The default is 120 minutes, which is 2 hours. The type is long, so the value needs a
        /// cast wherever an int is required.
        /// </summary>
        public const long DELIVERY_TIMEOUT_MINUTES = 120;

        #endregion
        /// <summary>
        /// Owner and key that name the local configuration entry for the delivery timeout.
        /// </summary>
        public const string LOCAL_CONFIG_OWNER = "cdsService";
        public const string LOCAL_CONFIG_KEY_DELIVERY_TIMEOUT = "DeliveryTimeoutMinutes";

    }
}
