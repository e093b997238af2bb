/*
 * Turns one token string into an evaluable element by trying, in order, an integer literal, a
 * bracketed input reference, an RpnVariable, and finally a lookup in a static table of operator
 * symbols. Each constructor signals rejection by throwing, so the first one that succeeds wins,
 * and if all fail the result is null. The order settles ambiguous tokens: "-5" parses as a
 * literal, while a lone "-" falls through to the subtraction operator.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Selnevel.BRIDEMEX.MC.Commons.Calc.RPNOperations
{
    internal static class RpnElementFactory
    {
        public static IRpnElement CreateElement(string i_elem, RpnCalculator i_calcurator)
        {
            try
            {
                return new RpnImmediate(i_elem);
            }
            catch (Exception)
            {
                // Do nothing.
            }
            try
            {
                return new RpnReference(i_elem);
            }
            catch (Exception)
            {
                // Do nothing.
            }
            try
            {
                return new RpnVariable(i_elem, i_calcurator);
            }
            catch (Exception)
            {
                // Do nothing.
            }
            try
            {
                // Operator instances are shared: every occurrence of a symbol in any rule returns
                // the same object from the table.
                return m_operators[i_elem];
            }
            catch (Exception)
            {
                // Do nothing.
            }

            return null;
        }

        /// <summary>
        /// Symbols must be unique, or ToDictionary below throws when the type initializes.
        /// Comparisons and "!" yield RpnTrue or RpnFalse. "~" throws InvalidOperationException
        /// unless its top operand is true, and "??" keeps the first operand if it is nonzero. "?"
        /// picks the first or second operand by the top value, so "4 9 0 ?" gives 9.
        /// </summary>
        private static RpnOperator[] operators = new RpnOperator[]
        {
            new RpnCopy(),
            new RpnUnaryOperator("!", (long i) => { return RpnOperator.IsRpnTrue(i) ? RpnOperator.RpnFalse : RpnOperator.RpnTrue; }),
            new RpnBinaryOperator("+", (long i_1st, long i_2nd) => { return i_1st + i_2nd; }),
            new RpnBinaryOperator("-", (long i_1st, long i_2nd) => { return i_1st - i_2nd; }),
            new RpnBinaryOperator("*", (long i_1st, long i_2nd) => { return i_1st * i_2nd; }),
            new RpnBinaryOperator("/", (long i_1st, long i_2nd) => { return i_1st / i_2nd; }),
            new RpnBinaryOperator("%", (long i_1st, long i_2nd) => { return i_1st % i_2nd; }),
            new RpnBinaryOperator("==", (long i_1st, long i_2nd) => { return i_1st == i_2nd ? RpnOperator.RpnTrue : RpnOperator.RpnFalse; }),
            new RpnBinaryOperator("!=", (long i_1st, long i_2nd) => { return i_1st != i_2nd ? RpnOperator.RpnTrue : RpnOperator.RpnFalse; }),
            new RpnBinaryOperator(">",  (long i_1st, long i_2nd) => { return i_1st > i_2nd ? RpnOperator.RpnTrue : RpnOperator.RpnFalse; }),
            new RpnBinaryOperator(">=", (long i_1st, long i_2nd) => { return i_1st >= i_2nd ? RpnOperator.RpnTrue : RpnOperator.RpnFalse; }),
            new RpnBinaryOperator("<",  (long i_1st, long i_2nd) => { return i_1st < i_2nd ? RpnOperator.RpnTrue : RpnOperator.RpnFalse; }),
            new RpnBinaryOperator("<=", (long i_1st, long i_2nd) => { return i_1st <= i_2nd ? RpnOperator.RpnTrue : RpnOperator.RpnFalse; }),
            new RpnBinaryOperator("~", (long i_1st, long i_2nd) => { if (!RpnOperator.IsRpnTrue(i_2nd)) { throw new InvalidOperationException(); } return i_1st; }),
            new RpnBinaryOperator("??", (long i_1st, long i_2nd) => { return RpnOperator.IsRpnTrue(i_1st) ? i_1st : i_2nd; }),
            new RpnTernaryOperator("?", (long i_1st, long i_2nd, long i_3rd) => { return RpnOperator.IsRpnTrue(i_3rd) ? i_1st : i_2nd; }),
        };

        /// <summary>
        /// Must stay declared after operators: static field initializers run in text order, so an
        /// earlier position would see a null array.
        /// </summary>
        private static Dictionary<string, RpnOperator> m_operators = operators.ToDictionary(o => o.Operator, o => o);
    }
}
