namespace Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import {
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("ap", Namespace="http://www.selnevel.com/ns/active/ImportAddressBook", IsNullable=false)]
    public partial class ImportAddressBook : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string deviceIDField;
        
        private object itemField;
        
        private ItemChoiceType1 itemElementNameField;
        
        private Target targetField;
        
        private bool validateAllOrNothingField;
        
        private bool validateAllOrNothingFieldSpecified;
        
        private bool continueOnErrorField;
        
        private bool continueOnErrorFieldSpecified;
        
        private OnLdapConflictType onLdapConflictField;
        
        private bool onLdapConflictFieldSpecified;
        
        private OnGroupConflictType onGroupConflictField;
        
        private bool onGroupConflictFieldSpecified;
        
        private string importJobNameField;
        
        /// <remarks/>
        public string deviceID {
            get {
                return this.deviceIDField;
            }
            set {
                this.deviceIDField = value;
                this.RaisePropertyChanged("deviceID");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("endFlag", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("file", typeof(System.Xml.XmlElement))]
        [System.Xml.Serialization.XmlElementAttribute("maxLines", typeof(uint))]
        [System.Xml.Serialization.XmlElementAttribute("target", typeof(Target))]
        [System.Xml.Serialization.XmlElementAttribute("user", typeof(User))]
        [System.Xml.Serialization.XmlElementAttribute("users", typeof(User[]))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
                this.RaisePropertyChanged("Item");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType1 ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
                this.RaisePropertyChanged("ItemElementName");
            }
        }
        
        /// <remarks/>
        public Target target {
            get {
                return this.targetField;
            }
            set {
                this.targetField = value;
                this.RaisePropertyChanged("target");
            }
        }
        
        /// <remarks/>
        public bool validateAllOrNothing {
            get {
                return this.validateAllOrNothingField;
            }
            set {
                this.validateAllOrNothingField = value;
                this.RaisePropertyChanged("validateAllOrNothing");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool validateAllOrNothingSpecified {
            get {
                return this.validateAllOrNothingFieldSpecified;
            }
            set {
                this.validateAllOrNothingFieldSpecified = value;
                this.RaisePropertyChanged("validateAllOrNothingSpecified");
            }
        }
        
        /// <remarks/>
        public bool continueOnError {
            get {
                return this.continueOnErrorField;
            }
            set {
                this.continueOnErrorField = value;
                this.RaisePropertyChanged("continueOnError");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool continueOnErrorSpecified {
            get {
                return this.continueOnErrorFieldSpecified;
            }
            set {
                this.continueOnErrorFieldSpecified = value;
                this.RaisePropertyChanged("continueOnErrorSpecified");
            }
        }
        
        /// <remarks/>
        public OnLdapConflictType onLdapConflict {
            get {
                return this.onLdapConflictField;
            }
            set {
                this.onLdapConflictField = value;
                this.RaisePropertyChanged("onLdapConflict");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool onLdapConflictSpecified {
            get {
                return this.onLdapConflictFieldSpecified;
            }
            set {
                this.onLdapConflictFieldSpecified = value;
                this.RaisePropertyChanged("onLdapConflictSpecified");
            }
        }
        
        /// <remarks/>
        public OnGroupConflictType onGroupConflict {
            get {
                return this.onGroupConflictField;
            }
            set {
                this.onGroupConflictField = value;
                this.RaisePropertyChanged("onGroupConflict");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool onGroupConflictSpecified {
            get {
                return this.onGroupConflictFieldSpecified;
            }
            set {
                this.onGroupConflictFieldSpecified = value;
                this.RaisePropertyChanged("onGroupConflictSpecified");
            }
        }
        
        /// <remarks/>
        public string importJobName {
            get {
                return this.importJobNameField;
            }
            set {
                this.importJobNameField = value;
                this.RaisePropertyChanged("importJobName");
            }
        }
    }
}
