/*
 * Gets and sets one typed value stored under a name and a source Guid.
 */
namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    public interface ILastDataStore
    {
        LastData<T> GetLastData<T>(string name, System.Guid source) where T : class;
        void SetLastData<T>(string name, System.Guid source, T data) where T : class;
    }
}
