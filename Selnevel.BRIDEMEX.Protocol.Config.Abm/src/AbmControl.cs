/*
 * Discovers and enables a device's ImportAddressBook and ExportAddressBook web services over SNMP,
 * using only the SNMP parameters passed at construction. GetEndPoint reads both services'
 * endpoints from the MIB, and EnableService asks the device to enable them and reports one outcome
 * per service. Both methods first check the inherited target IP and access info. Exceptions raised
 * inside their try blocks become AbmResult codes instead of escaping, and their out parameters
 * stay null on every non-OK result. GetWlsEndPoint returns the fixed relative paths for the same
 * two services.
 */
namespace Selnevel.BRIDEMEX.Protocol.Config.Abm
{
    using System;
    using System.Net;
    using System.Collections.Generic;

    using NLog;
    using Selnevel.PelneNex.Protocol.Snmp.Smop;
    using Common;
    using Common.Data;
    using ServiceConfig;

    /// <summary>
    /// ABM (Address Book Management) Service を制御するクラスです。
    /// </summary>
    public class AbmControl : AbsServiceControl
    {
        /// <summary>
        /// EndPoint Address for ImportAddressBook.
        /// </summary>
        private const string ENDPOINT_ADDRESS_IMPORT_ABK = "/active/ImportAddressBook";

        /// <summary>
        /// EndPoint Address for ExportAddressBook.
        /// </summary>
        private const string ENDPOINT_ADDRESS_EXPORT_ABK = "/active/ExportAddressBook";

        /// <summary>
        /// Service Name for ImportAddressBook.
        /// </summary>
        private const string SERVICE_NAME_IMPORT_ABK = "ImportAddressBook";

        /// <summary>
        /// Service Name for ExportAddressBook.
        /// </summary>
        private const string SERVICE_NAME_EXPORT_ABK = "ExportAddressBook";

        /// <summary>
        /// ログ管理
        /// </summary>
        private static Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        #region Constructors

        /// <summary>
        /// 引数付きのコンストラクタです。
        /// 仕様によりWS-Management通信にはSNMPレイヤで使用しているRead用のVB情報
        /// （Community Name, USM User Info, USM Auth Password, USM Priv Keyのいずれか）
        /// を使用して認証を行います。
        /// </summary>
        /// <param name="i_targetIp">機器のIPアドレス</param>
        /// <param name="i_snmpParams">SNMPアクセスパラメータ</param>
        /// <param name="i_deviceId">デバイスID</param>
        public AbmControl(IPAddress i_targetIp, SnmpParameters i_snmpParams, string i_deviceId)
            : base(i_targetIp, new AccessInfo() { SnmpParams = i_snmpParams }, null, i_deviceId, s_logger)
        {
            // no code
        }
        #endregion Constructors

        #region Public Method

        /// <summary>
        /// 指定したServiceTypeのWLS通信時のURLを取得します。
        /// </summary>
        /// <param name="i_serviceType">サービス種別</param>
        public string GetWlsEndPoint(ServiceType i_serviceType)
        {
            // Only the two address book service types have a path; any other value logs a warning
            // and returns null, so callers must check the result.
            if (i_serviceType == ServiceType.ImportAddressBookService)
            {
                s_logger.Debug(string.Format(
                        "[{0}] ServiceType=[{1}]", DeviceId, ServiceType.ImportAddressBookService));
                return ENDPOINT_ADDRESS_IMPORT_ABK;
            }

            if (i_serviceType == ServiceType.ExportAddressBookService)
            {
                s_logger.Debug(string.Format(
                        "[{0}] ServiceType=[{1}]", DeviceId, ServiceType.ExportAddressBookService));
                return ENDPOINT_ADDRESS_EXPORT_ABK;
            }

            s_logger.Warn("[" + DeviceId + "] Invalid ServiceType.");
            return null;
        }


        /// <summary>
        /// 指定したServiceTypeのEndPointを取得します。
        /// </summary>
        /// <param name="o_endPointList">EndPointリスト</param>
        /// <param name="o_prefInfo">MIB 取得値</param>
        /// <returns>処理結果</returns>
        public AbmResult GetEndPoint(out List<EndPointInfo> o_endPointList, out PreferenceInfo o_prefInfo)
        {
            // Start and End log lines bracket only the OK path; every early return logs its own
            // result code instead.
            s_logger.Info("[" + DeviceId + "] Start.");

            o_endPointList = null;
            o_prefInfo = null;

            // The catch clauses are tried top to bottom: TimeoutException maps to Timeout,
            // network, SOAP and invalid-data errors to NG, argument errors to BadParam, and
            // anything else to SystemError.
            try
            {
                // パラメータチェック
                CheckProperties(TargetIp, AccessInfo);

                // サービス名とサービス種別の設定
                Dictionary<string, ServiceType> service = new Dictionary<string, ServiceType>
                {
                    { SERVICE_NAME_IMPORT_ABK, ServiceType.ImportAddressBookService },
                    { SERVICE_NAME_EXPORT_ABK, ServiceType.ExportAddressBookService },
                };

                PreferenceInfo prefInfo;
                // GetEndPointFromMib gets the name-to-type map above and returns the endpoints
                // found, plus the MIB values through prefInfo.
                List<EndPointInfo> endPointList = GetEndPointFromMib(service, out prefInfo);
                // Only a null or empty list counts as NotSupport; a list holding just one of the
                // two services still returns OK, although AbmClient's constructor rejects such a
                // list.
                if (endPointList == null || endPointList.Count == 0)
                {
                    s_logger.Warn(string.Format(
                        "[{0}] AbmResult=[{1}] Support NG from MIB.", DeviceId, AbmResult.NotSupport));
                    return AbmResult.NotSupport;
                }

                // These two lookups only feed the debug log, and a missing service logs Url=[null]
                // instead of failing.
                EndPointInfo eList1 = endPointList.Find(p => p.ServiceType == ServiceType.ImportAddressBookService);
                s_logger.Debug(string.Format("[{0}] ServiceType=[{1}] ",
                    DeviceId, ServiceType.ImportAddressBookService) + "Url=[" + ((eList1 != null) ? eList1.Url : "null") + "] from MIB.");

                EndPointInfo eList2 = endPointList.Find(p => p.ServiceType == ServiceType.ExportAddressBookService);
                s_logger.Debug(string.Format("[{0}] ServiceType=[{1}] ",
                    DeviceId, ServiceType.ExportAddressBookService) + "Url=[" + ((eList2 != null) ? eList2.Url : "null") + "] from MIB.");

                // The outputs are assigned only after every step has succeeded, so every non-OK
                // return leaves both of them null.
                o_endPointList = endPointList;
                o_prefInfo = prefInfo;
            }
            catch (TimeoutException e)
            {
                s_logger.Warn(e, string.Format(
                        "[{0}] AbmResult=[{1}] throws exception", DeviceId, AbmResult.Timeout));
                return AbmResult.Timeout;
            }
            catch (Exception e)
                when (e is System.Net.WebException ||
                e is System.Web.Services.Protocols.SoapException ||
                e is System.Net.Sockets.SocketException ||
                e is System.IO.InvalidDataException)
            {
                s_logger.Error(e, string.Format("[{0}] AbmResult=[{1}] throws exception", DeviceId, AbmResult.NG));
                return AbmResult.NG;
            }
            catch (Exception e)
                when (e is System.ArgumentNullException ||
                e is System.ArgumentException)
            {
                s_logger.Warn(e, string.Format(
                        "[{0}] AbmResult=[{1}] throws exception", DeviceId, AbmResult.BadParam));
                // ArgumentOutOfRangeException(ArgumentExceptionの派生クラス) は ArgumentNullException, ArgumentExceptionでcatchされる
                return AbmResult.BadParam;
            }
            catch (Exception e)
            {
                s_logger.Fatal(e, string.Format(
                        "[{0}] AbmResult=[{1}] throws exception", DeviceId, AbmResult.SystemError));
                return AbmResult.SystemError;
            }

            s_logger.Info(string.Format("[{0}] End. AbmResult=[{1}]", DeviceId, AbmResult.OK));
            return AbmResult.OK;
        }


        /// <summary>
        /// サービスを有効にします。
        /// </summary>
        /// <param name="o_resultList">MIB 取得値</param>
        /// <param name="o_readPrefInfo">MIB 取得値</param>
        /// <param name="o_writePrefInfo">MIB 取得値</param>
        /// <returns>処理結果タイプ</returns>
        public AbmResult EnableService(out List<ServiceResult> o_resultList,
            out PreferenceInfo o_readPrefInfo, out PreferenceInfo o_writePrefInfo)
        {
            // The out parameters start as null and keep that value on every early return below.
            s_logger.Info("[" + DeviceId + "] Start.");

            o_resultList = null;
            o_readPrefInfo = null;
            o_writePrefInfo = null;

            // The order of this list fixes the order of o_resultList: the import service first,
            // then the export service.
            List<string> names = new List<string>
            {
                SERVICE_NAME_IMPORT_ABK,
                SERVICE_NAME_EXPORT_ABK,
            };

            List<ServiceStatus> statusList;
            SnmpPreferences readPref;
            SnmpPreferences writePref;
            bool ret;

            // The exception mapping matches GetEndPoint's, and ret is read only after the try
            // block completes without an exception.
            try
            {
                // パラメータチェック
                CheckProperties(TargetIp, AccessInfo);

                // サービスの起動状況確認、起動要求
                ret = ServiceSettingAccessor.EnableMibWebService(names, TargetIp, AccessInfo.SnmpParams, DeviceId,
                    out statusList, out readPref, out writePref);
            }
            catch (TimeoutException e)
            {
                s_logger.Warn(e, string.Format(
                        "[{0}] AbmResult=[{1}] throws exception", DeviceId, AbmResult.Timeout));
                return AbmResult.Timeout;
            }
            catch (Exception e)
                when (e is System.Net.WebException ||
                    e is System.Web.Services.Protocols.SoapException ||
                    e is System.Net.Sockets.SocketException ||
                    e is System.IO.InvalidDataException)
            {
                s_logger.Error(e, string.Format(
                        "[{0}] AbmResult=[{1}] throws exception", DeviceId, AbmResult.NG));
                return AbmResult.NG;
            }
            catch (Exception e)
                when (e is System.ArgumentNullException ||
                    e is System.ArgumentException)
            {
                s_logger.Warn(e, string.Format(
                        "[{0}] AbmResult=[{1}] throws exception", DeviceId, AbmResult.BadParam));
                // ArgumentOutOfRangeException(ArgumentExceptionの派生クラス) は ArgumentNullException, ArgumentExceptionでcatchされる
                return AbmResult.BadParam;
            }
            catch (Exception e)
            {
                s_logger.Fatal(e, string.Format(
                        "[{0}] AbmResult=[{1}] throws exception", DeviceId, AbmResult.SystemError));
                return AbmResult.SystemError;
            }

            // A false result from the accessor is reported as NotSupport, and all three out
            // parameters stay null.
            if (!ret)
            {
                s_logger.Warn(string.Format(
                        "[{0}] AbmResult=[{1}] Support NG from MIB.", DeviceId, AbmResult.NotSupport));
                return AbmResult.NotSupport;
            }

            // o_readPrefInfo is always a new object even if readPref is null, while
            // o_writePrefInfo is null when no write preferences came back.
            o_readPrefInfo = new PreferenceInfo() { SnmpPrefs = readPref };
            o_writePrefInfo = (writePref != null) ? new PreferenceInfo() { SnmpPrefs = writePref } : null;

            o_resultList = new List<ServiceResult>();
            // One ServiceResult is added per requested name, each built from the returned status
            // list.
            foreach (string name in names)
            {
                ServiceResult result;
                SetServiceResult(statusList, name, out result);
                o_resultList.Add(result);
            }

            s_logger.Info(string.Format(
                    "[{0}] End. AbmResult=[{1}]", DeviceId, AbmResult.OK));
            return AbmResult.OK;
        }

        #endregion Public Method

        #region Private Method

        /// <summary>
        /// サービスの処理結果をセットします。
        /// </summary>
        /// <param name="i_statusList">サービスのステータスリスト</param>
        /// <param name="i_serviceName">サービス名</param>
        /// <param name="o_serviceResult">サービスの処理結果</param>
        private void SetServiceResult(List<ServiceStatus> i_statusList, string i_serviceName, out ServiceResult o_serviceResult)
        {
            // Any name other than the import service name maps to the export type; only the two
            // names from EnableService are passed here.
            o_serviceResult = new ServiceResult();
            o_serviceResult.ServiceType = (i_serviceName == SERVICE_NAME_IMPORT_ABK)
                                        ? ServiceType.ImportAddressBookService : ServiceType.ExportAddressBookService;

            // The status is matched by exact service name.
            ServiceStatus status = i_statusList.Find(p => p.ServiceName == i_serviceName);

            s_logger.Debug(string.Format(
                "[{0}] ServiceName=[{1}] IsAvailable=[{2}] ",
                DeviceId, status.ServiceName, status.IsAvailable) +
                string.Format("NeedsUpdated=[{0}] IsValid=[{1}]", status.NeedsUpdated, status.IsValid));

            // The checks run in order: an unavailable service is Unprocessed, then an available
            // service that needs no update is AlreadyEnabled, and only a service that needed
            // updating is judged by IsValid. For example, IsAvailable=true, NeedsUpdated=true and
            // IsValid=false give EnabledFailed.
            if (!status.IsAvailable)
            {
                // Not installed
                o_serviceResult.ExecResult = ExecuteResult.Unprocessed;
            }
            else if (!status.NeedsUpdated)
            {
                // Already enabled
                o_serviceResult.ExecResult = ExecuteResult.AlreadyEnabled;
            }
            else
            {
                o_serviceResult.ExecResult = status.IsValid
                    ? ExecuteResult.EnabledSucceeded : ExecuteResult.EnabledFailed;
            }

            s_logger.Debug(string.Format("[{0}] ServiceType=[{1}] ExecResult=[{2}]",
                DeviceId, o_serviceResult.ServiceType, o_serviceResult.ExecResult));
        }
        #endregion Private Method
    }
}
