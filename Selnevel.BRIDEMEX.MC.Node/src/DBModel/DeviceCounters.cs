/*
 * Forty nullable counter columns shared by DeviceCounterEntity and DeviceDailyCounterEntity. Their
 * SetCounts and GetCounts find these properties by reflection, using the 'C' prefix, the
 * three-character name and the two digits as array index. New columns must keep that form to be
 * picked up. An index of 40 or more would fall outside the 40-slot arrays those methods build.
 */
namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	public class DeviceCounters
	{
		/// <summary>
		/// Null means no value for that counter, and GetCounts returns it as a null slot.
		/// </summary>
		public long? C00 { get; set; }
		public long? C01 { get; set; }
		public long? C02 { get; set; }
		public long? C03 { get; set; }
		public long? C04 { get; set; }
		public long? C05 { get; set; }
		public long? C06 { get; set; }
		public long? C07 { get; set; }
		public long? C08 { get; set; }
		public long? C09 { get; set; }
		public long? C10 { get; set; }
		public long? C11 { get; set; }
		public long? C12 { get; set; }
		public long? C13 { get; set; }
		public long? C14 { get; set; }
		public long? C15 { get; set; }
		public long? C16 { get; set; }
		public long? C17 { get; set; }
		public long? C18 { get; set; }
		public long? C19 { get; set; }
		public long? C20 { get; set; }
		public long? C21 { get; set; }
		public long? C22 { get; set; }
		public long? C23 { get; set; }
		public long? C24 { get; set; }
		public long? C25 { get; set; }
		public long? C26 { get; set; }
		public long? C27 { get; set; }
		public long? C28 { get; set; }
		public long? C29 { get; set; }
		public long? C30 { get; set; }
		public long? C31 { get; set; }
		public long? C32 { get; set; }
		public long? C33 { get; set; }
		public long? C34 { get; set; }
		public long? C35 { get; set; }
		public long? C36 { get; set; }
		public long? C37 { get; set; }
		public long? C38 { get; set; }
		public long? C39 { get; set; }
	}
}
