namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// Ids of the updateType entries sent with a delivery (ConstCommon.CODE_UPDATE_ID_*).
    /// </summary>
    public enum UpdateTypeKinds : int
    {
        UpdateMethod = 1,
        XptKind = 2
    }

    /// <summary>
    /// Update method values (ConstCommon.CODE_UP_DIFF_*: 1 installs everything).
    /// </summary>
    public enum UpdateTypeUpdMthd : int
    {
        OVER_WRITE = 1
    }

    /// <summary>
    /// Expansion type of a device: a CONTENTS_LIST_VER component means list exchange.
    /// </summary>
    public enum UpdateTypeXptKind : int
    {
        XPT_NONE = 0,
        XPT_LIST = 1
    }

    /// <summary>
    /// Diff compatibility of a base set (CompatibilityValue: Off = 1 means overwrite install).
    /// </summary>
    public enum CompatibilityDiff : int
    {
        OverwriteInstall = 1
    }

    /// <summary>
    /// AllUpdate attribute of a rule file (ConstCommon.CODE_ATTRIBUTE_ALL_UPDATE_ON).
    /// </summary>
    public enum RuleFileKind : int
    {
        Update = 1
    }
}
