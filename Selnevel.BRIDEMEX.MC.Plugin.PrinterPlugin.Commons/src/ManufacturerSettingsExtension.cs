/*
 * Builds lookup dictionaries that map each similar name, alternative name or vendor id to the name
 * of the manufacturer entry that lists it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Commons
{
    public static class ManufacturerSettingsExtension
    {
        public static IDictionary<string, string> ToSimilarsMap(this ManufacturerSettings[] ms) => ms
            .Where(m => m.Similars != null && m.Similars.Length > 0)
            .SelectMany(m => m.Similars.Select(s => new KeyValuePair<string, string>(s, m.Name)))
            .ToDictionary(s => s.Key, s => s.Value);

        public static IDictionary<string, string> ToAltersMap(this ManufacturerSettings[] ms) => ms
            .Where(m => m.Alters != null && m.Alters.Length > 0)
            .SelectMany(m => m.Alters.Select(s => new KeyValuePair<string, string>(s, m.Name)))
            .ToDictionary(s => s.Key, s => s.Value);

        public static IDictionary<int, string> ToVendorIdMap(this ManufacturerSettings[] ms) => ms
            .Where(m => m.VendorId != null && m.VendorId > 0)
            .Select(m => new KeyValuePair<int, string>(m.VendorId.Value, m.Name))
            .ToDictionary(s => s.Key, s => s.Value);
    }
}
