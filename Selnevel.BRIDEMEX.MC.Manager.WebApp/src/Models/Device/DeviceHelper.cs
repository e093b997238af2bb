/*
 * Classifies NodeProvider id kinds. IsValidId accepts device ids and their containers, and rejects
 * any other kind.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Error;
using Selnevel.BRIDEMEX.MC.ManagerCore.Provider;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Scheduler.Model;
using Scheduler.Controllers;
using static Selnevel.BRIDEMEX.MC.Node.NodeProvider;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
    public static class DeviceHelper
    {

        /// <summary>
        /// IsValidId never reads InvalidIdTypes, so a kind listed in neither array still counts as
        /// invalid.
        /// </summary>
        public static readonly NodeProvider.TypeOfId[] InvalidIdTypes = new[] { NodeProvider.TypeOfId.Others, NodeProvider.TypeOfId.Null };
        public static readonly NodeProvider.TypeOfId[] ValidIdTypes = new[] { NodeProvider.TypeOfId.Device, NodeProvider.TypeOfId.Agent, NodeProvider.TypeOfId.DeviceGroup, NodeProvider.TypeOfId.Region, NodeProvider.TypeOfId.Empty };

        /// <summary>
        /// Ids of devices and of their containers (agent, device group, region; empty: all) count as valid.
        /// </summary>
        public static bool IsValidId(NodeProvider.TypeOfId idType)
        {
            // This is a linear search of the five valid kinds.
            return ValidIdTypes.Contains(idType);
        }


    }
}
