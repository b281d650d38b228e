/*
 * Base import record shared by every import row type: the import date, ID, state, type, and an
 * error count with its message.
 */
using System;
using Common.Enum;

namespace Common.Model.Imports
{
    public class ImportModel
    {
        public DateTime DateImport { get; set; }

        public int ErrorCount { get; set; }

        public string ErrorMessage { get; set; }

        public long ID { get; set; }

        public ImportState ImportState { get; set; }

        public ImportType ImportType { get; set; }
    }
}
