/*
 * Reads a named value from the inputs map and pushes it, with the token's bracket style deciding
 * what happens when the name is absent. "[x]" requires the input, "[[x]]" falls back to 0 and
 * "[<x>]" falls back to -1. The constructor throws ArgumentException for any other shape, which
 * the factory treats as "not a reference".
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace Selnevel.BRIDEMEX.MC.Commons.Calc.RPNOperations
{
    internal class RpnReference : IRpnElement
    {
        internal enum Nullable
        {
            NotNullable,
            ZeroIfNull,
            MinusOneIfNull
        };
        public RpnReference(string i_elem)
        {
            var match1 = m_regexVariable.Match(i_elem);
            if (match1.Success)
            {
                m_index = match1.Groups[1].Value;
                m_nullable = Nullable.NotNullable;
                return;
            }
            match1 = m_regexNullableVariable0.Match(i_elem);
            if (match1.Success)
            {
                m_index = match1.Groups[1].Value;
                m_nullable = Nullable.ZeroIfNull;
                return;
            }
            match1 = m_regexNullableVariable_1.Match(i_elem);
            if (match1.Success)
            {
                m_index = match1.Groups[1].Value;
                m_nullable = Nullable.MinusOneIfNull;
                return;
            }
            throw new ArgumentException("invalid format.");
        }
        public RpnStack Eval(RpnStack i_stack, IDictionary<string, long> i_inputs, IDictionary<string, long> i_variables)
        {
            // Only the inputs map is consulted here; the variables map is not used.
            if (i_inputs.ContainsKey(m_index))
            {
                i_stack.Push(i_inputs[m_index]);
            }
            else
            {
                switch (m_nullable)
                {
                    case Nullable.ZeroIfNull:
                        i_stack.Push(0);
                        break;
                    case Nullable.MinusOneIfNull:
                        i_stack.Push(-1);
                        break;
                    default:
                        // A required input is missing. Calculate catches this exception and leaves
                        // that output out of its results.
                        throw new InvalidOperationException();
                }
            }
            return i_stack;
        }
        private readonly string m_index;
        private readonly Nullable m_nullable;
        /// <summary>
        /// Names exclude brackets, angle brackets and '_'. So "[[x]]" and "[&lt;x&gt;]" never match
        /// this first pattern, and no name containing '_' is accepted by any of the three patterns.
        /// </summary>
        static private readonly Regex m_regexVariable = new Regex("^\\[([^][><_]+)\\]$", RegexOptions.Compiled);
        static private readonly Regex m_regexNullableVariable0 = new Regex("^\\[\\[([^][_]+)\\]\\]$", RegexOptions.Compiled);
        static private readonly Regex m_regexNullableVariable_1 = new Regex("^\\[<([^][_]+)>\\]$", RegexOptions.Compiled);
    }
}
