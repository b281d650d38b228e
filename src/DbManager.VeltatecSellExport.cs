/*
 * Writes the confirmed tickets of a document into a fixed-width text file named TICKET.DAT, then
 * may run a configured external script on that directory in the background. sendSellToFileVeltatec
 * walks the ticket lines in time order and writes one header row per ticket and one row per linked
 * item line. The add...Row helpers then append the discount, payment, total and fidelity rows, and
 * every row of a ticket ends with the same ticket, cashier and cash-register fields. Item barcodes
 * and departments are cached per call in two dictionaries, so each item is queried at most once.
 * After writing, sendFileVeltatec checks configuration flags to decide whether the script runs,
 * and failures are logged, not thrown.
 */
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using DbManager.DbOperatons;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace DbManager
{
    public partial class DbManager : Interfaces.IDbRestaurantDevices, Interfaces.IDbInterface, Interfaces.IDbAccountingAccounts, Interfaces.IDbAccountingLeadgerEntry, Interfaces.IDbCashCategories, Interfaces.IDbCap, Interfaces.IDbEvents, Interfaces.IDbCoupons, Interfaces.IDbGroups, Interfaces.IDbItemVariant, Interfaces.IDbMobile, Interfaces.IDbPointFidelityLeadgerEntry, Interfaces.IDbPaymentLeadgerEntry, Interfaces.IDbItemValueLeadgerEntry, Interfaces.IDbItemLeadgerEntry, Interfaces.IDbBalances, Interfaces.IDbCashBarrier, Interfaces.IDbCustomers, Interfaces.IDbDocuments, Interfaces.IDbItemList, Interfaces.IDbNumerations, Interfaces.IDbItems, Interfaces.IDbItemsCategories, Interfaces.IDbRestaurantIngredients, Interfaces.IDbRestaurant, Interfaces.IDbLogin, Interfaces.IDbOrder, Interfaces.IDbPayment, Interfaces.IDbRates, Interfaces.IDbPaymentTypes, Interfaces.IDbSellPromo, Interfaces.IDbServerConfig, Interfaces.IDbAdvancedStatistics, Interfaces.IDbSuppliers, Interfaces.IDbUser, Interfaces.IDbDepartment, Interfaces.IDbPaymentMethods, Interfaces.IDbImportsBuffer, Interfaces.IDbServerSlave, Interfaces.IDbGiftCards, Interfaces.IDbScheduledExecution, Interfaces.IDbTicketsType, Interfaces.IDbVat, Interfaces.IDbLettureIa, Interfaces.IDbAvvisi, Interfaces.IDbViews, Interfaces.IDbNation, Interfaces.IDbWarehouse, Interfaces.IDbOnStartup, Interfaces.IDbPriceGroups
    {
        /// <summary>
        /// Errors from the database reads or the file write are caught and logged, so the caller
        /// gets no signal that the export failed. The file is written only after every ticket is
        /// processed, so an exception inside the loop leaves any earlier TICKET.DAT in place and
        /// skips the script step.
        /// </summary>
        private void sendSellToFileVeltatec(DbOperatons.DatabaseEntities db, string directory, DocumentsModel documentsConfirmed, bool sendFromClient)
        {
            string fileName = "";
            var mappingItemBarcodeList = new Dictionary<long, string>();
            var mappingItemDepartmentList = new Dictionary<long, string>();
            // Key 0 is seeded because a line with a null ItemId looks up 0 through
            // GetValueOrDefault. It gets an empty barcode, which leads to a department-only row,
            // and department "000", with no query. The (long) casts below are only reached for
            // non-null ids.
            mappingItemBarcodeList.Add(0, "");
            mappingItemDepartmentList.Add(0, "000");
            try
            {
                var barriers = db.CashBarrier.ToArray();
                var sb = new System.Text.StringBuilder();
                // Day header: "D", the date as dd/MM/yyyy and 48 spaces, 59 characters in all.
                sb.AppendLine("D" + documentsConfirmed.Date.ToString("dd/MM/yyyy") + "".PadLeft(48, ' '));
                foreach (var sellTicket in documentsConfirmed.DocLinesModel.Where(w => w.DocLineType == DocumentLineType.Ticket).OrderBy(o => o.TicketDateTime).ToArray())
                {
                    var ticketLines = sellTicket.TicketNo.Split('-');
                    // The array check looks for a whole segment equal to "_", not for an
                    // underscore inside a segment. For example, "12-3" is exported, while "12" and
                    // "12-_" are skipped entirely and produce no rows.
                    if (!ticketLines.Contains("_") && ticketLines.Length >= 2)
                    {
                        // The register code comes from the barriers preloaded at the top, matched
                        // on CashBarrierId, so this takes no query per ticket.
                        var cashNo = barriers.Where(w => w.ID == sellTicket.CashBarrierId).Select(s => s.CashCode).FirstOrDefault();
                        // TicketDateTime must be set. If it is null, .Value throws and the outer
                        // catch ends the whole export before any file is written.
                        var time = sellTicket.TicketDateTime.Value.ToString("HHmmss");
                        var cashNoSell = cashNo.ToString().PadLeft(3, '0');
                        // Only the part before the first '-' is used, zero-padded and then cut
                        // with Right(4) into a four-character field. For example, "7-2" gives
                        // "0007".
                        var ticketNoSell = ticketLines[0].PadLeft(4, '0').Right(4);
                        var catsierIdSell = "0000";
                        // Ticket header row, type "01", carrying the HHmmss time. The trailing
                        // ticketNo + cashierId + cashNo block is repeated on every row of this
                        // ticket.
                        sb.AppendLine("01000000000000000" + time + "".PadLeft(25, ' ') + ticketNoSell + catsierIdSell + cashNoSell);
                        // Every non-Ticket line whose DocLineTicketId points at this ticket is
                        // exported, whatever its type.
                        foreach (var line in documentsConfirmed.DocLinesModel.Where(w => w.DocLineType != DocumentLineType.Ticket && w.DocLineTicketId == sellTicket.ID))
                        {
                            string barcodeItem = "";
                            if (!mappingItemBarcodeList.TryGetValue(line.ItemId.GetValueOrDefault(), out barcodeItem))
                            {
                                // An item with no barcode is cached as "1", which sends it down
                                // the department-only branch below.
                                barcodeItem = db.Barcodes.Where(w => w.ItemId == line.ItemId).Select(s => s.Barcode).FirstOrDefault() ?? "1"; //Default 1 per report Veltatec
                                mappingItemBarcodeList.Add((long)line.ItemId, barcodeItem);
                            }
                            string itemDepartment = "";
                            if (!mappingItemDepartmentList.TryGetValue(line.ItemId.GetValueOrDefault(), out itemDepartment))
                            {
                                // The item's department id becomes a three-character field,
                                // zero-padded on the left, so 5 gives "005".
                                itemDepartment = db.Items.Where(w => w.ID == line.ItemId).Select(s => s.Departments.DepartmentId).FirstOrDefault().ToString().Right(3).PadLeft(3, '0');
                                mappingItemDepartmentList.Add((long)line.ItemId, itemDepartment);
                            }
                            var salesType = "0";
                            // The third character of an item row marks the line type: "1" for
                            // ReceiptPayment lines, "0" otherwise.
                            if (line.DocLineType == DocumentLineType.ReceiptPayment)
                                salesType = "1";
                            // Amounts are written in hundredths with the sign dropped: a
                            // TotalLineVat of 12.5 gives "00001250", a Quantity of 2 gives
                            // "00200", and a VatValue of 0.22 gives "22". PadLeft only widens, so
                            // a larger value lengthens the row instead of being cut.
                            var totalLineVat = Math.Round(Math.Abs(line.TotalLineVat * 100), 0).ToString().PadLeft(8, '0');
                            var quantitySell = Math.Round(Math.Abs(line.Quantity * 100), 0).ToString().PadLeft(5, '0');
                            var vat = Math.Round(Math.Abs(line.VatValue * 100), 0).ToString().PadLeft(2, '0');

                            // Items without a real barcode get row type "20" with 13 blanks where
                            // the barcode would be, so the department field identifies the sale.
                            if (barcodeItem == "1" || StringExtender.IsNullOrEmpties(barcodeItem))
                            {
                                sb.AppendLine("20" + salesType + "00000000000000" + " ".PadRight(13, ' ') + itemDepartment + totalLineVat + quantitySell + vat + ticketNoSell + catsierIdSell + cashNoSell);
                            }
                            else
                            {
                                // Barcodes starting with "2" are zero-filled on the right and
                                // others on the left, then cut to 13 characters. For example,
                                // "2001" gives "2001000000000" and "12345" gives "0000000012345".
                                var frontRow = barcodeItem.StartsWith("2") ? barcodeItem?.PadRight(13, '0') : barcodeItem?.PadLeft(13, '0');
                                sb.AppendLine("10" + salesType + "10000101000000" + frontRow.Left(13) + itemDepartment + totalLineVat + quantitySell + vat + ticketNoSell + catsierIdSell + cashNoSell);
                            }
                        }
                        if (sellTicket.TotalDiscount > 0)
                        {
                            addScontoTotaleVeltatecRow(sb, sellTicket.TotalDiscount, time, cashNoSell, ticketNoSell, catsierIdSell);
                        }
                        // Each payment kind with a positive amount gets its own row and code: cash
                        // 01, coupon 13, fidelity 21, POS 02, ticket 07, credits 00. A null amount
                        // compares false and is skipped.
                        if (sellTicket?.PaymentCash > 0)
                            addModalitaPagamentoVeltatecRow(sb, (double)sellTicket.PaymentCash, time, "01", cashNoSell, ticketNoSell, catsierIdSell);
                        if (sellTicket?.PaymentCoupon > 0)
                            addModalitaPagamentoVeltatecRow(sb, (double)sellTicket.PaymentCoupon, time, "13", cashNoSell, ticketNoSell, catsierIdSell);
                        if (sellTicket?.PaymentFidelity > 0)
                            addModalitaPagamentoVeltatecRow(sb, (double)sellTicket.PaymentFidelity, time, "21", cashNoSell, ticketNoSell, catsierIdSell);
                        if (sellTicket?.PaymentPos > 0)
                            addModalitaPagamentoVeltatecRow(sb, (double)sellTicket.PaymentPos, time, "02", cashNoSell, ticketNoSell, catsierIdSell);
                        if (sellTicket?.PaymentTicket > 0)
                            addModalitaPagamentoVeltatecRow(sb, (double)sellTicket.PaymentTicket, time, "07", cashNoSell, ticketNoSell, catsierIdSell);
                        if (sellTicket?.Credits > 0)
                            addModalitaPagamentoVeltatecRow(sb, (double)sellTicket.Credits, time, "00", cashNoSell, ticketNoSell, catsierIdSell);
                        // The total row is always written, even for a ticket with no item lines.
                        addTotalVeltatecRow(sb, sellTicket.TotalLineVat, time, cashNoSell, ticketNoSell, catsierIdSell, sellTicket.TotalItemTicket);
                        // The second amount of the fidelity row is always passed as 0 here.
                        if (!StringExtender.IsNullOrEmpties(sellTicket.FidelityCard))
                            addCustomerFidelityVeltatecRow(sb, sellTicket.FidelityCard, sellTicket.ExtraPoint, 0, sellTicket.PaymentFidelity.GetValueOrDefault());
                    }
                }

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                fileName = "TICKET.DAT";
                fileName = Path.Combine(directory, fileName);
                // WriteAllText replaces any existing TICKET.DAT in the directory.
                File.WriteAllText(fileName, sb.ToString());
                // This returns at once because the script step runs on a background task.
                sendFileVeltatec(documentsConfirmed, directory, sendFromClient);
            }
            catch (DirectoryNotFoundException exDir)
            {
                Logger.Error("File:" + fileName);
                Logger.Error(exDir);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// The work runs on a fire-and-forget task, so exceptions inside it reach only MsgHelper
        /// and the log, never the caller.
        /// </summary>
        private void sendFileVeltatec(DocumentsModel documentsConfirmed, string directory, bool sendFromClient)
        {
            Task.Run(() => {
                try
                {
                    // Upload needs the per-company script flag, a sale not sent from the client,
                    // and a SendSellVeltatecMode other than 2.
                    if (ConfigHelper.Check("UploadFileScriptVeltatec" + this.CompanyNumber) && !sendFromClient && ConfigHelper.GetValueInt("Documents", "SendSellVeltatecMode") != 2)
                    {

                        // normalSell is checked first, so a document flagged as both a normal and
                        // a pool sale follows the normal-sale rules. A document with neither flag
                        // is not uploaded.
                        if (documentsConfirmed.normalSell)
                        {
                            if (documentsConfirmed.quickCash)
                            {
                                // The mode inverts the meaning of the per-kind flag. In mode 0 the
                                // flag must be set for the script to run; in any other mode that
                                // reaches here, which excludes 2, a set flag suppresses the run.
                                // The same pattern repeats for NormalCash and Pool.
                                if (ConfigHelper.GetValueInt("Documents", "SendSellVeltatecMode") == 0)
                                {
                                    if (ConfigHelper.Check("UploadFileScriptVeltatecQuickCash" + this.CompanyNumber) != true)
                                        return;
                                }
                                else
                                {
                                    if (ConfigHelper.Check("UploadFileScriptVeltatecQuickCash" + this.CompanyNumber) == true)
                                        return;
                                }

                            }
                            else if (!documentsConfirmed.quickCash)
                            {
                                if (ConfigHelper.GetValueInt("Documents", "SendSellVeltatecMode") == 0)
                                {
                                    if (ConfigHelper.Check("UploadFileScriptVeltatecNormalCash" + this.CompanyNumber) != true)
                                        return;
                                }
                                else
                                {
                                    if (ConfigHelper.Check("UploadFileScriptVeltatecNormalCash" + this.CompanyNumber) == true)
                                        return;
                                }

                            }
                        }
                        else if (documentsConfirmed.poolSell)
                        {
                            if (ConfigHelper.GetValueInt("Documents", "SendSellVeltatecMode") == 0)
                            {
                                if (ConfigHelper.Check("UploadFileScriptVeltatecPool" + this.CompanyNumber) != true)
                                    return;
                            }
                            else
                            {
                                if (ConfigHelper.Check("UploadFileScriptVeltatecPool" + this.CompanyNumber) == true)
                                    return;
                            }
                        }
                        else
                            return;

                        var processStart = new System.Diagnostics.ProcessStartInfo();
                        // The script path is the configured value with the company number
                        // appended. The export directory is used as the working directory, where
                        // TICKET.DAT was just written.
                        processStart.FileName = ConfigHelper.GetValue("Documents", "PathVeltatecScript") + this.CompanyNumber;
                        processStart.WorkingDirectory = directory;
                        processStart.Arguments = ConfigHelper.GetValue("Documents", "CommandsVeltatecScript");
                        // Redirecting standard output requires UseShellExecute to be false.
                        processStart.UseShellExecute = false;
                        processStart.RedirectStandardOutput = true;

                        using (var process = System.Diagnostics.Process.Start(processStart))
                        using (var reader = process.StandardOutput)
                        {
                            // ReadToEnd keeps this background task waiting until the script closes
                            // its output. The text read is discarded.
                            string line = reader.ReadToEnd();
                        }
                    }
                }
                catch (Exception ex)
                {
                    MsgHelper.AddInfo(ex.ToString());
                    Logger.Error(ex);
                }
            });
        }
        private void addScontoTotaleVeltatecRow(System.Text.StringBuilder sb, double discount, string time, string cashNo, string ticketNo, string casherId)
        {
            var totalDiscount = Math.Round(Math.Abs(discount * 100), 0).ToString().PadLeft(8, '0');
            // Discount row, type "30", with the total discount in hundredths as eight digits. For
            // example, 3.5 gives "00000350".
            sb.AppendLine("300010000100000000000000001000000" + totalDiscount + "       " + ticketNo + casherId + cashNo);
        }
        private void addModalitaPagamentoVeltatecRow(System.Text.StringBuilder sb, double pagamento, string time, string codiceModalita, string cashNo, string ticketNo, string casherId)
        {
            var total = Math.Round(Math.Abs(pagamento * 100), 0).ToString().PadLeft(8, '0');
            // Credits (code "00") use the prefix "401", and every other payment code uses "400".
            if (codiceModalita == "00")
            {
                sb.AppendLine("40100000000000000" + time + codiceModalita + "        " + total + "       " + ticketNo + casherId + cashNo);
                return;
            }
            sb.AppendLine("40000000000000000" + time + codiceModalita + "        " + total + "       " + ticketNo + casherId + cashNo);
        }

        private void addTotalVeltatecRow(System.Text.StringBuilder sb, double total, string time, string cashNo, string ticketNo, string casherId, double itemNumber)
        {
            // The amount is scaled to hundredths, but the item count is only rounded. For example,
            // a total of 25.4 gives "00002540" and 3 items give "00003".
            var totalAbs = Math.Round(Math.Abs(total * 100), 0).ToString().PadLeft(8, '0');
            var itemNumberAbs = Math.Round(itemNumber, 0).ToString().PadLeft(5, '0');
            sb.AppendLine("50100000000000000" + time + "          " + totalAbs + itemNumberAbs + "  " + ticketNo + casherId + cashNo);
        }

        private void addCustomerFidelityVeltatecRow(System.Text.StringBuilder sb, string customerCode, int points, double totalFidelitySell, double totalDiscountFidelity)
        {
            var cInfo = customerCode.PadRight(16, ' ');
            // Points become a sign plus six digits, so -15 gives "-000015". The cast to long
            // before Abs lets int.MinValue be negated without overflow.
            var pointsSell = (points >= 0 ? "+" : "-") + Math.Abs((long)points).ToString().PadLeft(6, '0');
            // Unlike the other helpers, these amounts keep their sign. A value of -1.5 becomes
            // "-150", padded to "00000-150".
            var total = Math.Round(totalFidelitySell * 100, 0).ToString().PadLeft(9, '0');
            var totalDiscount = Math.Round(totalDiscountFidelity * 100, 0).ToString().PadLeft(9, '0');
            // Customer row: "C", zeros, the card code left-aligned in 16 characters, the signed
            // points, two nine-digit amounts and a closing "0".
            sb.AppendLine("C0000000000000000" + cInfo + pointsSell + total + totalDiscount + "0");
        }
    }
}
