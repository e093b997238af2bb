/*
 * Converts firmware registration data in both directions between the in-program FirmFileManageUtil
 * model and the CUploadFirmInfoData transfer model. ConvertIntoFileData flattens the manager's
 * target and past version rules, device output tables, base set files, warning result, log headers
 * and folders into plain lists. ConvertIntoProgramData rebuilds a manager from such data, and each
 * private helper converts one nested part for one of these two entry points. The round trip
 * depends on markers that both directions agree on: a null UpdateFlag marks the target rule,
 * TargetFirmFlag marks the target version file, and a warning result of -1 means nothing is
 * displayed. Both public methods log start and end and rethrow any failure as a CdsException.
 */
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Common;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BaseSet = Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm.BaseSet;
using AdditionalSet = Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm.AdditionalSet;
using BaseSetInfo = Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Common.BaseSetInfo;
using FirmGroup = Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm.FirmGroup;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.FirmManager
{
	/// <summary>
	/// The two private constants tag the registered and target entries of the warning kind list.
	/// ConvertIntoFirmKindWarnInfo writes these tags and its reverse overload searches for them, so
	/// the values must stay the same in both directions.
	/// </summary>
	public static class DataConvertManager
	{
		/// <summary>登録ファーム種 </summary>
		private const int REGISTER_FIRM_KIND_INFO = 0;
		/// <summary>配信ファーム種 </summary>
		private const int TARGET_FIRM_KIND_INFO = 1;
		/// <summary>ロガー </summary>
		private static Logger s_logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// ファームファイル管理情報を`CUploadFirmInfoData型にコンバート
		/// </summary>
		/// <param name="i_firmFileManageUtil">コンバート対象のファームファイル管理情報</param>
		/// <returns>コンバートして取得した`CUploadFirmInfoData</returns>
		/// <exception cref="CdsException">
		/// ConvertIntoFileData Failed.
		/// </exception>
		public static CUploadFirmInfoData ConvertIntoFileData(FirmFileManageUtil i_firmFileManageUtil)
		{
			// Every step of the conversion runs inside this try, so any exception raised while
			// reading the source reaches the caller as a CdsException with the original as its
			// inner exception.
			try
			{
				// The finally block writes the matching End entry on both the success path and the
				// failure path.
				s_logger.Info("Start {0}", MethodBase.GetCurrentMethod().Name);
				// RuleFileInfo is created here because the following lines assign its members
				// directly.
				var converIntoData = new CUploadFirmInfoData
				{
					RuleFileInfo = new RuleFileInfo(),
				};
				// ルールファイル出力情報を変換
				converIntoData.RuleFileInfo.FormatVersion = i_firmFileManageUtil.RuleInfo.FormatVersion;
				converIntoData.RuleFileInfo.AttributeAllUpdate = i_firmFileManageUtil.RuleInfo.AllUpdateAttribute;
				// The confirm date is read from OutTypeInfo rather than RuleInfo, and
				// ConvertIntoProgramData puts it back into OutTypeInfo.
				converIntoData.RuleFileInfo.ComfirmDate = i_firmFileManageUtil.OutTypeInfo.ConfirmDate;
				// The target rule is given a null UpdateFlag, and the reverse conversion uses that
				// null to tell it apart from the past rules, which always carry a value.
				var targetRuleInfo = new UpdateRuleInfo
				{
					FirmGroupVersion = i_firmFileManageUtil.TargetVersionRuleInfo.GrpVersion,
					UpdateFlag = null,
				};
				// The target rule goes first in the list.
				converIntoData.RuleFileInfo.UpdateRuleInfoList = new List<UpdateRuleInfo> { targetRuleInfo };
				// Past rules are appended in their source order with their own flags. For example,
				// target version 3 with past rules 1 (true) and 2 (false) gives the list [3:null,
				// 1:true, 2:false].
				converIntoData.RuleFileInfo.UpdateRuleInfoList.AddRange(
					i_firmFileManageUtil.PastVersionRuleInfoList.ConvertAll(
						ruleInfo => new UpdateRuleInfo
						{
							FirmGroupVersion = ruleInfo.GrpVersion,
							UpdateFlag = ruleInfo.UpdateFlag,
						}));
				// 機種一覧出力情報（出力対象情報）を変換
				converIntoData.DeviceProductForRegistInfoList =
					ConvertIntoDeviceProductForRegistInfoList(i_firmFileManageUtil.OutTypeInfo.OutFirmTypeDataBandInfoList);
				// ベースセット登録情報を変換
				converIntoData.FirmInfoList = new List<FirmInfo>
				{
					ConvertIntoFirmInfo(i_firmFileManageUtil.TargetVerFileUtil)
				};
				// When PastVerFileUtil is null, FirmInfoList holds only the target entry.
				if (i_firmFileManageUtil.PastVerFileUtil != null)
				{
					// Past version files follow the target entry. Each one keeps its TargetFlag
					// inside FirmVersionFileInfo, and the reverse conversion uses that flag to
					// split them again.
					converIntoData.FirmInfoList.AddRange(i_firmFileManageUtil.PastVerFileUtil.Select(ConvertIntoFirmInfo));
				}
				// 前方互換フェーズ取得情報に取得した前方互換フィルを設定
				converIntoData.DisplayCompatibleFlag = i_firmFileManageUtil.ForwardCompatibleFlag;
				// ファーム種警告情報を変換
				converIntoData.FirmKindWarnInfo =
					ConvertIntoFirmKindWarnInfo(i_firmFileManageUtil.ContentsListFile.FirmKindWarnResult);
				// ログヘッダ情報を変換
				converIntoData.LogHeaderInfoList = i_firmFileManageUtil.FirmTypeKindLogHeader.ToList()
					.ConvertAll(logHeaderData =>
						new LogHeaderInfo
						{
							FirmwareKind = logHeaderData.Key,
							LogHeader = logHeaderData.Value,
						});
				// フォルダ情報を変換
				converIntoData.FolderInfo = new FolderInfo
				{
					WebSharedFolder = i_firmFileManageUtil.WebFolder,
					TempFolder = i_firmFileManageUtil.TempFolder,
				};
				// Log headers become a list with one entry per dictionary pair, in the
				// dictionary's enumeration order. The temp and web folders are copied without
				// change.
				return converIntoData;
			}
			catch (Exception ex)
			{
				// Any error is logged by method name and then wrapped with the same severity, code
				// and message pattern that ConvertIntoProgramData uses.
				s_logger.Error("Failed {0}", MethodBase.GetCurrentMethod().Name);
				throw new CdsException("E",
						83886080L,
						"ConvertIntoFileData Failed.", ex);
			}
			finally
			{
				s_logger.Info("End {0}", MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// ConvertIntoFileData関数にてファームファイル管理情報から
		/// ベースセット登録情報を`CFirmInfo型に変換
		/// </summary>
		/// <param name="i_versionFileUtil">コンバート対象のベースセット情報</param>
		/// <returns>コンバートして取得した`CFirmInfo</returns>
		private static FirmInfo ConvertIntoFirmInfo(VersionFileUtil i_versionFileUtil)
		{
			// Every value comes from FirmData except TargetFlag and RegistInfoChangeType. Those
			// two live on the VersionFileUtil itself and are nested into FirmVersionFileInfo so
			// the reverse conversion can restore them.
			FirmRegInfoData firmData = i_versionFileUtil.FirmData;

			// The base set's own RuleInfoList is not copied. ConvertIntoBaseSetInfo rebuilds it
			// later from the shared update rule list. Additional sets carry no UpdateCountDataBand
			// and no device list.
			return new FirmInfo
			{
				// フォルダ情報
				FirmGroupId = firmData.FirmGroupInfo.FirmGroupId,
				FirmGroupName = firmData.FirmGroupInfo.FirmGroupName,
				FirmGroupVersion = firmData.FirmGroupInfo.FirmGroupVersion,
				BaseSetInfo = new BaseSetInfo
				{
					BaseSetId = firmData.BasesetInfo.BaseSetId,
					FirmInfo = firmData.BasesetInfo.FirmInfo,
					FirmLabel = firmData.BasesetInfo.FirmLabel,
					UpdateCount = firmData.BasesetInfo.UpdateCount,
					UpdateCountDataBand = firmData.BasesetInfo.UpdateCountDataBand,
					FirmFilePath = firmData.BasesetInfo.FirmFilePath,
					FirmVersionFileInfo = new FirmVersionFileInfo
					{
						TargetFirmFlag = i_versionFileUtil.TargetFlag,
						ChangeType = i_versionFileUtil.RegistInfoChangeType,
					},
					FirmComponentInfoList = firmData.BasesetInfo.FirmInfoList.ToList()
						.ConvertAll(versionData =>
							new FirmComponentInfo
							{
								FirmType = versionData.FirmType,
								FirmVersion = versionData.Version,
								NoDlFlag = versionData.NoDlFlag,
								FilePath = versionData.FileName,
							}),
					DeviceProductInfoList = firmData.BasesetInfo.DeviceProductInfoList.ToList()
						.ConvertAll(deviceData =>
							new DeviceProductInfo
							{
								DeviceProductCode = deviceData.DeviceProductCode,
								DataBandFrom = deviceData.DataBandFrom,
								DataBandTo = deviceData.DataBandTo,
							}),
				},
				AddSetInfoList = firmData.BasesetInfo.AdditionaSetList.Select(addSetData => new AddSetInfo
				{
					AddSetId = addSetData.AdditionalSetId,
					FirmInfo = addSetData.FirmInfo,
					FirmLabel = addSetData.FirmLabel,
					UpdateCount = addSetData.UpdateCount,
					FirmFilePath = addSetData.FirmFilePath,
					FirmComponetInfoList = addSetData
						.FirmInfoList.ToList()
						.ConvertAll(versionData =>
							new FirmComponentInfo
							{
								FirmType = versionData.FirmType,
								FirmVersion = versionData.Version,
								NoDlFlag = versionData.NoDlFlag,
								FilePath = versionData.FileName,
							})
				}).ToList(),
			};
		}

		/// <summary>
		/// ConvertInto関数にて機種一覧出力情報（出力対象情報）を`CDeviceProductForRegistInfoに変換
		/// </summary>
		/// <param name="i_deviceProductRegistInfo">コンバート対象の機種一覧出力情報（出力対象情報)</param>
		/// <returns>コンバートして取得した`CDeviceProductForRegistInfoのリスト</returns>
		private static List<DeviceProductForRegistInfo> ConvertIntoDeviceProductForRegistInfoList(
			IEnumerable<DeviceProductRegistInfo> i_deviceProductRegistInfo)
		{
			// Each device entry's OutFirmTypeTable, a map from kind to a list of firm types, is
			// flattened into one list of kind/type pairs. For example, {OutType: [A, B],
			// ExcludeCompare: [C]} becomes (OutType, A), (OutType, B), (ExcludeCompare, C). A key
			// whose list is empty produces no pairs, so that key does not return after a round
			// trip.
			return i_deviceProductRegistInfo.Select(deviceRegistInfo =>
				new DeviceProductForRegistInfo
				{
					DeviceProductCode = deviceRegistInfo.DeviceProductInfo.DeviceProductCode,
					DataBandFrom = deviceRegistInfo.DeviceProductInfo.DataBandFrom,
					DataBandTo = deviceRegistInfo.DeviceProductInfo.DataBandTo,
					RegistFlag = deviceRegistInfo.RegistFlag,
					TargetFirmCount = deviceRegistInfo.TargetFirmCount,
					NotTargetFirmCount = deviceRegistInfo.NotTargetFirmCount,
					OutFirmTypeInfoList = deviceRegistInfo.OutFirmTypeTable.SelectMany(dic =>
						dic.Value.Select(firmType => new OutFirmTypeInfo
						{
							FirmTypeKind = dic.Key,
							FirmType = firmType,
						})).ToList()
				}).ToList();
		}

		/// <summary>
		/// ConvertIntoFileData関数にて警告情報を`CFirmKindWarnInfo型に変換
		/// </summary>
		/// <param name="i_firmKindWarnResult">コンバート対象の警告情報</param>
		/// <returns>コンバートして取得した`CFirmKindWarnInfo</returns>
		private static FirmKindWarnInfo ConvertIntoFirmKindWarnInfo(FirmKindWarnResult i_firmKindWarnResult)
		{
			// When IsDisplay is false, the result is stored as -1 and Result itself is dropped.
			// The reverse conversion reads -1 as not displayed, so a displayed Result of -1 comes
			// back as hidden.
			return new FirmKindWarnInfo()
			{
				FirmKindWarnResult = i_firmKindWarnResult.IsDisplay ? i_firmKindWarnResult.Result : -1,
				FirmwareKindInfoList = new List<FirmwareKindInfo>()
				{
					new FirmwareKindInfo
					{
						// The list always holds two entries: the registered info tagged 0 and the
						// target info tagged 1. The reverse conversion finds them by tag, not by
						// position.
						FirmwareKind = REGISTER_FIRM_KIND_INFO,
						FirmwareVersion = i_firmKindWarnResult.RegistFirmKindInfo.FirmVersion,
						FamilyAttribute = i_firmKindWarnResult.RegistFirmKindInfo.FamilyAttribute,
						FirmwareSeriesId = i_firmKindWarnResult.RegistFirmKindInfo.FirmSeriesId
					},
					new FirmwareKindInfo
					{
						FirmwareKind = TARGET_FIRM_KIND_INFO,
						FirmwareVersion = i_firmKindWarnResult.TargetFirmKindInfo.FirmVersion,
						FamilyAttribute = i_firmKindWarnResult.TargetFirmKindInfo.FamilyAttribute,
						FirmwareSeriesId = i_firmKindWarnResult.TargetFirmKindInfo.FirmSeriesId
					}
				}
			};
		}

		/// <summary>
		/// ファームファイル管理情報を`CUploadFirmInfoData型にコンバート
		/// </summary>
		/// <param name="i_uploadFirmInfoData">コンバート対象のファームファイル管理情報</param>
		/// <returns>コンバートして取得した`CUploadFirmInfoData</returns>
		/// <exception cref="CdsException">
		/// ConvertIntoProgramData Failed.
		/// </exception>
		public static FirmFileManageUtil ConvertIntoProgramData(CUploadFirmInfoData i_uploadFirmInfoData)
		{
			// As in ConvertIntoFileData, any exception in the rebuild surfaces as a CdsException
			// wrapping the original.
			try
			{
				s_logger.Info("Start {0}", MethodBase.GetCurrentMethod().Name);
				// The temp folder is passed to the constructor, while the web folder is assigned
				// at the end. PastVersionRuleInfoList starts empty so the loop below can append to
				// it.
				var converIntoData = new FirmFileManageUtil(i_uploadFirmInfoData.FolderInfo.TempFolder)
				{
					RuleInfo = new FirmFileManageUtil.RulefileInfo
					{
						// ルールファイル出力情報を変換
						FormatVersion = i_uploadFirmInfoData.RuleFileInfo.FormatVersion,
						AllUpdateAttribute = i_uploadFirmInfoData.RuleFileInfo.AttributeAllUpdate
					},
					OutTypeInfo = new FirmFileManageUtil.OutFirmTypeInfo
					{
						ConfirmDate = i_uploadFirmInfoData.RuleFileInfo.ComfirmDate
					},
					PastVersionRuleInfoList = new List<FirmFileManageUtil.PastVerRuleInfo>(),
				};
				// A rule with a null flag becomes the target rule, and every other rule is added
				// to the past list in order. If several rules have a null flag, the last one wins;
				// if none does, TargetVersionRuleInfo is left as the constructor set it.
				foreach (UpdateRuleInfo ruleInfo in i_uploadFirmInfoData.RuleFileInfo.UpdateRuleInfoList)
				{
					if (!ruleInfo.UpdateFlag.HasValue)
					{
						// 対象バージョンの更新ルールを変換
						converIntoData.TargetVersionRuleInfo = new FirmFileManageUtil.TargetVerRuleInfo
						{
							GrpVersion = ruleInfo.FirmGroupVersion,
							BaseSetInfo = null,
						};
						// The continue keeps the target rule out of the past list.
						continue;
					}
					// 指定外のバージョンの更新ルールを変換
					var converIntoPastRuleInfo = new FirmFileManageUtil.PastVerRuleInfo
					{
						GrpVersion = ruleInfo.FirmGroupVersion,
						UpdateFlag = ruleInfo.UpdateFlag.Value,
						BaseSetInfo = null,
					};
					// BaseSetInfo stays null for both kinds of rule, because the rule lists are
					// only carried at base set level.
					converIntoData.PastVersionRuleInfoList.Add(converIntoPastRuleInfo);
				}
				// 機種一覧出力情報（出力対象情報）を変換
				converIntoData.OutTypeInfo.OutFirmTypeDataBandInfoList =
					ConvertIntoOutFirmTypeDataBandInfo(i_uploadFirmInfoData.DeviceProductForRegistInfoList);
				// ベースセット情報を変換
				var convertIntoPastVerFileUtil = new List<VersionFileUtil>();
				// Each firm entry is converted together with the whole update rule list.
				// TargetFirmFlag then decides where the result goes: if several entries are
				// flagged, the last one becomes the target.
				foreach (FirmInfo firmInfo in i_uploadFirmInfoData.FirmInfoList)
				{
					VersionFileUtil converIntoFile = ConvertIntoVersionFile(firmInfo,
						i_uploadFirmInfoData.RuleFileInfo.UpdateRuleInfoList, i_uploadFirmInfoData.FolderInfo.TempFolder);
					if (firmInfo.BaseSetInfo.FirmVersionFileInfo.TargetFirmFlag)
					{
						converIntoData.TargetVerFileUtil = converIntoFile;
					}
					else
					{
						convertIntoPastVerFileUtil.Add(converIntoFile);
					}
				}
				// Here PastVerFileUtil is always an array, possibly empty, whereas
				// ConvertIntoFileData also accepts null.
				converIntoData.PastVerFileUtil = convertIntoPastVerFileUtil.ToArray();
				// 前方互換フェーズ取得情報を変換
				converIntoData.ForwardCompatibleFlag = i_uploadFirmInfoData.DisplayCompatibleFlag;
				// ファーム種警告情報を変換
				converIntoData.ContentsListFile.FirmKindWarnResult =
					ConvertIntoFirmKindWarnInfo(i_uploadFirmInfoData.FirmKindWarnInfo);

				// The log header pairs are folded back into a dictionary.
				converIntoData.FirmTypeKindLogHeader = i_uploadFirmInfoData.LogHeaderInfoList.Aggregate(
					new Dictionary<ComparisionFirmTypeKind, string>(), (dic, logHeaderInfo) =>
					{
						// Dictionary.Add throws ArgumentException on a duplicate FirmwareKind, and
						// the catch turns that into a CdsException.
						dic.Add(logHeaderInfo.FirmwareKind, logHeaderInfo.LogHeader); return dic;
					});

				converIntoData.WebFolder = i_uploadFirmInfoData.FolderInfo.WebSharedFolder;

				return converIntoData;
			}
			catch (Exception ex)
			{
				s_logger.Error("Failed {0}", MethodBase.GetCurrentMethod().Name);
				throw new CdsException("E",
						83886080L,
						"ConvertIntoProgramData Failed.", ex);
			}
			finally
			{
				s_logger.Info("End {0}", MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// ファームファイル管理情報への変換時に、
		/// 機種一覧出力情報（出力対象情報）を`COutFirmTypeDataBandInfo型に変換
		/// </summary>
		/// <param name="i_deviceProductForRegistInfoList">コンバート対象の機種一覧出力情報（出力対象情報）のリスト</param>
		/// <returns>コンバートして取得した`COutFirmTypeDataBandInfo</returns>
		private static DeviceProductRegistInfo[] ConvertIntoOutFirmTypeDataBandInfo(
			List<DeviceProductForRegistInfo> i_deviceProductForRegistInfoList)
		{
			// Only these four kinds are looked up. Pairs of any other kind in OutFirmTypeInfoList
			// are dropped, and this order sets the insertion order of each rebuilt table.
			var conditionList = new[]
			{
				ComparisionFirmTypeKind.OutTypeDataBand,
				ComparisionFirmTypeKind.OutType,
				ComparisionFirmTypeKind.ExcludeCompareDataBand,
				ComparisionFirmTypeKind.ExcludeCompare,
			};

			return i_deviceProductForRegistInfoList.Select(deviceProductForRegistInfo =>
			{
				// The export date and format version are not part of the transfer data, so they
				// are set to null.
				var deviceProduct = new DeviceProduct
				{
					DeviceProductCode = deviceProductForRegistInfo.DeviceProductCode,
					DataBandFrom = deviceProductForRegistInfo.DataBandFrom,
					DataBandTo = deviceProductForRegistInfo.DataBandTo,
					RuleFileExportDate = null,
					RuleFileFormatVersion = null,
				};
				// A kind with no matching pairs gets no key at all rather than an empty list,
				// because ExtractOutFirmType returns null for it.
				var outFirmTypeTable = new Dictionary<ComparisionFirmTypeKind, List<string>>();
				foreach (var condi in conditionList)
				{
					var outFirmType = ExtractOutFirmType(deviceProductForRegistInfo.OutFirmTypeInfoList, condi);
					if (outFirmType != null)
					{
						outFirmTypeTable.Add(condi, outFirmType);
					}
				}

				// The counts and RegistFlag are copied unchanged from the transfer entry.
				return new DeviceProductRegistInfo
				{
					DeviceProductInfo = deviceProduct,
					OutFirmTypeTable = outFirmTypeTable,
					TargetFirmCount = deviceProductForRegistInfo.TargetFirmCount,
					NotTargetFirmCount = deviceProductForRegistInfo.NotTargetFirmCount,
					RegistFlag = deviceProductForRegistInfo.RegistFlag,
				};
			}).ToArray();
		}

		/// <summary>
		/// ConvertIntoOutFirmTypeDataBandInfo関数にて、
		/// 出力ファーム種別情報リストから指定したファーム種のファーム種別を抽出
		/// </summary>
		/// <param name="i_outFirmTypeInfoList">出力ファーム種別情報リスト</param>
		/// <param name="i_condition">抽出対象のファーム種</param>
		/// <returns>抽出したファーム種別のリスト（該当なしの場合はnull）</returns>
		private static List<string> ExtractOutFirmType(List<OutFirmTypeInfo> i_outFirmTypeInfoList,
			ComparisionFirmTypeKind i_condition)
		{
			// FindAll collects every pair of the requested kind in list order. For example, pairs
			// (OutType, A), (ExcludeCompare, C), (OutType, B) give [A, B] for OutType. When
			// nothing matches, the method returns null instead of an empty list.
			List<OutFirmTypeInfo> matchedList =
				i_outFirmTypeInfoList.FindAll(outfirmType => outfirmType.FirmTypeKind == i_condition);
			if (!matchedList.Any())
			{
				return null;
			}
			List<string> firmTypeList = matchedList.Select(outFirmInfo => outFirmInfo.FirmType).ToList();
			if (!firmTypeList.Any())
			{
				return null;
			}
			return firmTypeList;
		}

		/// <summary>
		/// ConvertIntoProgramData関数にて、
		/// 登録ファーム情報を`CVersionFileUtil型に変換
		/// </summary>
		/// <param name="i_firmInfo">コンバート対象の登録ファーム情報</param>
		/// <param name="i_updateRuleInfoList">対象バージョンの更新ルール情報リスト</param>
		/// <param name="i_tempFolderPath">一時フォルダのパス</param>
		/// <returns>コンバートして取得した`CVersionFileUtil</returns>
		private static VersionFileUtil ConvertIntoVersionFile(FirmInfo i_firmInfo,
			List<UpdateRuleInfo> i_updateRuleInfoList, string i_tempFolderPath)
		{
			// The nested initializer FirmData = { ... } sets properties on the FirmData object the
			// constructor already created; it does not replace that object.
			return new VersionFileUtil(i_tempFolderPath, false, null)
			{
				TargetFlag = i_firmInfo.BaseSetInfo.FirmVersionFileInfo.TargetFirmFlag,
				RegistInfoChangeType = i_firmInfo.BaseSetInfo.FirmVersionFileInfo.ChangeType,
				FirmData =
				{
					FirmGroupInfo = new FirmGroup
					{
						FirmGroupId = i_firmInfo.FirmGroupId,
						FirmGroupName = i_firmInfo.FirmGroupName,
						FirmGroupVersion = i_firmInfo.FirmGroupVersion,
					},
					BasesetInfo = ConvertIntoBaseSetInfo(i_firmInfo.BaseSetInfo,
						i_firmInfo.AddSetInfoList, i_updateRuleInfoList)
				}
			};
		}

		/// <summary>
		/// ConvertIntoVersionFile関数にて、
		/// ベースセット登録情報を`CBaseSetInfo型に変換
		/// </summary>
		/// <param name="i_baseSetInfo">コンバート対象のベースセット情報</param>
		/// <param name="i_addSetInfo">追加セット登録情報</param>
		/// <param name="i_updateRuleInfoList">更新ルール情報リスト</param>
		/// <returns>コンバートして取得した`CBaseSetInfo</returns>
		private static BaseSet ConvertIntoBaseSetInfo(BaseSetInfo i_baseSetInfo,
			List<AddSetInfo> i_addSetInfo, List<UpdateRuleInfo> i_updateRuleInfoList)
		{
			// Component entries map back one to one, with FilePath returning to FileName.
			FirmVersionInfoData[] firmBaseSetInfoList =
				i_baseSetInfo.FirmComponentInfoList.ConvertAll(firmComponentInfo => new FirmVersionInfoData
				{
					FirmType = firmComponentInfo.FirmType,
					Version = firmComponentInfo.FirmVersion,
					NoDlFlag = firmComponentInfo.NoDlFlag,
					FileName = firmComponentInfo.FilePath,
				}).ToArray();
			// Only the code and data band range are restored on each device. Its other properties
			// keep their defaults.
			List<DeviceProduct> deviceProductBaseSetInfoList =
				i_baseSetInfo.DeviceProductInfoList.ConvertAll(deviceProductInfo => new DeviceProduct
				{
					DeviceProductCode = deviceProductInfo.DeviceProductCode,
					DataBandFrom = deviceProductInfo.DataBandFrom,
					DataBandTo = deviceProductInfo.DataBandTo,
				});
			// Additional sets are converted in order, one AdditionalSet per entry.
			List<AdditionalSet> convertIntoAddSetInfoList = ConvertIntoAdditionalSetInfo(i_addSetInfo);

			// Only the target base set gets a RuleInfoList, built from the whole update rule list
			// including the target rule, whose null flag becomes true. For example, [3:null,
			// 1:true, 2:false] becomes [3:true, 1:true, 2:false]. Non-target base sets get null.
			RuleInfoData[] ruleInfoList = i_baseSetInfo.FirmVersionFileInfo.TargetFirmFlag
				? i_updateRuleInfoList.ConvertAll(
					updateRuleInfo => new RuleInfoData
					{
						FirmGroupVersion = updateRuleInfo.FirmGroupVersion,
						UpdateFlag = updateRuleInfo.UpdateFlag ?? true,

					}).ToArray() : null;

			return new BaseSet()
			{
				// ベースセット登録情報
				BaseSetId = i_baseSetInfo.BaseSetId,
				FirmInfo = i_baseSetInfo.FirmInfo,
				FirmLabel = i_baseSetInfo.FirmLabel,
				UpdateCount = i_baseSetInfo.UpdateCount,
				UpdateCountDataBand = i_baseSetInfo.UpdateCountDataBand,
				FirmFilePath = i_baseSetInfo.FirmFilePath,
				// ファーム情報リスト
				FirmInfoList = firmBaseSetInfoList,
				// 機種情報リスト
				DeviceProductInfoList = deviceProductBaseSetInfoList,
				// 追加セット情報リスト
				AdditionaSetList = convertIntoAddSetInfoList,
				// 更新ルール情報リスト
				RuleInfoList = ruleInfoList
			};
		}

		/// <summary>
		/// ConvertIntoBaseSetInfo関数にて、
		/// 追加セット情報を`CAdditionalSetInfoListに変換
		/// </summary>
		/// <param name="i_addSetInfo">コンバート対象の追加セット情報</param>
		/// <returns>コンバートして取得した`CAdditionalSetInfoList</returns>
		private static List<AdditionalSet> ConvertIntoAdditionalSetInfo(List<AddSetInfo> i_addSetInfo)
		{
			// The list keeps the source order of the additional sets.
			return i_addSetInfo.Select(addSetInfo =>
			{
				// This uses the AddSetInfo property spelled FirmComponetInfoList, the same name
				// ConvertIntoFirmInfo writes to.
				FirmVersionInfoData[] convertIntoFirmInfoListArray = addSetInfo.FirmComponetInfoList.Select(
					firmComponentInfo =>
						new FirmVersionInfoData
						{
							FirmType = firmComponentInfo.FirmType,
							Version = firmComponentInfo.FirmVersion,
							NoDlFlag = firmComponentInfo.NoDlFlag,
							FileName = firmComponentInfo.FilePath,
						}).ToArray();
				return new AdditionalSet
				{
					AdditionalSetId = addSetInfo.AddSetId,
					FirmInfo = addSetInfo.FirmInfo,
					FirmLabel = addSetInfo.FirmLabel,
					UpdateCount = addSetInfo.UpdateCount,
					FirmFilePath = addSetInfo.FirmFilePath,
					FirmInfoList = convertIntoFirmInfoListArray
				};
			}).ToList();
		}

		/// <summary>
		/// ConvertIntoProgramData関数にて警告情報を`CFirmKindWarnResult型に変換
		/// </summary>
		/// <param name="i_firmKindWarnInfo">コンバート対象の警告情報</param>
		/// <returns>コンバートして取得した`CFirmKindWarnResult</returns>
		private static FirmKindWarnResult ConvertIntoFirmKindWarnInfo(FirmKindWarnInfo i_firmKindWarnInfo)
		{
			// A value of -1 sets IsDisplay to false, and Result keeps the -1 unchanged.
			var convertIntoData = new FirmKindWarnResult
			{
				IsDisplay = i_firmKindWarnInfo.FirmKindWarnResult != -1,
				Result = i_firmKindWarnInfo.FirmKindWarnResult
			};

			// Find returns the first entry tagged as registered, so the position of entries in the
			// list does not matter.
			FirmwareKindInfo firmwareKindInfo =
				i_firmKindWarnInfo.FirmwareKindInfoList.Find(p => p.FirmwareKind == REGISTER_FIRM_KIND_INFO);
			convertIntoData.RegistFirmKindInfo.FirmSeriesId = firmwareKindInfo.FirmwareSeriesId;
			convertIntoData.RegistFirmKindInfo.FirmVersion = firmwareKindInfo.FirmwareVersion;
			// A null FamilyAttribute becomes an empty string.
			convertIntoData.RegistFirmKindInfo.FamilyAttribute = firmwareKindInfo?.FamilyAttribute ?? string.Empty;

			// The variable is reused to look up the entry tagged as target, and the same copying
			// rules apply to it.
			firmwareKindInfo = i_firmKindWarnInfo.FirmwareKindInfoList.Find(p => p.FirmwareKind == TARGET_FIRM_KIND_INFO);
			convertIntoData.TargetFirmKindInfo.FirmSeriesId = firmwareKindInfo.FirmwareSeriesId;
			convertIntoData.TargetFirmKindInfo.FirmVersion = firmwareKindInfo.FirmwareVersion;
			convertIntoData.TargetFirmKindInfo.FamilyAttribute = firmwareKindInfo?.FamilyAttribute ?? string.Empty;

			return convertIntoData;
		}
	}
}
