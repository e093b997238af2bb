/*
 * Converts between the database entity classes and the in-memory model classes for devices, device
 * groups, statuses, credentials, resources, agents, audits, counters, yields, status lines, daily
 * status summaries and regions. Each ToEntity method that takes a DbAccessor first loads the
 * existing row by its key and overwrites its fields, building a new entity only when none is
 * found; devices and groups also check that their type is not being changed. The EntityTo methods
 * always build a fresh model, and most converters return null for null input. Device credentials
 * and agent keys pass through LocalConfigProvider encryption keyed by an ID string. Address lists,
 * FQDN lists, versions, diagnosis flags, group filters and geolocations are flattened into
 * delimited strings or JSON for storage, and each writer has a matching reader that must stay in
 * step with it.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using NLog;
using static Selnevel.BRIDEMEX.MC.DTO.MA.AgentDTO;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;

namespace Selnevel.BRIDEMEX.MC.Node
{
    /// <summary>
    /// Holds no state besides the logger and separator arrays declared at the bottom, so its
    /// methods can be called in any order and from any caller without setup.
    /// </summary>
    public static class ModelConverter
    {
        #region entity <-> model conversions

        /// <summary>
        /// Marker written to the agent Timezone column when an agent has no timezone; GetTimezoneOf
        /// turns it back into null instead of looking it up as a system timezone id.
        /// </summary>
        private const string NoTimezone = "--";
        /// <summary>
        /// Fills an existing model from an entity, column by column, but never touches DeviceId, so
        /// the target must already carry the right id (the overload at 158 passes it to the
        /// constructor). Unlike the agent conversion, bad stored values are not tolerated here: an
        /// unparsable IPv6 or MAC string throws from Parse, and a null or unknown Timezone id
        /// throws from FindSystemTimeZoneById.
        /// </summary>
        public static void EntityToDeviceBase(DeviceBaseEntity i_from, DeviceBase i_to)
        {
            // NOTE: This function does not convert
            // - AlertsClass & AlertsEntities
            // - XXXResources
            // - Region

            i_to.State = (DeviceBase.DeviceState)i_from.State;
            i_to.DeviceType = i_from.DeviceType;  // NOTE: DeviceType is treated as immutable
            i_to.Hint = i_from.Hint;
            // Reads the JSON written at 76 with the same GeoCoordinateConverter; an empty or null
            // column yields no location.
            i_to.GeoLocation = !string.IsNullOrEmpty(i_from.GeoLocation)
                ? JsonConvert.DeserializeObject<GeoCoordinate>(i_from.GeoLocation, new GeoCoordinateConverter())
                : null;
            // A stored 0 means no address and becomes null; any other value goes through
            // LongToIPv4Address, the inverse of IPv4AddressToLong used at 81 to 83.
            i_to.IPv4Address = i_from.IPv4Address == 0 ? null : NetUtils.LongToIPv4Address(i_from.IPv4Address);
            i_to.SubnetMask = i_from.SubnetMask == 0 ? null : NetUtils.LongToIPv4Address(i_from.SubnetMask);
            i_to.GatewayAddress = i_from.GatewayAddress == 0 ? null : NetUtils.LongToIPv4Address(i_from.GatewayAddress);
            // Blank or whitespace-only text counts as no address; other text must parse, the value
            // written at 84 being IPAddress.ToString output.
            i_to.IPv6Address = string.IsNullOrWhiteSpace(i_from.IPv6Address) ? null : IPAddress.Parse(i_from.IPv6Address);
            i_to.Hostname = i_from.Hostname;
            i_to.Location = i_from.Location;
            i_to.Manufacturer = i_from.Manufacturer;
            i_to.DeviceName = i_from.DeviceName;
            i_to.Note = i_from.Note;
            i_to.Organization = i_from.Organization;
            i_to.PhysicalAddress = string.IsNullOrWhiteSpace(i_from.PhysicalAddress) ? null : PhysicalAddress.Parse(i_from.PhysicalAddress);
            i_to.ProductName = i_from.ProductName;
            i_to.SerialNumber = i_from.SerialNumber;
            i_to.CreationDate = i_from.CreationDate;
            // The stored id is the one written from TimeZoneInfo.Id at 97, so it must name a
            // timezone present on this machine.
            i_to.Timezone = TimeZoneInfo.FindSystemTimeZoneById(i_from.Timezone);

            i_to.Link = i_from.Link;
            i_to.LocalIndex = i_from.LocalIndex;

            // resident on another agent?
            i_to.AgentId = i_from.AgentId;

            // resident on another region?
            i_to.RegionId = i_from.RegionId;
            i_to.ReceivedDate = i_from.ReceivedDate;

            // Resource Summary
            i_to.Status = (DevStatus)i_from.Status;
            // Integer columns are cast straight to enums with no range check, so a number outside
            // the defined members comes through as an undefined enum value instead of failing.
            i_to.Severity = (DeviceStatusDTO.SeverityLevel)i_from.Severity;
            i_to.Training = (DeviceStatusDTO.TrainingLevel)i_from.Training;
        }

        /// <summary>
        /// Writes every mapped column except DeviceId and DeviceType; DeviceType is set only when
        /// the entity is created at 175 and guarded at 180. The model Timezone must be non-null
        /// because its Id is read unconditionally.
        /// </summary>
        public static void DeviceBaseToEntity(DeviceBase i_from, DeviceBaseEntity i_to)
        {
            i_to.State = (int)i_from.State;
            i_to.Hint = i_from.Hint;
            // GeoLocation keeps the full coordinate as JSON, while Latitude and Longitude below
            // hold plain numbers beside it.
            i_to.GeoLocation = i_from.GeoLocation != null
                ? JsonConvert.SerializeObject(i_from.GeoLocation, new GeoCoordinateConverter())
                : null;
            // With no location, Latitude gets 101.0 and Longitude 0.0 instead of nulls, while the
            // GeoLocation column stays null; 101.0 lies outside the -90 to 90 range GeoCoordinate
            // accepts for latitude.
            i_to.Latitude = i_from.GeoLocation?.Latitude ?? 101.0;
            i_to.Longitude = i_from.GeoLocation?.Longitude ?? 0.0;
            i_to.IPv4Address = NetUtils.IPv4AddressToLong(i_from.IPv4Address);
            i_to.SubnetMask = NetUtils.IPv4AddressToLong(i_from.SubnetMask);
            i_to.GatewayAddress = NetUtils.IPv4AddressToLong(i_from.GatewayAddress);
            // A null IPv6 address is stored as null, which the reader at 43 turns back into null.
            i_to.IPv6Address = i_from.IPv6Address?.ToString();
            i_to.Hostname = i_from.Hostname;
            i_to.Location = i_from.Location;
            i_to.Manufacturer = i_from.Manufacturer;
            i_to.DeviceName = i_from.DeviceName;
            i_to.Note = i_from.Note;
            i_to.Organization = i_from.Organization;
            // A null PhysicalAddress is stored as null. PhysicalAddress.ToString writes plain hex
            // digits without separators, which PhysicalAddress.Parse reads back.
            i_to.PhysicalAddress = i_from.PhysicalAddress?.ToString();
            i_to.ProductName = i_from.ProductName;
            i_to.SerialNumber = i_from.SerialNumber;
            i_to.CreationDate = i_from.CreationDate;
            i_to.Timezone = i_from.Timezone.Id;
            i_to.Link = i_from.Link;
            i_to.LocalIndex = i_from.LocalIndex;

            // resident on another agent?
            i_to.AgentId = i_from.AgentId;

            // resident on another region?
            i_to.RegionId = i_from.RegionId;
            i_to.ReceivedDate = i_from.ReceivedDate;

            // Resource Summary
            i_to.Status = (int)i_from.Status;
            // Enums are stored as their integer values, so renumbering a member of DevStatus,
            // SeverityLevel or TrainingLevel changes the meaning of rows already stored.
            i_to.Severity = (int)i_from.Severity;
            i_to.Training = (int)i_from.Training;
        }

        /// <summary>
        /// Copies one entity onto another column by column, including DeviceType and the raw
        /// GeoLocation, Latitude and Longitude values, but never DeviceId, so the target keeps its
        /// own identity.
        /// </summary>
        public static void EntityToEntity(DeviceBaseEntity i_from, DeviceBaseEntity i_to, bool i_copyStatus = true)
        {
            i_to.State = i_from.State;
            i_to.DeviceType = i_from.DeviceType;
            i_to.GeoLocation = i_from.GeoLocation;
            i_to.Latitude = i_from.Latitude;
            i_to.Longitude = i_from.Longitude;
            i_to.Hint = i_from.Hint;
            i_to.IPv4Address = i_from.IPv4Address;
            i_to.SubnetMask = i_from.SubnetMask;
            i_to.GatewayAddress = i_from.GatewayAddress;
            i_to.IPv6Address = i_from.IPv6Address;
            i_to.Hostname = i_from.Hostname;
            i_to.Location = i_from.Location;
            i_to.Manufacturer = i_from.Manufacturer;
            i_to.DeviceName = i_from.DeviceName;
            i_to.Note = i_from.Note;
            i_to.Organization = i_from.Organization;
            i_to.PhysicalAddress = i_from.PhysicalAddress;
            i_to.ProductName = i_from.ProductName;
            i_to.SerialNumber = i_from.SerialNumber;
            i_to.CreationDate = i_from.CreationDate;
            i_to.Timezone = i_from.Timezone;

            i_to.Link = i_from.Link;
            i_to.LocalIndex = i_from.LocalIndex;

            // resident on another agent?
            i_to.AgentId = i_from.AgentId;

            // resident on another region?
            i_to.RegionId = i_from.RegionId;

            // With i_copyStatus false the target keeps its own ReceivedDate, Status, Severity and
            // Training, and only the descriptive and network fields above are taken from the
            // source.
            if (i_copyStatus)
            {
                i_to.ReceivedDate = i_from.ReceivedDate;

                // Resource Summary
                i_to.Status = i_from.Status;
                i_to.Severity = i_from.Severity;
                i_to.Training = i_from.Training;
            }
        }

        /// <summary>
        /// DeviceId goes through the constructor because the copying overload it calls next never
        /// sets it.
        /// </summary>
        public static DeviceBase EntityToDeviceBase(DeviceBaseEntity i_entity)
        {
            if (null == i_entity)
            {
                return null;
            }
            var d = new DeviceBase(i_entity.DeviceId);
            EntityToDeviceBase(i_entity, d);
            return d;
        }

        /// <summary>
        /// Returns the stored entity for the device updated in place, or a new one when the
        /// database has no row for this DeviceId.
        /// </summary>
        internal static DeviceBaseEntity DeviceBaseToEntity(DeviceBase i_device, DbAccessor i_db)
        {
            if (null == i_device)
            {
                return null;
            }
            // A new entity takes DeviceType from the model, so the type check below always passes
            // for a device that is not yet stored.
            var entity = i_db.GetDevice(i_device.DeviceId) ?? new DeviceBaseEntity
                {
                    DeviceId = i_device.DeviceId,
                    DeviceType = i_device.DeviceType
                };
            // The check runs before any field is copied, so a device whose type differs from its
            // stored row throws InvalidOperationException and the loaded entity is left as it was.
            if (entity.DeviceType != i_device.DeviceType)
            {
                throw new InvalidOperationException("cannot change original device type.");
            }
            DeviceBaseToEntity(i_device, entity);
            return entity;
        }

        /// <summary>
        /// Picks the concrete group class from the stored type, then fills the fields the two kinds
        /// share.
        /// </summary>
        internal static DeviceGroupBase EntityToDeviceGroupBase(DeviceGroupEntity i_entity)
        {
            if (null == i_entity)
            {
                return null;
            }

            DeviceGroupBase group;
            switch (i_entity.Type)
            {
                case DeviceGroupEntity.GroupType.Static:
                    group = new StaticDeviceGroup(i_entity.GroupId);
                    break;

                case DeviceGroupEntity.GroupType.Dynamic:
                    // Only dynamic groups carry filters; FilterJson is read as a JSON list of
                    // Filter objects, the form written at 246.
                    group = new DynamicDeviceGroup(i_entity.GroupId)
                    {
                        Filters = JsonConvert.DeserializeObject<List<Filter>>(i_entity.FilterJson)
                    };
                    break;

                default:
                    // Any stored type other than Static or Dynamic throws instead of yielding a
                    // group.
                    throw new ArgumentException("invalid group type specified: " + i_entity.Type.ToString());
            }

            group.Name = i_entity.Name;
            group.Comment = i_entity.Comment;
            group.AnyRegion = i_entity.AnyRegion;
            group.LastModified = i_entity.LastModified;
            // The cast maps the entity enum to the model enum by number, so both enums need the
            // same numeric values for Static and Dynamic.
            group.Type = (DeviceGroupBase.DeviceGroupType)i_entity.Type;
            return group;
        }

        /// <summary>
        /// Returns null both for null input and for a stored group whose type differs, so callers
        /// cannot treat a null result as meaning the input was null.
        /// </summary>
        internal static DeviceGroupEntity DeviceGroupBaseToEntity(DeviceGroupBase i_group, DbAccessor i_db)
        {
            if (null == i_group)
            {
                return null;
            }
            // The kind is decided by the runtime class alone: anything that is not a
            // StaticDeviceGroup is stored as Dynamic.
            var type = i_group is StaticDeviceGroup
                ? DeviceGroupEntity.GroupType.Static
                : DeviceGroupEntity.GroupType.Dynamic;
            var entity = i_db.GetDeviceGroup(i_group.GroupId) ?? new DeviceGroupEntity
            {
                GroupId = i_group.GroupId,
                Type = type
            };
            // Unlike the device conversion, a type change is logged as a warning and reported by
            // returning null rather than by an exception.
            if (type != entity.Type)
            {
                s_logger.Warn("cannot change group type of existing device group.");
                return null;
            }
            entity.Name = i_group.Name;
            entity.Comment = i_group.Comment;
            entity.AnyRegion = i_group.AnyRegion;
            // A model without LastModified gets the current UTC time at conversion.
            entity.LastModified = i_group.LastModified ?? DateTime.UtcNow;
            // FilterJson is written only for dynamic groups; a static group's entity keeps
            // whatever FilterJson it already had.
            if (i_group is DynamicDeviceGroup)
            {
                entity.FilterJson =
                    JsonConvert.SerializeObject((i_group as DynamicDeviceGroup).Filters);
            }
            return entity;
        }

        /// <summary>
        /// Builds a status model from one stored status row, casting the integer columns back to
        /// their enums.
        /// </summary>
        internal static DeviceStatus EntityToDeviceStatus(DeviceStatusEntity i_entity)
        {
            if (null == i_entity)
            {
                return null;
            }
            return new DeviceStatus
            {
                StatusId = i_entity.StatusId,
                DeviceId = i_entity.DeviceId,
                ReceivedDate = i_entity.ReceivedDate,
                SameAsPrev = i_entity.SameAsPrev,
                IsLast = i_entity.IsLast,
                Status = (DevStatus)i_entity.Status,
                Severity = (DeviceStatusDTO.SeverityLevel)i_entity.Severity,
                Training = (DeviceStatusDTO.TrainingLevel)i_entity.Training,
                AlertsClass = i_entity.AlertsClass,
                DeviceAlerts = i_entity.Alerts
            };
        }

        /// <summary>
        /// Looks the row up by StatusId; both branches write the same columns, and only the
        /// new-entity branch also sets StatusId.
        /// </summary>
        internal static DeviceStatusEntity DeviceStatusToEntity(DeviceStatus i_status, DbAccessor i_db)
        {
            if (null == i_status)
            {
                return null;
            }
            var entity = i_db.GetStatus(i_status.StatusId);
            if (null != entity)
            {
                entity.DeviceId = i_status.DeviceId;
                entity.ReceivedDate = i_status.ReceivedDate;
                entity.SameAsPrev = i_status.SameAsPrev;
                entity.IsLast = i_status.IsLast;
                entity.Status = (int)i_status.Status;
                entity.Severity = (int)i_status.Severity;
                entity.Training = (int)i_status.Training;
                entity.AlertsClass = i_status.AlertsClass;
                entity.Alerts = i_status.DeviceAlerts;
            }
            else
            {
                entity = new DeviceStatusEntity
                {
                    StatusId = i_status.StatusId,
                    DeviceId = i_status.DeviceId,
                    ReceivedDate = i_status.ReceivedDate,
                    SameAsPrev = i_status.SameAsPrev,
                    IsLast = i_status.IsLast,
                    Status = (int)i_status.Status,
                    Severity = (int)i_status.Severity,
                    Training = (int)i_status.Training,
                    AlertsClass = i_status.AlertsClass,
                    Alerts = i_status.DeviceAlerts
                };
            }
            return entity;
        }

        /// <summary>
        /// The encryption key string is the Guid's default text followed by the protocol name, so
        /// the same data encrypted for another device or protocol yields different bytes.
        /// </summary>
        internal static byte[] Enc(Guid deviceId, string protocol, string data)
            => LocalConfigProvider.EncStr(deviceId.ToString() + protocol, data);

        /// <summary>
        /// Uses Guid.Empty as the device part, so data stored this way is bound to the protocol
        /// alone and shares one key per protocol across all devices.
        /// </summary>
        internal static byte[] Enc(string protocol, string data)
            => Enc(Guid.Empty, protocol, data);

        /// <summary>
        /// Must be called with the same deviceId and protocol that were given to Enc, or decryption
        /// runs with a different key string.
        /// </summary>
        internal static string Dec(Guid deviceId, string protocol, byte[] data)
            => LocalConfigProvider.DecStr(deviceId.ToString() + protocol, data);

        internal static string Dec(string protocol, byte[] data)
            => Dec(Guid.Empty, protocol, data);

        /// <summary>
        /// DeviceId and Protocol are set first because the decryption at 335 builds its key from
        /// them; Privilege plays no part in the key.
        /// </summary>
        internal static DeviceAuthInfo EntityToDeviceCrecential(DeviceCredentialEntity i_entity)
        {
            if (null == i_entity)
            {
                return null;
            }
            var credential = new DeviceAuthInfo
            {
                DeviceId = i_entity.DeviceId,
                Protocol = i_entity.Protocol,
                Privilege = i_entity.Privilege,
            };
            credential.AuthData = Dec(credential.DeviceId, credential.Protocol, i_entity.Credential);
            return credential;
        }

        /// <summary>
        /// Looks up the stored credential by DeviceId, Protocol and Privilege, so each combination
        /// of the three is one row.
        /// </summary>
        internal static DeviceCredentialEntity DeviceCredentialToEntity(DeviceAuthInfo i_credential, DbAccessor i_db)
        {
            if (null == i_credential)
            {
                return null;
            }
            var entity = i_db.GetCredential(i_credential.DeviceId, i_credential.Protocol, i_credential.Privilege) ?? new DeviceCredentialEntity
            {
                DeviceId = i_credential.DeviceId,
                Protocol = i_credential.Protocol,
                Privilege = i_credential.Privilege
            };
            // Encrypts with the entity's DeviceId and Protocol, which always equal the model's
            // because they are the lookup key or were just copied into the new entity.
            entity.Credential = Enc(entity.DeviceId, entity.Protocol, i_credential.AuthData);
            return entity;
        }

        /// <summary>
        /// Decrypts the shared secret with the device-independent key and converts each linked
        /// agent through EntityToAgent.
        /// </summary>
        internal static DeviceDefaultAuthInfo EntityToDeviceDefaultCredential(DeviceDefaultCredentialsEntity i_entity)
        {
            if (null == i_entity)
            {
                return null;
            }
            // A null Agents collection on the entity becomes an empty array, so the model's Agents
            // is never null.
            var dc = new DeviceDefaultAuthInfo
            {
                CredentialId = i_entity.CredentialId,
                Protocol = i_entity.Protocol,
                Privilege = i_entity.Privilege,
                AuthData = Dec(i_entity.Protocol, i_entity.Credentials),
                AnyAgent = i_entity.AnyAgent,
                Description = i_entity.Description,
                Agents = i_entity.Agents?.Select(e => EntityToAgent(e)).ToArray() ?? Array.Empty<Agent>()
            };
            return dc;
        }

        /// <summary>
        /// Looked up by CredentialId alone, so Protocol and Privilege can change on an existing
        /// row.
        /// </summary>
        internal static DeviceDefaultCredentialsEntity DeviceDefaultCredentialToEntity(DeviceDefaultAuthInfo i_model, DbAccessor i_db)
        {
            if (null == i_model)
            {
                return null;
            }
            var entity = i_db.GetDefaultCredential(i_model.CredentialId) ?? new DeviceDefaultCredentialsEntity
            {
                CredentialId = i_model.CredentialId,
            };
            entity.Protocol = i_model.Protocol;
            entity.Privilege = i_model.Privilege;
            // Re-encrypts on every save with the model's current protocol, so a changed protocol
            // also changes the key the stored bytes need at 365.
            entity.Credentials = Enc(i_model.Protocol, i_model.AuthData);
            entity.AnyAgent = i_model.AnyAgent;
            entity.Description = i_model.Description;
            // Each linked agent goes through AgentToEntity, which loads that agent's own row; a
            // null agent list becomes an empty list, leaving the credential with no agents.
            entity.Agents = i_model.Agents?.Select(m => AgentToEntity(m, i_db)).ToList() ?? new List<AgentEntity>();
            return entity;
        }

        /// <summary>
        /// Always builds a new entity without a database lookup, and leaves the Device navigation
        /// unset; the generic Num, Str and Text slots are copied unchanged.
        /// </summary>
        internal static DeviceResourceEntity DeviceResourceToEntity(DeviceResource i_resource)
        {
            if (null == i_resource)
            {
                return null;
            }

            return new DeviceResourceEntity
            {
                DeviceId = i_resource.DeviceId,
                ResourceId = i_resource.ResourceId,
                ResType = i_resource.ResType,
                Num0 = i_resource.Num0,
                Num1 = i_resource.Num1,
                Num2 = i_resource.Num2,
                Num3 = i_resource.Num3,
                Num4 = i_resource.Num4,
                Num5 = i_resource.Num5,
                Num6 = i_resource.Num6,
                Num7 = i_resource.Num7,
                Num8 = i_resource.Num8,
                Num9 = i_resource.Num9,
                Str0 = i_resource.Str0,
                Str1 = i_resource.Str1,
                Str2 = i_resource.Str2,
                Str3 = i_resource.Str3,
                Str4 = i_resource.Str4,
                Str5 = i_resource.Str5,
                Str6 = i_resource.Str6,
                Str7 = i_resource.Str7,
                Str8 = i_resource.Str8,
                Str9 = i_resource.Str9,
                Text0 = i_resource.Text0,
                Text1 = i_resource.Text1,
                Text2 = i_resource.Text2,
                Text3 = i_resource.Text3,
                Text4 = i_resource.Text4
            };
        }

        /// <summary>
        /// Rebuilds a typed resource only when the stored ResType matches T; the generic slots are
        /// copied as they are and their meaning belongs to T.
        /// </summary>
        internal static T EntityToDeviceResource<T>(DeviceResourceEntity i_entity, bool i_withDevice = false)
            where T : DeviceResource, new()
        {
            // ResType is compared with typeof(T).Name, the simple class name without namespace: a
            // row stored with ResType "Fan" read as T named "Disk" returns null, not an exception.
            if (null == i_entity || (i_entity.ResType != typeof(T).Name))
            {
                return null;
            }
            var r = new T();
            r.DeviceId = i_entity.DeviceId;
            // The owning device is converted only on request, and i_entity.Device must then be
            // loaded; otherwise Device is left null.
            r.Device = i_withDevice ? EntityToDeviceBase(i_entity.Device) : null;
            r.ResourceId = i_entity.ResourceId;
            r.Num0 = i_entity.Num0;
            r.Num1 = i_entity.Num1;
            r.Num2 = i_entity.Num2;
            r.Num3 = i_entity.Num3;
            r.Num4 = i_entity.Num4;
            r.Num5 = i_entity.Num5;
            r.Num6 = i_entity.Num6;
            r.Num7 = i_entity.Num7;
            r.Num8 = i_entity.Num8;
            r.Num9 = i_entity.Num9;
            r.Str0 = i_entity.Str0;
            r.Str1 = i_entity.Str1;
            r.Str2 = i_entity.Str2;
            r.Str3 = i_entity.Str3;
            r.Str4 = i_entity.Str4;
            r.Str5 = i_entity.Str5;
            r.Str6 = i_entity.Str6;
            r.Str7 = i_entity.Str7;
            r.Str8 = i_entity.Str8;
            r.Str9 = i_entity.Str9;
            r.Text0 = i_entity.Text0;
            r.Text1 = i_entity.Text1;
            r.Text2 = i_entity.Text2;
            r.Text3 = i_entity.Text3;
            r.Text4 = i_entity.Text4;
            return r;
        }

        /// <summary>
        /// Rebuilds an agent, decrypting its keys and parsing the flattened address, FQDN, version
        /// and diagnosis columns written by AgentToEntity.
        /// </summary>
        internal static Agent EntityToAgent(AgentEntity i_entity)
        {
            if (null == i_entity)
            {
                return null;
            }
            // An empty IPAddress column, which AgentToEntity writes for a null address, becomes
            // null.
            var agent = new Agent
            {
                AgentId = i_entity.AgentId,
                Name = i_entity.Name,
                State = (AgentState)i_entity.State,
                Status = (AgentStatus)i_entity.Status,
                IPAddress = string.IsNullOrEmpty(i_entity.IPAddress) ? null : IPAddress.Parse(i_entity.IPAddress),
                HttpsPort = i_entity.HttpsPort,
                HttpPort = i_entity.HttpPort,
                CreationDate = i_entity.CreationDate
            };
            // Both keys are decrypted with the agent id text as the key string, the same string
            // AgentToEntity uses when encrypting.
            agent.K = LocalConfigProvider.Dec(agent.AgentId.ToString(), i_entity.K);
            agent.NewK = LocalConfigProvider.Dec(agent.AgentId.ToString(), i_entity.NewK);
            // A decrypted NewK of length zero is treated as no new key; a null NewK stays null
            // because the null-conditional makes the comparison false.
            if (0 == agent.NewK?.Length)
            {
                agent.NewK = null;
            }
            // Unlike device conversion, a missing or invalid timezone here yields null instead of
            // throwing.
            agent.Timezone = GetTimezoneOf(i_entity.Timezone);
            // Item1 carries the single addresses and Item2 the ranges, as split by the string
            // reader at 582.
            var addresses = ConvertAgentIpV4Addresses(i_entity.IPv4Addresses);
            agent.IPv4Addresses = addresses.Item1;
            agent.IPv4AddressRanges = addresses.Item2;
            agent.FQDNs = ConvertAgentFqdns(i_entity.FQDNs);
            // A blank Versions or Diagnosis column becomes an empty dictionary, so the model never
            // holds null for either after loading.
            agent.Versions = string.IsNullOrWhiteSpace(i_entity.Versions) ? new Dictionary<string, string>() :
                JsonConvert.DeserializeObject<IDictionary<string, string>>(i_entity.Versions);
            agent.Diagnosis = string.IsNullOrWhiteSpace(i_entity.Diagnosis) ? new Dictionary<string, bool>() :
                JsonConvert.DeserializeObject<IDictionary<string, bool>>(i_entity.Diagnosis);
            agent.LastModified = i_entity.LastModified;
            return agent;
        }

        /// <summary>
        /// Returns null for an empty id, for the NoTimezone marker, or for an id this machine
        /// cannot resolve.
        /// </summary>
        static private TimeZoneInfo GetTimezoneOf(string id)
        {
            if (!string.IsNullOrEmpty(id) && id != NoTimezone)
            {
                // Only InvalidTimeZoneException and TimeZoneNotFoundException are caught and
                // logged; any other exception still propagates.
                try { return TimeZoneInfo.FindSystemTimeZoneById(id); }
                catch (Exception ex) when (ex is InvalidTimeZoneException || ex is TimeZoneNotFoundException)
                {
                    s_logger.Warn("invalid timezone id is stored in agent table: {0}", id);
                }
            }
            return null;
        }

        /// <summary>
        /// Updates the stored agent or creates one keyed by AgentId, turning nulls into the stored
        /// defaults that EntityToAgent reads back.
        /// </summary>
        internal static AgentEntity AgentToEntity(Agent i_agent, DbAccessor i_db)
        {
            if (null == i_agent)
            {
                return null;
            }
            var agent = i_db.GetAgent(i_agent.AgentId) ?? new AgentEntity
            {
                AgentId = i_agent.AgentId
            };
            // A null name is stored as an empty string and is not turned back into null when read.
            agent.Name = i_agent.Name ?? String.Empty;
            agent.State = (int)i_agent.State;
            agent.Status = (int)i_agent.Status;
            // A null address is stored as an empty string, which EntityToAgent turns back into
            // null.
            agent.IPAddress = i_agent.IPAddress?.ToString() ?? String.Empty;
            agent.HttpsPort = i_agent.HttpsPort;
            agent.HttpPort = i_agent.HttpPort;
            agent.CreationDate = i_agent.CreationDate;
            // Encrypted with the agent id text as key string, mirroring the decryption at 489 and
            // 490.
            agent.K = LocalConfigProvider.Enc(agent.AgentId.ToString(), i_agent.K);
            agent.NewK = LocalConfigProvider.Enc(agent.AgentId.ToString(), i_agent.NewK);
            // A null timezone is stored as the NoTimezone marker, which GetTimezoneOf maps back to
            // null.
            agent.Timezone = i_agent.Timezone?.Id ?? NoTimezone;
            agent.IPv4Addresses = ConvertAgentIpV4Addresses(i_agent.IPv4Addresses, i_agent.IPv4AddressRanges);
            agent.FQDNs = ConvertAgentFqdns(i_agent.FQDNs);
            // Null dictionaries are stored as null, and EntityToAgent reads them back as empty
            // dictionaries, so a null does not survive the round trip.
            agent.Versions = i_agent.Versions == null ? null : JsonConvert.SerializeObject(i_agent.Versions);
            agent.Diagnosis = i_agent.Diagnosis == null ? null : JsonConvert.SerializeObject(i_agent.Diagnosis);
            // A model without LastModified gets the current UTC time.
            agent.LastModified = i_agent.LastModified ?? DateTime.UtcNow;
            return agent;
        }

        /// <summary>
        /// Joins the names with commas; a null collection is stored as null and an empty one as an
        /// empty string, and both read back as an empty list.
        /// </summary>
        internal static string ConvertAgentFqdns(ICollection<string> i_fqdns)
            => null == i_fqdns ? null : string.Join(",", i_fqdns);

        /// <summary>
        /// Splits on every comma, so a name containing a comma comes back as two entries;
        /// "host1,host2" gives two names.
        /// </summary>
        internal static ICollection<string> ConvertAgentFqdns(string i_fqdns)
            => string.IsNullOrWhiteSpace(i_fqdns) ? new List<string>() : i_fqdns.Split(',').ToList();

        /// <summary>
        /// Writes single addresses and ranges into one comma-separated string, each element in the
        /// form the string overload at 582 looks for.
        /// </summary>
        internal static string ConvertAgentIpV4Addresses(ICollection<long> i_addrs, ICollection<AddressRange> i_ranges)
        {
            var addrs = new List<string>();
            if (null != i_addrs)
            {
                foreach (var addr in i_addrs)
                {
                    addrs.Add(addr.ToString());
                }
            }
            if (null != i_ranges)
            {
                foreach (var range in i_ranges)
                {
                    // The sign of To picks the form: zero or positive is an explicit From-To
                    // range, negative is a prefix length stored as its negation.
                    if (0 <= range.To)
                    {
                        addrs.Add(range.From.ToString() + '-' + range.To.ToString());
                    }
                    else
                    {
                        // A range with To of -24 is written as its From value, a slash and 24,
                        // which the reader at 603 turns back into To = -24.
                        addrs.Add(range.From.ToString() + '/' + (-range.To).ToString());
                    }
                }
            }
            // Null or empty inputs produce an empty string, which the reader turns into two empty
            // lists.
            return string.Join(",", addrs);
        }

        /// <summary>
        /// Parses the stored string back into single addresses and ranges, each token read with
        /// IPAddress.Parse and converted with IPv4AddressToLong; a malformed token throws.
        /// </summary>
        internal static Tuple<ICollection<long>, ICollection<AddressRange>> ConvertAgentIpV4Addresses(string i_addrs)
        {
            var addrs = new List<long>();
            var ranges = new List<AddressRange>();
            if (!string.IsNullOrEmpty(i_addrs))
            {
                i_addrs.Split(AddressSeparator).ToList().ForEach(
                    s =>
                    {
                        // A hyphen is tested before a slash, so a token containing both is read as
                        // an explicit range.
                        if (s.Contains("-"))
                        {
                            var tokens = s.Split(RangeSeparator);
                            ranges.Add(new AddressRange
                            {
                                From = NetUtils.IPv4AddressToLong(IPAddress.Parse(tokens[0])),
                                To = NetUtils.IPv4AddressToLong(IPAddress.Parse(tokens[1]))
                            });
                        }
                        else if (s.Contains('/'))
                        {
                            var tokens = s.Split(CidrSeparator);
                            // The prefix length after the slash is negated into To, the encoding
                            // that the writer at 569 recognises by its sign.
                            ranges.Add(new AddressRange
                            {
                                From = NetUtils.IPv4AddressToLong(IPAddress.Parse(tokens[0])),
                                To = -long.Parse(tokens[1])
                            });
                        }
                        else
                        {
                            // A token with neither separator is a single address.
                            addrs.Add(NetUtils.IPv4AddressToLong(IPAddress.Parse(s)));
                        }
                    });
            }
            // The lists are returned as ICollection so the caller can assign them straight to the
            // model's address properties.
            return Tuple.Create((ICollection<long>)addrs, (ICollection<AddressRange>)ranges);
        }

        /// <summary>
        /// Copies an audit row into a new model field by field.
        /// </summary>
        internal static Audit EntityToAudit(AuditEntity i_entity)
        {
            if (null == i_entity)
            {
                return null;
            }
            return new Audit
            {
                Id = i_entity.Id,
                UserId = i_entity.UserId,
                UserName = i_entity.UserName,
                Category = i_entity.Category,
                Action = i_entity.Action,
                Targets = i_entity.Targets,
                Count = i_entity.Count,
                Description = i_entity.Description,
                At = i_entity.At,
                Client = i_entity.Client
            };
        }

        internal static AuditEntity AuditToEntity(Audit i_audit, DbAccessor i_db)
        {
            if (null == i_audit)
            {
                return null;
            }
            // A new entity has no Id of its own, so Id is copied from the model in both the new
            // and the loaded case.
            var entity = i_db.GetAudit(i_audit.Id) ?? new AuditEntity();
            entity.Id = i_audit.Id;
            entity.UserId = i_audit.UserId;
            entity.UserName = i_audit.UserName;
            entity.Category = i_audit.Category;
            entity.Action = i_audit.Action;
            entity.Targets = i_audit.Targets;
            entity.Count = i_audit.Count;
            entity.Description = i_audit.Description;
            entity.At = i_audit.At;
            entity.Client = i_audit.Client;

            return entity;
        }

        /// <summary>
        /// Keyed by DeviceId alone, so each device has one counter row that is overwritten on every
        /// save.
        /// </summary>
        internal static DeviceCounterEntity DeviceCounterToEntity(DeviceCounter i_model, DbAccessor i_db)
        {
            if (null == i_model)
            {
                return null;
            }
            var entity = i_db.GetDeviceCounter(i_model.DeviceId) ?? new DeviceCounterEntity { DeviceId = i_model.DeviceId };
            entity.AtUtc = i_model.AtUtc;
            entity.AtLocal = i_model.AtLocal;
            // Counts are stored through the entity's SetCounts, and EntityToDeviceCounter reads
            // them back with GetCounts.
            entity.SetCounts(i_model.Counts);
            return entity;
        }

        /// <summary>
        /// Builds a counter that also carries the device's own fields, taken from the entity's
        /// Device navigation.
        /// </summary>
        internal static DeviceCounter EntityToDeviceCounter(DeviceCounterEntity i_entity)
        {
            if (null == i_entity)
            {
                return null;
            }
            var model = new DeviceCounter(i_entity.DeviceId, i_entity.AtUtc, i_entity.AtLocal);
            model.Counts = i_entity.GetCounts();
            // i_entity.Device must be loaded and non-null, since the copying overload reads from
            // it without a null check.
            EntityToDeviceBase(i_entity.Device, model);
            return model;
        }

        /// <summary>
        /// Keyed by DeviceId and Date, giving one counter row per device per day; UtcDate and the
        /// counts are overwritten.
        /// </summary>
        internal static DeviceDailyCounterEntity DeviceDailyCounterToEntity(DeviceDailyCounter i_model, DbAccessor i_db)
        {
            if (null == i_model)
            {
                return null;
            }
            var entity = i_db.GetDeviceDailyCounter(i_model.DeviceId, i_model.Date)
                ?? new DeviceDailyCounterEntity { DeviceId = i_model.DeviceId, Date = i_model.Date };
            entity.UtcDate = i_model.UtcDate;
            entity.SetCounts(i_model.Counts);
            return entity;
        }

        internal static DeviceDailyCounter EntityToDeviceDailyCounter(DeviceDailyCounterEntity i_entity)
        {
            if (null == i_entity)
            {
                return null;
            }
            return new DeviceDailyCounter(i_entity.DeviceId, i_entity.Date, i_entity.UtcDate) { Counts = i_entity.GetCounts() };
        }

        /// <summary>
        /// Keyed by DeviceId, Type and Index; every other field is overwritten from the model.
        /// </summary>
        internal static DeviceYieldEntity DeviceYieldToEntity(DeviceYield i_model, DbAccessor i_db)
        {
            if (null == i_model)
            {
                return null;
            }
            var entity = i_db.GetDeviceYield(i_model.DeviceId, i_model.Type, i_model.Index)
                ?? new DeviceYieldEntity { DeviceId = i_model.DeviceId, Type = i_model.Type, Index = i_model.Index };
            entity.Name = i_model.Name;
            entity.IsConsumed = i_model.IsConsumed;
            entity.At = i_model.At;
            entity.Level = i_model.Level;
            entity.PerMille = i_model.PerMille;
            entity.LevelTotal = i_model.LevelTotal;
            entity.Count = i_model.Count;
            entity.CountTotal = i_model.CountTotal;
            entity.Samples = i_model.Samples;
            entity.M2 = i_model.M2;
            entity.Max = i_model.Max;
            entity.Runout = i_model.Runout;
            entity.LastModified = i_model.LastModified;
            return entity;
        }

        /// <summary>
        /// Copies a stored yield row into a new model field by field.
        /// </summary>
        internal static DeviceYield EntityToDeviceYield(DeviceYieldEntity i_entity)
        {
            if (null == i_entity)
            {
                return null;
            }
            return new DeviceYield
            {
                DeviceId = i_entity.DeviceId,
                Type = i_entity.Type,
                Index = i_entity.Index,
                Name = i_entity.Name,
                IsConsumed = i_entity.IsConsumed,
                At = i_entity.At,
                Level = i_entity.Level,
                PerMille = i_entity.PerMille,
                LevelTotal = i_entity.LevelTotal,
                Count = i_entity.Count,
                CountTotal = i_entity.CountTotal,
                M2 = i_entity.M2,
                Samples = i_entity.Samples,
                Max = i_entity.Max,
                Runout = i_entity.Runout,
                LastModified = i_entity.LastModified
            };
        }

        /// <summary>
        /// Keyed by DeviceId, Type, Index and At; only Name and PerMille are overwritten on an
        /// existing row.
        /// </summary>
        internal static DeviceDailyYieldEntity DeviceDailyYieldToEntity(DeviceDailyYield i_model, DbAccessor i_db)
        {
            if (null == i_model)
            {
                return null;
            }
            var entity = i_db.GetDeviceDailyYield(i_model.DeviceId, i_model.Type, i_model.Index, i_model.At)
                ?? new DeviceDailyYieldEntity { DeviceId = i_model.DeviceId, Type = i_model.Type, Index = i_model.Index, At = i_model.At };
            entity.Name = i_model.Name;
            entity.PerMille = i_model.PerMille;
            return entity;
        }

        internal static DeviceDailyYield EntityToDeviceDailyYield(DeviceDailyYieldEntity i_entity)
        {
            if (null == i_entity)
            {
                return null;
            }
            return new DeviceDailyYield
            {
                DeviceId = i_entity.DeviceId,
                Type = i_entity.Type,
                Index = i_entity.Index,
                Name = i_entity.Name,
                At = i_entity.At,
                PerMille = i_entity.PerMille
            };
        }

        /// <summary>
        /// Keyed by DeviceId and Start; End, levels and IsLast are overwritten, so a line's start
        /// identifies it.
        /// </summary>
        internal static DeviceStatusLineEntity DeviceStatusLineToEntity(DeviceStatusLine i_model, DbAccessor i_db)
        {
            if (null == i_model)
            {
                return null;
            }
            var entity = i_db.GetDeviceStatusLine(i_model.DeviceId, i_model.Start)
                ?? new DeviceStatusLineEntity { DeviceId = i_model.DeviceId, Start = i_model.Start };
            entity.End = i_model.End;
            entity.Severity = (int)i_model.Severity;
            entity.Training = (int)i_model.Training;
            entity.Status = (int)i_model.Status;
            entity.IsLast = i_model.IsLast;
            return entity;
        }

        /// <summary>
        /// Builds a new entity without any lookup, for callers that know the line is not stored
        /// yet.
        /// </summary>
        internal static DeviceStatusLineEntity DeviceStatusLineToEntity(DeviceStatusLine i_model)
        {
            if (null == i_model)
            {
                return null;
            }
            return new DeviceStatusLineEntity
            {
                DeviceId = i_model.DeviceId,
                Start = i_model.Start,
                End = i_model.End,
                Severity = (int)i_model.Severity,
                Training = (int)i_model.Training,
                Status = (int)i_model.Status,
                IsLast = i_model.IsLast,
            };
        }

        /// <summary>
        /// Copies a stored status line whole, casting its integer columns back to enums.
        /// </summary>
        public static DeviceStatusLine EntityToDeviceStatusLine(DeviceStatusLineEntity i_entity)
        {
            if (null == i_entity)
            {
                return null;
            }
            return new DeviceStatusLine
            {
                DeviceId = i_entity.DeviceId,
                Start = i_entity.Start,
                End = i_entity.End,
                Severity = (DeviceStatusDTO.SeverityLevel)i_entity.Severity,
                Training = (DeviceStatusDTO.TrainingLevel)i_entity.Training,
                Status = (DevStatus)i_entity.Status,
                IsLast = i_entity.IsLast
            };
        }

        /// <summary>
        /// Returns the stored line clipped to the window from i_start to i_end.
        /// </summary>
        public static DeviceStatusLine EntityToDeviceStatusLine(DeviceStatusLineEntity i_entity, DateTime i_start, DateTime i_end)
        {
            if (null == i_entity)
            {
                return null;
            }
            var line = new DeviceStatusLine() { DeviceId = i_entity.DeviceId };

            // Start is the later of the two starts and End the earlier of the two ends: a line
            // from 08:00 to 12:00 clipped to 10:00 to 11:00 gives 10:00 to 11:00, and clipped to
            // 06:00 to 09:00 gives 08:00 to 09:00. No check is made that the result is non-empty.
            line.Start = i_start > i_entity.Start ? i_start : i_entity.Start;

            line.End = (i_entity.End < i_end) ? i_entity.End : i_end;
            line.Severity = (DeviceStatusDTO.SeverityLevel)i_entity.Severity;
            line.Training = (DeviceStatusDTO.TrainingLevel)i_entity.Training;
            line.Status = (DevStatus)i_entity.Status;
            line.IsLast = i_entity.IsLast;
            return line;
        }

        /// <summary>
        /// Returns null when the key is absent, so a missing entry is stored as a null column
        /// rather than as zero minutes.
        /// </summary>
        private static int? GetOrDefault<T>(IDictionary<T, int> dic, T k)
            => dic.TryGetValue(k, out int ret) ? (int?)ret : null;

        internal static DeviceDailyStatusSummaryEntity DeviceDailyStatusSummaryToEntity(DeviceDailyStatusSummary i_model, DbAccessor i_db)
        {
            if (null == i_model)
            {
                return null;
            }
            // A new entity stores Date truncated to midnight by DateTime.Date, so a model dated
            // 14:30 on a day is stored at 00:00 that day.
            var entity = i_db.GetDeviceDailyStatusSummary(i_model.DeviceId, i_model.Date)
                ?? new DeviceDailyStatusSummaryEntity { DeviceId = i_model.DeviceId, Date = i_model.Date.Date };

            entity.IsLast = i_model.IsLast;
            // Each error level and status gets its own column; a level or status absent from the
            // dictionaries is stored as null.
            entity.LevelCriticalMinutes = GetOrDefault(i_model.MinutesPerErrorLevel, DeviceStatusDTO.ErrorLevel.Critical);
            entity.LevelErrorMinutes = GetOrDefault(i_model.MinutesPerErrorLevel, DeviceStatusDTO.ErrorLevel.Error);
            entity.LevelWarningMinutes = GetOrDefault(i_model.MinutesPerErrorLevel, DeviceStatusDTO.ErrorLevel.Warning);
            entity.LevelNoneMinutes = GetOrDefault(i_model.MinutesPerErrorLevel, DeviceStatusDTO.ErrorLevel.None);
            entity.LevelUnknownMinutes = GetOrDefault(i_model.MinutesPerErrorLevel, DeviceStatusDTO.ErrorLevel.Unknown);
            entity.StatusUpMinutes = GetOrDefault(i_model.MinutesPerStatus, DevStatus.Up);
            entity.StatusDownMinutes = GetOrDefault(i_model.MinutesPerStatus, DevStatus.Down);
            entity.StatusNoresponseMinutes = GetOrDefault(i_model.MinutesPerStatus, DevStatus.Noresponse);
            entity.StatusSleepMinutes = GetOrDefault(i_model.MinutesPerStatus, DevStatus.Sleep);
            entity.StatusUnknownMinutes = GetOrDefault(i_model.MinutesPerStatus, DevStatus.Unknown);
            entity.StatusConflictMinutes = GetOrDefault(i_model.MinutesPerStatus, DevStatus.Conflict);
            return entity;
        }

        /// <summary>
        /// Builds the same columns as the overload above without a lookup, with Date truncated to
        /// midnight.
        /// </summary>
        internal static DeviceDailyStatusSummaryEntity DeviceDailyStatusSummaryToEntity(DeviceDailyStatusSummary i_model)
        {
            if (null == i_model)
            {
                return null;
            }
            return new DeviceDailyStatusSummaryEntity
            {
                DeviceId = i_model.DeviceId,
                Date = i_model.Date.Date,
                IsLast = i_model.IsLast,
                LevelCriticalMinutes = GetOrDefault(i_model.MinutesPerErrorLevel, DeviceStatusDTO.ErrorLevel.Critical),
                LevelErrorMinutes = GetOrDefault(i_model.MinutesPerErrorLevel, DeviceStatusDTO.ErrorLevel.Error),
                LevelWarningMinutes = GetOrDefault(i_model.MinutesPerErrorLevel, DeviceStatusDTO.ErrorLevel.Warning),
                LevelNoneMinutes = GetOrDefault(i_model.MinutesPerErrorLevel, DeviceStatusDTO.ErrorLevel.None),
                LevelUnknownMinutes = GetOrDefault(i_model.MinutesPerErrorLevel, DeviceStatusDTO.ErrorLevel.Unknown),
                StatusUpMinutes = GetOrDefault(i_model.MinutesPerStatus, DevStatus.Up),
                StatusDownMinutes = GetOrDefault(i_model.MinutesPerStatus, DevStatus.Down),
                StatusNoresponseMinutes = GetOrDefault(i_model.MinutesPerStatus, DevStatus.Noresponse),
                StatusSleepMinutes = GetOrDefault(i_model.MinutesPerStatus, DevStatus.Sleep),
                StatusUnknownMinutes = GetOrDefault(i_model.MinutesPerStatus, DevStatus.Unknown),
                StatusConflictMinutes = GetOrDefault(i_model.MinutesPerStatus, DevStatus.Conflict),
            };
        }

        /// <summary>
        /// Skips null values, so a null column leaves its key out instead of adding zero;
        /// IDictionary.Add throws if the key is already present, so each key may be added only
        /// once.
        /// </summary>
        private static void AddIfNotNull<TKey>(IDictionary<TKey, int> dic, TKey key, int? value)
        {
            if (value.HasValue)
                dic.Add(key, value.Value);
        }

        /// <summary>
        /// Rebuilds the per-level and per-status minute dictionaries from the columns, leaving out
        /// any level or status whose column is null.
        /// </summary>
        public static DeviceDailyStatusSummary EntityToDeviceDailyStatusSummary(DeviceDailyStatusSummaryEntity i_entity)
        {
            if (null == i_entity)
            {
                return null;
            }
            var summary = new DeviceDailyStatusSummary
            {
                DeviceId = i_entity.DeviceId,
                Date = i_entity.Date,
                IsLast = i_entity.IsLast
            };

            // Each key is added once here, so the dictionaries must not already hold these keys
            // when the summary is created.
            AddIfNotNull(summary.MinutesPerErrorLevel, DeviceStatusDTO.ErrorLevel.None, i_entity.LevelNoneMinutes);
            AddIfNotNull(summary.MinutesPerErrorLevel, DeviceStatusDTO.ErrorLevel.Critical, i_entity.LevelCriticalMinutes);
            AddIfNotNull(summary.MinutesPerErrorLevel, DeviceStatusDTO.ErrorLevel.Error, i_entity.LevelErrorMinutes);
            AddIfNotNull(summary.MinutesPerErrorLevel, DeviceStatusDTO.ErrorLevel.Warning, i_entity.LevelWarningMinutes);
            AddIfNotNull(summary.MinutesPerErrorLevel, DeviceStatusDTO.ErrorLevel.Unknown, i_entity.LevelUnknownMinutes);
            AddIfNotNull(summary.MinutesPerStatus, DevStatus.Up, i_entity.StatusUpMinutes);
            AddIfNotNull(summary.MinutesPerStatus, DevStatus.Unknown, i_entity.StatusUnknownMinutes);
            AddIfNotNull(summary.MinutesPerStatus, DevStatus.Sleep, i_entity.StatusSleepMinutes);
            AddIfNotNull(summary.MinutesPerStatus, DevStatus.Noresponse, i_entity.StatusNoresponseMinutes);
            AddIfNotNull(summary.MinutesPerStatus, DevStatus.Down, i_entity.StatusDownMinutes);
            AddIfNotNull(summary.MinutesPerStatus, DevStatus.Conflict, i_entity.StatusConflictMinutes);
            return summary;
        }

        /// <summary>
        /// Regions reuse the agent formats for their address and FQDN columns, parsed by the same
        /// readers.
        /// </summary>
        internal static Model.Region EntityToRegion(DBModel.RegionEntity entity)
        {
            if (null == entity)
                return null;

            var region = new Model.Region { RegionId = entity.RegionId, Name = entity.Name };

            var ips = ConvertAgentIpV4Addresses(entity.IPv4Addresses);
            region.IPv4Addresses = ips.Item1;
            region.IPv4AddressRanges = ips.Item2;

            region.FQDNs = ConvertAgentFqdns(entity.FQDNs);
            region.LastModified = entity.LastModified;
            return region;
        }

        /// <summary>
        /// Updates the stored region or creates a new one, writing addresses and FQDNs with the
        /// agent writers.
        /// </summary>
        internal static DBModel.RegionEntity RegionToEntity(Model.Region region, DbAccessor i_db)
        {
            if (null == region)
                return null;

            var entity = i_db.GetRegion(region.RegionId) ?? new DBModel.RegionEntity();
            entity.RegionId = region.RegionId;
            entity.Name = region.Name;
            entity.IPv4Addresses = ConvertAgentIpV4Addresses(region.IPv4Addresses, region.IPv4AddressRanges);
            entity.FQDNs = ConvertAgentFqdns(region.FQDNs);
            // A region without LastModified gets the current UTC time.
            entity.LastModified = region.LastModified ?? DateTime.UtcNow;
            return entity;
        }
        #endregion

        #region static members
        /// <summary>
        /// Shared by the group type check and the timezone lookup for their warnings.
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The reader splits on these characters, while the writer at 555 uses the same characters
        /// as literals, so the two must change together.
        /// </summary>
        private static char[] AddressSeparator = new char[] { ',' };
        private static char[] RangeSeparator = new char[] { '-' };
        private static char[] CidrSeparator = new char[] { '/' };
        #endregion
    }
}
