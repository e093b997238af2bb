/*
 * Maps free-form names onto canonical names from a similarity map. A name is first looked up as
 * given, then in its Regulate form, then by edit distance. Each match is cached under the raw
 * name, so repeated calls skip the distance scan.
 */
using Selnevel.BRIDEMEX.MC.Commons.StringUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager
{
	public class NameUnifier
	{
		private const int MinimumLength = 5;

		private readonly IDictionary<string, string> map;
		private readonly IDictionary<string, string> cache;

		public NameUnifier(IDictionary<string, string> similarityMap)
		{
			map = similarityMap;
			// The cache starts as a copy of the map, so a raw name that equals a map key resolves
			// on the first lookup.
			cache = new Dictionary<string, string>(similarityMap);
		}

		public string GetUnifiedName(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				return name;
			}

			if (cache.ContainsKey(name))
			{
				return cache[name];
			}

			string regName = name.Regulate();

			if (map.ContainsKey(regName))
			{
				cache.Add(name, map[regName]);

				return cache[name];
			}

			int threshold = CalcThreshold(regName.Length);
			// Returns the first key within the threshold in the dictionary's enumeration order,
			// which is not necessarily the closest key.
			string key = map.Keys.FirstOrDefault(k => k.LevenshteinDistance(regName) <= threshold);

			if (key != null)
			{
				cache.Add(name, map[key]);

				return cache[name];
			}

			// A name with no match is returned unchanged and is not cached, so the scan runs again
			// on each later call.
			return name;
		}

		private static int CalcThreshold(int length)
		{
			// Names shorter than 5 need an exact match. Otherwise 3·log10(length) is truncated:
			// length 5 gives 2, 10 gives 3 and 100 gives 6.
			return MinimumLength > length ? 0 : (int)(3 * Math.Log10(length));
		}
	}
}
