/*
 * Compiles a line-based rule text into RPN token lists and evaluates them against integer inputs.
 * "name=expression" lines define outputs, lines starting with '_' define variable expressions, and
 * "@t" or "@t=@u" lines register tables to flatten into inputs. Each Calculate call first merges
 * table rows into the inputs, then folds every output's tokens over a fresh stack, sharing one
 * variables map across all outputs of that call. An output whose evaluation throws
 * InvalidOperationException is left out of the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Selnevel.BRIDEMEX.MC.Commons.Calc.RPNOperations;

namespace Selnevel.BRIDEMEX.MC.Commons.Calc
{
    public class RpnCalculator
    {
        public RpnCalculator(string i_rule)
        {
            // Splitting on both carriage return and line feed with empty entries removed accepts
            // CRLF and LF text. Lines are then trimmed, and blank lines and '#' comments are
            // skipped.
            i_rule.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).ToList().ForEach(line =>
            {
                if (!string.IsNullOrWhiteSpace(line) && !line.StartsWith("#"))
                {
                    // A later line with the same output name replaces the earlier one. No space is
                    // allowed before '=', so "a = 1" matches no pattern and is silently ignored.
                    var match = m_regexOutputRule.Match(line);
                    if (match.Success)
                    {
                        string outputName = match.Groups[1].Value;
                        m_expressions[outputName] = MakeRuleElements(match.Groups[2].Value);
                    }
                    else
                    {
                        // These three checks run independently, but their patterns ('_' prefix,
                        // '@' without '=', '@' with '=') cannot all fit one line.
                        match = m_regexVariableRule.Match(line);
                        if (match.Success)
                        {
                            string variableName = match.Groups[1].Value;           
                            m_variableExpressions[variableName] = MakeRuleElements(match.Groups[2].Value);                            
                        }
                        match = m_regexListByIndex.Match(line);
                        if (match.Success)
                        {
                            string listById = match.Groups[1].Value;
                            m_listsByIndex.Add(listById);
                        }
                        match = m_regexListByList.Match(line);
                        if (match.Success)
                        {
                            string listListName = match.Groups[1].Value;
                            string listIndexListName = match.Groups[2].Value;
                            m_listsByList.Add(new KeyValuePair<string, string>(listListName, listIndexListName));
                        }
                    }
                }
            });
        }

        private static Regex m_regexOutputRule = new Regex("^([0-9a-zA-Z]\\w*)=(.+)$", RegexOptions.Compiled);
        private static Regex m_regexVariableRule = new Regex("^(_\\w*)=(.+)$", RegexOptions.Compiled);
        private static Regex m_regexListByIndex = new Regex("^@([\\w\\.]*)$", RegexOptions.Compiled);
        private static Regex m_regexListByList = new Regex("^@([\\w\\.]*)=@([\\w\\.]*)$", RegexOptions.Compiled);
        /// <summary>
        /// Tokens are separated by one or more spaces and are each "[[...]]", "[...]" or a run
        /// without brackets. Group 1 captures every token but the last, and group 2 captures the
        /// last.
        /// </summary>
        private static Regex m_regexElements = new Regex("^(?:(\\[\\[[^]]+\\]\\]|\\[[^][]+\\]|[^[\\] ]+)[ ]+)*(?:(\\[\\[[^]]+\\]\\]|\\[[^][]+\\]|[^[\\] ]+)[ ]*)$", RegexOptions.Compiled);

        private ICollection<IRpnElement> MakeRuleElements(string i_expression)
        {
            var rpnElements = new List<IRpnElement>();
            var elemMatch = m_regexElements.Match(i_expression);
            // If the expression does not fit that grammar, for example "a= 1 2 +" with its leading
            // space, the list stays empty and the output later evaluates to 0.
            if (elemMatch.Success)
            {
                foreach (var elem in elemMatch.Groups[1].Captures)
                {
                    // The calculator passes itself so elements built here can reach it. A token
                    // the factory cannot classify is stored as null.
                    rpnElements.Add(RpnElementFactory.CreateElement(elem.ToString(), this));
                }
                rpnElements.Add(RpnElementFactory.CreateElement(elemMatch.Groups[2].Value, this));
            }
            return rpnElements;
        }
        public IDictionary<string, long> Calculate(IDictionary<string, long> i_inputs)
        {
            return Calculate(i_inputs, null);
        }

        public IDictionary<string, long> Calculate(IDictionary<string, long> i_inputs, IDictionary<string, Dictionary<int, Object>> i_tables)
        {
            Dictionary<string, long> results = new Dictionary<string, long>();
            Dictionary<string, long> variables = new Dictionary<string, long>();
            i_inputs = ExpandTablesToInputs(i_inputs, i_tables);
            foreach (string outputName in m_expressions.Keys)
            {
                try
                {
                    // Tokens run left to right on one stack, and the output is the top value;
                    // anything left below it is ignored. For "a=[x] 2 *" with x=3 the stack goes
                    // 3, then 3 2, then 6.
                    RpnStack answer = m_expressions[outputName].Aggregate(new RpnStack(), (acc, elem) => elem.Eval(acc, i_inputs, variables));
                    results[outputName] = answer.Pop();
                }
                catch (InvalidOperationException)
                {
                }
            }

            return results;
        }

        /// <summary>
        /// Writes into the dictionary passed in, so the caller's inputs gain the flattened entries
        /// and existing same-named keys are overwritten. Cells whose ToString() does not parse as
        /// Int64 are skipped.
        /// </summary>
        private IDictionary<string, long> ExpandTablesToInputs(IDictionary<string, long> io_inputs,
            IDictionary<string, Dictionary<int, Object>> i_tables)
        {
            if (i_tables == null)
                return io_inputs;
            foreach (var l in m_listsByIndex)
            {
                if (i_tables.ContainsKey(l))
                {
                    foreach (var i in i_tables[l].Keys)
                    {
                        long value;
                        if (Int64.TryParse(i_tables[l][i].ToString(), out value))
                        {
                            // Table p with row 0 holding "12" becomes input "p.0" = 12, which a
                            // rule can read as "[p.0]".
                            io_inputs[l + "." + i] = value;
                        }
                    }
                }
            }
            foreach (var l in m_listsByList)
            {
                if (i_tables.ContainsKey(l.Key) && i_tables.ContainsKey(l.Value))
                {
                    foreach (var i in i_tables[l.Key].Keys)
                    {
                        long value;
                        if (i_tables[l.Value].ContainsKey(i))
                            if (Int64.TryParse(i_tables[l.Value][i].ToString(), out value))
                            {
                                // The key suffix is the first table's cell and the value is the
                                // second table's cell: with K={0:"red"} and V={0:"5"}, input
                                // "K.red" becomes 5.
                                io_inputs[l.Key + "." + i_tables[l.Key][i]] = value;
                            }
                    }
                }
            }
            return io_inputs;
        }

        /// <summary>
        /// Calculate evaluates only output rules; the '_' rules are held here for other types in
        /// the assembly.
        /// </summary>
        internal IDictionary<string, ICollection<IRpnElement>> VariableExpressions { get { return m_variableExpressions; } }
        private readonly IDictionary<string, ICollection<IRpnElement>> m_expressions = new Dictionary<string, ICollection<IRpnElement>>();
        private readonly IDictionary<string, ICollection<IRpnElement>> m_variableExpressions = new Dictionary<string, ICollection<IRpnElement>>();
        private readonly IList<string> m_listsByIndex = new List<string>();
        private readonly IList<KeyValuePair<string, string>> m_listsByList = new List<KeyValuePair<string, string>>();
    }
}
