using Common.Model;

namespace Common.Service.ServiceModel.Documents
{
    public class GetDocumentMainDocumentOfResponse
    {
        public GetDocumentMainDocumentOfResponse(DocumentsModel mainDocument)
        {
            MainDocument = mainDocument;
        }

        /// <summary>The document one of whose lines refers to the asked document (null when none does).</summary>
        public DocumentsModel MainDocument { get; set; }
    }
}
