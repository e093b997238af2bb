using Selnevel.BRIDEMEX.ColorManager.Color.IccProfile;
using static Selnevel.BRIDEMEX.ColorManager.Program;

namespace Selnevel.BRIDEMEX.ColorManager.Command
{
    /// <summary>
    /// Shows details of local profile files; a file that fails to import is reported and skipped.
    /// </summary>
    class Info : ColorCommandBase
    {
        public override string Title => X("info.title");
        public Info() : base(null, null, null, null) { }
        public override bool CheckAbility() { return true; }
        public override bool ExecuteCommand()
        {
            foreach(var arg in Arguments)
            {
                var icc = new IccProfile();
                if(!icc.Import(arg))
                {
                    ErrorOut($"{string.Format(X("info.invalid-file"), arg)}");
                    continue;
                }

                Out($"{string.Format(X("info.icc"), arg)}");
                Out($"{icc.ToString()}\n");
            }
            return true;
        }
        public static string Help = X("info.help");
    }
}
