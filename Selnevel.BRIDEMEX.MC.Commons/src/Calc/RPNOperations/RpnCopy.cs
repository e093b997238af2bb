/*
 * Implements "=", which duplicates the top of the stack. On an empty stack the pop yields 0, so
 * two zeros are pushed.
 */
using System.Collections.Generic;


namespace Selnevel.BRIDEMEX.MC.Commons.Calc.RPNOperations
{
    class RpnCopy : RpnOperator
    {
        private const string name = "=";

        public RpnCopy()
        {
            Operator = name;
        }

        public override RpnStack Eval(RpnStack i_stack, IDictionary<string, long> i_inputs, IDictionary<string, long> i_variables)
        {
            long data = i_stack.Pop();
            i_stack.Push(data);
            i_stack.Push(data);
            return i_stack;
        }
    }
}
