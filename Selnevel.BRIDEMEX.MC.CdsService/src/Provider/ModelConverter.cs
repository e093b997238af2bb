/*
 * Maps between database entities and service models in both directions, and keeps no state of its
 * own. The read-side methods (UpdateLogConvert, EntityToModel and ConvertToModel) copy entity
 * columns into new model objects. Several ConvertToModel overloads also flatten loaded navigation
 * properties such as FirmGroup, BaseSet or FirmDeliveryBase into a single model. The ModelToEntity
 * overloads that take a DbAccessor first fetch the existing entity by its key columns and
 * overwrite its other columns from the model; when nothing is found, they create a new entity with
 * only the keys set. The overloads without a DbAccessor always build a new entity, and some string
 * columns get an empty string in place of null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Selnevel.BRIDEMEX.MC.CdsService.DbModel;
using Selnevel.BRIDEMEX.MC.CdsService.Model;

namespace Selnevel.BRIDEMEX.MC.CdsService.Provider
{
	/// <summary>
	/// モデルクラスの変換処理。
	/// </summary>
	static class ModelConverter
	{
		/// <summary>
		/// アップデートログエンティティをアップデートログモデルに変換する。
		/// </summary>
		/// <param name="entity">アップデートログデータベースエンティティオブジェクト</param>
		/// <returns>アップデートログエンティティをアップデートログモデルに変換した結果。</returns>
		public static FirmUpdateLog UpdateLogConvert(FirmUpdateLogEntity entity)
		{
			// A null entity maps to a null model instead of throwing.
			if (entity == null)
			{
				return null;
			}

			// DeliveryId becomes its string form, and a missing DeliveryTime becomes
			// DateTime.MinValue, so the model always has a time. Status is cast directly to
			// DTO.MA.DeliveryStatus, and such enum casts do not check that the value is a named
			// member.
			return new FirmUpdateLog()
			{
				DeviceName = entity.DeviceName,
				DeviceId = entity.DeviceId,
				ProductName = entity.ProductName,
				Manufacturer = entity.Manufacturer,
				IPv4Address = entity.IPv4Address,
				MacAddress = entity.MacAddress,
				DeliveryId = entity.DeliveryId.ToString(),
				DeliveryTime = entity.DeliveryTime ?? DateTime.MinValue,
				FirmType = entity.FirmType,
				FirmVersionCur = entity.FirmVersionCur,
				FirmVersionUpd = entity.FirmVersionUpd,
				SetId = entity.SetId,
				SerialNumber = entity.SerialNumber,
				Status = (DTO.MA.DeliveryStatus)entity.Status,
				ResultCode = entity.ResultCode,
			};
		}

		/// <summary>
		/// アップデートログ詳細エンティティをアップデートログ詳細モデルに変換する。
		/// </summary>
		/// <param name="entity">アップデートログ詳細データベースエンティティオブジェクト</param>
		/// <returns>アップデートログ詳細エンティティをアップデートログ詳細モデルに変換した結果。</returns>
		public static FirmUpdateLogDetail UpdateLogDetailConvert(FirmUpdateLogDetailEntity entity)
		{
			// The entity is read with no null check, so it must not be null. It carries a subset
			// of the update log fields with no device or network details, under the same rules:
			// DeliveryId as a string, a null DeliveryTime as DateTime.MinValue and Status cast to
			// DTO.MA.DeliveryStatus.
			return new FirmUpdateLogDetail()
			{
				DeviceId = entity.DeviceId,
				DeliveryId = entity.DeliveryId.ToString(),
				DeliveryTime = entity.DeliveryTime ?? DateTime.MinValue,
				FirmType = entity.FirmType,
				FirmVersionCur = entity.FirmVersionCur,
				FirmVersionUpd = entity.FirmVersionUpd,
				SetId = entity.SetId,
				SerialNumber = entity.SerialNumber,
				Status = (DTO.MA.DeliveryStatus)entity.Status,
				ResultCode = entity.ResultCode
			};
		}


		/// <summary>
		/// Builds a BaseSetInfo from a base set alone, so DeviceProductCodes is an empty array
		/// rather than null. The FirmGroup navigation property must be loaded, because the group
		/// name, version, directory and file flag are read from it.
		/// </summary>
		public static BaseSetInfo ConvertToModel(BaseSetEntity entity)
		{
			return new BaseSetInfo()
			{
				DeviceProductCodes = new string[] { },
				BaseSetId = entity.BaseSetId,
				FirmGroupId = entity.FirmGroupId,
				FirmInfo = entity.FirmInfo,
				FirmLabel = entity.FirmLabel,
				_Status = entity.Status,
				FirmGroupName = entity.FirmGroup.FirmGroupName,
				FirmGroupVersion = entity.FirmGroup.FirmGroupVersion,
				FileDir = entity.FirmGroup.FileDir,
				FileExists = entity.FirmGroup.FileExists
			};
		}

		/// <summary>
		/// Builds a BaseSetInfo for one product-to-base-set link. DeviceProductCodes holds just
		/// this row's code, while the base set and firm group fields come from the BaseSet and
		/// BaseSet.FirmGroup navigation properties, which must both be loaded.
		/// </summary>
		public static BaseSetInfo ConvertToModel(DeviceProductBaseSetEntity entity)
		{
			var model = new BaseSetInfo();

			model.DeviceProductCodes = new string[] { entity.DeviceProductCode };
			model.BaseSetId = entity.BaseSet.BaseSetId;
			model.FirmGroupId = entity.BaseSet.FirmGroupId;
			model.FirmInfo = entity.BaseSet.FirmInfo;
			model.FirmLabel = entity.BaseSet.FirmLabel;
			model._Status = entity.BaseSet.Status;
			model.FirmGroupName = entity.BaseSet.FirmGroup.FirmGroupName;
			model.FirmGroupVersion = entity.BaseSet.FirmGroup.FirmGroupVersion;
			model.FileDir = entity.BaseSet.FirmGroup.FileDir;
			model.FileExists = entity.BaseSet.FirmGroup.FileExists;

			return model;
		}

		/// <summary>
		/// Collapses link rows into one BaseSetInfo per BaseSetId. For rows (B1,P1), (B1,P2),
		/// (B2,P3) it yields two models: B1 with DeviceProductCodes [P1, P2] and B2 with [P3].
		/// Groups come out in the order their key first appears, and codes keep their input order
		/// within a group.
		/// </summary>
		public static IEnumerable<BaseSetInfo> ConvertToModel(IEnumerable<DeviceProductBaseSetEntity> entities)
		{
			var grouped = entities.GroupBy(d => d.BaseSetId);
			var models = grouped.Select(g =>
			{
				// GroupBy never produces an empty group, so this first row is never null. Its
				// BaseSet alone supplies the shared fields, so BaseSet data on later rows of the
				// same group is not read.
				var d = g.FirstOrDefault();
				return new BaseSetInfo()
				{
					DeviceProductCodes = g.Select(b => b.DeviceProductCode).ToArray(),
					BaseSetId = d.BaseSet.BaseSetId,
					FirmGroupId = d.BaseSet.FirmGroupId,
					FirmInfo = d.BaseSet.FirmInfo,
					FirmLabel = d.BaseSet.FirmLabel,
					_Status = d.BaseSet.Status,
					FirmGroupName = d.BaseSet.FirmGroup.FirmGroupName,
					FirmGroupVersion = d.BaseSet.FirmGroup.FirmGroupVersion,
					FileDir = d.BaseSet.FirmGroup.FileDir,
					FileExists = d.BaseSet.FirmGroup.FileExists
				};
			});


			// This is a deferred LINQ query, so nothing runs until it is enumerated. Each
			// enumeration re-reads entities and regroups them, so the source must still be
			// readable at that point.
			return models;
		}

		public static DeviceProduct EntityToModel(DeviceProductEntity entity)
		{
			// EntityToModel overloads in this class share this rule: a null entity gives a null
			// model, and any other entity is copied field for field.
			if (entity == null)
			{
				return null;
			}

			return new DeviceProduct()
			{
				DeviceProductCode = entity.DeviceProductCode,
				DataBandFrom = entity.DataBandFrom,
				DataBandTo = entity.DataBandTo,
				RuleFileExportDate = entity.RuleFileExportDate,
				RuleFileFormatVersion = entity.RuleFileFormatVersion,
			};
		}

		public static DeviceProductEntity ModelToEntity(DeviceProduct model, DbAccessor db)
		{
			// A null model returns null before the database lookup is made.
			if (model == null)
			{
				return null;
			}

			// The product is looked up by DeviceProductCode. When none exists, a new entity is
			// created carrying only that code, and in both cases the remaining columns are then
			// overwritten from the model. The code of a found entity is never changed.
			var entity = db.GetDeviceProduct(model.DeviceProductCode);
			if (entity == null)
			{
				entity = new DeviceProductEntity();
				entity.DeviceProductCode = model.DeviceProductCode;
			}

			entity.DataBandFrom = model.DataBandFrom;
			entity.DataBandTo = model.DataBandTo;
			entity.RuleFileExportDate = model.RuleFileExportDate;
			// A null RuleFileFormatVersion is stored as an empty string, while the data band
			// bounds and RuleFileExportDate are copied unchanged.
			entity.RuleFileFormatVersion = model.RuleFileFormatVersion ?? "";

			return entity;

		}

		public static DeviceProductEntity ModelToEntity(DeviceProduct model)
		{
			if (model == null)
			{
				return null;
			}

			// Always builds a new entity with no lookup, so the caller gets a fresh object even
			// when a row with this code already exists. The same empty-string fallback for
			// RuleFileFormatVersion applies.
			var entity = new DeviceProductEntity()
			{
				DeviceProductCode = model.DeviceProductCode,
				DataBandFrom = model.DataBandFrom,
				DataBandTo = model.DataBandTo,
				RuleFileExportDate = model.RuleFileExportDate,
				RuleFileFormatVersion = model.RuleFileFormatVersion ?? "",
			};

			return entity;

		}

		public static DeviceProductBaseSet EntityToModel(DeviceProductBaseSetEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			return new DeviceProductBaseSet()
			{
				BaseSetId = entity.BaseSetId,
				DeviceProductCode = entity.DeviceProductCode,
			};
		}

		public static DeviceProductBaseSetEntity ModelToEntity(DeviceProductBaseSet model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// Both copied columns are the lookup key, so there is nothing more to write. The
			// result is either the found link entity or a new one carrying the two keys.
			var entity = db.GetDeviceProductBaseSet(model.BaseSetId, model.DeviceProductCode);
			if (entity == null)
			{
				entity = new DeviceProductBaseSetEntity();
				entity.BaseSetId = model.BaseSetId;
				entity.DeviceProductCode = model.DeviceProductCode;
			}

			return entity;

		}

		public static DeviceProductBaseSetEntity ModelToEntity(DeviceProductBaseSet model)
		{
			if (model == null)
			{
				return null;
			}

			// A fresh link entity with the two key columns; no lookup is made.
			var entity = new DeviceProductBaseSetEntity()
			{
				BaseSetId = model.BaseSetId,
				DeviceProductCode = model.DeviceProductCode,
			};

			return entity;

		}

		public static FirmComponentFileInfo ConvertToModel(FirmComponentFirmFileEntity entity)
		{
			// Flattens a component-to-file link into one FirmComponentFileInfo. The entity and
			// both its FirmComponent and FirmFile navigation properties are read without null
			// checks, so all three must be present.
			return new FirmComponentFileInfo()
			{
				FirmComponentId = entity.FirmComponent.FirmComponentId,
				SetId = entity.FirmComponent.SetId,
				FirmType = entity.FirmComponent.FirmType,
				FirmVersion = entity.FirmComponent.FirmVersion,
				NoDlFlag = entity.FirmComponent.NoDlFlag,
				FirmFileId = entity.FirmFile.FirmFileId,
				FilePath = entity.FirmFile.FilePath,
				FileSize = entity.FirmFile.FileSize,
				FileHashCode = entity.FirmFile.FileHashCode,
			};
		}

		public static FirmComponentFirmFile EntityToModel(FirmComponentFirmFileEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			return new FirmComponentFirmFile()
			{
				FirmComponentId = entity.FirmComponentId,
				FirmFileId = entity.FirmFileId,
				SetId = entity.SetId,
			};
		}

		public static FirmComponentFirmFileEntity ModelToEntity(FirmComponentFirmFile model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// The lookup uses the component and file ids only. SetId is not part of it, so SetId
			// is overwritten on a found entity and set on a new one.
			var entity = db.GetFirmComponentFirmFile(model.FirmComponentId, model.FirmFileId);
			if (entity == null)
			{
				entity = new FirmComponentFirmFileEntity();
				entity.FirmComponentId = model.FirmComponentId;
				entity.FirmFileId = model.FirmFileId;
			}
			entity.SetId = model.SetId;

			return entity;

		}

		public static FirmComponentFirmFileEntity ModelToEntity(FirmComponentFirmFile model)
		{
			if (model == null)
			{
				return null;
			}

			// Builds a new link entity including SetId, without consulting the database.
			var entity = new FirmComponentFirmFileEntity()
			{
				FirmComponentId = model.FirmComponentId,
				FirmFileId = model.FirmFileId,
				SetId = model.SetId
			};

			return entity;

		}

		public static FirmDelivery EntityToModel(FirmDeliveryEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			return new FirmDelivery()
			{
				DeliveryId = entity.DeliveryId,
				DeviceProductCode = entity.DeviceProductCode,
				ResultDetail = entity.ResultDetail,
				DeliveryStartTime = entity.DeliveryStartTime,
				UpdateStartTime = entity.UpdateStartTime,
				DeliveryEndTime = entity.DeliveryEndTime,
				DeliveryEndDeviceTime = entity.DeliveryEndDeviceTime
			};
		}

		public static FirmDeliveryEntity ModelToEntity(FirmDelivery model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// Keyed by DeliveryId alone. DeviceProductCode and ResultDetail fall back to empty
			// strings when null, while the four time values are copied as they are.
			var entity = db.GetFirmDelivery(model.DeliveryId);
			if (entity == null)
			{
				entity = new FirmDeliveryEntity();
				entity.DeliveryId = model.DeliveryId;
			}

			entity.DeviceProductCode = model.DeviceProductCode ?? "";
			entity.ResultDetail = model.ResultDetail ?? "";
			entity.DeliveryStartTime = model.DeliveryStartTime;
			entity.UpdateStartTime = model.UpdateStartTime;
			entity.DeliveryEndTime = model.DeliveryEndTime;
			entity.DeliveryEndDeviceTime = model.DeliveryEndDeviceTime;

			return entity;

		}
		public static DTO.MA.FirmDeliveryBase EntityToModel(FirmDeliveryBaseEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			// The target is the DTO.MA type rather than a model type. Its underscore-prefixed
			// members receive the entity's TimeSettingsType, OperatorTypeRsv, OperatorTypeCan and
			// Status columns directly.
			return new DTO.MA.FirmDeliveryBase()
			{
				DeliveryId = entity.DeliveryId,
				SerialNumber = entity.SerialNumber,
				FirmGroupName = entity.FirmGroupName,
				BaseSetId = entity.BaseSetId,
				FirmInfo = entity.FirmInfo,
				FirmLabel = entity.FirmLabel,
				_TimeSettingsType = entity.TimeSettingsType,
				DeliveryTime = entity.DeliveryTime,
				DeliveryDeviceTime = entity.DeliveryDeviceTime,
				_OperatorTypeRsv = entity.OperatorTypeRsv,
				_OperatorTypeCan = entity.OperatorTypeCan,
				_Status = entity.Status,
				ResultCode = entity.ResultCode,
			};
		}

		public static FirmDeliveryBaseEntity ModelToEntity(DTO.MA.FirmDeliveryBase model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// Looked up by DeliveryId, after which every other column is overwritten from the
			// model. FirmGroupName, FirmInfo and FirmLabel turn null into empty strings, while
			// SerialNumber, BaseSetId, times and codes are copied as given.
			var entity = db.GetFirmDeliveryBase(model.DeliveryId);
			if (entity == null)
			{
				entity = new FirmDeliveryBaseEntity();
				entity.DeliveryId = model.DeliveryId;
			}

			entity.SerialNumber = model.SerialNumber;
			entity.FirmGroupName = model.FirmGroupName ?? "";
			entity.BaseSetId = model.BaseSetId;
			entity.FirmInfo = model.FirmInfo ?? "";
			entity.FirmLabel = model.FirmLabel ?? "";
			entity.TimeSettingsType = model._TimeSettingsType;
			entity.DeliveryTime = model.DeliveryTime;
			entity.DeliveryDeviceTime = model.DeliveryDeviceTime;
			entity.OperatorTypeRsv = model._OperatorTypeRsv;
			entity.OperatorTypeCan = model._OperatorTypeCan;
			entity.Status = model._Status;
			entity.ResultCode = model.ResultCode;

			return entity;

		}

		public static FirmDeliveryComponent EntityToModel(FirmDeliveryComponentEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			return new FirmDeliveryComponent()
			{
				DeliveryId = entity.DeliveryId,
				FirmType = entity.FirmType,
				SetId = entity.SetId,
				FirmVersionCur = entity.FirmVersionCur,
				FirmVersionRsv = entity.FirmVersionRsv,
				FirmVersionUpd = entity.FirmVersionUpd,
				IsDownloadTarget = entity.IsDownloadTarget,
				IsValidFirmComponent = entity.IsValidFirmComponent,
				NoDlFlag = entity.NoDlFlag,
			};
		}

		public static FirmDeliveryComponentEntity ModelToEntity(FirmDeliveryComponent model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// The lookup takes delivery id, firm type and set id together. A new entity gets all
			// three keys, and each of the three version strings is stored as an empty string when
			// null.
			var entity = db.GetFirmDeliveryComponent(model.DeliveryId, model.FirmType, model.SetId);
			if (entity == null)
			{
				entity = new FirmDeliveryComponentEntity();
				entity.DeliveryId = model.DeliveryId;
				entity.FirmType = model.FirmType;
				entity.SetId = model.SetId;
			}

			entity.FirmVersionCur = model.FirmVersionCur ?? "";
			entity.FirmVersionRsv = model.FirmVersionRsv ?? "";
			entity.FirmVersionUpd = model.FirmVersionUpd ?? "";
			entity.IsDownloadTarget = model.IsDownloadTarget;
			entity.IsValidFirmComponent = model.IsValidFirmComponent;
			entity.NoDlFlag = model.NoDlFlag;

			return entity;

		}

		public static FirmDeliveryStatusInfo ConvertToModel(FirmDeliveryComponentEntity entity)
		{
			// Combines a delivery component with its parent delivery. Every delivery-level field
			// comes from the FirmDeliveryBase navigation property, which must be loaded, and only
			// FirmType and FirmVersionRsv come from the component itself.
			return new FirmDeliveryStatusInfo()
			{
				DeliveryId = entity.FirmDeliveryBase.DeliveryId,
				Serialnumber = entity.FirmDeliveryBase.SerialNumber,
				FirmGroupName = entity.FirmDeliveryBase.FirmGroupName,
				BaseSetId = entity.FirmDeliveryBase.BaseSetId,
				FirmInfo = entity.FirmDeliveryBase.FirmInfo,
				FirmLabel = entity.FirmDeliveryBase.FirmLabel,
				_TimeSettingsType = entity.FirmDeliveryBase.TimeSettingsType,
				DeliveryTime = entity.FirmDeliveryBase.DeliveryTime,
				DeliveryDeviceTime = entity.FirmDeliveryBase.DeliveryDeviceTime,
				_OperatorTypeRsv =entity.FirmDeliveryBase.OperatorTypeRsv,
				_OperatorTypeCan = entity.FirmDeliveryBase.OperatorTypeCan,
				_Status = entity.FirmDeliveryBase.Status,
				ResultCode = entity.FirmDeliveryBase.ResultCode,
				FirmType = entity.FirmType,
				FirmVersionRsv =entity.FirmVersionRsv,
			};
		}

		public static FirmFamilyKind EntityToModel(FirmFamilyKindEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			return new FirmFamilyKind()
			{
				BaseSetId = entity.BaseSetId,
				FirmVersion = entity.FirmVersion,
				FamilyAttribute = entity.FamilyAttribute
			};
		}

		public static FirmFamilyKindEntity ModelToEntity(FirmFamilyKind model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// Keyed by BaseSetId alone. FirmVersion and FamilyAttribute are overwritten on both
			// found and new entities, with no empty-string fallback.
			var entity = db.GetFirmFamilyKind(model.BaseSetId);
			if (entity == null)
			{
				entity = new FirmFamilyKindEntity();
				entity.BaseSetId = model.BaseSetId;
			}

			entity.FirmVersion = model.FirmVersion;
			entity.FamilyAttribute = model.FamilyAttribute;

			return entity;

		}

		public static FirmFamilyKindEntity ModelToEntity(FirmFamilyKind model)
		{
			if (model == null)
			{
				return null;
			}

			// Builds a new entity without consulting the database; values are copied exactly.
			var entity = new FirmFamilyKindEntity()
			{
				BaseSetId = model.BaseSetId,
				FirmVersion = model.FirmVersion,
				FamilyAttribute = model.FamilyAttribute,
			};

			return entity;

		}

		public static SelectedAdditionalSet EntityToModel(SelectedAdditionalSetEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			return new SelectedAdditionalSet()
			{
				DeliveryId = entity.DeliveryId,
				AdditionalSetId = entity.AdditionalSetId,
				FirmInfo = entity.FirmInfo,
				FirmLabel = entity.FirmLabel
			};
		}

		public static SelectedAdditionalSetEntity ModelToEntity(SelectedAdditionalSet model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// Identified by the delivery and additional set ids together. FirmInfo and FirmLabel
			// are the only columns copied, and a null in either becomes an empty string.
			var entity = db.GetSelectedAdditionalSet(model.DeliveryId, model.AdditionalSetId);
			if (entity == null)
			{
				entity = new SelectedAdditionalSetEntity();
				entity.DeliveryId = model.DeliveryId;
				entity.AdditionalSetId = model.AdditionalSetId;
			}

			entity.FirmInfo = model.FirmInfo ?? "";
			entity.FirmLabel = model.FirmLabel ?? "";

			return entity;

		}

		public static UpdateRule EntityToModel(UpdateRuleEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			return new UpdateRule()
			{
				BaseSetId = entity.BaseSetId,
				RuleId = entity.RuleId,
				FirmGroupVersion = entity.FirmGroupVersion,
			};
		}

		public static UpdateRuleEntity ModelToEntity(UpdateRule model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// The lookup uses RuleId only. BaseSetId and FirmGroupVersion are overwritten, even on
			// an existing rule.
			var entity = db.GetUpdateRule(model.RuleId);
			if (entity == null)
			{
				entity = new UpdateRuleEntity();
				entity.RuleId = model.RuleId;
			}

			entity.BaseSetId = model.BaseSetId;
			entity.FirmGroupVersion = model.FirmGroupVersion;

			return entity;

		}

		public static UpdateRuleEntity ModelToEntity(UpdateRule model)
		{
			if (model == null)
			{
				return null;
			}

			var entity = new UpdateRuleEntity()
			{
				RuleId = model.RuleId,
				BaseSetId = model.BaseSetId,
				FirmGroupVersion = model.FirmGroupVersion,
			};

			return entity;

		}

		public static UpdateWay EntityToModel(UpdateWayEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			return new UpdateWay()
			{
				DeliveryId = entity.DeliveryId,
				UpdateId = entity.UpdateId,
				Value = entity.Value,
			};
		}

		public static UpdateWayEntity ModelToEntity(UpdateWay model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// Keyed by delivery id and update id, and only Value is copied, so a found entity
			// keeps its keys and takes the new value.
			var entity = db.GetUpdateWay(model.DeliveryId, model.UpdateId);
			if (entity == null)
			{
				entity = new UpdateWayEntity();
				entity.DeliveryId = model.DeliveryId;
				entity.UpdateId = model.UpdateId;
			}

			entity.Value = model.Value;

			return entity;

		}

		public static RuleFile EntityToModel(RuleFileEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			return new RuleFile()
			{
				BaseSetId = entity.BaseSetId,
				FormatVersion = entity.FormatVersion,
				AllUpdate = entity.AllUpdate,
				ExportTime = entity.ExportTime,
			};
		}

		public static RuleFileEntity ModelToEntity(RuleFile model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// Keyed by BaseSetId. FormatVersion, AllUpdate and ExportTime are replaced on found
			// and new entities alike, with no null-to-empty substitution.
			var entity = db.GetRuleFile(model.BaseSetId);
			if (entity == null)
			{
				entity = new RuleFileEntity();
				entity.BaseSetId = model.BaseSetId;
			}

			entity.FormatVersion = model.FormatVersion;
			entity.AllUpdate = model.AllUpdate;
			entity.ExportTime = model.ExportTime;

			return entity;

		}

		public static RuleFileEntity ModelToEntity(RuleFile model)
		{
			if (model == null)
			{
				return null;
			}

			// Always a new entity with the same unmodified values; no lookup is made.
			var entity = new RuleFileEntity()
			{
				BaseSetId = model.BaseSetId,
				FormatVersion = model.FormatVersion,
				AllUpdate = model.AllUpdate,
				ExportTime = model.ExportTime,
			};

			return entity;

		}

		public static ComparisonFirmTypeOption EntityToModel(ComparisonFirmTypeOptionEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			return new ComparisonFirmTypeOption()
			{
				DeviceProductCode = entity.DeviceProductCode,
				FirmType = entity.FirmType,
				_FirmTypeKind = entity.FirmTypeKind
			};
		}

		public static ComparisonFirmTypeOptionEntity ModelToEntity(ComparisonFirmTypeOption model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// The lookup passes FirmType as given together with the model's FirmTypeKind member. A
			// new entity instead stores FirmType with null turned into an empty string and takes
			// _FirmTypeKind. Nothing is copied onto a found entity; the model's values only fill a
			// newly created one.
			var entity = db.GetComparisonFirmTypeOption(model.DeviceProductCode, model.FirmType, model.FirmTypeKind);
			if (entity == null)
			{
				entity = new ComparisonFirmTypeOptionEntity()
				{
					DeviceProductCode = model.DeviceProductCode,
					FirmType = model.FirmType ?? "",
					FirmTypeKind = model._FirmTypeKind
				};
			}

			return entity;

		}

		public static ComparisonFirmTypeOptionEntity ModelToEntity(ComparisonFirmTypeOption model)
		{
			if (model == null)
			{
				return null;
			}

			// Builds a new entity with the same empty-string fallback for FirmType, without a
			// lookup.
			var entity = new ComparisonFirmTypeOptionEntity()
			{
				DeviceProductCode = model.DeviceProductCode,
				FirmType = model.FirmType ?? "",
				FirmTypeKind = model._FirmTypeKind
			};

			return entity;

		}

		public static FirmComponent EntityToModel(FirmComponentEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			return new FirmComponent()
			{
				FirmComponentId = entity.FirmComponentId,
				SetId = entity.SetId,
				FirmType = entity.FirmType,
				FirmVersion = entity.FirmVersion,
				NoDlFlag = entity.NoDlFlag
			};
		}

		public static FirmComponentEntity ModelToEntity(FirmComponent model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// Keyed by FirmComponentId. FirmType and FirmVersion are stored as empty strings when
			// null, while SetId and NoDlFlag are copied unchanged.
			var entity = db.GetFirmComponent(model.FirmComponentId);
			if (entity == null)
			{
				entity = new FirmComponentEntity();
				entity.FirmComponentId = model.FirmComponentId;
			}

			entity.SetId = model.SetId;
			entity.FirmType = model.FirmType ?? "";
			entity.FirmVersion = model.FirmVersion ?? "";
			entity.NoDlFlag = model.NoDlFlag;

			return entity;

		}

		public static FirmComponentEntity ModelToEntity(FirmComponent model)
		{
			if (model == null)
			{
				return null;
			}

			var entity = new FirmComponentEntity()
			{
				FirmComponentId = model.FirmComponentId,
				SetId = model.SetId,
				FirmType = model.FirmType ?? "",
				FirmVersion = model.FirmVersion ?? "",
				NoDlFlag = model.NoDlFlag
			};

			return entity;

		}

		public static CompatibilityInfo EntityToModel(CompatibilityInfoEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			// The model members _Id and _Value carry the entity's Id and Value columns.
			return new CompatibilityInfo()
			{
				BaseSetId = entity.BaseSetId,
				_Id = entity.Id,
				_Value = entity.Value
			};
		}

		public static CompatibilityInfoEntity ModelToEntity(CompatibilityInfo model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// The pair BaseSetId and _Id selects the entity, and only Value is overwritten.
			var entity = db.GetCompatibilityInfo(model.BaseSetId, model._Id);
			if (entity == null)
			{
				entity = new CompatibilityInfoEntity();
				entity.BaseSetId = model.BaseSetId;
				entity.Id = model._Id;
			}

			entity.Value = model._Value;

			return entity;

		}

		public static CompatibilityInfoEntity ModelToEntity(CompatibilityInfo model)
		{
			if (model == null)
			{
				return null;
			}

			var entity = new CompatibilityInfoEntity()
			{
				BaseSetId = model.BaseSetId,
				Id = model._Id,
				Value = model._Value
			};

			return entity;

		}

		public static BaseSet EntityToModel(BaseSetEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			return new BaseSet()
			{
				BaseSetId = entity.BaseSetId,
				FirmGroupId = entity.FirmGroupId,
				FirmInfo = entity.FirmInfo,
				FirmLabel = entity.FirmLabel,
				_Status = entity.Status,
				_Protocol = entity.Protocol,
				UpdateCount = entity.UpdateCount,
				UpdateCountDataBand = entity.UpdateCountDataBand
			};
		}

		public static BaseSetEntity ModelToEntity(BaseSet model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// Keyed by BaseSetId, with every other column overwritten. FirmInfo and FirmLabel
			// become empty strings when null, so a model with those unset clears them on a found
			// entity.
			var entity = db.GetBaseSet(model.BaseSetId);
			if (entity == null)
			{
				entity = new BaseSetEntity();
				entity.BaseSetId = model.BaseSetId;
			}

			entity.FirmGroupId = model.FirmGroupId;
			entity.FirmInfo = model.FirmInfo ?? "";
			entity.FirmLabel = model.FirmLabel ?? "";
			entity.Status = model._Status;
			entity.Protocol = model._Protocol;
			entity.UpdateCount = model.UpdateCount;
			entity.UpdateCountDataBand = model.UpdateCountDataBand;

			return entity;

		}

		public static BaseSetEntity ModelToEntity(BaseSet model)
		{
			if (model == null)
			{
				return null;
			}

			// Applies the same null-to-empty rules as the DbAccessor overload, but always to a new
			// entity.
			var entity = new BaseSetEntity()
			{
				BaseSetId = model.BaseSetId,
				FirmGroupId = model.FirmGroupId,
				FirmInfo = model.FirmInfo ?? "",
				FirmLabel = model.FirmLabel ?? "",
				Status = model._Status,
				Protocol = model._Protocol,
				UpdateCount = model.UpdateCount,
				UpdateCountDataBand = model.UpdateCountDataBand
			};

			return entity;

		}

		public static AdditionalSet EntityToModel(AdditionalSetEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			return new AdditionalSet()
			{
				AdditionalSetId = entity.AdditionalSetId,
				BaseSetId = entity.BaseSetId,
				FirmInfo = entity.FirmInfo,
				FirmLabel = entity.FirmLabel,
				UpdateCount = entity.UpdateCount,
			};
		}

		public static AdditionalSetEntity ModelToEntity(AdditionalSet model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// Keyed by AdditionalSetId. Unlike the BaseSet mapping, FirmInfo and FirmLabel are
			// copied without empty-string substitution, so a null in the model reaches the entity
			// as null.
			var entity = db.GetAdditionalSet(model.AdditionalSetId);
			if (entity == null)
			{
				entity = new AdditionalSetEntity();
				entity.AdditionalSetId = model.AdditionalSetId;
			}

			entity.BaseSetId = model.BaseSetId;
			entity.FirmInfo = model.FirmInfo;
			entity.FirmLabel = model.FirmLabel;
			entity.UpdateCount = model.UpdateCount;

			return entity;

		}

		public static AdditionalSetEntity ModelToEntity(AdditionalSet model)
		{
			if (model == null)
			{
				return null;
			}

			// Builds a new entity with values copied exactly, nulls included, and no lookup.
			var entity = new AdditionalSetEntity()
			{
				AdditionalSetId = model.AdditionalSetId,
				BaseSetId = model.BaseSetId,
				FirmInfo = model.FirmInfo,
				FirmLabel = model.FirmLabel,
				UpdateCount = model.UpdateCount,
			};

			return entity;

		}

		public static CurrentFirmComponent EntityToModel(CurrentFirmComponentEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			return new CurrentFirmComponent()
			{
				SerialNumber = entity.SerialNumber,
				FirmType = entity.FirmType,
				FirmName = entity.FirmName,
				FirmVersion = entity.FirmVersion
			};
		}

		public static CurrentFirmComponentEntity ModelToEntity(CurrentFirmComponent model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// The entity is identified by serial number and firm type. FirmName becomes an empty
			// string when null, whereas FirmVersion is copied as given.
			var entity = db.GetCurrentFirmComponent(model.SerialNumber, model.FirmType);
			if (entity == null)
			{
				entity = new CurrentFirmComponentEntity();
				entity.SerialNumber = model.SerialNumber;
				entity.FirmType = model.FirmType;
			}

			entity.FirmName = model.FirmName ?? "";
			entity.FirmVersion = model.FirmVersion;

			return entity;

		}

		public static FirmFile EntityToModel(FirmFileEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			return new FirmFile()
			{
				FirmFileId = entity.FirmFileId,
				FirmGroupId = entity.FirmGroupId,
				FilePath = entity.FilePath,
				FileSize = entity.FileSize,
				FileHashCode = entity.FileHashCode,
			};
		}

		public static FirmFileEntity ModelToEntity(FirmFile model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// Keyed by FirmFileId. Group id, path, size and hash are copied as given, so a found
			// entity takes all of the model's values.
			var entity = db.GetFirmFile(model.FirmFileId);
			if (entity == null)
			{
				entity = new FirmFileEntity();
				entity.FirmFileId = model.FirmFileId;
			}

			entity.FirmGroupId = model.FirmGroupId;
			entity.FilePath = model.FilePath;
			entity.FileSize = model.FileSize;
			entity.FileHashCode = model.FileHashCode;

			return entity;

		}

		public static FirmFileEntity ModelToEntity(FirmFile model)
		{
			if (model == null)
			{
				return null;
			}

			var entity = new FirmFileEntity()
			{
				FirmFileId = model.FirmFileId,
				FirmGroupId = model.FirmGroupId,
				FilePath = model.FilePath,
				FileSize = model.FileSize,
				FileHashCode = model.FileHashCode
			};

			return entity;

		}

		public static FirmGroup EntityToModel(FirmGroupEntity entity)
		{
			if (entity == null)
			{
				return null;
			}

			return new FirmGroup()
			{
				FirmGroupId = entity.FirmGroupId,
				FirmGroupName = entity.FirmGroupName,
				FirmGroupVersion = entity.FirmGroupVersion,
				FileDir = entity.FileDir,
				FileExists = entity.FileExists,
			};
		}

		public static FirmGroupEntity ModelToEntity(FirmGroup model, DbAccessor db)
		{
			if (model == null)
			{
				return null;
			}

			// Keyed by FirmGroupId. Only FileDir gets the null-to-empty fallback, while
			// FirmGroupName, FirmGroupVersion and FileExists are copied as given.
			var entity = db.GetFirmGroup(model.FirmGroupId);
			if (entity == null)
			{
				entity = new FirmGroupEntity();
				entity.FirmGroupId = model.FirmGroupId;
			}

			entity.FirmGroupName = model.FirmGroupName;
			entity.FirmGroupVersion = model.FirmGroupVersion;
			entity.FileDir = model.FileDir ?? "";
			entity.FileExists = model.FileExists;

			return entity;

		}

		public static FirmGroupEntity ModelToEntity(FirmGroup model)
		{
			if (model == null)
			{
				return null;
			}

			// Always a new entity, with FileDir stored as an empty string when null.
			var entity = new FirmGroupEntity()
			{
				FirmGroupId = model.FirmGroupId,
				FirmGroupName = model.FirmGroupName,
				FirmGroupVersion = model.FirmGroupVersion,
				FileDir = model.FileDir ?? "",
				FileExists = model.FileExists
			};

			return entity;

		}

	}

}
