namespace Selnevel.PelneNex.Protocol.Dis.Definitions.Esm {
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.selnevel.com/dynamicServiceLoading/MEAPApplicationInfo")]
    public enum MEAPApplicationCategoryType {
        
        /// <remarks/>
        Normal,
        
        /// <remarks/>
        System,
        
        /// <remarks/>
        SystemUpgrade,
        
        /// <remarks/>
        LoginService,
        
        /// <remarks/>
        CpLogin,
        
        /// <remarks/>
        Installer,
        
        /// <remarks/>
        Unknown,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
    public delegate void InstallNativeOptionPackageCompletedEventHandler(object sender, InstallNativeOptionPackageCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
    public delegate void InstallPackageCompletedEventHandler(object sender, InstallPackageCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
    public delegate void SetRawPasswordCompletedEventHandler(object sender, SetRawPasswordCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
    public delegate void StartApp2CompletedEventHandler(object sender, StartApp2CompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
    public delegate void StartAppCompletedEventHandler(object sender, StartAppCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
    public delegate void StopAppCompletedEventHandler(object sender, StopAppCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
    public delegate void UninstallApplicationCompletedEventHandler(object sender, UninstallApplicationCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
    public delegate void UpdateLicenseCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
    public delegate void VerifyPasswordCompletedEventHandler(object sender, VerifyPasswordCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
    public delegate void VerifyRawPasswordCompletedEventHandler(object sender, VerifyRawPasswordCompletedEventArgs e);
}
