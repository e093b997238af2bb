namespace Selnevel.PelneNex.Protocol.Snmp.Common.Converter
{
    // The requesters import this namespace; none of its members are used by the parts here, so
    // it declares none.
}
