/*
 * Integer literal token. int.Parse throws for non-numeric text or values outside the Int32 range,
 * which is how the factory rejects it; the stored value is pushed, widened to long, on every
 * evaluation.
 */
using System.Collections.Generic;


namespace Selnevel.BRIDEMEX.MC.Commons.Calc.RPNOperations
{
    internal class RpnImmediate : IRpnElement
    {
        public RpnImmediate(string i_elem)
        {
            m_value = int.Parse(i_elem);
        }

        public RpnStack Eval(RpnStack i_stack, IDictionary<string, long> i_inputs, IDictionary<string, long> i_variables)
        {
            i_stack.Push(m_value);
            return i_stack;
        }

        private readonly int m_value;
    }
}
