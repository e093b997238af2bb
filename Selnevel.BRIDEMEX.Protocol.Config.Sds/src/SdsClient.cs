/*
 * A client that asks one device for its services through a SOAP inquiry proxy and returns names,
 * keys and endpoint URLs. The constructor chooses the endpoint, either from an SLP attribute reply
 * or from a fixed path on the target IP, and sets the proxy and timeout. FindeService and
 * GetServiceDetail build their requests and send them through CallSoapRequst. On failure,
 * CallSoapRequst retries after changing InquireSoap.Url, and any URL that succeeds stays in place
 * for later calls. GetServiceDetail replaces the host of the returned access point with the target
 * IP. Dispose releases the SOAP proxy.
 */
using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using Selnevel.BRIDEMEX.Protocol.Config.Sds.Data;
using Selnevel.BRIDEMEX.Protocol.Config.Sds.Proxy;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Selnevel.BRIDEMEX.Protocol.Config.Sds
{
    public class SdsClient : IDisposable
    {
        private const string URL_FORMAT_SDS = "{0}://{1}/active/sds.actv";
        /// <summary>
        /// EFI endpoints need an explicit port: EfiInfo.Port for http and EfiInfo.HttpsPort for
        /// https.
        /// </summary>
        private const string URL_FORMAT_SDS_EFI = "{0}://{1}:{2}/active/sds.actv";
        /// <summary>
        /// {0} receives the proxy's existing UserAgent, so the default value is kept as a suffix.
        /// </summary>
        private const string BUILDUA_FORMAT = "SDS:Selnevel SDS Client 1.0 {0}";
        private const string REDIRECT_LOCATION = "Location";

        /// <summary>
        /// ロガー
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// SDS
        /// </summary>
        private InquireSoap InquireSoap { get; set; }

        /// <summary>
        /// デバイスID
        /// </summary>
        private string DeviceId { get; set; }

        /// <summary>
        /// EFI情報
        /// </summary>
        private EfiInfo EfiInfo { set; get; }

        /// <summary>
        /// IPアドレス
        /// </summary>
        private IPAddress Target { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_targetIp">IPアドレス</param>
        /// <param name="i_wsAccessInfo">WSアクセス情報</param>
        /// <param name="i_efiInfo">EFI情報</param>
        /// <param name="i_deviceId">デバイスID</param>
        public SdsClient(IPAddress i_targetIp, WsAccessInfo i_wsAccessInfo, EfiInfo i_efiInfo, string i_deviceId)
        {
            // This is set before validation because it is only a prefix in log lines; a null value
            // becomes an empty prefix.
            DeviceId = i_deviceId ?? "";

            if (i_targetIp == null) throw new ArgumentNullException("i_targetIp");
            // Only IPv4 and IPv6 are accepted, since URL building writes IPv6 in brackets and IPv4
            // as is.
            if (i_targetIp.AddressFamily != AddressFamily.InterNetwork && i_targetIp.AddressFamily != AddressFamily.InterNetworkV6) throw new ArgumentException(string.Format("IPAddress is not supported. AddresFamily=[{0}]", i_targetIp.AddressFamily));
            Target = i_targetIp;
            // This must be assigned before CreateSdsProxy, which reads EfiInfo.IsEfi and the EFI
            // ports.
            EfiInfo = i_efiInfo ?? new EfiInfo();
            // For non-EFI devices this sends an SLP request, so the constructor can wait for up to
            // the SLP timeout.
            InquireSoap = CreateSdsProxy(i_targetIp);

            var wsinfo = i_wsAccessInfo;
            if (i_wsAccessInfo == null)
            {
                s_logger.Debug("[" + DeviceId + "] WsAccessInfo is null. Set default value.");
                wsinfo = new WsAccessInfo();
            }

            // プロキシー設定
            if (!wsinfo.IsProxy) InquireSoap.Proxy = new WebProxy();

            // タイムアウト設定
            InquireSoap.Timeout = wsinfo.Timeout;
        }

        /// <summary>
        /// サービス情報を取得します。
        /// </summary>
        /// <param name="i_serviceName">サービス名</param>
        /// <returns>
        /// サービス情報リスト
        /// </returns>
        public List<ServiceInfo> FindeService(string i_serviceName)
        {
            // A null name and an empty name raise different exception types.
            if (string.IsNullOrEmpty(i_serviceName))
                throw i_serviceName == null ? new ArgumentNullException("i_serviceName") : new ArgumentException("i_serviceName is empty.");

            // SOAP
            var name = new name
            {
                Value = i_serviceName
            };
            serviceList l_serviceList;
            // The request carries generic "2.0" and asks for at most 1000 rows.
            var l_find_service = new find_service
            {
                name = new name[] { name },
                generic = "2.0",
                maxRowsSpecified = true,
                maxRows = 1000,
            };
            // This call may leave InquireSoap.Url changed, for example to https, for all later
            // requests.
            l_serviceList = CallSoapRequst(()=> InquireSoap.find_service(l_find_service));

            // A missing list gives null, not an empty list, so callers must check for null.
            if (l_serviceList == null || l_serviceList.serviceInfos == null)
            {
                s_logger.Warn("[" + DeviceId + "] ServiceName=" + i_serviceName + " serviceList is null.");
                return null;
            }

            // Only the first name of each entry is used.
            return l_serviceList.serviceInfos.Select(proxyServiceInfo => new ServiceInfo
            {
                Name = proxyServiceInfo.name[0].Value,
                Key = proxyServiceInfo.serviceKey
            }).ToList();
        }

        /// <summary>
        /// The first attempt calls sendRequest as is. If it fails, the recovery depends on the
        /// current URL scheme. For http it follows a 302 redirect, or tries the https form of the
        /// URL. For https it asks SLP for a URL, preferring http. Each recovery retries once.
        /// </summary>
        private T CallSoapRequst<T>(Func<T> sendRequest) where T: class
        {
            try
            {
                return sendRequest();
            }
            catch (Exception ex)
            {
                if (!InquireSoap.Url.StartsWith("https"))
                {
                    // becomes 302 redirect to https for posting.
                    if (ex is WebException)
                    {
                        var response = (ex as WebException).Response as HttpWebResponse;
                        // On a 302 Found, the Location header becomes the new URL and the request
                        // is sent once more. That URL is kept, and an error from the retry
                        // propagates as is.
                        if (response != null && response.StatusCode == HttpStatusCode.Found)
                        {
                            InquireSoap.Url = response.Headers.Get(REDIRECT_LOCATION);
                            return sendRequest();
                        }
                    }
                    // Any other http failure is retried on the https form of the URL. If that
                    // fails too, the http URL is restored and the original exception is rethrown.
                    var httpUrl = InquireSoap.Url;
                    InquireSoap.Url = ToHttpsUrl(httpUrl);
                    try
                    {
                        return sendRequest();
                    }
                    catch
                    {
                        InquireSoap.Url = httpUrl;
                        throw ex;
                    }
                }
                else
                {
                    var url = new Uri(InquireSoap.Url);
                    // The URL host is parsed as an IP address; CreateSdsProxy and GetUrlBySlp
                    // build URLs from IP addresses.
                    var ipaddr = IPAddress.Parse(url.Host);
                    // Passing true makes SLP return the x-can-SdsUrl value before x-can-SdsSUrl.
                    var httpUrl = GetUrlBySlp(ipaddr, true);
                    if (httpUrl != null)
                    {
                        InquireSoap.Url = httpUrl;
                        try
                        {
                            return sendRequest();
                        }
                        catch
                        {
                            InquireSoap.Url = httpUrl;
                            throw ex;
                        }
                    }
                    // With no SLP URL, the original failure is rethrown.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// サービスの詳細情報を取得します。
        /// </summary>
        /// <param name="i_serviceKey">サービスキー</param>
        /// <returns>
        /// [成功]
        /// 　サービスの詳細情報を返します。
        /// [失敗]
        /// 　nullを返します。
        /// </returns>
        public ServiceDetail GetServiceDetail(string i_serviceKey)
        {
            // The same null and empty checks apply as in FindeService.
            if (string.IsNullOrEmpty(i_serviceKey))
                throw i_serviceKey == null ? new ArgumentNullException("i_serviceKey") : new ArgumentException("i_serviceKey is empty.");

            // SOAP
            serviceDetail l_serviceDetail;
            var l_get_serviceDetail = new get_serviceDetail()
            {
                generic = "2.0",
                serviceKey = new string[] { i_serviceKey }
            };
            l_serviceDetail = CallSoapRequst(()=>InquireSoap.get_serviceDetail(l_get_serviceDetail));

            // Each level of the reply is checked in order, from the detail through the first
            // service to its first binding and first name. Any missing part gives a warning and
            // null.
            if (l_serviceDetail == null
                || l_serviceDetail.businessService == null
                || l_serviceDetail.businessService.Length == 0
                || l_serviceDetail.businessService[0] == null
                || l_serviceDetail.businessService[0].bindingTemplates == null
                || l_serviceDetail.businessService[0].bindingTemplates.Length == 0
                || l_serviceDetail.businessService[0].bindingTemplates[0] == null
                || l_serviceDetail.businessService[0].bindingTemplates[0].Item == null
                || l_serviceDetail.businessService[0].name == null
                || l_serviceDetail.businessService[0].name.Length == 0
                || l_serviceDetail.businessService[0].name[0] == null
                )
            {
                s_logger.Warn("[" + DeviceId + "] ServiceKey=" + i_serviceKey + " serviceDetail is null.");
                return null;
            }

            // Item is cast to accessPoint. Only the scheme, port and path of its URL are kept.
            var uri = new Uri(((accessPoint)l_serviceDetail.businessService[0].bindingTemplates[0].Item).Value);
            var detail = new ServiceDetail();
            detail.Name = l_serviceDetail.businessService[0].name[0].Value;
            detail.Url = Target.AddressFamily == AddressFamily.InterNetworkV6
                ? string.Format("{0}://[{1}]:{2}{3}", uri.Scheme, Target, uri.Port, uri.PathAndQuery)
                : string.Format("{0}://{1}:{2}{3}", uri.Scheme, Target, uri.Port, uri.PathAndQuery);

            return detail;
        }

        /// <summary>
        /// リソースを開放する。
        /// </summary>
        public void Dispose()
        {
            // There is no finalizer here, so only this call reaches Dispose(bool), always with
            // true.
            Dispose(true);
        }

        /// <summary>
        /// リソースを開放する。継承するクラスはこのメソッドを使用すること。
        /// </summary>
        /// <param name="disposing">trueでマネージリソースとアンマネージリソースの解放、falseでマネージリソースの解放</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The field is set to null after disposal, so a second call does nothing.
                if (InquireSoap != null)
                {
                    InquireSoap.Dispose();
                    InquireSoap = null;
                }
            }
        }

        private InquireSoap CreateSdsProxy(IPAddress i_targetIp)
        {
            var proxy = new InquireSoap();
            // EFI devices skip SLP. Other devices use the SLP URL first, preferring x-can-SdsSUrl.
            var slpUrl = EfiInfo.IsEfi ? null : GetUrlBySlp(i_targetIp, false);
            if (slpUrl != null)
            {
                proxy.Url = slpUrl;
            }
            else
            {
                // IPv6 literals need brackets inside a URL.
                var targetAddress = i_targetIp.AddressFamily == AddressFamily.InterNetwork
                    ? i_targetIp.ToString()
                    : string.Format("[{0}]", i_targetIp.ToString());

                var scheme = "http";

                // The fallback always starts as http; CallSoapRequst moves it to https if needed.
                proxy.Url = EfiInfo.IsEfi
                    ? string.Format(URL_FORMAT_SDS_EFI, scheme, targetAddress, EfiInfo.Port)
                    : string.Format(URL_FORMAT_SDS, scheme, targetAddress);
            }
            // This runs for both branches, so every proxy sends the same prefixed UserAgent.
            proxy.UserAgent = string.Format(BUILDUA_FORMAT, proxy.UserAgent);
            return proxy;
        }

        private string ToHttpsUrl(string url)
        {
            // Only the host of the given URL is kept; its port and path are replaced by the fixed
            // pattern.
            var uri = new Uri(url);
            var scheme = "https";
            return EfiInfo.IsEfi ?
                string.Format(URL_FORMAT_SDS_EFI, scheme, uri.Host, EfiInfo.HttpsPort) :
                string.Format(URL_FORMAT_SDS, scheme, uri.Host);
        }

        /// <summary>
        /// Sends a unicast SLP attribute request for "service:ws-discovery.selnevel" in the
        /// "selnevel" scope to addr, with a 2000 ms timeout and TTL 2. preferHttp chooses which of
        /// the two URL attributes is tried first. Any exception, missing attribute or other reply
        /// count gives null.
        /// </summary>
        private string GetUrlBySlp(IPAddress addr, bool preferHttp = false)
        {
            var lua = new Selnevel.PelneNex.Protocol.SlpUa.SlpUa("en");
            IList<string> scopes = new List<string> { "selnevel" };
            lua.TTL = 2;
            lua.RequestMulticast = false;
            lua.Destination = addr;
            lua.Timeout = 2000;
            try
            {
                var resp = lua.AttrRqst("service:ws-discovery.selnevel", scopes, Array.Empty<string>());
                // The reply is used only when exactly one responder answers.
                if (resp.Count == 1)
                {
                    var attrList = resp[resp.Keys.ElementAt(0)];
                    string sds;
                    if (preferHttp ?
                        ((attrList.TryGetValue("x-can-SdsUrl", out sds)) || (attrList.TryGetValue("x-can-SdsSUrl", out sds))) :
                        ((attrList.TryGetValue("x-can-SdsSUrl", out sds)) || (attrList.TryGetValue("x-can-SdsUrl", out sds))))
                    {
                        // The host in the attribute is replaced by addr, keeping the scheme, port
                        // and path, the same way GetServiceDetail does.
                        var sdsUri = new Uri(sds);
                        return addr.AddressFamily == AddressFamily.InterNetworkV6
                            ? string.Format("{0}://[{1}]:{2}{3}", sdsUri.Scheme, addr, sdsUri.Port, sdsUri.PathAndQuery)
                            : string.Format("{0}://{1}:{2}{3}", sdsUri.Scheme, addr, sdsUri.Port, sdsUri.PathAndQuery);
                    }
                }
            }
            catch { }
            return null;
        }
    }
}
