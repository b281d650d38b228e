/*
 * Builds pipe-delimited text records, one record per method, and appends each as one line to a
 * shared StringBuilder; it also computes summaries of confirmed documents. Each builder writes a
 * three-digit record code and "V", then fixed-width fields. Amounts are scaled by 100 and rounded,
 * dates are split into two-digit parts, and text is padded to set widths. The builders do not call
 * one another, so the caller decides which records go into sb and in what order. The two summary
 * methods each run one aggregate query over confirmed documents that match a filter.
 */
using System;
using System.Linq;
using System.Text;

using Common.Enum;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using Common.Service.ServiceModel.Documents;

using DbManager.DbOperatons;


using Common.Helper.Extention;
using System.Data.Entity;

namespace DbManager
{
    partial class DbManager
    {

        /// <summary>
        /// Writes the 004 item line for one document line, with the price and quantity fields
        /// forced negative. A line whose quantity has a fraction is written as one unit at its line
        /// total, and its real quantity goes in a separate field.
        /// </summary>
        private void buildDitronReso_004(DatabaseEntities db, StringBuilder sb, DocumentLinesModel l)
        {
            // A quantity of 1.5 leaves a remainder of 0.5, so the flag is true; 2 leaves 0, so it
            // is false.
            bool hasQtyDecimals = (decimal)l.Quantity % 1 != 0;
            string strItem = string.Empty;
            strItem += "|004|";
            strItem += "V|";
            strItem += l.ItemCode.PadLeft(16, ' ') + "|";
            strItem += l.Description.PadRight(20, ' ') + "|";
            // Price field in hundredths: with a _price of 3.5 and a whole quantity, 350 becomes
            // "-350", padded to ten, then ".00" is added. A fractional quantity uses TotalLineVat
            // here instead of _price.
            strItem += ((-1) * Math.Abs(Math.Round((hasQtyDecimals ? l.TotalLineVat : l._price) * 100))).ToString().PadLeft(10, ' ') + ".00|";
            // A whole quantity of 3 gives "-3". A fractional quantity writes 1 here because the
            // real amount goes in the field after next.
            strItem += ((-1) * Math.Abs(Math.Round((hasQtyDecimals ? 1 : l.Quantity)))).ToString().PadLeft(9, ' ') + "|";
            // A VatValue of 0.22 is written as "22.00".
            strItem += Math.Round((l.VatValue) * 100).ToString().PadLeft(2, ' ') + ".00|";
            // A quantity of 1.5 gives "-1.500". The comma replace keeps a dot when the current
            // culture formats decimals with a comma. A whole quantity puts 0 here.
            strItem += ((-1) * Math.Abs(Math.Round((hasQtyDecimals ? l.Quantity : 0), 3))).ToString("0.000").Replace(",", ".").PadLeft(11, ' ') + "|";
            strItem += "0|";
            // A department id of 7 becomes "0007".
            strItem += l.ItemDepartmentId.ToString().PadLeft(4, '0') + "|";
            strItem += "S|";
            strItem += "N|";

            sb.AppendLine(strItem);
        }

        /// <summary>
        /// Writes the 014 line with the line's FidelityCard right-aligned in sixteen characters.
        /// </summary>
        private void buildDitronCliente_014(DatabaseEntities db, StringBuilder sb, DocumentLinesModel l)
        {
            string strFidelity = string.Empty;
            strFidelity += "|014|";
            strFidelity += "V|";
            strFidelity += l.FidelityCard.PadLeft(16, ' ') + "|";
            strFidelity += "001|";
            sb.AppendLine(strFidelity);
        }

        /// <summary>
        /// Writes one 024 line for each distinct VAT rate in the given lines, carrying the summed
        /// TotalLineVat of all lines at that rate.
        /// </summary>
        private void buildDitronAliquotaIva_024(DatabaseEntities db, StringBuilder sb, DocumentLinesModel[] tickets)
        {
            // Groups by rate and line type, so each type gets its own subtotal. The loop below
            // adds every type's subtotal back into one total per rate.
            var collection = tickets.GroupBy(g => new { g.VatValue, g.DocLineType }).Select(ss => new
            {
                ss.Key.VatValue,
                ss.Key.DocLineType,
                Total = ss.Sum(sss => sss.TotalLineVat)

            }).ToArray();
            var VatValues = collection.Select(s => s.VatValue).Distinct().ToArray();

            for (int i = 0; i < VatValues.Length; i++)
            {
                var vat = VatValues[i];
                double total = 0;
                foreach (var colVat in collection.Where(w => w.VatValue == vat))
                {
                    switch (colVat.DocLineType)
                    {
                        case DocumentLineType.Line:
                            total += colVat.Total;
                            break;

                        case DocumentLineType.Discount:
                            total += colVat.Total;
                            break;

                        case DocumentLineType.CCNumber:
                            total += colVat.Total;
                            break;

                        case DocumentLineType.Promo:
                            total += colVat.Total;
                            break;

                        case DocumentLineType.DiscountPerc:
                        case DocumentLineType.Rounding:
                            total += colVat.Total;
                            break;

                        default:
                            total += colVat.Total;
                            break;
                    }
                }

                // A rate whose lines sum to zero or less writes no line.
                if (total > 0)
                {
                    string strItem = string.Empty;
                    strItem += "|024|";
                    strItem += "V|";

                    // A rate of 0.04 becomes "4.00" and is zero-padded to "04.00"; 0.22 gives
                    // "22.00".
                    strItem += Math.Round(vat * 100, 2).ToString("0.00").Replace(",", ".").PadLeft(5, '0') + "|";
                    // A total of 12.34 becomes "1234.00", with no padding.
                    strItem += Math.Round(total * 100).ToString() + ".00|";
                    // A rate of 0.04 gives "04".
                    strItem += Math.Round(vat * 100).ToString().PadLeft(2, '0') + "|";
                    sb.AppendLine(strItem);
                }

            }
        }

        /// <summary>
        /// Writes the 034 line from the header's UpdateDate and its TotalLineVat in hundredths,
        /// unpadded.
        /// </summary>
        private void buildDitronSubtotale_034(DatabaseEntities db, StringBuilder sb, DocumentLinesModel header)
        {

            string strItem = string.Empty;
            strItem += "|034|";
            strItem += "V|";
            strItem += header.UpdateDate.Day.ToString().PadLeft(2, '0') + "|";
            strItem += header.UpdateDate.Month.ToString().PadLeft(2, '0') + "|";
            strItem += header.UpdateDate.Year.ToString().Right(2) + "|";
            strItem += header.UpdateDate.Hour.ToString().PadLeft(2, '0') + "|";
            strItem += header.UpdateDate.Minute.ToString().PadLeft(2, '0') + "|";
            strItem += header.UpdateDate.Second.ToString().PadLeft(2, '0') + "|";
            strItem += Math.Round(header.TotalLineVat * 100).ToString() + ".00|";
            sb.AppendLine(strItem);

        }

        /// <summary>
        /// Writes the 100 header line; the ticket number is split on dashes and its parts fill
        /// separate fields.
        /// </summary>
        private void buildDitronHeaderScontrino_100(DatabaseEntities db, StringBuilder sb, DocumentLinesModel header, int cashNo)
        {
            // "12-34-56" gives three parts. "78" gives one part, so the first and last parts are
            // both "78" and there is no middle part.
            string[] ticket = header.TicketNo.Split('-');
            string strItem = string.Empty;
            strItem += "|100|";
            strItem += "V|";
            // Voided tickets use code 031; all others use 001.
            if (!header.IsVoid) strItem += "001|";
            else strItem += "031|";
            // UpdateBy fills both this field and the next.
            strItem += header.UpdateBy.PadLeft(16, ' ') + "|";
            strItem += header.UpdateBy.PadLeft(16, ' ') + "|";
            strItem += cashNo.ToString().PadLeft(16, ' ') + "|";
            // PadLeft never truncates, so a part longer than the width makes the line wider.
            strItem += ticket.FirstOrDefault().PadLeft(16, ' ') + "|";
            strItem += header.CreationDate.Day.ToString().PadLeft(2, '0') + "|";
            strItem += header.CreationDate.Month.ToString().PadLeft(2, '0') + "|";
            strItem += header.CreationDate.Year.ToString().Right(2) + "|";
            strItem += header.CreationDate.Hour.ToString().PadLeft(2, '0') + "|";
            strItem += header.CreationDate.Minute.ToString().PadLeft(2, '0') + "|";
            strItem += header.CreationDate.Second.ToString().PadLeft(2, '0') + "|";
            strItem += "2|";//tipo sconto 0=sconto a valore --> non effettua sconto su sottoconto 0, 1=ignora sconto su pagamento --> effettua sconto su tutti i articoli, 2=sconto percentuale --> effettua sconto a subtotale
            strItem += "00000|";//totale sconto
            strItem += "00000|";//percentuale sconto
            strItem += "00000|";//numero totale articoli
            strItem += "00000|";//numero totale righe
            // For "12-34-56", "56" becomes "00056".
            strItem += ticket.LastOrDefault().PadLeft(5, '0') + "|";
            // For "12-34-56", "34" becomes "0000000034". With no dash, the null falls back to an
            // empty string and gives ten zeros.
            strItem += (ticket.ElementAtOrDefault(1) ?? string.Empty).ToString().PadLeft(10, '0') + "|";
            strItem += "0".ToString().PadLeft(10, '0') + "|";
            // The creation date and time are written a second time in this later block.
            strItem += header.CreationDate.Day.ToString().PadLeft(2, '0') + "|";
            strItem += header.CreationDate.Month.ToString().PadLeft(2, '0') + "|";
            strItem += header.CreationDate.Year.ToString().Right(2) + "|";
            strItem += header.CreationDate.Hour.ToString().PadLeft(2, '0') + "|";
            strItem += header.CreationDate.Minute.ToString().PadLeft(2, '0') + "|";
            strItem += header.CreationDate.Second.ToString().PadLeft(2, '0') + "|";
            // The same middle part is written again, four digits wide: "0034" in the example.
            strItem += (ticket.ElementAtOrDefault(1) ?? string.Empty).ToString().PadLeft(4, '0') + "|";
            sb.AppendLine(strItem);
        }

        /// <summary>
        /// Writes the 200 trailer line with ticket totals in hundredths, each right-aligned ten
        /// wide.
        /// </summary>
        private void buildDitronTrailer_200(DatabaseEntities db, StringBuilder sb, DocumentLinesModel l)
        {
            string strItem = string.Empty;
            strItem += "|200|";
            strItem += "V|";
            strItem += l.UpdateDate.Day.ToString().PadLeft(2, '0') + "|";
            strItem += l.UpdateDate.Month.ToString().PadLeft(2, '0') + "|";
            strItem += l.UpdateDate.Year.ToString().Right(2) + "|";
            strItem += l.UpdateDate.Hour.ToString().PadLeft(2, '0') + "|";
            strItem += l.UpdateDate.Minute.ToString().PadLeft(2, '0') + "|";
            strItem += l.UpdateDate.Second.ToString().PadLeft(2, '0') + "|";
            strItem += Math.Round(l.TotalLineVat * 100).ToString().PadLeft(10, ' ') + ".00|";
            // The VAT portion is the difference of the two totals: 12.20 and 10.00 give 220.
            strItem += Math.Round(((l.TotalLineVat - l.TotalLineNoVat) * 100)).ToString().PadLeft(10, ' ') + ".00|";
            // A null CashOut is written as 0.
            strItem += Math.Round((l.CashOut ?? 0) * 100).ToString().PadLeft(10, ' ') + ".00|";
            // This field ends in a space before the separator, not in ".00".
            strItem += l.TotalItemTicket.ToString().PadLeft(10, ' ') + " |";
            strItem += "0|";
            sb.AppendLine(strItem);
        }

        /// <summary>
        /// Writes the 210 line with the event code and the line's UpdateDate.
        /// </summary>
        private void buildDitronTimestamp_210(DatabaseEntities db, StringBuilder sb, DocumentLinesModel l, TimestampEvent te)
        {
            string strTimeStamp = string.Empty;
            strTimeStamp += "|210|";
            strTimeStamp += "V|";
            strTimeStamp += te.ToInt().ToString().PadLeft(2, ' ') + "|";
            // A blank field of 116 spaces.
            strTimeStamp += "".ToString().PadLeft(116, ' ') + "|";

            strTimeStamp += l.UpdateDate.Day.ToString().PadLeft(2, '0') + "|";
            strTimeStamp += l.UpdateDate.Month.ToString().PadLeft(2, '0') + "|";
            strTimeStamp += l.UpdateDate.Year.ToString().Right(2) + "|";
            strTimeStamp += l.UpdateDate.Hour.ToString().PadLeft(2, '0') + "|";
            strTimeStamp += l.UpdateDate.Minute.ToString().PadLeft(2, '0') + "|";
            strTimeStamp += l.UpdateDate.Second.ToString().PadLeft(2, '0') + "|";


            sb.AppendLine(strTimeStamp);
        }

        /// <summary>
        /// Writes the 216 line: code, description, line total in hundredths, four zero amounts and
        /// the VAT rate twice.
        /// </summary>
        private void buildDitronPluEx_216(DatabaseEntities db, StringBuilder sb, DocumentLinesModel l)
        {
            string strItemEx = string.Empty;
            strItemEx += "|216|";
            strItemEx += "V|";
            strItemEx += l.ItemCode.PadLeft(16, ' ') + "|";
            strItemEx += l.Description.PadRight(20, ' ') + "|";
            strItemEx += Math.Round((l.TotalLineVat) * 100).ToString().PadLeft(10, ' ') + ".00|";
            strItemEx += (0).ToString().PadLeft(10, ' ') + ".00|";
            strItemEx += (0).ToString().PadLeft(10, ' ') + ".00|";
            strItemEx += (0).ToString().PadLeft(10, ' ') + ".00|";
            strItemEx += (0).ToString().PadLeft(10, ' ') + ".00|";
            strItemEx += Math.Round(l.VatValue * 100).ToString().PadLeft(2, ' ') + "|";
            // The same rate as the previous field, with eight decimal zeros added: 0.22 gives
            // "22.00000000".
            strItemEx += Math.Round(l.VatValue * 100).ToString().PadLeft(2, ' ') + ".00000000|";
            sb.AppendLine(strItemEx);
        }

        /// <summary>
        /// Counts confirmed documents that match the filter and sums their Total and TotalNoVat in
        /// a single database query.
        /// </summary>
        private GetSummarySuppInvoiceResponse getSummarySuppInvoice(DatabaseEntities db, DocumentsFilter filter)
        {
            var filterDocuments = getDocumentsFilter(db, filter);

            // Grouping on a constant puts every matching row in one group, so the count and both
            // sums run in one query. AsNoTracking loads rows without change tracking; nothing here
            // saves them.
            var retQuery = db.Documents.AsNoTracking().Where(w => w.Confirmed)
                .Where(filterDocuments)
                .GroupBy(g => 1)
                .Select(s => new
                {
                    TotalRow = s.Count(),
                    Total = s.Sum(ss => ss.Total),
                    TotalNoVat = s.Sum(ss => ss.TotalNoVat)
                })
                .ToArray();
            var ret = new GetSummarySuppInvoiceResponse();

            // If no rows match, there is no group and the loop does not run, so the response keeps
            // the values it was created with.
            foreach (var obj in retQuery)
            {
                ret.TotalRow += obj.TotalRow;
                ret.Total += obj.Total;
                ret.TotalNoVat += obj.TotalNoVat;
            }

            return ret;
        }

        /// <summary>
        /// Runs the same aggregation as getSummarySuppInvoice and returns it as a packing-slip
        /// response.
        /// </summary>
        private GetSummarySuppPackingSlipResponse getSummarySuppPackingSlip(DatabaseEntities db, DocumentsFilter filter)
        {
            var filterDocuments = getDocumentsFilter(db, filter);
            var retQuery = db.Documents.AsNoTracking().Where(w => w.Confirmed)
                .Where(filterDocuments)
                .GroupBy(g => 1)
                .Select(s => new
                {
                    TotalRow = s.Count(),
                    Total = s.Sum(ss => ss.Total),
                    TotalNoVat = s.Sum(ss => ss.TotalNoVat)
                })
                .ToArray();
            var ret = new GetSummarySuppPackingSlipResponse();

            foreach (var obj in retQuery)
            {
                ret.TotalRow += obj.TotalRow;
                ret.Total += obj.Total;
                ret.TotalNoVat += obj.TotalNoVat;
            }

            return ret;
        }
    }
}
