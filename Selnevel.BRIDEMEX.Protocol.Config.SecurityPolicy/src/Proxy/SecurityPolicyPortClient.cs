/*
 * A client for a SOAP security-policy service, built on the WCF ClientBase over the
 * SecurityPolicyPort contract. Each operation has two members. One is a hidden explicit interface
 * member that sends a request object over the channel and returns the raw reply Message. The other
 * is a public wrapper that builds the request, calls the hidden member, passes the reply to
 * SecurityPolicyResponceMessageAnalyzer.ValidateSoapFault, then deserializes the body with
 * XmlSerializer and returns a single field. Every operation follows this same order: send, check
 * for a fault, read the body once.
 */
namespace Selnevel.BRIDEMEX.Protocol.Config.SecurityPolicy.Proxy {
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class SecurityPolicyPortClient : System.ServiceModel.ClientBase<SecurityPolicyPort>, SecurityPolicyPort {
        
        /// <summary>
        /// With no arguments, ClientBase takes the endpoint for this contract from the application
        /// configuration, so a matching client endpoint must be configured.
        /// </summary>
        public SecurityPolicyPortClient() {
        }
        
        public SecurityPolicyPortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <summary>
        /// The configured endpoint supplies the binding and behaviors, while the given address
        /// replaces the configured one.
        /// </summary>
        public SecurityPolicyPortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SecurityPolicyPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Binding and address come entirely from code, so no configuration entry is needed.
        /// </summary>
        public SecurityPolicyPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Returning the untyped Message lets the public wrapper check for a fault before anything
        /// tries to deserialize the reply.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.ServiceModel.Channels.Message SecurityPolicyPort.authSecAdmin(authSecAdminRequest request) {
            return base.Channel.authSecAdmin(request);
        }
        
        /// <summary>
        /// The password is sent as the only field of the request, and the service's result is
        /// returned to the caller.
        /// </summary>
        public AUTH_SEC_ADMIN_RESULT authSecAdmin(string password) {
            authSecAdminRequest inValue = new authSecAdminRequest(password);
			// The cast is required because the explicit implementation can only be reached through
			// the interface type.
			System.ServiceModel.Channels.Message returnMessage = ((SecurityPolicyPort)(this)).authSecAdmin(inValue);
            // This check comes before GetReaderAtBodyContents because a WCF Message body can be
            // read only once.
            SecurityPolicyResponceMessageAnalyzer.ValidateSoapFault(returnMessage);
			// The using block disposes the body reader, and the result field is read out before it
			// closes.
			using (System.Xml.XmlReader xmlReader = returnMessage.GetReaderAtBodyContents()) {
			// The namespace given here must match the namespace of the response element, or
			// XmlSerializer will not recognise the root element.
			System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(authSecAdminResponse), "http://www.selnevel.com/ns/active/SecurityPolicy"); 
			authSecAdminResponse retVal = serializer.Deserialize(xmlReader) as authSecAdminResponse; 
			return retVal.AUTH_SEC_ADMIN_RESULT; 
			}
		}

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.ServiceModel.Channels.Message SecurityPolicyPort.changeSecAdminPassword(changeSecAdminPasswordRequest request) {
            return base.Channel.changeSecAdminPassword(request);
        }
        
        /// <summary>
        /// Both the old and the new password travel in one request, so a single round trip performs
        /// the change.
        /// </summary>
        public CHANGE_SEC_ADMIN_PASSWORD_RESULT changeSecAdminPassword(string oldPassword, string newPassword) {
            changeSecAdminPasswordRequest inValue = new changeSecAdminPasswordRequest(oldPassword, newPassword);
			System.ServiceModel.Channels.Message returnMessage = ((SecurityPolicyPort)(this)).changeSecAdminPassword(inValue);
            SecurityPolicyResponceMessageAnalyzer.ValidateSoapFault(returnMessage);
			using (System.Xml.XmlReader xmlReader = returnMessage.GetReaderAtBodyContents()) {
			System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(changeSecAdminPasswordResponse), "http://www.selnevel.com/ns/active/SecurityPolicy"); 
			changeSecAdminPasswordResponse retVal = serializer.Deserialize(xmlReader) as changeSecAdminPasswordResponse; 
			return retVal.CHANGE_SEC_ADMIN_PASSWORD_RESULT; 
			}
		}

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.ServiceModel.Channels.Message SecurityPolicyPort.getPolicyVersion(getPolicyVersionRequest request) {
            return base.Channel.getPolicyVersion(request);
        }
        
        /// <summary>
        /// The request carries no data, and the version comes back as the string the service sent.
        /// </summary>
        public string getPolicyVersion() {
            getPolicyVersionRequest inValue = new getPolicyVersionRequest();
			System.ServiceModel.Channels.Message returnMessage = ((SecurityPolicyPort)(this)).getPolicyVersion(inValue);
            SecurityPolicyResponceMessageAnalyzer.ValidateSoapFault(returnMessage);
			using (System.Xml.XmlReader xmlReader = returnMessage.GetReaderAtBodyContents()) {
			System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(getPolicyVersionResponse), "http://www.selnevel.com/ns/active/SecurityPolicy"); 
			getPolicyVersionResponse retVal = serializer.Deserialize(xmlReader) as getPolicyVersionResponse; 
			return retVal.POLICY_VERSION; 
			}
		}

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.ServiceModel.Channels.Message SecurityPolicyPort.getSupportPolicyVersion(getSupportPolicyVersionRequest request) {
            return base.Channel.getSupportPolicyVersion(request);
        }
        
        /// <summary>
        /// Unlike getPolicyVersion, this deserializes a response whose POLICY_VERSION field is an
        /// array, one entry per supported version.
        /// </summary>
        public string[] getSupportPolicyVersion() {
            getSupportPolicyVersionRequest inValue = new getSupportPolicyVersionRequest();
			System.ServiceModel.Channels.Message returnMessage = ((SecurityPolicyPort)(this)).getSupportPolicyVersion(inValue);
            SecurityPolicyResponceMessageAnalyzer.ValidateSoapFault(returnMessage);
			using (System.Xml.XmlReader xmlReader = returnMessage.GetReaderAtBodyContents()) {
			System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(getSupportPolicyVersionResponse), "http://www.selnevel.com/ns/active/SecurityPolicy"); 
			getSupportPolicyVersionResponse retVal = serializer.Deserialize(xmlReader) as getSupportPolicyVersionResponse; 
			return retVal.POLICY_VERSION; 
			}
		}

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.ServiceModel.Channels.Message SecurityPolicyPort.getPolicyChangedCount(getPolicyChangedCountRequest request) {
            return base.Channel.getPolicyChangedCount(request);
        }
        
        /// <summary>
        /// The count is returned as the raw string from the response and is not parsed into a
        /// number.
        /// </summary>
        public string getPolicyChangedCount() {
            getPolicyChangedCountRequest inValue = new getPolicyChangedCountRequest();
			System.ServiceModel.Channels.Message returnMessage = ((SecurityPolicyPort)(this)).getPolicyChangedCount(inValue);
            SecurityPolicyResponceMessageAnalyzer.ValidateSoapFault(returnMessage);
			using (System.Xml.XmlReader xmlReader = returnMessage.GetReaderAtBodyContents()) {
			System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(getPolicyChangedCountResponse), "http://www.selnevel.com/ns/active/SecurityPolicy"); 
			getPolicyChangedCountResponse retVal = serializer.Deserialize(xmlReader) as getPolicyChangedCountResponse; 
			return retVal.POLICY_CHANGED_COUNT; 
			}
		}
    }
}
