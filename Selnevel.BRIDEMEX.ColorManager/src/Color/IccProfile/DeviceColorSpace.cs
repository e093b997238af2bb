using Selnevel.BRIDEMEX.ColorManager.Cpca;

namespace Selnevel.BRIDEMEX.ColorManager.Color.IccProfile
{
    /// <summary>
    /// The printer's value for a data colour space it has no counterpart of (IccProfile.D_ColorSpace).
    /// </summary>
    internal static class DeviceColorSpace
    {
        public const IccProfileInfo.ProfileColorSpace DEICC_N = IccProfileInfo.ProfileColorSpace.Error;
    }

    /// <summary>
    /// The printer's value for a profile class it has no counterpart of (IccProfile.D_Class).
    /// </summary>
    internal static class DeviceClass
    {
        public const IccProfileInfo.ProfileClass DEICC_CLASS_NT = IccProfileInfo.ProfileClass.Error;
    }
}
