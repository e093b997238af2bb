/*
 * Converts a printer security policy between a nested XML document tree and a flat
 * SecurityPolicyBase that holds indexed switch, number and text slots. The nested classes form the
 * tree that XmlSerializer reads and writes, and each leaf is an element object whose XmlValue
 * carries one setting. ToSecurityPolicy copies each leaf into its slot, and FromSecurityPolicy
 * writes each slot back to the same leaf. Three static path tables name the leaf behind each slot
 * index. The tables and both methods share one hand-written numbering that nothing derives, so a
 * new setting must be added to the tree, its table and both methods at matching positions.
 */
using System;
using System.Xml.Serialization;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    /// <summary>
    /// The class declares no constructor, so the implicit one runs the initializer of
    /// SecurityPolicySettings, which builds every group and leaf below it. An instance created with
    /// new therefore already has a complete tree with each leaf in its constructed state, and
    /// ToSecurityPolicy can be called on it before any XML has been read into it.
    /// </summary>
    public class DcmSecurityPolicySettingsV1 : DcmRoot, IDcmSecurityPolicySettings
    {
        #region 类型表

        /// <summary>
        /// Switch paths sorted by path. The position in this array is the slot index used by
        /// SetBool and GetBool in both conversion methods. Inserting, removing or reordering an
        /// entry shifts every later index, so the two methods must be renumbered to match.
        /// </summary>
        static readonly string[] _bools = new string[]
            {
             "SecurityPolicySettings.Authentication.Login.Prohibit.GuestUser",
             "SecurityPolicySettings.Authentication.PasswordOperation.Prohibit.DefaultPassword",
             "SecurityPolicySettings.Authentication.PasswordOperation.Prohibit.PasswordCache",
             "SecurityPolicySettings.Authentication.PasswordOperation.Prohibit.RemoteAccessByDefaultPassword",
             "SecurityPolicySettings.Authentication.PasswordSettings.Forced.UseLowercaseChar",
             "SecurityPolicySettings.Authentication.PasswordSettings.Forced.UseNumeric",
             "SecurityPolicySettings.Authentication.PasswordSettings.Forced.UseSymbol",
             "SecurityPolicySettings.Authentication.PasswordSettings.Forced.UseUppercaseChar",
             "SecurityPolicySettings.Authentication.PasswordSettings.Prohibit.Dmc3ConsecutiveChar",
             "SecurityPolicySettings.Interface.Usb.Prohibit.UsbDevicePort",
             "SecurityPolicySettings.Interface.Usb.Prohibit.UsbMassStorage",
             "SecurityPolicySettings.Interface.WirelessLan.Prohibit.DirectConnect",
             "SecurityPolicySettings.Interface.WirelessLan.Prohibit.InfraMode",
             "SecurityPolicySettings.Job.Print.Forced.AuthenticationPrint",
             "SecurityPolicySettings.Job.Send.Forced.FaxNumberCheck",
             "SecurityPolicySettings.Job.Send.Prohibit.FaxTransfer",
             "SecurityPolicySettings.Job.Send.Prohibit.UnknownAddress",
             "SecurityPolicySettings.KeyManagement.Cipher.Prohibit.WeakEncryption",
             "SecurityPolicySettings.KeyManagement.Cipher.Prohibit.WeakEncryptionKeyCertCrl",
             "SecurityPolicySettings.KeyManagement.Store.Forced.StrongKeyStore",
             "SecurityPolicySettings.Logging.Acquire.Forced.AccessLog",
             "SecurityPolicySettings.Network.Communication.Forced.SmbWebdavServerDigitalSignature",
             "SecurityPolicySettings.Network.Communication.Forced.SslServerSignatureVerification",
             "SecurityPolicySettings.Network.Communication.Prohibit.PlainPassword",
             "SecurityPolicySettings.Network.Communication.Prohibit.Snmpv1",
             "SecurityPolicySettings.Network.Port.Prohibit.Bmlinks",
             "SecurityPolicySettings.Network.Port.Prohibit.Cpca",
             "SecurityPolicySettings.Network.Port.Prohibit.Ftp",
             "SecurityPolicySettings.Network.Port.Prohibit.Ipfax",
             "SecurityPolicySettings.Network.Port.Prohibit.Ipp",
             "SecurityPolicySettings.Network.Port.Prohibit.Lpd",
             "SecurityPolicySettings.Network.Port.Prohibit.Mdns",
             "SecurityPolicySettings.Network.Port.Prohibit.Raw",
             "SecurityPolicySettings.Network.Port.Prohibit.RemoteOperation",
             "SecurityPolicySettings.Network.Port.Prohibit.Slp",
             "SecurityPolicySettings.Network.Port.Prohibit.Smb",
             "SecurityPolicySettings.Network.Port.Prohibit.Smtp",
             "SecurityPolicySettings.Network.Port.Prohibit.Snmp",
             "SecurityPolicySettings.Network.Port.Prohibit.Wsd",
             "SecurityPolicySettings.Storage.Data.Forced.EraseRemainingData" };

        /// <summary>
        /// Number paths. The position here is the slot index for SetNum and GetNum. The same
        /// ordering rule applies as for the switch table.
        /// </summary>
        static readonly string[] _nums = new string[]
            {
             "SecurityPolicySettings.Authentication.LockoutSettings.Forced.Lockout.LockoutInterval",
             "SecurityPolicySettings.Authentication.LockoutSettings.Forced.Lockout.RetryTimes",
             "SecurityPolicySettings.Authentication.Login.Forced.Timeout",
             "SecurityPolicySettings.Authentication.PasswordSettings.Forced.MinPasswordLength",
             "SecurityPolicySettings.Authentication.PasswordSettings.Forced.PasswordExpirationDate" };

        /// <summary>
        /// Text paths. The position here is the slot index for SetStr and GetStr. Slots 1 and 2
        /// also make up the version string built in ToSecurityPolicy.
        /// </summary>
        static readonly string[] _strs = new string[]
            {
             "SecurityPolicySettings.Logging.Acquire.Forced.Sntp",
             "SecurityPolicySettings.Policy.MajorVersion",
             "SecurityPolicySettings.Policy.MinorVersion" };

        /// <summary>
        /// Returns the shared static array itself, not a copy. Writing to an element changes the
        /// table for every caller.
        /// </summary>
        public static string[] Bools
        {
            // Index i of the returned array names the leaf that ToSecurityPolicy fills with
            // SetBool(i) and FromSecurityPolicy reads with GetBool(i). For example, index 27 holds
            // the Network.Port.Prohibit.Ftp path, and that is the leaf both methods use for slot
            // 27. The array has 40 entries, so valid indices run from 0 to 39.
            get
            {
                return _bools;
            }
        }

        /// <summary>
        /// Returns the shared static array, as Bools does.
        /// </summary>
        public static string[] Nums
        {
            // Index i names the leaf behind SetNum(i) and GetNum(i). For example, index 2 is
            // Authentication.Login.Forced.Timeout, which ToSecurityPolicy reads third in its
            // number block. The 5 entries give indices 0 to 4.
            get
            {
                return _nums;
            }
        }

        /// <summary>
        /// Returns the shared static array, as Bools does.
        /// </summary>
        public static string[] Strs
        {
            // Index i names the leaf behind SetStr(i) and GetStr(i). Index 0 is the Sntp text, and
            // indices 1 and 2 are the major and minor version texts. The 3 entries give indices 0
            // to 2.
            get
            {
                return _strs;
            }
        }

        #endregion 类型表

        #region DcmRoot 成员

        /// <summary>
        /// Builds a flat policy from this document. Switches go to slots 0–39, numbers to slots 0–4
        /// and texts to slots 0–2. Slot n has the same path as entry n of Bools, Nums or Strs.
        /// SecurityAdministratorPassword is not copied in either direction.
        /// </summary>
        public SecurityPolicyBase ToSecurityPolicy()
        {
            // Every slot listed in the three path tables is overwritten below, so whatever the new
            // object holds in those slots after its own construction never reaches the caller.
            // Apart from the slots, Version is the only member this method sets. Any other member
            // keeps the value SecurityPolicyBase gave it.
            SecurityPolicyBase a = new SecurityPolicyBase();
            // Any non-zero stored value reads as true, so 2 or 3 also become true.
            // FromSecurityPolicy writes back only 1 or 0, so such a value is normalised on a round
            // trip.
            a.SetBool(0, this.SecurityPolicySettings.Authentication.Login.Prohibit.GuestUser.XmlValue != 0);
            // Slots 1 to 3 are the three PasswordOperation.Prohibit switches. For example, a
            // document storing 1 in default_password and 0 in password_cache yields true in slot 1
            // and false in slot 2 of the result.
            a.SetBool(1, this.SecurityPolicySettings.Authentication.PasswordOperation.Prohibit.DefaultPassword.XmlValue != 0);
            a.SetBool(2, this.SecurityPolicySettings.Authentication.PasswordOperation.Prohibit.PasswordCache.XmlValue != 0);
            a.SetBool(3, this.SecurityPolicySettings.Authentication.PasswordOperation.Prohibit.RemoteAccessByDefaultPassword.XmlValue != 0);
            // Slots 4 to 7 are the four character-class switches of PasswordSettings.Forced. The
            // same class also holds number slots 3 and 4, which are read in the number block
            // further down rather than here.
            a.SetBool(4, this.SecurityPolicySettings.Authentication.PasswordSettings.Forced.UseLowercaseChar.XmlValue != 0);
            a.SetBool(5, this.SecurityPolicySettings.Authentication.PasswordSettings.Forced.UseNumeric.XmlValue != 0);
            a.SetBool(6, this.SecurityPolicySettings.Authentication.PasswordSettings.Forced.UseSymbol.XmlValue != 0);
            a.SetBool(7, this.SecurityPolicySettings.Authentication.PasswordSettings.Forced.UseUppercaseChar.XmlValue != 0);
            // Slot 8 is the last authentication switch. The Interface group starts at slot 9 on
            // the next line.
            a.SetBool(8, this.SecurityPolicySettings.Authentication.PasswordSettings.Prohibit.Dmc3ConsecutiveChar.XmlValue != 0);
            // Slots 9 to 12 come from the Interface subtree: two USB switches followed by two
            // wireless LAN switches, in the order of the _bools table.
            a.SetBool(9, this.SecurityPolicySettings.Interface.Usb.Prohibit.UsbDevicePort.XmlValue != 0);
            a.SetBool(10, this.SecurityPolicySettings.Interface.Usb.Prohibit.UsbMassStorage.XmlValue != 0);
            a.SetBool(11, this.SecurityPolicySettings.Interface.WirelessLan.Prohibit.DirectConnect.XmlValue != 0);
            a.SetBool(12, this.SecurityPolicySettings.Interface.WirelessLan.Prohibit.InfraMode.XmlValue != 0);
            // Slots 13 to 16 come from the Job subtree. The print switch takes 13 because the
            // Job.Print path sorts before the Job.Send paths in the table.
            a.SetBool(13, this.SecurityPolicySettings.Job.Print.Forced.AuthenticationPrint.XmlValue != 0);
            a.SetBool(14, this.SecurityPolicySettings.Job.Send.Forced.FaxNumberCheck.XmlValue != 0);
            a.SetBool(15, this.SecurityPolicySettings.Job.Send.Prohibit.FaxTransfer.XmlValue != 0);
            a.SetBool(16, this.SecurityPolicySettings.Job.Send.Prohibit.UnknownAddress.XmlValue != 0);
            // Slots 17 to 19 come from KeyManagement: the two cipher switches, then the store
            // switch.
            a.SetBool(17, this.SecurityPolicySettings.KeyManagement.Cipher.Prohibit.WeakEncryption.XmlValue != 0);
            a.SetBool(18, this.SecurityPolicySettings.KeyManagement.Cipher.Prohibit.WeakEncryptionKeyCertCrl.XmlValue != 0);
            a.SetBool(19, this.SecurityPolicySettings.KeyManagement.Store.Forced.StrongKeyStore.XmlValue != 0);
            // Slot 20 is the only switch in the Logging subtree. Its sibling Sntp in the same
            // Forced class is a text leaf, so it goes to text slot 0 and not to a switch slot.
            a.SetBool(20, this.SecurityPolicySettings.Logging.Acquire.Forced.AccessLog.XmlValue != 0);
            // Slots 21 to 24 come from Network.Communication. Slot 24 is the Snmpv1 switch, which
            // is a different leaf from the Snmp port switch at slot 37.
            a.SetBool(21, this.SecurityPolicySettings.Network.Communication.Forced.SmbWebdavServerDigitalSignature.XmlValue != 0);
            a.SetBool(22, this.SecurityPolicySettings.Network.Communication.Forced.SslServerSignatureVerification.XmlValue != 0);
            a.SetBool(23, this.SecurityPolicySettings.Network.Communication.Prohibit.PlainPassword.XmlValue != 0);
            a.SetBool(24, this.SecurityPolicySettings.Network.Communication.Prohibit.Snmpv1.XmlValue != 0);
            // Slots 25 to 38 are the fourteen Network.Port.Prohibit switches, from Bmlinks at 25
            // to Wsd at 38.
            a.SetBool(25, this.SecurityPolicySettings.Network.Port.Prohibit.Bmlinks.XmlValue != 0);
            a.SetBool(26, this.SecurityPolicySettings.Network.Port.Prohibit.Cpca.XmlValue != 0);
            a.SetBool(27, this.SecurityPolicySettings.Network.Port.Prohibit.Ftp.XmlValue != 0);
            a.SetBool(28, this.SecurityPolicySettings.Network.Port.Prohibit.Ipfax.XmlValue != 0);
            a.SetBool(29, this.SecurityPolicySettings.Network.Port.Prohibit.Ipp.XmlValue != 0);
            a.SetBool(30, this.SecurityPolicySettings.Network.Port.Prohibit.Lpd.XmlValue != 0);
            a.SetBool(31, this.SecurityPolicySettings.Network.Port.Prohibit.Mdns.XmlValue != 0);
            a.SetBool(32, this.SecurityPolicySettings.Network.Port.Prohibit.Raw.XmlValue != 0);
            a.SetBool(33, this.SecurityPolicySettings.Network.Port.Prohibit.RemoteOperation.XmlValue != 0);
            a.SetBool(34, this.SecurityPolicySettings.Network.Port.Prohibit.Slp.XmlValue != 0);
            a.SetBool(35, this.SecurityPolicySettings.Network.Port.Prohibit.Smb.XmlValue != 0);
            a.SetBool(36, this.SecurityPolicySettings.Network.Port.Prohibit.Smtp.XmlValue != 0);
            a.SetBool(37, this.SecurityPolicySettings.Network.Port.Prohibit.Snmp.XmlValue != 0);
            a.SetBool(38, this.SecurityPolicySettings.Network.Port.Prohibit.Wsd.XmlValue != 0);
            // Slot 39 matches the final _bools entry, so the table length of 40 and the highest
            // index passed to SetBool here stay in step.
            a.SetBool(39, this.SecurityPolicySettings.Storage.Data.Forced.EraseRemainingData.XmlValue != 0);
            // The widening cast to long cannot change the value.
            a.SetNum(0, (long)this.SecurityPolicySettings.Authentication.LockoutSettings.Forced.Lockout.LockoutInterval.XmlValue);
            // RetryTimes goes to number slot 1. The source is unsigned, so no number slot filled
            // here can receive a negative value, and the largest possible value is 4294967295.
            a.SetNum(1, (long)this.SecurityPolicySettings.Authentication.LockoutSettings.Forced.Lockout.RetryTimes.XmlValue);
            // Timeout takes number slot 2 even though it lives under Login rather than
            // LockoutSettings. The number slots follow the sorted _nums paths, not the grouping of
            // the tree.
            a.SetNum(2, (long)this.SecurityPolicySettings.Authentication.Login.Forced.Timeout.XmlValue);
            a.SetNum(3, (long)this.SecurityPolicySettings.Authentication.PasswordSettings.Forced.MinPasswordLength.XmlValue);
            // Number slot 4 is the last one. Slots 3 and 4 come from the same
            // PasswordSettings.Forced class as switch slots 4 to 7.
            a.SetNum(4, (long)this.SecurityPolicySettings.Authentication.PasswordSettings.Forced.PasswordExpirationDate.XmlValue);
            // Text values are passed through as they are, with no trimming or checking here.
            a.SetStr(0, this.SecurityPolicySettings.Logging.Acquire.Forced.Sntp.XmlValue);
            // The major and minor version texts go to text slots 1 and 2 here and are also joined
            // into Version just below, so the result carries these two values in two forms.
            a.SetStr(1, this.SecurityPolicySettings.Policy.MajorVersion.XmlValue);
            a.SetStr(2, this.SecurityPolicySettings.Policy.MinorVersion.XmlValue);
            // Joins major and minor with a dot, e.g. "1" and "0" give "1.0". A null part
            // concatenates as empty, so two null parts give ".".
            a.Version = SecurityPolicySettings.Policy.MajorVersion.XmlValue + "." + SecurityPolicySettings.Policy.MinorVersion.XmlValue;
            // Each call builds and returns a separate SecurityPolicyBase filled with plain bools,
            // longs and immutable strings. Later changes to this document's elements therefore do
            // not show through a policy returned earlier.
            return a;
        }

        /// <summary>
        /// Writes a flat policy into this document using the same slot order as ToSecurityPolicy. A
        /// null policy throws on the first GetBool call. Version is not read, because the version
        /// comes only from string slots 1 and 2. SecurityAdministratorPassword is left untouched.
        /// </summary>
        public void FromSecurityPolicy(SecurityPolicyBase policy)
        {
            // True maps to 1 and false to 0. These are the only values this method writes to a
            // switch element.
            this.SecurityPolicySettings.Authentication.Login.Prohibit.GuestUser.XmlValue = (uint)(policy.GetBool(0) ? 1 : 0);
            // Leaves are assigned one at a time with no rollback. If any GetBool, GetNum or GetStr
            // call throws partway through, the elements written before it keep their new values
            // and the rest keep their old ones. Whatever a switch held before, including values
            // such as 2 or 3, is replaced.
            this.SecurityPolicySettings.Authentication.PasswordOperation.Prohibit.DefaultPassword.XmlValue = (uint)(policy.GetBool(1) ? 1 : 0);
            this.SecurityPolicySettings.Authentication.PasswordOperation.Prohibit.PasswordCache.XmlValue = (uint)(policy.GetBool(2) ? 1 : 0);
            this.SecurityPolicySettings.Authentication.PasswordOperation.Prohibit.RemoteAccessByDefaultPassword.XmlValue = (uint)(policy.GetBool(3) ? 1 : 0);
            this.SecurityPolicySettings.Authentication.PasswordSettings.Forced.UseLowercaseChar.XmlValue = (uint)(policy.GetBool(4) ? 1 : 0);
            this.SecurityPolicySettings.Authentication.PasswordSettings.Forced.UseNumeric.XmlValue = (uint)(policy.GetBool(5) ? 1 : 0);
            this.SecurityPolicySettings.Authentication.PasswordSettings.Forced.UseSymbol.XmlValue = (uint)(policy.GetBool(6) ? 1 : 0);
            this.SecurityPolicySettings.Authentication.PasswordSettings.Forced.UseUppercaseChar.XmlValue = (uint)(policy.GetBool(7) ? 1 : 0);
            this.SecurityPolicySettings.Authentication.PasswordSettings.Prohibit.Dmc3ConsecutiveChar.XmlValue = (uint)(policy.GetBool(8) ? 1 : 0);
            // Switch slots 9 to 12 go back to the Interface subtree in the same order
            // ToSecurityPolicy read them.
            this.SecurityPolicySettings.Interface.Usb.Prohibit.UsbDevicePort.XmlValue = (uint)(policy.GetBool(9) ? 1 : 0);
            this.SecurityPolicySettings.Interface.Usb.Prohibit.UsbMassStorage.XmlValue = (uint)(policy.GetBool(10) ? 1 : 0);
            this.SecurityPolicySettings.Interface.WirelessLan.Prohibit.DirectConnect.XmlValue = (uint)(policy.GetBool(11) ? 1 : 0);
            this.SecurityPolicySettings.Interface.WirelessLan.Prohibit.InfraMode.XmlValue = (uint)(policy.GetBool(12) ? 1 : 0);
            // Slots 13 to 16 go back to the Job subtree: print first, then the fax number check
            // and the two send prohibitions.
            this.SecurityPolicySettings.Job.Print.Forced.AuthenticationPrint.XmlValue = (uint)(policy.GetBool(13) ? 1 : 0);
            this.SecurityPolicySettings.Job.Send.Forced.FaxNumberCheck.XmlValue = (uint)(policy.GetBool(14) ? 1 : 0);
            this.SecurityPolicySettings.Job.Send.Prohibit.FaxTransfer.XmlValue = (uint)(policy.GetBool(15) ? 1 : 0);
            this.SecurityPolicySettings.Job.Send.Prohibit.UnknownAddress.XmlValue = (uint)(policy.GetBool(16) ? 1 : 0);
            // Slots 17 to 19 go back to KeyManagement: the two cipher switches, then the store
            // switch.
            this.SecurityPolicySettings.KeyManagement.Cipher.Prohibit.WeakEncryption.XmlValue = (uint)(policy.GetBool(17) ? 1 : 0);
            this.SecurityPolicySettings.KeyManagement.Cipher.Prohibit.WeakEncryptionKeyCertCrl.XmlValue = (uint)(policy.GetBool(18) ? 1 : 0);
            this.SecurityPolicySettings.KeyManagement.Store.Forced.StrongKeyStore.XmlValue = (uint)(policy.GetBool(19) ? 1 : 0);
            // Slot 20 goes only to AccessLog. The Sntp text beside it in the tree is written later
            // from text slot 0.
            this.SecurityPolicySettings.Logging.Acquire.Forced.AccessLog.XmlValue = (uint)(policy.GetBool(20) ? 1 : 0);
            // Slots 21 to 24 go back to Network.Communication, and slots 25 to 38 then go to the
            // port switches.
            this.SecurityPolicySettings.Network.Communication.Forced.SmbWebdavServerDigitalSignature.XmlValue = (uint)(policy.GetBool(21) ? 1 : 0);
            this.SecurityPolicySettings.Network.Communication.Forced.SslServerSignatureVerification.XmlValue = (uint)(policy.GetBool(22) ? 1 : 0);
            this.SecurityPolicySettings.Network.Communication.Prohibit.PlainPassword.XmlValue = (uint)(policy.GetBool(23) ? 1 : 0);
            this.SecurityPolicySettings.Network.Communication.Prohibit.Snmpv1.XmlValue = (uint)(policy.GetBool(24) ? 1 : 0);
            this.SecurityPolicySettings.Network.Port.Prohibit.Bmlinks.XmlValue = (uint)(policy.GetBool(25) ? 1 : 0);
            this.SecurityPolicySettings.Network.Port.Prohibit.Cpca.XmlValue = (uint)(policy.GetBool(26) ? 1 : 0);
            this.SecurityPolicySettings.Network.Port.Prohibit.Ftp.XmlValue = (uint)(policy.GetBool(27) ? 1 : 0);
            this.SecurityPolicySettings.Network.Port.Prohibit.Ipfax.XmlValue = (uint)(policy.GetBool(28) ? 1 : 0);
            this.SecurityPolicySettings.Network.Port.Prohibit.Ipp.XmlValue = (uint)(policy.GetBool(29) ? 1 : 0);
            this.SecurityPolicySettings.Network.Port.Prohibit.Lpd.XmlValue = (uint)(policy.GetBool(30) ? 1 : 0);
            this.SecurityPolicySettings.Network.Port.Prohibit.Mdns.XmlValue = (uint)(policy.GetBool(31) ? 1 : 0);
            this.SecurityPolicySettings.Network.Port.Prohibit.Raw.XmlValue = (uint)(policy.GetBool(32) ? 1 : 0);
            this.SecurityPolicySettings.Network.Port.Prohibit.RemoteOperation.XmlValue = (uint)(policy.GetBool(33) ? 1 : 0);
            this.SecurityPolicySettings.Network.Port.Prohibit.Slp.XmlValue = (uint)(policy.GetBool(34) ? 1 : 0);
            this.SecurityPolicySettings.Network.Port.Prohibit.Smb.XmlValue = (uint)(policy.GetBool(35) ? 1 : 0);
            this.SecurityPolicySettings.Network.Port.Prohibit.Smtp.XmlValue = (uint)(policy.GetBool(36) ? 1 : 0);
            this.SecurityPolicySettings.Network.Port.Prohibit.Snmp.XmlValue = (uint)(policy.GetBool(37) ? 1 : 0);
            this.SecurityPolicySettings.Network.Port.Prohibit.Wsd.XmlValue = (uint)(policy.GetBool(38) ? 1 : 0);
            // Slot 39 is the last switch. Once this line runs, each of the 40 switch leaves holds
            // 0 or 1.
            this.SecurityPolicySettings.Storage.Data.Forced.EraseRemainingData.XmlValue = (uint)(policy.GetBool(39) ? 1 : 0);
            // In an unchecked context the cast to uint drops the high bits. For example, -1
            // becomes 4294967295 and 4294967296 becomes 0. The element receives that wrapped
            // value.
            this.SecurityPolicySettings.Authentication.LockoutSettings.Forced.Lockout.LockoutInterval.XmlValue = (uint)policy.GetNum(0);
            // RetryTimes takes number slot 1. Values from 0 through 4294967295 pass through
            // unchanged, and only values outside that range are wrapped.
            this.SecurityPolicySettings.Authentication.LockoutSettings.Forced.Lockout.RetryTimes.XmlValue = (uint)policy.GetNum(1);
            this.SecurityPolicySettings.Authentication.Login.Forced.Timeout.XmlValue = (uint)policy.GetNum(2);
            this.SecurityPolicySettings.Authentication.PasswordSettings.Forced.MinPasswordLength.XmlValue = (uint)policy.GetNum(3);
            // Number slot 4 is the last number written. The text block follows.
            this.SecurityPolicySettings.Authentication.PasswordSettings.Forced.PasswordExpirationDate.XmlValue = (uint)policy.GetNum(4);
            // The string is assigned by reference, and null is passed through unchanged.
            this.SecurityPolicySettings.Logging.Acquire.Forced.Sntp.XmlValue = policy.GetStr(0);
            // Since Version is not consulted, the document's version changes only through these
            // two slots. For example, slots 1 and 2 holding "2" and "1" store those texts, and a
            // later ToSecurityPolicy call rebuilds Version as "2.1".
            this.SecurityPolicySettings.Policy.MajorVersion.XmlValue = policy.GetStr(1);
            this.SecurityPolicySettings.Policy.MinorVersion.XmlValue = policy.GetStr(2);
        }

        #endregion DcmRoot 成员

        /// <summary>
        /// Root element of the serialized document. Because the whole tree is created by field
        /// initializers, the conversion methods can walk every path without null checks.
        /// XmlSerializer keeps these defaults for elements absent from the input.
        /// </summary>
        [XmlElement("security_policy_settings"), DcmSecurityPolicyConfig(true)]
        public DcmSecurityPolicySettingsV1._SecurityPolicySettings SecurityPolicySettings = new DcmSecurityPolicySettingsV1._SecurityPolicySettings();

        #region DcmSecurityPolicySettingsV1 内嵌类型

        /// <summary>
        /// Top level of the policy tree. Each field's XmlElement name is the on-wire tag, so
        /// renaming one changes the document format. Reordering fields changes the element order
        /// XmlSerializer writes.
        /// </summary>
        public class _SecurityPolicySettings
        {
            /// <summary>
            /// Each group field is created by its initializer when this object is constructed.
            /// XmlSerializer writes the element of every field that is non-null, so a freshly built
            /// document serializes all eight groups.
            /// </summary>
            [XmlElement("authentication")]
            public _SecurityPolicySettings._SecurityPolicySettingsAuthentication Authentication = new _SecurityPolicySettings._SecurityPolicySettingsAuthentication();
            [XmlElement("interface")]
            public _SecurityPolicySettings._SecurityPolicySettingsInterface Interface = new _SecurityPolicySettings._SecurityPolicySettingsInterface();
            [XmlElement("job")]
            public _SecurityPolicySettings._SecurityPolicySettingsJob Job = new _SecurityPolicySettings._SecurityPolicySettingsJob();
            [XmlElement("key_management")]
            public _SecurityPolicySettings._SecurityPolicySettingsKeyManagement KeyManagement = new _SecurityPolicySettings._SecurityPolicySettingsKeyManagement();
            [XmlElement("logging")]
            public _SecurityPolicySettings._SecurityPolicySettingsLogging Logging = new _SecurityPolicySettings._SecurityPolicySettingsLogging();
            [XmlElement("network")]
            public _SecurityPolicySettings._SecurityPolicySettingsNetwork Network = new _SecurityPolicySettings._SecurityPolicySettingsNetwork();
            [XmlElement("policy")]
            public _SecurityPolicySettings._SecurityPolicySettingsPolicy Policy = new _SecurityPolicySettings._SecurityPolicySettingsPolicy();
            [XmlElement("storage")]
            public _SecurityPolicySettings._SecurityPolicySettingsStorage Storage = new _SecurityPolicySettings._SecurityPolicySettingsStorage();

            /// <summary>
            /// Authentication group: lockout, login, password operation and password settings.
            /// </summary>
            public class _SecurityPolicySettingsAuthentication
            {
                /// <summary>
                /// LockoutSettings holds number slots 0 and 1 and no switches.
                /// </summary>
                [XmlElement("lockout_settings")]
                public _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationLockoutSettings LockoutSettings = new _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationLockoutSettings();
                /// <summary>
                /// Login mixes kinds: its Forced child holds number slot 2, and its Prohibit child
                /// holds switch slot 0.
                /// </summary>
                [XmlElement("login")]
                public _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationLogin Login = new _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationLogin();
                /// <summary>
                /// PasswordOperation holds switch slots 1 to 3 under its single prohibit child.
                /// </summary>
                [XmlElement("password_operation")]
                public _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationPasswordOperation PasswordOperation = new _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationPasswordOperation();
                /// <summary>
                /// PasswordSettings holds number slots 3 and 4 and switch slots 4 to 8, spread
                /// across its forced and prohibit children.
                /// </summary>
                [XmlElement("password_settings")]
                public _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationPasswordSettings PasswordSettings = new _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationPasswordSettings();

                /// <summary>
                /// Adds the forced level. The full path from the root is
                /// Authentication.LockoutSettings.Forced.Lockout, which matches the first two _nums
                /// entries.
                /// </summary>
                public class _SecurityPolicySettingsAuthenticationLockoutSettings
                {
                    [XmlElement("forced")]
                    public _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationLockoutSettings._SecurityPolicySettingsAuthenticationLockoutSettingsForced Forced = new _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationLockoutSettings._SecurityPolicySettingsAuthenticationLockoutSettingsForced();

                    /// <summary>
                    /// Holds the two lockout numbers, which are number slots 0 and 1.
                    /// </summary>
                    public class _SecurityPolicySettingsAuthenticationLockoutSettingsForced
                    {
                        [XmlElement("lockout")]
                        public _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationLockoutSettings._SecurityPolicySettingsAuthenticationLockoutSettingsForced._SecurityPolicySettingsAuthenticationLockoutSettingsForcedLockout Lockout = new _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationLockoutSettings._SecurityPolicySettingsAuthenticationLockoutSettingsForced._SecurityPolicySettingsAuthenticationLockoutSettingsForcedLockout();

                        /// <summary>
                        /// Both fields here are number leaves, so the conversion methods move their
                        /// uint XmlValue through a long rather than comparing it with zero.
                        /// </summary>
                        public class _SecurityPolicySettingsAuthenticationLockoutSettingsForcedLockout
                        {
                            /// <summary>
                            /// Number slot 0. Unlike the on/off elements, whose second constructor
                            /// argument is 1u, this one passes 60u.
                            /// </summary>
                            [XmlElement("lockout_interval")]
                            public DcmCryptableURangeElement LockoutInterval = new DcmCryptableURangeElement(2, 60u, 0u, 3, "sr", 16);

                            /// <summary>
                            /// Number slot 1. It passes 10u where the on/off elements pass 1u.
                            /// </summary>
                            [XmlElement("retry_times")]
                            public DcmCryptableURangeElement RetryTimes = new DcmCryptableURangeElement(2, 10u, 0u, 3, "sr", 16);
                        }
                    }
                }

                /// <summary>
                /// Login group with one forced child and one prohibit child, each holding a single
                /// leaf of a different kind.
                /// </summary>
                public class _SecurityPolicySettingsAuthenticationLogin
                {
                    [XmlElement("forced")]
                    public _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationLogin._SecurityPolicySettingsAuthenticationLoginForced Forced = new _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationLogin._SecurityPolicySettingsAuthenticationLoginForced();
                    [XmlElement("prohibit")]
                    public _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationLogin._SecurityPolicySettingsAuthenticationLoginProhibit Prohibit = new _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationLogin._SecurityPolicySettingsAuthenticationLoginProhibit();

                    /// <summary>
                    /// Holds only number slot 2, at the path Authentication.Login.Forced.Timeout.
                    /// </summary>
                    public class _SecurityPolicySettingsAuthenticationLoginForced
                    {
                        /// <summary>
                        /// Number slot 2. It passes 540u where the on/off elements pass 1u.
                        /// </summary>
                        [XmlElement("timeout")]
                        public DcmCryptableURangeElement Timeout = new DcmCryptableURangeElement(2, 540u, 0u, 3, "sr", 16);
                    }

                    /// <summary>
                    /// Holds only switch slot 0, the first entry of _bools.
                    /// </summary>
                    public class _SecurityPolicySettingsAuthenticationLoginProhibit
                    {
                        /// <summary>
                        /// Switch slot 0. Every on/off element in this tree is built with the same
                        /// arguments as this one.
                        /// </summary>
                        [XmlElement("guest_user")]
                        public DcmCryptableURangeElement GuestUser = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);
                    }
                }

                /// <summary>
                /// PasswordOperation has a prohibit child only, with no forced level under it.
                /// </summary>
                public class _SecurityPolicySettingsAuthenticationPasswordOperation
                {
                    [XmlElement("prohibit")]
                    public _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationPasswordOperation._SecurityPolicySettingsAuthenticationPasswordOperationProhibit Prohibit = new _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationPasswordOperation._SecurityPolicySettingsAuthenticationPasswordOperationProhibit();

                    /// <summary>
                    /// Switch slots 1 to 3.
                    /// </summary>
                    public class _SecurityPolicySettingsAuthenticationPasswordOperationProhibit
                    {
                        /// <summary>
                        /// Switch slot 1. ToSecurityPolicy tests its XmlValue against zero, and
                        /// FromSecurityPolicy stores 1u or 0u into it.
                        /// </summary>
                        [XmlElement("default_password")]
                        public DcmCryptableURangeElement DefaultPassword = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 2.
                        /// </summary>
                        [XmlElement("password_cache")]
                        public DcmCryptableURangeElement PasswordCache = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 3, the last PasswordOperation switch.
                        /// </summary>
                        [XmlElement("remote_access_by_default_password")]
                        public DcmCryptableURangeElement RemoteAccessByDefaultPassword = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);
                    }
                }

                /// <summary>
                /// Groups the password rules. Its forced child mixes numbers and switches, and its
                /// prohibit child holds one switch.
                /// </summary>
                public class _SecurityPolicySettingsAuthenticationPasswordSettings
                {
                    [XmlElement("forced")]
                    public _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationPasswordSettings._SecurityPolicySettingsAuthenticationPasswordSettingsForced Forced = new _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationPasswordSettings._SecurityPolicySettingsAuthenticationPasswordSettingsForced();
                    [XmlElement("prohibit")]
                    public _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationPasswordSettings._SecurityPolicySettingsAuthenticationPasswordSettingsProhibit Prohibit = new _SecurityPolicySettings._SecurityPolicySettingsAuthentication._SecurityPolicySettingsAuthenticationPasswordSettings._SecurityPolicySettingsAuthenticationPasswordSettingsProhibit();

                    /// <summary>
                    /// Number slots 3 and 4 and switch slots 4 to 7 share this class. Numbers and
                    /// switches differ only in the second constructor argument.
                    /// </summary>
                    public class _SecurityPolicySettingsAuthenticationPasswordSettingsForced
                    {
                        /// <summary>
                        /// Number slot 3. It passes 32u where the on/off elements pass 1u.
                        /// </summary>
                        [XmlElement("min_password_length")]
                        public DcmCryptableURangeElement MinPasswordLength = new DcmCryptableURangeElement(2, 32u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Number slot 4. It passes 180u where the on/off elements pass 1u.
                        /// </summary>
                        [XmlElement("password_expiration_date")]
                        public DcmCryptableURangeElement PasswordExpirationDate = new DcmCryptableURangeElement(2, 180u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 4. The four Use fields sort by name in the table, so
                        /// lowercase, numeric, symbol and uppercase take slots 4, 5, 6 and 7, even
                        /// though the two number fields are declared before them here.
                        /// </summary>
                        [XmlElement("use_lowercase_char")]
                        public DcmCryptableURangeElement UseLowercaseChar = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 5.
                        /// </summary>
                        [XmlElement("use_numeric")]
                        public DcmCryptableURangeElement UseNumeric = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 6.
                        /// </summary>
                        [XmlElement("use_symbol")]
                        public DcmCryptableURangeElement UseSymbol = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 7, the last of the four character-class switches.
                        /// </summary>
                        [XmlElement("use_uppercase_char")]
                        public DcmCryptableURangeElement UseUppercaseChar = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);
                    }

                    /// <summary>
                    /// Holds switch slot 8 only.
                    /// </summary>
                    public class _SecurityPolicySettingsAuthenticationPasswordSettingsProhibit
                    {
                        /// <summary>
                        /// The tag has a double underscore before the digit, while the member name
                        /// has none. Renaming the tag breaks reading existing documents.
                        /// </summary>
                        [XmlElement("dmc__3_consecutive_char")]
                        public DcmCryptableURangeElement Dmc3ConsecutiveChar = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);
                    }
                }
            }

            /// <summary>
            /// Interface group, covering switch slots 9 to 12.
            /// </summary>
            public class _SecurityPolicySettingsInterface
            {
                /// <summary>
                /// Its usb child holds switch slots 9 and 10.
                /// </summary>
                [XmlElement("usb")]
                public _SecurityPolicySettings._SecurityPolicySettingsInterface._SecurityPolicySettingsInterfaceUsb Usb = new _SecurityPolicySettings._SecurityPolicySettingsInterface._SecurityPolicySettingsInterfaceUsb();
                /// <summary>
                /// Its wireless_lan child holds switch slots 11 and 12.
                /// </summary>
                [XmlElement("wireless_lan")]
                public _SecurityPolicySettings._SecurityPolicySettingsInterface._SecurityPolicySettingsInterfaceWirelessLan WirelessLan = new _SecurityPolicySettings._SecurityPolicySettingsInterface._SecurityPolicySettingsInterfaceWirelessLan();

                public class _SecurityPolicySettingsInterfaceUsb
                {
                    [XmlElement("prohibit")]
                    public _SecurityPolicySettings._SecurityPolicySettingsInterface._SecurityPolicySettingsInterfaceUsb._SecurityPolicySettingsInterfaceUsbProhibit Prohibit = new _SecurityPolicySettings._SecurityPolicySettingsInterface._SecurityPolicySettingsInterfaceUsb._SecurityPolicySettingsInterfaceUsbProhibit();

                    public class _SecurityPolicySettingsInterfaceUsbProhibit
                    {
                        /// <summary>
                        /// Switch slot 9. usb_device_port comes before usb_mass_storage both in
                        /// declaration order and in the table.
                        /// </summary>
                        [XmlElement("usb_device_port")]
                        public DcmCryptableURangeElement UsbDevicePort = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 10.
                        /// </summary>
                        [XmlElement("usb_mass_storage")]
                        public DcmCryptableURangeElement UsbMassStorage = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);
                    }
                }

                public class _SecurityPolicySettingsInterfaceWirelessLan
                {
                    [XmlElement("prohibit")]
                    public _SecurityPolicySettings._SecurityPolicySettingsInterface._SecurityPolicySettingsInterfaceWirelessLan._SecurityPolicySettingsInterfaceWirelessLanProhibit Prohibit = new _SecurityPolicySettings._SecurityPolicySettingsInterface._SecurityPolicySettingsInterfaceWirelessLan._SecurityPolicySettingsInterfaceWirelessLanProhibit();

                    public class _SecurityPolicySettingsInterfaceWirelessLanProhibit
                    {
                        /// <summary>
                        /// Switch slot 11.
                        /// </summary>
                        [XmlElement("direct_connect")]
                        public DcmCryptableURangeElement DirectConnect = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 12, the last interface switch.
                        /// </summary>
                        [XmlElement("infra_mode")]
                        public DcmCryptableURangeElement InfraMode = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);
                    }
                }
            }

            /// <summary>
            /// Job group, covering switch slots 13 to 16.
            /// </summary>
            public class _SecurityPolicySettingsJob
            {
                /// <summary>
                /// Its forced child holds switch slot 13.
                /// </summary>
                [XmlElement("print")]
                public _SecurityPolicySettings._SecurityPolicySettingsJob._SecurityPolicySettingsJobPrint Print = new _SecurityPolicySettings._SecurityPolicySettingsJob._SecurityPolicySettingsJobPrint();
                /// <summary>
                /// Its forced child holds slot 14, and its prohibit child holds slots 15 and 16.
                /// </summary>
                [XmlElement("send")]
                public _SecurityPolicySettings._SecurityPolicySettingsJob._SecurityPolicySettingsJobSend Send = new _SecurityPolicySettings._SecurityPolicySettingsJob._SecurityPolicySettingsJobSend();

                public class _SecurityPolicySettingsJobPrint
                {
                    [XmlElement("forced")]
                    public _SecurityPolicySettings._SecurityPolicySettingsJob._SecurityPolicySettingsJobPrint._SecurityPolicySettingsJobPrintForced Forced = new _SecurityPolicySettings._SecurityPolicySettingsJob._SecurityPolicySettingsJobPrint._SecurityPolicySettingsJobPrintForced();

                    public class _SecurityPolicySettingsJobPrintForced
                    {
                        /// <summary>
                        /// Switch slot 13.
                        /// </summary>
                        [XmlElement("authentication_print")]
                        public DcmCryptableURangeElement AuthenticationPrint = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);
                    }
                }

                public class _SecurityPolicySettingsJobSend
                {
                    [XmlElement("forced")]
                    public _SecurityPolicySettings._SecurityPolicySettingsJob._SecurityPolicySettingsJobSend._SecurityPolicySettingsJobSendForced Forced = new _SecurityPolicySettings._SecurityPolicySettingsJob._SecurityPolicySettingsJobSend._SecurityPolicySettingsJobSendForced();
                    [XmlElement("prohibit")]
                    public _SecurityPolicySettings._SecurityPolicySettingsJob._SecurityPolicySettingsJobSend._SecurityPolicySettingsJobSendProhibit Prohibit = new _SecurityPolicySettings._SecurityPolicySettingsJob._SecurityPolicySettingsJobSend._SecurityPolicySettingsJobSendProhibit();

                    public class _SecurityPolicySettingsJobSendForced
                    {
                        /// <summary>
                        /// Switch slot 14.
                        /// </summary>
                        [XmlElement("fax_number_check")]
                        public DcmCryptableURangeElement FaxNumberCheck = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);
                    }

                    public class _SecurityPolicySettingsJobSendProhibit
                    {
                        /// <summary>
                        /// Switch slot 15.
                        /// </summary>
                        [XmlElement("fax_transfer")]
                        public DcmCryptableURangeElement FaxTransfer = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 16, the last job switch.
                        /// </summary>
                        [XmlElement("unknown_address")]
                        public DcmCryptableURangeElement UnknownAddress = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);
                    }
                }
            }

            /// <summary>
            /// Key management group, covering switch slots 17 to 19.
            /// </summary>
            public class _SecurityPolicySettingsKeyManagement
            {
                /// <summary>
                /// Its prohibit child holds switch slots 17 and 18.
                /// </summary>
                [XmlElement("cipher")]
                public _SecurityPolicySettings._SecurityPolicySettingsKeyManagement._SecurityPolicySettingsKeyManagementCipher Cipher = new _SecurityPolicySettings._SecurityPolicySettingsKeyManagement._SecurityPolicySettingsKeyManagementCipher();
                /// <summary>
                /// Its forced child holds switch slot 19.
                /// </summary>
                [XmlElement("store")]
                public _SecurityPolicySettings._SecurityPolicySettingsKeyManagement._SecurityPolicySettingsKeyManagementStore Store = new _SecurityPolicySettings._SecurityPolicySettingsKeyManagement._SecurityPolicySettingsKeyManagementStore();

                public class _SecurityPolicySettingsKeyManagementCipher
                {
                    [XmlElement("prohibit")]
                    public _SecurityPolicySettings._SecurityPolicySettingsKeyManagement._SecurityPolicySettingsKeyManagementCipher._SecurityPolicySettingsKeyManagementCipherProhibit Prohibit = new _SecurityPolicySettings._SecurityPolicySettingsKeyManagement._SecurityPolicySettingsKeyManagementCipher._SecurityPolicySettingsKeyManagementCipherProhibit();

                    public class _SecurityPolicySettingsKeyManagementCipherProhibit
                    {
                        /// <summary>
                        /// Switch slot 17.
                        /// </summary>
                        [XmlElement("weak_encryption")]
                        public DcmCryptableURangeElement WeakEncryption = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 18.
                        /// </summary>
                        [XmlElement("weak_encryption_key_cert_crl")]
                        public DcmCryptableURangeElement WeakEncryptionKeyCertCrl = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);
                    }
                }

                public class _SecurityPolicySettingsKeyManagementStore
                {
                    [XmlElement("forced")]
                    public _SecurityPolicySettings._SecurityPolicySettingsKeyManagement._SecurityPolicySettingsKeyManagementStore._SecurityPolicySettingsKeyManagementStoreForced Forced = new _SecurityPolicySettings._SecurityPolicySettingsKeyManagement._SecurityPolicySettingsKeyManagementStore._SecurityPolicySettingsKeyManagementStoreForced();

                    public class _SecurityPolicySettingsKeyManagementStoreForced
                    {
                        /// <summary>
                        /// Switch slot 19.
                        /// </summary>
                        [XmlElement("strong_key_store")]
                        public DcmCryptableURangeElement StrongKeyStore = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);
                    }
                }
            }

            /// <summary>
            /// Logging group. It holds switch slot 20 and text slot 0 side by side.
            /// </summary>
            public class _SecurityPolicySettingsLogging
            {
                /// <summary>
                /// The acquire child is the only member, and through it both the AccessLog switch
                /// and the Sntp text are reached.
                /// </summary>
                [XmlElement("acquire")]
                public _SecurityPolicySettings._SecurityPolicySettingsLogging._SecurityPolicySettingsLoggingAcquire Acquire = new _SecurityPolicySettings._SecurityPolicySettingsLogging._SecurityPolicySettingsLoggingAcquire();

                public class _SecurityPolicySettingsLoggingAcquire
                {
                    [XmlElement("forced")]
                    public _SecurityPolicySettings._SecurityPolicySettingsLogging._SecurityPolicySettingsLoggingAcquire._SecurityPolicySettingsLoggingAcquireForced Forced = new _SecurityPolicySettings._SecurityPolicySettingsLogging._SecurityPolicySettingsLoggingAcquire._SecurityPolicySettingsLoggingAcquireForced();

                    public class _SecurityPolicySettingsLoggingAcquireForced
                    {
                        /// <summary>
                        /// Switch slot 20, the only logging switch.
                        /// </summary>
                        [XmlElement("access_log")]
                        public DcmCryptableURangeElement AccessLog = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Text slot 0. It uses a string element built with 256 in the first and
                        /// last arguments, unlike the version elements, which use 3 and 16.
                        /// </summary>
                        [XmlElement("sntp")]
                        public DcmCryptableStringElement Sntp = new DcmCryptableStringElement(256, 0u, 0u, 3, "sr", 256);
                    }
                }
            }

            /// <summary>
            /// Network group, covering switch slots 21 to 38.
            /// </summary>
            public class _SecurityPolicySettingsNetwork
            {
                /// <summary>
                /// Holds switch slots 21 to 24.
                /// </summary>
                [XmlElement("communication")]
                public _SecurityPolicySettings._SecurityPolicySettingsNetwork._SecurityPolicySettingsNetworkCommunication Communication = new _SecurityPolicySettings._SecurityPolicySettingsNetwork._SecurityPolicySettingsNetworkCommunication();
                /// <summary>
                /// Holds switch slots 25 to 38.
                /// </summary>
                [XmlElement("port")]
                public _SecurityPolicySettings._SecurityPolicySettingsNetwork._SecurityPolicySettingsNetworkPort Port = new _SecurityPolicySettings._SecurityPolicySettingsNetwork._SecurityPolicySettingsNetworkPort();

                public class _SecurityPolicySettingsNetworkCommunication
                {
                    [XmlElement("forced")]
                    public _SecurityPolicySettings._SecurityPolicySettingsNetwork._SecurityPolicySettingsNetworkCommunication._SecurityPolicySettingsNetworkCommunicationForced Forced = new _SecurityPolicySettings._SecurityPolicySettingsNetwork._SecurityPolicySettingsNetworkCommunication._SecurityPolicySettingsNetworkCommunicationForced();
                    [XmlElement("prohibit")]
                    public _SecurityPolicySettings._SecurityPolicySettingsNetwork._SecurityPolicySettingsNetworkCommunication._SecurityPolicySettingsNetworkCommunicationProhibit Prohibit = new _SecurityPolicySettings._SecurityPolicySettingsNetwork._SecurityPolicySettingsNetworkCommunication._SecurityPolicySettingsNetworkCommunicationProhibit();

                    public class _SecurityPolicySettingsNetworkCommunicationForced
                    {
                        /// <summary>
                        /// Switch slot 21.
                        /// </summary>
                        [XmlElement("smb_webdav_server_digital_signature")]
                        public DcmCryptableURangeElement SmbWebdavServerDigitalSignature = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 22.
                        /// </summary>
                        [XmlElement("ssl_server_signature_verification")]
                        public DcmCryptableURangeElement SslServerSignatureVerification = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);
                    }

                    public class _SecurityPolicySettingsNetworkCommunicationProhibit
                    {
                        /// <summary>
                        /// Switch slot 23.
                        /// </summary>
                        [XmlElement("plain_password")]
                        public DcmCryptableURangeElement PlainPassword = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 24. This leaf is separate from the snmp port leaf at slot
                        /// 37, and the two are read and written independently.
                        /// </summary>
                        [XmlElement("snmpv1")]
                        public DcmCryptableURangeElement Snmpv1 = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);
                    }
                }

                public class _SecurityPolicySettingsNetworkPort
                {
                    [XmlElement("prohibit")]
                    public _SecurityPolicySettings._SecurityPolicySettingsNetwork._SecurityPolicySettingsNetworkPort._SecurityPolicySettingsNetworkPortProhibit Prohibit = new _SecurityPolicySettings._SecurityPolicySettingsNetwork._SecurityPolicySettingsNetworkPort._SecurityPolicySettingsNetworkPortProhibit();

                    /// <summary>
                    /// Port switches are slots 25 to 38 in alphabetical order of member name,
                    /// matching the _bools table.
                    /// </summary>
                    public class _SecurityPolicySettingsNetworkPortProhibit
                    {
                        /// <summary>
                        /// Switch slot 25, the first port switch.
                        /// </summary>
                        [XmlElement("bmlinks")]
                        public DcmCryptableURangeElement Bmlinks = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 26.
                        /// </summary>
                        [XmlElement("cpca")]
                        public DcmCryptableURangeElement Cpca = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 27.
                        /// </summary>
                        [XmlElement("ftp")]
                        public DcmCryptableURangeElement Ftp = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 28.
                        /// </summary>
                        [XmlElement("ipfax")]
                        public DcmCryptableURangeElement Ipfax = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 29.
                        /// </summary>
                        [XmlElement("ipp")]
                        public DcmCryptableURangeElement Ipp = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 30.
                        /// </summary>
                        [XmlElement("lpd")]
                        public DcmCryptableURangeElement Lpd = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 31.
                        /// </summary>
                        [XmlElement("mdns")]
                        public DcmCryptableURangeElement Mdns = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 32.
                        /// </summary>
                        [XmlElement("raw")]
                        public DcmCryptableURangeElement Raw = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 33.
                        /// </summary>
                        [XmlElement("remote_operation")]
                        public DcmCryptableURangeElement RemoteOperation = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 34.
                        /// </summary>
                        [XmlElement("slp")]
                        public DcmCryptableURangeElement Slp = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 35.
                        /// </summary>
                        [XmlElement("smb")]
                        public DcmCryptableURangeElement Smb = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 36.
                        /// </summary>
                        [XmlElement("smtp")]
                        public DcmCryptableURangeElement Smtp = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 37, a leaf distinct from the Snmpv1 communication switch at
                        /// slot 24.
                        /// </summary>
                        [XmlElement("snmp")]
                        public DcmCryptableURangeElement Snmp = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);

                        /// <summary>
                        /// Switch slot 38, the last port switch.
                        /// </summary>
                        [XmlElement("wsd")]
                        public DcmCryptableURangeElement Wsd = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);
                    }
                }
            }

            /// <summary>
            /// Policy group. MajorVersion and MinorVersion are text slots 1 and 2.
            /// SecurityAdministratorPassword is a binary element that neither conversion method
            /// reads or writes.
            /// </summary>
            public class _SecurityPolicySettingsPolicy
            {
                /// <summary>
                /// Text slot 1. It is built with the same arguments as MinorVersion, so the two
                /// differ only in tag and slot.
                /// </summary>
                [XmlElement("major_version")]
                public DcmCryptableStringElement MajorVersion = new DcmCryptableStringElement(3, 0u, 0u, 3, "sr", 16);

                /// <summary>
                /// Text slot 2.
                /// </summary>
                [XmlElement("minor_version")]
                public DcmCryptableStringElement MinorVersion = new DcmCryptableStringElement(3, 0u, 0u, 3, "sr", 16);

                /// <summary>
                /// Not part of the flat policy. Its value survives FromSecurityPolicy unchanged,
                /// and ToSecurityPolicy does not expose it.
                /// </summary>
                [XmlElement("security_administrator_password")]
                public DcmCryptableBinaryElement SecurityAdministratorPassword = new DcmCryptableBinaryElement(33, 0u, 0u, 3, "sr", 48);
            }

            /// <summary>
            /// Storage group, holding switch slot 39, the last switch.
            /// </summary>
            public class _SecurityPolicySettingsStorage
            {
                /// <summary>
                /// The data child is the only member, and it leads to switch slot 39.
                /// </summary>
                [XmlElement("data")]
                public _SecurityPolicySettings._SecurityPolicySettingsStorage._SecurityPolicySettingsStorageData Data = new _SecurityPolicySettings._SecurityPolicySettingsStorage._SecurityPolicySettingsStorageData();

                public class _SecurityPolicySettingsStorageData
                {
                    [XmlElement("forced")]
                    public _SecurityPolicySettings._SecurityPolicySettingsStorage._SecurityPolicySettingsStorageData._SecurityPolicySettingsStorageDataForced Forced = new _SecurityPolicySettings._SecurityPolicySettingsStorage._SecurityPolicySettingsStorageData._SecurityPolicySettingsStorageDataForced();

                    public class _SecurityPolicySettingsStorageDataForced
                    {
                        /// <summary>
                        /// Switch slot 39. ToSecurityPolicy reads it last among the switches, and
                        /// FromSecurityPolicy writes it last.
                        /// </summary>
                        [XmlElement("erase_remaining_data")]
                        public DcmCryptableURangeElement EraseRemainingData = new DcmCryptableURangeElement(2, 1u, 0u, 3, "sr", 16);
                    }
                }
            }
        }

        #endregion DcmSecurityPolicySettingsV1 内嵌类型
    }
}
