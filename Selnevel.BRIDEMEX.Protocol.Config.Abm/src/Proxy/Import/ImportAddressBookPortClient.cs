namespace Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ImportAddressBookPortClient : System.ServiceModel.ClientBase<ImportAddressBookPort>, ImportAddressBookPort {
        
        public ImportAddressBookPortClient() {
        }
        
        public ImportAddressBookPortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ImportAddressBookPortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ImportAddressBookPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ImportAddressBookPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.ImportAddressBookResponse Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.ImportAddressBookPort.ImportAddressBook(Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.ImportAddressBookRequest request) {
            return base.Channel.ImportAddressBook(request);
        }
        
        public ushort ImportAddressBook(Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.ImportAddressBook ImportAddressBook1) {
            Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.ImportAddressBookRequest inValue = new Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.ImportAddressBookRequest();
            inValue.ImportAddressBook = ImportAddressBook1;
            Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.ImportAddressBookResponse retVal = ((Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.ImportAddressBookPort)(this)).ImportAddressBook(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.ServiceModel.Channels.Message Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.ImportAddressBookPort.overwriteAddressOnly(Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.overwriteAddressOnlyRequest request) {
            return base.Channel.overwriteAddressOnly(request);
        }
        
        public ushort overwriteAddressOnly(Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.overwriteAddressOnly overwriteAddressOnly1) {
            Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.overwriteAddressOnlyRequest inValue = new Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.overwriteAddressOnlyRequest();
            inValue.overwriteAddressOnly = overwriteAddressOnly1;

            System.ServiceModel.Channels.Message response = ((Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.ImportAddressBookPort)(this)).overwriteAddressOnly(inValue);
            AbmResponseMessageAnalizer.ValidateSoapFault(response);
            using (var reader = response.GetReaderAtBodyContents())
            {
                var result = new System.Xml.Serialization.XmlSerializer(typeof(Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.overwriteAddressOnlyResponse),
                        "http://www.selnevel.com/ns/active/ImportAddressBook").Deserialize(reader) as overwriteAddressOnlyResponse;
                return result.jobNumber;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.ServiceModel.Channels.Message Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.ImportAddressBookPort.appendAddressOnly(Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.appendAddressOnlyRequest request) {
            return base.Channel.appendAddressOnly(request);
        }
        
        public ushort appendAddressOnly(Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.appendAddressOnly appendAddressOnly1) {
            Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.appendAddressOnlyRequest inValue = new Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.appendAddressOnlyRequest();
            inValue.appendAddressOnly = appendAddressOnly1;
            
            System.ServiceModel.Channels.Message response = ((Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.ImportAddressBookPort)(this)).appendAddressOnly(inValue);
            AbmResponseMessageAnalizer.ValidateSoapFault(response);
            using (var reader = response.GetReaderAtBodyContents())
            {
                var result = new System.Xml.Serialization.XmlSerializer(typeof(Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.appendAddressOnlyResponse),
                        "http://www.selnevel.com/ns/active/ImportAddressBook").Deserialize(reader) as appendAddressOnlyResponse;
                return result.jobNumber;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.ServiceModel.Channels.Message Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.ImportAddressBookPort.getState(Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.getStateRequest getStateRequest) {
            return base.Channel.getState(getStateRequest);
        }
        
        public Selnevel.BRIDEMEX.Protocol.Config.Abm.Data.StateType getState(ushort jobNumber) {
            Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.getStateRequest inValue = new Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.getStateRequest();
            inValue.jobNumber = jobNumber;

            System.ServiceModel.Channels.Message response = ((Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.ImportAddressBookPort)(this)).getState(inValue);
            AbmResponseMessageAnalizer.ValidateSoapFault(response);
            using (var reader = response.GetReaderAtBodyContents())
            {
                var result = new System.Xml.Serialization.XmlSerializer(typeof(Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.getStateResponse),
                        "http://www.selnevel.com/ns/active/ImportAddressBook").Deserialize(reader) as getStateResponse;

                return result.state;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.ServiceModel.Channels.Message Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.ImportAddressBookPort.getServiceVersion(Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.getServiceVersionRequest getServiceVersionRequest) {
            return base.Channel.getServiceVersion(getServiceVersionRequest);
        }
        
        public long getServiceVersion() {
            Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.getServiceVersionRequest inValue = new Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.getServiceVersionRequest();

            System.ServiceModel.Channels.Message response = ((Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.ImportAddressBookPort)(this)).getServiceVersion(inValue);
            AbmResponseMessageAnalizer.ValidateSoapFault(response);
            using (var reader = response.GetReaderAtBodyContents())
            {
                var result = new System.Xml.Serialization.XmlSerializer(typeof(Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.getServiceVersionResponse),
                        "http://www.selnevel.com/ns/active/ImportAddressBook").Deserialize(reader) as getServiceVersionResponse;
                return result.serviceVersion;
            }
        }
    }
}
