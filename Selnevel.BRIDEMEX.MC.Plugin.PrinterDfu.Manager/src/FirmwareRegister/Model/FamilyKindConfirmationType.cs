/*
 * Three confirmation outcomes: none, same code and case with another family kind, or another case
 * name.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Model
{
    public enum FamilyKindConfirmationType
    {
        // 確認不要
        NoNeedConfirmation,
        // 同じ機種コード、ケース名で、ファミリ種類が違うとき
        ConfirmSameCase,
        // ケース名が違うとき
        ConfirmDifferentCase
    }
}
