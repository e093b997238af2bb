/*
 * Single-method contract for storage cleanup; Clean takes no arguments and returns nothing.
 */
namespace Selnevel.BRIDEMEX.MC.Node.Storage.Cleanup
{
	public interface IDataCleaner
	{
		void Clean();
	}
}
