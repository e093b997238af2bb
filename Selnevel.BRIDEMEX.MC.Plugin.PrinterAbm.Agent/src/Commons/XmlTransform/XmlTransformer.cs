using Selnevel.BRIDEMEX.Protocol.Config.Abm.Data;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.Commons.XmlTransform
{
    /// <summary>
    /// Generic Class of xml Transformer
    /// </summary>
    /// <typeparam name="T">xml Transformer Class</typeparam>
    public class XmlTransformer<T> where T : IXmlTransformer, new()
    {
        /// <summary>
        /// instance of xml transformer.
        /// </summary>
        private T t;

        /// <summary>
        /// Initializes a new instance of the XmlTransformer class
        /// </summary>
        public XmlTransformer()
        {
            // The new() constraint lets each transformer type be created without arguments.
            this.t = new T();
        }

        /// <summary> 
        /// Get Character code of device
        /// </summary>
        /// <param name="wcp">win code page</param>
        /// <returns>character code of device</returns>
        private string GetCharSet(WinCodePage wcp)
        {
            // Values outside the listed code pages fall back to UTF-8.
            switch (wcp)
            {
                case WinCodePage.Correspond2EasternEurope:
                    return "WCP1250";
                case WinCodePage.CorrespondCyricCharacters:
                    return "WCP1251";
                case WinCodePage.CorrespondEuropeanLanguages:
                    return "WCP1252";
                case WinCodePage.CorrespondGreek:
                    return "WCP1253";
                case WinCodePage.CorrespondSimplifiedChinese:
                    return "GB18030";
                case WinCodePage.CorrespondtoJapanese:
                    return "SJIS";
                case WinCodePage.CorrespondToKoreanGothic:
                    return "KSC5601";
                case WinCodePage.CorrespondTraditionalChinese:
                    return "BIG5";
                default:
                    return "UTF-8";
            }
        }
    }
}
