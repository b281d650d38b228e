using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using DbManager;
using DbManager.DbOperatons;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using static Common.Helper.Extention.StringExtender;

namespace DbManager
{
    public partial class DbManager
    {
        /// <summary>
        /// Writes every TICKET line of the document as one receipt block into a single file. The
        /// file is then handed to sendFileErgon. Failures are logged and not rethrown, so the
        /// caller gets no signal that anything went wrong.
        /// </summary>
        private void sendSellToFileCustomDitron(DatabaseEntities db, string directory, DocumentsModel documentsConfirmed, bool sendFromClient)
        {
            string filename = "";
            Dictionary<long, string> deps = new Dictionary<long, string>();
            Dictionary<long, string> depsplu = new Dictionary<long, string>();
            // Key 0 stands for lines with no item (ItemId ?? 0), so they find "000" here and never
            // reach the department lookup or the ItemId.Value below.
            deps.Add(0, "");
            depsplu.Add(0, "000");

            try
            {
                CashBarrier[] ca = db.CashBarrier.ToArray();

                StringBuilder sb = new StringBuilder();

                // Receipts go into the file in ticket time order.
                DocumentLinesModel[] lineTickets = documentsConfirmed.DocLinesModel.Where(w => w.DocLineType == DocumentLineType.TICKET).OrderBy(o => o.TicketDateTime).ToArray();


                //carico i dati dell intera fattura in memoria, non ha una lista lunga
                IQueryable<DocumentLines> qdoclines = db.DocumentLines.AsNoTracking().Where(w => w.DocumentId == documentsConfirmed.ID && w.LineType != (int)DocumentLineType.TICKET && w.ItemId != null);

               
                // One entry per item: the first barcode that differs from the item code, plus the
                // first PLU and its balance group. Null ItemIds are filtered out in qdoclines, so
                // every key has a value.
                var dicbar = qdoclines.Select(s => new { ItemId = s.ItemId, Barcode = s.Items.Barcodes.Where(w => w.Barcode != w.Items.ItemCode).Select(b => b.Barcode).FirstOrDefault(), Plu = s.Items.PLUTable.Select(p => p.PLU).FirstOrDefault(), Balances = s.Items.PLUTable.Select(p => p.Balances.BalanceGroup).FirstOrDefault() }).Distinct().ToDictionary(k => k.ItemId, v => v);
                
                foreach (DocumentLinesModel line in lineTickets)
                {
                    // An unknown barrier id gives 0.
                    int cashDescr = ca.Where(w => w.ID == line.CashBarrierId).Select(s => s.CashCode).FirstOrDefault();
                    // This is a lazy query. It runs again when the VAT records are built from it
                    // after the loop.
                    IEnumerable<DocumentLinesModel> lin = documentsConfirmed.DocLinesModel.Where(w => w.DocLineType != DocumentLineType.TICKET && w.DocLineTicketId == line.ID);
                    buildDitronHeaderScontrino_100(db, sb, line, cashDescr);

                    double arrotondamento = 0;

                    foreach (DocumentLinesModel l in lin)
                    {
                        string depsId = "";
                        if (!depsplu.TryGetValue(l.ItemId ?? 0, out depsId))
                        {
                            // Keeps only the last 3 characters, padded with zeros. For example,
                            // 1234 becomes "234" and 7 becomes "007". The result is cached per
                            // item, so each item is queried only once.
                            depsId = db.Items.AsNoTracking().Where(w => w.ID == l.ItemId).Select(s => s.Departments.DepartmentId).FirstOrDefault().ToString().Right(3).PadLeft(3, '0');
                            depsplu.Add(l.ItemId.Value, depsId);
                        }

                        bool isreso = false;
                        if (l.DocLineType == DocumentLineType.RESO)
                        {
                            isreso = true;
                        }

                        // Rounding lines are added up and written once later as a tender.
                        // Discount-coupon lines produce no sale record at all.
                        if (l.DocLineType == DocumentLineType.CALCOLO_ARROTONDAMENTO)
                            arrotondamento += l.TotalLineVat;
                        else if (l.DocLineType != DocumentLineType.DISCOUNT_COUPON)
                        {                           
                            if (l.ItemId != null && dicbar.ContainsKey(l.ItemId))
                            {
                                var value = dicbar[l.ItemId];
                                if (!value.Barcode.IsNullOrEmpties())
                                {
                                    l.ItemCode = value.Barcode;
                                }
                                else if (value.Plu > 0)
                                {
                                    // A weighed-item code is "2", then the balance group, then the
                                    // PLU padded to 4 digits. Balance group 5 with PLU 42 gives
                                    // "250042". A barcode, when present, takes priority, and
                                    // without either the ItemCode is left unchanged.
                                    l.ItemCode = string.Format("2{0}{1}", value.Balances, value.Plu.ToString("0000"));
                                }
                            }
                            if (isreso)
                                buildDitronReso_004(db, sb, l);
                            else
                                buildDitronVenditaPlu_000(db, sb, l, depsId);
                        }
                    }

                    //sconto su totale
                    if (line.TotalDiscount > 0)
                    {
                        // The total discount goes out as a modifier record with code "20" and type
                        // "011".
                        buildDitronModificatore_002(db, sb, "20", "Sconto su Totale", "011", Math.Abs(line.TotalDiscount), 1);
                    }

                    if (arrotondamento != 0)
                    {
                        buildDitronTender_001(db, sb, line, Tenders.ARROTONDAMENTO, arrotondamento, 1);
                    }

                    // Lifted comparisons on null are false, so a null or zero payment writes
                    // nothing. PaymentFidelity and Credits both map to Fidelity_Credits and can
                    // produce two records.
                    if (line?.PaymentCash > 0)
                        buildDitronTender_001(db, sb, line, Tenders.Cash, line.PaymentCash.Value, 1);
                    if (line?.PaymentCoupon > 0)
                        buildDitronTender_001(db, sb, line, Tenders.Coupon, line.PaymentCoupon.Value, 1);
                    if (line?.PaymentFidelity > 0)
                        buildDitronTender_001(db, sb, line, Tenders.Fidelity_Credits, line.PaymentFidelity.Value, 1);
                    if (line?.PaymentPos > 0)
                        buildDitronTender_001(db, sb, line, Tenders.Pos, line.PaymentPos.Value, 1);
                    if (line?.PaymentTicket > 0)
                        buildDitronTender_001(db, sb, line, Tenders.Ticket, line.PaymentTicket.Value, 1);
                    if (line?.Credits > 0)
                        buildDitronTender_001(db, sb, line, Tenders.Fidelity_Credits, line.Credits.Value, 1);

                    buildDitronAliquotaIva_024(db, sb, lin.ToArray());


                    // The customer record is written only when the ticket has a fidelity card.
                    if (!line.FidelityCard.IsNullOrEmpties())
                        buildDitronCliente_014(db, sb, line);

                    buildDitronTrailer_200(db, sb, line);


                }


                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // The name is fixed, so each export overwrites the previous file in the directory.
                filename = "dcascii.000";

                filename = Path.Combine(directory, filename);
                File.WriteAllText(filename, sb.ToString());

                // This is reached only when the write succeeds. Any earlier exception skips
                // sending.
                sendFileErgon(documentsConfirmed, directory, sendFromClient);
            }
            catch (DirectoryNotFoundException e)
            {
                // The filename may still be empty if the failure happens before it is assigned.
                Logger.Error($"File:{filename}", 1000);
                Logger.Error(e, 1000);
            }
            catch (Exception e)
            {
                Logger.Error(e, 1000);
            }
        }

        private void buildDitronVenditaPlu_000(DatabaseEntities db, StringBuilder sb, DocumentLinesModel l, string department)
        {
            // A fractional quantity marks a weighed item. The price field then carries the line
            // total, the quantity is 1 and the real quantity goes in the unit field. For example,
            // 0.750 at 4.00 gives price "300.00", quantity "1" and unit "0.750". A whole quantity
            // of 3 at 2.50 gives "250.00", "3" and "0.000".
            bool reminderNotNone = (decimal)l.Quantity % 1 != 0;

            string csv = string.Empty;

            csv += "|000|"; //* RECORD_LABEL: always "000"
            csv += "V|"; //* ESC_FLAG: Normally ESC_FLAG = Blank. Can be set to ‘V’ for voiding or ‘A’ for Agent or “R” for processed and pending refund
            //this flag can be allowed to extend itself again after the voided transaction.
            csv += l.ItemCode.PadLeft(16, ' ') + "|"; //PLU field of the sale transaction
            csv += l.Description.PadRight(20, ' ') + "|"; //Test to be printed on the each transaction
            // Amounts are written in cents followed by a literal ".00". For example, 12.34 becomes
            // "1234.00". Math.Round on a double rounds halves to even.
            csv += Math.Round((reminderNotNone ? l.TotalLineVat : l._price) * 100).ToString().PadLeft(10, ' ') + ".00|"; //Unit price of the transaction
            csv += Math.Round(reminderNotNone ? 1 : l.Quantity).ToString().PadLeft(9, ' ') + "|"; //Quantity
            // The rate is multiplied by 100 before formatting, so a VatValue of 0.22 is written as
            // "22.00".
            csv += Math.Round(l.VatValue * 100).ToString().PadLeft(2, ' ') + ".00|"; //Add-on Tax 1
            // ToString("0.000") follows the current culture, so a comma separator is turned back
            // into a dot.
            csv += Math.Round(reminderNotNone ? l.Quantity : 0 , 3).ToString("0.000").Replace(",",".").PadLeft(11, ' ') + "|"; ///UNIT of the price change if an item is the type to be weighed
            csv += "0|"; //Decimal Flag (Internal use, not normal)
            csv += l.ItemDepartmentId.ToString().PadLeft(4, '0') + "|"; //Department to use if there is an ‘@’ entry mode (‘@’ is a generic department for manual input if the item is not found in the file/database), or to use if the department is entered with the scale
            csv += "    0|"; //Discount/Surcharge adjustment to original price
            csv += "    0|"; //Preset price
            csv += "S|"; //Sales or Return flag. (It can be ‘S’ for sales or ‘R’ for refund)
            csv += "N|"; //Tax status flag. (Internal Use Only, always pass as ‘N’)
            csv += " |"; //Test status weighed in bulk. (Internal use only, always pass as blank)
            csv += l.ExtraPoint.ToString().PadLeft(5, ' ') + "|"; //Preset Quantity. This is used if the item is a bulk weighable item and itemization (2nd line printout) is on. Scale returns actual bar code quantity as the printout quantity, and preset quantity will be printed on the 2nd line
            // A null coupon list counts as zero free items.
            string[] coupons = l.Coupons?.Split(',') ?? new string[0];
            csv += (coupons?.Length ?? 0).ToString().PadLeft(4, ' ') + "|"; //No of free items associated with this PLU
            csv += Math.Round(l._price * 100).ToString().PadLeft(10, ' ') + ".00|"; //Unit cost
            csv += "     |"; //Signed 32 bit Plu number
            csv += "    0|"; //Add-On tax 2 rate
            csv += "    0|"; //Add-On tax 3 rate
            csv += "    0|"; //Add-On tax 4 rate
            csv += "    0|"; //Add-On tax 5 rate
            csv += "    0|"; //Add-On tax 6 rate
            csv += "    0|"; //Add-On tax 7 rate
            csv += "    0|"; //Add-On tax 8 rate
            csv += "    0|"; //Add-On tax 9 rate
            csv += "    0|"; //Add-On tax 10 rate
            csv += "    0|"; //Add-On tax 11 rate
            csv += "    0|"; //Add-On tax 12 rate
            csv += "    0|"; //Add-On tax 13 rate
            csv += "    0|"; //Add-On tax 14 rate
            csv += "    0|"; //Add-On tax 15 rate
            csv += "    0|"; //Add-On tax 16 rate
            csv += "    0|"; //Add-On tax 17 rate
            csv += "    0|"; //Add-On tax 18 rate
            csv += "    0|"; //Add-On tax 19 rate
            csv += Math.Round(l.VatValue * 100).ToString().PadLeft(2, ' ') + ".00000000|"; //Normal tax percentage (%)
            csv += "1|"; //Tax Type (Internat Use Only, not used by CH-5)
            csv += Math.Round(l.VatValue * 100).ToString().PadLeft(2, ' ') + "|"; //Normal Tax Rate1,internal use
            csv += Math.Round(l.TotalDiscount * 100).ToString().PadLeft(10, ' ') + ".00|"; //Mix Match Group 1 Percent Off
            csv += "0".ToString().PadLeft(10, ' ') + ".00|"; //Mix Match Group 2 Percent Off
            csv += "0".ToString().PadLeft(10, ' ') + ".00|"; //Mix Match Group 3 Percent Off
            csv += "0".ToString().PadLeft(10, ' ') + ".00|"; //Mix Match Group 4 Percent Off
            csv += "            |"; //UNIT of measure in text form, or blank when no within the situation to be used. This filed is transparent and normally used by a semi-full function scale.
            csv += "            |"; //Label to type or scale displayed text. This filed is transparent and normally used by a semi-full function scale.
            csv += "            |"; //Screen Number to select the next scale screen. This filed is transparent and normally used by a semi-full function(Text Graphics)+scale.
            sb.AppendLine(csv);
        }
        private void buildDitronTender_001(DatabaseEntities db, StringBuilder sb, DocumentLinesModel l, Tenders tender, double amount, int quantity)
        {
            string csv = string.Empty;
            csv += "|001|"; // RECORD_LABEL
            csv += "V|"; // ESC_FLAG
            // The rounding tender puts its word, unpadded, in the PLU field. Every other tender
            // writes its numeric value right-aligned to 16 characters.
            csv += (tender == Tenders.ARROTONDAMENTO ? "ARROTONDAMENTO" : tender.ToInt().ToString().PadLeft(16, ' ')) + "|"; // PLU_NUMBER
            // A tender not listed here writes no description field, so its record has one field
            // fewer.
            switch (tender)
            {   
                case Tenders.ARROTONDAMENTO:
                    csv += "ARROTONDAMENTO".PadRight(20, ' ') + "|";
                    break;
                case Tenders.Cash:
                    csv += "CONTANTI".PadRight(20, ' ') + "|"; // F1_CODE_Text
                    break;
                case Tenders.Pos:
                    csv += "POS".PadRight(20, ' ') + "|"; // F1_CODE_Text
                    break;
                case Tenders.Ticket:
                    csv += "BUONO SCONTO".PadRight(20, ' ') + "|"; // F1_CODE_Text
                    break;
                case Tenders.Coupon:
                    csv += "BUONO PASTO".PadRight(20, ' ') + "|"; // F1_CODE_Text
                    break;
                case Tenders.Fidelity_Credits:
                    csv += "FIDELITY CREDITO".PadRight(20, ' ') + "|"; // F1_CODE_Text
                    break;
            }

            csv += Math.Round(amount * 100).ToString().PadLeft(10, ' ') + ".00|"; // F1_PRICE
            csv += quantity.ToString().PadLeft(9, ' ') + "|";// F1_QTY
            csv += 1.ToString().PadLeft(9, ' ') + ".000|"; // F5_PRICE
            csv += l.UpdateDate.Day.ToString().PadLeft(2, '0') + "|"; // FINALIZE_SALE_DD
            csv += l.UpdateDate.Month.ToString().PadLeft(2, '0') + "|"; // FINALIZE_SALE_MM
            // Only the last two digits of the year are kept.
            csv += l.UpdateDate.Year.ToString().Right(2) + "|"; // FINALIZE_SALE_YY
            csv += l.UpdateDate.Hour.ToString().PadLeft(2, '0') + "|"; // FINALIZE_SALE_HH
            csv += l.UpdateDate.Minute.ToString().PadLeft(2, '0') + "|"; // FINALIZE_SALE_MIN
            csv += l.UpdateDate.Second.ToString().PadLeft(2, '0') + "|"; // FINALIZE_SALE_SS
            sb.AppendLine(csv);



        }
        private void buildDitronModificatore_002(DatabaseEntities db, StringBuilder sb, string codice, string descrizione, string type, double amount , int quantity)
        {
            string csv = string.Empty;
            csv += "|002|"; //! RECORD_LABEL: always "002"
            csv += "V|"; //* ESC_FLAG: Normally ESC_FLAG = Blank. Can be set to ‘V’ for voiding or ‘A’ for Agent or “R” for processed and pending refund
            //this flag can be allowed to extend itself again after the voided transaction.
            csv += codice.PadLeft(16,' ') + "|"; //* F1_CODE: “coupon code”
            csv += descrizione.PadRight(20,' ') + "|"; //* F1_CODE_TEXT: Coupon description print on the receipt
            csv += type.PadLeft(3,' ') + "|"; //* CEL_ITM_TYPE: merchandize or department of sale
            // The value is written as a positive decimal with a dot, while F1_PRICE below is
            // negative cents. For example, 5.5 gives "5.50" and "-550.00".
            csv += amount.ToString("0.00").Replace(',','.') + "|"; //* CEL_ITM_VALUE: value related to the merchandize or department of sale above (* means a mandatory field)
            csv += "0.00|"; //* F1_FAM_CODE: Coupon value can be associated with a different department code
            csv += Math.Round(-amount * 100).ToString() + ".00|"; //* F1_PRICE: unit price
            csv += quantity.ToString() + "|"; //* F1_QTY: quantity

            sb.AppendLine(csv);

        }

    }
}
