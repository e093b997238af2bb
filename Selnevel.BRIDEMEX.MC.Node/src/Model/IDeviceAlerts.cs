/*
 * Contract for alerts that turn themselves into a UI model and a pop-up message, both returned as
 * untyped objects.
 */
namespace Selnevel.BRIDEMEX.MC.Node.Model
{
	public interface IDeviceAlerts
	{
		object ConvertToUIModel();
		object ConvertToPopUpMsg();
	}
}
