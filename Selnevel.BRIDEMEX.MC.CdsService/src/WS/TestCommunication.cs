/*
 * Answers a device's communication test with the location, size and hash of a test file it can
 * download. Execute checks the serial number; RunTestCommunication then loads the test file
 * settings and combines the configured base URL with a fixed storage path. The settings are kept
 * as JSON in local config under "cdsService"/"TestCommunication". When none exist, a 1 MiB random
 * file is generated and saved to storage at that path, and its size and SHA-1 hash are stored, so
 * later calls reuse the same file. Exceptions from config access become DB errors through
 * RunSafely.
 */
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.WS.Common;
using Selnevel.BRIDEMEX.MC.Commons.FileUtils;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Node.Storage;

using Newtonsoft.Json;

using System;
using System.IO;
using System.Security.Cryptography;

namespace Selnevel.BRIDEMEX.MC.CdsService.WS
{
    public class TestCommunication
    {
        private readonly CdsLogger m_logger;
        /// <summary>
        /// Used both as the storage location when saving the test file and as the path appended to
        /// the base URL, so the two refer to the same path.
        /// </summary>
        private const string STORAGE_LOGICAL_PATH = "public/cds/test";
        private const uint s_soapMethodType = 0x00010000u;
        private readonly string m_serialNumber;

        public TestCommunication(string i_serialNumber)
        {
            this.m_serialNumber = i_serialNumber;
            this.m_logger = new CdsLogger(i_serialNumber);
        }

        public communicationResponseType Execute(bool? i_httpsEnabled)
        {
            this.m_logger.Info("[logParameter] serialNumber = {0}", this.m_serialNumber);
            this.m_logger.Info("[Param]httpsEnabled = {0}", i_httpsEnabled);

            responseType response = WsCommonUtil.CheckSerialNumber(s_soapMethodType, this.m_serialNumber);
            if (response.IsSucceed() == false)
            {
                this.m_logger.Error("{0:X}:stop:InvalidSerialNumber", response.resultCode);
                return this.CreateCommunicationResponse(response);
            }

            downloadFileType fileInfo;
            response = this.RunTestCommunication(i_httpsEnabled, out fileInfo);
            return this.CreateCommunicationResponse(response, fileInfo);
        }

        private communicationResponseType CreateCommunicationResponse(responseType i_response, downloadFileType i_downloadFileType = null)
        {
            // Test file info is included only when the result is a success; on failure it is null
            // even if the out value had been set.
            return new communicationResponseType()
            {
                result = i_response.PressTimeStamp(),
                testFileInfo = i_response.IsSucceed() ? i_downloadFileType : null,
            };
        }

        private responseType RunTestCommunication(bool? i_bHttpsEnabled, out downloadFileType o_downloadFileType)
        {
            this.m_logger.Info("testCommunication start");
            o_downloadFileType = null;

            CommunicationTestSetting communicationTestSetting;
            responseType response = this.GetCommunicationTestSetting(out communicationTestSetting);
            if (response.IsSucceed() == false)
            {
                this.m_logger.Warn("GetCommunicationTestSetting interrupted");
                return response;
            }

            string configUrl;
            response = SettingUtil.GetUrlCommon(s_soapMethodType, i_bHttpsEnabled, out configUrl);
            if (response.IsSucceed() == false)
            {
                this.m_logger.Warn("GetUrlCommon interrupted");
                return response;
            }
            // Built only after both the settings and the base URL were obtained; on any earlier
            // failure the out value stays null.
            o_downloadFileType = new downloadFileType()
            {
                fileUrl = Path.Combine(configUrl, STORAGE_LOGICAL_PATH),
                fileSize = communicationTestSetting.FileSize,
                fileHashcode = communicationTestSetting.FileHashCode
            };

            this.m_logger.Info("testCommunication end.");

            return new responseType().ToSucceed(s_soapMethodType);
        }

        private responseType GetCommunicationTestSetting(out CommunicationTestSetting o_communicationTestSetting)
        {
            o_communicationTestSetting = null;

            string configSerialized = null;
            // GetConfig runs inside RunSafely, so an exception while reading is returned as a DB
            // error. The value comes out through the captured local variable.
            responseType response = this.RunSafely(() =>
            {
                using (var provider = new LocalConfigProvider())
                {
                    configSerialized = provider.GetConfig("cdsService", "TestCommunication");
                }
                return;
            });
            if (response.IsSucceed() == false)
            {
                this.m_logger.Warn("GetConfig interrupted");
                return response;
            }

            // A null config means no test file has been registered yet, so one is created and
            // registered now. Stored JSON is deserialized instead, and the file is not
            // regenerated.
            if (configSerialized == null)
            {
                CommunicationTestSetting tmpComTestSettings;
                response = this.RegisterTestFile(out tmpComTestSettings);
                if (response.IsSucceed() == false)
                {
                    this.m_logger.Warn("RegisterTestFile interrupted");
                    return response;
                }
                o_communicationTestSetting = tmpComTestSettings;
            }
            else
            {
                this.m_logger.Info("got configSerialized");
                // Deserialization runs outside RunSafely, so an exception here leaves this method
                // instead of becoming a result.
                o_communicationTestSetting = JsonConvert.DeserializeObject<CommunicationTestSetting>(configSerialized);
            }
            return new responseType().ToSucceed(s_soapMethodType);
        }
        private const string HASH_ALGORITHM = "sha1";

        /// <summary>
        /// Saves the generated content to storage first, then writes its size and hash to local
        /// config. If writing the config fails, the out value is null and that failure is returned.
        /// </summary>
        private responseType RegisterTestFile(out CommunicationTestSetting o_communicationTestSetting)
        {
            o_communicationTestSetting = null;
            this.m_logger.Info("start.");

            var testFileContent = this.CreateTestFileContent();
            using (var contentStream = new MemoryStream())
            {
                using (var provider = new LocalConfigProvider())
                {
                    // After Write, the stream position is at its end; CommunicationTestSetting
                    // rewinds it to 0 before measuring and hashing.
                    contentStream.Write(testFileContent, 0, testFileContent.Length);
                    contentStream.Flush();

                    new StorageManager().Save(STORAGE_LOGICAL_PATH, "for cds test communication", contentStream);
                    this.m_logger.Info("Saved to storageManager.");

                    var comTestSettings = new CommunicationTestSetting(contentStream);

                    responseType response = this.RunSafely(() =>
                        {
                            provider.SetConfig("cdsService", "TestCommunication", JsonConvert.SerializeObject(comTestSettings));
                        });
                    o_communicationTestSetting = response.IsSucceed() ? comTestSettings : null;
                    return response;
                }
            }
        }

        private byte[] CreateTestFileContent()
        {
            // 1048576 bytes = 1024 × 1024, one mebibyte.
            var sizeMB1 = 1048576;

            // The content is random; only its size and hash are recorded afterwards.
            Random rnd = new Random();
            byte[] buffer = new byte[sizeMB1];
            rnd.NextBytes(buffer);
            return buffer;
        }

        /// <summary>
        /// Runs the action and, after logging any exception at error level, maps it to a DB error.
        /// Otherwise it returns success.
        /// </summary>
        public responseType RunSafely(Action dbAccess)
        {
            try
            {
                dbAccess();
            }
            catch (Exception ex)
            {
                this.m_logger.Error(ex);
                return new responseType().ToDbError(s_soapMethodType, ex);
            }

            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Holds the test file's size and hash. The JsonProperty names fix the keys written to and
        /// read from local config.
        /// </summary>
        public class CommunicationTestSetting
        {
            /// <summary>
            /// for json serialized
            /// </summary>
            [JsonProperty(PropertyName = "fileSize")]
            public long FileSize { get; private set; }

            /// <summary>
            /// for json serialized
            /// </summary>
            [JsonProperty(PropertyName = "fileHashCode")]
            public byte[] FileHashCode { get; private set; }

            /// <summary>
            /// With a stream, it rewinds to position 0, then records the stream length and the hash
            /// of its whole content using HASH_ALGORITHM. Without one, both properties keep their
            /// defaults (0 and null) for the JSON reader to set.
            /// </summary>
            public CommunicationTestSetting(Stream i_stream = null)
            {
                if (i_stream != null)
                {
                    i_stream.Position = 0;
                    this.FileSize = i_stream.Length;

                    this.FileHashCode = Hash.ComputeHash(i_stream, HASH_ALGORITHM);
                }
            }
        }
    }
}
