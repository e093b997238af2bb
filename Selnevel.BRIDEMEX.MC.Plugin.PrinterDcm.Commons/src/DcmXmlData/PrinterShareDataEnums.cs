using System;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    /// <summary>
    /// Enum of command Ids.
    /// </summary>
    [Flags]
    public enum DCMCommandIds : long
    {
        /// <summary>
        /// Zero means no category; HasFlag(None) is always true, so test for it with equality.
        /// </summary>
        None = 0,

        /// <summary>
        /// Settings of registration setting command.
        /// </summary>
        settings_registration_settings = 1 << 0,

        /// <summary>
        /// Settings of mail box setting command.
        /// </summary>
        mail_box_settings = 1 << 1,

        /// <summary>
        /// Settings of department id setting command.
        /// </summary>
        department_id_settings = 1 << 2,

        /// <summary>
        /// Settings of main menu settings.
        /// </summary>
        main_menu_settings = 1 << 3,

        /// <summary>
        /// Settings of web access setting command.
        /// </summary>
        web_access_settings = 1 << 4,

        /// <summary>
        /// Settings of favorite setting command.
        /// </summary>
        favorite_settings = 1 << 5,

        /// <summary>
        /// Settings of address book setting command.
        /// </summary>
        address_book_settings = 1 << 6,

        /// <summary>
        /// Settings of forwarding setting command.
        /// </summary>
        forwarding_settings = 1 << 7,

        /// <summary>
        /// Settings of quick menu 
        /// </summary>
        quick_menu = 1 << 8,

        /// <summary>
        /// Settings of meap flow settings.
        /// </summary>
        meap_flow_settings = 1 << 9,

        /// <summary>
        /// Settings of meap user setting information setting command.
        /// </summary>
        meap_user_setting_information_settings = 1 << 10,

        /// <summary>
        /// Settings of meap application setting information setting
        /// </summary>
        meap_application_setting_information_settings = 1 << 11,

        /// <summary>
        /// Settings ofMeap File Mangagement 
        /// </summary>
        meap_filemgmt_settings = 1 << 12,

        /// <summary>
        /// Settings of service mode setting command.
        /// </summary>
        service_mode_settings = 1 << 13,

        /// <summary>
        /// Settings of product paper
        /// </summary>
        paper_information = 1 << 14,

        /// <summary>
        /// Settings of user access control for advanced box.
        /// </summary>
        user_access_control_for_advanced_box = 1 << 15,

        /// <summary>
        /// Settings of security policy settings.
        /// </summary>
        security_policy_settings = 1 << 16,

        /// <summary>
        /// Settings of pdl settings.
        /// </summary>
        pdl_settings = 1 << 17,

        /// <summary>
        /// Settings of key management settings.
        /// </summary>
        key_management_settings = 1 << 18,

        /// <summary>
        /// Settings of Cert CRL management settings.
        /// </summary>
        cert_crl_management_settings = 1 << 19,

        /// <summary>
        /// Settings of group address book setting command.
        /// </summary>
        group_address_book_settings = 1 << 20,
        
        /// <summary>
        /// Settings of UserAuthenticationDB command.
        /// </summary>
        user_authentication_db_settings = 1 << 21,

        /// <summary>
        /// Settings of common personalize settings.
        /// </summary>
        common_personalize_settings = 1 << 22,

        /// <summary>
        /// Settings of personalize settings.
        /// </summary>
        personalize_settings = 1 << 23,

        /// <summary>
        /// Settings of home settings.
        /// </summary>
        home_settings = 1 << 24,

        /// <summary>
        /// Settings of download profile for printer settings.
        /// </summary>
        download_profile_for_printer_settings = 1 << 25,

        /// <summary>
        /// Settings of screen media settings.
        /// </summary>
        screen_media_settings = 1 << 26,

        /// <summary>
        /// Settings of all command.
        /// </summary>
        all_settings = 1L << 31,
    }

    /// <summary>
    /// Contract for setting types that convert to and from a SecurityPolicyBase.
    /// </summary>
    public interface IDcmSecurityPolicySettings
    {
        void FromSecurityPolicy(SecurityPolicyBase policy);

        SecurityPolicyBase ToSecurityPolicy();
    }
}
