/*
 * License classification enums; LicenseCategory's later members take the implicit values 1 and 2.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model
{
    public enum LicenseType
    {
        Others = 0,
        S1 = 1
    };

    public enum LicenseCategory
    {
        ApplicationProduct = 0,
        OptionProduct ,
        OptionPackage
    };
}
