/*
 * Gathers environment and program information into a hidden, timestamped folder under the user's
 * Documents folder, then zips it beside that folder. The folder must exist before both Save calls
 * fill it, and compression runs last so the zip holds both results.
 */
using System;
using System.IO;
using InformationCollection;

namespace InformationCollectionCui
{
    internal static class Program
    {
        // フォルダ名
        private const string DATE_TIME_FORMAT = "yyyyMMddHHmmss";
        /// <summary>
        /// The trailing backslash makes this a directory path under the Documents folder.
        /// </summary>
        private const string COMPRESSED_FOLDER = @"{0}\{1}\";
        private const string COMPRESSED_FILE_PATH = @"{0}\RENRILIO_Information_{1}.zip";

        // 表示メッセージ
        private const string LOCATION_OF_FILE = "File Path: \n";

        private static void Main(string[] args)
        {
            try
            {   
                // 日付フォーマット用文字列
                string strDate = DateTime.Now.ToString(DATE_TIME_FORMAT);

                // ドキュメントフォルダパス取得
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                
                // 格納場所
                string saveDirectory = string.Format(COMPRESSED_FOLDER, desktopPath, strDate);
                // Both paths share one timestamp, which pairs each zip with its source folder.
                string compressedFolderPath= string.Format(COMPRESSED_FILE_PATH, desktopPath, strDate);

                // フォルダ作成
                var di = Directory.CreateDirectory(saveDirectory);
                // Only the working folder is hidden, not the zip written next to it.
                di.Attributes = FileAttributes.Hidden;

                // EMC情報取得
                EnvironmentInfo.Save(saveDirectory);

                // プログラム情報取得
                ProgramInfo.Save(saveDirectory);

                // フォルダ圧縮
                FileUtil.Compress(saveDirectory, compressedFolderPath);

                // 完了通知
                Console.WriteLine(LOCATION_OF_FILE + desktopPath);
                // Only a successful run waits for a key; on failure the exception is printed and
                // the program exits.
                Console.ReadKey();
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp);
            }
        }
    }
}
