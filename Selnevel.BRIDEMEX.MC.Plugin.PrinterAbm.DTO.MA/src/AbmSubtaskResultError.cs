/*
 * Gathers fixed error key strings for abm subtasks, with one static read-only property per failure
 * case. Every key begins with abm:subtask.log. and ends with .error. A caller passes a property's
 * value wherever such a key is needed instead of typing the literal.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA
{
    public static class AbmSubtaskResultError
    {
        /// <summary>
        /// Each property is expression-bodied with no setter, so every read returns the same
        /// literal; a new case is one more property written the same way.
        /// </summary>
        public static string CreateAbmControllerErrorStr => "abm:subtask.log.create.controller.error";
        public static string AddressCountOverLimitErrorStr => "abm:subtask.log.address.over.limit.error";
        public static string AddressInputOverLimitErrorStr => "abm:subtask.log.address.input.over.limit.error";
        public static string AddressNotAsciiErrorStr => "abm:subtask.log.address.input.not.ascii.error";
        /// <summary>
        /// This key differs from MultipleAddressBookLinkRelationErrorStr only in addlist versus
        /// addressbook, so the two must not be swapped.
        /// </summary>
        public static string AddressMultipleLinkErrorStr => "abm:subtask.log.multiple.addlist.link.relation.error";
        public static string NotSupportAddressGroupErrorStr => "abm:subtask.log.addressgroup.notsupport.error";
        public static string MultipleAddressBookLinkRelationErrorStr => "abm:subtask.log.multiple.addressbook.link.relation.error";
        public static string EndpointListenErrorStr => "abm:subtask.log.endpoint.listen.error";
        public static string AbmAbilityNotSupportErrorStr => "abm:subtask.log.abm.not.support.error";
        public static string AbmBackupFailErrorStr => "abm:subtask.log.abm.backup.fail.error";
        public static string AbmDistributeFailErrorStr => "abm:subtask.log.abm.distribute.fail.error";
        public static string EnableAccessToAbkFailErrorStr => "abm:subtask.log.enable.access.to.abk.fail.error";
        public static string EnableAccessToAbkRebootFailErrorStr => "abm:subtask.log.enable.access.to.abk.reboot.fail.error";
        public static string XmlConvertFailErrorStr => "abm:subtask.log.xml.convert.fail.error";
    }
}
