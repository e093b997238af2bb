/*
 * Stores the certificates and keys a device reported for a get-certificates subtask, then writes
 * the result back without the raw bytes. Hook parses each certificate and key blob, hands them to
 * PrinterDcmProvider, blanks Certs and Keys and adds the rest as a detail. HookDirect runs Hook
 * and returns null if task control no longer knows the subtask. Storage errors are ignored, but a
 * blob that fails to parse throws out of Hook.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.GetCerfiticates;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.Tasks;
using Selnevel.BRIDEMEX.MC.Tasks.SubtaskResultExtension;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.GetCertificates
{
    public class GetCertificatesSubtaskHooker : SubtaskHooker
    {
        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            if (i_in == null)
                return null;

            var subtaskResult = JsonConvert.DeserializeObject<SubtaskResultDTO>(i_in.Result);
            var resultDto = i_in.Serialize<GetCertificatesSubtaskResultDto>();

            if (resultDto == null)
                return i_in;

            HandleResult(i_in.DeviceId, resultDto.Certs, resultDto.Keys);

            // Emptied after storage so the serialized subtask result keeps the detail without
            // certificate or key bytes.
            resultDto.Certs = Array.Empty<byte[]>();
            resultDto.Keys = Array.Empty<byte[]>();
            subtaskResult.AddDetail(resultDto);
            i_in.Result = JsonConvert.SerializeObject(subtaskResult);

            return i_in;
        }

        public override SubtaskInstanceDTO HookDirect(SubtaskInstanceDTO i_in)
        {
            var result = Hook(i_in);

            using (var tcp = new TaskControlProvider())
            {
                // Hook, storage included, has already run before this lookup, so a null return
                // does not undo it.
                return tcp.GetSubtaskInstance(i_in.InstanceId, i_in.AgentId, i_in.DeviceId) == null ? null : result;
            }
        }

        private void HandleResult(Guid deviceId, IEnumerable<byte[]> certs, IEnumerable<byte[]> keys)
        {
            var certX509s = certs.Select(cert =>
            {
                // Mono: X509Certificate2 is immutable (no Import); the constructor reads the same bytes.
                var certX509 = new X509Certificate2(cert);
                return certX509;
            }).ToArray();

            var keyX509s = keys.Select(key =>
            {
                var desKey = new DcmPkcs12Key(key);
                // desKey.Export fills the constructor's password argument and is also passed to
                // Pkcs12Key; Exportable lets the private key be exported again later.
                var keyX509 = new X509Certificate2(desKey.X509, desKey.Export, X509KeyStorageFlags.Exportable); // the constructor: Mono has no Import
                return new Pkcs12Key(keyX509, desKey.Name, (Pkcs12Key.KeyUsage)desKey.Usage, desKey.Export);
            }).ToArray();

            using (var dcmProvider = new PrinterDcmProvider())
            {
                try
                {
                    // Both calls share one try, so if adding certificates throws, the keys are not
                    // added.
                    dcmProvider.AddCertsInDevice(deviceId, certX509s);
                    dcmProvider.AddKeysInDevice(deviceId, keyX509s);
                }
                catch
                {
                    // ignore
                }
            }
        }
    }
}
