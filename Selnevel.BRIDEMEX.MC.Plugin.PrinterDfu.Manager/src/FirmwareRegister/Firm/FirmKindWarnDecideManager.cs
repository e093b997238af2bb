//! @file FirmKindWarnDecideManager.cs
//! @brief Determines the warning result for firmware kind compatibility.
//! @date 2024/05/05 Create
using System;
using System.Xml;
using NLog;
using Selnevel.BRIDEMEX.MC.CdsService.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm
{
    #region Kind Warn Decide data

    /// <summary>
    /// Contains kind information such as firmware version, families and series kind.
    /// </summary>
    public class FirmKindInfo
    {
        /// <summary>
        /// Firmware version.
        /// </summary>
        public string FirmVersion { get; set; }

        /// <summary>
        /// Family attribute of the firmware.
        /// </summary>
        public string FamilyAttribute { get; set; }

        /// <summary>
        /// Firmware series ID.
        /// </summary>
        public FamilyKind FirmSeriesId { get; set; }

        /// <summary>
        /// Version shows "-" until set; FamilyAttribute is left null.
        /// </summary>
        public FirmKindInfo()
        {
            FirmVersion = "-";
            FirmSeriesId = FamilyKind.Unknown;
        }
    }

    /// <summary>
    /// Contains result data to determine the appropriate warning result.
    /// </summary>
    public class FirmKindWarnResult
    {
        /// <summary>
        /// Result display flag.
        /// </summary>
        public bool IsDisplay { get; set; }

        /// <summary>
        /// Result of the warning.
        /// </summary>
        public int Result { get; set; }

        /// <summary>
        /// Firmware info to be compared.
        /// </summary>
        public FirmKindInfo TargetFirmKindInfo { get; set; }

        /// <summary>
        /// Firmware info already registered.
        /// </summary>
        public FirmKindInfo RegistFirmKindInfo { get; set; }

        /// <summary>
        /// Result 0 is the same value DecideFirmWarnResult returns for a compatible pair, and
        /// IsDisplay starts true.
        /// </summary>
        public FirmKindWarnResult()
        {
            IsDisplay = true;
            Result = 0;
            TargetFirmKindInfo = new FirmKindInfo();
            RegistFirmKindInfo = new FirmKindInfo();
        }
    }

    /// <summary>
    /// Data class used for deciding firmware kind warning result.
    /// </summary>
    public class FirmContentsListData
    {
        /// <summary>
        /// Node in the Contents List.
        /// </summary>
        public XmlNode ImportNode { get; set; }

        /// <summary>
        /// The family of the firmware that is about to be registered.
        /// </summary>
        public string ImportFamily { get; set; }

        /// <summary>
        /// The family of the firmware that has already been registered.
        /// </summary>
        public string RegisteredFamily { get; set; }

        /// <summary>
        /// The version of the firmware that has already been registered.
        /// </summary>
        public string RegisteredVersion { get; set; }

        public FirmContentsListData()
        {
            ImportNode = null;
            ImportFamily = string.Empty;
            RegisteredFamily = string.Empty;
            RegisteredVersion = string.Empty;
        }
    }
    #endregion

    #region Main Logic

    /// <summary>
    /// Provides functionality to determine the warning result for firmware kind compatibility.
    /// This class handles the logic for deciding whether there are any compatibility issues between the
    /// imported firmware and the already registered firmware.
    /// </summary>
    public class FirmKindWarnDecideManager
    {
        private static Logger s_logger = NLog.LogManager.GetCurrentClassLogger();
        private const int USER_ID_START_INDEX = 2;
        private const int USER_ID_SIZE = 3;
        private const int FW_VERSION_START_INDEX = 0;
        private const int FW_VERSION_SIZE = 4;
        private const int FW_VERSION_SPLIT = 2;
        private const string STR_FW_VERSION_SPLITTER = ".";

        /// <summary>
        /// Constructor.
        /// </summary>
        public FirmKindWarnDecideManager()
        {
        }

        /// <summary>
        /// Executes the decision process for firmware kind warning.
        /// </summary>
        /// <returns>Warning result data.</returns>
        public FirmKindWarnResult Execute(string i_strImportClPath, FirmFamilyKind i_registeredFirmFamilyKind)
        {
            // A missing or unreadable contents list gives a null node, and the family then falls
            // back to an empty string.
            FirmContentsListData importFirmData = new FirmContentsListData
            {
                ImportNode = GetContentsListNode(i_strImportClPath)
            };
            importFirmData.ImportFamily = GetAttribute(importFirmData.ImportNode, "family");

            // With no registered family the result stays 0 and the registered family and version
            // stay empty.
            int result = 0;
            if (i_registeredFirmFamilyKind != null)
            {
                importFirmData.RegisteredFamily = i_registeredFirmFamilyKind.FamilyAttribute;
                importFirmData.RegisteredVersion = i_registeredFirmFamilyKind.FirmVersion;

                // Returns 0 for compatible, 1 for the middle outcome and 2 for a mismatch.
                result = DecideFirmWarnResult(importFirmData.ImportFamily, importFirmData.RegisteredFamily);
            }

            return CreateFirmKindWarnResult(result, importFirmData);
        }

        /// <summary>
        /// Creates FirmKindWarnResult object.
        /// </summary>
        /// <param name="i_nResult">Warning result.</param>
        /// <param name="i_FirmContentsListData">Firmware contents list data.</param>
        /// <returns>FirmKindWarnResult object.</returns>
        private FirmKindWarnResult CreateFirmKindWarnResult(int i_nResult, FirmContentsListData i_FirmContentsListData)
        {
            FirmKindWarnResult firmKindWarnResult = new FirmKindWarnResult();
            firmKindWarnResult.Result = i_nResult;

            // Set FirmKindInfo.
            firmKindWarnResult.TargetFirmKindInfo.FamilyAttribute = i_FirmContentsListData.ImportFamily;
            firmKindWarnResult.RegistFirmKindInfo.FamilyAttribute = i_FirmContentsListData.RegisteredFamily;

            // Both series IDs are derived from the raw family strings, including empty ones when
            // nothing was found.
            firmKindWarnResult.TargetFirmKindInfo.FirmSeriesId
                = FirmFamilyKind.ConvertFamilyKindFrom(i_FirmContentsListData.ImportFamily);
            firmKindWarnResult.RegistFirmKindInfo.FirmSeriesId
                = FirmFamilyKind.ConvertFamilyKindFrom(i_FirmContentsListData.RegisteredFamily);

            string version = GetAttribute(i_FirmContentsListData.ImportNode, "version");
            // The import version is shortened for display while the registered version is passed
            // through as given.
            firmKindWarnResult.TargetFirmKindInfo.FirmVersion = ConvertFirmwareVersion(version);
            firmKindWarnResult.RegistFirmKindInfo.FirmVersion = i_FirmContentsListData.RegisteredVersion;

            return firmKindWarnResult;
        }

        /// <summary>
        /// Gets the node of Contents List.
        /// </summary>
        /// <param name="i_contentsListPath">File path of the Contents List.</param>
        /// <returns>XmlNode.</returns>
        private XmlNode GetContentsListNode(string i_contentsListPath)
        {
            try
            {
                if (string.IsNullOrEmpty(i_contentsListPath))
                {
                    return null;
                }

                // Load xml file
                XmlDocument xmldoc = new XmlDocument();
                // No resolver is set, so external entities and DTDs referenced by the file are not
                // fetched while loading.
                xmldoc.XmlResolver = null;
                xmldoc.Load(i_contentsListPath);

                // Only the first ContentsList element is used; if there is none the indexer gives
                // null, not an exception.
                return xmldoc.GetElementsByTagName("ContentsList")[0];
            }
            catch (Exception exception)
            {
                // Load and parse errors are logged and turned into a null node, so the check goes
                // on with empty attributes.
                s_logger.Error(exception, "Error occurred.");
                return null;
            }
        }

        /// <summary>
        /// Gets the attribute.
        /// </summary>
        /// <param name="i_oNode">XML node.</param>
        /// <param name="i_strAttribute">Attribute.</param>
        /// <returns>Attribute.</returns>
        private string GetAttribute(XmlNode i_oNode, string i_strAttribute)
        {
            // A null node or a missing attribute both give an empty string, so callers never
            // receive null.
            string strAtrValue = i_oNode?.Attributes[i_strAttribute]?.Value;
            if (strAtrValue == null)
            {
                strAtrValue = string.Empty;
            }

            return strAtrValue;
        }

        /// <summary>
        /// Decides firmware warning result.
        /// </summary>
        /// <remarks>
        /// The NL and JE series are treated as compatible with each other.
        /// For the MA series, the user IDs inside the family attributes are compared.
        /// </remarks>
        /// <param name="i_strImportFamily">Family of import firmware.</param>
        /// <param name="i_strRegFamily">Family of already registered firmware.</param>
        /// <returns>Warning result code.</returns>
        private int DecideFirmWarnResult(string i_strImportFamily, string i_strRegFamily)
        {
            string strImportSeriesId = FirmFamilyKind.GetSeriesId(i_strImportFamily);
            string strRegSeriesId = FirmFamilyKind.GetSeriesId(i_strRegFamily);

            // Different series are rejected unless the pair is NL and JE in either order.
            if (strImportSeriesId != strRegSeriesId)
            {
                // NL and JE families are treated as compatible.
                if ((strImportSeriesId == "NL" && strRegSeriesId == "JE") ||
                    (strImportSeriesId == "JE" && strRegSeriesId == "NL"))
                {
                    return 0;
                }

                return 2;
            }

            // MA families with the same series must also have the same user ID to pass.
            if (strImportSeriesId == "MA")
            {
                if (IsSameUserId(i_strImportFamily, i_strRegFamily))
                {
                    return 0;
                }

                return 2;
            }

            // Both series are equal here, so an empty ID means neither family could be identified,
            // and that is rejected.
            if (string.IsNullOrEmpty(strImportSeriesId))
            {
                return 2;
            }

            if (strImportSeriesId == "NL" || strImportSeriesId == "JE")
            {
                return 0;
            }

            // Any other matching series that is not NL, JE or MA gets result 1.
            return 1;
        }

        /// <summary>
        /// Checks whether the family of import firmware matches that of already registered firmware.
        /// </summary>
        /// <param name="i_strImportFamily">Family of import firmware.</param>
        /// <param name="i_strRegFamily">Family of already registered firmware.</param>
        /// <returns>True if User IDs are the same.</returns>
        private bool IsSameUserId(string i_strImportFamily, string i_strRegFamily)
        {
            // Each family needs at least five characters to hold the three-character user ID that
            // starts at index 2; a shorter one never matches.
            if ((i_strImportFamily.Length < (USER_ID_START_INDEX + USER_ID_SIZE))
                || (i_strRegFamily.Length < (USER_ID_START_INDEX + USER_ID_SIZE)))
            {
                return false;
            }

            // For example "MA123X" gives the user ID "123".
            string strImportUserId = i_strImportFamily.Substring(USER_ID_START_INDEX, USER_ID_SIZE);
            string strRegUserId = i_strRegFamily.Substring(USER_ID_START_INDEX, USER_ID_SIZE);

            return (strImportUserId == strRegUserId);
        }

        /// <summary>
        /// Converts the firmware version for displaying.
        /// </summary>
        /// <param name="i_strVersion">Firmware version to be converted.</param>
        /// <returns>Converted firmware version.</returns>
        private string ConvertFirmwareVersion(string i_strVersion)
        {
            // Takes the first four characters and puts a dot after the second, so "0312" becomes
            // "03.12". Anything after the fourth character is dropped.
            if (i_strVersion.Length >= FW_VERSION_SIZE)
            {
                return i_strVersion.Substring(FW_VERSION_START_INDEX, FW_VERSION_SIZE)
                    .Insert(FW_VERSION_SPLIT, STR_FW_VERSION_SPLITTER);
            }
            else
            {
                // Shorter or empty versions, such as a missing attribute, show as "-", the same as
                // the FirmKindInfo default.
                return "-";
            }
        }
    }
    #endregion
}
