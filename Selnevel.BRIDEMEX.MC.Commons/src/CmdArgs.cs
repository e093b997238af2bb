/*
 * Splits a command-line token array into named option values and positional arguments. The
 * constructor takes two tables of long-name and short-letter pairs: one for flags and one for
 * options that need a value. Parse walks the tokens with one shared cursor, and an option that
 * needs a value takes the next token from that same cursor. Options are stored under their long
 * name whether written as -x or --name, so callers query them with the indexer or ContainsOption
 * after Parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Selnevel.BRIDEMEX.MC.Commons
{
	public class CmdArgs
	{
		#region properties

		public IList<string> Arguments { get; private set; } = new List<string>();

		#endregion

		#region Constructir

		/// <summary>
		/// Null tables become empty arrays, so the First lookups in FindOptionName can always run
		/// over them.
		/// </summary>
		public CmdArgs(KeyValuePair<string, char>[] i_options, KeyValuePair<string, char>[] i_optionsWithValue)
		{
			m_options = i_options ?? new KeyValuePair<string, char>[0];
			m_optionsWithValue = i_optionsWithValue ?? new KeyValuePair<string, char>[0];
		}

		#endregion

		#region Methods

		public void Parse(string[] i_args)
		{
			m_args = i_args;

			while (HasNextArgument())
			{
				string arg = GetNextArgument();

				if (!ParseOption(arg))
				{
					Arguments.Add(arg);
				}
			}
		}

		/// <summary>
		/// Throws KeyNotFoundException when the option was not given, so check ContainsOption
		/// first; a flag that was given maps to an empty string.
		/// </summary>
		public string this[string i_option] => m_parameters[i_option];

		public bool ContainsOption(string i_option)
		{
			return m_parameters.ContainsKey(i_option);
		}

		#endregion

		#region helper methods

		private bool ParseOption(string i_arg)
		{
			Func<KeyValuePair<string, char>[], string, string> findOptionName = FindOptionShortName;

			Match match = m_regexParseShortOption.Match(i_arg);
			if (!match.Success)
			{
				match = m_regexParseLongOption.Match(i_arg);
				if (match.Success)
				{
					findOptionName = FindOptionLongName;
				}
			}

			if (!match.Success)
			{
				return false;
			}

			// With no '=' in the token, the flag table is searched first. Only if the name is not
			// a flag does the KeyNotFoundException fall back to the value table, which takes the
			// next token. A name found in neither table lets the second exception escape Parse.
			if (match.Groups[2].Value == "")
			{
				try
				{
					SetParameter(findOptionName(m_options, match.Groups[1].Value), string.Empty);
				}
				catch (KeyNotFoundException)
				{
					SetParameter(findOptionName(m_optionsWithValue, match.Groups[1].Value), GetNextArgument());
				}
			}
			else if (match.Groups[3].Value == "")
			{
				// A token like "-o=" with nothing after '=' still takes the next token as its
				// value.
				SetParameter(findOptionName(m_optionsWithValue, match.Groups[1].Value), GetNextArgument());
			}
			else
			{
				// Example: with the pair ("out", 'o'), the token --out='a b' stores a b under
				// "out", and -o=x stores x under "out".
				SetParameter(findOptionName(m_optionsWithValue, match.Groups[1].Value),
					TrimQuotes(match.Groups[3].Value));
			}

			return true;
		}

		private bool HasNextArgument()
		{
			return m_index < m_args.Length;
		}

		private string GetNextArgument()
		{
			if (HasNextArgument())
			{
				return m_args[m_index++];
			}
			throw new ArgumentException("option requires value, but not specified.");
		}

		private string TrimQuotes(string i_str)
		{
			if (i_str.Length >= 2 && (i_str.StartsWith("\"") && i_str.EndsWith("\"") || i_str.StartsWith("'") && i_str.EndsWith("'")))
			{
				int trimLength = i_str.Length - 2;
				return i_str.Substring(1, trimLength);
			}
			else
			{
				return i_str;
			}
		}

		private void SetParameter(string i_key, string i_value)
		{
			// A repeated option overwrites the earlier value.
			m_parameters[i_key] = i_value;
		}

		private static string FindOptionLongName(KeyValuePair<string, char>[] i_pairs, string i_option)
		{
			return FindOptionName(i_pairs, i_option, (p, v) => p.Key == v);
		}

		private static string FindOptionShortName(KeyValuePair<string, char>[] i_pairs, string i_option)
		{
			// The short regex captures exactly one \w character, so v[0] is the whole name.
			return FindOptionName(i_pairs, i_option, (p, v) => p.Value == v[0]);
		}

		private static string FindOptionName(KeyValuePair<string, char>[] i_pairs, string i_option,
			Func<KeyValuePair<string, char>, string, bool> i_pred)
		{
			try
			{
				var pair = i_pairs.First(p => i_pred(p, i_option));
				return pair.Key;
			}
			catch (InvalidOperationException)
			{
				// First throws InvalidOperationException when nothing matches. It is rethrown as
				// KeyNotFoundException because that is the exception ParseOption catches to fall
				// back from flags to value options.
				throw new KeyNotFoundException(string.Format("option '{0}' is not a valid option.", i_option));
			}
		}

		#endregion

		#region fields

		private string[] m_args;
		/// <summary>
		/// Shared by Parse and GetNextArgument; value options move it past the token they take.
		/// </summary>
		private int m_index;

		private readonly KeyValuePair<string, char>[] m_options;
		private readonly KeyValuePair<string, char>[] m_optionsWithValue;
		private readonly Dictionary<string, string> m_parameters = new Dictionary<string, string>();

		private static Regex m_regexParseShortOption = new Regex(@"^-(\w)(=(.*))?$", RegexOptions.Compiled);
		private static Regex m_regexParseLongOption = new Regex(@"^--(\w+)(=(.*))?$", RegexOptions.Compiled);

		#endregion
	}
}
