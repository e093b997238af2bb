/*
 * Names three export formats as enum values: CSV, TSV and XLSX.
 */
namespace Selnevel.BRIDEMEX.MC.Manager.TableUtils
{
    public enum ExportAs { CSV, TSV, XLSX };
}
