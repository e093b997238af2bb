/*
 * Callbacks for the end of a discovery run and for the end of a discovery aimed at one device.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Discovery
{
    public interface IEndPrinterDiscovery
    {
        void OnEndDiscovery();

        void OnEndDirectDiscovery(Guid deviceId);
    }
}
