/*
 * Stores goods in an UltraLite database table GOODS (code, barcode, name, place, additional code)
 * and offers create, connect, query, insert, delete, truncate and text import/export over it. Open
 * creates the database file and its schema if the file is missing, then connects, and in both
 * cases starts a transaction held in TransUL that the write commands attach to. SQL_COMMIT commits
 * and reconnects through Close and Open to get a fresh transaction, while SQL_ROLLBACK rolls back
 * and begins a new one on the same connection. Most methods show errors in a message box and
 * return a default value, while Open, the keyed insert and the text methods return a CResult
 * instead.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Text;
using iAnywhere.Data.UltraLite;

namespace AlraTo
{
    public class CUDBGoods
    {
        /// <summary>
        /// One connection object reused across every Close/Open cycle; Open rewrites its connection
        /// string each time.
        /// </summary>
        private ULConnection ConnUL;
        /// <summary>
        /// Current transaction; Open and SQL_ROLLBACK replace it, so any command built before a
        /// commit or rollback must not be reused with the old reference.
        /// </summary>
        private ULTransaction TransUL;
        /// <summary>
        /// Private copy made in the constructor, so reconnects inside SQL_COMMIT use the values
        /// given at construction even if the caller's object changes later.
        /// </summary>
        private CUDBParams DBParams;

        /// <summary>
        /// Run in order only when Open creates a new file: first the table with the composite
        /// primary key (BARCODE, CODE), then a hash index on CODE alone for the lookups by code.
        /// </summary>
        private string[] strsCreateTables = new string[2] {
			"CREATE TABLE GOODS ( CODE	VARCHAR(30), BARCODE VARCHAR(50), NAME	VARCHAR(250), PLACE	VARCHAR(250), ADDCODE VARCHAR(250), PRIMARY KEY (BARCODE,CODE) )",
            "CREATE INDEX GOODSIDX ON GOODS(CODE) WITH MAX HASH SIZE 32"};

        public CUDBGoods(CUDBParams DBParams)
        {
            // The connection is only created here, not opened; Open must be called before any SQL
            // method uses ConnUL or TransUL.
            this.DBParams = new CUDBParams(DBParams.strUID, DBParams.strPWD, DBParams.strDBF);
            this.ConnUL = new ULConnection();
        }
        //Закрытие коннекта
        public void Close()
        {
            // Nothing is committed here; callers that want to keep their changes call SQL_COMMIT
            // instead.
            this.ConnUL.Close();
        }
        //Открытие коннекта
        public CResult Open()
        { 
            // Any exception from either branch is caught and returned as a failed CResult with the
            // exception message.
            try
            {
                if (File.Exists(DBParams.strDBF))
                {
                    ConnUL.ConnectionString = string.Format("UID={0};PWD={1};dbf={2};cache_size=512K", DBParams.strUID, DBParams.strPWD, DBParams.strDBF);
                    // The state check avoids a second Open call when the connection is already
                    // open.
                    if (ConnUL.State != ConnectionState.Open)
                    {
                        ConnUL.Open();
                    }

                    ConnUL.DatabaseID = 1000;
                    // Every successful Open starts a new transaction and overwrites the previous
                    // reference in TransUL.
                    TransUL = ConnUL.BeginTransaction();
                }
                else
                {
                    // The database path, user and password all come from the copied parameters;
                    // device and desktop locations are set to the same path.
                    ULConnectionParms connParms = new ULConnectionParms();
                    connParms.DatabaseOnDevice = DBParams.strDBF;
                    connParms.DatabaseOnDesktop = DBParams.strDBF;
                    connParms.UserID = DBParams.strUID;
                    connParms.Password = DBParams.strPWD;

                    ULCreateParms createParms = new ULCreateParms();
                    createParms.UTF8Encoding = true;

                    // The database is created with UTF-8 encoding from the two parameter strings
                    // before the same connect sequence as the other branch runs.
                    ULDatabaseManager.CreateDatabase(connParms.ToString(), createParms.ToString());
                    ConnUL.ConnectionString = string.Format("UID={0};PWD={1};dbf={2};cache_size=512K", DBParams.strUID, DBParams.strPWD, DBParams.strDBF);
                    if (ConnUL.State != ConnectionState.Open)
                    {
                        ConnUL.Open();
                    }

                    ConnUL.DatabaseID = 1000;
                    TransUL = ConnUL.BeginTransaction();
                    // After each schema statement the connection is closed and reopened; the file
                    // now exists, so the nested Open takes the first branch and stops there, and
                    // each cycle leaves a new transaction in TransUL.
                    foreach (string sql in strsCreateTables)
                    {
                        SQL_Create(sql);
                        this.Close();
                        this.Open();
                    }
                }                
            }
            catch (Exception ex) { return new CResult(ex.Message, false); }
            return new CResult();
        }
        //Проверка имени таблицы
        private static bool IsTableName(string strTableName)
        {
            if (string.IsNullOrEmpty(strTableName)) return false;
            foreach (char ch in strTableName)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_') return false;
            }
            return true;
        }
        //Создание таблиц
        private void SQL_Create(string strCommand)
        {
            try
            {
                ULCommand cmd = new ULCommand(strCommand, this.ConnUL);
                cmd.Transaction = TransUL;
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); }
        }
        //Truncate таблиц
        public void SQL_Trancate(string strTableName)
        {
            try
            {
                using (ULCommand cmd = ConnUL.CreateCommand())
                {
                    if (!IsTableName(strTableName)) throw new ArgumentException("Недопустимое имя таблицы");
                    cmd.CommandText = "TRUNCATE TABLE " + strTableName;

                    cmd.Transaction = TransUL;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); }
        }
        //Заполнение DataTable
        public void SQL_Select(DataTable DT, string strTableName)
        {
            try
            {
                using (ULCommand cmd = ConnUL.CreateCommand())
                {
                    if (!IsTableName(strTableName)) throw new ArgumentException("Недопустимое имя таблицы");
                    cmd.CommandText = "SELECT * FROM " + strTableName;

                    ULDataAdapter da = new ULDataAdapter();
                    da.SelectCommand = cmd;
                    da.Fill(DT);
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); }
        }
        //Количество записей в таблице
        public void SQL_Select_COUNT(string strTableName, ref ulong Count)
        {
            try
            {
                using (ULCommand cmd = ConnUL.CreateCommand())
                {
                    DataTable DT = new DataTable("localTable");
                    if (!IsTableName(strTableName)) throw new ArgumentException("Недопустимое имя таблицы");
                    cmd.CommandText = "SELECT COUNT(*) FROM " + strTableName;

                    ULDataAdapter da = new ULDataAdapter();
                    da.SelectCommand = cmd;
                    da.Fill(DT);

                    Count = DT.Rows.Count > 0 ? Convert.ToUInt64(DT.Rows[0][0]) : 0;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); }
        }        
        //Важно для коммита, тк UL полностью отправит запись
        public void SQL_COMMIT(bool LC)
        {
            if (LC) return;
            TransUL.Commit();
            Close();
            Open();
        }
        //Роллбек
        public void SQL_ROLLBACK()
        {
            // Unlike SQL_COMMIT, this keeps the same open connection and only starts a new
            // transaction on it.
            TransUL.Rollback();
            TransUL = ConnUL.BeginTransaction();
        }
        /// <summary>
        /// Inserts one row inside TransUL; the ? placeholders are bound by the order in which the
        /// parameters are added, not by their names. A duplicate (BARCODE, CODE) pair or any other
        /// error only shows a message box.
        /// </summary>
        public void SQL_Insert_CGOOD(CGOOD G)
        {
            try
            {
                using (ULCommand cmd = ConnUL.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO GOODS(CODE,BARCODE,NAME,PLACE, ADDCODE) VALUES (?, ?, ?, ?, ?)";
                    cmd.Parameters.Add("CODE", G.strCODE);
                    cmd.Parameters.Add("BARCODE", G.strBARCODE);
                    cmd.Parameters.Add("NAME", G.strNAME);
                    cmd.Parameters.Add("PLACE", G.strPLACE);
                    cmd.Parameters.Add("ADDCODE", G.strAddCode);

                    cmd.Transaction = TransUL;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); }
        }
        //Инсерт для KEY проверяет на ошибку с таким же ключем
        //Чек на то, что дубликат из-за первичного ключа
        public CResult sql_insert_CGOOD(CGOOD G)
        {
            try
            {
                using (ULCommand cmd = ConnUL.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO GOODS(CODE,BARCODE,NAME,PLACE,ADDCODE) VALUES (?, ?, ?, ?, ?)";
                    cmd.Parameters.Add("CODE", G.strCODE);
                    cmd.Parameters.Add("BARCODE", G.strBARCODE);
                    cmd.Parameters.Add("NAME", G.strNAME);
                    cmd.Parameters.Add("PLACE", G.strPLACE);
                    cmd.Parameters.Add("ADDCODE", G.strAddCode);

                    cmd.Transaction = TransUL;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex) 
            {
                if (ex.Message.ToUpper().Contains("PRIMARY")) return new CResult();
                return new CResult(ex.Message, false); 
            }
            return new CResult();
        }
        /// <summary>
        /// Deletes by the full primary key; if no row matches, nothing changes and no error is
        /// shown.
        /// </summary>
        public void SQL_Delete_CGOOD(CGOOD G)
        {
            try
            {
                using (ULCommand cmd = ConnUL.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM GOODS WHERE CODE = ? AND BARCODE = ?";
                    cmd.Parameters.Add("CODE", G.strCODE);
                    cmd.Parameters.Add("BARCODE", G.strBARCODE);

                    cmd.Transaction = TransUL;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); }
        }

        //Выборка с условием по коду товару = strGoodCode для таблицы Заказов
        public bool SQL_Select_GOOD_code(DataTable DT, string strGoodCode)
        {
            try
            {
                using (ULCommand cmd = ConnUL.CreateCommand())
                {
                    DT.Rows.Clear();
                    cmd.CommandText = "SELECT * FROM GOODS WHERE CODE = ?";
                    cmd.Parameters.Add("CODE", strGoodCode);

                    ULDataAdapter da = new ULDataAdapter();
                    da.SelectCommand = cmd;
                    da.Fill(DT);
                    if (DT.Rows.Count == 0) return false;
                    return true;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); }
            return false;
        }
        /// <summary>
        /// Barcode is only part of the key, so several rows with different codes can come back for
        /// one barcode.
        /// </summary>
        public bool SQL_Select_GOOD_barcode(DataTable DT, string strBarCode)
        {
            try
            {
                using (ULCommand cmd = ConnUL.CreateCommand())
                {
                    DT.Rows.Clear();
                    cmd.CommandText = "SELECT * FROM GOODS WHERE BARCODE = ?";
                    cmd.Parameters.Add("BARCODE", strBarCode);

                    ULDataAdapter da = new ULDataAdapter();
                    da.SelectCommand = cmd;
                    da.Fill(DT);
                    if (DT.Rows.Count == 0) return false;
                    return true;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); }
            return false;
        }
        //Выборка с условием по коду товару = strGoodCode для таблицы документа
        public bool SQL_Select_GOOD_FORBODY_code(string strDocNumber, DataTable DT, string strGoodCode, string Desc)
        {
            try
            {
                using (ULCommand cmd = ConnUL.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM GOODS WHERE CODE = ?";
                    cmd.Parameters.Add("CODE", strGoodCode);
                    using (ULDataReader DR = cmd.ExecuteReader())
                    while (DR.Read())
                    {
                        int i;
                        // Linear scan for a row with the same barcode; with 3 rows and no match, i
                        // ends at 3, which equals the row count, and a new line is added. Rows
                        // already present are left untouched, so repeated scans do not duplicate
                        // lines.
                        for (i = 0; i < DT.Rows.Count; i++)
                        {
                            if (DT.Rows[i]["BARCODE"].ToString() == DR["BARCODE"].ToString()) break;
                        }
                        if (i >= DT.Rows.Count)
                        {
                            DataRow DRT = DT.NewRow();
                            DRT["BARCODE"] = DR["BARCODE"].ToString();
                            DRT["DOCNUMBER"] = strDocNumber;
                            DRT["CODE"] = DR["CODE"].ToString();
                            DRT["NAME"] = DR["NAME"].ToString();
                            // New document lines start with zero actual and zero predicted
                            // quantity.
                            DRT["QTY"] = 0;
                            DRT["QTYPREDICT"] = 0;
                            DRT["PLACE"] = DR["PLACE"].ToString();
                            DRT["DESCRIPTION"] = Desc;
                            DRT["ADDCODE"] = DR["ADDCODE"].ToString();
                            DT.Rows.Add(DRT);
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); }
            return false;
        }
        /// <summary>
        /// Mirrors the lookup by code, but searches by barcode and skips a result when DT already
        /// has a row with the same CODE.
        /// </summary>
        public bool SQL_Select_GOOD_FORBODY_barcode(string strDocNumber, DataTable DT, string strBarCode, string Desc)
        {
            try
            {
                using (ULCommand cmd = ConnUL.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM GOODS WHERE BARCODE = ?";
                    cmd.Parameters.Add("BARCODE", strBarCode);
                    using (ULDataReader DR = cmd.ExecuteReader())
                    while (DR.Read())
                    {
                        int i;
                        for (i = 0; i < DT.Rows.Count; i++)
                        {
                            if (DT.Rows[i]["CODE"].ToString() == DR["CODE"].ToString()) break;
                        }
                        if (i >= DT.Rows.Count)
                        {
                            DataRow DRT = DT.NewRow();
                            DRT["CODE"] = DR["CODE"].ToString();
                            DRT["DOCNUMBER"] = strDocNumber;
                            DRT["BARCODE"] = DR["BARCODE"].ToString();
                            DRT["NAME"] = DR["NAME"].ToString();
                            DRT["QTY"] = 0;
                            DRT["QTYPREDICT"] = 0;
                            DRT["PLACE"] = DR["PLACE"].ToString();
                            DRT["DESCRIPTION"] = Desc;
                            DRT["ADDCODE"] = DR["ADDCODE"].ToString();
                            DT.Rows.Add(DRT);
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); }
            return false;
        }
        /// <summary>
        /// Returns 0 when a row for the barcode has PLACE equal to strPLACE, 1 when a row with
        /// empty PLACE is reached first, and 2 when neither is found or an error occurs. The first
        /// matching row in reader order decides: for rows with PLACE "" then "A" and strPLACE "A",
        /// the result is 1.
        /// </summary>
        public byte SQL_Select_CheckPlaceBarcode(string strBarCode, string strPLACE)
        {
            try
            {
                using (ULCommand cmd = ConnUL.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM GOODS WHERE BARCODE = ?";
                    cmd.Parameters.Add("BARCODE", strBarCode);
                    using (ULDataReader DR = cmd.ExecuteReader())
                    while (DR.Read())
                    {

                        if (DR["PLACE"].ToString() == strPLACE) //Запсиь есть и совподает по филиалу
                            return 0;
                        if (DR["PLACE"].ToString() == "") //Филиал не прописан
                            return 1;
                    }
                    return 2; //Подлодящие записи не найдены вобще
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); }
            return 2;
        }
        /// <summary>
        /// Same three results as the barcode check, but rows are selected by CODE.
        /// </summary>
        public byte SQL_Select_CheckPlaceCode(string strCode, string strPLACE)
        {
            try
            {
                using (ULCommand cmd = ConnUL.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM GOODS WHERE CODE = ?";
                    cmd.Parameters.Add("CODE", strCode);
                    using (ULDataReader DR = cmd.ExecuteReader())
                    while (DR.Read())
                    {

                        if (DR["PLACE"].ToString() == strPLACE) //Запсиь есть и совподает по филиалу
                            return 0;
                        if (DR["PLACE"].ToString() == "") //Филиал не прописан
                            return 1;
                    }
                    return 2; //Подлодящие записи не найдены вобще
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); }
            return 2;
        }
        //Чтение и запись в txt
        public CResult io_txt_writeGoods(string strFile, txtEncoding enc, txtDelimiter delim)
        {
            // The file is created or overwritten before the try block, so an error opening it is
            // thrown to the caller instead of being returned as a CResult; the enum value is used
            // directly as the code page number.
            FileStream FS = new FileStream(strFile, FileMode.Create, FileAccess.Write);
            StreamWriter SW = new StreamWriter(FS, Encoding.GetEncoding((int)enc));
            string strDelim = delim == txtDelimiter.Tabs ? "\t" : ";";
            try
            {
                using (ULCommand cmd = ConnUL.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM GOODS";
                    cmd.Transaction = TransUL;

                    using (ULDataReader DR = cmd.ExecuteReader())
                    {
                        while (DR.Read())
                        {
                            // Each row becomes one line in the order CODE, BARCODE, NAME, PLACE,
                            // ADDCODE, joined by a tab or a semicolon.
                            SW.WriteLine(string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}", strDelim /*0*/,DR["CODE"] /*1*/, DR["BARCODE"] /*2*/, DR["NAME"] /*3*/, DR["PLACE"] /*4*/, DR["ADDCODE"] /*5*/));
                        }
                        DR.Close();
                    }
                }
            }
            catch (Exception ex) { return new CResult(ex.Message, false); }
            finally { SW.Flush(); FS.Flush(); SW.Close(); FS.Close(); }
            return new CResult();
        }
        public CResult io_txt_readGoods(string strFile, txtEncoding enc, txtDelimiter delim)
        {
            FileStream FS = null;
            StreamReader SR = null;
            // A missing file is reported before the table is touched.
            if (!File.Exists(strFile)) return new CResult(string.Format("Файл \n[ {0} ]\n не найден!", strFile), false);
            string strDelim = delim == txtDelimiter.Tabs ? "\t" : ";";
            try
            {
                FS = new FileStream(strFile, FileMode.Open, FileAccess.Read);
                SR = new StreamReader(FS, Encoding.GetEncoding((int)enc));
                FS.Seek(0, SeekOrigin.Begin);
                string strStr;
                CGOOD G = new CGOOD();
                // The table is emptied inside the current transaction before the first line is
                // read; the single CGOOD object is reused, and every field is overwritten for each
                // line.
                SQL_Trancate("GOODS");
                while ((strStr = SR.ReadLine()) != null)
                {
                    if (strStr.Trim().Length != 0)
                    {
                        // Splitting "4600001;A1;Nail;;X" on ';' gives five fields with an empty
                        // place; fields after the fifth are ignored, and fewer than five ends the
                        // import with a failure.
                        string[] strsStr = strStr.Split(strDelim.ToCharArray());
                        if (strsStr.Length < 5) return new CResult("Неверное количество полей.\nВозможно, выбрана неверная кодировка файла.", false);
                        // Import expects the order BARCODE, CODE, NAME, PLACE, ADDCODE.
                        G.strBARCODE = strsStr[0].Trim();
                        G.strCODE = strsStr[1].Trim();
                        G.strNAME = strsStr[2].Trim();
                        G.strPLACE = strsStr[3].Trim();
                        G.strAddCode = strsStr[4].Trim();
                        // Lines with an empty barcode are skipped.
                        if (G.strBARCODE.Trim() != "")
                        {
                            CResult RR = sql_insert_CGOOD(G);
                            // The first insert failure other than a duplicate key ends the import
                            // with that result, before the commit.
                            if (!RR) return RR;
                        }

                    }
                }
                // Commit happens only after every line is processed; an early return skips it, and
                // the rollback in finally then discards the pending truncate and inserts.
                SQL_COMMIT(false);
            }
            catch (IOException e) { return new CResult(e.Message, false); }
            catch (Exception e) { return new CResult(e.Message, false); }
            finally { if (SR != null) SR.Close(); if (FS != null) FS.Close(); SQL_ROLLBACK(); }
            return new CResult();
        }
    }
}
