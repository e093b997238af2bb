/*
 * Macro type for PCL5e files, identified by the ".p5e" extension.
 */
namespace Selnevel.BRIDEMEX.FontManager.Macro
{
    public class Pcl5eMacro : MacroBase
    {
        public override string MacroTypeName { get { return "PCL5e"; } }

        public override string Extension { get { return ".p5e"; } }
    }
}
