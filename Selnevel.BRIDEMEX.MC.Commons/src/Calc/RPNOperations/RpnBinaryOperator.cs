/*
 * Applies a two-argument function to the top two stack values and pushes the result. The top value
 * is the right operand, so "7 2 -" gives 5.
 */
using System;
using System.Collections.Generic;


namespace Selnevel.BRIDEMEX.MC.Commons.Calc.RPNOperations
{
    internal class RpnBinaryOperator : RpnOperator
    {
        public RpnBinaryOperator(string i_operator, Func<long, long, long> i_evaluate)
        {
            Operator = i_operator;
            Evaluate = i_evaluate;
        }

        public override RpnStack Eval(RpnStack i_stack, IDictionary<string, long> i_inputs, IDictionary<string, long> i_variables)
        {
            long param2 = i_stack.Pop();
            long param1 = i_stack.Pop();
            i_stack.Push(Evaluate(param1, param2));
            return i_stack;
        }

        protected Func<long, long, long> Evaluate;
    }
}
