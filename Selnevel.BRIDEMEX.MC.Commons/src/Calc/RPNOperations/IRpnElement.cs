/*
 * A compiled RPN token that transforms the value stack, given input and variable maps.
 */
using System.Collections.Generic;


namespace Selnevel.BRIDEMEX.MC.Commons.Calc.RPNOperations
{
    internal interface IRpnElement
    {
        RpnStack Eval(RpnStack i_stack, IDictionary<string, long> i_inputs, IDictionary<string, long> i_variables);
    }
}
