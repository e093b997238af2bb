// Imported (using) by 047's FirmwareUpdateReportTask; none of its types is used by the built files.
namespace Selnevel.BRIDEMEX.MC.Tasks.DataSource { }
