/*
 * Turns address and group objects into XML entry elements by reflecting over their AbmTagAttribute
 * attributes. The selector picks which string of each attribute becomes the output name, so one
 * set of attributes can serve more than one schema. GetProps lazily yields name-and-values pairs:
 * first an objectclass taken from the type, then one or more pairs per tagged property. Serialize
 * wraps each pair in an attr element with value children, all inside a single entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.Libraries;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.Commons.XmlSerialize
{
    internal static class Extension
    {
        /// <summary>
        /// Both overloads share GetProps, which reads the runtime type, so properties declared on
        /// derived classes are included.
        /// </summary>
        public static XElement SerializeToXmlEntry(this AddressBase address, Func<AbmTagAttribute, string> selector, XNamespace xNamespace)
        {
            var props = address.GetProps(selector);
            return Serialize(props, xNamespace);
        }

        public static XElement SerializeToXmlEntry(this AddressGroup group, Func<AbmTagAttribute, string> selector, XNamespace xNamespace)
        {
            var props = group.GetProps(selector);
            return Serialize(props, xNamespace);
        }

        private static XElement Serialize(this IEnumerable<KeyValuePair<string, IEnumerable<string>>> props, XNamespace xNamespace)
        {
            return new XElement(xNamespace + "entry",
                    props.Select(prop => new XElement(xNamespace + "attr", new XAttribute("name", prop.Key), prop.Value.Select(value => new XElement(xNamespace + "value", value)))));
        }

        private static IEnumerable<KeyValuePair<string, IEnumerable<string>>> GetProps<T>(this T addressOrgroup, Func<AbmTagAttribute, string> selector) where T: class
        {
            // The first type-level tag whose selected string contains a colon supplies
            // objectclass, and its parts become separate values, so "a:b" gives the values a and
            // b.
            var objectclass = Attribute.GetCustomAttributes(addressOrgroup.GetType(), typeof(AbmTagAttribute))
                .Select(attr => (attr as AbmTagAttribute)).Select(selector).FirstOrDefault(attr => attr != null && attr.IndexOf(":") != -1);
            if (!string.IsNullOrEmpty(objectclass))
            {
                yield return new KeyValuePair<string, IEnumerable<string>>("objectclass",
                    objectclass.Split(':'));
            }
            var properties = addressOrgroup.GetType().GetProperties();
            foreach (var member in properties)
            {
                // A property with several tags yields once for each tag whose selected name is
                // non-empty; tags that select null or empty are skipped.
                foreach (var attr in Attribute.GetCustomAttributes(member, typeof(AbmTagAttribute)).Select(tag => (tag as AbmTagAttribute)))
                {
                    var customAttr = selector.Invoke(attr);
                    if (!string.IsNullOrEmpty(customAttr))
                    {
                        var value = member.GetValue(addressOrgroup);
                        var guids = value as IEnumerable<Guid>;
                        // Each Guid becomes its own attr element repeating the same name, not one
                        // attr with several values; an empty collection yields nothing.
                        if (guids != null)
                        {
                            foreach (var id in guids)
                            {
                                yield return new KeyValuePair<string, IEnumerable<string>>(customAttr, new List<string> { id.ToString() });
                            }
                            continue;
                        }
                        var strings = value as string[];
                        if (strings != null)
                        {
                            foreach (var id in strings)
                            {
                                yield return new KeyValuePair<string, IEnumerable<string>>(customAttr, new List<string> { id });
                            }
                            continue;
                        }
                        // With a converter attribute, a new converter instance is created for each
                        // value and is passed null when the property is null.
                        var val = member.GetCustomAttributes(typeof(ValueConverterAttribute), false).FirstOrDefault();
                        if (val != null)
                        {
                            var tmp = (Activator.CreateInstance((val as ValueConverterAttribute).ConverterType) as IValueConverter)
                                .Convert(member.GetValue(addressOrgroup)?.ToString(), (val as ValueConverterAttribute).ConverterParameters);
                            yield return new KeyValuePair<string, IEnumerable<string>>(customAttr, new List<string>{tmp});
                        }
                        else
                        {
                            // Booleans are lowercased, so True becomes "true"; a null property
                            // value yields a null string.
                            yield return new KeyValuePair<string, IEnumerable<string>>(customAttr, new List<string> { member.GetValue(addressOrgroup)?.GetType() == typeof(bool) ? member.GetValue(addressOrgroup).ToString().ToLower() : member.GetValue(addressOrgroup)?.ToString() });
                        }
                    }
                }
            }
            
        }
    }
}
