/*
 * Pairs a new device counter reading with the previously stored one, which may be null, for
 * observers and reducers to compare.
 */
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Node
{
    public class CounterUpdate
    {
        public DeviceCounter NewCounter { get; set; }
        public DeviceCounter PrevCounter { get; set; }

        public CounterUpdate(DeviceCounter newCounter, DeviceCounter prevCounter)
        {
            NewCounter = newCounter;
            PrevCounter = prevCounter;
        }
    }
}
