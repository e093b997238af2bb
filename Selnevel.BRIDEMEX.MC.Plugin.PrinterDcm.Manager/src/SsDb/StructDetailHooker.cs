/*
 * Chooses a hook object for each struct by looking up "_" plus the struct id in a
 * NamedInstanceFactory, so id 12 is looked up as "_12". When no hook is registered under that
 * name, it falls back to passHooker.
 */
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.StructDetailHookers;
using System.Text.RegularExpressions;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb
{
    public class StructDetailHooker
    {
        public static IStructDetailHooker GetConverter(int structId)
        {
            try
            {
                return s_hookerFactory.Create(string.Format("_{0}", structId));
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                return new passHooker();
            }
        }

        static NamedInstanceFactory<IStructDetailHooker> s_hookerFactory = new NamedInstanceFactory<IStructDetailHooker>("Hooker");

        static Regex RegexIsZeros = new Regex(@"^X'[0]+'$", RegexOptions.Compiled);
        /// <summary>
        /// True only for text of the form X'0000': an X, a quote, one or more zeros, then a quote.
        /// </summary>
        public static bool IsAllZeros(string raw)
        {
            return RegexIsZeros.IsMatch(raw);
        }

    }
}
