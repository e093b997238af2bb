/*
 * Custom attribute, allowed only on fields, that attaches one settable message string.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.CdsService.Common
{
    [AttributeUsage(AttributeTargets.Field)]
    public class MessageAttribute : Attribute
    {
        public string Message { get; set; }

        public MessageAttribute(string i_message)
        {
            this.Message = i_message;
        }
    }
}
