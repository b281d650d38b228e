using System;
using Common.Enum;

namespace Common.Model
{
    /// <summary>
    /// The outcome of one import row: which import and document it belongs to, its state and the
    /// error it ended with, if any.
    /// </summary>
    public class ExportResultModel
    {
        public long ID { get; set; }

        public ImportType ImportType { get; set; }

        public string DocumentNumber { get; set; }

        public ImportState ImportState { get; set; }

        public string BarrierCode { get; set; }

        public DateTime? DateRegistration { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>Copies an import buffer row of the database into the model.</summary>
        public static explicit operator ExportResultModel(DbManager.DbOperatons.ImportsBuffer importsBuffer)
        {
            if (importsBuffer == null)
                return null;
            return new ExportResultModel
            {
                ID = importsBuffer.ID,
                ImportType = (ImportType)importsBuffer.ImportType,
                DocumentNumber = importsBuffer.DocumentNumber,
                ImportState = (ImportState)importsBuffer.ImportState,
                BarrierCode = importsBuffer.BarrierCode,
                DateRegistration = importsBuffer.DateRegistration,
                ErrorMessage = importsBuffer.ErrorMessage
            };
        }
    }
}
