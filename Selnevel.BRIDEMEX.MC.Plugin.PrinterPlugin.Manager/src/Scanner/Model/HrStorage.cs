/*
 * Holds one storage entry of a scanned device, keeping its type, description, unit and size in the
 * generic Num0 to Num2 and Str0 columns of a DeviceResource. An entry is built from an
 * HrStorageDto with the device ID attached, and ToDto copies the same four fields back.
 */
using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model
{
	public class HrStorage : DeviceResource
	{
		private static readonly IDictionary<string, string> map = new Dictionary<string, string>
		{
			{ "StorageType", "Num0" },
			{ "Description", "Str0" },
			{ "Unit", "Num1" },
			{ "Size", "Num2" },
		};

		public override IDictionary<string, string> ColumnsMap => map;

		public int StorageType
		{
			get { return this.Num0; }
			set { this.Num0 = value; }
		}

		public string Description
		{
			get { return this.Str0; }
			set { this.Str0 = value; }
		}

		public int Unit
		{
			get { return this.Num1; }
			set { this.Num1 = value; }
		}

		public int Size
		{
			get { return this.Num2; }
			set { this.Num2 = value; }
		}

		public HrStorage()
		{ }

		/// <summary>
		/// The device ID comes from the caller, and ToDto does not return it.
		/// </summary>
		public HrStorage(Guid deviceId, HrStorageDto dto)
		{
			this.DeviceId = deviceId;
			this.StorageType = dto.StorageType;
			this.Description = dto.Description;
			this.Unit = dto.Unit;
			this.Size = dto.Size;
		}

		public HrStorageDto ToDto()
		{
			return new HrStorageDto()
			{
				StorageType = this.StorageType,
				Description = this.Description,
				Unit = this.Unit,
				Size = this.Size,
			};
		}
	}
}
