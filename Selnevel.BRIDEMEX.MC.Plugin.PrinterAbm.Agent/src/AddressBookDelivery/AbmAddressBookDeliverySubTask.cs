/*
 * Delivers one address book set to one printer and reports a result for each set type. The set
 * comes from a JSON subtask, and each book's data comes from an intermediate file in the task's
 * file cache. Go first validates the contents and the device settings, then picks a path by
 * platform. NADA_XPT devices get one Didf XML file per book, imported through the ABM service with
 * Basic credentials first and a WLS token second. Other platforms have their DCM archive exported,
 * the address book XML rewritten and the archive uploaded again. Instance fields carry the device
 * address, SNMP parameters, WLS client and parsed books between steps, so the setup steps in Go
 * must run before either delivery path.
 */
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Definition;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.MCAgent.FileCache;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.Commons.Abm;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.Commons.XmlSerialize;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.Xml;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.Protocol.Config.Abm;
using Selnevel.BRIDEMEX.Protocol.Config.Abm.Data;
using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Device = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls.Device;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.AddressBookDelivery
{
    /// <summary>
    /// Go fills the instance fields step by step and the private methods read them, so those
    /// methods rely on the order in which Go calls them.
    /// </summary>
    public class AbmAddressBookDeliverySubTask : SubtaskBase
    {
        /// <summary>
        /// Root folder name in the file cache; DeserializeTaskContents reads each book's
        /// intermediate file from "AbmAddressBookDelivery/{TaskId}/{AddressBookId}".
        /// </summary>
        private const string FILE_ROOT_DIR = "AbmAddressBookDelivery";
        /// <summary>
        /// The only DCM command that DcmImport exports and imports; a device that does not list it
        /// gets Warning and no upload.
        /// </summary>
        private const string ADDRESS_BOOK_SETTINGS = "address_book_settings";
        /// <summary>
        /// Per-group maximum counts that IsSupportAddressGroupSpec applies to groups holding only
        /// email, only IFax or only fax addresses; a group may hold exactly the limit, so 100 email
        /// addresses pass and 101 fail.
        /// </summary>
        private const int EMAIL_MAX_COUNT_IN_ADDRESSBOOK = 100;
        private const int IFAX_MAX_COUNT_IN_ADDRESSBOOK = 100;
        private const int FAX_MAX_COUNT_IN_ADDRESSBOOK = 299;
        /// <summary>
        /// Totals that IsSupportAddressCountLimit applies on NADA_XPT: addresses plus groups may
        /// reach 1600 over all non-OneTouch books and 200 over OneTouch books.
        /// </summary>
        private const int ADDRESS_MAX_COUNT_FOR_XPT = 1600;
        private const int ONETOUCH_ADDRESS_MAX_COUNT_FOR_XPT = 200;

        /// <summary>
        /// Base for the temporary working folders; GetTmpFolderName adds a new GUID-named folder
        /// under it on every call.
        /// </summary>
        private readonly string docRootPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"app_data\tmp");
        /// <summary>
        /// Name and OID of the single SNMP value that GetPpmGeneralNaturalLanguage reads; the name
        /// is also the key used to pick the value out of the response.
        /// </summary>
        private readonly string OidName = "ppmGeneralNaturalLanguage";
        private readonly string Oid = "1.3.6.1.4.1.2699.1.2.1.1.1.0";
        /// <summary>
        /// One entry per delivered set type, added by DeliverUsingDidf or DcmImport and sorted by
        /// Settype in Go before it is attached to the result.
        /// </summary>
        private readonly ICollection<AddressBookDeliveryResultDto> taskResult = new List<AddressBookDeliveryResultDto>();
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger(); //!< NLog

        // Target Device Info
        private System.Net.IPAddress targetDeviceAddr;
        /// <summary>
        /// Taken from the subtask contents; it decides the delivery path, the port of wlsClient,
        /// the validation rules and the serializer used for the DCM file.
        /// </summary>
        private DevicePlatform devicePlatform;
        private Guid addressBookSetId;
        private SnmpParameters snmpParamsOfRead;
        private WlsClientWrapper wlsClient;
        private FileCacheAction fileAction;

        /// <summary>
        /// Parsed intermediate files, in the same order as targetAddressBooks and matched to them
        /// by AddressBookId; for NEXUS, CreateDcmFile encrypts file address passwords in these
        /// objects in place.
        /// </summary>
        private List<AddressBookIntermediateFileDto> targetDataList;
        private List<AddressBookDto> targetAddressBooks;
        /// <summary>
        /// Copied from the subtask; when true, DeliverUsingDidf asks the device for its Didf status
        /// before importing.
        /// </summary>
        private bool NeedCheckDidfStatus;

        #region override member functions of SubtaskBase

        /// <summary>
        /// Process task and return result.
        /// </summary>
        /// <param name="i_subtask"></param>
        /// <returns></returns>
        public override SubtaskResult Go(Subtask i_subtask)
        {
            SubtaskResult.StatusCode result;
            var err = new SubtaskResultDTO();
            // The order of steps matters: fileAction must exist before DeserializeTaskContents
            // reads the books from the cache. DeserializeTaskContents sets devicePlatform, which
            // the WLS client port below needs. CheckDeviceCommunicationSettings supplies
            // targetDeviceAddr and snmpParamsOfRead for both delivery paths.
            try
            {
                // get taskfile action
                fileAction = FileCacheManager.GetFileCacheAction(i_subtask.TaskId.ToString());

                // deserialize task contents
                DeserializeTaskContents(i_subtask);

                // device communication settings
                CheckDeviceCommunicationSettings(i_subtask);

                // DeliverUsingDidf passes this record on to CheckDidfStatus, and DeliverUsingDcm
                // uses its DeviceId. A null record ends the subtask as Failed with the device
                // error and skips the common return at the end.
                var device = RouterAPIFacade.GetDevice(Guid.Parse(i_subtask.Target));
                if (device == null)
                {
                    // Failed to get Device Information
                    err.AddCommonError(SubtaskErrorStatus.Unexpected, SubtaskErrorStr.GetDeviceErrorStr);
                    return MakeSubTaskResult(i_subtask, SubtaskResult.StatusCode.Failed, err);
                }

                wlsClient = new WlsClientWrapper(targetDeviceAddr, AbmService.Port(devicePlatform));

                // NADA_XPT goes through the ABM import endpoints; every other platform goes
                // through DCM export and re-import.
                if (devicePlatform == DevicePlatform.NADA_XPT) result = DeliverUsingDidf(device);
                else result = DeliverUsingDcm(device.DeviceId);

                // Set the response data.
                err.AddDetail(taskResult.OrderBy(t => t.Settype));
            }
            catch (DeviceCommunicationException)
            {
                // The setting of "Allow Access to Address Book" of the device could not be automatically changed.
                err.AddCommonError(SubtaskErrorStatus.Warn, AbmSubtaskResultError.EnableAccessToAbkRebootFailErrorStr);
                // Reached by a DeviceCommunicationException that was not turned into a
                // SubTaskException earlier, such as a non-timeout failure from GetSnmpParameters;
                // it is reported with the address-book-access warning text.
                result = SubtaskResult.StatusCode.Failed;
            }
            catch (SubTaskException ex)
            {
                // SubTaskException messages are the error strings or resource ids chosen by the
                // checks, so they are passed on unchanged as the error text.
                err.AddCommonError(SubtaskErrorStatus.Unexpected, ex.Message);
                result = SubtaskResult.StatusCode.Failed;
            }
            catch (SoapException ex)
            {
                // The SOAP fault detail text, when present, is preferred over the exception
                // message, both for the log and for the mapped error text.
                s_logger.Warn(ex.Detail?.InnerText ?? ex.Message);
                err.AddCommonError(SubtaskErrorStatus.Warn, SoapExceptionHandler.GetErrorMessage(ex.Detail?.InnerText, "abm"));
                result = SubtaskResult.StatusCode.Failed;
            }
            catch (Exception ex)
            {
                // Any other exception, including one raised while building the detail list, ends
                // as Failed with its raw message.
                s_logger.Error(ex);
                err.AddCommonError(SubtaskErrorStatus.Unexpected, ex.Message);
                result = SubtaskResult.StatusCode.Failed;
            }
            // Every path except the missing-device return ends here, so the collected errors and
            // details are attached to the result.
            return MakeSubTaskResult(i_subtask, result, err);
        }

        /// <summary>
        /// Check the device settings in task
        /// </summary>
        /// <param name="i_subtask">subtask holding the target device</param>
        private void CheckDeviceCommunicationSettings(Subtask i_subtask)
        {
            DeviceDTO device;
            // A failure while fetching or resolving the device and a null record both become the
            // same device error.
            try
            {
                // Retrieve Device Information
                device = RouterAPIFacade.GetDevice(Guid.Parse(i_subtask.Target));
                targetDeviceAddr = device?.GetAddress();
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, string.Format("Failed to get device. Device: {0}", targetDeviceAddr));
                throw new SubTaskException(SubtaskErrorStr.GetDeviceErrorStr);
            }

            if (device == null)
            {
                s_logger.Error("Failed to get device");
                throw new SubTaskException(SubtaskErrorStr.GetDeviceErrorStr);
            }

            // Timeout and retry counts come from the parent task's communication settings; the
            // cast assumes TaskBase is an AbmAddressBookDeliveryTask.
            var deviceComSettingDto = ((AbmAddressBookDeliveryTask)TaskBase).CommSettings;

            // Only read-only SNMP parameters are fetched. A timeout becomes the timeout error,
            // while DeviceCommunicationException with any other reason propagates to Go.
            try
            {
                snmpParamsOfRead = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetSnmpParameters(device.DeviceId, DeviceAuthInfoDto.AccessPrivilege.ReadOnly,
                deviceComSettingDto.Timeout, deviceComSettingDto.Retries);
            }
            catch (DeviceCommunicationException ex) when (ex.Reason == DeviceCommunicationException.REASON.Timeout)
            {
                s_logger.Warn(ex, string.Format("Failed to connect the device. Device: {0} Id: {1}", targetDeviceAddr, i_subtask.Target));
                throw new SubTaskException(SubtaskErrorStr.TimeoutErrorStr);
            }

            // A null result means no usable read credential and is reported as the need-SNMP-read
            // error.
            if (snmpParamsOfRead == null)
            {
                s_logger.Warn(string.Format("Failed to get read snmpParams. Device: {0} Id: {1}", targetDeviceAddr, i_subtask.Target));
                throw new SubTaskException(SubtaskErrorStr.NeedSnmpReadPrivilegeErrorStr);
            }
        }

        private SubtaskResult.StatusCode DeliverUsingDidf(DeviceDTO device)
        {
            // The control object supplies the endpoint list. If it cannot be created, or the
            // optional Didf status check fails, the subtask stops before any credential is tried.
            var wrapper = new AbmControlWrapper();
            if (wrapper.CreateAbmControl(targetDeviceAddr, snmpParamsOfRead, true) != AbmResult.OK)
                throw new SubTaskException(AbmSubtaskResultError.CreateAbmControllerErrorStr);

            // check to Didf enable
            if (NeedCheckDidfStatus &&
                !wrapper.CheckDidfStatus(device, ((AbmAddressBookDeliveryTask)TaskBase).CommSettings, snmpParamsOfRead))
                throw new SubTaskException(AbmSubtaskResultError.EnableAccessToAbkFailErrorStr);

            // The import endpoint must be present and valid; otherwise the subtask fails with the
            // endpoint error and nothing is imported.
            var endPoint = wrapper.EndPointInfos
                .Find(p => p.ServiceType == ServiceType.ImportAddressBookService);
            if (endPoint == null || !endPoint.IsValid)
            {
                throw new SubTaskException(AbmSubtaskResultError.EndpointListenErrorStr);
            }
            else
            {
                var returnResult = SubtaskResult.StatusCode.Success;

                // C02 and C08 mark a set as failed, and any other state keeps the overall status
                // Success. For example, results C00 and C02 for two sets give Failed, and both
                // entries are still recorded.
                foreach (var result in DidfAbkImport(device.DeviceId, wrapper.EndPointInfos))
                {
                    if (result.Value == StateType.C02 || result.Value == StateType.C08)
                    {
                        returnResult = SubtaskResult.StatusCode.Failed;
                    }

                    taskResult.Add(new AddressBookDeliveryResultDto()
                    {
                        Settype = result.Key,
                        AddrBookResult = result.Value.ToString()
                    });
                }

                return returnResult;
            }
        }

        /// <summary>
        /// Import address book file data to printer. (With Didf_ns)
        /// </summary>
        /// <param name="deviceId">DeviceId</param>
        /// <param name="EndPoints">Endpointnformation</param>
        /// <returns>Import result</returns>
        private IEnumerable<KeyValuePair<SetType, StateType>> DidfAbkImport(Guid deviceId, List<EndPointInfo> EndPoints)
        {
            // Passed in as the starting state; ImportFileData assigns a state to every book before
            // it yields it.
            var stateType = StateType.C02;
            try
            {
                s_logger.Debug("Try to import address book to {0} using Basic auth", targetDeviceAddr);
                // Basic auth runs first, and a SoapException whose message is anything other than
                // "Server Error" switches to WLS. Each attempt returns an already built list, so
                // its failures surface inside this try.
                return DeliveryAbkByBasic(deviceId, EndPoints, stateType);
            }
            catch (SoapException ex) when (!ex.Message.Equals("Server Error"))
            {
                s_logger.Debug("Try to import address book to {0} using WLS", targetDeviceAddr);
                return DeliveryAbkByWls(deviceId, EndPoints, stateType);
            }
        }

        private WinCodePage GetWcpProp()
        {
            // The code page comes from the first subtag of the device language. "ja-JP" gives "ja"
            // and SHIFT_JIS, and "zh-TW" gives UTF_8_FOR_XPT_COMPATIBILITY. "en" has no dash, is
            // kept whole and gives ASCII. A null from the SNMP read also gives ASCII.
            var gnl = GetPpmGeneralNaturalLanguage();
            if (gnl != null)
            {
                // first subtag of ppmGeneralNaturalLanguage
                // if parameter is null (not contain -), using element0 as gnl
                var languageCode = gnl.Split('-')[0];
                switch (languageCode)
                {
                    case "ja":
                        return WinCodePage.SHIFT_JIS;
                    case "ko":
                        return WinCodePage.KS_C_5601; // It's Hangeul(Korean char)
                    case "zh":
                        return WinCodePage.UTF_8_FOR_XPT_COMPATIBILITY; // It's Chines character (traditional or not)
                    default:
                        return WinCodePage.ASCII;
                }
            }
            else
            {
                // If Failed to get device info.
                return WinCodePage.ASCII;
            }
        }

        private string GetPpmGeneralNaturalLanguage()
        {
            // Builds a single SMOP get for the value named by OidName and sends it with the
            // read-only SNMP parameters.
            var smopRequest = new SmopRequest();
            var oidInfo = new RequestOid(OidName, Oid, null);
            smopRequest.Gets.Add(oidInfo);
            string oidValue = null;

            // Any exception while requesting or reading the value is logged and turned into null,
            // so GetWcpProp falls back to ASCII.
            try
            {
                var smop = smopRequest.GetResponse(targetDeviceAddr, snmpParamsOfRead);
                oidValue = smop.GetOid(OidName).GetValueAsString();
                return oidValue;
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "Failed to get ppmGeneralNaturalLanguage");
                return null;
            }
        }

        private SubtaskResult.StatusCode DeliverUsingDcm(Guid deviceId)
        {
            // The DCM control provides the endpoint info and WLS endpoint that the credential
            // check and the client below need.
            var dcmControlWrapper = new DcmControlWrapper();
            if (dcmControlWrapper.CreateDcmControl(targetDeviceAddr, snmpParamsOfRead, true) != Selnevel.BRIDEMEX.Protocol.Config.Dcm.DcmResult.OK)
                throw new SubTaskException(PrinterDcm.DTO.MA.DcmSubtaskResultError.CreateDcmControllerErrorStr);

            // Stored credentials are tried through GetValidWlsCredential, with the DCM permission
            // check as the filter; null means none passed.
            var wlsCredential = Device.GetValidWlsCredential(wlsClient, deviceId, credential =>
                DcmService.CheckCredentialPermission(wlsClient, credential, dcmControlWrapper.EndPointInfo,
                devicePlatform, dcmControlWrapper.DcmControl.GetWlsEndPoint()), "wls");
            if (wlsCredential == null)
            {
                s_logger.Warn(string.Format("Get credential error. Device: {0} DeviceId: {1}", targetDeviceAddr, deviceId));
                throw new SubTaskException(SubtaskErrorStr.WlsAuthErrorStr);
            }

            // get password for dcm importing.
            var password = DcmService.RandomString(32);

            // If getting the token fails, the method stops before the try/finally below, so
            // CancelToken runs only for a token that was obtained.
            SecurityToken token = null;
            try
            {
                // Retrieve WLS Token
                token = DcmService.GetToken(wlsClient, targetDeviceAddr, wlsCredential, snmpParamsOfRead);
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "Failed to get token");
                throw new SubTaskException(SubtaskErrorStr.GetTokenErrorStr);
            }

            try
            {
                // The client is disposed when DcmImport returns or throws, and the finally block
                // then cancels the token in either case.
                using (var dcmClientWrapper = new DcmClientWrapper(devicePlatform, dcmControlWrapper.EndPointInfo, token,
                    Device.WlsCredentialToDto(wlsCredential), wlsClient))
                {
                    // The random 32-character password protects the exported and rebuilt DCM
                    // files, and CreateDcmFile also uses it as the key source for NEXUS password
                    // encryption.
                    return DcmImport(dcmClientWrapper, password);
                }
            }
            finally
            {
                DcmService.CancelToken(wlsClient, token);
            }
        }

        private SubtaskResult.StatusCode DcmImport(DcmClientWrapper clientWrapper, string password)
        {
            // Only the address book settings command is used; a device that does not list it gets
            // Warning and no per-set results.
            var commands = clientWrapper.SupportDcmCommands.Where(command => command == ADDRESS_BOOK_SETTINGS).ToList();
            if (commands.Count == 0) return SubtaskResult.StatusCode.Warning;

            // create temporary folder and make path
            var tmpFolder = GetTmpFolderName();
            // The export archive and the rebuilt import archive both live in one fresh temporary
            // folder, which the finally block deletes whatever happens.
            var exportFile = Path.Combine(tmpFolder, @"export.dcm");

            SubtaskResult.StatusCode deliveryStatus;
            StateType state;

            try
            {
                // Download device DCM file
                var exportResult = DcmService
                    .DownloadDcmFile(clientWrapper, commands, password, exportFile, new List<string> { });
                // DownloadDcmFile and UploadDcmFile return tasks that are waited on synchronously,
                // so their faults arrive wrapped in AggregateException.
                exportResult.Wait();

                // A missing export file after the wait is reported as a distribution failure.
                if (!File.Exists(exportFile))
                {
                    s_logger.Warn("Could not download DCM file from device.");
                    throw new SubTaskException(AbmSubtaskResultError.AbmDistributeFailErrorStr);
                }

                // Copy the address book file of exported Dcm and store it in the temporary directory.
                var tmpSet = TgzFile.Decompress(exportFile, tmpFolder);

                // Copy the data serialized into the downloaded Dcm.
                using (Stream stream = new FileStream(tmpSet.Item2, FileMode.Open, FileAccess.Read))
                {
                    // Item1 of the decompressed set is the extraction folder and Item2 the
                    // settings file read here. The settings give the address book XML path
                    // relative to Item1 for NCA and to Item2's folder for NEXUS. CreateDcmFile
                    // runs as soon as its argument is evaluated and overwrites that XML with the
                    // subtask's data, so the folder compressed below carries the new books. Other
                    // platforms pass through without a rewrite.
                    if (devicePlatform == DevicePlatform.NCA)
                    {
                        // Process to register an address book file.
                        var dcm = DcmRoot.DeserializeNca<NcaAddressbookDcmSettings>(stream, password, true);

                        // Generate a new Dcm created for registration
                        fileAction.GetFile(addressBookSetId.ToString() + devicePlatform, CreateDcmFile(
                            Path.Combine(tmpSet.Item1, dcm.addressBookSettings.fullpathToXmlFile.Value), devicePlatform,
                            password));
                    }
                    else if (devicePlatform == DevicePlatform.NEXUS)
                    {
                        // NEXUS settings are plain XML, and they also supply the display language
                        // and region passed to the NEXUS serializer.
                        var xmlSerializer = new XmlSerializer(typeof(NexusAddressbookDcmSettings));

                        // Process to register an address book file.
                        var dcm = (NexusAddressbookDcmSettings)xmlSerializer.Deserialize(stream);

                        // Generate a new Dcm created for registration
                        fileAction.GetFile(addressBookSetId.ToString() + devicePlatform, CreateDcmFile(Path.Combine(Path.GetDirectoryName(tmpSet.Item2),
                            dcm.addressBookSettings.fullpathToXmlFile.Value), devicePlatform, password, dcm.dcmSettings.DispLang.Value,
                                dcm.dcmSettings.DispLangRegion.Value));
                    }
                }

                // Serialize all files / folders under the temporary folder for Tgz.
                var importFile = TgzFile.Compress(tmpSet.Item1, Path.Combine(tmpFolder, @"import.dcm"));

                // Upload Dcm file to device
                var importResult = DcmService.UploadDcmFile(clientWrapper, commands, password, File.ReadAllBytes(importFile));
                // Only DcmJobStatus.Succeessed counts as success; any other job status marks the
                // delivery Failed.
                importResult.Wait();

                // Set the return code depending on the execution result.
                deliveryStatus = importResult.Result.DcmJobStatus == DcmJobStatus.Succeessed ?
                    SubtaskResult.StatusCode.Success : SubtaskResult.StatusCode.Failed;
            }
            catch (AggregateException ex) when (ex.InnerException.GetType() == typeof(SoapException))
            {
                // A SOAP fault inside the task is unwrapped so that Go's SoapException handler
                // maps it; other AggregateExceptions reach Go's general handler.
                throw ex.InnerException;
            }
            finally
            {
                // delete temporary folder
                if (Directory.Exists(tmpFolder))
                {
                    // The folder is deleted recursively after both success and failure.
                    Directory.Delete(tmpFolder, true);
                }
            }

            // The whole set goes to the device in one file, so every target book gets the same
            // state: C00 after success and C02 otherwise. Three books give three entries with one
            // shared state.
            state = deliveryStatus == SubtaskResult.StatusCode.Success ? StateType.C00 : StateType.C02;
            foreach (var addressBook in targetAddressBooks)
            {
                taskResult.Add(new AddressBookDeliveryResultDto()
                {
                    Settype = addressBook.AddressBookSetType,
                    AddrBookResult = state.ToString()
                });
            }
            return deliveryStatus;
        }

        private string GetTmpFolderName()
        {
            // A new GUID per call keeps each call's folder apart from the others; the caller owns
            // the folder and must delete it.
            var tmpGuid = Guid.NewGuid();
            var tmpFolder = Path.Combine(docRootPath, tmpGuid.ToString());
            if (!Directory.Exists(tmpFolder))
            {
                Directory.CreateDirectory(tmpFolder);
            }

            return tmpFolder;
        }

        private Func<byte[]> CreateDidfFile(SetType addrType, AddressBookIntermediateFileDto addressBook, string filePath)
        {
            // The XML is written to filePath at once, but the returned delegate reads it back as
            // UTF-8 bytes only when invoked. It must therefore be invoked before the caller
            // deletes the temporary folder.
            AbkSerialize serializer = new AbkSerialize();
            var xelement = serializer.Serialize(addressBook, addrType);
            xelement.Save(filePath, SaveOptions.DisableFormatting);

            return () => Encoding.UTF8.GetBytes(File.ReadAllText(filePath, Encoding.UTF8));
        }

        private Func<byte[]> CreateDcmFile(string filepath, DevicePlatform devicePlatform, string saltKey, string dispLang = null, string dispLangRegion = null)
        {
            XElement xelement;
            switch (devicePlatform)
            {
                // Both serializers receive a map from AddressBookId to the numeric SetType;
                // ToDictionary throws ArgumentException if two target books share an id.
                case DevicePlatform.NCA:
                    // NCA Dcm structured settings storage instance
                    var ncaSerializer = new NcaSerialize();
                    xelement = ncaSerializer.Serialize(targetDataList, targetAddressBooks.Select(a => new KeyValuePair<Guid, SetType>
                        (a.AddressBookId, a.AddressBookSetType)).ToDictionary(key => key.Key, value => (int)value.Value));
                    break;
                case DevicePlatform.NEXUS:
                    // NEXUS Dcm structured settings storage instance
                    var nexusSerializer = new NexusSerialize();
                    // Set FileAddress to Password in plain text, Encrypt
                    Func<string, string> encrypt = value => Crypt.Encrypt(Crypt.GetKey(saltKey), Encoding.UTF8.GetBytes(value));
                    // File address passwords are encrypted in the shared targetDataList before
                    // serialization, with a key derived from the DCM password. The serializer
                    // therefore receives the encrypted values, and later readers of targetDataList
                    // see them too.
                    EncryptPwdForDcmData(encrypt);
                    xelement = nexusSerializer.Serialize(targetDataList, targetAddressBooks.Select(a => new KeyValuePair<Guid, SetType>
                        (a.AddressBookId, a.AddressBookSetType)).ToDictionary(key => key.Key, value => (int)value.Value),
                            dispLang, dispLangRegion);
                    break;
                // Only NCA and NEXUS have a serializer; any other platform stops with the
                // unsupported-platform error.
                default:
                    s_logger.Warn($"Unspported devicePlatform {devicePlatform}.");
                    throw new SubTaskException(SubtaskErrorStr.PlatformNotSupportErrorStr);
            }
            // The file is saved without formatting, and the returned delegate re-reads it whenever
            // it is invoked.
            xelement.Save(filepath, SaveOptions.DisableFormatting);
            return () => Encoding.UTF8.GetBytes(File.ReadAllText(filepath, Encoding.UTF8));
        }

        private void EncryptPwdForDcmData(Func<string, string> encrypt)
        {
            // Only file addresses with a non-empty password are changed, each in place, so calling
            // this twice would encrypt values that are already encrypted.
            foreach (var item in targetDataList)
            {
                // Acquire only FileAddress from Address object
                foreach (var addrObj in item.Addresses.Where(addr => addr is FileAddress &&
                        !string.IsNullOrEmpty(((FileAddress)addr).Password)))
                {
                    var fileAddrObj = addrObj as FileAddress;
                    if (fileAddrObj != null)
                    {
                        fileAddrObj.Password = encrypt(fileAddrObj.Password);
                    }
                }
            }
        }

        // Inspection of Total Screw Count and One Touch Button Count
        private bool IsSupportAddressCountLimit()
        {
            // only XPT devices support the address count limit
            if (devicePlatform == DevicePlatform.NADA_XPT)
            {
                // Each book's addresses plus groups are added to the OneTouch total or to the
                // general total, by the book's set type. Books of 1000+50 and 500+60 give 1610 and
                // fail. A OneTouch book of 150+50 gives exactly 200 and passes.
                var addressAndGroupCounts = 0;
                var addressAndGroupCountsOfOneTouch = 0;
                targetDataList.ToList().ForEach(data =>
                {
                    // The set type comes from the target book with the same id; both lists were
                    // built from the same books in DeserializeTaskContents.
                    if (targetAddressBooks.FirstOrDefault(book => book.AddressBookId.Equals(data.AddressBookId)).AddressBookSetType != SetType.OneTouch)
                    {
                        addressAndGroupCounts += data.Addresses.Count() + data.Groups.Count();
                    }
                    else
                    {
                        addressAndGroupCountsOfOneTouch += data.Addresses.Count() + data.Groups.Count();
                    }
                });

                return (addressAndGroupCounts <= ADDRESS_MAX_COUNT_FOR_XPT && addressAndGroupCountsOfOneTouch <= ONETOUCH_ADDRESS_MAX_COUNT_FOR_XPT);
            }
            // Other platforms have no total limit here; their counts are checked through the
            // number results in TaskContentsCheck.
            return true;
        }

        // Group registration restrictions.
        private bool IsSupportAddressGroupSpec()
        {
            // Common restrictions on NX1  
            foreach (var data in targetDataList)
            {
                // For each group, four flags record whether every member address has one given
                // type; an empty group sets all four because All is true on an empty sequence.
                // First throws if a member id has no address in the same book. This check runs
                // after DeserializeTaskContents' try block, so that exception reaches Go's general
                // handler.
                foreach (var addrGroup in data.Groups)
                {
                    bool isOnlyEmailAddrInAddrGroup = addrGroup.AddressIds.All(id =>
                    {
                        return data.Addresses.First(addr => addr.AddressId == id).AddressType == AddrType.Email;
                    });
                    bool isOnlyIfaxAddrInAddrGroup = addrGroup.AddressIds.All(id =>
                    {
                        return data.Addresses.First(addr => addr.AddressId == id).AddressType == AddrType.IFax;
                    });
                    bool isOnlyFaxAddrInAddrGroup = addrGroup.AddressIds.All(id =>
                    {
                        return data.Addresses.First(addr => addr.AddressId == id).AddressType == AddrType.Fax;
                    });
                    bool isOnlyFileAddrInAddrGroup = addrGroup.AddressIds.All(id =>
                    {
                        return data.Addresses.First(addr => addr.AddressId == id).AddressType == AddrType.File;
                    });

                    var addressCount = addrGroup.AddressIds.Count();
                    // A group of 150 email addresses exceeds 100 and fails, and a group of 250 fax
                    // addresses stays within 299 and passes.
                    Func<bool> isCountOverMaxCount = () =>
                    {
                        if (isOnlyEmailAddrInAddrGroup)
                            return addressCount > EMAIL_MAX_COUNT_IN_ADDRESSBOOK;
                        else if (isOnlyIfaxAddrInAddrGroup)
                            return addressCount > IFAX_MAX_COUNT_IN_ADDRESSBOOK;
                        else if (isOnlyFaxAddrInAddrGroup)
                            return addressCount > FAX_MAX_COUNT_IN_ADDRESSBOOK;

                        // Empty groups, whose first matching flag is email, fall into the branches
                        // above. Mixed groups have already failed the type check, so only a
                        // FILE-only group reaches this line, and file addresses have no group limit.
                        return false;
                    };

                    // if not, NX1 response error from ABM I/F.
                    // Corresponding Spec No.11336
                    if (!IsOnlyOneAddressTypeInGroup(isOnlyEmailAddrInAddrGroup, isOnlyIfaxAddrInAddrGroup,
                            isOnlyFaxAddrInAddrGroup, isOnlyFileAddrInAddrGroup) || isCountOverMaxCount())
                        return false;
                }
            }
            return true;
        }

        private bool IsOnlyOneAddressTypeInGroup(bool isOnlyEmailAddrInAddrGroup, bool isOnlyIfaxAddrInAddrGroup,
                    bool isOnlyFaxAddrInAddrGroup, bool isOnlyFileAddrInAddrGroup)
        {
            // True when at least one flag is set; a group mixing types sets none of them.
            return (isOnlyEmailAddrInAddrGroup | isOnlyIfaxAddrInAddrGroup | isOnlyFaxAddrInAddrGroup | isOnlyFileAddrInAddrGroup);
        }

        private void DeserializeTaskContents
            (Subtask i_subtask)
        {
            try
            {
                // Checks run in this order: missing sets, more than one set, no set with books,
                // device not supported, then the platform rules in TaskContentsCheck. Zero sets
                // pass the count check but fail the next one with the no-content error.
                var taskInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<AddressBookDeliveryDto>(i_subtask.Contents);

                // no AddressBookSetWoLinksDto
                if (taskInfo == null || taskInfo.AddressBookSets == null)
                    throw new SubTaskException(SubtaskErrorStr.NoContentErrorStr);

                //Count from AddressBookSets
                if (taskInfo.AddressBookSets.Count() > 1)
                    throw new SubTaskException(AbmSubtaskResultError.MultipleAddressBookLinkRelationErrorStr);

                // no get address book data
                if (!taskInfo.AddressBookSets.Any(x => x.AddressBooks != null && x.AddressBooks.Count() != 0))
                    throw new SubTaskException(SubtaskErrorStr.NoContentErrorStr);

                if (!taskInfo.IsSupport)
                {
                    s_logger.Warn("TaskId: " + i_subtask.TaskId + " Not Support Device, DeviceId: " + i_subtask.Target);
                    throw new SubTaskException(SubtaskErrorStr.DeviceNotSupportErrorStr);
                }

                // set device platform
                devicePlatform = taskInfo.DevicePlatform;

                // parameter integrated diagnosis
                TaskContentsCheck(devicePlatform, taskInfo.AddressBookSets);

                // Exactly one set remains here, so FirstOrDefault returns it; its id prefixes
                // every file cache key used later.
                addressBookSetId = taskInfo.AddressBookSets.FirstOrDefault().AddressBookSetId;

                targetAddressBooks = taskInfo.AddressBookSets.FirstOrDefault().AddressBooks.ToList();

                // Each book's intermediate file is read from the cache as UTF-8 JSON and parsed
                // with AddressBaseConverter; the list keeps the order of AddressBooks.
                targetDataList = taskInfo.AddressBookSets.FirstOrDefault().AddressBooks
                    .Select(abk => fileAction.GetResource(string.Join("/", FILE_ROOT_DIR, i_subtask.TaskId, abk.AddressBookId.ToString())))
                        .Select(data => Newtonsoft.Json.JsonConvert.DeserializeObject
                            <AddressBookIntermediateFileDto>(Encoding.UTF8.GetString(data),
							new AddressBaseConverter())).ToList();

                NeedCheckDidfStatus = taskInfo.NeedCheckDidfStatus;
            }
            catch (SubTaskException)
            {
                // throw subtaskException when catch
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as malformed JSON, becomes the no-content error, while
                // SubTaskExceptions keep their own message.
                s_logger.Warn(ex, "TaskId: " + i_subtask.TaskId + ". Invalid task content.");
                throw new SubTaskException(SubtaskErrorStr.NoContentErrorStr);
            }

            // These checks run outside the try, so their SubTaskExceptions go straight to Go. The
            // group specification check below applies only to NCA.
            if (!IsSupportAddressCountLimit())
                throw new SubTaskException(AbmSubtaskResultError.AddressCountOverLimitErrorStr);

            // if taskin's addressbook group builds, address group specification check is performed.
            if (devicePlatform == DevicePlatform.NCA)
            {
                if (!IsSupportAddressGroupSpec())
                    throw new SubTaskException(AbmSubtaskResultError.NotSupportAddressGroupErrorStr);
            }
        }

        private void TaskContentsCheck(DevicePlatform devicePlatform, IEnumerable<AddressBookSetWoLinksDto> addressBookSets)
        {
            // Exception All
            if (addressBookSets.Any(set => !set.CheckResult.ValueNotNull))
            {
                throw new SubTaskException(AbmSubtaskResultError.AddressInputOverLimitErrorStr);
            }

            // The null-value check applies to every platform; only NCA and NEXUS also get the
            // ASCII, length, multiple-link and number checks. The first failing check decides the
            // error, so a set that is both non-ASCII and too long reports the ASCII error.
            switch (devicePlatform)
            {
                case DevicePlatform.NCA:
                    if (addressBookSets.Any(set => !set.CheckResult.ValueMatchNCAAllAsciiCodeLimit))
                    {
                        throw new SubTaskException(AbmSubtaskResultError.AddressNotAsciiErrorStr);
                    }

                    if (addressBookSets.Any(set => !set.CheckResult.ValueLengthMatchNCALimit))
                    {
                        throw new SubTaskException(AbmSubtaskResultError.AddressInputOverLimitErrorStr);
                    }

                    if (addressBookSets.Any(set => set.CheckResult.MultiAddressListsExists))
                    {
                        throw new SubTaskException(AbmSubtaskResultError.AddressMultipleLinkErrorStr);
                    }

                    // The number results of all sets are merged into one list before
                    // NCANumberCheck runs.
                    List<NumberCheckResutsDto> ncaNumberResults = new List<NumberCheckResutsDto>();
                    addressBookSets.ToList().ForEach(set => { ncaNumberResults.AddRange(set.CheckResult.NumberCheckResuts); });

                    NCANumberCheck(ncaNumberResults);
                    break;
                case DevicePlatform.NEXUS:
                    if (addressBookSets.Any(set => !set.CheckResult.ValueMatchNEXUSAllAsciiCodeLimit))
                    {
                        throw new SubTaskException(AbmSubtaskResultError.AddressNotAsciiErrorStr);
                    }

                    if (addressBookSets.Any(set => !set.CheckResult.ValueLengthMatchNEXUSLimit))
                    {
                        throw new SubTaskException(AbmSubtaskResultError.AddressInputOverLimitErrorStr);
                    }

                    if (addressBookSets.Any(set => set.CheckResult.MultiAddressListsExists))
                    {
                        throw new SubTaskException(AbmSubtaskResultError.AddressMultipleLinkErrorStr);
                    }

                    List<NumberCheckResutsDto> nexusNumberResults = new List<NumberCheckResutsDto>();
                    addressBookSets.ToList().ForEach(set => { nexusNumberResults.AddRange(set.CheckResult.NumberCheckResuts); });

                    NEXUSNumberCheck(nexusNumberResults);
                    break;
            }
        }

        private void NEXUSNumberCheck(List<NumberCheckResutsDto> numberResults)
        {
            // Only the first result with UseDstNumber false is checked against the count limit;
            // any further such results are ignored.
            var countResult = numberResults.FirstOrDefault(r => r.UseDstNumber == false);
            if (countResult != null && countResult.CountsMatchNexusLimit == false)
            {
                throw new SubTaskException(AbmSubtaskResultError.AddressCountOverLimitErrorStr);
            }

            // Among results with UseDstNumber true and a non-empty error id, a Normal entry wins
            // over a OneTouch one, and the error id itself becomes the exception message. Entries
            // of other types raise nothing.
            var dataValueResult = numberResults.Where(r => r.UseDstNumber == true).Where(r => !string.IsNullOrEmpty(r.ErrorResoureIdNexus));
            if (dataValueResult.Any(e => e.Type == AddrBookType.Normal))
            {
                throw new SubTaskException(dataValueResult.FirstOrDefault(e => e.Type == AddrBookType.Normal).ErrorResoureIdNexus);
            }
            else if (dataValueResult.Any(e => e.Type == AddrBookType.OneTouch))
            {
                throw new SubTaskException(dataValueResult.FirstOrDefault(e => e.Type == AddrBookType.OneTouch).ErrorResoureIdNexus);
            }
        }

        private void NCANumberCheck(List<NumberCheckResutsDto> numberResults)
        {
            // Same rules as NEXUSNumberCheck, using the NCA count flag and the NCA error ids.
            var countResult = numberResults.FirstOrDefault(r => r.UseDstNumber == false);
            if (countResult != null && countResult.CountsMatchNCALimit == false)
            {
                throw new SubTaskException(AbmSubtaskResultError.AddressCountOverLimitErrorStr);
            }

            var dataValueResult = numberResults.Where(r => r.UseDstNumber == true).Where(r => !string.IsNullOrEmpty(r.ErrorResoureIdNCA));

            if (dataValueResult.Any(e => e.Type == AddrBookType.Normal))
            {
                throw new SubTaskException(dataValueResult.FirstOrDefault(e => e.Type == AddrBookType.Normal).ErrorResoureIdNCA);
            }
            else if (dataValueResult.Any(e => e.Type == AddrBookType.OneTouch))
            {
                throw new SubTaskException(dataValueResult.FirstOrDefault(e => e.Type == AddrBookType.OneTouch).ErrorResoureIdNCA);
            }
        }


        private SubtaskResult MakeSubTaskResult(Subtask i_subtask, SubtaskResult.StatusCode code, Object result)
        {
            // Copies the identifying fields from the subtask so the result matches it; result
            // carries the SubtaskResultDTO built in Go.
            return new SubtaskResult
            {
                TaskId = i_subtask.TaskId,
                SubtaskId = i_subtask.SubtaskId,
                Target = i_subtask.Target,
                Status = code,
                Result = result
            };
        }

        /// <summary>
        /// Import address book file data to printer. (With Basic)
        /// </summary>
        /// <param name="deviceId">device id</param>
        /// <param name="endPointInfos">Endpointnformation</param>
        /// <param name="stateType">initial import state</param>
        /// <returns>Import result</returns>
        private IEnumerable<KeyValuePair<SetType, StateType>> DeliveryAbkByBasic(Guid deviceId,
            List<EndPointInfo> endPointInfos, StateType stateType)
        {
            // try first cred
            try
            {
                // Throws MessageSecurityException if basic auth fail
                return TryLatestCred(deviceId, endPointInfos, stateType);
            }
            catch (Exception e) when (e is System.ServiceModel.Security.MessageSecurityException ||
                e is System.ServiceModel.CommunicationException)
            {
                // Both the missing-credential signal from TryLatestCred and a rejected stored
                // credential land here. Any other exception, SoapException included, propagates to
                // DidfAbkImport.
                s_logger.Debug(e, "Failed basic auth with last credential for {0}. {1}", targetDeviceAddr, e.GetType());
                // Basic auth failed, retry with defaults below
            }

            // try default creds
            return TryDefaultCreds(deviceId, endPointInfos, stateType);
        }

        private IEnumerable<KeyValuePair<SetType, StateType>> TryLatestCred(Guid deviceId, List<EndPointInfo> endPointInfos, StateType stateType)
        {
            // The stored credential is read under protocol "deptid" with ReadWrite privilege, the
            // same pair SetDeviceCredential writes after a default credential works.
            var latestCredentialDto = RouterAPIFacade.GetDeviceCredential(deviceId, "deptid",
                        DeviceAuthInfoDto.AccessPrivilege.ReadWrite);
            var lastCred = latestCredentialDto?.AuthData;
            // A missing credential throws CommunicationException only so that DeliveryAbkByBasic
            // moves on to the default credentials.
            if (string.IsNullOrEmpty(lastCred))
            {
                s_logger.Debug("No last credential for {0}", targetDeviceAddr);

                // native device creds don't work, so use generic comm exf to retry
                throw new CommunicationException();
            }

            var deviceDTO = Newtonsoft.Json.JsonConvert.DeserializeObject<WlsCredentialDto>(lastCred);
            var usernamePassword = new Tuple<string, string>(deviceDTO.Username, deviceDTO.Password);

            s_logger.Debug("Try basic auth with '{0}' for {1}", deviceDTO.Username, targetDeviceAddr);
            // With no token, ImportFileData uses the username and password only. ToList runs the
            // whole import now, so authentication failures are thrown inside the caller's try.
            return ImportFileData(null, endPointInfos, usernamePassword, stateType).ToList();
        }

        /// <summary>
        /// Try all default creds. Throws SoapException if all fail
        /// </summary>
        /// <returns></returns>
        private IEnumerable<KeyValuePair<SetType, StateType>> TryDefaultCreds(Guid deviceId, List<EndPointInfo> endPointInfos, StateType stateType)
        {
            // Retrieve Default Device Username/Password
            var credentials = RouterAPIFacade.GetDeviceDefaultCredential<WlsCredentialDto>("deptid",
                DeviceAuthInfoDto.AccessPrivilege.ReadWrite);

            // Each default credential is wrapped as a DeptID WlsCredentialDto; the query is lazy,
            // so Any and the loop each evaluate it again.
            var wlsCredentialDtos = credentials.Select(c => new WlsCredentialDto()
            {
                AuthType = WlsCredentialDto.WlsAuthType.DeptID,
                Username = c.Username,
                Password = c.Password
            });

            // With no defaults, this SoapException makes DidfAbkImport fall back to WLS when its
            // message is not "Server Error".
            if (!wlsCredentialDtos.Any())
            {
                s_logger.Debug("No default credentials");

                // Native device creds don't work, so use generic comm exf to retry
                throw new SoapException();
            }

            // Credentials are tried in the order returned. The first that imports without a
            // security or communication failure is stored and its results returned, so later runs
            // start with it in TryLatestCred. Any other exception leaves the loop at once.
            foreach (var wlsCredentialDto in wlsCredentialDtos)
            {
                // Create username/password Tuple
                var usernamePassword = new Tuple<string, string>(wlsCredentialDto.Username, wlsCredentialDto.Password);

                try
                {
                    s_logger.Debug("Try basic auth with '{0}' for {1}", wlsCredentialDto.Username, targetDeviceAddr);
                    // Each attempt runs a full import of every book, from the first one.
                    var importedFiles = ImportFileData(null, endPointInfos, usernamePassword, stateType).ToList();

                    // during abk import mc_agent fixes use of default creds only.
                    SetDeviceCredential(deviceId, wlsCredentialDto);

                    s_logger.Debug("Success import using basic auth with '{0}' for {1}", wlsCredentialDto.Username, deviceId);

                    return importedFiles;
                }
                catch (System.ServiceModel.Security.MessageSecurityException e)
                {
                    s_logger.Debug(e, "Failed basic auth with '{0}' for {1}", wlsCredentialDto.Username, targetDeviceAddr);
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    s_logger.Debug(e, "Failed basic auth with '{0}' for {1}", wlsCredentialDto.Username, targetDeviceAddr);
                }
            }

            // all default creds fail basic auth or are unsupported. Throw SoapFailException to prompt for device creds in MFE.
            throw new SoapException();
        }

        private static void SetDeviceCredential(Guid deviceId, WlsCredentialDto cred)
        {
            // Stored as JSON under "deptid" with ReadWrite privilege, which is what TryLatestCred
            // reads back.
            RouterAPIFacade.SetDeviceCredential(new DeviceAuthInfoDto
            {
                DeviceId = deviceId,
                Privilege = DeviceAuthInfoDto.AccessPrivilege.ReadWrite,
                Protocol = "deptid",
                AuthData = Newtonsoft.Json.JsonConvert.SerializeObject(cred)
            });
        }

        /// <summary>
        /// Import address book file data to printer. (With WLS)
        /// </summary>
        /// <param name="deviceId">device id</param>
        /// <param name="endPointInfos">Endpointnformation</param>
        /// <param name="stateType">initial import state</param>
        /// <returns>Import result</returns>
        private IEnumerable<KeyValuePair<SetType, StateType>> DeliveryAbkByWls(Guid deviceId,
            List<EndPointInfo> endPointInfos, StateType stateType)
        {
            // Stored WLS credentials are filtered through AbmService.CheckCredentialPermission
            // against the given endpoints; null means none passed.
            var wlsCredential = Device.GetValidWlsCredential(wlsClient, deviceId, credential =>
                AbmService.CheckCredentialPermission(wlsClient, credential, targetDeviceAddr, snmpParamsOfRead, endPointInfos), "wls");

            if (wlsCredential == null)
            {
                s_logger.Warn(string.Format("Get credential error. Device: {0} DeviceId: {1}", targetDeviceAddr, deviceId));
                throw new SubTaskException(SubtaskErrorStr.WlsAuthErrorStr);
            }

            // Both the token and the same credential's username and password are passed on to the
            // client.
            SecurityToken token;
            Tuple<string, string> usernamePassword;
            try
            {
                s_logger.Debug("Try to get WLS token from {0} with {1}({2})", targetDeviceAddr, wlsCredential.AuthenticationType,
                    Device.WlsCredentialToDto(wlsCredential).Username);
                // Retrieve WLS Token
                token = AbmService.GetToken(wlsClient, targetDeviceAddr, wlsCredential, snmpParamsOfRead, ServiceType.ImportAddressBookService);
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, string.Format("Failed to get token. Device: {0}", targetDeviceAddr));
                throw new SubTaskException(SubtaskErrorStr.WlsAuthErrorStr);
            }

            // Create username/password Tuple
            usernamePassword = new Tuple<string, string>(
                Device.WlsCredentialToDto(wlsCredential).Username,
                Device.WlsCredentialToDto(wlsCredential).Password);

            try
            {
                s_logger.Debug(string.Format("Try to import address book to {0}", targetDeviceAddr));
                // ToList finishes every import before the finally block cancels the token; a lazy
                // sequence would otherwise run after the cancellation. The token is cancelled
                // after success and failure alike.
                return ImportFileData(token, endPointInfos, usernamePassword, stateType).ToList();
            }
            catch (Exception e)
            {
                s_logger.Debug(e, "Failed to import address book to {0}", targetDeviceAddr);
                throw;
            }
            finally
            {
                DcmService.CancelToken(wlsClient, token);
            }
        }

        /// <summary>
        /// Read file data and send ABM I/F
        /// </summary>
        /// <param name="token">WLS token</param>
        /// <param name="endPoints">EndPoint Informations</param>
        /// <param name="userpassword">Matching username and password</param>
        /// <returns>Import result</returns>
        private IEnumerable<KeyValuePair<SetType, StateType>> ImportFileData(SecurityToken token, List<EndPointInfo> endPoints,
            Tuple<string, string> userpassword, StateType stateType)
        {
            // This is an iterator, so nothing here, the language read included, runs until the
            // caller enumerates it. The code page is read once per enumeration and used for every
            // book.
            var wcp = GetWcpProp();

            s_logger.Debug("token={0}, user={1}", token == null ? "n/a" : "valid", userpassword == null ? "n/a" : userpassword.Item1);
            // The client is disposed when enumeration ends or when the enumerator is disposed.
            using (var clientWrapper = new AbmClientWrapper(targetDeviceAddr.ToString(), endPoints, token, userpassword, wlsClient))
            {
                // Books and their intermediate data are paired by AddressBookId; a book without
                // data, or data without a book, is skipped.
                foreach (var abk in targetAddressBooks.Join(targetDataList, abkDto => abkDto.AddressBookId, abk => abk.AddressBookId, (abkDto, abk) => new { AddrType = abkDto.AddressBookSetType, Data = abk }))
                {
                    var tmpFolder = GetTmpFolderName();

                    // temporary file read hear
                    var didfFilePath = Path.Combine(tmpFolder, @"didf.xml");
                    // The Didf file is written when CreateDidfFile is evaluated; the cache key
                    // joins set id, platform and book id.
                    var fileCache = fileAction.GetFile(addressBookSetId.ToString() + devicePlatform + abk.Data.AddressBookId, CreateDidfFile(abk.AddrType, abk.Data, didfFilePath));
                    // SetType is converted to TargetDatabaseType by numeric value, so a SetType of
                    // value 2 is sent as the TargetDatabaseType with value 2. Result blocks until
                    // the import task ends.
                    try
                    {
                        // ABM I/F call
                        stateType = AbmService.ImportAbmFileData(
                            clientWrapper.AbmClient, (TargetDatabaseType)Enum.ToObject(
                                typeof(TargetDatabaseType), (int)abk.AddrType), fileCache, wcp).Result;
                    }
                    catch (System.AggregateException e) when (e.InnerException is SoapException ||
                            e.InnerException is CommunicationException || e.InnerException is System.ServiceModel.Security.MessageSecurityException)
                    {
                        // These exceptions should be handled by the caller
                        s_logger.Warn(e.InnerException, "ImportAbmFileData failed (AggregateException)");
                        // SOAP, communication and security failures are unwrapped and thrown so
                        // that the credential fallbacks in the callers can react; enumeration
                        // stops there.
                        throw e.InnerException;
                    }
                    catch (Exception e)
                    {
                        s_logger.Warn(e, "ImportAbmFileData failed (other Exception)");
                        // Any other failure only marks this book C02, and the loop goes on with
                        // the next book.
                        stateType = StateType.C02;
                    }
                    finally
                    {
                        // delete temporary directory
                        if (Directory.Exists(tmpFolder))
                        {
                            // The folder is deleted after each book, before its result is yielded.
                            Directory.Delete(tmpFolder, true);
                        }
                    }

                    yield return new KeyValuePair<SetType, StateType>(abk.AddrType, stateType);
                }
            }
        }
        #endregion
    }
}
