/*
 * Builds a localized table of certificates, each paired with how many devices use it, its validity
 * as an integer and whether it can be deleted. The data callback strips the prefix from incoming
 * filter names and hands those filters to the provider to select certificates. It then wraps the
 * results and applies the rest of the query in memory. The column list defines which fields can be
 * sorted and filtered.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using System;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using static Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model.Certificate;

// ReSharper disable InconsistentNaming

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.Certificates
{
    public class CertificatesWithCountTableSettings : TableSettings<CertificateWithDeviceCount, CertificateWithDeviceCount>
    {
        public CertificatesWithCountTableSettings(string Language) : base(Language,"dcm")
        {
            DataFrom((Query query, PrinterDcmProvider provider) =>
            {
                var counts = provider.GetNumOfDevicesForCerts();

                // Columns point at the nested Certificate, so filter names carry a "Certificate."
                // prefix; removing it turns "Certificate.Subject" into "Subject" for the
                // provider's query.
                var queries = query.Filters?.Select(f => new Filter()
                {
                    Name = f.Name.Replace("Certificate.",""),
                    Operation = f.Operation,
                    Values = f.Values
                }).ToArray();
                
                // The filters are cleared once copied, so the later ExecuteQuery on the wrapped
                // rows runs without them and only the provider applies them.
                if (query.Filters != null) query.Filters.Clear();

                // A certificate missing from the counts dictionary gets Count 0, and Deletable
                // costs one provider call per certificate.
                var entities = provider.GetCerts(new Query(queries)).Select(cert => new CertificateWithDeviceCount
                {
                    Certificate = cert,
                    Count = counts.ContainsKey(cert.CertId) ? counts[cert.CertId] : 0,
                    Valid = (int)cert.Valid,
                    Deletable = !provider.DevicesHasCertExist(cert.CertId)
                }).AsQueryable().ExecuteQuery(query);
                
                return entities.ToList();
            });
            // Only the Subject and Count columns are sortable. The last column has an empty header
            // and the id "delete".
            Table(
                Column(f => f.Certificate.Subject, X("certificate.subject"), Query: Query(f => f.Certificate.Subject, Filter: Filter(FilterSettings.FilterType.String))),
                Column(f => f.Certificate.Issuer, X("certificate.issuer"), sortable: false, Query: Query(f => f.Certificate.Issuer, Filter: Filter(FilterSettings.FilterType.String))),
                Column(f => f.Certificate.NotAfter, X("certificate.notAfter"), sortable: false, Query: Query(f => f.Certificate.NotAfter, Filter: Filter(FilterSettings.FilterType.Date))),
                Column(f => f.Certificate.Algorithm, X("certificate.algorithm"), sortable: false, Query: Query(f => f.Certificate.Algorithm)),
                Column(f => f.Valid, X("certificate.valid"), sortable: false,
                    Query: Query(f => f.Valid, true, Filter(FilterSettings.FilterType.Selection,
                        Param(X("certificate.valid.1"), VerifyStatus.Valid),
                        Param(X("certificate.valid.2"), VerifyStatus.Invalid),
                        Param(X("certificate.valid.0"), VerifyStatus.NotVerified)))),
                Column(f => f.Certificate.VerifiedAt, X("certificate.verifiedAt"), sortable: false, Query: Query(f => f.Certificate.VerifiedAt)),
                Column(f => f.Count, X("certificate.count"), Query: Query(f => f.Count)),
                Column(f => f.Certificate.CertId, "", Id: "delete"));
        }
    }
}
