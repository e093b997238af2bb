using System;
using System.Collections.Generic;
using System.Text;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.ResourceManagement.Commons.Cpca
{
    /// <summary>
    /// Data structure for CpcaCheckUserPassword2TxData class.
    /// </summary>
    public class CpcaCheckUserPassword2TxData : CpcaStructure
    {
        /// <summary>
        /// The Constant AUTHENTICATION_TYPE.
        /// </summary>
        public const string AUTHENTICATION_TYPE = "AuthenticationType";

        /// <summary>
        /// The Constant USER_ID.
        /// </summary>
        public const string USER_ID = "UserID";

        /// <summary>
        /// The Constant USER_NAME.
        /// </summary>
        public const string USER_NAME = "UserName";

        /// <summary>
        /// The constant salt.
        /// </summary>
        public const string SALT = "Salt";

        /// <summary>
        /// The constant hash.
        /// </summary>
        public const string HASH = "Hash";

        /// <summary>
        /// The objects.
        /// </summary>
        private readonly CpcaObject[] m_objects = new CpcaObject[] 
        { 
            new CpcaUnsignedByte(),
            new CpcaUnsignedLong(), 
            new CpcaString8(Encoding.UTF8), 
            new CpcaField8(),
            new CpcaField8()
        };

        /// <summary>
        /// The names
        /// </summary>
        private static readonly string[] m_names = new string[]
        {
            AUTHENTICATION_TYPE,
            USER_ID,
            USER_NAME,
            SALT,
            HASH
        };
        /// <summary>
        /// Gets or sets the AuthenticationType.
        /// </summary>
        public byte AuthenticationType
        {
            // The cast assumes the object at this name's index is a CpcaUnsignedByte. Reordering
            // either array breaks these casts.
            get { return ((CpcaUnsignedByte)this[AUTHENTICATION_TYPE]).Value; }
            set { ((CpcaUnsignedByte)this[AUTHENTICATION_TYPE]).Value = value; }
        }

        /// <summary>
        /// Gets or sets the UserID.
        /// </summary>
        public uint UserID
        {
            get { return ((CpcaUnsignedLong)this[USER_ID]).Value; }
            set { ((CpcaUnsignedLong)this[USER_ID]).Value = value; }
        }

        /// <summary>
        /// Gets or sets the UserName.
        /// </summary>
        public string UserName
        {
            get { return ((CpcaString8)this[USER_NAME]).Value; }
            set { ((CpcaString8)this[USER_NAME]).Value = value; }
        }

        /// <summary>
        /// Gets or sets the Salt.
        /// </summary>
        public byte[] Salt
        {
            // Salt and Hash are separate fields. Which one is filled depends on the caller.
            get { return ((CpcaField8)this[SALT]).Value; }
            set { ((CpcaField8)this[SALT]).Value = value; }
        }
        /// <summary>
        /// Gets or sets the Hash.
        /// </summary>
        public byte[] Hash
        {
            get { return ((CpcaField8)this[HASH]).Value; }
            set { ((CpcaField8)this[HASH]).Value = value; }
        }

        /// <summary>
        /// Gets the names of object in this structure.
        /// </summary>
        /// <value>The object names.</value>
        protected override IList<string> Names
        {
            get { return m_names; }
        }

        /// <summary>
        /// Gets the CpcaObjects in this structure.
        /// </summary>
        /// <value>The CpcaObjects.</value>
        protected override IList<CpcaObject> Objects
        {
            get { return m_objects; }
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////
    }

    /// <summary>
    /// Data structure for CpcaCheckUserPassword2RxData class.
    /// </summary>
    public class CpcaCheckUserPassword2RxData : CpcaStructure
    {
        /// <summary>
        /// The Constant AUTHENTICATION_TYPE.
        /// </summary>
        public const string AUTHENTICATION_TYPE = "AuthenticationType";

        /// <summary>
        /// The Constant USER_ID.
        /// </summary>
        public const string USER_ID = "UserID";

        /// <summary>
        /// The Constant USER_NAME.
        /// </summary>
        public const string USER_NAME = "UserName";

        /// <summary>
        /// The constant TYPE.
        /// </summary>
        public const string TYPE = "Type";

        /// <summary>
        /// The Constant RESULT.
        /// </summary>
        public const string RESULT = "Result";

        /// <summary>
        /// The constant authentication data.
        /// </summary>
        public const string AUTHENTICATION_DATA = "AuthenticationData";

        /// <summary>
        /// The objects.
        /// </summary>
        private readonly CpcaObject[] m_objects = new CpcaObject[] 
        { 
            new CpcaUnsignedByte(),
            new CpcaUnsignedLong(), 
            new CpcaString8(), 
            new CpcaUnsignedByte(),
            new CpcaUnsignedByte(),
            new CpcaField8()
        };

        /// <summary>
        /// The names
        /// </summary>
        private static readonly string[] m_names = new string[]
        {
            AUTHENTICATION_TYPE,
            USER_ID,
            USER_NAME,
            TYPE,
            RESULT,
            AUTHENTICATION_DATA
        };

        /// <summary>
        /// Gets or sets the AuthenticationTYype.
        /// </summary>
        public byte AuthenticationType
        {
            get { return ((CpcaUnsignedByte)this[AUTHENTICATION_TYPE]).Value; }
            set { ((CpcaUnsignedByte)this[AUTHENTICATION_TYPE]).Value = value; }
        }

        /// <summary>
        /// Gets or sets the UserID.
        /// </summary>
        public uint UserID
        {
            get { return ((CpcaUnsignedLong)this[USER_ID]).Value; }
            set { ((CpcaUnsignedLong)this[USER_ID]).Value = value; }
        }

        /// <summary>
        /// Gets or sets the UserName.
        /// </summary>
        public string UserName
        {
            get { return ((CpcaString8)this[USER_NAME]).Value; }
            set { ((CpcaString8)this[USER_NAME]).Value = value; }
        }

        /// <summary>
        /// Gets or sets the user type.
        /// </summary>
        public byte UserType
        {
            get { return ((CpcaUnsignedByte)this[TYPE]).Value; }
            set { ((CpcaUnsignedByte)this[TYPE]).Value = value; }
        }

        /// <summary>
        /// Gets or sets the Result.
        /// </summary>
        public bool Result
        {
            // Result reads the byte as a boolean through IsTrue, not as a raw number.
            get { return ((CpcaUnsignedByte)this[RESULT]).IsTrue; }
            set { ((CpcaUnsignedByte)this[RESULT]).IsTrue = value; }
        }

        /// <summary>
        /// Gets or sets the AuthenticationType data.
        /// </summary>
        public byte[] AuthenticationData
        {
            get { return ((CpcaField8)this[AUTHENTICATION_DATA]).Value; }
            set { ((CpcaField8)this[AUTHENTICATION_DATA]).Value = value; }
        }

        /// <summary>
        /// Gets the names of object in this structure.
        /// </summary>
        /// <value>The object names.</value>
        protected override IList<string> Names
        {
            get { return m_names; }
        }

        /// <summary>
        /// Gets the CpcaObjects in this structure.
        /// </summary>
        /// <value>The CpcaObjects.</value>
        protected override IList<CpcaObject> Objects
        {
            get { return m_objects; }
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////
    }
}
