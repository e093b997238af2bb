/*
 * Version-1 settings that keep an ordered list of community names and create an SnmpV1Requester,
 * which reads that list along with the inherited Timeout and Retries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    public class SnmpV1Parameters : SnmpParameters
    {
        internal IList<string> CommunityNames { get; private set; }

        public SnmpV1Parameters()
        {
            CommunityNames = new List<string>();
        }

        /// <summary>
        /// Any preferences object that is not an SnmpV1Preferences becomes an ArgumentException;
        /// null passes the cast, and the requester then makes its own empty preferences.
        /// </summary>
        public override SnmpRequester CreateRequester(SnmpPreferences i_prefs)
        {
            try
            {
                SnmpV1Preferences prefs = (SnmpV1Preferences)i_prefs;
                return new SnmpV1Requester(this, prefs);
            }
            catch (InvalidCastException)
            {
                throw new ArgumentException("SnmpV1Preferences is required.");
            }
        }

        /// <summary>
        /// Appends in the given order and keeps duplicates, so a duplicate is tried more than once
        /// per pass.
        /// </summary>
        public void AddCommunityNames(params string[] i_names)
        {
            foreach (string name in i_names)
                CommunityNames.Add(name);
        }

        /// <summary>
        /// Builds a new array on each call, so changing the array leaves the stored list untouched.
        /// </summary>
        public string[] Communities
        {
            get { return CommunityNames.ToArray(); }
        }
    }
}
