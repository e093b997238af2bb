/*
 * Replaces the top stack value with a function of it. For "!" this maps 0 to 1 and any nonzero
 * value to 0, and an empty stack is read as 0.
 */
using System;
using System.Collections.Generic;


namespace Selnevel.BRIDEMEX.MC.Commons.Calc.RPNOperations
{
    internal class RpnUnaryOperator : RpnOperator
    {
        public RpnUnaryOperator(string i_name, Func<long, long> i_evaluate)
        {
            Operator = i_name;
            Evaluate = i_evaluate;
        }

        public override RpnStack Eval(RpnStack i_stack, IDictionary<string, long> i_inputs, IDictionary<string, long> i_variables)
        {
            long param = i_stack.Pop();
            i_stack.Push(Evaluate(param));
            return i_stack;
        }

        protected Func<long, long> Evaluate;
    }
}
