/*
 * Typed reply for echo, whose parameters are read as EchoReplyParam.
 */
using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    public class EchoReply : Reply<EchoReplyParam>
    {
    }
}
