// Imported (using) by the DFU manager's FirmwareUpdateReportTask; none of its types is used by the built files.
namespace Selnevel.BRIDEMEX.MC.Tasks.DataSource { }
