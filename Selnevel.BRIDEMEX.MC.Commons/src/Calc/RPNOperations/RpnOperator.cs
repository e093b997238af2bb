/*
 * Base for operator tokens. Operator holds the symbol used as the factory's lookup key, and any
 * nonzero value counts as true, so -1 is true.
 */
using System.Collections.Generic;


namespace Selnevel.BRIDEMEX.MC.Commons.Calc.RPNOperations
{
    internal abstract class RpnOperator : IRpnElement
    {
        internal const long RpnTrue = 1;
        internal const long RpnFalse = 0;
        public abstract RpnStack Eval(RpnStack i_stack, IDictionary<string, long> i_inputs, IDictionary<string, long> i_variables);

        internal static bool IsRpnTrue(long i_value)
        {
            return i_value != RpnFalse;
        }

        public string Operator { get; protected set; }
    }
}
