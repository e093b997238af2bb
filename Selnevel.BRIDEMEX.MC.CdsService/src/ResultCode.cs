namespace Selnevel.BRIDEMEX.MC.CdsService {
    /// <summary>
    /// Result codes are packed into a uint: result in the top nibble, operator in the next, method
    /// in bits 16-23, category in bits 12-15 and detail in the low 12 bits. For example ERR | CDS |
    /// GDELIVERYINFO | BUSINESS | NOEXIST_DELIVERY_INFO = 0x8103F004.
    /// </summary>
    public static class ResultCode
    {
        /// <summary>
        /// Result of process Mask
        /// </summary>
        public const uint CER_RESULT_MASK                       = 0xF0000000;
        /// <summary>
        /// Operator of process Mask
        /// </summary>
        public const uint CER_OPERATOR_MASK						= 0x0F000000;
        /// <summary>
        /// Method of process Mask
        /// </summary>
        public const uint CER_METHOD_MASK						= 0x00FF0000;
        /// <summary>
        /// Category of error Mask
        /// </summary>
        public const uint CER_CATEGORY_MASK						= 0x0000F000;
        /// <summary>
        /// Detail of error Mask
        /// </summary>
        public const uint CER_DETAIL_MASK						= 0x00000FFF;
        /// <summary>
        /// Result of process OK
        /// </summary>
        public const uint CER_RESULT_OK							= 0x00000000;
        /// <summary>
        /// Result of process ERR
        /// </summary>
        public const uint CER_RESULT_ERR						= 0x80000000;
        /// <summary>
        /// Result of process CANCEL
        /// </summary>
        public const uint CER_RESULT_CAN						= 0xF0000000;
        /// <summary>
        /// Operator of process UNDEFINE
        /// </summary>
        public const uint CER_OPERATOR_UNDEFINE					= 0x00000000;		// Undefined
        /// <summary>
        /// Operator of process CDS
        /// </summary>
        public const uint CER_OPERATOR_CDS						= 0x01000000;		// CDS
        /// <summary>
        /// Operator of process UPDATER
        /// </summary>
        public const uint CER_OPERATOR_UPDATER					= 0x02000000;		// UPDATER                   
        /// <summary>
        /// Operator of process UGW
        /// </summary>
        public const uint CER_OPERATOR_UGW						= 0x03000000;		// UGW
        /// <summary>
        /// Operator of process SERVICEMAN
        /// </summary>
        public const uint CER_OPERATOR_SERVICEMAN				= 0x04000000;		// SERVICEMAN
        /// <summary>
        /// Operator of process USER
        /// </summary>
        public const uint CER_OPERATOR_USER						= 0x05000000;		// USER
        /// <summary>
        /// Operator of process REGULAR UPDATE
        /// </summary>
        public const uint CER_OPERATOR_REGULAR_UPDATE			= 0x06000000;
        /// <summary>
        /// Method of process UNCLASS
        /// </summary>
        public const uint CER_METHOD_SOAP_UNCLASS				= 0x00000000;		// Unclass
        /// <summary>
        /// Method of process TCOMMUNICATION
        /// </summary>
        public const uint CER_METHOD_SOAP_TCOMMUNICATION		= 0x00010000;		// TestCommunication
        /// <summary>
        /// Method of process PVERSIONINFO
        /// </summary>
        public const uint CER_METHOD_SOAP_PVERSIONINFO			= 0x00020000;		// UploadVersionInfo
        /// <summary>
        /// Method of process GDELIVERYINFO
        /// </summary>
        public const uint CER_METHOD_SOAP_GDELIVERYINFO			= 0x00030000;		// DownloadDeliveryInfo
        /// <summary>
        /// Method of process GAPPLICABLEFIRMINFO
        /// </summary>
        public const uint CER_METHOD_SOAP_GAPPLICABLEFIRMINFO	= 0x00040000;		// DownloadApplicableFirmInfo
        /// <summary>
        /// Method of process PAGREEMENTINFO
        /// </summary>
        public const uint CER_METHOD_SOAP_PAGREEMENTINFO		= 0x00050000;		// UploadAgreementInfo
        /// <summary>
        /// Method of process PDELIVERYORDER
        /// </summary>
        public const uint CER_METHOD_SOAP_PDELIVERYORDER		= 0x00060000;		// UploadDeliveryOrder
        /// <summary>
        /// Method of process PDELIVERYCANCEL
        /// </summary>
        public const uint CER_METHOD_SOAP_PDELIVERYCANCEL		= 0x00070000;		// UploadDeliveryCancel
        /// <summary>
        /// Method of process CRESERVATION
        /// </summary>
        public const uint CER_METHOD_SOAP_CRESERVATION			= 0x00080000;		// ReservateFirmDeliveryInfo
        /// <summary>
        /// Method of process GFIRMDOWNLOADINFO
        /// </summary>
        public const uint CER_METHOD_SOAP_GFIRMDOWNLOADINFO		= 0x00090000;		// DownloadFirmDeliveryInfo
        /// <summary>
        /// Method of process PDOWNLOADEND
        /// </summary>
        public const uint CER_METHOD_SOAP_PDOWNLOADEND			= 0x000A0000;		// UploadDownloadEnd
        /// <summary>
        /// Method of process PUPDATESTART
        /// </summary>
        public const uint CER_METHOD_SOAP_PUPDATESTART			= 0x000B0000;		// UploadUpdateStart
        /// <summary>
        /// Method of process PUPDATEEND
        /// </summary>
        public const uint CER_METHOD_SOAP_PUPDATEEND			= 0x000C0000;		// UploadUpdateEnd
        /// <summary>
        /// Method of process GLICENSE_INFO
        /// </summary>
        public const uint CER_METHOD_SOAP_GLICENSE_INFO			= 0x000D0000;		// DownloadLicenseInfo
        /// <summary>
        /// Method of process GAPPLICATION_INFO
        /// </summary>
        public const uint CER_METHOD_SOAP_GAPPLICATION_INFO		= 0x000E0000;		// DownloadApplicationInfo
        /// <summary>
        /// Method of process GAPP_DOWNLOAD_INFO
        /// </summary>
        public const uint CER_METHOD_SOAP_GAPP_DOWNLOAD_INFO	= 0x000F0000;		// DownloadAppDeliveryInfo
        /// <summary>
        /// Method of process GLICENSE_FILE
        /// </summary>
        public const uint CER_METHOD_SOAP_GLICENSE_FILE			= 0x00100000;		// DownloadLicenseFile
        /// <summary>
        /// Method of process PINSTALL_END
        /// </summary>
        public const uint CER_METHOD_SOAP_PINSTALL_END			= 0x00110000;		// UploadInstallEnd
        /// <summary>
        /// Method of process PERRORINFO
        /// </summary>
        public const uint CER_METHOD_SOAP_PERRORINFO			= 0x00120000;		// UploadErrorInfo
        /// <summary>
        /// Method of process GDEVICE_VER_INFO
        /// </summary>
        public const uint CER_METHOD_SOAP_GDEVICE_VER_INFO		= 0x00140000;		// DownloadDeviceVerInfo
        /// <summary>
        /// Method of process GDELIVERY_STS_INFO
        /// </summary>
        public const uint CER_METHOD_SOAP_GDELIVERY_STS_INFO	= 0x00150000;		// DownloadDeliveryStsInfo
        /// <summary>
        /// Category of error UNCLASS
        /// </summary>
        public const uint CER_CATEGORY_UNCLASS					= 0x0000F000;		// UNCLASS/Business Error
        /// <summary>
        /// Category of error BUSINESS
        /// </summary>
        public const uint CER_CATEGORY_BUSINESS					= 0x0000F000;		// Business Error
        /// <summary>
        /// Category of error DB
        /// </summary>
        public const uint CER_CATEGORY_DB						= 0x0000FFFE;		// DBError
        /// <summary>
        /// Category of error SYSTEM
        /// </summary>
        public const uint CER_CATEGORY_SYSTEM					= 0x0000FFFF;		// SYSTEMError	
        /// <summary>
        /// Detail of error NOEXIST_DELIVERY_INFO
        /// </summary>
        public const uint CER_DETAIL_NOEXIST_DELIVERY_INFO		= 0x00000004;
        /// <summary>
        /// Detail of error INVALID_SP_FIRM_INFO
        /// </summary>
        public const uint CER_DETAIL_INVALID_SP_FIRM_INFO       = 0x00001009;
        /// <summary>
        /// Detail of error NOEXIST_LICENSE_INFO
        /// </summary>
        public const uint CER_DETAIL_NOEXIST_LICENSE_INFO		= 0x00002001;

        /// <summary>
        /// Detail of error UNCLASS
        /// </summary>
        public const uint CER_DETAIL_UNCLASS					= 0x00000000;		// UNCLASS
        /// <summary>
        /// Detail of error NOEXIST_COMTEST_INFO
        /// </summary>
        public const uint CER_DETAIL_NOEXIST_COMTEST_INFO		= 0x00000001;
        /// <summary>
        /// Detail of error INVALID_DEVICE_INFO
        /// </summary>
        public const uint CER_DETAIL_INVALID_DEVICE_INFO		= 0x00000002;
        /// <summary>
        /// Detail of error NOEXIST_FIRM_INFO
        /// </summary>
        public const uint CER_DETAIL_NOEXIST_FIRM_INFO			= 0x00000003;
        /// <summary>
        /// Detail of error NA_VERSION
        /// </summary>
        public const uint CER_DETAIL_NA_VERSION					= 0x00000005;
        /// <summary>
        /// Detail of error INVALID_FIRM_VERSION
        /// </summary>
        public const uint CER_DETAIL_INVALID_FIRM_VERSION		= 0x00000007;
        /// <summary>
        /// Detail of error INVALID_FIRM_INFO
        /// </summary>
        public const uint CER_DETAIL_INVALID_FIRM_INFO	        = 0x00000008;
        /// <summary>
        /// Detail of error COMPULSORILY_END
        /// </summary>
        public const uint CER_DETAIL_COMPULSORILY_END	        = 0x00000009;
        /// <summary>
        /// Detail of error NOEXIST_APPGROUP_INFO
        /// </summary>
        public const uint CER_DETAIL_NOEXIST_APPGROUP_INFO		= 0x0000000B;
        /// <summary>
        /// Detail of error NOEXIST_APP_INFO
        /// </summary>
        public const uint CER_DETAIL_NOEXIST_APP_INFO			= 0x0000000C;
        /// <summary>
        /// Detail of error INVALID_SELECTED_GROUP
        /// </summary>
        public const uint CER_DETAIL_INVALID_SELECTED_GROUP		= 0x0000000D; 
        /// <summary>
        /// Detail of error INVALID_SELECTED_APP
        /// </summary>
        public const uint CER_DETAIL_INVALID_SELECTED_APP		= 0x0000000E;	
        /// <summary>
        /// Detail of error INVALID_DELIVERY_STATUS
        /// </summary>
        public const uint CER_DETAIL_INVALID_DELIVERY_STATUS	= 0x0000000F;
        /// <summary>
        /// Detail of error PARAMETER_ERROR
        /// </summary>
        public const uint CER_DETAIL_PARAMETER_ERROR			= 0x00000010; 
        /// <summary>
        /// Detail of error NO_VERSION_INFO
        /// </summary>
        public const uint CER_DETAIL_NO_VERSION_INFO			= 0x00000011;
        /// <summary>
        /// Detail of error DELIVERY_TIMEOUT
        /// </summary>
        public const uint CER_DETAIL_DELIVERY_TIMEOUT			= 0x00000012;
        /// <summary>
        /// Detail of error VERSION_NA
        /// </summary>
        public const uint CER_DETAIL_VERSION_NA                 = 0x00000013;
        /// <summary>
        /// Detail of error FIRMTYPE_VERSION_DOWN
        /// </summary>
        public const uint CER_DETAIL_FIRMTYPE_VERSION_DOWN      = 0x00000014;
    }
}
