/*
 * Provides two shared helpers. One generates numeric keys from the current UTC time, and the other
 * turns an error code into the message attached to a matching static field of ConstMsg.
 * GetUniqueKey calls FindErrMessage only when it logs a failure, and the only shared state is the
 * static logger and the static counter.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Selnevel.BRIDEMEX.MC.CdsService.Common
{
    /// <summary>
    /// <para>共通処理</para>
    /// </summary>
    public static class CommonUtil
    {
        /// <summary>📄ロガーインスタンス</summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>📄基本セットID生成用カウンタ</summary>
        private static ushort m_counter = 0;

        /// <summary>
        /// 基本セットIDを取得する
        /// </summary>
        public static long GetUniqueKey()
        {
            try
            {
                // Milliseconds since DateTime's year-1 epoch are shifted left 16 bits, and the
                // counter is added into the low 16 bits. For example, 5 ms with counter 3 gives (5
                // << 16) + 3 = 327683. The post-increment adds the old counter value, and the
                // ushort wraps from 65535 back to 0.
                return ((DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond) << 16) + m_counter++;
            }
            catch (Exception e)
            {
                // The message text comes from FindErrMessage, so an empty string is logged when
                // the code has no attributed field.
                s_logger.Error(e, FindErrMessage(16973826L));
                s_logger.Error(e);
                // The caught exception is wrapped in a CdsException together with the same code.
                throw new CdsException("E", 16973826L, e);
            }
        }

        /// <summary>
        /// エラーメッセージの取得
        /// </summary>
        /// <para>エラーコードに対するエラーメッセージを取得する</para>
        /// <param name="i_errCode">エラーコード</param>
        /// <returns>string エラーメッセージ(該当するエラーメッセージが存在しない場合string.Empty)</returns>
        public static string FindErrMessage(Int64 i_errCode)
        {
            try
            {
                // GetFields with no arguments returns the public fields, both static and instance.
                FieldInfo[] fields = typeof(ConstMsg).GetFields();

                // IsStatic is tested first, so GetValue(null) never runs on an instance field. The
                // boxed long only equals another long, so an int field holding the same number
                // does not match.
                IEnumerable<FieldInfo> fieldList = fields.ToList().Where(field => field.IsStatic && field.GetValue(null).Equals(i_errCode));

                foreach (FieldInfo f in fieldList)
                {
                    // The first matching field that carries a MessageAttribute wins, and matching
                    // fields without one are skipped.
                    var msgValue = f.GetCustomAttributes(false).FirstOrDefault(a => a is MessageAttribute);

                    if (msgValue != null)
                    {
                        return ((MessageAttribute)msgValue).Message;
                    }
                }

                return string.Empty;
            }
            catch (Exception)
            {
                // Any reflection failure gives an empty string instead of an exception. This
                // includes a static field holding null, whose Equals call throws during the Where.
                return string.Empty;
            }
        }
    }
}
