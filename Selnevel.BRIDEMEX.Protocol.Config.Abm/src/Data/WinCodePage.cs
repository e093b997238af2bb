namespace Selnevel.BRIDEMEX.Protocol.Config.Abm.Data
{
    /// <summary>
    /// Windows code page of an address book file (the WCP attribute).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.81.0")]
    [System.SerializableAttribute()]
    public enum WinCodePage
    {
        ASCII,
        SHIFT_JIS,
        KS_C_5601,
        UTF_8_FOR_XPT_COMPATIBILITY,
        CorrespondEuropeanLanguages,
        Correspond2EasternEurope,
        CorrespondCyricCharacters,
        CorrespondGreek,
        CorrespondtoJapanese,
        CorrespondToKoreanGothic,
        CorrespondSimplifiedChinese,
        CorrespondTraditionalChinese,
    }
}
