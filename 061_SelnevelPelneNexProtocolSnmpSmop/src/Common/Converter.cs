namespace Selnevel.PelneNex.Protocol.Snmp.Common.Converter
{
}
