/*
 * Stores one installed device application in the generic numbered columns of a DeviceResource row,
 * with each named property reading and writing the Str or Num slot given in the map. A row is
 * filled either from a scan DTO, where license fields are taken from the DTO only for the Meap
 * platform, or from a stored DeviceResourceEntity. ToDto turns a row back into an
 * InstalledApplication. The same map backs ColumnsMap and ToResColumnName, so property names used
 * by callers resolve to the stored column names.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model
{
    public class Application : DeviceResource
    {
		/// <summary>
		/// Keys are property names and values are column names; columns not listed here, such as
		/// Str3 or Num4 to Num8, have no named property in this class.
		/// </summary>
		private static readonly IDictionary<string, string> map = new Dictionary<string, string>
		{
			{ "Id", "Str0" },
			{ "Name", "Str1" },
			{ "Version", "Str2" },
			{ "ApplicationStatus", "Num0" },
			{ "Reqd", "Num1" },
			{ "LicenseStatus", "Num2" },
			{ "Expiration", "Str4" },
            { "ApplicationType", "Num3" },
            { "Platform", "Num9" },
		};

		public static string ToResColumnName(string name)
		{
			// Unknown names pass through unchanged: "Name" gives "Str1", while "Str1" or "Foo"
			// come back as given.
			return map.ContainsKey(name) ? map[name] : name;
		}

		/// <summary>
		/// Kept out of JSON so that only the named properties are serialized.
		/// </summary>
		[JsonIgnore]
		public override IDictionary<string, string> ColumnsMap => map;

		[JsonProperty(PropertyName = "id")]
		public string Id
		{
			get { return this.Str0; }
			set { this.Str0 = value; }
		}

		[JsonProperty(PropertyName = "name")]
		public string Name
		{
			get { return this.Str1; }
			set { this.Str1 = value; }
		}

		[JsonProperty(PropertyName = "version")]
		public string Version
		{
			get { return this.Str2; }
			set { this.Str2 = value; }
		}

		[JsonProperty(PropertyName = "applicationStatus")]
		public int ApplicationStatus
		{
			get { return this.Num0; }
			set { this.Num0 = value; }
		}

		[JsonProperty(PropertyName = "repd")]
		public int Reqd
		{
			get { return this.Num1; }
			set { this.Num1 = value; }
		}

		[JsonProperty(PropertyName = "licenseStatus")]
		public int LicenseStatus
		{
			get { return this.Num2; }
			set { this.Num2 = value; }
		}

		[JsonProperty(PropertyName = "expiration")]
		public string Expiration
		{
			get { return this.Str4; }
			set { this.Str4 = value; }
		}

		[JsonProperty(PropertyName = "applicationType")]
		public int ApplicationType
		{
			get { return this.Num3; }
			set { this.Num3 = value; }
		}

		[JsonProperty(PropertyName = "platform")]
		public int Platform
		{
			get { return this.Num9; }
			set { this.Num9 = value; }
		}

		public Application()
		{ }

		/// <summary>
		/// Enum values from the DTO are stored as their integer values; the license branch below
		/// decides Reqd, LicenseStatus and Expiration.
		/// </summary>
		public Application(Guid deviceId, InstalledApplication dto) 
        {
            this.DeviceId = deviceId;
            this.Id = dto.Application.Id;
            this.Name = dto.Application.Name;
            this.Version = dto.Application.Version;
			this.ApplicationStatus = (int)dto.Application.Status;
            this.ApplicationType = (int)dto.Application.AppType;
			this.Platform = (int)dto.Application.Platform;
            // License data is read only for the Meap platform; any other platform is stored as
            // no license required, status Unnecessary and no expiration.
            if (dto.Application.Platform == ApplicationDto.ApplicationPlatform.Meap)
            {
                this.Reqd = dto.License.Reqd ? 1 : 0;
                this.LicenseStatus = (int)dto.License.Status;
                this.Expiration = dto.License.Expiration;
            }
            else // always valid for lib now.
            {
                this.Reqd = 0;
                this.LicenseStatus = (int)LicenseDto.LicenseStatus.Unnecessary;
                this.Expiration = null;
            }
        }
		/// <summary>
		/// Copies every generic column, not only the mapped ones, along with DeviceId and
		/// ResourceId, so a row loaded this way keeps all its stored values.
		/// </summary>
		public Application(DeviceResourceEntity entity)
		{
			this.DeviceId = entity.DeviceId;
			this.ResourceId = entity.ResourceId;
			this.Num0 = entity.Num0;
			this.Num1 = entity.Num1;
			this.Num2 = entity.Num2;
			this.Num3 = entity.Num3;
			this.Num4 = entity.Num4;
			this.Num5 = entity.Num5;
			this.Num6 = entity.Num6;
			this.Num7 = entity.Num7;
			this.Num8 = entity.Num8;
			this.Num9 = entity.Num9;
			this.Str0 = entity.Str0;
			this.Str1 = entity.Str1;
			this.Str2 = entity.Str2;
			this.Str3 = entity.Str3;
			this.Str4 = entity.Str4;
			this.Str5 = entity.Str5;
			this.Str6 = entity.Str6;
			this.Str7 = entity.Str7;
			this.Str8 = entity.Str8;
			this.Str9 = entity.Str9;
			this.Text0 = entity.Text0;
			this.Text1 = entity.Text1;
			this.Text2 = entity.Text2;
			this.Text3 = entity.Text3;
			this.Text4 = entity.Text4;
		}

		/// <summary>
		/// Integers are cast back to the DTO enums without range checks, and Reqd becomes true for
		/// any nonzero value: 1 or 2 gives true, 0 gives false.
		/// </summary>
		public InstalledApplication ToDto()
		{
			return new InstalledApplication
			{
				Application = new ApplicationDto
				{
					Id = this.Id,
					Name = this.Name,
					Version = this.Version,
					Status = (ApplicationDto.AppStatus)this.ApplicationStatus,
					AppType = (ApplicationDto.MeapApplicationType)this.ApplicationType,
					Platform = (ApplicationDto.ApplicationPlatform)this.Platform
				},
				License = new LicenseDto
				{
					Reqd = (this.Reqd != 0),
					Status = (LicenseDto.LicenseStatus)this.LicenseStatus,
					Expiration = this.Expiration,
				}
			};    
		}
	}
}
