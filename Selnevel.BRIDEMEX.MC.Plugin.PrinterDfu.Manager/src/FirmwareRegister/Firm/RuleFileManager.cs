/*
 * Parses and validates a firmware rule file given as an array of text lines, then turns the
 * results into stored registration records. SubRuleInfoCreator reads the optional format line and
 * checks the format version and the row count. Unless the major version is the Ver1_0 format, it
 * also splits the lines into blocks at "##" separator lines and files each block under a key for
 * target version, past version or feature data. MainRuleInfoCreatorManager runs
 * FirmRuleInfoCreator on the target block, then on the past blocks, and then runs
 * FeatureRuleInfoCreator on the feature block; all three creators move through lines with the same
 * cursor logic from RuleInfoCreator and raise CdsException with CdsMessageFileManager codes on bad
 * input. FirmRulefileCreator and DeviceProductRulefileCreator then merge the parsed values with
 * records held by CdsServiceHolder, choosing new or existing values by change type, format version
 * and export time.
 */
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.CdsService.Logic;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Holder;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm
{
    /// <summary>
    /// Holds the constants and static helpers shared by the nested parser and record-building
    /// classes. CompareFormatVersion is also what FirmRulefileCreator and
    /// DeviceProductRulefileCreator use to pick the higher of a new and a stored format version.
    /// </summary>
    public sealed class RuleFileManager
    {
        #region Private Constants 

        //the minimum rows of RULEFILE TABLE
        private const int MIN_ROWS_IN_RULE_FILE_1_X = 4;
        /// <summary>
        /// Format 2 files need one more row than format 1 files. CheckMinNumberOfLine picks this
        /// value only when the major version equals the Ver2_0 format, so every other supported
        /// major uses the 1.x minimum.
        /// </summary>
        private const int MIN_ROWS_IN_RULE_FILE_2_X = 5;

        /// <summary>
        /// Upper bound, in characters, on a VERSION or PAST_VERSION value. The lower bound is 1, so
        /// an empty version is rejected before the pattern check runs.
        /// </summary>
        private const int MAX_GROUP_VERSION = 32;
        /// <summary>
        /// A REMOTE_UPDATE_FLG value must be exactly this many characters long, so only a single
        /// character can reach the digit and 0/1 checks.
        /// </summary>
        private const int MAX_LEN_REMOTE_UPD_FLG = 1;

        /// <summary>
        /// Number of leading characters of a set id that form the base id used for duplicate
        /// detection. With a 20-digit set id, two folders whose ids differ only in the last three
        /// digits count as the same set.
        /// </summary>
        private const int LEN_BASE_ADD_SET_ID = 17;
        /// <summary>
        /// Required length of the last folder name in a BASE_DIR or ADD_DIR path, checked after
        /// that name has passed the digit check.
        /// </summary>
        private const int LEN_SET_ID = 20;

        /// <summary>
        /// Upper bound, in characters, on each comma-separated firm type in OUT_TYPE and
        /// EXCLUDE_COMPARE values.
        /// </summary>
        private const int MAX_FIRM_TYPE = 32;
        #endregion

        #region RULEFILE Text File is key-value pairs

        // Please Provide Constant variables for all keys used in the RULEFILE One per Key. 
        private const string STR_HEAD_RULEFILE_FORMAT        = "RULEFILE_FORMAT";

        /// <summary>
        /// A line with this header marks its block as the target-version block (table key 1). It is
        /// also the first item searched for when that block is parsed.
        /// </summary>
        private const string STR_HEAD_TARGET_VERSION         = "VERSION";
        /// <summary>
        /// A line with this header marks its block as a past-version block (table key 2); each such
        /// block yields one PastVerRuleInfo.
        /// </summary>
        private const string STR_HEAD_PAST_VERSION           = "PAST_VERSION";
        /// <summary>
        /// Read only in past-version blocks, right after PAST_VERSION; target blocks never search
        /// for it.
        /// </summary>
        private const string STR_HEAD_REMOTE_UPDATE_FLAG     = "REMOTE_UPDATE_FLG";
        /// <summary>
        /// Required in every firm block after the single "#" separator. Only the first one after
        /// the separator is read.
        /// </summary>
        private const string STR_HEAD_BASE_DIRECTORY         = "BASE_DIR";
        /// <summary>
        /// May repeat any number of times after BASE_DIR; each occurrence adds one set folder to
        /// the block's rule info.
        /// </summary>
        private const string STR_HEAD_ADD_DIRECTORY          = "ADD_DIR";
        /// <summary>
        /// A line with this header marks its block as the feature block (table key 3); its value is
        /// the confirm time, parsed with FORMAT_OUT_FIRM_CONFIRM_TIME.
        /// </summary>
        private const string STR_HEAD_OUT_TYPE_DATE          = "OUT_TYPE_DATE";
        /// <summary>
        /// Follows OUT_TYPE_DATE in the feature block. At least one is required, and each line
        /// registers one device product entry or the '*' entry.
        /// </summary>
        private const string STR_HEAD_OUT_TYPE               = "OUT_TYPE";
        /// <summary>
        /// Optional line after the "#" separator of the feature block. When present, its value
        /// becomes AllUpdateAttribute and at least one EXCLUDE_COMPARE line becomes mandatory.
        /// </summary>
        private const string STR_HEAD_ALL_UPDATE_FLG         = "ALL_UPDATE_FLG";
        /// <summary>
        /// Lists firm types excluded from comparison, for a data band or for '*'. A band must
        /// already have been declared by an OUT_TYPE line; '*' need not.
        /// </summary>
        private const string STR_HEAD_EXCLUDE_COMPARE        = "EXCLUDE_COMPARE";

        /// <summary>
        /// Exact pattern of the OUT_TYPE_DATE value, parsed with the invariant culture: four-digit
        /// year, two-digit month and day separated by slashes, then a space and 24-hour time with
        /// seconds.
        /// </summary>
        private const string FORMAT_OUT_FIRM_CONFIRM_TIME    = "yyyy/MM/dd HH:mm:ss";
        #endregion

        #region Default 
        /// <summary>
        /// Used when the file has no RULEFILE_FORMAT line, so such a file goes through the support,
        /// row-count and table steps as format 1.0.
        /// </summary>
        private const string RULEFILE_FORMAT_VERSION_DEFAULT = "1.0";
        #endregion

        #region Remote Firm UPDATE FLAG
        /// <summary>
        /// A REMOTE_UPDATE_FLG item may take only these two values. Any other value is rejected,
        /// and only ON becomes a true UpdateFlag.
        /// </summary>
        private const int REMOTE_UPDATE_FLAG_ON      = 1;
        private const int REMOTE_UPDATE_FLAG_OFF     = 0;
        /// <summary>
        /// Held by the out parameter until the flag has passed every check, so a check that throws
        /// never leaves a valid-looking flag behind.
        /// </summary>
        private const int REMOTE_UPDATE_FLAG_INVALID = -1;        
        #endregion

        #region RULEFILE Table data dictionary key Part
        // RULEFILE Table part which will be loaded to dictionary with key 
        private const int RULEFILE_TABLE_KEY_UNKNOWN        =  0;
        /// <summary>
        /// Keys of the block table built by SubRuleInfoCreator. A block with none of the three
        /// marker headers is filed under RULEFILE_TABLE_KEY_UNKNOWN, which none of
        /// MainRuleInfoCreatorManager's steps reads.
        /// </summary>
        private const int RULEFILE_TABLE_KEY_TARGET_VERSION =  1;
        private const int RULEFILE_TABLE_KEY_PAST_VERSION   =  2;
        private const int RULEFILE_TABLE_KEY_OUT_TYPE_DATE  =  3;
        #endregion

        #region RULEFILE Format Validation Pattern

        // Regular Expression for Version Pattern. 
        private const string STR_VERSION_FORMAT             = @"^[0-9]+\.[0-9]+$|^[0-9]+$";
        /// <summary>
        /// Used only for the RULEFILE_FORMAT value and requires a dot, while STR_VERSION_FORMAT
        /// also accepts a bare number. So "2" is a valid VERSION value but an invalid format
        /// version, which keeps the [1] index in CompareFormatVersion and
        /// UpdateForwardCompatibleFlag in range.
        /// </summary>
        private const string STR_RULEFILE_VERSION_FORMAT    = @"^[0-9]+\.[0-9]+$";
        /// <summary>
        /// Lowest format version whose ALL_UPDATE_FLG value FirmRulefileCreator stores. With an
        /// older format such as "1.5", CompareFormatVersion returns -1, so the attribute is null
        /// for new records and keeps the stored value otherwise.
        /// </summary>
        public const string FORMAT_VERSION_SUPPORTED_ATTRIBUTE_ALL_UPDATE = "2.0";
        
        /// <summary>
        /// A line whose first CSV item is "##" starts a block. The table builder cuts blocks at
        /// these lines, and every block creator requires one at the start of its block.
        /// </summary>
        private const string SEPARATOR_TYPE_DOUBLE           = "##";
        /// <summary>
        /// In a firm block this line separates the version part from the directory part. In the
        /// feature block it separates the OUT_TYPE lines from the optional ALL_UPDATE_FLG and
        /// EXCLUDE_COMPARE part.
        /// </summary>
        private const string SEPARATOR_TYPE_SINGLE           = "#";

        #endregion

        #region Logger

        // Logger .
        private static NLog.Logger s_logger = NLog.LogManager.
            GetCurrentClassLogger();
        #endregion
        #region private methods

        /// <summary>
        /// Set error code
        /// </summary>
        /// <param name="i_type">Check Type</param> 
        /// <returns>Return error code value</returns> 
        static long SetErrCode(CheckType i_type)
        {
            // Maps a check category to the error code thrown when a line's item count or data band
            // format is wrong. Every CheckType member has a case, so the default is reached only
            // by a value outside the enum.
            switch (i_type)
            {
                case CheckType.RULEFILE_VER:
                    return CdsMessageFileManager.FD_INVALID_RULE_FILE_FORMAT;

                case CheckType.BASE_SET_FLD:
                case CheckType.ADD_SET_FLD:
                    return CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO;

                case CheckType.OUT_FIRM_TYPE:
                    return CdsMessageFileManager.
                        FD_INVALID_OUT_FIRMTYPE;

                case CheckType.ALL_UPDATE_FLG:
                    return CdsMessageFileManager.FD_INVALID_ALL_UPDATE_FLAG;

                case CheckType.EXCLUDE_COMPARE:
                    return CdsMessageFileManager.FD_INVALID_EXCLUDE_COMPARE;

                default:
                    return CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO2;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Compares two format versions
        /// </summary> 
        /// <param name="i_strFormatVersionA">format version to be 
        /// compared</param> 
        /// <param name="i_strFormatVersionB">format version to be 
        /// compared</param> 
        /// <returns>-1:A < B, 0: A = B, 1: A > B</returns> 
        public static int CompareFormatVersion(
            string i_strFormatVersionA, string i_strFormatVersionB)
        {
            // Splits both strings at '.' and compares major, then minor, as numbers, so "1.10"
            // against "1.9" gives 1 even though it sorts lower as text. Both inputs need at least
            // two parts: a bare "2" makes the [1] index throw, and a non-numeric part makes
            // int.Parse throw. Any part after the second is ignored.
            string[] strArrFormatVersionA =
                i_strFormatVersionA.Split(new char[] { '.' });
            string[] strArrFormatVersionB =
                i_strFormatVersionB.Split(new char[] { '.' });

            int nFormatVersionAMajor = int.Parse(strArrFormatVersionA[0]);
            int nFormatVersionAMinor = int.Parse(strArrFormatVersionA[1]);
            int nFormatVersionBMajor = int.Parse(strArrFormatVersionB[0]);
            int nFormatVersionBMinor = int.Parse(strArrFormatVersionB[1]);

            // The major decides first, and only equal majors fall through to the minor comparison;
            // "2.0" against "1.9" returns 1 without looking at the minors.
            if (nFormatVersionAMajor < nFormatVersionBMajor)
            {
                return -1;
            }
            else if (nFormatVersionAMajor == nFormatVersionBMajor)
            {
                if (nFormatVersionAMinor < nFormatVersionBMinor)
                {
                    return -1;
                }
                else if (nFormatVersionAMinor == nFormatVersionBMinor)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 1;
            }
        }
        #endregion

        #region RuleInfoCreator
        /// <summary>
        /// RuleInfoCreator class .
        /// </summary> 
        public class RuleInfoCreator
        {
            #region Private Properties

            /// <summary>
            /// The index of the last line GetDataHeaderLine matched, whatever header it was
            /// searching for; UpdateIndexNextOfLastFoundLine resumes just after it.
            /// </summary>
            private int m_lastFoundIndex;
            #endregion

            #region Public Properties
            /// <summary>
            /// Blocks of the rule file grouped by table key, with each list in file order. It is
            /// set by the table constructor and read by the firm and feature creators.
            /// </summary>
            public Dictionary<int, List<string[]>> RuleFileTable { get; set; }
            /// <summary>
            /// The lines being scanned: the whole file for SubRuleInfoCreator, or one block at a
            /// time for the firm and feature creators, which reassign it for each block.
            /// </summary>
            public string[] Target { get; set; } = null;
            /// <summary>
            /// Cursor into Target pointing at the next line GetDataHeaderLine will parse. A
            /// successful search leaves it just past the matched line; a failed optional search
            /// leaves it at Target.Length.
            /// </summary>
            public int Index { get; set; } = 0;
            /// <summary>
            /// Table key of the blocks being processed, set by the creators' Init. It decides
            /// whether parsed values go into the target rule or into the last past rule.
            /// </summary>
            public int Key { get; set; } = 0;
            #endregion

            #region Constructors
            /// <summary>
            /// RuleInfoCreator constructor 
            /// </summary> 
            /// <param name="i_strArrTarget">target array 
            /// </param> 
            public RuleInfoCreator(string[] i_strArrTarget)
            {
                Target = i_strArrTarget;
            }

            /// <summary>
            /// RuleInfoCreator constructor 
            /// </summary>
            /// <param name="i_oRuleFileTable">RuleFile table 
            /// </param>
            public RuleInfoCreator(
                    Dictionary<int, List<string[]>> i_oRuleFileTable)
            {
                // Target stays null until a creator's Execute assigns a block, so
                // GetDataHeaderLine cannot run on this instance before that.
                RuleFileTable = i_oRuleFileTable;
                Target = null;
                Index = 0;
            }
            #endregion
            #region Public methods
            /// <summary>
            /// Gets the string array of a data header line
            /// </summary> 
            /// <param name="i_targetDataHeader">data header 
            /// </param>
            /// <param name="i_isRequired">required flag of a data header line
            /// </param>
            /// <returns>Return data header line</returns> 
            public string[] GetDataHeaderLine(string i_targetDataHeader, 
                bool i_isRequired)
            {
                // Scans forward from Index for the first line whose first CSV item equals the
                // header, and returns all of that line's items. Lines passed on the way are
                // consumed, so headers must appear in the order callers ask for them. For example,
                // with Index 0 and lines "##", "VERSION,3", "#", a search for "#" returns the
                // items of the third line and leaves Index at 3. A cursor already at the end gives
                // an empty array for an optional search and an error for a required one.
                if (IsReadDataHeaderLine(i_targetDataHeader, i_isRequired))
                {
                    return Array.Empty<string>();
                }

                while(Index < Target.Length)
                {
                    string[] strArrTarget;
                    try
                    {
                        // Every line passed is parsed, so a parse failure on any of them, not only
                        // on a matching line, aborts the search with FD_INVALID_RULE_FILE_INFO2.
                        strArrTarget = 
                            FirmFileUtil.GetCsvDataList(Target[Index]);
                    }
                    catch(Exception ex)
                    {
                        s_logger.Error("[format] Read csv data error : {0}", Target[Index]);
                        throw new CdsException("E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO2, "[format] Read csv data error : " + Target[Index], ex);
                    }
                    
                    // The cursor moves past the line before the match test, so on success Index
                    // already points at the next line and the matched line is Index - 1.
                    Index++;
                    // Any() guards the [0] access when a line parses to no items; such a line is
                    // skipped like any other non-matching line.
                    if(strArrTarget.Any() && strArrTarget[0] == i_targetDataHeader)
                    {
                        m_lastFoundIndex = Index - 1;
                        return strArrTarget;
                    }
                }

                // Reached only after the scan ran off the end. For an optional header Index is now
                // Target.Length, which is why callers move back with
                // UpdateIndexNextOfLastFoundLine.
                if(!i_isRequired)
                {
                    return Array.Empty<string>();
                }

                // A required header that is never found gets a code specific to that header; a
                // missing PAST_VERSION, for example, gives FD_INVALID_RULE_FILE_INFO4. A cursor
                // that is already exhausted before the search starts always gives
                // FD_INVALID_RULE_FILE_INFO2.
                long lErrCode = GetTargetDataHeaderErrorCode(i_targetDataHeader);
                string strMessage = "[format] Rule file table does not contain required data : " + i_targetDataHeader;
                s_logger.Error(strMessage);
                throw new CdsException("E", lErrCode, strMessage);
            }

            /// <summary>
            /// Returns true when the search should stop at once with an empty result, which happens
            /// when the cursor is at or past the end and the header is optional. A required header
            /// with an exhausted cursor throws; false means there are lines left to scan.
            /// </summary>
            private bool IsReadDataHeaderLine(string i_targetDataHeader, bool i_isRequired)
            {
                if(Index < Target.Length)
                {
                    return false;
                }

                if(!i_isRequired)
                {
                    return true;
                }

                string strMessage = "[format] Rule file table does not contain required data : " + i_targetDataHeader;
                s_logger.Error(strMessage);
                throw new CdsException("E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO2, strMessage);
            }

            /// <summary>
            /// Chooses the error code for a required header that was never found. Separators such
            /// as "##" and "#", and any other header without a case, fall to
            /// FD_INVALID_RULE_FILE_INFO2.
            /// </summary>
            private long GetTargetDataHeaderErrorCode(string i_targetDataHeader)
            {
                switch (i_targetDataHeader)
                {
                    case STR_HEAD_TARGET_VERSION:
                        return CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO3;

                    case STR_HEAD_PAST_VERSION:
                        return CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO4;

                    case STR_HEAD_REMOTE_UPDATE_FLAG:
                        return CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO;

                    case STR_HEAD_BASE_DIRECTORY:
                        return CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO;

                    case STR_HEAD_OUT_TYPE_DATE:
                        return CdsMessageFileManager.FD_INVALID_OUT_FIRMTYPE;

                    case STR_HEAD_OUT_TYPE:
                        return CdsMessageFileManager.FD_INVALID_OUT_FIRMTYPE2;

                    case STR_HEAD_EXCLUDE_COMPARE:
                        return CdsMessageFileManager.FD_INVALID_EXCLUDE_COMPARE;

                    default:
                        return CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO2;

                }
            }
            
            /// <summary>
            /// Moves the cursor to the line after the last successful match. After a failed
            /// optional search has consumed every line, this restores the position so the next
            /// header can still be found. The position used is that of the last match of any
            /// search, separators included.
            /// </summary>
            public void UpdateIndexNextOfLastFoundLine()
            {
                Index = m_lastFoundIndex + 1;
            }
            #endregion

            #region Protected methods

            /// <summary>
            /// Requires an exact item count, neither more nor fewer. The error code comes from
            /// SetErrCode for the given check category.
            /// </summary>
            protected void CheckNumberOfItemInDataHeaderLine(string[] i_strArrDataHeaderLine, int i_nNum, CheckType i_type)
            {
                if (i_strArrDataHeaderLine.Length != i_nNum)
                {
                    throw new CdsException("E",SetErrCode(i_type), string.Format("[format] Number of data header line item error : expected = {0}, actual = {1}", i_nNum, i_strArrDataHeaderLine.Length));
                }
            }

            /// <summary>
            /// Throws when the id is already in the list. Callers add the id only after this check
            /// passes, so the first occurrence is accepted and the second is rejected.
            /// </summary>
            protected void CheckDuplication(List<string> i_oList, string i_strTarget)
            {
                if (i_oList.Contains(i_strTarget))
                {
                    throw new CdsException("E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO, "[format] Set id duplication error : " + i_strTarget);
                }
            }

            /// <summary>
            /// Maps a rule-file path to a folder under the temp folder. Outer '/' characters are
            /// trimmed and inner ones become '\', so "/abc/def/" with temp folder T becomes
            /// T\abc\def. The trim matters because Path.Combine returns a rooted second path
            /// unchanged, ignoring the temp folder.
            /// </summary>
            protected string GetConvertedSetDirectoryPath(string i_strTempDirectoryPath, string i_strSetDirectoryPath)
            {
                string strConvertedSetDirectoryPath = i_strSetDirectoryPath.Trim(new char[] { '/' }).Replace('/', '\\');

                return System.IO.Path.Combine(i_strTempDirectoryPath, strConvertedSetDirectoryPath);
            }

            /// <summary>
            /// Fails with FD_INVALID_RULE_FILE_INFO when the converted folder does not exist, so
            /// every BASE_DIR and ADD_DIR must name a folder present under the temp folder.
            /// </summary>
            protected void CheckExistDirectory(string i_strPath)
            {
                if (!CommonFileUtil.CheckDirectoryExists(i_strPath))
                {
                    throw new CdsException("E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO, "[format] Folder does not exist : " + i_strPath);
                }
            }

            /// <summary>
            /// Extracts the set id from a folder path. The path must pass FirmFileUtil.CheckPath;
            /// outer '/' characters are trimmed, and the part after the last remaining '/' must be
            /// digits exactly LEN_SET_ID characters long. For example,
            /// "/base/01234567890123456789/" trims to "base/01234567890123456789" and yields the
            /// 20-digit last segment, while "/0123/" yields "0123" and fails the length check.
            /// </summary>
            protected string GetSetIdFromFldPathInfoItem(string i_strFldPathInfoItem)
            {
                if (!FirmFileUtil.CheckPath(i_strFldPathInfoItem))
                {
                    throw new CdsException("E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO, "[format] Folder path format error : " + i_strFldPathInfoItem);
                }

                string strConvItem = i_strFldPathInfoItem.Trim(new char[] { '/' });
                int nIndex = strConvItem.LastIndexOf('/');
                // nIndex cannot be 0 here because leading '/' characters were trimmed; -1 means
                // the path has a single segment, which is used as it is.
                if (nIndex > 0)
                {
                    strConvItem = strConvItem.Substring(nIndex + 1);
                }

                if (!FirmFileUtil.CheckNumber(strConvItem))
                {
                    throw new CdsException("E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO, "[format] Folder path format error : " + i_strFldPathInfoItem);
                }

                if (strConvItem.Length != LEN_SET_ID)
                {
                    throw new CdsException("E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO, "[format] Set id length error : " + i_strFldPathInfoItem);
                }
            
                return strConvItem;
            }

            /// <summary>
            /// Checks that the set id is non-empty, at least LEN_BASE_ADD_SET_ID characters long
            /// and numeric, then returns its first LEN_BASE_ADD_SET_ID characters. For a 20-digit
            /// id this drops the last three digits.
            /// </summary>
            protected string GetBaseAddSetIdFromSetId(string i_strSetId)
            {
                if(string.IsNullOrEmpty(i_strSetId))
                {
                    throw new CdsException("E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO, "[format] Set id is null or empty");
                }

                if(i_strSetId.Length < LEN_BASE_ADD_SET_ID)
                {
                    throw new CdsException("E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO, "[format] Invalid set id length");
                }

                if(!FirmFileUtil.CheckNumber(i_strSetId))
                {
                    throw new CdsException("E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO, "[format] Invalid set id character : " + i_strSetId);
                }

                return i_strSetId.Substring(0, LEN_BASE_ADD_SET_ID);
            }
            
            /// <summary>
            /// Parses the confirm-time text exactly, with the invariant culture, and marks the
            /// result as UTC without shifting the clock value. Text that does not match the pattern
            /// throws FormatException, which the caller wraps in a CdsException.
            /// </summary>
            protected DateTime ConvertConfirmDateStringToDateTime(string i_strDateTime)
            {
                return DateTime.SpecifyKind(DateTime.ParseExact(i_strDateTime, FORMAT_OUT_FIRM_CONFIRM_TIME, CultureInfo.InvariantCulture), DateTimeKind.Utc);
            }

            #endregion
        }
        #endregion

        #region SubRuleInfoCreator
        /// <summary>
        /// SubRuleInfoCreator class .
        /// </summary> 
        public class SubRuleInfoCreator : RuleInfoCreator
        {
            /// <summary>
            /// Major format versions this parser accepts, each mapped to the highest minor version
            /// it understands. A file whose minor exceeds that value is still parsed but flagged
            /// forward compatible; a major with no entry is rejected.
            /// </summary>
            private readonly Dictionary<int, int> SUPPORTED_RULEFILE_INFO = new Dictionary<int, int>
            {
                {(int)CdsConstant.RuleFileFormat.Ver2_0, 0},
                {(int)CdsConstant.RuleFileFormat.Ver1_0, 0}
            };

            #region Private Propeties
            private CdsServiceProvider Provider { get; set; } = null;
            #endregion

            #region Public Propeties
            /// <summary>
            /// Holds the value of the RULEFILE_FORMAT line, or RULEFILE_FORMAT_VERSION_DEFAULT when
            /// the line is absent. Once the format step has passed, it is always digits, a dot and
            /// digits.
            /// </summary>
            public string FormatVersion { get; set; } = null;
            /// <summary>
            /// True when the file's minor version is above the supported minor for its major; "2.1"
            /// against a supported minor of 0 sets it.
            /// </summary>
            public bool ForwardCompatibleFlag { get; set; } = false;
            /// <summary>
            /// The block table filled by Execute. It stays null for files whose major is the Ver1_0
            /// format, because the table step returns early for them.
            /// </summary>
            public Dictionary<int, List<string[]>> CreateRuleFileTable { get; set; } = null;
            #endregion

            public SubRuleInfoCreator(string[] i_strArrRuleFile,
                CdsServiceProvider i_provider) : base(i_strArrRuleFile)
            {
                Provider = i_provider;
            }

            /// <summary>
            /// Executes the Parse program.
            /// </summary> 
            public void Execute()
            {
                // The order is required. The forward-compatible and minimum-row checks parse
                // FormatVersion, which only the first step sets, and the table step relies on both
                // checks having passed.
                UpdateRuleFileFormatInfo();
                UpdateForwardCompatibleFlag();
                CheckMinNumberOfLine();
                UpdateCreateRuleFileTable();
            }

            private void UpdateRuleFileFormatInfo()
            {
                // The format line is optional and may appear anywhere. This search consumes lines
                // up to it, but the table step later resets Index to 0.
                string[] strArrDataHeaderLine
                    = GetDataHeaderLine(STR_HEAD_RULEFILE_FORMAT, false);
                SetRuleFileFormatInfo(strArrDataHeaderLine);
            }

            /// <summary>
            /// Sets the rule file format info object.
            /// </summary> 
            /// <param name="i_strDataHeaderLine">data header 
            /// line</param> 
            private void SetRuleFileFormatInfo(string[] i_strDataHeaderLine)
            {
                // Check the Data Header Line Item Properties & Values 
                string strFormatVersion;
                CheckRuleFileFormatDataHeaderLine(i_strDataHeaderLine,
                    out strFormatVersion);
                FormatVersion = strFormatVersion;
            }

            /// <summary>
            /// Checks the contents of a rule file format data header line.
            /// </summary> 
            /// <param name="i_dataHeaderLineList">list of data header line 
            /// items</param> 
            /// <param name="o_ruleFileFormatVersion">output rule file format
            /// version</param> 
            private void CheckRuleFileFormatDataHeaderLine(
                string[] i_dataHeaderLineList, 
                out string o_ruleFileFormatVersion)
            {
                // Starting with the default means a missing format line still yields a usable
                // version.
                o_ruleFileFormatVersion = RULEFILE_FORMAT_VERSION_DEFAULT;
                    
                // An empty array is what GetDataHeaderLine returns when the optional format line
                // was not found.
                if(!i_dataHeaderLineList.Any())
                {
                    return;
                }
                try
                {
                    // Data Header Line must contain 2 Line items 
                    CheckNumberOfItemInDataHeaderLine(
                        i_dataHeaderLineList, 
                        (int)DataHeaderLineItemCountVC.RULEFILE_FORMAT, 
                        CheckType.RULEFILE_VER);
    
                    // Version pattern check 
                    CheckRuleFileFormatVersionString(
                        i_dataHeaderLineList[1]);
                }
                catch (CdsException)
                {
                    s_logger.Error("[format] Invalid rule file format version Info.");
                    throw;
                }


                // Reached only after both checks have passed, so FormatVersion is always in
                // dotted-digits form.
                o_ruleFileFormatVersion = i_dataHeaderLineList[1];
            }

            /// <summary>
            /// Checks the value of the rule file format version string.
            /// </summary> 
            /// <param name="i_strFormatVersion">format version string
            /// </param> 
            private void CheckRuleFileFormatVersionString(
                string i_strFormatVersion)
            {
                // The pattern is anchored at both ends, so "2.0" passes, while "2", "2.0.1" and "
                // 2.0" fail with FD_INVALID_RULE_FILE_FORMAT.
                Regex oRegEx = new Regex(STR_RULEFILE_VERSION_FORMAT);
                if (!oRegEx.IsMatch(i_strFormatVersion))
                {
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_RULE_FILE_FORMAT, "Format version string error : " + i_strFormatVersion);
                }
            }

            private void UpdateForwardCompatibleFlag()
            {
                // FormatVersion has passed the dotted-digits pattern, so both parts exist for the
                // indexing below.
                string[] formatVersions = FormatVersion.Split(new char[]{'.'});

                int major = int.Parse(formatVersions[0]);
                int minor = int.Parse(formatVersions[1]);

                int supportedMinor;
                // A major with no entry in SUPPORTED_RULEFILE_INFO stops parsing with
                // FD_INVALID_RULE_FILE_FORMAT2. A supported major never fails because of its
                // minor.
                if(!SUPPORTED_RULEFILE_INFO.TryGetValue(major, out supportedMinor))
                {
                    string strMessage = "[format] Not supported rulefile format version : " + FormatVersion;
                    s_logger.Error(strMessage);
                    throw new CdsException("E", CdsMessageFileManager.FD_INVALID_RULE_FILE_FORMAT2, strMessage);
                }

                // Only a higher minor sets the flag. Nothing clears it, so it stays false when the
                // minor is equal or lower.
                if (supportedMinor < minor)
                {
                    ForwardCompatibleFlag = true;
                }
            }

            private void CheckMinNumberOfLine()
            {
                // Defaults to the 1.x minimum and switches to the 2.x minimum only for the Ver2_0
                // major. The count covers every line of the file, including the format line and
                // the separators.
                int nMinNumberOfLine = MIN_ROWS_IN_RULE_FILE_1_X;

                int nMajorVersion = 
                    int.Parse(FormatVersion.Split(new char[]{'.'})[0]);
                if (nMajorVersion == 
                    (int)CdsConstant.RuleFileFormat.Ver2_0)
                {
                    nMinNumberOfLine = MIN_ROWS_IN_RULE_FILE_2_X;
                }

                if (Target.Length < nMinNumberOfLine)
                {
                    string strMessage = "[format] Rule file minimum rows error.";
                    s_logger.Error(strMessage);
                    throw new CdsException("E", CdsMessageFileManager.FD_INVALID_RULE_FILE_ROW, strMessage);
                }
            }

            private void UpdateCreateRuleFileTable()
            {
                try
                {
                    // Files whose major is the Ver1_0 format keep CreateRuleFileTable null and
                    // skip the integrity check; every other supported major is split into blocks.
                    int nVersion =
                        int.Parse(FormatVersion.Split(new char[]{'.'})[0]);
                    
                    if (nVersion == (int)CdsConstant.RuleFileFormat.Ver1_0)
                    {
                        return;
                    }

                    // The format search moved the cursor, so the block scan restarts at the first
                    // line. Lines before the first "##" belong to no block.
                    Index = 0;
                    int nStartIndex = 0;
                    Dictionary<int, List<string[]>> oRuleFileTable
                        = new Dictionary<int, List<string[]>>();

                    // At least one "##" line is required; after it is found, Index points just
                    // past it.
                    GetDataHeaderLine(SEPARATOR_TYPE_DOUBLE, true);
                    // The loop stops once fewer than two lines are left after the cursor. Trace
                    // with 8 lines, where positions 1 and 5 hold "##": the first pass starts at 1,
                    // finds position 5 (Index 6) and copies positions 1 to 4. The second pass
                    // starts at 5, finds nothing (Index 8) and copies positions 5 to 7. Then 8 < 7
                    // is false and the loop ends.
                    while (Index < (Target.Length - 1))
                    {
                        // The block starts at the "##" line just matched, so every block keeps its
                        // own separator as its first line, which the block creators later require.
                        nStartIndex = Index - 1;
                        GetDataHeaderLine(SEPARATOR_TYPE_DOUBLE, false);
                        // When another separator is found and is not the last line, the block ends
                        // just before it. When the search runs off the end, the block runs to the
                        // last line. If the last line itself is "##", Index equals Length, so that
                        // separator stays in the preceding block.
                        int nEndIndex = 
                            (Index < Target.Length) ? Index - 1 : Index;

                        string[] strArrValue
                            = new string[nEndIndex - nStartIndex];

                        for (int i = 0; i < strArrValue.Length; i++)
                        {
                            strArrValue[i] 
                                = Target[nStartIndex + i];
                        }

                        // The first marker header found in the block decides its key, so each
                        // block is filed under one key only.
                        int nTableKey = GetRuleFileTableKey(strArrValue);

                        oRuleFileTable
                            = UpdateRuleFileTable(oRuleFileTable,
                                nTableKey, strArrValue);
                    }

                    // The table is published before CheckIntegrity because that check reads
                    // CreateRuleFileTable.
                    CreateRuleFileTable = oRuleFileTable;
                    CheckIntegrity();
                }
                catch (Exception ex)
                {
                    s_logger.Error(ex);
                    throw;
                }
            }

            /// <summary>
            /// Splits each line at plain commas, without CSV quoting, and returns the key of the
            /// first line whose first item is VERSION, PAST_VERSION or OUT_TYPE_DATE. A block "##",
            /// "PAST_VERSION,2", ... gives key 2; a block with none of these headers gives 0.
            /// </summary>
            private int GetRuleFileTableKey(string[] i_strArrValue)
            {
                foreach(var strValueData in i_strArrValue)
                {
                    var dataHeader = strValueData.Split(new char[]{','}, StringSplitOptions.None);
                    if(dataHeader[0] == STR_HEAD_TARGET_VERSION)
                    {
                        return RULEFILE_TABLE_KEY_TARGET_VERSION;
                    }
                    else if(dataHeader[0] == STR_HEAD_PAST_VERSION)
                    {
                        return RULEFILE_TABLE_KEY_PAST_VERSION;
                    }
                    else if(dataHeader[0] == STR_HEAD_OUT_TYPE_DATE)
                    {
                        return RULEFILE_TABLE_KEY_OUT_TYPE_DATE;
                    }
                }
                return RULEFILE_TABLE_KEY_UNKNOWN;
            }

            private Dictionary<int, List<string[]>> UpdateRuleFileTable(Dictionary<int, List<string[]>> i_oRuleFileTable, int i_nTableKey, string[] i_strArrTableValue)
            {
                try
                {
                    // Returns a new dictionary that holds the same list objects as the input, plus
                    // the block appended to the list for its key. An existing list is therefore
                    // extended in place and shared with the input dictionary; a key seen for the
                    // first time gets a new list.
                    var updatedRuleFileTable = new Dictionary<int, List<string[]>>(i_oRuleFileTable);
                    List<string[]> lstValue;

                    if(!i_oRuleFileTable.TryGetValue(i_nTableKey, out lstValue))
                    {
                        lstValue = new List<string[]>();
                    }
                    lstValue.Add(i_strArrTableValue);
                    updatedRuleFileTable[i_nTableKey] = lstValue;

                    return updatedRuleFileTable;
                }
                catch(Exception ex)
                {
                    s_logger.Error(ex);
                    throw;
                }
            }

            private void CheckIntegrity()
            {
                // Requires a target-version block and a feature block. Keys are walked in the
                // dictionary's enumeration order, and a past-version or feature key reached before
                // the target key fails; blocks with the unknown key are ignored.
                bool bTargetVerFound = false;
                bool bOutTyeDateFound = false;
                foreach (int var in CreateRuleFileTable.Keys)
                {
                    if(var == RULEFILE_TABLE_KEY_OUT_TYPE_DATE)
                    {
                        bOutTyeDateFound = true;
                    }

                    if(var == RULEFILE_TABLE_KEY_TARGET_VERSION)
                    {
                        bTargetVerFound = true;
                    }
                    // After Key = 2 , Target firm should already be loaded
                    if((var == RULEFILE_TABLE_KEY_PAST_VERSION)
                        ||(var == RULEFILE_TABLE_KEY_OUT_TYPE_DATE))
                    {
                        if(!bTargetVerFound)
                        {
                            string strMessage = "[format] Target firm info does not exist before past firm version / feature info.";
                            s_logger.Error(strMessage);
                            throw new CdsException("E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO3, strMessage);
                        }
                    }
                }

                // A table with only past-version or unknown blocks stops here with
                // FD_INVALID_RULE_FILE_INFO3, before a missing feature block would be reported.
                if(!bTargetVerFound)
                {
                    string strMessage = "[format] Target firm info does not exist.";
                    s_logger.Error(strMessage);
                    throw new CdsException("E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO3, strMessage);
                }

                if(!bOutTyeDateFound)
                {
                    string strMessage = "[format] Feature info does not exist";
                    s_logger.Error(strMessage);
                    throw new CdsException("E", CdsMessageFileManager.FD_INVALID_OUT_FIRMTYPE, strMessage);
                }
            }
        }
        #endregion

        #region SubRuleInfoCreatorManager

        /// <summary>
        /// SubRuleInfoCreatorManager class .
        /// </summary> 
        public class SubRuleInfoCreatorManager
        {
            /// <summary>
            /// Wraps a single SubRuleInfoCreator. Execute must run before the getters, which
            /// otherwise return a null version, a false flag and a null table.
            /// </summary>
            private readonly SubRuleInfoCreator m_ruleInfoCreatorBasicInfo;

            public SubRuleInfoCreatorManager(string[] i_ruleFileList, CdsServiceProvider i_provider)
            {
                m_ruleInfoCreatorBasicInfo = new SubRuleInfoCreator(i_ruleFileList, i_provider);
            }
            /// <summary>
            /// Executes the Parse program.
            /// </summary> 
            public void Execute()
            {
                m_ruleInfoCreatorBasicInfo.Execute();
            }

            /// <summary>
            /// Gets the format version object.
            /// </summary> 
            /// <returns>Return format version</returns> 
            public string GetFormatVersion()
            {
                return m_ruleInfoCreatorBasicInfo.FormatVersion;
            }

            /// <summary>
            /// Gets the forward compatible flag object.
            /// </summary> 
            /// <returns>Return forward compatible flag</returns> 
            public bool GetForwardCompatibleFlag()
            {
                return 
                    m_ruleInfoCreatorBasicInfo.ForwardCompatibleFlag;
            }

            /// <summary>
            /// Gets the rule file table object.
            /// </summary> 
            /// <returns>Return rule file table</returns> 
            public Dictionary<int, List<string[]>> GetRuleFileTable()
            {
                return m_ruleInfoCreatorBasicInfo.CreateRuleFileTable;
            }
        }
        #endregion
        #region FirmRuleInfoCreator

        /// <summary>
        /// Firm rule info creator class .
        /// </summary> 
        public class FirmRuleInfoCreator : RuleInfoCreator
        {
            #region Private Properties
            /// <summary>
            /// Folder under which BASE_DIR and ADD_DIR paths are resolved and checked for
            /// existence.
            /// </summary>
            private readonly string m_tempFolder = null;
            /// <summary>
            /// Base ids of every set seen so far, in any block and for any key, so a set used by
            /// the target cannot be reused by a past version.
            /// </summary>
            private readonly List<string> m_allSetIdList = null;
            /// <summary>
            /// Base ids of the sets for the current key. Init recreates it on each Execute call, so
            /// it spans all past blocks of one call.
            /// </summary>
            private List<string> m_firmSetIdList = null;

            /// <summary>
            /// Every target and past version read so far; a past version equal to the target or to
            /// an earlier past version is rejected against it.
            /// </summary>
            private readonly List<string> m_allVersionList = null;
            #endregion

            #region Public Properties
            /// <summary>
            /// Result for the target block, replaced by a new instance each time a VERSION line is
            /// read.
            /// </summary>
            public FirmFileManageUtil.TargetVerRuleInfo TargetVerRule { get; set; }
            /// <summary>
            /// One entry per past-version block, in file order. The remote flag and directory steps
            /// update the last entry.
            /// </summary>
            public List<FirmFileManageUtil.PastVerRuleInfo> PastVerRuleList { get; set; }
            #endregion

            /// <summary>
            /// Constructor .
            /// </summary> 
            /// <param name="i_ruleFileTable">RuleFileTable 
            /// </param>
            /// <param name="i_tempFolder">temp folder path
            /// </param>
            public FirmRuleInfoCreator(Dictionary<int, List<string[]>> i_ruleFileTable, string i_tempFolder) : base(i_ruleFileTable)
            {
                m_tempFolder = i_tempFolder;
                TargetVerRule = new FirmFileManageUtil.TargetVerRuleInfo();
                PastVerRuleList = new List<FirmFileManageUtil.PastVerRuleInfo>();


                m_allSetIdList = new List<string>();
                m_firmSetIdList = null;

                m_allVersionList = new List<string>();
            }

            /// <summary>
            /// Executes the program .
            /// </summary> 
            /// <param name="i_nKey">The key value
            /// </param>
            public void Execute(int i_nKey)
            {
                // Each block is parsed from its first line in a fixed order: "##", the version
                // line, the remote update flag for past blocks, the "#" separator, BASE_DIR, then
                // any ADD_DIR lines. Searches skip non-matching lines, so other lines may sit
                // between these, but putting one of them out of order makes a later required
                // search fail.
                List<string[]> o_strArrList = new List<string[]>();
                Init(i_nKey, ref o_strArrList);

                foreach(string[] strArr in o_strArrList)
                {
                    Target = strArr;
                    Index = 0;

                    GetDataHeaderLine(SEPARATOR_TYPE_DOUBLE, true);

                    UpdateVersionInfo();
                    UpdateRemoteUpdateFlgInfo();

                    GetDataHeaderLine(SEPARATOR_TYPE_SINGLE, true);
                    UpdateBaseDirInfo();

                    UpdateAddDirInfo();
                }
            }

            #region Private methods

            /// <summary>
            /// Sets Key and collects the blocks to process. For the target key it takes only the
            /// first target block and raises FD_INVALID_RULE_FILE_INFO3 when there is none; for the
            /// past key it takes every past block, and none simply leaves the list empty. Any other
            /// key collects nothing, so Execute does no work for it.
            /// </summary>
            private void Init(int i_key, ref List<string[]> io_strArrList)
            {
                Key = i_key;
                Index = 0;
                m_firmSetIdList = new List<string>();
                if(i_key == RULEFILE_TABLE_KEY_TARGET_VERSION)
                {
                    List<string[]> lstTargetVersion;
                    if(RuleFileTable.TryGetValue(i_key, out lstTargetVersion))
                    {
                        io_strArrList.Add(lstTargetVersion[0]);
                    }
                    else
                    {
                        string strMessage = "[format] Target version info does not exist.";
                        s_logger.Error(strMessage);
                        throw new CdsException("E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO3, strMessage);
                    }
                }
                else if(i_key == RULEFILE_TABLE_KEY_PAST_VERSION)
                {
                    List<string[]> lstPastVersion;
                    if(RuleFileTable.TryGetValue(i_key, out lstPastVersion))
                    {
                        io_strArrList.AddRange(lstPastVersion);
                    }
                }
            }

            private void UpdateVersionInfo()
            {
                if (Key == RULEFILE_TABLE_KEY_TARGET_VERSION)
                {
                    string[] strVersion
                        = GetDataHeaderLine(STR_HEAD_TARGET_VERSION, true);
                    SetVersionInfo(strVersion);
                }
                else if (Key == RULEFILE_TABLE_KEY_PAST_VERSION)
                {
                    string[] strVersion
                        = GetDataHeaderLine(STR_HEAD_PAST_VERSION, true);
                    SetPastVersionInfo(strVersion);
                }
            }

            /// <summary>
            /// Sets the version info object.
            /// </summary> 
            /// <param name="i_strArrDataHeaderLine">data header line
            /// </param>
            private void SetVersionInfo(string[] i_strArrDataHeaderLine)
            {
                // Information check 
                CheckVersionDataHeaderLine(i_strArrDataHeaderLine);

                TargetVerRule = new FirmFileManageUtil.TargetVerRuleInfo();

                TargetVerRule.GrpVersion = i_strArrDataHeaderLine[1];

                // Recorded so that later past blocks can be checked against the target version.
                m_allVersionList.Add(i_strArrDataHeaderLine[1]);
            }

            /// <summary>
            /// Checks the contents of a version data header line.
            /// </summary> 
            /// <param name="i_dataHeaderLineList">list of data header 
            /// line items</param> 
            private void CheckVersionDataHeaderLine(
                string[] i_dataHeaderLineList)
            {
                // Checks the item count, then a length of 1 to MAX_GROUP_VERSION characters, then
                // the digits or digits.digits pattern. Each failure throws
                // FD_INVALID_RULE_FILE_INFO3.
                if (i_dataHeaderLineList.Length
                    != (int)DataHeaderLineItemCountVC.VERSION)
                {
                    string strMessage = string.Format("[format] Number of version data header item error : {0}", i_dataHeaderLineList);
                    s_logger.Error(strMessage);
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO3, strMessage);
                }

                if ((i_dataHeaderLineList[1].Length < 1)
                    || (MAX_GROUP_VERSION < i_dataHeaderLineList[1].Length))
                {
                    string strMessage = string.Format("[format] Version string length error : {0}", i_dataHeaderLineList);
                    s_logger.Error(strMessage);
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO3, strMessage);
                }

                // STR_VERSION_FORMAT accepts "12" and "1.2" but rejects "1.2.3" and "v1".
                Regex oRegEx = new Regex(STR_VERSION_FORMAT);
                if (!oRegEx.IsMatch(i_dataHeaderLineList[1]))
                {
                    string strMessage = string.Format("[format] Version string format error : {0}", i_dataHeaderLineList);
                    s_logger.Error(strMessage);
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO3, strMessage);
                }
            }

            /// <summary>
            /// Sets the past version info object.
            /// </summary> 
            /// <param name="i_strArrDataHeaderLine">data header line
            /// </param>
            private void SetPastVersionInfo(string[] i_strArrDataHeaderLine)
            {
                // Information check 
                CheckPastVersionDataHeaderLine(i_strArrDataHeaderLine);

                // The past entry is appended before its remote flag and directories are parsed, so
                // those later steps update the last item of PastVerRuleList.
                FirmFileManageUtil.PastVerRuleInfo pastVerRule =
                    new FirmFileManageUtil.PastVerRuleInfo();
                pastVerRule.GrpVersion = i_strArrDataHeaderLine[1];

                PastVerRuleList.Add(pastVerRule);

                m_allVersionList.Add(i_strArrDataHeaderLine[1]);
            }

            /// <summary>
            /// Checks the contents of a past version data header line.
            /// </summary> 
            /// <param name="i_strArrDataHeaderLine">list of data header line 
            /// items</param> 
            private void CheckPastVersionDataHeaderLine(
                string[] i_strArrDataHeaderLine)
            {
                // Same length and pattern rules as for VERSION, but failures use
                // FD_INVALID_RULE_FILE_INFO4, and the value must also differ from every version
                // recorded so far.
                if (i_strArrDataHeaderLine.Length
                    != (int)DataHeaderLineItemCountVC.PAST_VERSION)
                {
                    string strMessage = string.Format("[format] Number of past version data header item error : {0}", i_strArrDataHeaderLine);
                    s_logger.Error(strMessage);
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO4, strMessage);
                }

                if ((i_strArrDataHeaderLine[1].Length < 1)
                    || (MAX_GROUP_VERSION < i_strArrDataHeaderLine[1].Length))
                {
                    string strMessage = string.Format("[format] Past ersion string length error : {0}", i_strArrDataHeaderLine);
                    s_logger.Error(strMessage);
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO4, strMessage);
                }

                Regex oRegEx = new Regex(STR_VERSION_FORMAT);
                if (!oRegEx.IsMatch(i_strArrDataHeaderLine[1]))
                {
                    string strMessage = string.Format("[format] Past version string format error : {0}", i_strArrDataHeaderLine);
                    s_logger.Error(strMessage);
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO4, strMessage);
                }

                // Versions are compared as exact strings, so "1.0" and "1.00" count as different
                // versions.
                bool bIsExist = m_allVersionList.Any(
                    v => v == i_strArrDataHeaderLine[1]);
                if (bIsExist)
                {
                    string strMessage = string.Format("[format] Past version already exist : {0}", i_strArrDataHeaderLine);
                    s_logger.Error(strMessage);
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO4, strMessage);
                }
            }

            /// <summary>
            /// Updates the remote update flg info.
            /// </summary> 
            private void UpdateRemoteUpdateFlgInfo()
            {
                // Target blocks have no remote update flag. For past blocks the line is required
                // and must follow PAST_VERSION.
                if (Key == RULEFILE_TABLE_KEY_PAST_VERSION)
                {
                    string[] strArrRemoteUpdateFlg
                        = GetDataHeaderLine(STR_HEAD_REMOTE_UPDATE_FLAG, true);
                    SetRemoteUpdateFlgInfo(strArrRemoteUpdateFlg);
                }
            }

            /// <summary>
            /// Sets the remote update flg info.
            /// </summary> 
            /// <param name="i_strArrDataHeader">data header line</param>
            private void SetRemoteUpdateFlgInfo(string[] i_strArrDataHeader)
            {
                int remoteUpdateFlg;

                // Check RemoteUpdateFlg pattern 
                CheckRemoteUpdateFlgInfo(i_strArrDataHeader, out remoteUpdateFlg);

                // Only the value 1 gives true and 0 gives false; no other value gets past the
                // checks.
                bool bUpdateFlg = 
                    remoteUpdateFlg == REMOTE_UPDATE_FLAG_ON;

                // The item is read, changed and written back to the list, which keeps the change
                // whether PastVerRuleInfo is a class or a struct.
                FirmFileManageUtil.PastVerRuleInfo pastVerRule = 
                    PastVerRuleList[PastVerRuleList.Count- 1];
                pastVerRule.UpdateFlag = bUpdateFlg;
                PastVerRuleList[PastVerRuleList.Count - 1] = pastVerRule;
            }

            /// <summary>
            /// Checks the remote update flag info.
            /// </summary> 
            /// <param name="i_dataHeaderList">list of data header 
            /// line items</param> 
            /// <param name="o_remoteUpdateFlg">output remote update flag
            /// </param>
            private void CheckRemoteUpdateFlgInfo(
                string[] i_dataHeaderList, out int o_remoteUpdateFlg)
            {
                // Fixed for Invalid, will update with correct value once validated 
                o_remoteUpdateFlg = REMOTE_UPDATE_FLAG_INVALID;

                // Data Header must contain 2 Lines 
                if (i_dataHeaderList.Length
                    != (int)DataHeaderLineItemCountVC.REMOTE_UPDATE_FLAG)
                {
                    string strMessage = string.Format("[format] Number of remote update flag data header item error : {0}", i_dataHeaderList);
                    s_logger.Error(strMessage);
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO, strMessage);
                }

                // The exact length, together with the digit check that follows, limits the value
                // to one digit before the 0/1 check.
                if (i_dataHeaderList[1].Length != MAX_LEN_REMOTE_UPD_FLG)
                {
                    string strMessage = string.Format("[format] Remote update flag string length error : {0}", i_dataHeaderList);
                    s_logger.Error(strMessage);
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO, strMessage);
                }

                if (!FirmFileUtil.CheckNumber(i_dataHeaderList[1]))
                {
                    string strMessage = "[format] Remote update flag data string format error : {i_dataHeaderList}";
                    s_logger.Error(strMessage);
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO, strMessage);
                }

                // After the single-digit checks this parse cannot see more than one digit. The
                // value must then equal REMOTE_UPDATE_FLAG_ON or REMOTE_UPDATE_FLAG_OFF.
                int nFlag = int.Parse(i_dataHeaderList[1]);
                if ((REMOTE_UPDATE_FLAG_ON != nFlag) 
                    && (REMOTE_UPDATE_FLAG_OFF != nFlag))
                {
                    string strMessage = "[format] Remote update flag info invalid.";
                    s_logger.Error(strMessage);
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO, strMessage);
                }

                o_remoteUpdateFlg = int.Parse(i_dataHeaderList[1]);
            }

            /// <summary>
            /// Updates the base dir info.
            /// </summary> 
            private void UpdateBaseDirInfo()
            {
                string[] strArrBaseDir
                    = GetDataHeaderLine(STR_HEAD_BASE_DIRECTORY, true);
                SetBaseDirInfo(strArrBaseDir);
            }

            /// <summary>
            /// Sets the base dir info.
            /// </summary> 
            /// <param name="i_strArrDataHeader">data header line</param>
            private void SetBaseDirInfo(string[] i_strArrDataHeader)
            {
                // Information check 
                FirmFileManageUtil.PathSetId pathSetid;
                // Stores the checked base set in the target rule or in the last past rule,
                // depending on Key. Its base id then goes into both id lists, so add sets and
                // later blocks are checked against it.
                string strBaseSetId;
                CheckBaseDirInfo(i_strArrDataHeader, out pathSetid, 
                    out strBaseSetId);

                // Copy information 
                if (Key == RULEFILE_TABLE_KEY_TARGET_VERSION)
                {
                    TargetVerRule.BaseSetInfo = pathSetid;
                }
                else if (Key == RULEFILE_TABLE_KEY_PAST_VERSION)
                {
                    FirmFileManageUtil.PastVerRuleInfo pastVerRule =
                        PastVerRuleList[PastVerRuleList.Count - 1];
                    pastVerRule.BaseSetInfo = pathSetid;

                    PastVerRuleList[PastVerRuleList.Count - 1] = pastVerRule;
                }
                m_firmSetIdList.Add(strBaseSetId);
                m_allSetIdList.Add(strBaseSetId);
            }

            /// <summary>
            /// Checks the contents of a base directory data header line.
            /// </summary> 
            /// <param name="i_strArrDataHeader">data header 
            /// line items</param> 
            /// <param name="o_pathSetId">output path setid</param> 
            /// <param name="o_baseSetId">output base setid</param> 
            private void CheckBaseDirInfo(string[] i_strArrDataHeader,
                out FirmFileManageUtil.PathSetId o_pathSetId, 
                out string o_baseSetId)
            {
                // Validates BASE_DIR in order: item count, set id from the path, base id from its
                // leading digits, no earlier use of that base id anywhere in the file, and an
                // existing folder under the temp folder. A CdsException passes through after a log
                // line; any other exception becomes FD_INVALID_RULE_FILE_INFO.
                o_pathSetId = new FirmFileManageUtil.PathSetId();
                o_baseSetId = null;

                try
                {
                    // Data Header Line must contain 2 Line items 
                    CheckNumberOfItemInDataHeaderLine(
                        i_strArrDataHeader,
                        (int)DataHeaderLineItemCountCommon.BASE_SET, 
                        CheckType.BASE_SET_FLD);

                    // convert SetId
                    string strSetId = GetSetIdFromFldPathInfoItem(
                        i_strArrDataHeader[1]);

                    string strBaseSetId = GetBaseAddSetIdFromSetId(
                        strSetId);

                    // Check duplication for Past version
                    CheckDuplication(
                        m_allSetIdList, strBaseSetId);

                    string strConvertedSetDirectoryPath = GetConvertedSetDirectoryPath(m_tempFolder, i_strArrDataHeader[1]);
                    CheckExistDirectory(strConvertedSetDirectoryPath);

                    // The outputs are assigned only after every check, so on failure they keep the
                    // empty PathSetId and the null id.
                    o_baseSetId = strBaseSetId;
                    o_pathSetId.SetId = strSetId;
                    o_pathSetId.Path = strConvertedSetDirectoryPath;
                }
                catch (CdsException)
                {
                    s_logger.Error("[format] Invalid Basic Set Directory Info.");
                    throw;
                }
                catch (Exception ex)
                {
                    string strMessage = "[format] Invalid Basic Set Directory Info.";
                    s_logger.Error(strMessage);
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO, strMessage, ex);
                }
            }

            /// <summary>
            /// Updates the add dir info.
            /// </summary> 
            private void UpdateAddDirInfo()
            {
                // Reads ADD_DIR lines until an optional search fails, then moves back to just
                // after the last match (the last ADD_DIR, or BASE_DIR when there is none). A block
                // with no ADD_DIR is valid.
                while (true)
                {
                    string[] strArrAddDir
                        = GetDataHeaderLine(STR_HEAD_ADD_DIRECTORY, false);

                    if (!strArrAddDir.Any())
                    {
                        UpdateIndexNextOfLastFoundLine();
                        return;
                    }

                    SetAddDirInfo(strArrAddDir);
                }
            }

            /// <summary>
            /// Sets the add dir info.
            /// </summary> 
            /// <param name="i_strArrDataHeader">data header 
            /// line</param>
            private void SetAddDirInfo(string[] i_strArrDataHeader)
            {
                // Info check 
                FirmFileManageUtil.PathSetId pathSetid;
                // Add sets accumulate: for the target they go into TargetVerRule.AddSetInfo,
                // otherwise into the last past rule. Their base ids are added to both id lists as
                // they are accepted.
                string strAddSetId;
                CheckAddDirInfo(i_strArrDataHeader, out pathSetid, 
                    out strAddSetId);

                // Copy Info 
                if (Key == RULEFILE_TABLE_KEY_TARGET_VERSION)
                {
                    TargetVerRule.AddSetInfo.Add(pathSetid);
                }
                else if (Key == RULEFILE_TABLE_KEY_PAST_VERSION)
                {
                    FirmFileManageUtil.PastVerRuleInfo pastVerRule =
                        PastVerRuleList[PastVerRuleList.Count - 1];
                    pastVerRule.AddSetInfo.Add(pathSetid);

                    PastVerRuleList[PastVerRuleList.Count - 1] = pastVerRule;
                }
                m_firmSetIdList.Add(strAddSetId);
                m_allSetIdList.Add(strAddSetId);
            }

            /// <summary>
            /// Checks the contents of an add directory data header line.
            /// </summary> 
            /// <param name="i_dataHeaderLineList">list of data header 
            /// line items</param> 
            /// <param name="o_pathSetId">output path setid</param> 
            /// <param name="o_addSetId">output add setid</param> 
            private void CheckAddDirInfo(
                string[] i_dataHeaderLineList,
                out FirmFileManageUtil.PathSetId o_pathSetId,
                out string o_addSetId)
            {
                // Uses the same steps as BASE_DIR. The base id is rejected if it was already used
                // by any set in this file, including the block's own base set or an earlier
                // ADD_DIR.
                o_pathSetId = new FirmFileManageUtil.PathSetId();
                o_addSetId = null;

                try
                {
                    // Check Addset Line size 
                    CheckNumberOfItemInDataHeaderLine(
                        i_dataHeaderLineList,
                        (int)DataHeaderLineItemCountCommon.ADD_SET, 
                        CheckType.ADD_SET_FLD);

                    // convert SetId
                    string strSetId = GetSetIdFromFldPathInfoItem(
                        i_dataHeaderLineList[1]);

                    string strBaseSetId = GetBaseAddSetIdFromSetId(
                        strSetId);

                    CheckDuplication(m_firmSetIdList, strBaseSetId);
                    CheckDuplication(m_allSetIdList, strBaseSetId);

                    // convert Directory Schema from / to \ 
                    string strConvertedSetDirectoryPath = GetConvertedSetDirectoryPath(m_tempFolder, i_dataHeaderLineList[1]);
                    CheckExistDirectory(strConvertedSetDirectoryPath);

                    o_addSetId = strBaseSetId;
                    o_pathSetId.SetId = strSetId;
                    o_pathSetId.Path = strConvertedSetDirectoryPath;
                }
                catch (CdsException)
                {
                    s_logger.Error("[format] Invalid Add Set Directory Info.");
                    throw;
                }
                catch (Exception ex)
                {
                    string strMessage = "[format] Invalid Add Set Directory Info.";
                    s_logger.Error(strMessage);
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO, strMessage, ex);
                }
            }
            #endregion
        }
        #endregion

        #region FeatureRuleInfoCreator

        /// <summary>
        /// FeatureRuleInfoCreator class .
        /// </summary> 
        public class FeatureRuleInfoCreator : RuleInfoCreator
        {
            #region Public Properties
            //Fields 
            public FirmFileManageUtil.OutFirmTypeInfo OutFirmTypeInfo { get; set; } = null;
            /// <summary>
            /// Value of the ALL_UPDATE_FLG line, or null when the feature block has none. A
            /// non-null value makes EXCLUDE_COMPARE lines mandatory.
            /// </summary>
            public int? AllUpdateAttribute { get; set; } = null;
            #endregion

            public FeatureRuleInfoCreator(Dictionary<int, List<string[]>> i_ruleFileTable) : base(i_ruleFileTable)
            {

            }

            /// <summary>
            /// Executes the program .
            /// </summary> 
            /// <param name="i_nKey">The key value
            /// </param>
            public void Execute(int i_nKey)
            {
                // Parses the feature block: "##", OUT_TYPE_DATE, one or more OUT_TYPE lines, then
                // an optional "#" part holding ALL_UPDATE_FLG and EXCLUDE_COMPARE lines. It then
                // builds the per-band list.
                List<string[]> o_oStrArrList = new List<string[]>();
                Init(i_nKey, ref o_oStrArrList);

                foreach (string[] strArr in o_oStrArrList)
                {
                    Target = strArr;
                    Index = 0;

                    GetDataHeaderLine(SEPARATOR_TYPE_DOUBLE, true);
                    UpdateOutTypeDateInfo();
                    UpdateOutTypeInfo();

                    GetDataHeaderLine(SEPARATOR_TYPE_SINGLE, false);
                    // The "#" part is processed only when lines remain after the separator. A
                    // missing separator leaves Index at the end, and a separator on the last line
                    // leaves nothing to read, so in both cases the exclude and band-matching
                    // checks do not run.
                    if(Index < strArr.Length)
                    {
                        UpdateAllUpdateFlgInfo();
                        UpdateExcludeCompareInfo();
                    }
                }
                // Runs once after all blocks and merges the '*' entry's lists, if there is one,
                // into each band entry.
                CreateDeviceProductRegistInfoList();
            }

            #region Private methods

            /// <summary>
            /// Takes only the first block for the key. The indexer throws KeyNotFoundException when
            /// the table has no such block, which CheckIntegrity rules out for the feature key
            /// after a successful table step.
            /// </summary>
            private void Init(int i_nKey, ref List<string[]> io_oStrArrList)
            {
                Key = i_nKey;
                Index = 0;
                io_oStrArrList.Add(RuleFileTable[i_nKey][0]);
            }

            /// <summary>
            /// Updates the out type date info.
            /// </summary> 
            private void UpdateOutTypeDateInfo()
            {
                string[] strArrOutTypeDate 
                    = GetDataHeaderLine(STR_HEAD_OUT_TYPE_DATE, true);
                SetOutTypeDateInfo(strArrOutTypeDate);
            }

            /// <summary>
            /// Sets the out type date info.
            /// </summary> 
            /// <param name="i_strArrOutTypeDate">data header 
            /// line</param>
            private void SetOutTypeDateInfo(string[] i_strArrOutTypeDate)
            {
                // Information check 
                DateTime dateTime;
                CheckOutTypeDateDataHeaderLine(i_strArrOutTypeDate,out dateTime);

                // A fresh OutFirmTypeInfo with an empty product table is created here, so OUT_TYPE
                // lines must come after OUT_TYPE_DATE.
                OutFirmTypeInfo = new FirmFileManageUtil.OutFirmTypeInfo();
                // Copy 
                OutFirmTypeInfo.DeviceProductRegistInfoTable = new Dictionary<string, DeviceProductRegistInfo>();
                OutFirmTypeInfo.ConfirmDate = dateTime;
            }

            /// <summary>
            /// Checks the contents of an out type date data header line.
            /// </summary> 
            /// <param name="i_dataHeaderLineList">list of data header 
            /// line items</param> 
            /// <param name="o_dateTime">output date time</param> 
            private void CheckOutTypeDateDataHeaderLine(
                string[] i_dataHeaderLineList,
                out DateTime o_dateTime)
            {
                // Item-count errors arrive as CdsException and are rethrown. A date parse failure
                // arrives as FormatException and becomes FD_INVALID_OUT_FIRMTYPE.
                o_dateTime = new DateTime();
                try
                {
                    // Data Header Line must contain 2 Line items 
                    CheckNumberOfItemInDataHeaderLine(i_dataHeaderLineList,(int)DataHeaderLineItemCountFeature.OUT_TYPE_DATE, CheckType.OUT_FIRM_TYPE);
                        o_dateTime
                        = ConvertConfirmDateStringToDateTime(
                            i_dataHeaderLineList[1]);
                }
                catch (CdsException)
                {
                    s_logger.Error("[format] Out firm type date Info.");
                    throw;
                }
                catch (Exception ex)
                {
                    string strMessage = "[format] Out firm type date Info.";
                    s_logger.Error(strMessage);
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_OUT_FIRMTYPE, strMessage, ex);
                }
            }

            /// <summary>
            /// Updates the out type info.
            /// </summary> 
            private void UpdateOutTypeInfo()
            {
                // One OUT_TYPE line is required, and more are read until an optional search fails;
                // the cursor then moves back to just after the last OUT_TYPE. At least one entry
                // must be band-specific, so a block with only a '*' OUT_TYPE fails with
                // FD_INVALID_RULE_FILE_INFO2.
                string[] strArrOutType = GetDataHeaderLine(STR_HEAD_OUT_TYPE, true);
                SetOutTypeInfo(strArrOutType);

                while(true)
                {
                    strArrOutType = GetDataHeaderLine(STR_HEAD_OUT_TYPE, false);

                    if(!strArrOutType.Any())
                    {
                        UpdateIndexNextOfLastFoundLine();
                        break;
                    }
                    SetOutTypeInfo(strArrOutType);
                }

                CheckExistOutTypeInfoByFirmTypeKind(OutFirmTypeInfo.DeviceProductRegistInfoTable, 
                    ComparisionFirmTypeKind.OutTypeDataBand);
            }

            /// <summary>
            /// Sets the out type info.
            /// </summary> 
            /// <param name="i_strArrOutType">data header 
            /// line</param>
            private void SetOutTypeInfo(string[] i_strArrOutType)
            {
                // Info check 
                DeviceProductRegistInfo deviceProductRegistInfo;
                // Entries are keyed by device product code. For a band this is the same text as
                // its DataBandFrom, and for the wildcard line it is '*'.
                CheckOutTypeDataHeaderLine(i_strArrOutType, out deviceProductRegistInfo);

                //Copy
                OutFirmTypeInfo.DeviceProductRegistInfoTable[deviceProductRegistInfo.DeviceProductInfo.DeviceProductCode] = deviceProductRegistInfo;
            }

            /// <summary>
            /// Checks the contents of an out type data header line.
            /// </summary> 
            /// <param name="i_dataHeaderLineList">list of data header 
            /// line items</param> 
            /// <param name="o_deviceProductRegistInfo">output device product
            /// regitration information</param> 
            private void CheckOutTypeDataHeaderLine(
                string[] i_dataHeaderLineList, 
                out DeviceProductRegistInfo o_deviceProductRegistInfo)
            {
                // Splits an OUT_TYPE line into a band or '*' and a firm type list. A band is
                // parsed into code, from and to; '*' sets all three to '*'. The list is stored
                // under OutTypeDataBand for a band and under OutType for '*', which is how later
                // steps tell the two apart.
                o_deviceProductRegistInfo = new DeviceProductRegistInfo();
                try
                {
                    // Data Header Line must contain 3 Line items 
                    CheckNumberOfItemInDataHeaderLine(
                        i_dataHeaderLineList,
                        (int)DataHeaderLineItemCountFeature.OUT_TYPE,
                        CheckType.OUT_FIRM_TYPE);

                    string strDevProCode;
                    string strDataBandFrom;
                    string strDataBandTo;
                    //Information check 
                    if (i_dataHeaderLineList[1] != CdsConstant.ASTARISK)
                    {
                        CheckDataBandFormat(
                            i_dataHeaderLineList[1],
                            out strDevProCode,
                            out strDataBandFrom,
                            out strDataBandTo,
                            CheckType.OUT_FIRM_TYPE);
                    }
                    else
                    {
                        strDevProCode = CdsConstant.ASTARISK;
                        strDataBandFrom = CdsConstant.ASTARISK;
                        strDataBandTo = CdsConstant.ASTARISK;
                    }

                    List<string> lstOutFirmType;
                    CheckOutFirmTypeDataOutType(
                        i_dataHeaderLineList[2],
                        strDevProCode,
                        strDataBandFrom,
                        strDataBandTo,
                        out lstOutFirmType);

                    DeviceProduct deviceProduct = new DeviceProduct();
                    deviceProduct.DeviceProductCode = strDevProCode;
                    deviceProduct.DataBandFrom = strDataBandFrom;
                    deviceProduct.DataBandTo = strDataBandTo;

                    Dictionary<ComparisionFirmTypeKind, List<string>> oFirmTypeTable =
                        new Dictionary<ComparisionFirmTypeKind, List<string>>();

                    // The kind chosen here is what CheckExistOutTypeInfoByFirmTypeKind and
                    // CheckOutFirmTypeDataBandIntegrity test for later.
                    if (strDevProCode == CdsConstant.ASTARISK)
                    {
                        oFirmTypeTable[ComparisionFirmTypeKind.OutType] = lstOutFirmType;
                    }
                    else
                    {
                        oFirmTypeTable[ComparisionFirmTypeKind.OutTypeDataBand] = lstOutFirmType;
                    }

                    o_deviceProductRegistInfo.DeviceProductInfo = deviceProduct;
                    o_deviceProductRegistInfo.OutFirmTypeTable = oFirmTypeTable;
                }
                catch (CdsException)
                {
                    s_logger.Error("[format] Invalid out type Info.");
                    throw;
                }
            }

            /// <summary>
            /// Updates the all update flg info.
            /// </summary> 
            private void UpdateAllUpdateFlgInfo()
            {
                // ALL_UPDATE_FLG is optional. When it is absent, the cursor returns to just after
                // the "#" separator, so the EXCLUDE_COMPARE search starts from there.
                string[] strArrAllUpdateFlg = GetDataHeaderLine(STR_HEAD_ALL_UPDATE_FLG, false);
                if(strArrAllUpdateFlg.Length == 0)
                {
                    UpdateIndexNextOfLastFoundLine();
                    return;
                }
               
                SetAllUpdateFlgInfo(strArrAllUpdateFlg);
            }

            /// <summary>
            /// Sets the all update flg info.
            /// </summary> 
            /// <param name="i_allUpdateFlgList">list of data header 
            /// line items</param>
            private void SetAllUpdateFlgInfo(string[] i_allUpdateFlgList)
            {
                int? allUpdateAttribute;
                CheckAllUpdateFlgDataHeaderLine(i_allUpdateFlgList, out allUpdateAttribute);

                AllUpdateAttribute = allUpdateAttribute;
            }

            /// <summary>
            /// Checks the contents of an all update flg data header line.
            /// </summary> 
            /// <param name="i_dataHeaderLineList">list of data header 
            /// line items</param> 
            /// <param name="o_allUpdateAttribute">output all update attribute
            /// </param>
            private void CheckAllUpdateFlgDataHeaderLine(
                string[] i_dataHeaderLineList, 
                out int? o_allUpdateAttribute)
            {
                // The value is converted with int.Parse; a non-integer makes it throw, and the
                // general catch turns that into FD_INVALID_ALL_UPDATE_FLAG. The out value stays
                // null on any failure.
                o_allUpdateAttribute = null;

                try
                {
                    // Data Header Line must contain 2 Line items 
                    CheckNumberOfItemInDataHeaderLine(i_dataHeaderLineList,
                        (int)DataHeaderLineItemCountFeature.ALL_UPD_FLG,
                        CheckType.ALL_UPDATE_FLG);

                    // Check ALL_UPDATE_FLG pattern 
                    FirmFileUtil.CheckNumber(i_dataHeaderLineList[1]);

                    o_allUpdateAttribute = int.Parse(i_dataHeaderLineList[1]);
                }
                catch (CdsException)
                {
                    s_logger.Error("[format] Invalid All Update Flag Info.");
                    throw;
                }
                catch(Exception ex)
                {
                    string strMessage = "[format] Invalid All Update Flag Info.";
                    s_logger.Error(strMessage);
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_ALL_UPDATE_FLAG, strMessage, ex);
                }
            }

            /// <summary>
            /// Updates the exclude compare info.
            /// </summary> 
            private void UpdateExcludeCompareInfo()
            {
                // With an ALL_UPDATE_FLG value, the first EXCLUDE_COMPARE is required; further
                // ones are optional, and the cursor returns to just after the last one read. With
                // the flag, at least one band-specific exclusion must then exist. In every case
                // each band must have both an OUT_TYPE list and an EXCLUDE_COMPARE list, or
                // neither.
                string[] strArrExcludeCompare = null;

                if (AllUpdateAttribute.HasValue)
                {
                    strArrExcludeCompare = GetDataHeaderLine(STR_HEAD_EXCLUDE_COMPARE, true);
                    SetExcludeCompareInfo(strArrExcludeCompare);
                }
                while(true)
                {
                    strArrExcludeCompare =
                        GetDataHeaderLine(STR_HEAD_EXCLUDE_COMPARE, false);

                    if(!strArrExcludeCompare.Any())
                    {
                        UpdateIndexNextOfLastFoundLine();
                        break;
                    }
                    SetExcludeCompareInfo(strArrExcludeCompare);
                }

                if (AllUpdateAttribute.HasValue)
                {
                    CheckExistOutTypeInfoByFirmTypeKind(
                        OutFirmTypeInfo.DeviceProductRegistInfoTable, 
                        ComparisionFirmTypeKind.ExcludeCompareDataBand);
                }

                CheckOutFirmTypeDataBandIntegrity(
                    OutFirmTypeInfo.DeviceProductRegistInfoTable);
            }

            /// <summary>
            /// Sets the exclude compare info.
            /// </summary> 
            /// <param name="i_strArrExcludeCompare">data header 
            /// line</param>
            private void SetExcludeCompareInfo(string[] i_strArrExcludeCompare)
            {
                // Attaches the excluded firm types to the entry for the line's code. A band code
                // must already exist from OUT_TYPE, while a '*' line with no '*' OUT_TYPE gets a
                // new '*' entry with an empty kind table. The list goes under ExcludeCompare for
                // '*' and under ExcludeCompareDataBand for a band, and the entry is written back
                // to the table.
                string strDevProCode;
                List<string> strLstOutFirmType;

                CheckExcludeCompareDataHeaderLine(i_strArrExcludeCompare, out strDevProCode, out strLstOutFirmType);

                DeviceProductRegistInfo deviceProductRegistInfo;
                if(!OutFirmTypeInfo.DeviceProductRegistInfoTable.TryGetValue(strDevProCode, out deviceProductRegistInfo) )
                {
                    if(strDevProCode == CdsConstant.ASTARISK)
                    {
                        DeviceProduct deviceProduct = new DeviceProduct();
                        deviceProduct.DeviceProductCode = CdsConstant.ASTARISK;
                        deviceProduct.DataBandFrom = CdsConstant.ASTARISK;
                        deviceProduct.DataBandTo = CdsConstant.ASTARISK;

                        deviceProductRegistInfo = new DeviceProductRegistInfo();
                        deviceProductRegistInfo.DeviceProductInfo = deviceProduct;
                        deviceProductRegistInfo.OutFirmTypeTable = new Dictionary<ComparisionFirmTypeKind, List<string>>();
                    }
                }

                if (strDevProCode == CdsConstant.ASTARISK)
                {
                    deviceProductRegistInfo.OutFirmTypeTable[ComparisionFirmTypeKind.ExcludeCompare] = strLstOutFirmType;
                }
                else
                {
                    deviceProductRegistInfo.OutFirmTypeTable[ComparisionFirmTypeKind.ExcludeCompareDataBand] = strLstOutFirmType;
                }
                OutFirmTypeInfo.DeviceProductRegistInfoTable[strDevProCode] = deviceProductRegistInfo;
            }

            /// <summary>
            /// Checks the contents of an exclude compare data header line.
            /// </summary> 
            /// <param name="i_dataHeaderLineList">list of data header 
            /// line items</param> 
            /// <param name="o_deviceProductCode">output device product code
            /// </param>
            /// <param name="o_deviceProductRegistInfo">output device product 
            /// regitration information</param> 
            private void CheckExcludeCompareDataHeaderLine(
                string[] i_dataHeaderLineList,
                out string o_deviceProductCode,
                out List<string> o_deviceProductRegistInfo)
            {
                // Has the same shape as an OUT_TYPE line: a band or '*', then a firm type list.
                // Band format errors use the EXCLUDE_COMPARE check category, and unexpected
                // exceptions become FD_INVALID_EXCLUDE_COMPARE.
                o_deviceProductCode = string.Empty;
                o_deviceProductRegistInfo = new List<string>();

                try
                {
                    // Data Header Line must contain 3 Line items 
                    CheckNumberOfItemInDataHeaderLine(i_dataHeaderLineList,
                        (int)DataHeaderLineItemCountFeature.EXCLUDE_COMPARE,
                        CheckType.EXCLUDE_COMPARE);

                    string strDevProCode = null;
                    string strDataBandFrom = null;
                    string strDataBandTo = null;
                    //Information check 
                    if (i_dataHeaderLineList[1] != CdsConstant.ASTARISK)
                    {
                        CheckDataBandFormat(
                            i_dataHeaderLineList[1], 
                            out strDevProCode,
                            out strDataBandFrom,
                            out strDataBandTo,
                            CheckType.EXCLUDE_COMPARE);
                    }
                    else
                    {
                        strDevProCode = CdsConstant.ASTARISK;
                        strDataBandFrom = CdsConstant.ASTARISK;
                        strDataBandTo = CdsConstant.ASTARISK;
                    }

                    List<string> lstOutFirmType = new List<string>();
                    CheckOutFirmTypeDataExcludeCompare(
                        i_dataHeaderLineList[2],
                        strDevProCode,
                        strDataBandFrom,
                        strDataBandTo,
                        out lstOutFirmType);

                    o_deviceProductCode = strDevProCode;
                    o_deviceProductRegistInfo = lstOutFirmType;
                }
                catch (CdsException)
                {
                    s_logger.Error("[format] Invalid Exclude Compare Info.");
                    throw;
                }
                catch(Exception ex)
                {
                    string strMessage = "[format] Invalid Exclude Compare Info.";
                    s_logger.Error(strMessage);
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_EXCLUDE_COMPARE,
                        strMessage, ex);
                }
            }

            /// <summary>
            /// Builds the per-band list used after parsing. Without a '*' entry, the list is every
            /// table entry. With one, the '*' entry itself is left out, and each band entry is
            /// copied with the '*' entry's OutType and ExcludeCompare lists added, so the wildcard
            /// settings apply to every band.
            /// </summary>
            private void CreateDeviceProductRegistInfoList()
            {
                DeviceProductRegistInfo asteriskFeature;
                // Create Databand info
                // when '*' device product doesn't exist
                if(!OutFirmTypeInfo.DeviceProductRegistInfoTable.TryGetValue(CdsConstant.ASTARISK, out asteriskFeature))
                {
                    // OutFirmTypeDataBandInfoList - add all
                    OutFirmTypeInfo.OutFirmTypeDataBandInfoList 
                        = new List<DeviceProductRegistInfo>(
                            OutFirmTypeInfo.DeviceProductRegistInfoTable.Values).ToArray();
                }
                else
                {
                    // OutFirmTypeDataBandInfoList - check '*'
                    List<DeviceProductRegistInfo> lstDeviceProductRegistInfo =
                        new List<DeviceProductRegistInfo>();

                    var oTable = asteriskFeature.OutFirmTypeTable;
                    foreach( var deviceProductRegistInfo in OutFirmTypeInfo.DeviceProductRegistInfoTable.Values.Where(
                        d => d.DeviceProductInfo.DeviceProductCode != CdsConstant.ASTARISK))
                    {
                        // The band entry goes through the DeviceProductRegistInfo copy
                        // constructor, and the '*' lists are set on that new object.
                        DeviceProductRegistInfo updatedInfo = new DeviceProductRegistInfo(deviceProductRegistInfo);
                        List<string> tmp;
                        if(oTable.TryGetValue(ComparisionFirmTypeKind.OutType, out tmp))
                        {
                            updatedInfo.OutFirmTypeTable[ComparisionFirmTypeKind.OutType] = tmp;
                        }
                        if(oTable.TryGetValue(ComparisionFirmTypeKind.ExcludeCompare, out tmp))
                        {
                            updatedInfo.OutFirmTypeTable[ComparisionFirmTypeKind.ExcludeCompare] = tmp;
                        }
                        lstDeviceProductRegistInfo.Add(updatedInfo);
                    }
                    OutFirmTypeInfo.OutFirmTypeDataBandInfoList = lstDeviceProductRegistInfo.ToArray();
                }
            }
            
            /// <summary>
            /// Checks the contents of the data band format.
            /// </summary> 
            /// <param name="i_dataBand">The data band
            /// </param>
            /// <param name="o_devProCode">output device product code
            /// </param>
            /// <param name="o_dataBandFrom">output data band from
            /// </param>
            /// <param name="o_dataBandTo">output data band to
            /// </param>
            /// <param name="i_type">checktype information
            /// </param>
            private void CheckDataBandFormat(
                string i_dataBand, out string o_devProCode,
                out string o_dataBandFrom, out string o_dataBandTo,
                CheckType i_type)
            {
                // Splits the band text at '-' and requires exactly
                // DeviceProductUtil.DATA_BAND_ARRAY_SIZE parts that pass
                // DeviceProductUtil.CheckDataBandFormat. Errors use the code SetErrCode gives for
                // the caller's category. The device product code is taken from the same part as
                // DataBandFrom, so those two outputs are always equal.
                o_devProCode = string.Empty;
                o_dataBandFrom = string.Empty;
                o_dataBandTo = string.Empty;

                string[] lineInfo = FirmFileUtil.GetLineItemList(
                        i_dataBand,
                        "-");

                if (lineInfo.Length
                    != DeviceProductUtil.DATA_BAND_ARRAY_SIZE)
                {
                    throw new CdsException(
                        "E", SetErrCode(i_type),
                        "DataBandFormatError : " + i_dataBand);
                }

                if (!DeviceProductUtil.CheckDataBandFormat(
                    lineInfo[DeviceProductUtil.DATABAND_FROM_INDEX],
                    lineInfo[DeviceProductUtil.DATABAND_TO_INDEX]))
                {
                    throw new CdsException(
                        "E", SetErrCode(i_type),
                        "DataBandFormatError : " + i_dataBand);
                }

                o_devProCode =
                    lineInfo[DeviceProductUtil.DATABAND_FROM_INDEX];
                o_dataBandFrom =
                    lineInfo[DeviceProductUtil.DATABAND_FROM_INDEX];
                o_dataBandTo =
                    lineInfo[DeviceProductUtil.DATABAND_TO_INDEX];
            }

            /// <summary>
            /// Checks the contents of an out firm type data out type.
            /// </summary> 
            /// <param name="i_outFirmType">out type 
            /// information</param> 
            /// <param name="i_devProCode">device product code
            /// </param>
            /// <param name="i_dataBandFrom">data band from
            /// </param>
            /// <param name="i_dataBandTo">data band to
            /// </param>
            /// <param name="o_outFirmTypeList">output out firm type list
            /// </param>
            private void CheckOutFirmTypeDataOutType(
                string i_outFirmType, string i_devProCode,
                string i_dataBandFrom, string i_dataBandTo,
                out List<string> o_outFirmTypeList)
            {
                // Rejects the band if it overlaps or repeats one already registered, then
                // validates and splits the firm type list.
                o_outFirmTypeList = new List<string>();
                // Check OUT_TYPE Item List 
                CheckIntegrityOutTypeDataBand(i_devProCode,
                    i_dataBandFrom, i_dataBandTo);

                string[] strArrOutFirmType;
                CheckOutFirmTypeList(i_outFirmType, out strArrOutFirmType);

                o_outFirmTypeList
                    = new List<string>(strArrOutFirmType);
            }

            /// <summary>
            /// Checks the integrity out type data band.
            /// </summary> 
            /// <param name="i_devProCode">device product code
            /// </param>
            /// <param name="i_dataBandFrom">data band from
            /// </param>
            /// <param name="i_dataBandTo">data band to
            /// </param>
            private void CheckIntegrityOutTypeDataBand(string i_devProCode, 
                string i_dataBandFrom, string i_dataBandTo)
            {
                // Compares the new band with every registered entry. A second '*' line fails, and
                // a band fails when DeviceProductUtil.CheckDataBandDuplication returns anything
                // but NOT_DU for any entry, the '*' entry included. Only from and to are set on
                // the probe product, so codes play no part in the comparison.
                DeviceProduct deviceProduct = new DeviceProduct();

                deviceProduct.DataBandFrom = i_dataBandFrom;
                deviceProduct.DataBandTo = i_dataBandTo;

                foreach (DeviceProductRegistInfo registInfo in OutFirmTypeInfo.DeviceProductRegistInfoTable.Values)
                {
                    if(i_devProCode == CdsConstant.ASTARISK)
                    {
                        if(registInfo.DeviceProductInfo.DeviceProductCode == i_devProCode)
                        {
                            string strMessage = "[format] Duplicate OUT_TYPE data band.";
                            s_logger.Error(strMessage);
                            throw new CdsException(
                                "E", CdsMessageFileManager.FD_INVALID_OUT_FIRMTYPE2, strMessage);
                        }
                    }
                    else
                    {
                        if (DeviceProductUtil.CheckDataBandDuplication(registInfo.DeviceProductInfo, deviceProduct) != 
                            (int)DataBandDu.NOT_DU)
                        {
                            string strMessage = "[format] Duplicate OUT_TYPE data band.";
                            s_logger.Error(strMessage);
                            throw new CdsException(
                            "E", CdsMessageFileManager.FD_INVALID_OUT_FIRMTYPE2, strMessage);
                        }
                    }
                }
            }

            /// <summary>
            /// Checks the contents of an out firm type data exclude compare.
            /// </summary> 
            /// <param name="i_outFirmType">out type 
            /// information</param> 
            /// <param name="i_devProCode">device product code
            /// </param>
            /// <param name="i_dataBandFrom">data band from
            /// </param>
            /// <param name="i_dataBandTo">data band to
            /// </param>
            /// <param name="o_outFirmTypeList">output out firm type list
            /// </param>
            private void CheckOutFirmTypeDataExcludeCompare(
                string i_outFirmType, string i_devProCode,
                string i_dataBandFrom, string i_dataBandTo,
                out List<string> o_outFirmTypeList)
            {
                // Unlike OUT_TYPE, an exclusion must match a band that already exists rather than
                // avoid overlap; the firm type list rules are the same.
                o_outFirmTypeList = new List<string>();

                CheckIntegrityExcludeCompareDataBand(i_devProCode,
                    i_dataBandFrom, i_dataBandTo);

                string[] strArrOutFirmType;
                CheckOutFirmTypeList(i_outFirmType, out strArrOutFirmType);

                o_outFirmTypeList
                    = new List<string>(strArrOutFirmType);
            }

            /// <summary>
            /// Checks the integrity exclude compare data band.
            /// </summary> 
            /// <param name="i_devProCode">device product code
            /// </param>
            /// <param name="i_dataBandFrom">data band from
            /// </param>
            /// <param name="i_dataBandTo">data band to
            /// </param>
            private void CheckIntegrityExcludeCompareDataBand(string i_devProCode,
                string i_dataBandFrom, string i_dataBandTo)
            {
                // Looks up the entry by code. A missing '*' entry is allowed and returns early,
                // while a missing band code fails. A found entry must have exactly the same from
                // and to text and must not already hold an exclusion list of the matching kind, so
                // each band or '*' takes only one EXCLUDE_COMPARE line.
                DeviceProductRegistInfo registInfo;
                if(!OutFirmTypeInfo.DeviceProductRegistInfoTable.TryGetValue(i_devProCode, out registInfo))
                {
                    if (i_devProCode == CdsConstant.ASTARISK)
                    {
                        return;
                    }
                    else if(i_devProCode != CdsConstant.ASTARISK)
                    {
                        string strMessage = "[format] Device product information do not exist : Device Product Code = " + i_devProCode;
                        s_logger.Error(strMessage);
                        throw new CdsException("E", CdsMessageFileManager.FD_INVALID_EXCLUDE_COMPARE, strMessage);
                    }
                }

                if ((registInfo.DeviceProductInfo.DataBandFrom != i_dataBandFrom)
                    || (registInfo.DeviceProductInfo.DataBandTo != i_dataBandTo))
                {
                    string strMessage = "[format] Not match Exclude compare data band  and Out type data band.";
                    s_logger.Error(strMessage);
                    throw new CdsException(
                        "E", CdsMessageFileManager.FD_INVALID_EXCLUDE_COMPARE, strMessage);
                }

                if (i_devProCode == CdsConstant.ASTARISK)
                {
                    if (registInfo.OutFirmTypeTable.ContainsKey(
                        ComparisionFirmTypeKind.ExcludeCompare))
                    {
                        string strMessage = "[format] Duplicate EXCLUDE_COMPARE data band.";
                        s_logger.Error(strMessage);
                        throw new CdsException(
                            "E", CdsMessageFileManager.FD_INVALID_EXCLUDE_COMPARE, strMessage);
                    }
                }
                else
                {
                    if (registInfo.OutFirmTypeTable.ContainsKey(ComparisionFirmTypeKind.ExcludeCompareDataBand))
                    {
                        string strMessage = "[format] Duplicate EXCLUDE_COMPARE data band.";
                        s_logger.Error(strMessage);
                        throw new CdsException(
                            "E", CdsMessageFileManager.FD_INVALID_EXCLUDE_COMPARE, strMessage);
                    }
                }
            }

            /// <summary>
            /// Checks the out firm type list
            /// </summary> 
            /// <param name="i_outFirmType">out firm type
            /// </param>
            /// <param name="o_checkedOutFirmTypeList">checked out firm type list
            /// </param>
            private void CheckOutFirmTypeList(
                string i_outFirmType, out string[] o_checkedOutFirmTypeList)
            {
                // Validates a comma-separated list of firm types; empty text gives an empty list.
                // One surrounding pair of quotes is removed, and a quote left inside is an error.
                // Items are trimmed, and each must be 1 to MAX_FIRM_TYPE ASCII characters with no
                // repeats. For example, "A, B" in quotes gives A and B, "A,,B" fails on the empty
                // middle item, and "A, A" fails as a duplicate.
                o_checkedOutFirmTypeList = Array.Empty<string>();

                if (0 == i_outFirmType.Length)
                {
                    return;
                }

                // Remove "" ,
                string strOutTypeNotOctPat = i_outFirmType;
                if ((strOutTypeNotOctPat.StartsWith(CdsConstant.QUATATION_MASK.ToString()))
                    && (strOutTypeNotOctPat.EndsWith(CdsConstant.QUATATION_MASK.ToString())))
                {
                    // The inner length is the original length minus the two quotes. A value of
                    // just two quote characters becomes empty, which the split turns into one
                    // empty item and so a length error.
                    strOutTypeNotOctPat = strOutTypeNotOctPat.Substring(
                        1, i_outFirmType.Length - 2);

                    if (-1 != strOutTypeNotOctPat.IndexOf(CdsConstant.QUATATION_MASK))
                    {
                        throw new CdsException(
                            "E", CdsMessageFileManager.FD_INVALID_OUT_FIRMTYPE2,
                            "[format] Firm type string error");
                    }
                }

                string[] strArrOutTypeList
                    = strOutTypeNotOctPat.Split(new char[] { CdsConstant.COMMA });

                for (int i = 0; i < strArrOutTypeList.Length; i++)
                {
                    strArrOutTypeList[i] = strArrOutTypeList[i].Trim();
                }

                // Check Duplication 
                List<string> outFirmTypeList = new List<string>();

                foreach (string outFirmType in strArrOutTypeList)
                {
                    if ((outFirmType.Length < 1)
                        || (MAX_FIRM_TYPE < outFirmType.Length))
                    {
                        throw new CdsException(
                            "E", CdsMessageFileManager.FD_INVALID_OUT_FIRMTYPE2,
                            "[format] Firm type length error");
                    }

                    if (!FirmFileUtil.CheckAscii(outFirmType))
                    {
                        throw new CdsException(
                            "E", CdsMessageFileManager.FD_INVALID_OUT_FIRMTYPE2,
                            "[format] Firm type string error");
                    }

                    // Duplicates are compared after trimming, with case-sensitive string equality,
                    // so "a" and "A" are distinct.
                    if (outFirmTypeList.Contains(outFirmType))
                    {
                        throw new CdsException(
                            "E", CdsMessageFileManager.FD_INVALID_OUT_FIRMTYPE2,
                            "[format] Firm type duplicate error");
                    }
                    else
                    {
                        outFirmTypeList.Add(outFirmType);
                    }
                }

                o_checkedOutFirmTypeList = outFirmTypeList.ToArray();
            }

            /// <summary>
            /// Passes when at least one entry has a list of the given kind and otherwise throws
            /// FD_INVALID_RULE_FILE_INFO2; an empty table always fails.
            /// </summary>
            private void CheckExistOutTypeInfoByFirmTypeKind(
                Dictionary<string, DeviceProductRegistInfo> i_devProRegInfoTable,
                ComparisionFirmTypeKind i_firmTypeKind)
            {
                if(i_devProRegInfoTable.Values.Any(regInfo => regInfo.OutFirmTypeTable.ContainsKey(i_firmTypeKind)))
                {
                    return;
                }

                string strMessage = string.Format("[format] Out firm type info (FirmTypeKind = {0}) do not exist.", 
                    i_firmTypeKind);
                s_logger.Error(strMessage);
                throw new CdsException(
                    "E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO2, strMessage);
            }

            /// <summary>
            /// Each entry must have both a band OUT_TYPE list and a band EXCLUDE_COMPARE list, or
            /// neither. '*' entries hold neither band kind and always pass. For example, a band
            /// with an OUT_TYPE but no EXCLUDE_COMPARE fails here even when ALL_UPDATE_FLG is
            /// absent.
            /// </summary>
            private void CheckOutFirmTypeDataBandIntegrity(
                Dictionary<string, DeviceProductRegistInfo> i_devProRegInfoTable)
            {
                if(i_devProRegInfoTable.Values.Any(d => d.OutFirmTypeTable.ContainsKey(ComparisionFirmTypeKind.OutTypeDataBand) !=
                    d.OutFirmTypeTable.ContainsKey(ComparisionFirmTypeKind.ExcludeCompareDataBand)))
                {
                    string strMessage = "[format] Not match Out type and Exclude compare data band.";
                    s_logger.Error(strMessage);
                    throw new CdsException("E", CdsMessageFileManager.FD_INVALID_RULE_FILE_INFO2, strMessage);
                }
            }
            #endregion
        }
        #endregion

        #region MainRuleInfoCreatorManager

        /// <summary>
        /// MainRuleInfoCreatorManager class .
        /// </summary> 
        public class MainRuleInfoCreatorManager
        {
            #region Private Properties
            private readonly FirmRuleInfoCreator m_ruleInfoCreatorFirm = null;
            private readonly FeatureRuleInfoCreator m_ruleInfoCreatorFeature = null;
            #endregion

            /// <summary>
            /// Both creators share the same block table; only the firm creator needs the temp
            /// folder, to resolve set directories.
            /// </summary>
            public MainRuleInfoCreatorManager(Dictionary<int, List<string[]>> i_oRuleFileTable, string i_strTempFolder)
            {
                m_ruleInfoCreatorFirm = new FirmRuleInfoCreator(i_oRuleFileTable, i_strTempFolder);
                m_ruleInfoCreatorFeature = new FeatureRuleInfoCreator(i_oRuleFileTable);
            }

            /// <summary>
            /// The order matters: the past-version step checks versions and set ids against those
            /// recorded by the target step, so target conflicts go undetected if it runs first. The
            /// getters return the initial values until Execute has run.
            /// </summary>
            public void Execute()
            {
                UpdateTargetFirmRuleInfo();
                UpdatePastVersionRuleInfo();
                UpdateFeatureRuleInfo();
            }

            /// <summary>
            /// Target firm program
            /// </summary> 
            private void UpdateTargetFirmRuleInfo()
            {
                m_ruleInfoCreatorFirm.Execute(
                    RULEFILE_TABLE_KEY_TARGET_VERSION);
            }

            /// <summary>
            /// Past version program
            /// </summary> 
            private void UpdatePastVersionRuleInfo()
            {
                m_ruleInfoCreatorFirm.Execute(RULEFILE_TABLE_KEY_PAST_VERSION);
            }

            /// <summary>
            /// FeatureRuleInfoCreator program
            /// </summary> 
            private void UpdateFeatureRuleInfo()
            {
                m_ruleInfoCreatorFeature.Execute(
                    RULEFILE_TABLE_KEY_OUT_TYPE_DATE);
            }

            public FirmFileManageUtil.TargetVerRuleInfo GetTargetVerRule()
            {
                return m_ruleInfoCreatorFirm.TargetVerRule;
            }

            public List<FirmFileManageUtil.PastVerRuleInfo> GetPastVerRule()
            {
                return m_ruleInfoCreatorFirm.PastVerRuleList;
            }

            public FirmFileManageUtil.OutFirmTypeInfo GetOutFirmType()
            {
                return m_ruleInfoCreatorFeature.OutFirmTypeInfo;
            }

            public int? GetAllUpdateAttributeInfo()
            {
                return m_ruleInfoCreatorFeature.AllUpdateAttribute;
            }
        }
        #endregion

        #region FirmRulefileCreator
        /// <summary>
        /// Builds the RuleFile record stored for one base set by merging values parsed from a rule
        /// file with the record CdsServiceHolder already holds. Each value is chosen by the version
        /// file's change type and target flag, the format version and the export time.
        /// </summary>
        public class FirmRulefileCreator
        {
            private readonly CdsServiceHolder m_holder;
            private readonly int? m_attributeAllUpdate;
            private readonly string m_formatVersion;
            private readonly DateTime m_exportTime;

            /// <summary>
            /// Set by each Create call and read by the value getters, so they all work on the
            /// version file of the latest call.
            /// </summary>
            private VersionFileUtil m_versionFileUtil;
            /// <summary>
            /// GetAttributeAllUpdate sets this when it takes the new all-update value, and
            /// GetFormatVersion reads it for Skip changes, so the attribute getter must run first.
            /// </summary>
            private bool m_updateFormatVersionFlag;
            public FirmRulefileCreator(CdsServiceHolder i_holder,
                int? i_attributeAllUpdate, string i_formatVersion, DateTime i_exportTime)
            {
                m_holder = i_holder;
                m_attributeAllUpdate = i_attributeAllUpdate;
                m_formatVersion = i_formatVersion;
                m_exportTime = i_exportTime;
                m_updateFormatVersionFlag = false;
            }

            public RuleFile Create(VersionFileUtil i_oVersionFileUtil)
            {
                m_versionFileUtil = i_oVersionFileUtil;
                m_updateFormatVersionFlag = false;

                // Object initializer assignments run in the order written, so
                // GetAttributeAllUpdate sets m_updateFormatVersionFlag before GetFormatVersion
                // reads it. Reordering these members would change the stored format version.
                return new RuleFile() {
                    BaseSetId = GetBaseSetId(),
                    AllUpdate = GetAttributeAllUpdate(),
                    FormatVersion = GetFormatVersion(),
                    ExportTime = GetExportTime()
                };
            }

            private long GetBaseSetId()
            {
                return m_versionFileUtil.FirmData.BasesetInfo.BaseSetId;
            }

            /// <summary>
            /// Gets the AllUpdate attribute updated
            /// </summary> 
            private int? GetAttributeAllUpdate()
            {
                // For New and Update changes, the new value is used only for target files whose
                // format is at least FORMAT_VERSION_SUPPORTED_ATTRIBUTE_ALL_UPDATE; otherwise the
                // result is null. For any other change type the stored value is kept unless the
                // file is a target, the format is new enough and the export time is not older than
                // the stored one. For example, format "1.5" gives null for New and the stored
                // value for other change types.
                if(VersionFileUtil.ChangeType.Update == m_versionFileUtil.RegistInfoChangeType || VersionFileUtil.ChangeType.New == m_versionFileUtil.RegistInfoChangeType)
                {   
                    if(!m_versionFileUtil.TargetFlag)
                    {
                        return null;
                    }

                    if(RuleFileManager.CompareFormatVersion(m_formatVersion, RuleFileManager.FORMAT_VERSION_SUPPORTED_ATTRIBUTE_ALL_UPDATE) < 0)
                    {
                        return null;
                    }

                    m_updateFormatVersionFlag = true;

                    return m_attributeAllUpdate;                    
                }

                // Reached for change types other than New and Update; the holder must already have
                // a record for this base set id.
                RuleFile ruleFile = m_holder.GetRuleFile(m_versionFileUtil.FirmData.BasesetInfo.BaseSetId);
                if(!m_versionFileUtil.TargetFlag)
                {
                    return ruleFile.AllUpdate;
                }

                if(RuleFileManager.CompareFormatVersion(m_formatVersion, RuleFileManager.FORMAT_VERSION_SUPPORTED_ATTRIBUTE_ALL_UPDATE) < 0)
                {
                    return ruleFile.AllUpdate;
                }

                // Equal export times do not count as older, so the new value wins a tie.
                if(DateTime.Compare(m_exportTime, ruleFile.ExportTime) < 0)
                {
                    return ruleFile.AllUpdate;
                }

                m_updateFormatVersionFlag = true;

                return m_attributeAllUpdate;
            }

            private string GetFormatVersion()
            {
                // New and Update take the file's version outright. Skip keeps the stored version
                // unless the all-update value was just taken, and then keeps whichever is higher;
                // other change types always keep the higher one. For example, stored "2.0" and new
                // "1.0" keep "2.0", while stored "1.0" and new "2.0" give "2.0".
                if(VersionFileUtil.ChangeType.Update == m_versionFileUtil.RegistInfoChangeType || VersionFileUtil.ChangeType.New == m_versionFileUtil.RegistInfoChangeType)
                {
                    return m_formatVersion;                    
                }

                string existent = m_holder.GetRuleFile(m_versionFileUtil.FirmData.BasesetInfo.BaseSetId).FormatVersion;
                if(VersionFileUtil.ChangeType.Skip == m_versionFileUtil.RegistInfoChangeType)
                {
                    if(!m_updateFormatVersionFlag)
                    {
                        return existent;
                    }

                    if(RuleFileManager.CompareFormatVersion(m_formatVersion, existent) < 0)
                    {
                        return existent;
                    }

                    return m_formatVersion;
                }

                if(RuleFileManager.CompareFormatVersion(m_formatVersion, existent) < 0)
                {
                    return existent;
                }
                return m_formatVersion;
            }

            private DateTime GetExportTime()
            {
                // New and Update take the new export time. Other change types take the later of
                // the new time and VersionFileUtil.ExistentRuleFileInfo.ExportTime, with a tie
                // going to the new time.
                if(VersionFileUtil.ChangeType.Update == m_versionFileUtil.RegistInfoChangeType || VersionFileUtil.ChangeType.New == m_versionFileUtil.RegistInfoChangeType)
                {
                    return m_exportTime;
                }
                    
                DateTime exist = m_versionFileUtil.ExistentRuleFileInfo.ExportTime;
                if(DateTime.Compare(m_exportTime, exist) < 0)
                {
                    return exist;
                }

                return m_exportTime;
            }
        }
        #endregion

        #region DeviceProductRulefileCreator
        /// <summary>
        /// Builds the stored device product record and its comparison firm type options for one
        /// parsed band entry. NeedToUpdate, decided from export dates, chooses whether the options
        /// come from the parsed rule file or stay as stored in the holder.
        /// </summary>
        public class DeviceProductRulefileCreator
        {
            private readonly CdsServiceHolder m_holder;
            private readonly RulefileRegisterDecision m_ruleFileRegDecision;
            private DeviceProductRegistInfo m_devProRegInfo;

            /// <summary>
            /// Recomputed by every Create call. It is true when the stored product has no rule file
            /// export date, or one older than the decision's export time.
            /// </summary>
            public bool NeedToUpdate { get; set; } = false;

            public DeviceProductRulefileCreator(CdsServiceHolder i_holder, RulefileRegisterDecision i_ruleFileRegDecision)
            {
                m_holder = i_holder;
                m_ruleFileRegDecision = i_ruleFileRegDecision;
            }

            public void Create(CdsServiceHolder i_holder, DeviceProductRegistInfo i_devProRegInfo,
                out DeviceProduct o_deviceProduct, out ComparisonFirmTypeOption[] o_outFirmTypeList)
            {
                // The product must be built before the options because building it sets
                // NeedToUpdate, which the option builder reads. The product is read from the
                // holder passed here, while stored options come from the holder given to the
                // constructor.
                m_devProRegInfo = i_devProRegInfo;
                NeedToUpdate = false;
                o_deviceProduct = CreateDeviceProductInfo(i_holder);
                o_outFirmTypeList = CreateOutFirmTypeInfoList();
            }

            public ComparisionFirmTypeKind[] GetFirmTypeKindList()
            {
                // Always includes OutTypeDataBand. When the major of the decision's format version
                // is at least Ver2_0, it adds OutType, ExcludeCompareDataBand and ExcludeCompare
                // in that order, which is also the order of the created options.
                int nMajorVersion = int.Parse(m_ruleFileRegDecision.RulefileFormatVersion.Split(new char[]{'.'})[0]);
                List<ComparisionFirmTypeKind> firmTypeKindList = 
                    new List<ComparisionFirmTypeKind>{ComparisionFirmTypeKind.OutTypeDataBand};
                if(nMajorVersion >= (int)CdsConstant.RuleFileFormat.Ver2_0)
                {
                    firmTypeKindList.Add(ComparisionFirmTypeKind.OutType);
                    firmTypeKindList.Add(ComparisionFirmTypeKind.ExcludeCompareDataBand);
                    firmTypeKindList.Add(ComparisionFirmTypeKind.ExcludeCompare);
                }   
                return firmTypeKindList.ToArray();
            }

            private DeviceProduct CreateDeviceProductInfo(CdsServiceHolder i_holder)
            {
                // Loads the stored product by the parsed code; code and band are copied from the
                // stored product, not from the rule file. When an update is needed, the export
                // date becomes the decision's time, and the format version is raised to the
                // decision's when the stored one is null or lower. Otherwise both stay as stored,
                // and a stored date equal to the decision's time means no update.
                DeviceProduct existentDeviceProduct = i_holder.GetDeviceProduct(m_devProRegInfo.DeviceProductInfo.DeviceProductCode);

                DateTime? exportDate = existentDeviceProduct.RuleFileExportDate;
                if (!exportDate.HasValue)
                {
                    NeedToUpdate = true;
                }
                else if(DateTime.Compare(exportDate.Value, m_ruleFileRegDecision.ExportTime) < 0)
                {
                    NeedToUpdate = true;
                }

                DateTime? outDate = exportDate;
                string outVersion = existentDeviceProduct.RuleFileFormatVersion;
                if (NeedToUpdate)
                {
                    outDate = m_ruleFileRegDecision.ExportTime;
                    if(outVersion == null || RuleFileManager.CompareFormatVersion(outVersion,m_ruleFileRegDecision.RulefileFormatVersion) < 0)
                    {
                        outVersion = m_ruleFileRegDecision.RulefileFormatVersion;
                    }
                }
                return new DeviceProduct ()
                {
                    DeviceProductCode = existentDeviceProduct.DeviceProductCode,
                    DataBandFrom = existentDeviceProduct.DataBandFrom,
                    DataBandTo = existentDeviceProduct.DataBandTo,
                    RuleFileExportDate = outDate,
                    RuleFileFormatVersion = outVersion
                };
            }

            private ComparisonFirmTypeOption[] CreateOutFirmTypeInfoList()
            {
                // Concatenates the options of every kind in GetFirmTypeKindList order.
                return GetFirmTypeKindList().SelectMany(k => GetOutFirmTypeList(k)).ToArray();
            }

            private ComparisonFirmTypeOption[] GetOutFirmTypeList(ComparisionFirmTypeKind i_firmTypeKind)
            {
                // When updating, the kind's list is taken from the parsed entry, and a kind the
                // entry lacks yields no options. Otherwise the stored options for the code and
                // kind are reused, with null treated as none. Each firm type becomes one option
                // tagged with the code and the kind.
                string devProCode = m_devProRegInfo.DeviceProductInfo.DeviceProductCode;
                List<string> firmTypeList = new List<string>();
                
                if(NeedToUpdate)
                {
                    List<string> oList;
                    if(m_devProRegInfo.OutFirmTypeTable.TryGetValue(i_firmTypeKind, out oList))
                    {
                        firmTypeList.AddRange(oList);                        
                    }
                }
                else 
                {
                    var comparisonList = m_holder.GetComparisonFirmTypeOptions(devProCode, i_firmTypeKind);
                    if(null != comparisonList)
                    {
                        firmTypeList.AddRange(comparisonList.Select(a => a.FirmType));
                    }
                }

                return firmTypeList.Select(c => 
                    new ComparisonFirmTypeOption()
                    {
                        DeviceProductCode = devProCode,
                        FirmType = c,
                        FirmTypeKind = i_firmTypeKind
                    }).ToArray();
            }
        }
        #endregion

        /// <summary>
        /// Carries the format version and export time of the rule file being registered; stored
        /// device products are compared against these.
        /// </summary>
        public class RulefileRegisterDecision
        {
            public string RulefileFormatVersion { get; set; }
            public DateTime ExportTime { get; set; }
        }

        /// <summary>
        /// Categories passed to SetErrCode to choose the error code for item-count and data band
        /// format failures.
        /// </summary>
        public enum CheckType
        {
            RULEFILE_VER = 0,
            BASE_SET_FLD,
            ADD_SET_FLD,
            OUT_FIRM_TYPE,
            ALL_UPDATE_FLG,
            EXCLUDE_COMPARE
        }

    }
}
