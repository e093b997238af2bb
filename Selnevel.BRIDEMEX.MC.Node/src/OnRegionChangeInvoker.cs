using System;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;

// ReSharper disable CheckNamespace

namespace Selnevel.BRIDEMEX.MC.Node
{
    // Invoke all OnRegionChange in this assembly and the extensions assemblies.
    // This class must reside in the DP assembly.
    // DO NOT access this class from another assembly (e.g. the DB assembly).
    internal static class OnRegionChangeInvoker
    {
        /// <summary>
        /// Extension implementations are created by name on every notification, so no extension
        /// instance is shared between calls.
        /// </summary>
        private static InstanceFactory<IOnRegionChange> s_onRegionChanges = new InstanceFactory<IOnRegionChange>();

        /// <summary>
        /// The built-in handler reassigns devices to regions first; an exception there stops the
        /// extensions from being invoked.
        /// </summary>
        public static void OnRegionUpdate(Guid regionId)
        {
            new OnRegionChange().OnRegionUpdate(regionId);
            // load and invoke implementation from extensions  
            foreach (var name in s_onRegionChanges.Names)
            {
                s_onRegionChanges.Create(name).OnRegionUpdate(regionId);
            }
        }

        /// <summary>
        /// Same ordering as OnRegionUpdate: built-in reassignment, then each extension in the order
        /// of Names.
        /// </summary>
        public static void OnRegionAdd(Guid regionId)
        {
            new OnRegionChange().OnRegionAdd(regionId);
            // load and invoke implementation from extensions  
            foreach (var name in s_onRegionChanges.Names)
            {
                s_onRegionChanges.Create(name).OnRegionAdd(regionId);
            }
        }

        /// <summary>
        /// Reassignment after a delete lets devices of the removed region fall to other matching
        /// regions or none.
        /// </summary>
        public static void OnRegionDelete(Guid regionId)
        {
            new OnRegionChange().OnRegionDelete(regionId);
            // load and invoke implementation from extensions  
            foreach (var name in s_onRegionChanges.Names)
            {
                s_onRegionChanges.Create(name).OnRegionDelete(regionId);
            }
        }
    }

    internal class OnRegionChange
    {
        /// <summary>
        /// A fresh NodeProvider is opened and disposed for each event, so every reassignment runs
        /// against its own context.
        /// </summary>
        private void AssignDeviceToRegion()
        {
            using (var nodeProvider = new NodeProvider())
            {
                nodeProvider.AssignDeviceToRegion();
            }
        }

        /// <summary>
        /// The region id is ignored; any region change reassigns every device, because one region's
        /// addresses can alter matches for all devices.
        /// </summary>
        public void OnRegionAdd(Guid regionId)
        {
            AssignDeviceToRegion();
        }

        public void OnRegionDelete(Guid regionId)
        {
            AssignDeviceToRegion();
        }

        public void OnRegionUpdate(Guid regionId)
        {
            AssignDeviceToRegion();
        }
    }
}
