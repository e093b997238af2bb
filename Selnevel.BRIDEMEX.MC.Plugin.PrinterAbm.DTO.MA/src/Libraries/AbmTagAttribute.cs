/*
 * Attribute carrying up to three tag strings, Abk, Nca and Nexus, placed at most once on a class
 * or property.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.Libraries
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false)]
    public class AbmTagAttribute : Attribute
    {
        public string Abk { get; set; }
        public string Nca { get; set; }
        public string Nexus { get; set; }
    }
}
