/*
 * An exception type that carries an error level, a numeric error code, detail text and optional
 * message items, and whose Message returns its own stored text rather than the base one.
 * Constructors given only a code look up the text with CommonUtil.FindErrMessage, while
 * constructors that wrap another exception copy that exception's Message into ErrDetail.
 * GetObjectData and the protected constructor write and read the extra fields under the same fixed
 * keys, so the two key lists must stay matched.
 */
namespace Selnevel.BRIDEMEX.MC.CdsService.Common
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class CdsException : Exception
    {
        /// <summary>システムエラー</summary>
        public const string ERR_LEVEL_SYS = "E";
        /// <summary>警告エラー</summary>
        public const string ERR_LEVEL_WAR = "W";
        public String ErrDetail { get; set; }
        /// <summary>
        /// Private, so callers cannot read the level back, yet it is still serialized and restored.
        /// </summary>
        private String ErrLevel { get; set; }
        public long ErrCode { get; set; }
        public String[] MessageItem { get; set; }

        private readonly string m_ErrMessage;

        /// <summary>
        /// Message is never taken from the base class, so after the parameterless constructor it
        /// returns null.
        /// </summary>
        public override string Message
        {
            get { return m_ErrMessage; }
        }

        public CdsException()
        {
        }

        public CdsException(String message) :
            base(message)
        {
            m_ErrMessage = message;
        }

        public CdsException(String message, Exception innerException) :
            base(message, innerException)
        {
            m_ErrMessage = message;
        }

        protected CdsException(SerializationInfo info,
            StreamingContext context) :
                base(info, context)
        {
            // A key absent from the stream makes SerializationInfo throw a SerializationException,
            // so each name here must match one written in GetObjectData.
            m_ErrMessage = info.GetString("ErrMessage");
            ErrDetail = info.GetString("ErrDetail");
            ErrCode = info.GetInt64("ErrCode");
            ErrLevel = info.GetString("ErrLevel");
            MessageItem = (String[])info.GetValue("MessageItem", typeof(String[]));
        }

        /// <summary>
        /// The code-based constructors call the base constructor without text, so the base class
        /// keeps its default message and only Message shows the looked-up text.
        /// </summary>
        public CdsException(string i_errLevel, long i_errCode, String i_errDetail)
        {
            ErrLevel = i_errLevel;
            ErrCode = i_errCode;
            m_ErrMessage = CommonUtil.FindErrMessage(i_errCode);
            ErrDetail = i_errDetail;
            MessageItem = null;
        }

        public CdsException(string i_errLevel, long i_errCode)
        {
            ErrLevel = i_errLevel;
            ErrCode = i_errCode;
            m_ErrMessage = CommonUtil.FindErrMessage(i_errCode);
            ErrDetail = string.Empty;
            MessageItem = null;
        }

        public CdsException(string i_errLevel, long i_errCode, String[] i_messageItem)
        {
            ErrLevel = i_errLevel;
            ErrCode = i_errCode;
            m_ErrMessage = CommonUtil.FindErrMessage(i_errCode);
            ErrDetail = string.Empty;
            MessageItem = i_messageItem;
        }

        /// <summary>
        /// The caller's i_message becomes Message as given, and no lookup by code takes place.
        /// </summary>
        public CdsException(string i_errLevel, long i_errCode, string i_message, Exception i_exception)
            : base("", i_exception)
        {
            ErrLevel = i_errLevel;
            ErrCode = i_errCode;
            m_ErrMessage = i_message;
            // When i_exception is null or its Message is null, ErrDetail becomes an empty string,
            // never null.
            this.ErrDetail = (i_exception != null ? i_exception.Message : null) ?? string.Empty;
            MessageItem = null;
        }

        public CdsException(string i_errLevel, long i_errCode, Exception i_exception)
            : base("", i_exception)
        {
            ErrLevel = i_errLevel;
            ErrCode = i_errCode;
            m_ErrMessage = CommonUtil.FindErrMessage(i_errCode);
            this.ErrDetail = (i_exception != null ? i_exception.Message : null) ?? string.Empty;
            MessageItem = null;
        }

        [System.Security.Permissions.SecurityPermission(
            System.Security.Permissions.SecurityAction.Demand,
            SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info,
            StreamingContext context)
        {
            // Writing the base data first keeps the standard exception fields in the stream, which
            // the protected constructor needs when it calls base(info, context).
            base.GetObjectData(info, context);

            info.AddValue("ErrDetail", ErrDetail);
            info.AddValue("ErrCode", ErrCode);
            info.AddValue("ErrLevel", ErrLevel);
            info.AddValue("MessageItem", MessageItem);
            info.AddValue("ErrMessage", m_ErrMessage);
        }
    }
}
