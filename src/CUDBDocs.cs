/*
 * Wraps one UltraLite database of partners, document headers and document lines. It creates the
 * database and its tables on first open, runs the queries and edits that fill DataTables or
 * objects, and moves each table to and from delimited text files. Every database call goes through
 * the single connection ConnUL, and every write command joins the transaction held in TransUL, so
 * Open must succeed before any other call. SQL_COMMIT commits and then reopens, which starts a
 * fresh transaction; SQL_ROLLBACK discards the work and starts a new one on the same connection.
 * The text imports commit only after every line is inserted; a failing line rolls back the lines
 * inserted before it.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Windows.Forms;


using iAnywhere.Data.UltraLite;


namespace AlraTo
{
	public class CUDBDocs 
	{

		
		/// <summary>
		/// The one connection that every method uses; it is created in the constructor but only
		/// opened by Open.
		/// </summary>
		private ULConnection			ConnUL;
		/// <summary>
		/// Current transaction that every write command attaches to; it is replaced by Open,
		/// SQL_COMMIT and SQL_ROLLBACK, so callers must never keep their own reference to it.
		/// </summary>
		private ULTransaction			TransUL;
		/// <summary>
		/// This instance's own copy of the user, password and database file path, read each time
		/// Open builds the connection string.
		/// </summary>
		private CUDBParams				DBParams;



		//--------------------------------- SCRIPTS FOR CREATE OBJECTS OF DATABASE -----------------------------------/
		private string[]	strsCreateTables = new string[] {
																"CREATE TABLE " +
																"PARTHNERS( CODE VARCHAR(30), NAME VARCHAR(250), " +
																"PRIMARY KEY (CODE) )",

																"CREATE TABLE "+
																"DOCHEADER( DOCNUMBER VARCHAR(50), CODE VARCHAR(30), NAME VARCHAR(250), DESCRIPTION VARCHAR(50), STATUS BIT, PRIMARY KEY (DESCRIPTION,DOCNUMBER))",
																
																"CREATE TABLE " +
																"DOCBODY( DOCNUMBER VARCHAR(50), DESCRIPTION VARCHAR(50), PLACE VARCHAR(30), CODE VARCHAR(30), BARCODE   VARCHAR(50), NAME VARCHAR(250), QTY       NUMERIC(10,3), QTYPREDICT NUMERIC(10,3), ADDCODE VARCHAR(250), PRIMARY KEY (DESCRIPTION,DOCNUMBER,BARCODE,CODE)) ",

																"CREATE INDEX DOCNUMBERIDX " +
																"ON DOCBODY(DOCNUMBER,DESCRIPTION,PLACE,CODE) " +
																"WITH MAX HASH SIZE 32",

																"CREATE INDEX DOCBCIDX " +
																"ON DOCBODY(DOCNUMBER,DESCRIPTION,PLACE,BARCODE) " +
																"WITH MAX HASH SIZE 32"
															};
		//------------------------------------------------------------------------------------------------------------/
		

		public CUDBDocs( CUDBParams	DBParams )
		{

			// Builds a new CUDBParams from the caller's three values rather than keeping the
			// caller's object, then makes an unopened connection.
			this.DBParams	= new CUDBParams( DBParams.strUID, DBParams.strPWD, DBParams.strDBF );
			ConnUL			= new ULConnection();
		}

		/// <summary>
		/// ЗАКРЫТЬ БАЗУ
		/// </summary>
		public void Close()
		{
			// Only the connection is closed; TransUL keeps its old object until the next Open
			// assigns a new one.
			ConnUL.Close();
		}

		/// <summary>
		/// ОТКРЫТЬ БАЗУ
		/// </summary>
		public CResult Open()
		{


			// These two are used only when the database file does not exist yet and must be
			// created.
			ULConnectionParms ul_con_param;
			ULCreateParms ul_create_param;

			try
			{
				// An existing file is just opened. A missing file is created, then given its
				// tables and indexes.
				if( File.Exists( DBParams.strDBF ) ) // КОРРЕКТИРУЕМ БД
				{
					// The same connection string is built in both branches, from the stored user,
					// password and file path, with a 512K cache.
					ConnUL.ConnectionString	= String.Format( "UID={0};PWD={1};dbf={2};cache_size=512K", DBParams.strUID,DBParams.strPWD,DBParams.strDBF );
					// The State check lets Open be called on a connection that is already open
					// without opening it twice.
					if( ConnUL.State != ConnectionState.Open )
					{
						ConnUL.Open();
					}
					ConnUL.DatabaseID	= 1000;
					// Every write method attaches its commands to this transaction, so it must
					// exist before any of them runs.
					TransUL				= ConnUL.BeginTransaction();

				}
				else // СОЗДАЕМ НОВУЮ БД
				{
					// The same path is given for both the device and the desktop location, so the
					// file is created at DBParams.strDBF on either.
					ul_con_param							= new ULConnectionParms(); // СОЗД. ПАРАМЕТРЫ СОЕДИНЕНИЯ
					ul_con_param.DatabaseOnDevice			= DBParams.strDBF;
					ul_con_param.DatabaseOnDesktop			= DBParams.strDBF;
					ul_con_param.UserID						= DBParams.strUID;
					ul_con_param.Password					= DBParams.strPWD;
					ul_create_param							= new ULCreateParms();
					// The new database stores its text as UTF-8.
					ul_create_param.UTF8Encoding			= true;

					// Both parameter objects are passed as their connection-string text.
					ULDatabaseManager.CreateDatabase( ul_con_param.ToString(), ul_create_param.ToString() );

					ConnUL.ConnectionString					= String.Format( "UID={0};PWD={1};dbf={2};cache_size=512K", DBParams.strUID,DBParams.strPWD,DBParams.strDBF );
					if( ConnUL.State != ConnectionState.Open )
					{
						ConnUL.Open();
					}
					ConnUL.DatabaseID						= 1000;
					TransUL									= ConnUL.BeginTransaction();
					
					// Runs the scripts in array order: PARTHNERS, DOCHEADER and DOCBODY, then the
					// two DOCBODY indexes, which must come after their table. After each script
					// the connection is closed and Open is called again; since the file now
					// exists, that call takes the first branch and begins a new transaction. The
					// CResult of that inner Open is not checked.
					foreach( string str in strsCreateTables )
					{
						// A failing script shows a warning box inside SQL_Create and the loop goes
						// on with the next one.
						SQL_Create( str );
						Close();
						Open();
					}
					
				}

			}
			catch
				(System.Exception E )
			{
				// Any error from creating, opening or starting the transaction comes back as a
				// failed CResult carrying the exception message.
				return new CResult( E.Message, false );
			}
			return new CResult();
		}

		//---------------------------------------- UNIVERSAL METHODS FOR WORK ---------------------------------------/

		private static bool IsTableName( string strTableName )
		{
			// Guards the methods that paste a table name straight into their SQL text. Null or
			// empty gives false, and each character must be a letter, a digit or an underscore, so
			// a name such as "DOC BODY" or "A;B" is refused.
			if( strTableName == null || strTableName.Length == 0 )
			{
				return false;
			}
			foreach( char ch in strTableName )
			{
				if( !char.IsLetterOrDigit( ch ) && ch != '_' )
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// СОЗДАНИЕ ТАБЛИЦ И ИНДЕКСОВ
		/// </summary>
		private void SQL_Create( string strCommand)
		{
			try
			{
				// Runs one DDL statement from strsCreateTables inside the current transaction;
				// errors are shown in a warning box and swallowed, so the caller cannot tell that
				// a script failed.
				ULCommand cmd				= new ULCommand(strCommand, ConnUL );
				cmd.Transaction				= TransUL; 
				cmd.ExecuteNonQuery();
			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}

		}
		/// <summary>
		/// ОЧИСТКА ТАБЛИЦЫ 
		/// </summary>
		public void SQL_Trancate( string strTableName )
		{
			// A name that fails IsTableName makes the method return silently, with no message and
			// no change.
			if( !IsTableName( strTableName ) )
			{
				return;
			}
			try
			{
				using (ULCommand cmd		= ConnUL.CreateCommand())
				{
					// The table name is concatenated into the text, which is why IsTableName is
					// checked first.
					cmd.CommandText			= "TRUNCATE TABLE " + strTableName;
					cmd.Transaction			= TransUL;
					cmd.ExecuteNonQuery();
				}
			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}
		
		/// <summary>
		/// Fills DT with every row of the named table. DT is not cleared here, so the rows are
		/// added to whatever it already holds; an invalid name returns with DT untouched.
		/// </summary>
		public void SQL_Select( DataTable DT,string strTableName )
		{
			if( !IsTableName( strTableName ) )
			{
				return;
			}
			try
			{
				using (ULCommand cmd		= ConnUL.CreateCommand())
				{
					cmd.CommandText			= "SELECT * FROM " + strTableName;
					ULDataAdapter da		= new ULDataAdapter();
					da.SelectCommand		= cmd;
					da.Fill( DT ); 
				}
			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Count is changed only when the query succeeds. An invalid name, or an error shown in the
		/// warning box, leaves the caller's value as it was.
		/// </summary>
		public void SQL_Select_COUNT( string strTableName, ref ulong Count )
		{
			if( !IsTableName( strTableName ) )
			{
				return;
			}
			try
			{
				using (ULCommand cmd		= ConnUL.CreateCommand())
				{
					DataTable DT			= new DataTable("localTable");
					cmd.CommandText			= "SELECT COUNT(*) FROM " + strTableName;
					ULDataAdapter da		= new ULDataAdapter();
					da.SelectCommand		= cmd;
					da.Fill( DT );

					// COUNT(*) returns exactly one row, so cell [0][0] holds the total; it is read
					// back through its text, for example 42 becomes the ulong 42.
					Count					= ulong.Parse( DT.Rows[0][0].ToString() );
				}

			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}

		}
		
		/// <summary>
		/// ПОДТВЕРДИТЬ ИЗМЕНЕНИЯ
		/// </summary>
		public void SQL_COMMIT(bool LC)
		{

			// Commits, then closes and reopens so Open starts a new transaction. The LC argument
			// plays no part.
			TransUL.Commit();
			Close();
			Open();

		}
		/// <summary>
		/// ОТМЕНИТЬ ТРАНЗАКЦИЮ
		/// </summary>
		public void SQL_ROLLBACK()
		{

			// Unlike SQL_COMMIT, this does not reopen the connection; it starts the new
			// transaction directly on the open one.
			TransUL.Rollback();
			TransUL		= ConnUL.BeginTransaction();
		}




		/// <summary>
		/// ИЗМЕНИТЬ СТРОКУ В ТАБЛИЦЕ ТОВАРОВ
		/// </summary>
		public long SQL_Update_CDOC_B( CDOCBODY D)
		{
			
			// Stays 0 when the update throws, so a 0 return means either that no row matched or
			// that an error was shown.
			long	lResult	= 0;
			try
			{

				using (ULCommand cmd		= ConnUL.CreateCommand())
				{

					// The row is found by its four-part key of DOCNUMBER, CODE, BARCODE and
					// DESCRIPTION, and only QTY and PLACE are rewritten.
					cmd.CommandText			= "UPDATE DOCBODY SET QTY=?, PLACE =? WHERE DOCNUMBER = ? AND CODE = ? AND BARCODE = ? AND DESCRIPTION = ?";

					// The parameters are added in the same order as the ? marks in the text; when
					// the statement is edited, this order must change with it.
					cmd.Parameters.Add( "QTY",				D.dQTY	);
					cmd.Parameters.Add( "PLACE",			D.strPlace	);
					cmd.Parameters.Add( "DOCNUMBER",		D.strDOCNUMBER	);					
					cmd.Parameters.Add( "CODE",				D.ulCODE	);	
					cmd.Parameters.Add( "BARCODE",			D.strBARCODE	);	
					cmd.Parameters.Add( "DESCRIPTION",		D.strDescr	);

					

					cmd.Transaction			= TransUL;
					// Returns the number of rows changed, which is 0 or 1 because the WHERE clause
					// covers the whole DOCBODY primary key.
					lResult				= cmd.ExecuteNonQuery();

				}

			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}

			return lResult;
		}

		/// <summary>
		/// ИЗМЕНИТЬ СТРОКУ В ТАБЛИЦЕ ЗАГОЛОВКОВ ДОКУМЕНТОВ
		/// </summary>
		public long SQL_Update_DOCH( CDOCUMENT D)
		{
			
			long	lResult	= 0;
			try
			{

				using (ULCommand cmd		= ConnUL.CreateCommand())
				{
					// Only the STATUS bit of one header is changed; the header is found by its key
					// of DOCNUMBER and DESCRIPTION.
					cmd.CommandText			= "UPDATE DOCHEADER SET STATUS = ? WHERE DOCNUMBER = ? AND DESCRIPTION = ?";

					cmd.Parameters.Add( "STATUS",					D.bStatus	);
					cmd.Parameters.Add( "DOCNUMBER",				D.strDOCNUMBER	);
					cmd.Parameters.Add( "DESCRIPTION",				D.strDESCRIPTION );

					cmd.Transaction			= TransUL;
					// Returns the number of rows changed: 1 for an existing header, 0 for none.
					lResult				= cmd.ExecuteNonQuery(); 

				}

			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}

			return lResult;
		}

		/// <summary>
		/// ИМПОРТ В СПРАВОЧНИК КОНТРАГЕНТОВ
		/// </summary>
		public CResult SQL_Insert_CPERSON( CPERSON P )
		{
			// Any error, including a duplicate CODE, comes back as a failed CResult. By contrast,
			// sql_insert_CPERSON treats a duplicate as success.
			try
			{
				using (ULCommand cmd		= ConnUL.CreateCommand())
				{
					cmd.CommandText			= "INSERT INTO PARTHNERS(CODE,NAME) VALUES (?, ?)";

					cmd.Parameters.Add( "CODE",		P.strCODE		);
					cmd.Parameters.Add( "NAME",		P.strNAME	);
					
					cmd.Transaction			= TransUL;
					cmd.ExecuteNonQuery();

				}
			}
			catch
				(System.Exception  E )
			{
				return new CResult( E.Message, false );
			}

			return new CResult();
		}

		/// <summary>
		/// ЗАПИСЬ ЗАГОЛОВКА ДОКУМЕНТА В БАЗУ
		/// </summary>
		public void SQL_Insert_CDOCUMENT( CDOCUMENT D)
		{


			// There is no try here, so a failed insert such as a duplicate key throws to the
			// caller instead of being reported.
			using (ULCommand cmd			= ConnUL.CreateCommand())
			{

				cmd.CommandText				= "INSERT INTO DOCHEADER(DOCNUMBER,CODE,NAME,DESCRIPTION,STATUS) VALUES (?, ?, ?, ?, ?)";

				cmd.Parameters.Add( "DOCNUMBER",				D.strDOCNUMBER);
				cmd.Parameters.Add( "CODE",						D.strCODE);
				cmd.Parameters.Add( "NAME",						D.strNAME	);
				cmd.Parameters.Add( "DESCRIPTION",				D.strDESCRIPTION	);		
		
				// STATUS is added last to match the fifth ? in the column list.
				cmd.Parameters.Add( "STATUS",				D.bStatus	);
				
				cmd.Transaction					= TransUL;
				cmd.ExecuteNonQuery();

			}

		}

		/// <summary>
		/// ИМПОРТ СТРОКИ В ДОКУМЕНТ
		/// </summary>
		public void SQL_Insert_CDOC(CDOCBODY D)
		{
			// Inserts one line in the current transaction. A duplicate key or other error is only
			// shown in a warning box, and the caller gets no result.
			try
			{
				using (ULCommand cmd					= ConnUL.CreateCommand())
				{

					// The nine parameters below are added in the same order as the columns and ?
					// marks listed here.
					cmd.CommandText						= "INSERT INTO DOCBODY(DOCNUMBER,DESCRIPTION,PLACE,CODE,BARCODE,NAME,QTY,QTYPREDICT,ADDCODE) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)";

					cmd.Parameters.Add( "DOCNUMBER",				D.strDOCNUMBER	 );
					cmd.Parameters.Add( "DESCRIPTION",				D.strDescr	 );
					cmd.Parameters.Add( "PLACE",					D.strPlace	 );
					cmd.Parameters.Add( "CODE",						D.ulCODE  );
					cmd.Parameters.Add( "BARCODE",					D.strBARCODE  );
					cmd.Parameters.Add( "NAME"	,					D.strNAME  );
					cmd.Parameters.Add( "QTY",						D.dQTY	  );
					cmd.Parameters.Add( "QTYPREDICT",				D.dQTYPredict		 );
					cmd.Parameters.Add( "ADDCODE",					D.strAddCode		 );

					cmd.Transaction						= TransUL;
					cmd.ExecuteNonQuery();
				}
			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// УДАЛЕНИЕ ЗАГОЛОВКА ДОКУМЕНТА ИЗ БАЗЫ
		/// </summary>
		public void SQL_Delete_CDOCUMENT( string strDocNumber, string Descr)
		{
			// Deletes only the header row; the lines of the same document stay in DOCBODY unless
			// SQL_Delete_CDOC is also called.
			try
			{
				using (ULCommand cmd					= ConnUL.CreateCommand())
				{
					cmd.CommandText						= "DELETE FROM DOCHEADER WHERE DOCNUMBER = ? AND DESCRIPTION = ?";
			
					cmd.Parameters.Add( "DOCNUMBER",			strDocNumber );
					cmd.Parameters.Add( "DESCRIPTION",			Descr );


					cmd.Transaction						= TransUL;
					cmd.ExecuteNonQuery();
				}
			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}


		/// <summary>
		/// УДАЛЕНИЕ СТРОК ДОКУМЕНТА ИЗ БАЗЫ
		/// </summary>
		public void SQL_Delete_CDOC( string strDocNumber, string Descr)
		{
			// Deletes every line of one document, matched on DOCNUMBER and DESCRIPTION together,
			// and leaves the header in place.
			try
			{
				using (ULCommand cmd					= ConnUL.CreateCommand())
				{
					cmd.CommandText						= "DELETE FROM DOCBODY WHERE DOCNUMBER = ? AND DESCRIPTION = ?";
			
					cmd.Parameters.Add( "DOCNUMBER",			strDocNumber );
					cmd.Parameters.Add( "DESCRIPTION",			Descr );
					

					cmd.Transaction						= TransUL;
					cmd.ExecuteNonQuery();
				}
			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}



		/// <summary>
		/// ВЫБОРКА КОНТРАГЕНТА 
		/// </summary>
		public bool SQL_Select_PERSON(  CPERSON P ,ulong ulCode )
		{
			// Fills P from the partner whose CODE matches. It returns false, with P unchanged,
			// when no row is found or when an error was shown in the warning box.
			DataTable DT					= new DataTable();

			try
			{
				using (ULCommand cmd		= ConnUL.CreateCommand())
				{

					cmd.CommandText			= "SELECT * FROM PARTHNERS WHERE CODE = ?";
					cmd.Parameters.Add( "CODE",				ulCode);
				
					ULDataAdapter da		= new ULDataAdapter();
					da.SelectCommand		= cmd;
					da.Fill( DT ); 

					if(DT.Rows.Count == 0)
					{
						return false;
					}

					// Only the first row is read; CODE is the primary key of PARTHNERS, so at most
					// one row can match.
					P.strCODE				= DT.Rows[0]["CODE"].ToString();
					P.strNAME				= DT.Rows[0]["NAME"].ToString();
					return true;
				}
			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}


			return false;
		}

		/// <summary>
		/// ВЫБОРКА КОНТРАГЕНТОВ
		/// </summary>
		public bool SQL_Select_PERSON_PAGE(  DataTable DT , int StartAt,int Top )
		{
			

			// Fills DT with the CODE and NAME of every partner. StartAt and Top are not applied to
			// the query, so all rows come back.
			try
			{
				using (ULCommand cmd		= ConnUL.CreateCommand())
				{
					// Old rows are removed first so DT holds only this query's result; its columns
					// are kept.
					DT.Rows.Clear();

					cmd.CommandText			= "SELECT CODE,NAME FROM PARTHNERS";
				
					ULDataAdapter da		= new ULDataAdapter();
					da.SelectCommand		= cmd;
					da.Fill( DT ); 

				}
			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				// False only when the query throws; an empty table still returns true.
				return false;
			}


			return true;
		}

		/// <summary>
		/// ВЫБОРКА ДОКУМЕНТОВ
		/// </summary>
		public bool SQL_Select_DOC_PAGE( DataTable DT, int iStartAt,int iTop )
		{
			try
			{
				using (ULCommand cmd		= ConnUL.CreateCommand())
				{
					DT.Rows.Clear();

					// STATUS comes back as text, "-" for a 0 bit and "+" otherwise, and the rows
					// are ordered by STATUS and then DOCNUMBER. iStartAt and iTop are not applied.
					cmd.CommandText			= "SELECT DOCNUMBER,CODE,DESCRIPTION,NAME,(CASE STATUS WHEN 0 THEN (SELECT '-') ELSE (SELECT '+') END) AS STATUS FROM DOCHEADER ORDER BY STATUS,DOCNUMBER";
				
					ULDataAdapter da		= new ULDataAdapter();
					da.SelectCommand		= cmd;
					da.Fill( DT ); 

				}
			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return false;
			}


			return true;
		}
		

		/// <summary>
		/// ВЫБОРКА ЗАГОЛОВКА ДОКУМЕНТА
		/// </summary>
		public CResult SQL_Select_DOC(  CDOCUMENT D ,string strDocNumber, string Desc)
		{
			// Loads one header into D by its key. When there is no such header, a failed CResult
			// carries a not-found message and D is left as it was.
			DataTable DT					= new DataTable();

			try
			{
				using (ULCommand cmd		= ConnUL.CreateCommand())
				{

					cmd.CommandText			= "SELECT * FROM DOCHEADER WHERE DOCNUMBER = ? and DESCRIPTION = ?";
					cmd.Parameters.Add( "DOCNUMBER",				strDocNumber);
					cmd.Parameters.Add( "DESCRIPTION",				Desc);
				
					ULDataAdapter da		= new ULDataAdapter();
					da.SelectCommand		= cmd;
					da.Fill( DT ); 

					if(DT.Rows.Count == 0)
					{
						return new CResult(String.Format("Для номера\n[{0}]\nдокумент не найдено", strDocNumber ),false);
					}

					D.strDOCNUMBER			= DT.Rows[0]["DOCNUMBER"].ToString();
					D.strCODE				= DT.Rows[0]["CODE"].ToString();
					D.strNAME				= DT.Rows[0]["NAME"].ToString();
					// The bit is read back through its text, so only a cell whose text is "True"
					// sets bStatus; anything else, including an empty cell, gives false.
					D.bStatus				= DT.Rows[0]["STATUS"].ToString() == "True";
					D.strDESCRIPTION		= DT.Rows[0]["DESCRIPTION"].ToString();
					

				}
			}
			catch
				(System.Exception  E )
			{
				return new CResult(E.Message,false);
			}


			return new CResult();

		}

		/// <summary>
		/// КОЛИЧЕСТВО ТОВАРА В ДОКУМЕНТЕ
		/// </summary>
		public CResult SQL_Select_QTYTOTAL(  CDOCBODY D ,ref double dQTYTOTAL)
		{
			// Sums QTY over every line of one document with the same CODE, for example over
			// different barcodes; the barcode in D is not used.
			DataTable DT					= new DataTable();

			try
			{
				using (ULCommand cmd		= ConnUL.CreateCommand())
				{

					// COALESCE turns the NULL that SUM returns for no matching rows into 0, so a
					// code that is absent gives 0 rather than a parse error. For example, lines
					// with QTY 2.5 and 1 give 3.5.
					cmd.CommandText			= "SELECT COALESCE(SUM(QTY), 0) FROM DOCBODY WHERE DOCNUMBER = ? AND CODE =? AND DESCRIPTION = ?";
					cmd.Parameters.Add( "DOCNUMBER",				D.strDOCNUMBER);
					cmd.Parameters.Add( "CODE",						D.ulCODE);
					cmd.Parameters.Add( "DESCRIPTION",				D.strDescr);
				
					ULDataAdapter da		= new ULDataAdapter();
					da.SelectCommand		= cmd;
					da.Fill( DT ); 

					// The single cell is read through its text and parsed into the caller's
					// variable, which keeps its old value if this throws.
					dQTYTOTAL				= double.Parse( DT.Rows[0][0].ToString() );
					

				}
			}
			catch
				(System.Exception  E )
			{
				return new CResult(E.Message,false);
			}


			return new CResult();

		}
		
		/// <summary>
		/// ВЫБОРКА ЗАГОЛОВКОВ ДОКУМЕНТОВ
		/// </summary>
		public bool SQL_Select_DOC(  DataTable DT )
		{
			
			// Fills DT with all document headers. It returns true when at least one exists, and
			// false when none exist or an error was shown.
			try
			{
				using (ULCommand cmd				= ConnUL.CreateCommand())
				{
					DT.Rows.Clear();

					// Adding the four string columns throws when DT already has them, for example
					// on a second call with the same table; the empty catch lets the fill go on
					// with the existing columns.
					try
					{
						DataColumn		dcDOCNUMBER			=new DataColumn("DOCNUMBER",typeof( string));
						DataColumn		dcDESCRIPTION		=new DataColumn("DESCRIPTION",typeof( string));
						DataColumn		dcCODE				=new DataColumn("CODE",typeof( string ));
						DataColumn		dcNAME				=new DataColumn("NAME",typeof( string ));
						DT.Columns.Add( dcDOCNUMBER );
						DT.Columns.Add( dcDESCRIPTION );
						DT.Columns.Add( dcCODE );
						DT.Columns.Add( dcNAME );
					}catch{}

					cmd.CommandText					= "SELECT * FROM DOCHEADER ";
				
					ULDataAdapter da				= new ULDataAdapter();
					da.SelectCommand				= cmd;
					da.Fill( DT ); 

					// An empty DOCHEADER gives false even though the query succeeded.
					if(DT.Rows.Count == 0)
					{
						return false;
					} 

					return true;
				}
			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}


			return false;
		}

		
		/// <summary>
		/// ВЫБОРКА КОНТРАГЕНТОВ
		/// </summary>
		public bool SQL_Select_PERSON(  DataTable DT )
		{
			

			// Same pattern as the header list: DT is cleared and refilled with every partner, and
			// the result is false when none exist or on error.
			try
			{
				using (ULCommand cmd				= ConnUL.CreateCommand())
				{
					DT.Rows.Clear();


					cmd.CommandText					= "SELECT * FROM PARTHNERS ";
				
					ULDataAdapter da				= new ULDataAdapter();
					da.SelectCommand				= cmd;
					da.Fill( DT ); 
					if(DT.Rows.Count == 0)
					{
						return false;
					} 

					return true;
				}
			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}


			return false;
		}

		/// <summary>
		/// ВЫБОРКА СТРОК ТЕКУЩЕГО ДОКУМЕНТА
		/// </summary>
		public void SQL_Select_DOCBODY(  DataTable DT,string strDocNumber, string Descr)
		{
			// Fills DT with every line of one document, matched on DOCNUMBER and DESCRIPTION
			// together; errors leave DT cleared and show a warning box.
			try
			{
				using (ULCommand cmd				= ConnUL.CreateCommand())
				{
					DT.Rows.Clear();

					cmd.CommandText					= "SELECT * FROM DOCBODY WHERE DOCNUMBER = ? AND DESCRIPTION = ?";
				
					cmd.Parameters.Add( "DOCNUMBER",					strDocNumber);
					cmd.Parameters.Add( "DESCRIPTION",					Descr);
				
					ULDataAdapter da				= new ULDataAdapter();
					da.SelectCommand				= cmd;
					da.Fill( DT ); 

				}
			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}

		}

		/// <summary>
		/// ВЫБОРКА ОПРЕДЕЛЕННОЙ СТРОКИ ДОКУМЕНТА
		/// </summary>
		public void SQL_Select_DOCBODY(  DataTable DT,string strDocNumber, string Descr, string strBarCode)
		{
			// Narrows the document's lines to those with one barcode. Since CODE is also part of
			// the key, more than one row can come back.
			try
			{
				using (ULCommand cmd				= ConnUL.CreateCommand())
				{
					DT.Rows.Clear();

					cmd.CommandText					= "SELECT * FROM DOCBODY WHERE DOCNUMBER = ? AND BARCODE = ? AND DESCRIPTION = ?";
				
					cmd.Parameters.Add( "DOCNUMBER",					strDocNumber);
					cmd.Parameters.Add( "BARCODE",						strBarCode);
					cmd.Parameters.Add( "DESCRIPTION",					Descr);
				
					ULDataAdapter da				= new ULDataAdapter();
					da.SelectCommand				= cmd;
					da.Fill( DT ); 

				}
			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}

		
		public void SQL_Select_DOCBODY_code(  DataTable DT,string strDocNumber, string Descr, string strCode)
		{
			// Same as the barcode lookup, but matches the CODE column instead.
			try
			{
				using (ULCommand cmd				= ConnUL.CreateCommand())
				{
					DT.Rows.Clear();

					cmd.CommandText					= "SELECT * FROM DOCBODY WHERE DOCNUMBER = ? AND CODE = ? AND DESCRIPTION = ?";
				
					cmd.Parameters.Add( "DOCNUMBER",					strDocNumber);
					cmd.Parameters.Add( "CODE",							strCode);
					cmd.Parameters.Add( "DESCRIPTION",					Descr);
				
					ULDataAdapter da				= new ULDataAdapter();
					da.SelectCommand				= cmd;
					da.Fill( DT ); 

				}
			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}



		/// <summary>
		/// Keeps only the lines whose counted QTY differs from QTYPREDICT. For example, QTY 5 with
		/// QTYPREDICT 4 is returned, while 3 with 3 is not.
		/// </summary>
		public void SQL_Select_DOCBODY_DISPAR(  DataTable DT,string strDocNumber, string Descr)
		{
			try
			{
				using (ULCommand cmd				= ConnUL.CreateCommand())
				{
					DT.Rows.Clear();

					cmd.CommandText					= "SELECT * FROM DOCBODY WHERE DOCNUMBER = ? AND DESCRIPTION = ? AND QTY!=QTYPREDICT";
				
					cmd.Parameters.Add( "DOCNUMBER",					strDocNumber);
					cmd.Parameters.Add( "DESCRIPTION",					Descr);
				
					ULDataAdapter da				= new ULDataAdapter();
					da.SelectCommand				= cmd;
					da.Fill( DT ); 

				}
			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}
		
		
		/// <summary>
		/// ВЫБОРКА СТРОК ДОКУМЕНТА
		/// </summary>
		public void SQL_Select_DOCBODY_PAGE(  DataTable DT, string strDocNumber, string strDesc, int StartAt, int Top )
		{

			// StartAt and Top are not applied; every line of the document is returned.
			try
			{
				using (ULCommand cmd				= ConnUL.CreateCommand())
				{
					DT.Rows.Clear();

					// DELTA is the counted quantity minus the predicted one: QTY 5 with QTYPREDICT
					// 4 gives 1, and QTY 2 with QTYPREDICT 3 gives -1.
					cmd.CommandText					= "SELECT DOCNUMBER,PLACE,CODE,BARCODE,NAME,QTY,QTYPREDICT,ADDCODE,(QTY-QTYPREDICT) as DELTA FROM DOCBODY WHERE DOCNUMBER = ? AND DESCRIPTION = ?";
				
					cmd.Parameters.Add( "DOCNUMBER",					strDocNumber);
					cmd.Parameters.Add( "DESCRIPTION",					strDesc);
				
					ULDataAdapter da				= new ULDataAdapter();
					da.SelectCommand				= cmd;
					da.Fill( DT ); 

				}
			}
			catch
				(System.Exception  E )
			{
				MessageBox.Show(E.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}

		
		/// <summary>
		/// ИМПОРТ В СПРАВОЧНИК КОНТРАГЕНТОВ
		/// </summary>
		public CResult sql_insert_CPERSON( CPERSON P )
		{
			// Used by the text import. An error whose upper-cased message contains "PRIMARY", as
			// from a duplicate CODE, is returned as success, so an already present partner is
			// passed over and the import goes on.
			try
			{
				using (ULCommand cmd			= ConnUL.CreateCommand())
				{
					cmd.CommandText				= "INSERT INTO PARTHNERS(CODE,NAME) VALUES (?, ?)";

					cmd.Parameters.Add( "CODE",						P.strCODE		);
					cmd.Parameters.Add( "NAME",						P.strNAME		);

					cmd.Transaction					= TransUL;
					cmd.ExecuteNonQuery();
				}
			}
			catch
				(System.Exception  E )
			{
				// Any other error stops the caller's import loop, because the failed CResult is
				// returned to it.
				if( E.Message.ToUpper().Contains( "PRIMARY" ) )
				{
					return new CResult();
				}
				return new CResult(E.Message, false );
			}

			return new CResult();
		}

		/// <summary>
		/// ЗАПИСЬ ЗАГОЛОВКА ДОКУМЕНТА В БАЗУ
		/// </summary>
		public CResult sql_insert_CDOCH( CDOCUMENT D)
		{


			// Same duplicate rule as sql_insert_CPERSON: a message containing "PRIMARY" counts as
			// success, and other errors come back as a failed CResult.
			try
			{
				using (ULCommand cmd				= ConnUL.CreateCommand())
				{

					cmd.CommandText					= "INSERT INTO DOCHEADER(DOCNUMBER,CODE,NAME,DESCRIPTION,STATUS) VALUES (?, ?, ?, ?, ?)";

					cmd.Parameters.Add( "DOCNUMBER",					D.strDOCNUMBER);
					cmd.Parameters.Add( "CODE",							D.strCODE);
					cmd.Parameters.Add( "NAME",							D.strNAME	);
					cmd.Parameters.Add( "DESCRIPTION",					D.strDESCRIPTION	);
					cmd.Parameters.Add( "STATUS",						D.bStatus	);
				
					cmd.Transaction						= TransUL;
					cmd.ExecuteNonQuery();
				}
			}
			catch
				(System.Exception  E )
			{
				if( E.Message.ToUpper().Contains( "PRIMARY" ) )
				{
					return new CResult();
				}
				return new CResult(E.Message, false );
			}

			return new CResult();
		}

		/// <summary>
		/// ИМПОРТ СТРОКИ В ДОКУМЕНТ
		/// </summary>
		public CResult sql_insert_CDOCB(CDOCBODY D)
		{
			// Inserts one document line for the import. A line whose key already exists is passed
			// over as success through the same "PRIMARY" message test.
			try
			{
				using (ULCommand cmd					= ConnUL.CreateCommand())
				{

					cmd.CommandText						= "INSERT INTO DOCBODY(DOCNUMBER,DESCRIPTION,PLACE,CODE,BARCODE,NAME,QTY,QTYPREDICT,ADDCODE) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)";

					cmd.Parameters.Add( "DOCNUMBER",					D.strDOCNUMBER	 );
					cmd.Parameters.Add( "DESCRIPTION",					D.strDescr	 );
					cmd.Parameters.Add( "PLACE",						D.strPlace	 );
					cmd.Parameters.Add( "CODE",							D.ulCODE  );
					cmd.Parameters.Add( "BARCODE",						D.strBARCODE  );
					cmd.Parameters.Add( "NAME"	,						D.strNAME  );
					cmd.Parameters.Add( "QTY",							D.dQTY	  );
					cmd.Parameters.Add( "QTYPREDICT",					D.dQTYPredict		 );
					cmd.Parameters.Add( "ADDCODE",						D.strAddCode		 );

					cmd.Transaction						= TransUL;
					cmd.ExecuteNonQuery();
				}
			}
			catch
				(System.Exception  E )
			{
				if( E.Message.ToUpper().Contains("PRIMARY"))
				{
					return new CResult();
				}
				return new CResult(E.Message, false );
			}

			return new CResult();
		}


//IO METHODS


		/// <summary>
		/// ЭКСПОРТ КОНТРАГЕНТОВ
		/// </summary>
		public CResult io_txt_writePersons(string File,txtEncoding enc, txtDelimiter delim )
		{

			// The file is created, or overwritten, before the try, so an error opening it
			// propagates to the caller instead of becoming a failed CResult.
			FileStream			FS		= new FileStream( File, FileMode.Create, FileAccess.Write);
			StreamWriter		SW		= new StreamWriter(FS, Encoding.GetEncoding( (int)enc) );

			// Tab is used only for txtDelimiter.Tabs; every other value writes semicolons.
			string				strT	= txtDelimiter.Tabs == delim ? "\t": ";";

			try
			{

				using (ULCommand cmd						= ConnUL.CreateCommand())
				{
					cmd.CommandText							= "SELECT * FROM PARTHNERS";
					cmd.Transaction							= TransUL;

					using (ULDataReader	dr		= cmd.ExecuteReader())
					{
					
						while( dr.Read() )
						{

							// Writes CODE, the delimiter, then NAME. For example, code 17 and name
							// Depot with Tabs give "17<tab>Depot".
							SW.WriteLine(String.Format( "{1}{0}{2}" , strT 
								, dr["CODE"],dr["NAME"] ) );

						}
						dr.Close();
					}
				}
			}
			catch
				(System.Exception  E )
			{
				return new CResult(E.Message,false);
			}
			finally
			{
				// Runs on success and on failure, so the rows written before an error stay in the
				// file.
				SW.Flush();
				FS.Flush();
				SW.Close();
				FS.Close();
			}	

			return new CResult(); 
		}

		/// <summary>
		/// Exports only the headers whose STATUS is not 0, each as DOCNUMBER, CODE, NAME,
		/// DESCRIPTION and STATUS joined by the chosen delimiter.
		/// </summary>
		public CResult io_txt_writeDocH(string File,txtEncoding enc, txtDelimiter delim )
		{

			FileStream			FS		= new FileStream( File, FileMode.Create, FileAccess.Write);
			StreamWriter		SW		= new StreamWriter(FS, Encoding.GetEncoding( (int)enc) );

			string				strT	= txtDelimiter.Tabs == delim ? "\t": ";";

			try
			{

				using (ULCommand cmd						= ConnUL.CreateCommand())
				{
					cmd.CommandText							= "SELECT * FROM DOCHEADER WHERE STATUS <> 0";
					cmd.Transaction							= TransUL;

					using (ULDataReader	dr						= cmd.ExecuteReader())
					{
					
						while( dr.Read() )
						{
							SW.WriteLine     ( 
								String.Format( "{1}{0}{2}{0}{3}{0}{4}{0}{5}" , strT 
								                               , dr["DOCNUMBER"]
															   , dr["CODE"]
															   , dr["NAME"]
															   , dr["DESCRIPTION"]
															   , dr["STATUS"]
								     ));

						}
						dr.Close();
					}
				}
			}
			catch
				(System.Exception  E )
			{
				return new CResult(E.Message,false);
			}
			finally
			{
				SW.Flush();
				FS.Flush();
				SW.Close();
				FS.Close();
			}	

			return new CResult(); 
		}

		public CResult io_txt_writeDocB(string File,txtEncoding enc, txtDelimiter delim )
		{
			FileStream			FS			= null;
			StreamWriter		SW			= null;

			// File is used as a prefix, not a full name. The word documents, fourteen digits for
			// the current year through second, and .csv are appended to it, so each export gets a
			// new file.
			FS		= new FileStream( File + "documents" +DateTime.Now.ToString("yyyyMMddHHmmss") + ".csv", FileMode.Create, FileAccess.Write);
			SW		= new StreamWriter(FS, Encoding.GetEncoding( (int)enc) );


			// The delimiter is chosen the same way as in the other exports.
			string				strT		= txtDelimiter.Tabs == delim ? "\t": ";";

			try
			{

				using (ULCommand cmd						= ConnUL.CreateCommand())
				{

					// Reads every line of every document; ordering by DOCNUMBER keeps each
					// document's lines together in the output.
					cmd.CommandText							= "SELECT * FROM DOCBODY ORDER BY DOCNUMBER";
					cmd.Transaction							= TransUL;

					using (ULDataReader	dr						= cmd.ExecuteReader())
					{
						DataTable		DT1;


						while( dr.Read() )
						{

							using (ULCommand cmd1					= ConnUL.CreateCommand())
							{
                                DT1 = new DataTable();
                                // For each line, checks that its header exists with a nonzero
                                // STATUS. Lines whose header is missing or has a 0 status are
                                // skipped by the continue below.
                                cmd1.CommandText = "SELECT * FROM DOCHEADER WHERE STATUS <> 0 and DOCNUMBER = ? and DESCRIPTION = ?";

                                cmd1.Parameters.Add("DOCNUMBER", dr["DOCNUMBER"].ToString());
                                cmd1.Parameters.Add("DESCRIPTION", dr["DESCRIPTION"].ToString());
                                cmd1.Transaction = TransUL;

                                ULDataAdapter   da   = new ULDataAdapter();
                                da.SelectCommand = cmd1;
                                da.Fill(DT1);

                                if (DT1.Rows.Count == 0)
                                {
                                    // Leaving through continue still disposes cmd1, because it
                                    // exits the using block.
                                    continue;
                                }
                            }


							CDOCUMENT			D	= new CDOCUMENT();		
							// Reloads the same header into D to get its fields for the output
							// line. The CResult is ignored because the check above has already
							// found the header.
							SQL_Select_DOC( D, dr["DOCNUMBER"].ToString(), dr["DESCRIPTION"].ToString() );

							// Writes ten fields: PLACE, BARCODE, QTY and QTYPREDICT from the line,
							// then DOCNUMBER, CODE, NAME and DESCRIPTION from the header, the
							// status as true or false, and ADDCODE from the line. The CODE written
							// here is the header's, not the line's.
							SW.WriteLine( 
								String.Format( "{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}" 
								                , strT 
												, dr["PLACE"]
												, dr["BARCODE"]
												, dr["QTY"]
												, dr["QTYPREDICT"]
												, D.strDOCNUMBER
												, D.strCODE
												, D.strNAME
												, D.strDESCRIPTION
												, D.bStatus ? "true" : "false"
												, dr["ADDCODE"]
											  ));


						}

						dr.Close();
					}
				}
			}
			
			catch
				(System.Exception  E )
			{
				return new CResult(E.Message,false);
			}
			finally
			{
				// The null checks cover the case where neither object was created.
				if(SW!=null)
				{
					SW.Flush();
					SW.Close();
				}
				if(FS!=null)
				{

					// Closing SW also closes the FileStream under it, so these later calls on FS
					// can throw; each one sits in its own try so that throw is ignored.
					try
					{
						FS.Flush();
					}
					catch{}
					try
					{
						FS.Close();
					}
					catch{}

				}

			
			}	

			return new CResult(); 
		}

		/// <summary>
		/// ИМПОРТ КОНТРАГЕНТОВ ИЗ ТЕКСТОВОГО ФАЙЛА
		/// </summary>
		public CResult io_txt_readParthners(string strFile, txtEncoding enc, txtDelimiter delim )
		{
			// A missing file gives a failed CResult before anything in the database is touched.
			if( !File.Exists( strFile ) )
			{
				return new CResult(string.Format("Файл \n[ {0} ]\n не найден!", strFile), false );
			}


			FileStream			FS		= new FileStream( strFile, FileMode.Open, FileAccess.Read);
			StreamReader		SR		= new StreamReader(FS, Encoding.GetEncoding( (int)enc) );


			string				strT	= txtDelimiter.Tabs == delim ? "\t": ";";

			try
			{
				
				FS.Seek(0, SeekOrigin.Begin );

				string				str_line;
				string[]			arr_str;
				// One CPERSON is reused for every line, and its fields are overwritten before each
				// insert.
				CPERSON 			CP		= new CPERSON();


				// Empties PARTHNERS before reading, so the file replaces the whole partner list; a
				// truncate error only shows a warning box and the import goes on.
				SQL_Trancate( "PARTHNERS" );


				while( null != ( str_line = SR.ReadLine() ) )
				{
					// Blank or whitespace-only lines are skipped and are not counted as errors.
					if(str_line.Trim().Length == 0 )
						continue;

					// The delimiter string becomes a char array for Split; each delimiter is a
					// single character.
					arr_str		= str_line.Split( strT.ToCharArray() );

					// Fewer than two fields stops the import. Its early return still runs the
					// finally, which rolls back the lines already inserted.
					if(arr_str.Length < 2)
					{
						return new CResult("Неверное количество полей.\nВозможно выбрана неверная кодировка.", false );
					}

					// Only the first two fields are used, and any extra fields are ignored. For
					// example, the line "17;Depot" with semicolons gives code 17 and name Depot.
					CP.strCODE			= arr_str[0].Trim()	;
					CP.strNAME			= arr_str[1].Trim()	;
					CResult R			= sql_insert_CPERSON( CP		) ;
					
					// A failed CResult converts to false here, so the first insert that fails for
					// a reason other than a duplicate key ends the import.
					if( ! R )
					{
						return R;
					} 
				}
				// Commits all inserted partners. SQL_COMMIT reopens with a new transaction, so the
				// rollback in finally then discards only that new, empty one.
				SQL_COMMIT( false );
			}
			catch
				(System.IO.IOException   E )
			{
				return new CResult(E.Message,false);
			}
			catch
				(System.Exception   E )
			{
				return new CResult(E.Message,false);
			}
			finally
			{
				SR.Close();
				FS.Close();
				// Runs on every exit. After a successful commit it has nothing to undo; after an
				// early return or an exception it undoes this import's inserts, and it always
				// leaves a fresh transaction.
				SQL_ROLLBACK();
			}	
			return new CResult(); 
		}


		/// <summary>
		/// ИМПОРТ ТАБЛИЦЫ ЗАГОЛОВКОВ ДОКУМЕНТОВ ИЗ ТЕКСТОВОГО ФАЙЛА
		/// </summary>
		public CResult io_txt_readDocH(string strFile, txtEncoding enc, txtDelimiter delim )
		{
			if( !File.Exists( strFile ) )
			{
				return new CResult(string.Format("Файл \n[ {0} ]\n не найден!", strFile), false );
			}


			FileStream			FS		= new FileStream( strFile, FileMode.Open, FileAccess.Read);
			StreamReader		SR		= new StreamReader(FS, Encoding.GetEncoding( (int)enc) );

			string				strT	= txtDelimiter.Tabs == delim ? "\t": ";";

			try
			{

				// The stream has just been opened, so this seek leaves the read position at the
				// start.
				FS.Seek(0, SeekOrigin.Begin );

				string				str_line;
				string[]			arr_str;
				// One CDOCUMENT is reused for every line of the file.
				CDOCUMENT 			CD		= new CDOCUMENT();

				
				
				while( null != ( str_line = SR.ReadLine() ) )
				{

					if(str_line.Trim().Length == 0 )
						continue;

					arr_str		= str_line.Split( strT.ToCharArray() );

					// Each header line needs at least five fields: DOCNUMBER, CODE, NAME,
					// DESCRIPTION and STATUS.
					if(arr_str.Length < 5)
					{
						return new CResult("Неверное количество полей.\nВозможно выбрана неверная кодировка.", false );
					}

					CD.strDOCNUMBER			= arr_str[0].Trim()	;	
					CD.strCODE				= arr_str[1].Trim()	;	
					CD.strNAME				= arr_str[2].Trim()		;
					CD.strDESCRIPTION		= arr_str[3].Trim()		;
					// Only the exact text "1" sets the status to true; "0", "true" or an empty
					// field all give false.
					CD.bStatus				= arr_str[4].Trim() == "1"				;

					DataTable DT					= new DataTable();

					using (ULCommand cmd					= ConnUL.CreateCommand())
					{

						// Looks up the header by its key within the open transaction, so a header
						// inserted earlier from the same file is also found.
						cmd.CommandText						= "SELECT * FROM DOCHEADER WHERE DOCNUMBER = ? AND DESCRIPTION = ?";

						cmd.Parameters.Add( "DOCNUMBER",					CD.strDOCNUMBER);
						cmd.Parameters.Add( "DESCRIPTION",					CD.strDESCRIPTION);

						cmd.Transaction						= TransUL;
				
						ULDataAdapter da					= new ULDataAdapter();
						da.SelectCommand					= cmd;
						da.Fill( DT ); 

						// An existing header is reported in a warning box and skipped, and reading
						// goes on with the next line. Unlike the partner import, no table is
						// emptied first.
						if(DT.Rows.Count > 0)
						{
							MessageBox.Show(string.Format("Документ {0} уже есть в базе!",CD.strDOCNUMBER),"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
							continue;
						} 
					}

					// Any insert failure other than a duplicate key returns at once, and the
					// finally then rolls back the headers already inserted from this file.
					CResult R						= sql_insert_CDOCH( CD );
					if( ! R )
					{
						return R;
					} 
				}
				// Commit and rollback happen in the same order as in io_txt_readParthners: the
				// commit keeps the headers, and the rollback in finally clears only the new
				// transaction.
				SQL_COMMIT( false );
			}
			catch
				(System.IO.IOException   E )
			{
				return new CResult(E.Message,false);
			}
			catch
				(System.Exception   E )
			{
				return new CResult(E.Message,false);
			}
			finally
			{
				SR.Close();
				FS.Close();
				SQL_ROLLBACK();
			}	

			return new CResult();
		}


		
		/// <summary>
		/// Imports document lines from a delimited file, adding them to the existing DOCBODY rows
		/// in one transaction that is committed only when every line is accepted.
		/// </summary>
		public CResult io_txt_readDocB(string strFile,txtEncoding enc, txtDelimiter delim )
		{

			if( !File.Exists( strFile ) )
			{
				return new CResult(string.Format("Файл \n[ {0} ]\n не найден!", strFile), false );
			}


			FileStream			FS		= new FileStream( strFile, FileMode.Open, FileAccess.Read);
			StreamReader		SR		= new StreamReader(FS, Encoding.GetEncoding( (int)enc) );

			string				strT	= txtDelimiter.Tabs == delim ? "\t": ";";

			try
			{
				FS.Seek(0, SeekOrigin.Begin );

				string				str_line;
				string[]			arr_str;
				// One CDOCBODY is reused for every line, so ADDCODE is reset explicitly on each
				// line.
				CDOCBODY 			CDB		= new CDOCBODY();
				

				while( null != ( str_line = SR.ReadLine() ) )
				{
					if(str_line.Trim().Length == 0 )
						continue;

					arr_str		= str_line.Split( strT.ToCharArray() );

					// At least eight fields are required, and a ninth, ADDCODE, is optional.
					if(arr_str.Length < 8)
					{
						return new CResult("Неверное количество полей.\nВозможно выбрана неверная кодировка.", false );
					}

					// The file's field order is DOCNUMBER, CODE, BARCODE, NAME, PLACE, QTY,
					// QTYPREDICT, DESCRIPTION and optional ADDCODE, which differs from the table's
					// column order.
					CDB.strDOCNUMBER			= arr_str[0].Trim()	;	
					CDB.ulCODE					= arr_str[1].Trim()	;	
					CDB.strBARCODE				= arr_str[2].Trim()		;		
					CDB.strNAME					= arr_str[3].Trim()		;	
					CDB.strPlace				= arr_str[4].Trim()			;	
					
					try
					{
						// An empty QTY field counts as 0. Text that will not parse as a double
						// stops the import with a message naming the value, and the finally rolls
						// back the earlier lines.
						CDB.dQTY					= double.Parse(arr_str[5].Trim() == string.Empty ? "0" : arr_str[5].Trim()	)	;	
					}
					catch
					{
						return new CResult(String.Format("Неверный формат значения поля QTY ={0}", arr_str[5].Trim() ), false );
					}
					try
					{
						// QTYPREDICT follows the same rule. For example, the line
						// "D1;100;B1;Bolt;A3;5;;IN" gives QTY 5, QTYPREDICT 0, DESCRIPTION IN and
						// an empty ADDCODE.
						CDB.dQTYPredict				= double.Parse(arr_str[6].Trim() == string.Empty ? "0" : arr_str[6].Trim()	)	;
					}
					catch
					{
						return new CResult(String.Format("Неверный формат значения поля QTYPREDICT ={0}", arr_str[6].Trim() ), false );
					}
					CDB.strDescr				= arr_str[7].Trim()			;
					// Without a ninth field, ADDCODE is set to an empty string so the previous
					// line's value is not carried over.
					CDB.strAddCode				= arr_str.Length > 8 ? arr_str[8].Trim() : string.Empty			;


					// A line whose key already exists is skipped as success inside
					// sql_insert_CDOCB; any other failure ends the import.
					CResult R				= sql_insert_CDOCB( CDB );
					if( ! R )
					{
						return R;
					} 
				}
				// The commit and the rollback in finally follow the same sequence as in the other
				// two imports.
				SQL_COMMIT( false );
			}
			catch
				(System.IO.IOException   E )
			{
				return new CResult(E.Message,false);
			}
			catch
				(System.Exception   E )
			{
				return new CResult(E.Message,false);
			}
			finally
			{
				SR.Close();
				FS.Close();
				SQL_ROLLBACK();
			}	
			return new CResult(); 
		}

	}
}
