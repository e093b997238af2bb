/*
 * Applies a three-argument function to the top three stack values in push order, so the top value
 * becomes the third argument. For "?" that top value is the condition.
 */
using System;
using System.Collections.Generic;


namespace Selnevel.BRIDEMEX.MC.Commons.Calc.RPNOperations
{
    internal class RpnTernaryOperator : RpnOperator
    {
        public RpnTernaryOperator(string i_name, Func<long, long, long, long> i_evaluate)
        {
            Operator = i_name;
            Evaluate = i_evaluate;
        }

        public override RpnStack Eval(RpnStack i_stack, IDictionary<string, long> i_inputs, IDictionary<string, long> i_variables)
        {
            long param3 = i_stack.Pop();
            long param2 = i_stack.Pop();
            long param1 = i_stack.Pop();
            i_stack.Push(Evaluate(param1, param2, param3));
            return i_stack;
        }

        protected Func<long, long, long, long> Evaluate;
    }
}
