using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice
{
	/// <summary>
	/// Printers in SYS_Devices + PRT_Printers, and their resources.
	/// </summary>
	internal class PrinterDbAccessor : DbDisposable<PrinterDbContext>
	{
		internal ICollection<Printer> GetPrinters()
		{
			return db.PRT_Printers.AsEnumerable().Select(ToPrinter).ToList();
		}

		internal IEnumerable<Printer> GetPrinters(ICollection<Filter> i_filters, Sort i_sort, int i_skip, int i_take)
		{
			return Query(i_filters, i_sort, i_skip, i_take).AsEnumerable().Select(ToPrinter).ToList();
		}

		internal IEnumerable<Guid> GetDeviceIds(ICollection<Filter> i_filters, Sort i_sort, int i_skip, int i_take)
		{
			return Query(i_filters, i_sort, i_skip, i_take).Select(p => p.DeviceId).ToList();
		}

		internal Printer GetPrinter(Guid i_id)
		{
			var entity = db.PRT_Printers.Find(i_id);
			return entity == null ? null : ToPrinter(entity);
		}

		internal bool Contains(Printer i_printer)
		{
			return Find(i_printer) != null;
		}

		/// <summary>
		/// The stored printer: the one with the device id, else the one with the serial number and product name, else the one with the MAC address.
		/// </summary>
		internal Printer Find(Printer i_printer)
		{
			var entity = db.PRT_Printers.Find(i_printer.DeviceId);
			if (entity == null && !string.IsNullOrEmpty(i_printer.SerialNumber))
				entity = db.PRT_Printers.FirstOrDefault(p => p.SerialNumber == i_printer.SerialNumber && p.ProductName == i_printer.ProductName);
			if (entity == null && i_printer.PhysicalAddress != null)
			{
				var mac = i_printer.PhysicalAddress.ToString();
				entity = db.PRT_Printers.FirstOrDefault(p => p.PhysicalAddress == mac);
			}
			return entity == null ? null : ToPrinter(entity);
		}

		/// <summary>
		/// True: the printer is new, so the agents need to know.
		/// </summary>
		internal bool AddPrinter(Printer i_printer)
		{
			if (i_printer.CreationDate == default(DateTime)) i_printer.CreationDate = DateTime.UtcNow;
			var entity = new PrinterEntity();
			ToEntity(i_printer, entity);
			db.PRT_Printers.Add(entity);
			db.SaveChanges();
			return true;
		}

		/// <summary>
		/// True when what the agents use to reach the printer changed (DeviceBaseEntity.NeedsNotify).
		/// </summary>
		internal bool UpdatePrinter(Printer i_printer)
		{
			var entity = db.PRT_Printers.Find(i_printer.DeviceId);
			if (entity == null) return AddPrinter(i_printer);
			var before = (DeviceBaseEntity)entity.Clone();
			ToEntity(i_printer, entity);
			db.SaveChanges();
			return DeviceBaseEntity.NeedsNotify(before, entity);
		}

		internal IQueryable<DeviceResourceEntity> GetResource()
		{
			return db.SYS_DeviceResources.Include("Device");
		}

		internal IQueryable<DeviceResourceEntity> GetResourceWithoutDeviceEntity()
		{
			return db.SYS_DeviceResources;
		}

		private IQueryable<PrinterEntity> Query(ICollection<Filter> i_filters, Sort i_sort, int i_skip, int i_take)
		{
			IQueryable<PrinterEntity> query = db.PRT_Printers;
			if (i_filters != null && i_filters.Any())
				query = query.Where(Filter.CreateAndExpression<PrinterEntity>(i_filters));
			return Sort.CreateOrderByExpression<PrinterEntity>(i_sort)(query).Skip(i_skip).Take(i_take);
		}

		private static Printer ToPrinter(PrinterEntity i_entity)
		{
			var printer = new Printer();
			Node.ModelConverter.EntityToDeviceBase(i_entity, printer);
			printer.DeviceId = i_entity.DeviceId;
			printer.MediaPathMaxSpeed = i_entity.MediaPathMaxSpeed;
			printer.MediaPathMaxSpeedPrintUnit = (PrinterDto.MaxSpeedPrintUnit)i_entity.MediaPathMaxSpeedPrintUnit;
			printer.NumOfColors = i_entity.NumOfColors;
			return printer;
		}

		private static void ToEntity(Printer i_printer, PrinterEntity i_entity)
		{
			Node.ModelConverter.DeviceBaseToEntity(i_printer, i_entity);
			i_entity.DeviceId = i_printer.DeviceId;
			i_entity.DeviceType = PrinterDto.DeviceTypeName;
			i_entity.MediaPathMaxSpeed = i_printer.MediaPathMaxSpeed;
			i_entity.MediaPathMaxSpeedPrintUnit = (int)i_printer.MediaPathMaxSpeedPrintUnit;
			i_entity.NumOfColors = i_printer.NumOfColors;
		}
	}
}
