/*
 * Macro type for PCL5c files, identified by the ".p5c" extension.
 */
namespace Selnevel.BRIDEMEX.FontManager.Macro
{
    public class Pcl5cMacro : MacroBase
    {
        public override string MacroTypeName { get { return "PCL5c"; } }

        public override string Extension { get { return ".p5c"; } }
    }
}
