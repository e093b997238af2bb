namespace Selnevel.BRIDEMEX.Protocol.Config.Dcm.Proxy {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class DCMPortClient : System.ServiceModel.ClientBase<DCMPort>, DCMPort {
        
        public DCMPortClient() {
        }
        
        public DCMPortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DCMPortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DCMPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DCMPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.ServiceModel.Channels.Message DCMPort.exportDataA(exportDataARequest request) 
        {
            return base.Channel.exportDataA(request);
        }
        
        public ushort exportDataA(string[] DCMCommandIDList, string password, string[] options, string applicationOptionFile)
        {
            exportDataARequest inValue = new exportDataARequest();
            inValue.DCMCommandIDList = DCMCommandIDList;
            inValue.password = password;
            inValue.optionList = options;
            inValue.applicationOptionFile = applicationOptionFile;
            System.ServiceModel.Channels.Message message = ((DCMPort)(this)).exportDataA(inValue);
            DcmResponceMessageAnalyzer.ValidateSoapFault(message);
            using (System.Xml.XmlDictionaryReader reader = message.GetReaderAtBodyContents())
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(exportDataAResponse), "http://www.selnevel.com/ns/active/DCM");
                return (serializer.Deserialize(reader) as exportDataAResponse).jobNumber;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.ServiceModel.Channels.Message DCMPort.getExportData(getExportDataRequest request) {
            return base.Channel.getExportData(request);
        }
        
        public getExportDataResponse getExportData(ushort jobNumber) 
        {
            getExportDataRequest inValue = new getExportDataRequest();
            inValue.jobNumber = jobNumber;
            System.ServiceModel.Channels.Message message = ((DCMPort)(this)).getExportData(inValue);
            DcmResponceMessageAnalyzer.ValidateSoapFault(message);
            using (System.Xml.XmlDictionaryReader reader = message.GetReaderAtBodyContents())
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(getExportDataResponse), "http://www.selnevel.com/ns/active/DCM");
                getExportDataResponse ret = serializer.Deserialize(reader) as getExportDataResponse;
                ret.DCMFileData = (byte[])message.Properties["swa_encoder_soap_attachment"];
                return ret;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.ServiceModel.Channels.Message DCMPort.importDataA(importDataARequest request) {
            return base.Channel.importDataA(request);
        }
        
        public ushort importDataA(importDataA importDataA1)
        {
            importDataARequest inValue = new importDataARequest();
            inValue.importDataA = importDataA1;
            System.ServiceModel.Channels.Message message = ((DCMPort)(this)).importDataA(inValue);
            DcmResponceMessageAnalyzer.ValidateSoapFault(message);
            using (System.Xml.XmlDictionaryReader reader = message.GetReaderAtBodyContents())
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(importDataAResponse), "http://www.selnevel.com/ns/active/DCM");
                return (serializer.Deserialize(reader) as importDataAResponse).jobNumber;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.ServiceModel.Channels.Message getState(getStateRequest request) {
            return base.Channel.getState(request);
        }
        
        public status getState(ushort jobNumber) 
        {
            getStateRequest inValue = new getStateRequest();
            inValue.jobNumber = jobNumber;
            System.ServiceModel.Channels.Message message = ((DCMPort)(this)).getState(inValue);
            DcmResponceMessageAnalyzer.ValidateSoapFault(message);
            using (System.Xml.XmlDictionaryReader reader = message.GetReaderAtBodyContents())
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(getStateResponse), "http://www.selnevel.com/ns/active/DCM");
                return (serializer.Deserialize(reader) as getStateResponse).status;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.ServiceModel.Channels.Message getDCMVersion(getDCMVersionRequest request) {
            return base.Channel.getDCMVersion(request);
        }
        
        public string getDCMVersion() 
        {
            getDCMVersionRequest inValue = new getDCMVersionRequest();
            System.ServiceModel.Channels.Message message = ((DCMPort)(this)).getDCMVersion(inValue);
            DcmResponceMessageAnalyzer.ValidateSoapFault(message);
            using (System.Xml.XmlDictionaryReader reader = message.GetReaderAtBodyContents())
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(getDCMVersionResponse), "http://www.selnevel.com/ns/active/DCM");
                return (serializer.Deserialize(reader) as getDCMVersionResponse).DCMVersion;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.ServiceModel.Channels.Message DCMPort.getSupportDCMCommandIDList(getSupportDCMCommandIDListRequest request) {
            return base.Channel.getSupportDCMCommandIDList(request);
        }
        
        public string[] getSupportDCMCommandIDList()
        {
            getSupportDCMCommandIDListRequest inValue = new getSupportDCMCommandIDListRequest();
            System.ServiceModel.Channels.Message message = ((DCMPort)(this)).getSupportDCMCommandIDList(inValue);
            DcmResponceMessageAnalyzer.ValidateSoapFault(message);
            using (System.Xml.XmlDictionaryReader reader = message.GetReaderAtBodyContents())
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(getSupportDCMCommandIDListResponse), "http://www.selnevel.com/ns/active/DCM");
                return (serializer.Deserialize(reader) as getSupportDCMCommandIDListResponse).DCMCommandIDList;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.ServiceModel.Channels.Message executeDynamicUpdate(executeDynamicUpdateRequest request) {
            return base.Channel.executeDynamicUpdate(request);
        }
        
        public void executeDynamicUpdate() 
        {
            executeDynamicUpdateRequest inValue = new executeDynamicUpdateRequest();
            System.ServiceModel.Channels.Message message = ((DCMPort)(this)).executeDynamicUpdate(inValue);
            DcmResponceMessageAnalyzer.ValidateSoapFault(message);
        }

    }
}
