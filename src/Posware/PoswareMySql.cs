/*
 * Talks to the tills' MySQL database without keeping any state. Each public method opens its own
 * connection through apri and disposes it before returning. stringaConnessione calls
 * ConfigHelper.GetValue on every use, and nothing is cached here. Configurato lets a caller test
 * the setting first; otherwise ScriviManutenzioni and Operatori throw InvalidOperationException
 * from apri when it is blank.
 */
using Common.Helper;
using MySqlConnector;
using System;
using System.Collections.Generic;

namespace DbManager.Posware
{
    /// <summary>
    /// The Posware tills' MySQL database (schema cassamaster): maintenance rows go into
    /// cassamaster.mantemp, operators are read from cassamaster.operatori. The connection string
    /// is the PoswareMySql setting (no section).
    /// </summary>
    public static class PoswareMySql
    {
        /// <summary>
        /// Settings key used by Configurato, apri and apri's error message alike.
        /// </summary>
        private const string Chiave = "PoswareMySql";

        /// <summary>True when the PoswareMySql setting holds a connection string.</summary>
        public static bool Configurato
        {
            get { return !string.IsNullOrWhiteSpace(stringaConnessione()); }
        }

        /// <summary>
        /// Appends the rows to mantemp in list order, dated data, in one transaction: either all
        /// rows are written or none.
        /// </summary>
        public static void ScriviManutenzioni(List<PoswareManutenzione> manutenzioni, DateTime data)
        {
            // A null or empty list returns before any connection is opened, so a missing setting
            // does not throw in that case.
            if (manutenzioni == null || manutenzioni.Count == 0)
            {
                return;
            }
            using (var connessione = apri())
            using (var transazione = connessione.BeginTransaction())
            using (var comando = connessione.CreateCommand())
            {
                // MySqlConnector refuses to run a command on a connection with an open transaction
                // unless the command's Transaction is set, so this link is required.
                comando.Transaction = transazione;
                comando.CommandText = "INSERT INTO cassamaster.mantemp (data, tabella, tipomessaggio, buffer, codassortimento) " +
                    "VALUES (@data, @tabella, @tipomessaggio, @buffer, @codassortimento)";
                // Parameters are declared once; only their values change per row, and the same
                // command text serves every insert.
                var pData = comando.Parameters.Add("@data", MySqlDbType.Date);
                var pTabella = comando.Parameters.Add("@tabella", MySqlDbType.VarChar);
                var pTipo = comando.Parameters.Add("@tipomessaggio", MySqlDbType.VarChar);
                var pBuffer = comando.Parameters.Add("@buffer", MySqlDbType.Text);
                var pAssortimento = comando.Parameters.Add("@codassortimento", MySqlDbType.Int32);
                // Only the date part is stored, and every row in the batch gets it; a time of day
                // in data is dropped.
                pData.Value = data.Date;
                foreach (var manutenzione in manutenzioni)
                {
                    // Null text fields are sent as empty strings, so these three columns never
                    // receive NULL from here.
                    pTabella.Value = manutenzione.Tabella ?? "";
                    pTipo.Value = manutenzione.TipoMessaggio ?? "";
                    pBuffer.Value = manutenzione.Buffer ?? "";
                    pAssortimento.Value = manutenzione.CodAssortimento;
                    // One INSERT per row, in list order. If one throws, the loop stops and
                    // disposing the uncommitted transaction rolls back the rows already inserted.
                    comando.ExecuteNonQuery();
                }
                transazione.Commit();
            }
        }

        /// <summary>The operators defined on the tills, by id.</summary>
        public static List<PoswareOperatore> Operatori()
        {
            var operatori = new List<PoswareOperatore>();
            using (var connessione = apri())
            using (var comando = connessione.CreateCommand())
            {
                // The ORDER BY makes the returned list ascend by id.
                comando.CommandText = "SELECT id, operatore, psw, amministratore, profilo, barcode FROM cassamaster.operatori ORDER BY id";
                using (var lettore = comando.ExecuteReader())
                {
                    while (lettore.Read())
                    {
                        // NULL amministratore becomes false; NULL operatore, psw and barcode
                        // become null strings; NULL profilo becomes a null int.
                        operatori.Add(new PoswareOperatore
                        {
                            Id = lettore.GetInt32(0),
                            Operatore = lettore.IsDBNull(1) ? null : lettore.GetString(1),
                            Psw = lettore.IsDBNull(2) ? null : lettore.GetString(2),
                            Amministratore = !lettore.IsDBNull(3) && lettore.GetBoolean(3),
                            Profilo = lettore.IsDBNull(4) ? (int?)null : lettore.GetInt32(4),
                            Barcode = lettore.IsDBNull(5) ? null : lettore.GetString(5)
                        });
                    }
                }
            }
            return operatori;
        }

        private static string stringaConnessione()
        {
            return ConfigHelper.GetValue(null, Chiave);
        }

        private static MySqlConnection apri()
        {
            string stringa = stringaConnessione();
            // Whitespace-only counts as missing, the same test Configurato uses.
            if (string.IsNullOrWhiteSpace(stringa))
            {
                throw new InvalidOperationException("Posware: manca la chiave " + Chiave + " nella configurazione.");
            }
            var connessione = new MySqlConnection(stringa);
            try
            {
                // If Open throws, the connection is disposed before the exception is rethrown. On
                // success the caller owns it, and both callers dispose it with using.
                connessione.Open();
            }
            catch
            {
                connessione.Dispose();
                throw;
            }
            return connessione;
        }
    }
}
