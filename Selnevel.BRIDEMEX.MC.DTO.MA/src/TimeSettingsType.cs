/*
 * Timing choice; Specify takes the implicit value one, following Immediate.
 */
namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    public enum TimeSettingsType
    {
        Immediate = 0,
        Specify
    }
}
