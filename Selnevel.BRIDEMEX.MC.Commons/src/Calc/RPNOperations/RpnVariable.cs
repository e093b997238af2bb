/*
 * Turns a bracketed token into a variable name and a null-handling mode, then on evaluation pushes
 * that variable's value onto the RPN stack. A value already in the variables dictionary is used as
 * is. Otherwise the calculator's expression list for the name is folded over a fresh stack and the
 * top result is stored back into the dictionary. A per-thread set of variables currently being
 * evaluated spans nested evaluations and catches self-reference. On failure the mode chooses
 * between pushing 0, pushing -1 or rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Selnevel.BRIDEMEX.MC.Commons.Calc.RPNOperations
{
    /// <summary>
    /// Refers to a "_" variable rule, computed on first use in each Calculate call and then cached.
    /// </summary>
    internal class RpnVariable : IRpnElement
    {
        /// <summary>
        /// The three patterns are tried in order and each must match the whole token: "[_a]" gives
        /// NotNullable, "[[_a]]" gives ZeroIfNull and "[&lt;_a&gt;]" gives MinusOneIfNull. In every
        /// case the stored name is "_a", leading underscore included; any other form throws
        /// ArgumentException.
        /// </summary>
        public RpnVariable(string i_elem, RpnCalculator i_calcurator)
        {
            var match1 = m_regexVariable.Match(i_elem);
            if (match1.Success)
            {
                m_index = match1.Groups[1].Value;
                m_calcurator = i_calcurator;
                m_nullable = RpnReference.Nullable.NotNullable;
                return;
            }
            match1 = m_regexNullableVariable0.Match(i_elem);
            if (match1.Success)
            {
                m_index = match1.Groups[1].Value;
                m_calcurator = i_calcurator;
                m_nullable = RpnReference.Nullable.ZeroIfNull;
                return;
            }
            match1 = m_regexNullableVariable_1.Match(i_elem);
            if (match1.Success)
            {
                m_index = match1.Groups[1].Value;
                m_calcurator = i_calcurator;
                m_nullable = RpnReference.Nullable.MinusOneIfNull;
                return;
            }
            throw new ArgumentException("invalid format.");
        }
        public RpnStack Eval(RpnStack i_stack, IDictionary<string, long> i_inputs, IDictionary<string, long> i_variables)
        {
            if (!i_variables.ContainsKey(m_index))
            {
                try
                {
                    // An undefined variable name throws KeyNotFoundException here and is handled
                    // like any other failure. A variable referring to itself throws
                    // InvalidOperationException.
                    if (s_evaluating == null)
                    {
                        // A ThreadStatic field's initializer would run on one thread only, so the
                        // set is created lazily here for each thread.
                        s_evaluating = new HashSet<RpnVariable>();
                    }
                    // Add returns false when this same instance is already mid-evaluation further
                    // up the call chain on this thread.
                    if (!s_evaluating.Add(this))
                    {
                        throw new InvalidOperationException("circular variable reference.");
                    }
                    try
                    {
                        // The same i_variables dictionary is passed down, so variables referenced
                        // inside this expression are cached there too.
                        var answer = m_calcurator.VariableExpressions[m_index].Aggregate(new RpnStack(), (acc, elem) => elem.Eval(acc, i_inputs, i_variables));
                        i_variables[m_index] = answer.Pop();
                    }
                    finally
                    {
                        // Without this removal, a failed evaluation would leave the instance
                        // marked, and its next use on this thread would be reported as circular.
                        s_evaluating.Remove(this);
                    }
                }
                catch (Exception)
                {
                    // A failed nullable lookup pushes the default without caching it, so it is
                    // retried on each later reference.
                    switch (m_nullable)
                    {
                        case RpnReference.Nullable.ZeroIfNull:
                            i_stack.Push(0);
                            break;
                        case RpnReference.Nullable.MinusOneIfNull:
                            i_stack.Push(-1);
                            break;
                        default:
                            // The original exception is rethrown. Only InvalidOperationException
                            // is caught by Calculate.
                            throw;
                    }
                    return i_stack;
                }
            }

            // Reached both for a previously cached value and for one computed just above.
            i_stack.Push(i_variables[m_index]);
            return i_stack;
        }

        private readonly RpnCalculator m_calcurator;
        private readonly string m_index;
        private readonly RpnReference.Nullable m_nullable;
        /// <summary>
        /// Each thread gets its own set, so evaluations running concurrently do not see each
        /// other's entries.
        /// </summary>
        [ThreadStatic]
        private static HashSet<RpnVariable> s_evaluating;
        private static Regex m_regexVariable = new Regex("^\\[(_\\w*)\\]$", RegexOptions.Compiled);
        private static Regex m_regexNullableVariable0 = new Regex("^\\[\\[(_\\w*)\\]\\]$", RegexOptions.Compiled);
        private static Regex m_regexNullableVariable_1 = new Regex("^\\[<(_\\w*)>\\]$", RegexOptions.Compiled);
    }
}
