using System;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Commons.Extensions;


namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.Certificates
{
    public class CertKeysWithCountTableSettings : TableSettings<KeysWithDeviceCount, KeysWithDeviceCount>
    {
        public CertKeysWithCountTableSettings(string Language) : base(Language, "dcm")
        {
            DataFrom((Query query, PrinterDcmProvider provider) =>
            {
                Func<string, string> getLink = (keyId) =>
                {
                    // The provider is asked once for the text and again for the sum, so each row
                    // makes two calls per key.
                    var tuple = provider.GetKeyLinksCount(keyId);
                    return $"{tuple.Item1}/{tuple.Item2}";
                };
                Func<string, int> countLinks = (keyId) =>
                {
                    var tuple = provider.GetKeyLinksCount(keyId);
                    return tuple.Item1 + tuple.Item2;
                };

                // Column names arrive as "Certificate.name" and similar; the prefix is dropped so
                // the provider can filter on its own key fields. Null filters stay null.
                Filter[] filters = query.Filters?.Select(f => new Filter()
                 {
                    Name = f.Name.Replace("Certificate.", ""),
                    Operation = f.Operation,
                    Values = f.Values
                })?.ToArray();

                // Keys that no device uses are missing from this map, so a row falls back to zero.
                var counts = provider.GetNumOfDevicesForKeys();

                if (query.Filters != null)
                {
                    // The filters were already passed to the provider; clearing them keeps
                    // ExecuteQuery below from filtering the rows a second time and leaves only
                    // sorting and paging.
                    query.Filters.Clear();
                }

                var keys = from key in provider.GetKeys(new Query(filters))
                           select new KeysWithDeviceCount()
                           {
                               Certificate = key,
                               Count = counts.ContainsKey(key.KeyId) ? counts[key.KeyId] : 0,
                               Valid = (int)((Certificate)key).Valid,
                               Links = getLink(key.KeyId),
                               CountLinks = countLinks(key.KeyId),
                               Deletable = !provider.DevicesHasCertExist(key.KeyId)
                           };

                // Sorting and paging run in memory after every row has been built.
                return keys.AsQueryable().ExecuteQuery(query).ToList();
            }, "");

            // The Valid filter compares against the integer value of VerifyStatus, so its options
            // must stay the same enum members cast into Valid.
            Table(Column<string>("certificate.name", usage: "name", query: Query<string>(cert => cert.Certificate.Name, filter: Filter(FilterSettings.FilterType.String))),
                Column<Pkcs12Key.KeyUsage>("certificate.usage",usage: "usage", query: Query<Pkcs12Key.KeyUsage>(cert => cert.Certificate.Usage)),
                Column<string>("certificate.subject", usage: "subject", query: Query<string>(cert => cert.Certificate.Subject, filter: Filter(FilterSettings.FilterType.String))),
                Column<string>("certificate.issuer", usage: "issuer", query: Query<string>(cert => cert.Certificate.Issuer, filter: Filter(FilterSettings.FilterType.String))),
                Column<DateTime>("certificate.notAfter", usage: "notAfter", query: Query<DateTime>(cert => cert.Certificate.NotAfter, filter: Filter(FilterSettings.FilterType.Date))),
                Column<string>("certificate.links", "", usage: "links", sorting: false),
                Column<int>("certificate.count", usage: "count", query: Query<int>(cert => cert.Count)),
                Column<int>("certificate.key.valid", usage: "valid", query: Query<int>(cert => cert.Valid, filter: Filter(FilterSettings.FilterType.Enum,
                                                                                                                    Param("certificate.valid.1", Certificate.VerifyStatus.Verified),
                                                                                                                    Param("certificate.valid.2", Certificate.VerifyStatus.Expired),
                                                                                                                    Param("certificate.valid.0", Certificate.VerifyStatus.Error))
                                                                                                 )),
                Column<string>("certificate.id", "", sorting: false, usage: "delete")
             );
        }

    }
}
