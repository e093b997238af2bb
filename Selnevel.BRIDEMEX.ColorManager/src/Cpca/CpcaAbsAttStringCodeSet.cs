/*
 * Abstract base for code-set string attributes. Each subclass supplies one StringCodeSet object,
 * and Data, Code, Text and Encoder all forward to it. Decode lets the base attribute fill that
 * object from the buffer. If the Encoder it then holds has ASCII's code page, Decode forces Code
 * to 17, then returns the base result unchanged.
 */
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using System.Text;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCa属性规范(7.4.2)
    /// Id: C8= CpcaAbsAttStringCodeSet
    ///     attribute1 : C2 code set
    ///     attribute2 : C7 or C83 string adapt character set descripted by previous code page
    /// </summary>
    /// 继承CpcaAttribute类，实现对不同属性对象的抽象
    public abstract class CpcaAbsAttStringCodeSet:CpcaAttribute {
        /// <summary>
        /// The base return value d is passed through as is; only Code may change after decoding.
        /// </summary>
        public override int Decode(byte[] i_buffer,int i_start) {
            var d = base.Decode(i_buffer,i_start);
            //编码为ASCII时，将代码设为ASCII(17)
            if(Encoder.CodePage == Encoding.ASCII.CodePage)
                Code = 17;
            return d;
        }

        /// <summary>
        /// Every member below goes through this property, so an override must return the same
        /// instance on each call, or values set through Code or Text are lost.
        /// </summary>
        protected abstract CpcaStructStringCodeSet StringCodeSet { get;}
        public override CpcaObject Data {
            get { return StringCodeSet; }
        }
        public ushort Code {
            get { return StringCodeSet.Code; }
            set { StringCodeSet.Code = value; }
        }
        public string Text {
            get { return StringCodeSet.Text; }
            set { StringCodeSet.Text = value; }
        }
        public Encoding Encoder
        {
            get { return StringCodeSet.Encoder; }
            set { StringCodeSet.Encoder = value; }
        }
    }
}
