using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using static Selnevel.BRIDEMEX.MC.Manager.TableUtils.FilterSettings;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Device
{
    /// <summary>
    /// One implementation per device type, supplying alert-code filter options and titles.
    /// </summary>
    public interface IAlertCodeFilter
    {
        string DeviceType { get; }

        /// <summary>
        /// 获取警报及状态对应的过滤参数（如果存在的话）
        /// </summary>
        FilterParam[] GetFilterParams(string lang);

        /// <summary>
        /// 获取过滤器标题
        /// </summary>
        string GetTitle(string lang);

        /// <summary>
        /// 获取当前过滤器的唯一标识
        /// </summary>
        string GetKey();

        /// <summary>
        /// 获取过滤器类型
        /// </summary>
        FilterType GetFilterType();

        /// <summary>
        /// 获取指定的警报信息
        /// </summary>
        string GetAlertName(int alertCode, string lang);

        /// <summary>
        /// 按照特定的规则对状态值进行排序，确保查询到的结果与对应的过滤器的顺序一致
        /// </summary>
        int[] Sort(int[] codes);
    }
}
