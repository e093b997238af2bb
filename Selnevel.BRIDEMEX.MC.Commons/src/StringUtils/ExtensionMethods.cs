using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Selnevel.BRIDEMEX.MC.Commons.StringUtils
{
	public static class ExtensionMethods
	{
		private static readonly IDictionary<char, char> m_l2uMap = new Dictionary<char, char>
		{
			{ 'ァ', 'ア' },
			{ 'ィ', 'イ' },
			{ 'ゥ', 'ウ' },
			{ 'ェ', 'エ' },
			{ 'ォ', 'オ' },
			{ 'ッ', 'ツ' },
			{ 'ャ', 'ヤ' },
			{ 'ュ', 'ユ' },
			{ 'ョ', 'ヨ' },
			{ 'ヮ', 'ワ' },
			{ 'ヵ', 'カ' },
			{ 'ヶ', 'ケ' },
		};

		private static readonly SortedSet<char> m_jointChars = new SortedSet<char>
		{
			' ',
			'\u3000',
			'-',
			'ー',
			'－',
			'―',
			'=',
			'＝',
			'_',
			'＿',
			'・',
		};

		/// <summary>
		/// 指定した文字列をもとに、 ロジック名として扱われる文字列表記を生成する
		/// </summary>
		/// <param name="name">登録名</param>
		/// <returns>
		/// - ロジック名として使用表記のゆれ（大小 / かな↔カナ / 全角↔半角）の影響を受けません
		/// - 結合文字のゆれ　（スペース / なし / ブランク / -（ハイフン） / 同等の記号どうし）の影響を受けません
		/// - ダイアクリティカルマーク (発音区別符号) を結合した Unicode 文字 (母音符号やアクセント記号等の面倒な奴)
		///   を含む文字列の完全一致を判定出来ません
		///  (例) 次の2つを「西」の別記号として区別出来ない (混同の可能性有り)
		///       i.   西      (SJIS の「8A B7 3201」と Unicode JIS の「U+897F」 ... 漢字JIS第一水準のJIS78字形)
		///       ii.  栖の異体字 (Unicode JIS の「U+6816 U+E0101」)
		/// </returns>
		public static string Regulate(this string name)
		{
			// Order matters: accents are stripped before FormKD so that half-width kana are
			// widened before the hiragana and small-kana maps, which only know full-width code
			// points; e.g. "ｶﾞｯ-ﾄ" and "カツト" both end as "カツト".
			return RemoveJointChars(
				LowerKatakataToUpperKatakana(
					ZenkakuHiraganaToZenkakuKatakana(
						NormalizeHankakuZenkaku(
							name.RemoveAccensts().ToLower(CultureInfo.CurrentCulture)))));
		}

		private static string RemoveAccensts(this string text)
		{
			var formD = text.Normalize(NormalizationForm.FormD);
			var sb = new StringBuilder();
			foreach (var c in formD)
			{
				var category = CharUnicodeInfo.GetUnicodeCategory(c);
				// Dropping ModifierLetter also removes the prolonged sound mark "ー", so a long
				// vowel compares equal to a short one.
				if (category != UnicodeCategory.NonSpacingMark
					&& category != UnicodeCategory.ModifierLetter)
				{
					sb.Append(c);
				}
			}

			return sb.ToString();
		}

		private static string NormalizeHankakuZenkaku(string text)
		{
			return text.Normalize(NormalizationForm.FormKD);
		}

		private static string ZenkakuHiraganaToZenkakuKatakana(string text)
		{
			// Shifts U+3041..U+3093 by 0x60 into katakana; e.g. 'あ' U+3042 becomes 'ア' U+30A2.
			return text.Aggregate(
				new StringBuilder(),
				(acc, c) => acc.Append(c >= '\u3041' && c <= '\u3093'
									   ? (char)(c - '\u3041' + '\u30A1')
									   : c))
				.ToString();
		}

		private static string LowerKatakataToUpperKatakana(string text)
		{
			return text.Aggregate(
				new StringBuilder(),
				(acc, c) => acc.Append(m_l2uMap.ContainsKey(c) ? m_l2uMap[c] : c))
				.ToString();
		}

		private static string RemoveJointChars(string text)
		{
			return text.Aggregate(
				new StringBuilder(),
				(acc, c) =>
				{
					if (!m_jointChars.Contains(c))
					{
						acc.Append(c);
					}
					return acc;
				})
				.ToString();
		}

		/// <summary>
		/// Single-row Levenshtein: distance[j] holds the previous row until overwritten, and corner
		/// carries the diagonal value. Example: "kitten" vs "sitting" gives 3.
		/// </summary>
		public static int LevenshteinDistance(this string a, string b)
		{
			var distance = new int[b.Length + 1];
			for (var i = 0; i < distance.Length; ++i)
			{
				distance[i] = i;
			}
			for (var i = 1; i <= a.Length; ++i)
			{
				distance[0] = i;
				int corner = i - 1;
				for (var j = 1; j <= b.Length; ++j)
				{
					var upper = distance[j];
					int cost = a.ElementAt(i - 1) == b.ElementAt(j - 1) ? corner : corner + 1;
					// Minimum of deletion (value above), insertion (value to the left) and
					// substitution or match (diagonal).
					var min = Math.Min(1 + Math.Min(distance[j], distance[j - 1]), cost);
					corner = upper;
					distance[j] = min;
				}
			}
			return distance[b.Length];
		}

		/// <summary>
		/// Unique string within scanList by appending postfix number to the source.
		/// </summary>
		/// <param name="source">
		/// The source which is checked uniquness.
		/// </param>
		/// <param name="scanList">
		/// The list of string to check specified source string is existing.
		/// </param>
		/// <param name="postfixNumberTemplate">
		/// The template of number format which contains "{0}" character.
		/// </param>
		/// <returns>
		/// If source string is not within scanList, the value of source string is just indicated.
		/// Otherwise a unique string by appeinding postfix number to the source within scanList.
		/// If postfixNumberTemplate is null or not specified, "{0}" is used.
		/// </returns>
		public static string ToUniqueIn(
			this string source,
			IEnumerable<string> scanList,
			string postfixNumberTemplate = "{0}")
		{
			// 1. for easy check, scanList is expected not null
			// 1. for easy check, scanList is expected not empty
			if (scanList == null || !scanList.Any())
			{
				return source;
			}

			// 2. if not expected format string specified, use default format "{0}"
			var numberTemplate =
				postfixNumberTemplate != null && postfixNumberTemplate.Contains("{0}")
					? postfixNumberTemplate
					: "{0}";

			// 3. copy source
			var result = string.Copy(source);

			// 4. start checking from 2
			var postfixNumber = 2;

			// 5. while source is contained scanList, make new string for check
			while (scanList.Contains(result))
			{
				// The suffix is always appended to the original source, not to the previous try;
				// e.g. "A" with "A" and "A2" taken gives "A3".
				result = source + string.Format(numberTemplate, postfixNumber++);
			}

			// 6. return checked value
			return result;
		}
	}
}
