/*
 * Turns one address-book entry into a flat record of strings and defines the CsvHelper column map
 * for writing such records. The entry arrives as a dictionary from lowercase attribute names to
 * arrays of values. The constructor runs three passes: it picks a single object class, copies the
 * plain attributes, then copies the name and address text fields through bracket wrapping. Most
 * attributes keep only their first value. Six attributes are flattened whole through
 * Export.CsvAddressSettings, and boolean-like ones become "on" or "off". Every property starts as
 * the empty string, so a missing key or a null dictionary yields an empty cell, and
 * DeviceCsvAddressMap names each column after the same key the dictionary uses.
 */
using CsvHelper.Configuration;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.AddressTransform
{
    /// <summary>
    ///  Csv Address Info class.
    /// </summary>
    public class AddressCsvInfo
    {
        #region Properties
        /// <summary>
        /// Holds at most one AbkAddrType member name, chosen by InitializeObjectClass; stays empty
        /// when no recognised type is listed.
        /// </summary>
        public string Objectclass { get; set; } = string.Empty;

        /// <summary>
        /// Cn and the other fields filled in InitializeWithBrackets can carry square brackets added
        /// by AddBrackets, so they may differ from the source value.
        /// </summary>
        public string Cn { get; set; } = string.Empty;

        public string Cnread { get; set; } = string.Empty;

        public string Cnshort { get; set; } = string.Empty;

        public string Subdbid { get; set; } = string.Empty;

        public string Mailaddress { get; set; } = string.Empty;

        public string Dialdata { get; set; } = string.Empty;

        public string Uri { get; set; } = string.Empty;

        public string Url { get; set; } = string.Empty;

        public string Path { get; set; } = string.Empty;

        public string Protocol { get; set; } = string.Empty;

        public string Username { get; set; } = string.Empty;

        public string Pwd { get; set; } = string.Empty;

        public string Member { get; set; } = string.Empty;

        /// <summary>
        /// Written first from the "dn" key and then from "indxid", so an "indxid" value replaces a
        /// "dn" value when both are present.
        /// </summary>
        public string Indxid { get; set; } = string.Empty;

        /// <summary>
        /// Enablepartial, Ecm, Uricommode, Ifaxdirectmode, Pwdinputflag and Enablesfp hold "on",
        /// "off", empty, or the raw source text when it is not a boolean literal.
        /// </summary>
        public string Enablepartial { get; set; } = string.Empty;

        public string Sub { get; set; } = string.Empty;

        public string Faxprotocol { get; set; } = string.Empty;

        public string Ecm { get; set; } = string.Empty;

        public string Txstartspeed { get; set; } = string.Empty;

        public string Commode { get; set; } = string.Empty;

        public string Lineselect { get; set; } = string.Empty;

        public string Uricommode { get; set; } = string.Empty;

        /// <summary>
        /// Holds the upper-cased first value, e.g. "true" becomes "TRUE".
        /// </summary>
        public string Uriflag { get; set; } = string.Empty;

        public string Pwdinputflag { get; set; } = string.Empty;

        public string Ifaxmode { get; set; } = string.Empty;

        public string Transsvcstr1 { get; set; } = string.Empty;

        public string Transsvcstr2 { get; set; } = string.Empty;

        public string Ifaxdirectmode { get; set; } = string.Empty;

        public string Documenttype { get; set; } = string.Empty;

        /// <summary>
        /// Bwpapersize, Bwcompressiontype, Bwresolution, Member, Clpapersize and Clresolution
        /// receive the whole value array flattened by
        /// Export.CsvAddressSettings.ConvetArrayListToStr rather than only the first element.
        /// </summary>
        public string Bwpapersize { get; set; } = string.Empty;

        public string Bwcompressiontype { get; set; } = string.Empty;

        public string Bwpixeltype { get; set; } = string.Empty;

        public string Bwbitsperpixel { get; set; } = string.Empty;

        public string Bwresolution { get; set; } = string.Empty;

        public string Clpapersize { get; set; } = string.Empty;

        public string Clcompressiontype { get; set; } = string.Empty;

        public string Clpixeltype { get; set; } = string.Empty;

        public string Clbitsperpixel { get; set; } = string.Empty;

        public string Clresolution { get; set; } = string.Empty;

        public string Accesscode { get; set; } = string.Empty;

        public string UUid { get; set; } = string.Empty;

        public string Cnreadlang { get; set; } = string.Empty;

        public string Enablesfp { get; set; } = string.Empty;

        public string Memberobjectuuid { get; set; } = string.Empty;

        public string Loginusername { get; set; } = string.Empty;

        public string Logindomainname { get; set; } = string.Empty;

        public string Usergroupname { get; set; } = string.Empty;

        public string Personalid { get; set; } = string.Empty;
        #endregion

        /// <summary>
        /// Leaves every property as the empty string.
        /// </summary>
        public AddressCsvInfo()
        {
        }

        /// <summary>
        /// A null dictionary is accepted and produces an all-empty record; otherwise all three
        /// initialisation passes run.
        /// </summary>
        public AddressCsvInfo(Dictionary<string, string[]> addressInfoDic)
        {
            if (addressInfoDic != null)
            {
                Initialize(addressInfoDic);
            }
        }

        /// <summary>
        /// The three passes write disjoint sets of properties, so their order does not change the
        /// result.
        /// </summary>
        private void Initialize(Dictionary<string, string[]> addressInfoDic)
        {
            InitializeObjectClass(addressInfoDic);
            InitializeWithoutBrackets(addressInfoDic);
            InitializeWithBrackets(addressInfoDic);
        }

        /// <summary>
        /// Each recognised type is tested in turn and a later match overwrites an earlier one, so
        /// the last listed type that appears wins. For example, ["top", "email", "ifax"] gives
        /// "ifax". A list with none of these leaves Objectclass empty.
        /// </summary>
        private void InitializeObjectClass(Dictionary<string, string[]> addressInfoDic)
        {
            if (addressInfoDic.TryGetValue("objectclass", out var objectclasses))
            {
                // Array.IndexOf compares with ordinary string equality, which is case-sensitive,
                // so "Email" would not match the enum name "email".
                if (Array.IndexOf(objectclasses, AbkAddrType.email.ToString()) != -1)
                {
                    Objectclass = AbkAddrType.email.ToString();
                }

                if (Array.IndexOf(objectclasses, AbkAddrType.g3fax.ToString()) != -1)
                {
                    Objectclass = AbkAddrType.g3fax.ToString();
                }

                if (Array.IndexOf(objectclasses, AbkAddrType.ifax.ToString()) != -1)
                {
                    Objectclass = AbkAddrType.ifax.ToString();
                }

                if (Array.IndexOf(objectclasses, AbkAddrType.remotefilesystem.ToString()) != -1)
                {
                    Objectclass = AbkAddrType.remotefilesystem.ToString();
                }

                if (Array.IndexOf(objectclasses, AbkAddrType.groupofids.ToString()) != -1)
                {
                    Objectclass = AbkAddrType.groupofids.ToString();
                }

                // Checked last, so ipfax takes precedence over every other recognised type present
                // in the same list.
                if (Array.IndexOf(objectclasses, AbkAddrType.ipfax.ToString()) != -1)
                {
                    Objectclass = AbkAddrType.ipfax.ToString();
                }
            }
        }

        /// <summary>
        /// Every key found here is expected to hold at least one element, because its first element
        /// is read directly. Keys that are absent leave their property empty.
        /// </summary>
        private void InitializeWithoutBrackets(Dictionary<string, string[]> addressInfoDic)
        {
            if (addressInfoDic.TryGetValue("uuid", out var uuids))
            {
                UUid = uuids[0];
            }

            if (addressInfoDic.TryGetValue("accesscode", out var accesscodes))
            {
                Accesscode = accesscodes[0];
            }

            if (addressInfoDic.TryGetValue("protocol", out var protocolObject))
            {
                Protocol = protocolObject[0];
            }

            if (addressInfoDic.TryGetValue("enablepartial", out var enablepartialObjs))
            {
                // The inner call maps "True" to "on". The outer call cannot parse "on" as a
                // boolean and returns it unchanged, so the result is "on"; "false" likewise ends
                // as "off".
                Enablepartial = BoolConvert(BoolConvert(enablepartialObjs[0]));
            }

            if (addressInfoDic.TryGetValue("pwd", out var pwds))
            {
                Pwd = pwds[0];
            }

            if (addressInfoDic.TryGetValue("faxprotocol", out var faxprotocols))
            {
                Faxprotocol = faxprotocols[0];
            }

            if (addressInfoDic.TryGetValue("commode", out var commodes))
            {
                Commode = commodes[0];
            }

            if (addressInfoDic.TryGetValue("ecm", out var ecms))
            {
                Ecm = BoolConvert(BoolConvert(ecms[0]));
            }

            if (addressInfoDic.TryGetValue("txstartspeed", out var txstartspeeds))
            {
                Txstartspeed = txstartspeeds[0];
            }

            if (addressInfoDic.TryGetValue("lineselect", out var lineselects))
            {
                Lineselect = lineselects[0];
            }

            if (addressInfoDic.TryGetValue("uriflag", out var uriflags))
            {
                // ToUpper follows the current culture's casing rules.
                Uriflag = uriflags[0].ToUpper();
            }

            if (addressInfoDic.TryGetValue("uricommode", out var uricommodes))
            {
                Uricommode = BoolConvert(BoolConvert(uricommodes[0]));
            }

            if (addressInfoDic.TryGetValue("ifaxmode", out var ifaxmodes))
            {
                Ifaxmode = ifaxmodes[0];
            }

            if (addressInfoDic.TryGetValue("ifaxdirectmode", out var ifaxdirectmods))
            {
                Ifaxdirectmode = BoolConvert(BoolConvert(ifaxdirectmods[0]));
            }

            if (addressInfoDic.TryGetValue("bwpapersize", out var bwpapersizes))
            {
                // Paper sizes can hold several values, so the whole array is passed on instead of
                // only its first element.
                Bwpapersize = Export.CsvAddressSettings.ConvetArrayListToStr(bwpapersizes);
            }

            if (addressInfoDic.TryGetValue("bwcompressiontype", out var bwcompressiontypes))
            {
                Bwcompressiontype = Export.CsvAddressSettings.ConvetArrayListToStr(bwcompressiontypes);
            }

            if (addressInfoDic.TryGetValue("bwresolution",out var bwresolutions))
            {
                Bwresolution = Export.CsvAddressSettings.ConvetArrayListToStr(bwresolutions);
            }

            if (addressInfoDic.TryGetValue("bwpixeltype", out var bwpixeltypes))
            {
                Bwpixeltype = bwpixeltypes[0];
            }

            if (addressInfoDic.TryGetValue("bwbitsperpixel", out var bwbitsperpixels))
            {
                Bwbitsperpixel = bwbitsperpixels[0];
            }

            if (addressInfoDic.TryGetValue("pwdinputflag",out var pwdinputflags))
            {
                Pwdinputflag = BoolConvert(BoolConvert(pwdinputflags[0]));
            }

            if (addressInfoDic.TryGetValue("enablesfp", out var enablesfps))
            {
                Enablesfp = BoolConvert(BoolConvert(enablesfps[0]));
            }

            if (addressInfoDic.TryGetValue("subdbid", out var subdbids))
            {
                Subdbid = subdbids[0];
            }

            // The distinguished name is stored in Indxid; a later "indxid" key overrides it.
            if (addressInfoDic.TryGetValue("dn",out var dns))
            {
                Indxid = dns[0];
            }

            if (addressInfoDic.TryGetValue("member",out var members))
            {
                // Group members are multi-valued, so the full array is flattened rather than
                // taking the first element.
                Member = Export.CsvAddressSettings.ConvetArrayListToStr(members);
            }

            if (addressInfoDic.TryGetValue("documenttype", out var documenttypes))
            {
                Documenttype = documenttypes[0];
            }

            if (addressInfoDic.TryGetValue("clpapersize", out var clpapersizes))
            {
                Clpapersize = Export.CsvAddressSettings.ConvetArrayListToStr(clpapersizes);
            }

            if (addressInfoDic.TryGetValue("clresolution", out var clresolutions))
            {
                Clresolution = Export.CsvAddressSettings.ConvetArrayListToStr(clresolutions);
            }

            // Unlike Bwcompressiontype, only the first colour compression value is kept.
            if (addressInfoDic.TryGetValue("clcompressiontype", out var clcompressiontypes))
            {
                Clcompressiontype = clcompressiontypes[0];
            }

            if (addressInfoDic.TryGetValue("clpixeltype", out var clpixeltypes))
            {
                Clpixeltype = clpixeltypes[0];
            }

            if (addressInfoDic.TryGetValue("clbitsperpixel", out var clbitsperpixels))
            {
                Clbitsperpixel = clbitsperpixels[0];
            }

            if (addressInfoDic.TryGetValue("cnreadlang",out var cnreadlangs))
            {
                Cnreadlang = cnreadlangs[0];
            }

            // Runs after the "dn" check, so this value replaces any distinguished name already
            // stored in Indxid.
            if (addressInfoDic.TryGetValue("indxid", out var indxids))
            {
                Indxid = indxids[0];
            }

            if (addressInfoDic.TryGetValue("memberobjectuuid", out var memberobjectuuids))
            {
                Memberobjectuuid = memberobjectuuids[0];
            }

            if (addressInfoDic.TryGetValue("loginusername", out var loginusernames))
            {
                Loginusername = loginusernames[0];
            }

            if (addressInfoDic.TryGetValue("logindomainname", out var logindomainnames))
            {
                Logindomainname = logindomainnames[0];
            }

            if (addressInfoDic.TryGetValue("usergroupname", out var usergroupnames))
            {
                Usergroupname = usergroupnames[0];
            }

            if (addressInfoDic.TryGetValue("personalid", out var personalids))
            {
                Personalid = personalids[0];
            }
        }

        /// <summary>
        /// These name, address and path fields go through AddBrackets, so qualifying values are
        /// wrapped in square brackets. As in the other pass, each present key must hold at least
        /// one element.
        /// </summary>
        private void InitializeWithBrackets(Dictionary<string, string[]> addressInfoDic)
        {
            if (addressInfoDic.TryGetValue("cn", out var cns))
            {
                Cn = AddBrackets(cns[0]);
            }

            if (addressInfoDic.TryGetValue("cnread", out var cnreads))
            {
                Cnread = AddBrackets(cnreads[0]);
            }

            if (addressInfoDic.TryGetValue("cnshort", out var cnshorts))
            {
                Cnshort = AddBrackets(cnshorts[0]);
            }

            if (addressInfoDic.TryGetValue("mailaddress", out var mailaddresses))
            {
                Mailaddress = AddBrackets(mailaddresses[0]);
            }

            if (addressInfoDic.TryGetValue("dialdata", out var dialdatas))
            {
                Dialdata = AddBrackets(dialdatas[0]);
            }

            if (addressInfoDic.TryGetValue("uri", out var uris))
            {
                Uri = AddBrackets(uris[0]);
            }

            if (addressInfoDic.TryGetValue("sub", out var subs))
            {
                Sub = AddBrackets(subs[0]);
            }

            if (addressInfoDic.TryGetValue("transsvcstr1", out var transsvcstr1s))
            {
                Transsvcstr1 = AddBrackets(transsvcstr1s[0]);
            }

            if (addressInfoDic.TryGetValue("transsvcstr2", out var transsvcstr2s))
            {
                Transsvcstr2 = AddBrackets(transsvcstr2s[0]);
            }

            if (addressInfoDic.TryGetValue("url", out var urls))
            {
                Url = AddBrackets(urls[0]);
            }

            if (addressInfoDic.TryGetValue("path", out var paths))
            {
                Path = AddBrackets(paths[0]);
            }

            if (addressInfoDic.TryGetValue("username", out var usernames))
            {
                Username = AddBrackets(usernames[0]);
            }
        }

        /// <summary>
        /// Normalises a boolean-like string for the CSV: null or empty gives empty, a parsable
        /// boolean gives "on" or "off", and anything else is returned as is. Because "on" and "off"
        /// are returned unchanged by a second call, applying it twice gives the same result as
        /// once.
        /// </summary>
        private string BoolConvert(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            try
            {
                // Convert.ToBoolean accepts "true" or "false" in any letter case, ignoring
                // surrounding whitespace; any other text throws FormatException.
                if (Convert.ToBoolean(value))
                {
                    return "on";
                }

                return "off";
            }
            catch
            {
                // Unparsable input such as "on", "1" or "yes" falls through here and is kept
                // verbatim.
                return value;
            }
        }

        /// <summary>
        /// add brackets for Csv file.
        /// </summary>
        /// <param name="value">value.</param>
        /// <returns>value.</returns>
        private string AddBrackets(string value)
        {
            // Example: "0312345678" becomes "[0312345678]", "[abc]" becomes "[[abc]]", and "abc"
            // or "[abc" stay unchanged.
            if (IsNeedAddBrackets(value))
            {
                return "[" + value + "]";
            }

            return value;
        }

        /// <summary>
        /// is  need add brackets.
        /// </summary>
        /// <param name="value">value.</param>
        /// <returns>bool.</returns>
        private bool IsNeedAddBrackets(string value)
        {
            // The value must not be null, since StartsWith is called on it directly. Any value
            // whose first character is zero needs wrapping.
            if (value.StartsWith("0"))
            {
                return true;
            }

            // A value already enclosed in brackets is wrapped again, so the brackets around the
            // source value remain inside the added pair.
            if (value.StartsWith("[") && value.EndsWith("]"))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// DeviceCsvAddressMap.
    /// </summary>
    public class DeviceCsvAddressMap : ClassMap<AddressCsvInfo>
    {
        /// <summary>
        /// Binds each property to a lowercase column name identical to the dictionary key it is
        /// read from. The Indxid column is the exception in content, since it may carry the "dn"
        /// value. CsvHelper writes the columns in the order of these Map calls.
        /// </summary>
        public DeviceCsvAddressMap()
        {
            Map(m => m.Objectclass).Name("objectclass");
            Map(m => m.Cn).Name("cn");
            Map(m => m.Cnread).Name("cnread");
            Map(m => m.Cnshort).Name("cnshort");
            Map(m => m.Subdbid).Name("subdbid");
            Map(m => m.Mailaddress).Name("mailaddress");
            Map(m => m.Dialdata).Name("dialdata");
            Map(m => m.Uri).Name("uri");
            Map(m => m.Url).Name("url");
            Map(m => m.Path).Name("path");
            Map(m => m.Protocol).Name("protocol");
            Map(m => m.Username).Name("username");
            Map(m => m.Pwd).Name("pwd");
            Map(m => m.Member).Name("member");
            Map(m => m.Indxid).Name("indxid");
            Map(m => m.Enablepartial).Name("enablepartial");
            Map(m => m.Sub).Name("sub");
            Map(m => m.Faxprotocol).Name("faxprotocol");
            Map(m => m.Ecm).Name("ecm");
            Map(m => m.Txstartspeed).Name("txstartspeed");
            Map(m => m.Commode).Name("commode");
            Map(m => m.Lineselect).Name("lineselect");
            Map(m => m.Uricommode).Name("uricommode");
            Map(m => m.Uriflag).Name("uriflag");
            Map(m => m.Pwdinputflag).Name("pwdinputflag");
            Map(m => m.Ifaxmode).Name("ifaxmode");
            Map(m => m.Transsvcstr1).Name("transsvcstr1");
            Map(m => m.Transsvcstr2).Name("transsvcstr2");
            Map(m => m.Ifaxdirectmode).Name("ifaxdirectmode");
            Map(m => m.Documenttype).Name("documenttype");
            Map(m => m.Bwpapersize).Name("bwpapersize");
            Map(m => m.Bwcompressiontype).Name("bwcompressiontype");
            Map(m => m.Bwpixeltype).Name("bwpixeltype");
            Map(m => m.Bwbitsperpixel).Name("bwbitsperpixel");
            Map(m => m.Bwresolution).Name("bwresolution");
            Map(m => m.Clpapersize).Name("clpapersize");
            Map(m => m.Clcompressiontype).Name("clcompressiontype");
            Map(m => m.Clpixeltype).Name("clpixeltype");
            Map(m => m.Clbitsperpixel).Name("clbitsperpixel");
            Map(m => m.Clresolution).Name("clresolution");
            Map(m => m.Accesscode).Name("accesscode");
            Map(m => m.UUid).Name("uuid");
            Map(m => m.Cnreadlang).Name("cnreadlang");
            Map(m => m.Enablesfp).Name("enablesfp");
            Map(m => m.Memberobjectuuid).Name("memberobjectuuid");
            Map(m => m.Loginusername).Name("loginusername");
            Map(m => m.Logindomainname).Name("logindomainname");
            Map(m => m.Usergroupname).Name("usergroupname");
            Map(m => m.Personalid).Name("personalid");
        }
    }
}
