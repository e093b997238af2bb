/*
 * Defines three table layouts for certificate and key lists. Each is built in its constructor by
 * passing the language and "dcm" to the TableSettings base and then calling Table with one Column
 * per shown property. A column pairs a property getter with a header key, a sortable flag,
 * visibility, an Id and usually a Query, which may carry a Filter. All three layouts share the
 * subject, issuer, expiry, algorithm and verification-status columns. They differ in their name,
 * usage, serial number, verification time and link columns.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using static Selnevel.BRIDEMEX.MC.Manager.TableUtils.FilterSettings;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.Certificates
{
	/// <summary>
	/// Layout for Pkcs12Key rows. Only Name and Subject are sortable. Name, Subject and Issuer get
	/// String filters, NotAfter gets a Date filter and Valid a Selection filter. Usage, Algorithm
	/// and VerifiedAt have a Query but no Filter.
	/// </summary>
	public class CertKeysTableSettings : TableSettings<Pkcs12Key, Pkcs12Key>
	{
		/// <summary>
		/// The caller's Language and the fixed "dcm" go to the base first. The column set is then
		/// fixed once here, in this order.
		/// </summary>
		public CertKeysTableSettings(string Language) :
			base(Language, "dcm")
		{
			// In the Valid selection filter, option keys ending .1, .2 and .0 map to Valid,
			// Invalid and NotVerified, listed in that order. The suffix therefore does not follow
			// list position.
			Table(
				Column(cert => cert.Name, X("certificate.name"), sortable:true, Show:true, Id:"name", Query:Query(cert => cert.Name, true, Filter(FilterType.String))),
				Column(cert => cert.Usage, X("certificate.usage"), sortable: false, Show: true, Id: "usage", Query:Query(cert => cert.Usage,true)),
				Column(cert => cert.Subject, X("certificate.subject"),sortable: true, Show: true, Id:"subject", Query: Query(cert => cert.Subject, true, Filter(FilterType.String))),
				Column(cert => cert.Issuer, X("certificate.issuer"), sortable: false, Show: true, Id:"issuer", Query: Query(cert => cert.Issuer, true, Filter(FilterType.String))),
				Column(cert => cert.NotAfter, X("certificate.notAfter"), sortable: false, Show: true, Id: "notAfter", Query: Query(cert => cert.NotAfter, true, Filter(FilterType.Date))),
				Column(cert => cert.Algorithm, X("certificate.algorithm"), sortable: false, Show: true, Id:"algorithm", Query: Query(cert => cert.Algorithm,true)),
				Column(cert => cert.Valid, X("certificate.key.valid"), sortable: false, Show: true,Id:"valid",Query: Query(cert => cert.Valid, true, Filter(FilterType.Selection,
										Param(X("certificate.valid.1"), Certificate.VerifyStatus.Valid),
										Param(X("certificate.valid.2"), Certificate.VerifyStatus.Invalid),
										Param(X("certificate.valid.0"), Certificate.VerifyStatus.NotVerified)))),
				Column(cert => cert.VerifiedAt, X("certificate.verifiedAt"), sortable: false, Show: true, Id: "verifiedAt",Query: Query(cert => cert.VerifiedAt,true))
			);
		}
	}

	/// <summary>
	/// Layout for Certificate rows. It has no Name or Usage columns and adds SerialNumber with a
	/// String filter. Subject is the only sortable column.
	/// </summary>
	public class CertificatesTableSettings : TableSettings<Certificate, Certificate>
	{
		public CertificatesTableSettings(string Language) :
			base(Language, "dcm")
		{
			// The Valid header here uses "certificate.valid", not the "certificate.key.valid" of
			// the key tables. Its three selection options are copied, not shared, so a new
			// VerifyStatus value must be added to each of the three lists separately.
			Table(
				Column(cert => cert.Subject, X("certificate.subject"), sortable: true, Show: true, Id: "subject", Query: Query(cert => cert.Subject, true, Filter(FilterType.String))),
				Column(cert => cert.Issuer, X("certificate.issuer"), sortable: false, Show: true, Id: "issuer", Query: Query(cert => cert.Issuer, true, Filter(FilterType.String))),
				Column(cert => cert.SerialNumber, X("certificate.serialNumber"), sortable: false, Show: true, Id: "serialNumber", Query: Query(cert => cert.SerialNumber, true, Filter(FilterType.String))),
				Column(cert => cert.NotAfter, X("certificate.notAfter"), sortable: false, Show: true, Id: "notAfter", Query: Query(cert => cert.NotAfter, true, Filter(FilterType.Date))),
				Column(cert => cert.Algorithm, X("certificate.algorithm"), sortable: false, Show: true, Id: "algorithm", Query: Query(cert => cert.Algorithm, true)),
				Column(cert => cert.Valid, X("certificate.valid"), sortable: false, Show: true, Id: "valid", Query: Query(cert => cert.Valid, true, Filter(FilterType.Selection,
										Param(X("certificate.valid.1"), Certificate.VerifyStatus.Valid),
										Param(X("certificate.valid.2"), Certificate.VerifyStatus.Invalid),
										Param(X("certificate.valid.0"), Certificate.VerifyStatus.NotVerified)))),
				Column(cert => cert.VerifiedAt, X("certificate.verifiedAt"), sortable: false, Show: true, Id: "verifiedAt", Query: Query(cert => cert.VerifiedAt, true))
			);
		}
	}

	/// <summary>
	/// Same columns as the Pkcs12Key layout, except that Subject is not sortable and VerifiedAt is
	/// replaced by a sortable Links column.
	/// </summary>
	public class CertKeysWithLinksTableSettings : TableSettings<Pkcs12KeyWithLinks, Pkcs12KeyWithLinks>
	{
		public CertKeysWithLinksTableSettings(string Language) :
			base(Language, "dcm")
		{
			// Links is the only column in this file given no Query argument, so it has neither a
			// query nor a filter. Name and Links are the two sortable columns.
			Table(
				Column(key => key.Name, X("certificate.name"), sortable: true, Show: true, Id: "name", Query: Query(key => key.Name, true, Filter(FilterType.String))),
				Column(key => key.Usage, X("certificate.usage"), sortable: false, Show: true, Id: "usage", Query: Query(key => key.Usage, true)),
				Column(key => key.Subject, X("certificate.subject"), sortable: false, Show: true, Id: "subject", Query: Query(key => key.Subject, true, Filter(FilterType.String))),
				Column(key => key.Issuer, X("certificate.issuer"), sortable: false, Show: true, Id: "issuer", Query: Query(key => key.Issuer, true, Filter(FilterType.String))),
				Column(key => key.NotAfter, X("certificate.notAfter"), sortable: false, Show: true, Id: "notAfter", Query: Query(cert => cert.NotAfter, true, Filter(FilterType.Date))),
				Column(key => key.Algorithm, X("certificate.algorithm"), sortable: false, Show: true, Id: "algorithm", Query: Query(cert => cert.Algorithm, true)),
				Column(key => key.Valid, X("certificate.key.valid"), sortable: false, Show: true, Id: "valid", Query: Query(cert => cert.Valid, true, Filter(FilterType.Selection,
										Param(X("certificate.valid.1"), Certificate.VerifyStatus.Valid),
										Param(X("certificate.valid.2"), Certificate.VerifyStatus.Invalid),
										Param(X("certificate.valid.0"), Certificate.VerifyStatus.NotVerified)))),
				Column(key => key.Links, X("certificate.links"), sortable: true, Show: true, Id: "links")
			);
		}
	}
}
