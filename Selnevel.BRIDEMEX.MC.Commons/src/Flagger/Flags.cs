namespace Selnevel.BRIDEMEX.MC.Commons.Flagger
{
	/// <summary>
	/// Content of a flags JSON file: flags on by name alone, and flags on for string or number
	/// arguments that meet the operator with one of the values.
	/// </summary>
	public class Flags
	{
		public NameFlag[] NameFlags { get; set; } = new NameFlag[0];

		public ValueFlag<string>[] StringFlags { get; set; } = new ValueFlag<string>[0];

		public ValueFlag<int>[] NumberFlags { get; set; } = new ValueFlag<int>[0];

		public class NameFlag
		{
			public string Name { get; set; }
		}

		public class ValueFlag<TValue> : NameFlag
		{
			public Operator Operator { get; set; }

			public TValue[] Values { get; set; } = new TValue[0];
		}
	}

	/// <summary>
	/// The process-wide flagger, read from App_Data\flags.json of the base folder.
	/// </summary>
	public static class Flagger
	{
		private static readonly IFlagger s_flagger = new JsonFlagger();

		public static bool IsEnabled(string name) => s_flagger.IsEnabled(name);

		public static bool IsEnabled(string name, string arg) => s_flagger.IsEnabled(name, arg);

		public static bool IsEnabled(string name, int arg) => s_flagger.IsEnabled(name, arg);
	}
}
