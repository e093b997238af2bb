/*
 * Gives the two unsigned fields of CpcaStructUlongUlong counter meanings: CounterId reads and
 * writes the inherited ULong1 and CounterValue reads and writes ULong2, so the class adds no
 * storage of its own.
 */
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.CounterReader
{
    public class CpcaStructIdUlong : CpcaStructUlongUlong
    {
        public uint CounterId
        {
            get
            {
                return ULong1;
            }
            set
            {
                ULong1 = value;
            }
        }

        public uint CounterValue
        {
            get
            {
                return ULong2;
            }
            set
            {
                ULong2 = value;
            }
        }
    }
}
