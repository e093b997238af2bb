namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds {

    /// <summary>
    /// The result every CdsService call answers with (resultCode 0x0101xxxx is success; 048 reads
    /// result.resultCode of testCommunication).
    /// </summary>
    public partial class responseType {

        public int resultCode;

        public string details;

        public string message;

        public System.DateTime timestamp;
    }

    public partial class communicationResponseType {

        public responseType result;
    }

    public partial class deviceVersionInfoResponseType {

        public responseType result;
    }

    public partial class deliveryStatusInfoResponseType {

        public responseType result;
    }
}
