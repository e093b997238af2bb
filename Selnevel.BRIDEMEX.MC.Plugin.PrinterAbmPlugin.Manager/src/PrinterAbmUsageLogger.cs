/*
 * Records plugin usage: opens a PrinterAbmProvider, serializes its GetUsage result to JSON, writes
 * it under the key "PrinterAbm", and disposes the provider afterwards.
 */
using Selnevel.BRIDEMEX.MC.Manager.Usage;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager
{
    public class PrinterAbmUsageLogger : UsageLogger
    {
        public override void Log()
        {
            PrinterAbm();
        }

        /// <summary>
        /// NoInlining keeps this method as its own call frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PrinterAbm()
        {
            using (var db = new PrinterAbmProvider())
            {
                base.Write("PrinterAbm", JsonConvert.SerializeObject(db.GetUsage()));
            }
        }
    }
}
