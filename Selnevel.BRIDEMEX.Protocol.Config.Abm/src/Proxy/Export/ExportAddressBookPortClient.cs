namespace Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Export {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ExportAddressBookPortClient : System.ServiceModel.ClientBase<ExportAddressBookPort>, ExportAddressBookPort {
        
        public ExportAddressBookPortClient() {
        }
        
        public ExportAddressBookPortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ExportAddressBookPortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ExportAddressBookPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ExportAddressBookPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.ServiceModel.Channels.Message Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Export.ExportAddressBookPort.exportAddressOnly(Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Export.exportAddressOnlyRequest request) {
            return base.Channel.exportAddressOnly(request);
        }
        
        public Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Export.exportAddressOnlyResponse exportAddressOnly(Selnevel.BRIDEMEX.Protocol.Config.Abm.Data.TargetDatabaseType targetDatabase) {
            Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Export.exportAddressOnlyRequest inValue = new Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Export.exportAddressOnlyRequest();
            inValue.targetDatabase = targetDatabase;

            System.ServiceModel.Channels.Message response = ((Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Export.ExportAddressBookPort)(this)).exportAddressOnly(inValue);
            AbmResponseMessageAnalizer.ValidateSoapFault(response);
            using (var reader = response.GetReaderAtBodyContents())
            {
                var result = new System.Xml.Serialization.XmlSerializer(typeof(Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Export.exportAddressOnlyResponse),
                        "http://www.selnevel.com/ns/active/ExportAddressBook").Deserialize(reader) as exportAddressOnlyResponse;
                result.addressBookFileData =
                    (byte[])response.Properties["swa_encoder_soap_attachment"];
                return result;
            }
        }
    }
}
