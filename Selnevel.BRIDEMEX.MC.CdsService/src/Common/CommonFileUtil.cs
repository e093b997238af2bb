using System;
using System.IO;
namespace Selnevel.BRIDEMEX.MC.CdsService.Common
{
    /**
     * <summary>
     * <para>CommonFileUtil</para>
     * </summary>
     */
    public static class CommonFileUtil
    {
        /// <summary>区切り文字</summary>
        public const string DELIMITER_COMMA = ","; // 半角カンマ
        /// <summary>囲み記号</summary>
        public const string DELIMITER_DQUOTE = "\""; // 半角ダブルクォート

        /// <summary>
        /// 指定したパスにディレクトリが存在するかどうかを判定する
        /// </summary>
        /// <param name="i_strPath">ディレクトリパス</param>
        /// <returns>存在する場合は true、存在しない場合は false</returns>
        public static bool CheckDirectoryExists(String i_strPath)
        {
            // Directory.Exists returns false instead of throwing for null, empty or malformed
            // paths, and when access is denied.
            return Directory.Exists(i_strPath);
        }
    }
}
