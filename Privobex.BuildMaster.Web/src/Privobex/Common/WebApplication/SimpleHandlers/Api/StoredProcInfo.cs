/*
 * One row of the stored procedure catalogue; ApiMethodInfo reads the name, internal flag,
 * output-name list, description and remarks from it.
 */
using Privobex.Data;

namespace Privobex.Common.WebApplication.SimpleHandlers.Api
{
    internal sealed class StoredProcInfo
    {
        public string StoredProc_Name { get; set; }
        public YNIndicator Internal_Indicator { get; set; }
        public string ReturnType_Name { get; set; }
        public string DataTableNames_Csv { get; set; }
        public string OutputPropertyNames_Csv { get; set; }
        public string Description_Text { get; set; }
        public string Remarks_Text { get; set; }
    }
}
