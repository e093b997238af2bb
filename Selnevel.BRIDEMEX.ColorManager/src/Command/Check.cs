using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.BRIDEMEX.ColorManager.Cpca;
using NLog;
using System.Linq;
using System.Net;

namespace Selnevel.BRIDEMEX.ColorManager.Command
{
  class Check: ColorCommandBase
  {
    public static string Help = ColorCommandBase.Help;
 

    public override string Title
    {
      get
      {
        return string.Format(string.Format(X("check.title"), Host));
      }
    }

    public Check(IPAddress target, string host, string user, string password)
        : base(target, host, user, password)
    {
    }


    /// <summary>
    /// Reaching this point means the device answered, so success is reported before listing the
    /// usages it supports.
    /// </summary>
    public override bool ExecuteCommand()
    {
      Output(X("check.success"));
      // Supported usages are joined with ", ", for example "A, B"; an empty set prints an empty
      // list.
      Output(string.Format(X("check.support-usages"), string.Join(", ", 
          this.CpcaInfo.SupportedUse.Select(u => u.ToString()))));

      return true;
    }
  }
}
