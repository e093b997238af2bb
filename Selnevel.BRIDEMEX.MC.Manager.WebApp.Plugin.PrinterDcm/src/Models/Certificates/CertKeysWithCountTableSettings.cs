/*
 * Supplies the data and column layout for a table of PKCS#12 keys, each shown with its device
 * count, link counts, validity and whether it can be deleted. The constructor registers a callback
 * that runs per request. It strips the "Certificate." prefix from the request's filter names,
 * fetches the matching keys from the provider and then clears the request's filters. It builds one
 * row per key and lets ExecuteQuery apply what remains of the request. Table then declares the
 * columns.
 */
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
                // getLink formats the pair as "first/second", so (3, 1) gives "3/1", while
                // countLinks sums it to 4. Each helper calls GetKeyLinksCount on its own, so the
                // provider is asked twice per key.
                Func<string, string> getLink = (keyId) =>
                {
                    var tuple = provider.GetKeyLinksCount(keyId);
                    return $"{tuple.Item1}/{tuple.Item2}";
                };
                Func<string, int> countLinks = (keyId) =>
                {
                    var tuple = provider.GetKeyLinksCount(keyId);
                    return tuple.Item1 + tuple.Item2;
                };

                // Column filters address nested paths such as "Certificate.Name", and removing the
                // prefix gives "Name" to match the key's own properties. Replace removes the text
                // anywhere in the name, not only at its start. The result is null when the request
                // has no filters.
                Filter[] filters = query.Filters?.Select(f => new Filter()
                 {
                    Name = f.Name.Replace("Certificate.", ""),
                    Operation = f.Operation,
                    Values = f.Values
                })?.ToArray();

                // Fetched once for all keys and looked up by KeyId. A key missing from it gets a
                // count of 0.
                var counts = provider.GetNumOfDevicesForKeys();

                // The filters were already passed to GetKeys, and clearing them means the later
                // ExecuteQuery call sees none. This changes the caller's query object.
                if (query.Filters != null)
                {
                    query.Filters.Clear();
                }

                // The query is lazy, so the per-key provider calls run only when ToList enumerates
                // it.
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

                return keys.AsQueryable().ExecuteQuery(query).ToList();
            }, "");

            // The links and delete columns are unsortable and have no Query, so they cannot be
            // filtered. The delete column has an empty header and carries CertId.
            Table(Column<string>(cert => cert.Certificate.Name, X("certificate.name"), Id: "name", Query: Query<string>(cert => cert.Certificate.Name, Filter: Filter(FilterSettings.FilterType.String))),
                Column<Pkcs12Key.KeyUsage>(cert => cert.Certificate.Usage, X("certificate.usage"), Id: "usage", Query: Query<Pkcs12Key.KeyUsage>(cert => cert.Certificate.Usage)),
                Column<string>(cert => cert.Certificate.Subject, X("certificate.subject"), Id: "subject", Query: Query<string>(cert => cert.Certificate.Subject, Filter: Filter(FilterSettings.FilterType.String))),
                Column<string>(cert => cert.Certificate.Issuer, X("certificate.issuer"), Id: "issuer", Query: Query<string>(cert => cert.Certificate.Issuer, Filter: Filter(FilterSettings.FilterType.String))),
                Column<DateTime>(cert => cert.Certificate.NotAfter, X("certificate.notAfter"), Id: "notAfter", Query: Query<DateTime>(cert => cert.Certificate.NotAfter, Filter: Filter(FilterSettings.FilterType.Date))),
                Column<string>(cert => cert.Links, X("certificate.links"), Id: "links", sortable: false),
                Column<int>(cert => cert.Count, X("certificate.count"), Id: "count", Query: Query<int>(cert => cert.Count)),
                Column<int>(cert => cert.Valid, X("certificate.key.valid"), Id: "valid", Query: Query<int>(cert => cert.Valid, Filter: Filter(FilterSettings.FilterType.Selection,
                                                                                                                    Param("certificate.valid.1", Certificate.VerifyStatus.Valid),
                                                                                                                    Param("certificate.valid.2", Certificate.VerifyStatus.Invalid),
                                                                                                                    Param("certificate.valid.0", Certificate.VerifyStatus.NotVerified))
                                                                                                 )),
                Column<string>(cert => cert.Certificate.CertId, "", sortable: false, Id: "delete")
             );
        }

    }
}
