/*
 * Wraps a stack of longs so that popping an empty stack yields 0 instead of throwing. Underflow
 * therefore never fails evaluation: "5 +" gives 0 + 5 = 5.
 */
using System.Collections.Generic;


namespace Selnevel.BRIDEMEX.MC.Commons.Calc.RPNOperations
{
    internal class RpnStack
    {
        public RpnStack()
        {
            m_stack = new Stack<long>();
        }
        public long Pop()
        {
            try
            {
                return m_stack.Pop();
            }
            catch
            {
                return 0;
            }
        }
        public void Push(long i_data)
        {
            m_stack.Push(i_data);
        }
        private readonly Stack<long> m_stack;
    }
}
