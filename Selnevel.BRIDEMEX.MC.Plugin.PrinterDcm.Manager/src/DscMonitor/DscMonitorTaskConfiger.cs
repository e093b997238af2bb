/*
 * Supplies the dotted XML setting paths that DSC monitoring skips, and exposes them through the
 * task-configuration override. A private builder runs once, from the static field initializer. It
 * prefers a JSON array file under the application's resource folder and falls back to a built-in
 * list when the file is absent or does not parse. The resulting array sits in a public static
 * field, and GetConfig serializes whatever that field holds at call time when asked for the
 * matching config name. Every reader in the AppDomain shares that one list, so later edits to the
 * file take effect only when a new AppDomain loads the type.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DscMonitor
{
    /// <summary>
    /// DSC监视任务的配置项，提供比较时忽略的XML路径
    /// </summary>
    public class DscMonitorTaskConfiger : TaskControl.TaskConfiger
    {
        /// <summary>
        /// 忽略的XML路径，优先从配置文件读取，读取失败时使用默认列表
        /// </summary>
        /// <returns>忽略的Path</returns>
        static string[] GetIgnorePathes() 
        {
            // The location is anchored to AppDomain.CurrentDomain.BaseDirectory, the application's
            // base folder rather than the process working directory, so it does not depend on how
            // the host is launched. Path.Combine joins the segments with the platform separator,
            // giving for example <base>\resource\strategies\PrinterDcm\ignore_xml_pathes.json on
            // Windows. If any segment is renamed or moved, the file is simply not found and the
            // built-in defaults apply, with nothing logged here.
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource", "strategies",
                "PrinterDcm", "ignore_xml_pathes.json");
            // File.Exists returns false for a missing file, an empty or invalid path, or a file
            // the process cannot see. Each of those cases skips the read and falls through to the
            // built-in list below, so an absent file is the ordinary way to get the defaults.
            if (File.Exists(fileName)) 
            {
                // The text is read before the try block, so an I/O or access error during the read
                // is not caught here. It propagates out of the static field initializer, and the
                // runtime reports it as a TypeInitializationException on first use of the class.
                // Only a failure to parse the text turns into a fallback.
                string str = File.ReadAllText(fileName);
                // The empty catch turns any exception from deserialization into a fall-through to
                // the defaults. Malformed JSON, a JSON object instead of an array, or an array
                // holding nested objects therefore all yield the built-in list rather than an
                // error. Nothing records that the file was rejected, so if an edited file seems to
                // have no effect, check that it parses as a plain array of strings.
                try
                {
                    // The file must hold a single JSON array of strings, for example
                    // ["box_settings.crb.network_place_list",
                    // "device_settings.ppa.ppa_filter_count"]. Each entry is a dot-separated path
                    // from a top-level section name down to one setting. A file that parses
                    // replaces the built-in list entirely rather than adding to it, so a file
                    // naming two paths leaves exactly those two in the result, and [] yields an
                    // empty list.
                    return JsonConvert.DeserializeObject<string[]>(str);
                }
                catch
                { }
            }

            // This is the built-in fallback, used when no file exists or the file fails to parse.
            // Each entry uses the same dotted form as the file: a section, any intermediate
            // groups, then a leaf setting. Numbered families such as printfilter01 to
            // printfilter20, or the five snmp_user entries, are spelled out one entry per index
            // rather than as a pattern. Entries are returned exactly as written, with no sorting,
            // validation or duplicate removal. A new array is built per call, but the field
            // initializer below is the only caller.
            return new string[]
                    {
                        "app_common_settings.except_copy_setup.fax_line_setup.ipfax_logcl.logcl_unit_name_ip",
                        "box_settings.box_backup.bkup_lang_code",
                        "box_settings.crb.network_place_list",
                        "device_settings.common_setup.multi_tray_use.multi_tray_c_chg",
                        "device_settings.common_setup.page_stamp_str_kbd",
                        "device_settings.system_management.acq.acq_sign_verification_mode",
                        "device_settings.system_management.busu_prt_ext.busu_prt_ext_str_keyboard",
                        "device_settings.system_management.device_mng.pascal_method",
                        "device_settings.system_management.network.tcpip.auto_ip.auto_ip_adrs",
                        "device_settings.system_management.network.tcpip.wsd.wsd_multicast",
                        "device_settings.system_management.trust_stamp.trust_stamp_box.pcam_box_dot_adj.pcam_box_contrast_adj_1200dpi_black",
                        "device_settings.system_management.trust_stamp.trust_stamp_box.pcam_box_dot_adj.pcam_box_contrast_adj_1200dpi_magenta",
                        "device_settings.system_management.trust_stamp.trust_stamp_box.pcam_box_dot_adj.pcam_box_dot_size_1200dpi",
                        "device_settings.system_management.trust_stamp.trust_stamp_box.pcam_box_dot_adj.pcam_box_dot_size_1200dpi_magenta",
                        "device_settings.system_management.trust_stamp.trust_stamp_copy.pcam_copy_dot_adj.pcam_copy_contrast_adj_1200dpi_black",
                        "device_settings.system_management.trust_stamp.trust_stamp_copy.pcam_copy_dot_adj.pcam_copy_contrast_adj_1200dpi_magenta",
                        "device_settings.system_management.trust_stamp.trust_stamp_copy.pcam_copy_dot_adj.pcam_copy_dot_size_1200dpi",
                        "device_settings.system_management.trust_stamp.trust_stamp_copy.pcam_copy_dot_adj.pcam_copy_dot_size_1200dpi_magenta",
                        "device_settings.system_management.trust_stamp.trust_stamp_fax.pcam_fax_dot_adj.pcam_fax_contrast_adj_1200dpi_black",
                        "device_settings.system_management.trust_stamp.trust_stamp_fax.pcam_fax_dot_adj.pcam_fax_contrast_adj_1200dpi_magenta",
                        "device_settings.system_management.trust_stamp.trust_stamp_fax.pcam_fax_dot_adj.pcam_fax_dot_size_1200dpi",
                        "device_settings.system_management.trust_stamp.trust_stamp_fax.pcam_fax_dot_adj.pcam_fax_dot_size_1200dpi_magenta",
                        "device_settings.system_management.trust_stamp.trust_stamp_printer.pcam_printer_dot_adj.pcam_printer_contrast_adj_1200dpi_black",
                        "device_settings.system_management.trust_stamp.trust_stamp_printer.pcam_printer_dot_adj.pcam_printer_contrast_adj_1200dpi_magenta",
                        "device_settings.system_management.trust_stamp.trust_stamp_printer.pcam_printer_dot_adj.pcam_printer_dot_size_1200dpi",
                        "device_settings.system_management.trust_stamp.trust_stamp_printer.pcam_printer_dot_adj.pcam_printer_dot_size_1200dpi_magenta",
                        "ui_backup_settings.ui_backup_data.send_size_mm_flg.send_size_mm_flg1",
                        "ui_backup_settings.ui_backup_data.send_size_mm_flg.send_size_mm_flg2",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_inch1",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_inch2",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_save1",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_save2",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.recv_mode.recv_mode_auto.recv_mode_auto_fwd",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.recv_mode.recv_mode_auto.recv_mode_auto_memory",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.recv_mode.recv_mode_select",
                        "ui_backup_settings.ui_backup_data.ui_tmset.tmset_smr_end.tmset_smr_end_time.tmset_smr_end_time_m",
                        "ui_backup_settings.ui_backup_data.ui_tmset.tmset_smr_end.tmset_smr_end_time.tmset_smr_end_time_s",
                        "ui_backup_settings.ui_backup_data.ui_tmset.tmset_smr_end.tmset_smr_end_year",
                        "ui_backup_settings.ui_backup_data.ui_tmset.tmset_smr_start.tmset_smr_start_time.tmset_smr_start_time_m",
                        "ui_backup_settings.ui_backup_data.ui_tmset.tmset_smr_start.tmset_smr_start_time.tmset_smr_start_time_s",
                        "ui_backup_settings.ui_backup_data.ui_tmset.tmset_smr_start.tmset_smr_start_year",
                        "user_authentication_settings.acq.check_job_alteration",
                        "user_authentication_settings.acq.check_replay_attack",
                        "user_authentication_settings.acq.conflict_print_job_permit",
                        "user_authentication_settings.cls.localprint_color",
                        "device_settings.system_management.busu_prt_ext.busu_prt_ext_id_option.busu_prt_ext_id_back",
                        "device_settings.system_management.busu_prt_ext.busu_prt_ext_id_option.busu_prt_ext_id_dens",
                        "device_settings.system_management.busu_prt_ext.busu_prt_ext_id_option.busu_prt_ext_id_font_color",
                        "device_settings.system_management.busu_prt_ext.busu_prt_ext_id_option.busu_prt_ext_id_font_size",
                        "user_authentication_settings.ad1.entry",
                        "user_authentication_settings.ad2.entry",
                        "user_authentication_settings.ad3.entry",
                        "user_authentication_settings.ad4.entry",
                        "user_authentication_settings.ad5.entry",
                        "device_settings.ppa.ppa_filter_count",
                        "device_settings.system_management.network.direct_connect.direct_connect_conn_time",
                        "user_authentication_settings.auth_picture.force_pin",
                        "app_common_settings.except_copy_setup.send_setup.send_common.group_adrsbook_name",
                        "device_settings.system_management.ocsp.ocsp_responder_timeout",
                        "device_settings.system_management.ocsp.ocsp_responder_url",
                        "device_settings.printfilter.printfilter01_twocolor",
                        "device_settings.printfilter.printfilter02_twocolor",
                        "device_settings.printfilter.printfilter03_twocolor",
                        "device_settings.printfilter.printfilter04_twocolor",
                        "device_settings.printfilter.printfilter05_twocolor",
                        "device_settings.printfilter.printfilter06_twocolor",
                        "device_settings.printfilter.printfilter07_twocolor",
                        "device_settings.printfilter.printfilter08_twocolor",
                        "device_settings.printfilter.printfilter09_twocolor",
                        "device_settings.printfilter.printfilter10_twocolor",
                        "device_settings.printfilter.printfilter11_twocolor",
                        "device_settings.printfilter.printfilter12_twocolor",
                        "device_settings.printfilter.printfilter13_twocolor",
                        "device_settings.printfilter.printfilter14_twocolor",
                        "device_settings.printfilter.printfilter15_twocolor",
                        "device_settings.printfilter.printfilter16_twocolor",
                        "device_settings.printfilter.printfilter17_twocolor",
                        "device_settings.printfilter.printfilter18_twocolor",
                        "device_settings.printfilter.printfilter19_twocolor",
                        "device_settings.printfilter.printfilter20_twocolor",
                        "device_settings.printfilter.printfilter01_creationtime_utc",
                        "device_settings.printfilter.printfilter02_creationtime_utc",
                        "device_settings.printfilter.printfilter03_creationtime_utc",
                        "device_settings.printfilter.printfilter04_creationtime_utc",
                        "device_settings.printfilter.printfilter05_creationtime_utc",
                        "device_settings.printfilter.printfilter06_creationtime_utc",
                        "device_settings.printfilter.printfilter07_creationtime_utc",
                        "device_settings.printfilter.printfilter08_creationtime_utc",
                        "device_settings.printfilter.printfilter09_creationtime_utc",
                        "device_settings.printfilter.printfilter10_creationtime_utc",
                        "device_settings.printfilter.printfilter11_creationtime_utc",
                        "device_settings.printfilter.printfilter12_creationtime_utc",
                        "device_settings.printfilter.printfilter13_creationtime_utc",
                        "device_settings.printfilter.printfilter14_creationtime_utc",
                        "device_settings.printfilter.printfilter15_creationtime_utc",
                        "device_settings.printfilter.printfilter16_creationtime_utc",
                        "device_settings.printfilter.printfilter17_creationtime_utc",
                        "device_settings.printfilter.printfilter18_creationtime_utc",
                        "device_settings.printfilter.printfilter19_creationtime_utc",
                        "device_settings.printfilter.printfilter20_creationtime_utc",
                        "report_settings.report_setup.comm_report_send.comm_report_send_address_is_remote",
                        "report_settings.report_setup.fax_report_send.fax_report_send_address_is_remote",
                        "device_settings.printfilter.hotfolder.hotfolder01_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder02_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder03_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder04_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder05_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder06_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder07_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder08_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder09_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder10_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder11_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder12_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder13_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder14_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder15_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder16_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder17_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder18_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder19_creationtime_utc",
                        "device_settings.printfilter.hotfolder.hotfolder20_creationtime_utc",
                        "ui_backup_settings.ui_backup_data.send_size_mm_flg.send_size_mm_flg3",
                        "ui_backup_settings.ui_backup_data.send_size_mm_flg.send_size_mm_flg4",
                        "ui_backup_settings.ui_backup_data.send_size_mm_flg.send_size_mm_flg5",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_inch3",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_inch4",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_inch5",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_inch_one_third1",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_inch_one_third2",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_inch_one_third3",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_inch_one_third4",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_inch_one_third5",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_name1",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_name2",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_name3",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_name4",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_name5",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_save3",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_save4",
                        "ui_backup_settings.ui_backup_data.ui_fax_sram_data.paper_scan_size.paper_scan_size_save5",
                        "device_settings.system_management.web_push.push_lang",
                        "device_settings.system_management.web_push.web_push_event.web_push_jam",
                        "device_settings.system_management.web_push.web_push_event.web_push_toner",
                        "device_settings.system_management.web_push.web_push_event.web_push_waste",
                        "device_settings.system_management.web_push.web_push_lang_change",
                        "device_settings.system_management.network.mcp.mcp_device_token_url",
                        "device_settings.system_management.network.mcp.mcp_notification_url",
                        "device_settings.system_management.network.mcp.mcp_notify_expiration_datetime",
                        "device_settings.system_management.network.mcp.mcp_notify_lease_duration",
                        "device_settings.system_management.network.mcp.mcp_notify_sequence_number",
                        "device_settings.system_management.network.mcp.mcp_notify_subscription_id",
                        "device_settings.system_management.network.mcp.mcp_print_svc_url",
                        "device_settings.system_management.network.mcp.mcp_printer_redirect_uri",
                        "device_settings.system_management.network.mcp.mcp_svc_resource_id",
                        "device_settings.system_management.network.printer_uuid_v3",
                        "user_authentication_settings.auth_picture.default_group_id",
                        "device_settings.system_management.snmp_v3.snmp_user.dmc__0x0001.snmp_user_name_len",
                        "device_settings.system_management.snmp_v3.snmp_user.dmc__0x0002.snmp_user_name_len",
                        "device_settings.system_management.snmp_v3.snmp_user.dmc__0x0003.snmp_user_name_len",
                        "device_settings.system_management.snmp_v3.snmp_user.dmc__0x0004.snmp_user_name_len",
                        "device_settings.system_management.snmp_v3.snmp_user.dmc__0x0005.snmp_user_name_len"
                    };
        }

        /// <summary>
        /// Set once by the class's static initialization, which runs before the field is first
        /// read; GetIgnorePathes is called nowhere else. The field is public and static, not
        /// readonly, so it is shared by all instances of the configer rather than held per task.
        /// Any code that assigns it changes what every later GetConfig call returns, process-wide.
        /// </summary>
        public static string[] IgnoreXmlPathes = GetIgnorePathes();

        /// <summary>
        /// Answers a named configuration query with a JSON string, or with null when the name is
        /// not one this configer handles. The answer does not depend on which task instance asks.
        /// </summary>
        public override string GetConfig(Guid instanceId, string name, params string[] args)
        {
            // ToLowerInvariant makes the match case-insensitive and culture-independent, so
            // "IgnoreXmlPathes", "ignorexmlpathes" and "IGNOREXMLPATHES" all select the list,
            // while a spelling such as "IgnoreXmlPaths" does not. Because a method is called on
            // name, name must not be null; a null name throws NullReferenceException here instead
            // of reaching the null return. The serialized form, for example ["a.b","c.d"], matches
            // the format the configuration file itself uses.
            if (name.ToLowerInvariant() == "ignorexmlpathes")
            {
                // 返回json格式的结果
                return JsonConvert.SerializeObject(IgnoreXmlPathes);
            }

            // Any other name yields null, which callers must treat as "no such setting", not as an
            // empty list of paths.
            return null;
        }
    }
}
