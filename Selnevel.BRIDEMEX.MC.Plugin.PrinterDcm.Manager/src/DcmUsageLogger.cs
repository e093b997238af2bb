/*
 * Reports plugin usage by counting stored records and writing the counts through the inherited
 * Write as two JSON-encoded dictionaries, each keyed by category name.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager
{
    using System.Collections.Generic;
    using System.Linq;
    using Selnevel.BRIDEMEX.MC.Manager.Usage;
    using Newtonsoft.Json;

    /// <summary>
    /// Usage logger for manager-plugin Dcm.
    /// </summary>
    public class DcmUsageLogger : UsageLogger
    {
        /// <inheritdoc/>
        public override void Log()
        {
            // Each step opens and disposes its own PrinterDcmProvider. An exception in DcmData
            // stops Log before Certificates is written.
            DcmData();
            Certificates();
        }

        private void DcmData()
        {
            int num_dcm;
            int num_dsc;
            int num_sp;
            using (var db = new PrinterDcmProvider())
            {
                // Counts are taken while the provider is open. The record is serialized as, for
                // example, {"dcm":3,"dsc":1,"sp":2}.
                num_dcm = db.GetDcmData().Count();
                num_dsc = db.GetDscData().Count();
                num_sp = db.GetSecurityPolicyMasters().Count();
            }

            var values = new Dictionary<string, int>
            {
                { "dcm", num_dcm },
                { "dsc", num_dsc },
                { "sp", num_sp },
            };
            Write("DcmData", JsonConvert.SerializeObject(values));
        }

        private void Certificates()
        {
            int num_cert;
            int num_pkey;
            using (var db = new PrinterDcmProvider())
            {
                // Certificates and keys are counted by separate calls and recorded under ca-certs
                // and keys.
                num_cert = db.GetCerts().Count();
                num_pkey = db.GetKeys().Count();
            }

            var values = new Dictionary<string, int>
            {
                { "ca-certs", num_cert },
                { "keys", num_pkey },
            };
            Write("Certificates", JsonConvert.SerializeObject(values));
        }
    }
}
