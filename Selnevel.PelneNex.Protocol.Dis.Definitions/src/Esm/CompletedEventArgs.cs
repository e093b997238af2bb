namespace Selnevel.PelneNex.Protocol.Dis.Definitions.Esm
{
  // Event arguments of the ESM web service client's asynchronous calls (wsdl.exe shape); the results array holds the call's return values.
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  public partial class GetChallengeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
  {
    private object[] results;

    internal GetChallengeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
      this.results = results;
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  public partial class GetMEAPApplicationInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
  {
    private object[] results;

    internal GetMEAPApplicationInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
      this.results = results;
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  public partial class InstallApplication2CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
  {
    private object[] results;

    internal InstallApplication2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
      this.results = results;
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  public partial class InstallApplicationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
  {
    private object[] results;

    internal InstallApplicationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
      this.results = results;
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  public partial class InstallApplicationPackageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
  {
    private object[] results;

    internal InstallApplicationPackageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
      this.results = results;
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  public partial class InstallNativeOptionLicenseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
  {
    private object[] results;

    internal InstallNativeOptionLicenseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
      this.results = results;
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  public partial class InstallNativeOptionPackageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
  {
    private object[] results;

    internal InstallNativeOptionPackageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
      this.results = results;
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  public partial class InstallPackageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
  {
    private object[] results;

    internal InstallPackageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
      this.results = results;
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  public partial class SetRawPasswordCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
  {
    private object[] results;

    internal SetRawPasswordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
      this.results = results;
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  public partial class StartApp2CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
  {
    private object[] results;

    internal StartApp2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
      this.results = results;
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  public partial class StartAppCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
  {
    private object[] results;

    internal StartAppCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
      this.results = results;
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  public partial class StopAppCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
  {
    private object[] results;

    internal StopAppCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
      this.results = results;
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  public partial class UninstallApplicationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
  {
    private object[] results;

    internal UninstallApplicationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
      this.results = results;
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  public partial class VerifyPasswordCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
  {
    private object[] results;

    internal VerifyPasswordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
      this.results = results;
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  public partial class VerifyRawPasswordCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
  {
    private object[] results;

    internal VerifyRawPasswordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
      this.results = results;
    }
  }
}
