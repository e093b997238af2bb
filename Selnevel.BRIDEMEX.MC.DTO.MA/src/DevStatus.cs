/*
 * Device states pinned to explicit integers from zero through five.
 */
namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    public enum DevStatus
    {
        Down = 0,
        Up = 1,
        Sleep = 2,
        Unknown = 3,
        Noresponse = 4,
        Conflict = 5,
    }
}
