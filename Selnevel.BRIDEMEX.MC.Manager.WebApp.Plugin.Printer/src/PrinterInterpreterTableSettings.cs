/*
 * Declares the four columns of the printer interpreter table, taken from InterpreterDto: language
 * family, description, language level and version.
 */
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
    using System;

    /// <summary>
    /// Define table printer interpreter setting
    /// </summary>
    public class PrinterInterpreterTableSettings : TableSettings<InterpreterDto>
    {
        public PrinterInterpreterTableSettings(string language) : base(language, "printer")
        {
            // Language family is the only column whose second flag is false rather than true, and
            // the only one given an explicit Id, langFamily.
            this.Table(
                this.Column(interpreterDTO => interpreterDTO.LangFamily, this.X("printer.interpreter.langFamily"), false, false, Id: "langFamily"),
                this.Column(interpreterDTO => interpreterDTO.Description, this.X("printer.interpreter.description"), false, true),
                this.Column(interpreterDTO => interpreterDTO.LangLevel, this.X("printer.interpreter.langLevel"), false, true),
                this.Column(interpreterDTO => interpreterDTO.Version, this.X("printer.interpreter.version"), false, true)
                );
        }
    }
}
