using System;

namespace Selnevel.BRIDEMEX.ColorManager.Command
{
    /// <summary>
    /// Prints fixed help text; it needs no printer, so the ability check always passes.
    /// </summary>
    class Help : ColorCommandBase
    {
        private readonly string m_help;

        public Help(string help) : base(null, null, null, null)
        {
            m_help = help;
        }
        public override string Title => "";
        public override bool CheckAbility() { return true; }
        public override bool ExecuteCommand()
        {
            Console.Write(m_help);
            return true;
        }
    }
}
