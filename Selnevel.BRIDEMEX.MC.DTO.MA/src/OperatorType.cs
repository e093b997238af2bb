/*
 * Operator kinds, numbered explicitly from Undefined at zero through six.
 */
namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    public enum OperatorType
    {
        Undefined = 0,
        Cds = 1,
        Updater = 2,
        Ugw = 3,
        Serviceman = 4,
        User = 5,
        Periodicup = 6
    }
}
