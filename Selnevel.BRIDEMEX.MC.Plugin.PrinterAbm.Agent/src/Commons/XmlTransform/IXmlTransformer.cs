/*
 * Contract for converting byte data in a given charset into the format named by GetTargetType.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.Commons.XmlTransform
{
    /// <summary>
    ///     Xml Transformer interface
    /// </summary>
    public interface IXmlTransformer
    {
        string GetTargetType();

        byte[] TransFormToTargetType(byte[] data, string charset);
    }
}
