/*
 * Validates an address-book set against the input and capacity limits of the NCA and NEXUS device
 * platforms and caches one result per set ID. GetCheckResult returns a cached result when one
 * exists; otherwise DoCheck runs every check and stores the outcome. Each address check opens a
 * PrinterAbmProvider, loads the addresses of every book in the set, and dispatches on address type
 * to a per-type check. It returns false at the first failing address. Number checks run per book
 * and record either destination-number range errors or total-count limits, depending on the book's
 * UseDstNumber flag.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AddressBookDelivery
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PrinterAbm.DTO.MA;
    using PrinterAbmPlugin.Manager.Model;
    using AddressType = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.AddrType;
    using EmailAddress = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.EmailAddress;
    using FaxAddress = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.FaxAddress;
    using FileAddress = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.FileAddress;
    using IFaxAddress = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.IFaxAddress;
    using AddrBookType = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.AddrBookType;
    using DevicePlatform = Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DevicePlatform;

    /// <summary>
    /// 监测地址簿的设定
    /// </summary>
    public class AbmAddressBookSetChecker
    {
        /// <summary>
        /// Resource IDs stored in NumberCheckResutsDto when the largest destination number exceeds
        /// a platform's range, one per platform and book type.
        /// </summary>
        const string NCA_NORMAL_ADDRESSBOOK_OverLimitErrorStr = "abm:subtask.log.nca.normal.addressbook.number.outofrange.error";
        const string NEXUS_NORMAL_ADDRESSBOOK_OverLimitErrorStr = "abm:subtask.log.nexus.normal.addressbook.number.outofrange.error";
        const string NCA_ONETOUCH_ADDRESSBOOK_OverLimitErrorStr = "abm:subtask.log.nca.onetouch.addressbook.number.outofrange.error";
        const string NEXUS_ONETOUCH_ADDRESSBOOK_OverLimitErrorStr = "abm:subtask.log.nexus.onetouch.addressbook.number.outofrange.error";

        /// <summary>
        /// Email and IFax limits are counted in UTF-16 characters via string.Length and apply to
        /// NCA and NEXUS alike.
        /// </summary>
        const int EMAIL_ADDRESS_MAX_LENGTH_FOR_NCA_NEXUS = 120;
        const int IFAX_ADDRESS_MAX_LENGTH_FOR_NCA_NEXUS = 120;

        /// <summary>
        /// File host limits differ by platform and, on NEXUS, by protocol. The NEXUS smb limit is
        /// compared against a byte length from GetLength; the others are compared against character
        /// counts.
        /// </summary>
        const int FILE_HOST_MAX_LENGTH_FOR_NCA = 120;
        const int FILE_HOST_FTP_MAX_LENGTH_FOR_NEXUS = 47;
        const int FILE_HOST_SMB_MAX_LENGTH_FOR_NEXUS = 120;

        /// <summary>
        /// Path limit used for NCA and for NEXUS ftp; NEXUS smb paths use the smb limit instead.
        /// </summary>
        const int FILE_PATH_MAX_LENGTH_FOR_NCA_NEXUS = 120;
        /// <summary>
        /// Per-instance cache of finished checks keyed by set ID. Entries are added but never
        /// removed in this class, so GetCheckResult keeps returning the first result for a set ID
        /// for the life of this checker.
        /// </summary>
        readonly Dictionary<Guid, AddressBookSetCheckResultDto> results = new Dictionary<Guid, AddressBookSetCheckResultDto>();
        /// <summary>
        /// Every encoding the runtime reports, read once per checker and reused by GetLength for
        /// each smb length check.
        /// </summary>
        readonly EncodingInfo[] encodings = Encoding.GetEncodings();

        /// <summary>
        /// 取得指定Set缓存的检查结果
        /// </summary>
        /// <param name="addressBookSetId">Set ID</param>
        /// <param name="addressBookSetBooks">Set中包含的地址簿设定情报</param>
        /// <returns>检查结果</returns>
        public AddressBookSetCheckResultDto GetCheckResult(Guid addressBookSetId, ICollection<AddressBookSetBook> addressBookSetBooks)
        {
            // 是否已有缓存的检查结果
            if (results.ContainsKey(addressBookSetId))
            {
                // On a hit, the addressBookSetBooks argument is not looked at, so changes to the
                // set's books after the first check are not reflected.
                AddressBookSetCheckResultDto result;
                results.TryGetValue(addressBookSetId, out result);
                return result;
            }

            // 执行检查生成结果
            return DoCheck(addressBookSetId, addressBookSetBooks);
        }

        /// <summary>
        /// 执行检查并缓存检查结果
        /// </summary>
        /// <param name="addressBookSetId">Set ID</param>
        /// <param name="addressBookSetBooks">Set中包含的地址簿设定情报</param>
        /// <returns>检查结果</returns>
        private AddressBookSetCheckResultDto DoCheck(Guid addressBookSetId, ICollection<AddressBookSetBook> addressBookSetBooks)
        {
            var result = new AddressBookSetCheckResultDto();
            // Checks run in a fixed order, and each address check opens its own provider and
            // reloads every book's addresses.
            result.MultiAddressListsExists = this.CheckMultiAddressLists(addressBookSetBooks);
            // The three address checks iterate the collection with foreach and so require it to be
            // non-null. CheckMultiAddressLists and CheckNumber are different: they map a null
            // collection to false and null.
            result.ValueNotNull = this.CheckNotNullValidity(addressBookSetBooks);
            result.ValueMatchNCAAllAsciiCodeLimit = this.CheckIsAsciiCodeValidity(
                DevicePlatform.NCA, addressBookSetBooks);
            result.ValueMatchNEXUSAllAsciiCodeLimit = this.CheckIsAsciiCodeValidity(
                DevicePlatform.NEXUS, addressBookSetBooks);
            result.ValueLengthMatchNCALimit = this.CheckInputValidity(
                DevicePlatform.NCA, addressBookSetBooks);
            result.ValueLengthMatchNEXUSLimit = this.CheckInputValidity(
                DevicePlatform.NEXUS, addressBookSetBooks);
            // CheckNumber returns a deferred LINQ query, so the per-book database reads run
            // whenever NumberCheckResuts is enumerated, not at this point.
            result.NumberCheckResuts = this.CheckNumber(addressBookSetBooks);
            // Dictionary.Add throws when the ID is already present. That exception is discarded,
            // the existing cache entry stays, and the freshly computed result is still returned.
            try
            {
                // 设置缓存
                this.results.Add(addressBookSetId, result);
            }
            catch 
            {
            }
            return result;
        }

        /// <summary>
        /// 检查是否存在多个接收目的地列表
        /// </summary>
        /// <param name="addressBookSetBooks">地址簿设定情报</param>
        /// <returns>检查结果</returns>
        public bool CheckMultiAddressLists(
            ICollection<AddressBookSetBook> addressBookSetBooks)
        {
            // Counts books whose type is not OneTouch and reports true only for two or more. Two
            // such books give true; one such book with any number of one-touch books gives false;
            // a null collection gives false.
            var recpList = addressBookSetBooks == null ?
                null : addressBookSetBooks.Where(s =>
                    s.Type != AddressBookSetBook.SetType.OneTouch);
            if (recpList != null && recpList.Any() &&
                recpList.Count() > 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 检查地址簿项目值是否为空
        /// </summary>
        /// <param name="addressBookSetBooks">Set中包含的地址簿设定情报</param>
        /// <returns>检查结果</returns>
        public bool CheckNotNullValidity(ICollection<AddressBookSetBook> addressBookSetBooks)
        {
            using (PrinterAbmProvider provider = new PrinterAbmProvider())
            {
                // 地址簿数据检查
                foreach (AddressBookSetBook setBook in addressBookSetBooks)
                {
                    // Addresses come through the provider opened for this call, which is disposed
                    // when the method returns, including on an early false.
                    var addresses = provider.GetExistAddressesInAddressBook(setBook.AddressBookId);
                    foreach (var item in addresses)
                    {
                        // Address types without a case are skipped and count as valid.
                        switch (item.Address.AddressType)
                        {
                            case AddressType.Email:
                                // The cast goes through object so it compiles from the Address
                                // property's static type. If the runtime type does not match the
                                // AddressType tag, it throws InvalidCastException.
                                var emailAddress = (EmailAddress)(object)item.Address;
                                if (!CheckEmailNotNullValidity(emailAddress))
                                {
                                    return false;
                                }

                                break;
                            case AddressType.Fax:
                                var faxAddress = (FaxAddress)(object)item.Address;
                                if (!CheckFaxNotNullValidity(faxAddress))
                                {
                                    return false;
                                }

                                break;
                            case AddressType.IFax:
                                var iFaxAddress = (IFaxAddress)(object)item.Address;
                                if (!CheckIFaxNotNullValidity(iFaxAddress))
                                {
                                    return false;
                                }

                                break;
                            case AddressType.File:
                                var fileAddress = (FileAddress)(object)item.Address;
                                if (!CheckFileNotNullValidity(fileAddress))
                                {
                                    return false;
                                }

                                break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 检查地址簿项目入力值是否是符合设备平台支持的Ascii码
        /// </summary>
        /// <param name="devicePlatform">要检查的设备平台</param>
        /// <param name="addressBookSetBooks">Set中包含的地址簿设定情报</param>
        /// <returns>检查结果</returns>
        public bool CheckIsAsciiCodeValidity(DevicePlatform devicePlatform, ICollection<AddressBookSetBook> addressBookSetBooks)
        {
            using (PrinterAbmProvider provider = new PrinterAbmProvider())
            {
                // 地址簿数据检查
                foreach (AddressBookSetBook setBook in addressBookSetBooks)
                {
                    var addresses = provider.GetExistAddressesInAddressBook(setBook.AddressBookId);
                    foreach (var item in addresses)
                    {
                        // Fax addresses have no case here, so this method does not ASCII-check
                        // their dial data or URI.
                        switch (item.Address.AddressType)
                        {
                            case AddressType.Email:
                                var emailAddress = (EmailAddress)(object)item.Address;
                                if (!CheckEmailIsAsciiCodeValidity(devicePlatform, emailAddress))
                                {
                                    return false;
                                }

                                break;
                            case AddressType.IFax:
                                var iFaxAddress = (IFaxAddress)(object)item.Address;
                                if (!CheckIFaxIsAsciiCodeValidity(devicePlatform, iFaxAddress))
                                {
                                    return false;
                                }

                                break;
                            case AddressType.File:
                                var fileAddress = (FileAddress)(object)item.Address;
                                if (!CheckFileIsAsciiCodeValidity(devicePlatform, fileAddress))
                                {
                                    return false;
                                }

                                break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 检查地址簿项目入力值是否符合设备平台字符长度限制
        /// </summary>
        /// <param name="devicePlatform">要检查的设备平台</param>
        /// <param name="addressBookSetBooks">Set中包含的地址簿设定情报</param>
        /// <returns>检查结果</returns>
        public bool CheckInputValidity(DevicePlatform devicePlatform, ICollection<AddressBookSetBook> addressBookSetBooks)
        {
            using (PrinterAbmProvider provider = new PrinterAbmProvider())
            {
                // 地址簿数据检查
                foreach (AddressBookSetBook setBook in addressBookSetBooks)
                {
                    var addresses = provider.GetExistAddressesInAddressBook(setBook.AddressBookId);
                    foreach (var item in addresses)
                    {
                        // As in the ASCII check, Fax addresses get no length check; only Email,
                        // IFax and File are measured.
                        switch (item.Address.AddressType)
                        {
                            case AddressType.Email:
                                var emailAddress = (EmailAddress)(object)item.Address;
                                if (!CheckEmailValidity(devicePlatform, emailAddress))
                                {
                                    return false;
                                }
                                break;
                            case AddressType.IFax:
                                var iFaxAddress = (IFaxAddress)(object)item.Address;
                                if (!CheckIFaxValidity(devicePlatform, iFaxAddress))
                                {
                                    return false;
                                }

                                break;
                            case AddressType.File:
                                var fileAddress = (FileAddress)(object)item.Address;
                                if (!CheckFileValidity(devicePlatform, fileAddress))
                                {
                                    return false;
                                }

                                break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 检查EMail站点的EMail地址入力值是否为空
        /// </summary>
        /// <param name="address">目的地地址</param>
        /// <returns>检查结果</returns>
        public bool CheckEmailNotNullValidity(EmailAddress address)
        {
            // Null and empty both count as missing; a whitespace-only address passes.
            return string.IsNullOrEmpty(address.MailAddress) ? false : true;
        }

        /// <summary>
        /// 检查FAX站点的FAX地址入力值是否为空
        /// </summary>
        /// <param name="address">目的地地址</param>
        /// <returns>检查结果</returns>
        public bool CheckFaxNotNullValidity(FaxAddress address)
        {

            // UriFlag selects which field must be filled: DialData when it is false, Uri when it
            // is true. The other field may be empty.
            if ((!address.UriFlag) && (string.IsNullOrEmpty(address.DialData)))
            {
                return false;
            }
            else if ((address.UriFlag) && (string.IsNullOrEmpty(address.Uri)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 检查IFAX站点的EMail地址入力值是否为空
        /// </summary>
        /// <param name="address">目的地地址</param>
        /// <returns>检查结果</returns>
        public bool CheckIFaxNotNullValidity(IFaxAddress address)
        {
            return string.IsNullOrEmpty(address.MailAddress) ? false : true;
        }

        /// <summary>
        /// 检查FILE站点的设定项目是否为空
        /// </summary>
        /// <param name="address">目的地地址</param>
        /// <returns>检查结果</returns>
        public bool CheckFileNotNullValidity(FileAddress address)
        {
            // A host name is required for every protocol. Protocol names are compared
            // case-sensitively, so "FTP" gets neither the ftp nor the ipx extra rule.
            if (string.IsNullOrEmpty(address.HostName))
            {
                return false;
            }

            if ((address.Protocol == "ftp") && string.IsNullOrEmpty(address.UserName))
            {
                return false;
            }

            // For ipx, both path and user name are required; for ftp, only the user name. Any
            // other protocol needs only the host.
            if (address.Protocol == "ipx" &&
                (string.IsNullOrEmpty(address.Path) || string.IsNullOrEmpty(address.UserName)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 检查EMail地址入力值是否是设备平台支持的Ascii码
        /// </summary>
        /// <param name="devicePlatform">设备平台</param>
        /// <param name="address">目的地地址</param>
        /// <returns>检查结果</returns>
        public bool CheckEmailIsAsciiCodeValidity(DevicePlatform devicePlatform, EmailAddress address)
        {
            // Only NCA and NEXUS restrict email to printable ASCII; any other platform value
            // passes.
            if ((devicePlatform == DevicePlatform.NCA || devicePlatform == DevicePlatform.NEXUS) &&
                !IsStrAllAsciiCode(address.MailAddress))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 检查IFAX站点的EMail地址入力值是否是设备平台支持的Ascii码
        /// </summary>
        /// <param name="devicePlatform">设备平台</param>
        /// <param name="address">目的地地址</param>
        /// <returns>检查结果</returns>
        public bool CheckIFaxIsAsciiCodeValidity(DevicePlatform devicePlatform, IFaxAddress address)
        {
            // Same rule as for Email, applied to the IFax mail address.
            if ((devicePlatform == DevicePlatform.NCA || devicePlatform == DevicePlatform.NEXUS) &&
                !IsStrAllAsciiCode(address.MailAddress))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 检查FILE设定项目入力值是否是设备平台支持的Ascii码
        /// </summary>
        /// <param name="devicePlatform">设备平台</param>
        /// <param name="address">目的地地址</param>
        /// <returns>检查结果</returns>
        public bool CheckFileIsAsciiCodeValidity(DevicePlatform devicePlatform, FileAddress address)
        {
            // Only Nexus with ftp checks file fields for ASCII; NCA and other protocols always
            // pass. An empty path or host name is allowed.
            if (devicePlatform == DevicePlatform.NEXUS && address.Protocol == "ftp" &&
                (!IsStrAllAsciiCode(address.HostName) ||
                (!string.IsNullOrEmpty(address.Path) && !IsStrAllAsciiCode(address.Path))))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 检查EMail站点的EMail地址入力值是否支持设备平台字符长度限制
        /// </summary>
        /// <param name="devicePlatform">设备平台</param>
        /// <param name="address">目的地地址</param>
        /// <returns>检查结果</returns>
        public bool CheckEmailValidity(DevicePlatform devicePlatform, EmailAddress address)
        {
            // A null MailAddress passes here; CheckNotNullValidity is the check that reports empty
            // values.
            if ((devicePlatform == DevicePlatform.NCA || devicePlatform == DevicePlatform.NEXUS) &&
                !string.IsNullOrEmpty(address.MailAddress) && address.MailAddress.Length > EMAIL_ADDRESS_MAX_LENGTH_FOR_NCA_NEXUS)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 检查IFAX站点的EMail地址入力值是否支持设备平台字符长度限制
        /// </summary>
        /// <param name="devicePlatform">设备平台</param>
        /// <param name="address">目的地地址</param>
        /// <returns>检查结果</returns>
        public bool CheckIFaxValidity(DevicePlatform devicePlatform, IFaxAddress address)
        {
            // Example: on NCA or NEXUS, a 121-character mail address fails and a 120-character one
            // passes. An empty one passes and is left to CheckIFaxNotNullValidity.
            if ((devicePlatform == DevicePlatform.NCA || devicePlatform == DevicePlatform.NEXUS) &&
                !string.IsNullOrEmpty(address.MailAddress) && address.MailAddress.Length > IFAX_ADDRESS_MAX_LENGTH_FOR_NCA_NEXUS)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 检查FILE设定项目入力值是否支持设备平台字符长度限制
        /// </summary>
        /// <param name="devicePlatform">设备平台</param>
        /// <param name="address">目的地地址</param>
        /// <returns>检查结果</returns>
        public bool CheckFileValidity(DevicePlatform devicePlatform, FileAddress address)
        {
            // Platforms other than NCA and NEXUS match no case and pass with no checks.
            switch (devicePlatform)
            {
                case DevicePlatform.NCA:
                    // NCA applies host and path limits to every protocol, in characters.
                    if (!string.IsNullOrEmpty(address.HostName) && address.HostName.Length > FILE_HOST_MAX_LENGTH_FOR_NCA)
                    {
                        return false;
                    }

                    if (!string.IsNullOrEmpty(address.Path) && address.Path.Length > FILE_PATH_MAX_LENGTH_FOR_NCA_NEXUS)
                    {
                        return false;
                    }

                    break;
                case DevicePlatform.NEXUS:
                    // Example: a 48-character ftp host fails on NEXUS but passes on NCA, whose
                    // host limit is 120.
                    if (address.Protocol == "ftp")
                    {
                        if (!string.IsNullOrEmpty(address.HostName) && address.HostName.Length > FILE_HOST_FTP_MAX_LENGTH_FOR_NEXUS)
                        {
                            return false;
                        }

                        if (!string.IsNullOrEmpty(address.Path) && address.Path.Length > FILE_PATH_MAX_LENGTH_FOR_NCA_NEXUS)
                        {
                            return false;
                        }
                    }

                    // smb lengths are measured in bytes by GetLength rather than in characters.
                    // Protocols other than ftp and smb get no length check on NEXUS.
                    if (address.Protocol == "smb")
                    {
                        if (!string.IsNullOrEmpty(address.HostName) && GetLength(address.HostName) > FILE_HOST_SMB_MAX_LENGTH_FOR_NEXUS)
                        {
                            return false;
                        }

                        if (!string.IsNullOrEmpty(address.Path) && GetLength(address.Path) > FILE_HOST_SMB_MAX_LENGTH_FOR_NEXUS)
                        {
                            return false;
                        }
                    }

                    break;
            }

            return true;
        }

        /// <summary>
        /// 检查地址簿项目入力值是否符合设备平台支持的数量限制
        /// </summary>
        /// <param name="addressBookSetBooks">设定中包含的地址簿情报</param>
        /// <returns>检查结果</returns>
        public IEnumerable<NumberCheckResutsDto> CheckNumber(ICollection<AddressBookSetBook> addressBookSetBooks)
        {
            // Yields one NumberCheckResutsDto per book, in collection order, or null for a null
            // collection.
            return addressBookSetBooks == null ?
                null : addressBookSetBooks.Select(s => CheckNumber(s));
        }

        /// <summary>
        /// 检查地址簿项目入力值是否符合设备平台支持的数量限制
        /// </summary>
        /// <param name="addressBookSetBook">设定中包含的地址簿情报</param>
        /// <returns>检查结果</returns>
        private NumberCheckResutsDto CheckNumber(AddressBookSetBook addressBookSetBook)
        {
            if (addressBookSetBook == null)
            {
                // A null book still yields an entry, with an empty ID and the DTO's defaults.
                return new NumberCheckResutsDto(Guid.Empty);
            }

            var result = new NumberCheckResutsDto(addressBookSetBook.AddressBookId);
            using (PrinterAbmProvider provider = new PrinterAbmProvider())
            {
                var addressBook = provider.GetAddressBook(addressBookSetBook.AddressBookId);
                // If the book cannot be found, the entry carries only its ID; type, UseDstNumber
                // and the limit fields stay at their defaults.
                if (addressBook != null)
                {
                    // The cast converts between the model and DTO book-type enums by underlying
                    // value.
                    result.Type = (PrinterAbm.DTO.MA.AddrBookType)addressBook.Type;
                    result.UseDstNumber = addressBook.UseDstNumber;

                    CheckAddressBookNumber(addressBook, result);
                }
            }

            return result;
        }


        /// <summary>
        /// 检查地址簿的地址总数是否符合设备平台支持的数量限制 
        /// </summary>
        /// <param name="addressBook">地址簿情报</param>
        /// <param name="result">检查结果</param>
        private void CheckAddressBookNumber(
            AddressBook addressBook,
            NumberCheckResutsDto result)
        {
            var numbers = new List<int>();
            // Destination numbers of all addresses and all groups go into one list, so its Count
            // is addresses plus groups.
            addressBook.Addresses.ToList().ForEach(a => numbers.Add(a.DstNumber));
            addressBook.Groups.ToList().ForEach(g => numbers.Add(g.DstNumber));

            // UseDstNumber decides the rule: when true, the largest assigned number is
            // range-checked; otherwise only the total count is checked. An empty book gives max 0
            // or count 0 and passes either way.
            if (addressBook.UseDstNumber)
            {
                DstNumberCheck(
                    numbers.Any() ? numbers.Max() : 0,
                    addressBook,
                    result);
            }
            else
            {
                NumberCountsCheck(numbers.Count, result);
            }
        }

        /// <summary>
        /// 检查地址簿最大的目的地编号是否符合设备平台支持的编号范围
        /// </summary>
        /// <param name="max">地址簿最大的目的地编号</param>
        /// <param name="addressBook">地址簿情报</param>
        /// <param name="result">检查结果</param>
        private void DstNumberCheck(
            int max,
            AddressBook addressBook,
            NumberCheckResutsDto result)
        {
            // An empty error ID means the number is within range for that platform.
            var ncaErrorStr = string.Empty;
            var nexusErrorStr = string.Empty;
            switch (addressBook.Type)
            {
                case AddrBookType.Normal:
                    // Normal books: a max of 290 sets only the NCA error (290 > 281 but not >
                    // 300); a max of 301 sets both.
                    if (max > 281)
                    {
                        ncaErrorStr = NCA_NORMAL_ADDRESSBOOK_OverLimitErrorStr;
                    }

                    if (max > 300)
                    {
                        nexusErrorStr = NEXUS_NORMAL_ADDRESSBOOK_OverLimitErrorStr;
                    }

                    break;
                case AddrBookType.OneTouch:
                    // One-touch books: a max of 150 sets the NCA error (150 > 19) but not the
                    // NEXUS one (not > 200).
                    if (max > 19)
                    {
                        ncaErrorStr = NCA_ONETOUCH_ADDRESSBOOK_OverLimitErrorStr;
                    }

                    if (max > 200)
                    {
                        nexusErrorStr = NEXUS_ONETOUCH_ADDRESSBOOK_OverLimitErrorStr;
                    }

                    break;
            }

            // Book types other than Normal and OneTouch leave both IDs empty. Only the error IDs
            // are written here; the count flags are left as the DTO had them.
            result.ErrorResoureIdNCA = ncaErrorStr;
            result.ErrorResoureIdNexus = nexusErrorStr;
        }

        /// <summary>
        /// 检查地址簿中包含的地址数量是否符合设备平台支持的最大目的地编号
        /// </summary>
        /// <param name="totalCount">地址簿中包含的地址总数</param>
        /// <param name="result">检查结果</param>
        private void NumberCountsCheck(int totalCount, NumberCheckResutsDto result)
        {
            // Uses the same thresholds as normal books in DstNumberCheck, whatever the book type.
            // Example: 250 addresses plus 40 groups gives 290, which fails NCA (> 281) and passes
            // NEXUS (≤ 300). Only the count flags are written; the error IDs are left as they
            // were.
            var NCAMatch = true;
            var NEXUSMatch = true;
            if (totalCount > 281)
            {
                NCAMatch = false;
            }

            if (totalCount > 300)
            {
                NEXUSMatch = false;
            }

            result.CountsMatchNCALimit = NCAMatch;
            result.CountsMatchNexusLimit = NEXUSMatch;
        }

        /// <summary>
        /// 获取地址是以何种编码长度存储在设备内部
        /// 不能采用简单的GetBytes(value).Length的方式
        /// </summary>
        /// <param name="value">地址</param>
        /// <returns>长度 </returns>
        private int GetLength(string value)
        {
            // Starts from the UTF-8 byte count and lowers it to the smallest byte count of any
            // system encoding that encodes the string without loss. Example: a 10-character ASCII
            // string starts at 10 and is lowered only if some encoding round-trips it in fewer
            // bytes.
            int tryingByteLength = Encoding.UTF8.GetBytes(value).Length;
            foreach (var encodingInfo in encodings)
            {
                byte[] tempByte = Encoding.GetEncoding(encodingInfo.CodePage).GetBytes(value);
                string tempValue = Encoding.GetEncoding(encodingInfo.CodePage).GetString(tempByte);
                // The round-trip comparison rejects encodings that substitute unrepresentable
                // characters, so only lossless encodings can lower the length.
                if (value.Equals(tempValue) && tryingByteLength > tempByte.Length)
                {
                    tryingByteLength = tempByte.Length;
                }
            }

            return tryingByteLength;
        }

        /// <summary>
        /// 字符串是否是Ascii码
        /// </summary>
        /// <param name="str">要检查的字符串</param>
        /// <returns>字符串是否是Ascii码</returns>
        private bool IsStrAllAsciiCode(string str)
        {
            // Only printable ASCII, 0x20 to 0x7E, passes; tab, newline and DEL fail. An empty or
            // null string passes; CheckNotNullValidity is the check that reports empty values.
            return str == null || str.All(c => c >= 0x20 && c <= 0x7E);
        }
    }
}
