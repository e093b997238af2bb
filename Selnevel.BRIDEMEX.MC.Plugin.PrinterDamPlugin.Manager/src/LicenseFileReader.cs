/*
 * Turns license text made of name/value pairs into a License model. Read takes a file path or a
 * StreamReader, gets a dictionary from NameValues and hands it to ToLicense; a null dictionary
 * gives a null License. ToLicense parses the shared fields, picks the category and fills the
 * fields for that category, and SetAppProductInfo handles product licences.
 * GenerateStreamFromString wraps license text in a stream rewound to its start, so a StreamReader
 * over it can be passed to Read.
 */
using Selnevel.BRIDEMEX.MC.Commons.FileUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager
{
    /// <summary>
    /// Reads license file.
    /// </summary>
    public static class LicenseFileReader
    {
        private const string LicenseFile_Id = "LicenseFile-Id";

        private const string LicenseFile_Version = "LicenseFile-Version";

        private const string Serial_No = "Serial-No";

        private const string Application_Id = "Application-Id";

        private const string Function_Id = "Function-Id";

        private const string Option_License_Id = "Option-License-Id";

        private const string License_Category = "License-Category";
        // The file's License-Category values; Option and Function licences are both matched by function id.
        private static readonly IDictionary<string, LicenseCategory> s_categories = new Dictionary<string, LicenseCategory>
        {
            { "Product", LicenseCategory.ApplicationProduct }, { "Option", LicenseCategory.OptionProduct }, { "Function", LicenseCategory.OptionProduct }
        };

        private const string License_Type = "License-Type";

        private const string Validated_Period = "Validated-Period";

        private const string Contract_Start_Date = "Contract-Start-Date";

        private const string Contract_End_Date = "Contract-End-Date";

        private const string Contract_Update_Date = "Contract-Update-Date";

        public static License Read(string path)
        {
            return ToLicense(NameValues.ReadNameValues(path));
        }

        public static License Read(StreamReader reader)
        {
            return ToLicense(NameValues.ReadNameValues(reader));
        }

        public static Stream GenerateStreamFromString(string content)
        {
            // Flush pushes the buffered text into the stream, and resetting Position to 0 lets a
            // reader start at the first character. The writer is not disposed, because disposing a
            // StreamWriter also closes the stream it wraps.
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(content);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        private static License ToLicense(IDictionary<string, string> dict)
        {
            if (dict == null)
            {
                return null;
            }

            License result;

            // These three keys are required: a missing key throws KeyNotFoundException and a
            // malformed Guid or integer throws FormatException. Serial-No "A1, B2" becomes ["A1",
            // "B2"]. A license built here always starts inactive.
            var license = new License
            {
                FileId = Guid.Parse(dict[LicenseFile_Id]),
                FileVersion = int.Parse(dict[LicenseFile_Version]),
                SerialNos = dict[Serial_No].Split(',').Select(s => s.Trim()).ToArray(),
                Active = false
            };

            result = license;

            // If the key is absent the license is treated as a product licence. A value other than
            // the three keys in s_categories throws KeyNotFoundException, and matching is
            // case-sensitive.
            result.Category = dict.ContainsKey(License_Category)
                ? s_categories[dict[License_Category]]
                : LicenseCategory.ApplicationProduct;

            switch (result.Category)
            {
                case LicenseCategory.ApplicationProduct:
                    SetAppProductInfo(result, dict);
                    break;

                case LicenseCategory.OptionProduct:
                    // For option and function licences, Option-License-Id is stored as
                    // ApplicationId and Function-Id is kept as a raw string. Both keys are
                    // required.
                    result.ApplicationId = Guid.Parse(dict[Option_License_Id]);
                    result.FunctionId = dict[Function_Id];
                    break;

                default:
                    break;
            }

            return result;
        }

        private static void SetAppProductInfo(License license, IDictionary<string, string> dict)
        {
            license.ApplicationId = Guid.Parse(dict[Application_Id]);
            // Enum.Parse is case-sensitive here and accepts a member name or a numeric string. If
            // the key is absent, Type is left at default(LicenseType), the member whose value is
            // 0.
            license.Type = dict.ContainsKey(License_Type)
                ? (LicenseType) Enum.Parse(typeof(LicenseType), dict[License_Type])
                : default(LicenseType);
            // An absent key or "*" (after trimming) gives a null period. Otherwise int.Parse
            // accepts surrounding whitespace, so " 12 " gives 12.
            license.ValidatedPeriod = dict.ContainsKey(Validated_Period) && dict[Validated_Period].Trim() != "*"
                ? (int?)int.Parse(dict[Validated_Period])
                : null;

            // Contract dates are read only for S1 licences, and each one is optional.
            // DateTime.Parse uses the current culture, so date text in the file must match that
            // culture's format.
            if (license.Type == LicenseType.S1)
            {
                license.ContractStartDate = dict.ContainsKey(Contract_Start_Date)
                    ? (DateTime?) DateTime.Parse(dict[Contract_Start_Date])
                    : null;
                license.ContractEndDate = dict.ContainsKey(Contract_End_Date)
                    ? (DateTime?) DateTime.Parse(dict[Contract_End_Date])
                    : null;
                license.ContractUpdateDate = dict.ContainsKey(Contract_Update_Date)
                    ? (DateTime?) DateTime.Parse(dict[Contract_Update_Date])
                    : null;
            }
        }
    }
}
