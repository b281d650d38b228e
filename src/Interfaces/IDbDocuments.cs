/*
 * Declares document storage and processing. It covers adding or updating single documents or
 * arrays, validation that returns a ResponseModel, and confirming and sending sales. It also
 * covers deleting or reverting documents by id, where reverting names the user, and queries on
 * document lines. GetDocument takes a withLines flag. Ticket lines are looked up by date, cash
 * code and ticket number, with a credit-note flag.
 */
using Common.Model;
using Common.Model.Filter;
using System;

namespace DbManager.Interfaces
{
    public interface IDbDocuments : IDbInterface
    {
        void SendSell(DocumentsModel documentsModel, bool sendFromClient);
        DocumentsModel ConfirmedDocument(DocumentsModel documentsModel, bool sendSellFlag);
        DocumentsModel AddOrUpdateDocument(DocumentsModel documentsModel, bool fromCash);
        ResponseModel ValidationDocument(DocumentsModel documentsModel);
        bool DeleteDocuments(long[] documentIds);
        bool RevertDocuments(long[] documentIds, string user);
        bool DeleteDocument(long documentId);
        DocumentsModel[] GetDocuments(DocumentsFilter filter);
        DocumentsModel GetDocument(long documentId, bool withLines);
        int GetCount(DocumentsFilter filter);
        bool AddOrUpdateDocuments(DocumentsModel[] documentsModel);
        int GetLinesCount(DocumentLinesFilter filter);
        DocumentLinesModel[] GetDocumentLines(DocumentLinesFilter filter);
        DocumentLinesModel[] LoadDocLine(long docId, long suppId, string docNo, DateTime? date);
        DocumentLinesModel[] GetCustDocLineFromTicket(DateTime dateTime, int cashCode, string ticketNo, string user, bool notaCredito);
        void UpdateRates();
    }
}
