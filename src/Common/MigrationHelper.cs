/*
 * Supplies a fixed, bracket-quoted column list to splice into SQL SELECT statements.
 */
using Serilog;
using System;
using System.Data.Common;

namespace GALREVAN.MigrationBase.Common
{
    public static class MigrationHelper
    {
        public static string BuildSelectAllColumns()
        {
            // Columns are CRLF-separated with leading commas, and the list ends with a newline.
            return "[Id]\r\n,[ApplicationId]\r\n,[ACL]\r\n,[MetadataContent]\r\n";
        }
    }
}
