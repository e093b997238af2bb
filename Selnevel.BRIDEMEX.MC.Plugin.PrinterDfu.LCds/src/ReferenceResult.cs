namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds {

    /// <summary>
    /// The result every CdsService call answers with; DfusController reads result.resultCode of
    /// testCommunication (0x01010000 is success).
    /// </summary>
    public partial class responseType {

        public int resultCode;
    }

    public partial class communicationResponseType {

        public responseType result;
    }
}
