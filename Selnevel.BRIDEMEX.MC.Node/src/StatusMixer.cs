/*
 * Base for pluggable status mixers: Mix builds the new DeviceStatus from raw JSON and the previous
 * status, and Update is an optional hook run after saving.
 */
using System;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Node
{
    public abstract class StatusMixer
    {
        public static readonly string StatusMixerPostfix = "StatusMixer";

        public abstract DeviceStatus Mix(System.Guid deviceId, string newStatusJson, DateTime receivedDate, DeviceStatus prevStatus);

        public virtual void Update(System.Guid deviceId, DeviceStatus newStatus, DeviceStatus prevStatus) { }
    }
}
