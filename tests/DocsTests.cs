/*
 * Checks CUDBDocs on a new SQLite file in each test's own temp folder, so every test starts with
 * empty PARTHNERS, DOCHEADER and DOCBODY. Import loads a shared fixture of two partners, header D1
 * open and D2 done, two lines for D1 and one for D2; most tests start from it and assert imports,
 * exports, lookups and edits against those values. Each test closes the database before
 * Temp.Dispose deletes the folder.
 */
using System.Data;
using System.IO;
using Xunit;

namespace AlraTo.Tests
{
	public class DocsTests : Temp
	{
		private readonly CUDBDocs D;

		public DocsTests()
		{
			D = new CUDBDocs(Params("Documents.db"));
			Assert.True(D.Open());
		}
		private ulong Count(string strTable)
		{
			// Starts at 99 so a call that never writes the count is not mistaken for an empty
			// table.
			ulong ulCount = 99;
			D.SQL_Select_COUNT(strTable, ref ulCount);
			return ulCount;
		}
		// Партнёры в Windows-1251, заголовки через табуляцию, строки в UTF-8
		private void Import()
		{
			Assert.True(D.io_txt_readParthners(File("p.txt", "P1;ООО Ромашка\nP2;ИП Иванов\n", 1251), txtEncoding.Windows1251, txtDelimiter.Semicolon));
			// Header fields: number, partner code, partner name, description, status 0 or 1.
			Assert.True(D.io_txt_readDocH(File("h.txt", "D1\tP1\tООО Ромашка\tinv\t0\nD2\tP2\tИП Иванов\tinv\t1\n"), txtEncoding.UTF8, txtDelimiter.Tabs));
			// Line fields: number, line code, barcode, name, place, QTY, QTYPREDICT, description
			// and an optional ADDCODE, left out on the last two lines.
			Assert.True(D.io_txt_readDocB(File("b.txt", "D1;1;460;Молоко;A1;0;5;inv;M1\nD1;2;470;Хлеб;;3;3;inv\nD2;1;460;Молоко;A1;2;2;inv\n"), txtEncoding.UTF8, txtDelimiter.Semicolon));
		}

		[Fact]
		public void NewFileIsCreatedAndReopenedWithItsRows()
		{
			Assert.Equal(0UL, Count("PARTHNERS"));
			Assert.Equal(0UL, Count("DOCHEADER"));
			Assert.Equal(0UL, Count("DOCBODY"));
			Assert.True(D.SQL_Insert_CPERSON(new CPERSON { strCODE = "P1", strNAME = "A" }));
			// Committed before Close, so the reopened file must still hold the partner.
			D.SQL_COMMIT(false);
			D.Close();
			Assert.True(D.Open());
			Assert.Equal(1UL, Count("PARTHNERS"));
			D.Close();
		}

		[Fact]
		public void ImportsPartnersHeadersAndLines()
		{
			Import();
			Assert.Equal(2UL, Count("PARTHNERS"));
			Assert.Equal(2UL, Count("DOCHEADER"));
			Assert.Equal(3UL, Count("DOCBODY"));
			DataTable DT = new DataTable();
			D.SQL_Select_DOCBODY(DT, "D1", "inv", "460");
			Assert.Equal("Молоко", DT.Rows[0]["NAME"]);
			Assert.Equal("M1", DT.Rows[0]["ADDCODE"]);
			// The cell must be a decimal for this to hold, since 5m is compared as an object.
			Assert.Equal(5m, DT.Rows[0]["QTYPREDICT"]);

			// Партнёры заменяются целиком
			Assert.True(D.io_txt_readParthners(File("p.txt", "P3;ЗАО\n", 1251), txtEncoding.Windows1251, txtDelimiter.Semicolon));
			Assert.Equal(1UL, Count("PARTHNERS"));

			// Уже загруженный заголовок пропускается с предупреждением, остальные загружаются
			CResult R = null;
			// One box is expected, the warning for D2; R still succeeds and D3 is added, giving
			// three headers. This file uses semicolons where the fixture used tabs.
			Assert.Equal(1, CloseBoxes(() => R = D.io_txt_readDocH(File("h.txt", "D2;P2;ИП;inv;0\nD3;P1;ООО;inv;0\n"), txtEncoding.UTF8, txtDelimiter.Semicolon)));
			Assert.True(R);
			Assert.Equal(3UL, Count("DOCHEADER"));
			CDOCUMENT H = new CDOCUMENT();
			Assert.True(D.SQL_Select_DOC(H, "D2", "inv"));
			// D2 stays done, so the repeated row with status 0 did not overwrite it.
			Assert.True(H.bStatus);

			// A non-number in QTY fails the whole file with the field and value in the message;
			// DOCBODY still has 3 rows below, so not even the valid first D3 line was kept.
			R = D.io_txt_readDocB(File("b.txt", "D3;1;460;Молоко;;1;1;inv\nD3;2;470;Хлеб;;x;1;inv\n"), txtEncoding.UTF8, txtDelimiter.Semicolon);
			Assert.False(R.bResult);
			Assert.Contains("QTY =x", R.strMessage);
			R = D.io_txt_readDocB(File("b.txt", "D3;2;470;Хлеб;;1;y;inv\n"), txtEncoding.UTF8, txtDelimiter.Semicolon);
			Assert.Contains("QTYPREDICT =y", R.strMessage);
			Assert.False(D.io_txt_readParthners(File("none.txt"), txtEncoding.UTF8, txtDelimiter.Semicolon));
			Assert.Equal(3UL, Count("DOCBODY"));
			D.Close();
		}

		[Fact]
		public void ExportsPartnersDoneHeadersAndTheirLines()
		{
			Import();
			Assert.True(D.io_txt_writePersons(File("p.out"), txtEncoding.UTF8, txtDelimiter.Semicolon));
			Assert.Equal(new[] { "P1;ООО Ромашка", "P2;ИП Иванов" }, System.IO.File.ReadAllLines(File("p.out")));
			Assert.True(D.io_txt_writeDocH(File("h.out"), txtEncoding.UTF8, txtDelimiter.Tabs));
			// Only done headers are written: D2, with its status as True; D1 is left out.
			Assert.Equal(new[] { "D2\tP2\tИП Иванов\tinv\tTrue" }, System.IO.File.ReadAllLines(File("h.out")));
			Directory.CreateDirectory(File("out"));
			Assert.True(D.io_txt_writeDocB(File("out") + Path.DirectorySeparatorChar, txtEncoding.UTF8, txtDelimiter.Semicolon));
			string[] strsFiles = Directory.GetFiles(File("out"), "documents*.csv");
			Assert.Single(strsFiles);
			Assert.Matches(@"documents\d{14}\.csv$", strsFiles[0]);
			// One line per line of a done document: place, barcode, the two quantities (both 2
			// here), then the header's number, partner code, name, description and status as
			// lowercase true, ending with a delimiter.
			Assert.Equal(new[] { "A1;460;2;2;D2;P2;ИП Иванов;inv;true;" }, System.IO.File.ReadAllLines(strsFiles[0]));
			D.Close();
		}

		[Fact]
		public void ListsDocumentsAndReadsOneHeader()
		{
			Import();
			DataTable DT = new DataTable();
			Assert.True(D.SQL_Select_DOC_PAGE(DT, 0, 10));
			Assert.Equal("-", DT.Select("DOCNUMBER = 'D1'")[0]["STATUS"]);
			Assert.Equal("+", DT.Select("DOCNUMBER = 'D2'")[0]["STATUS"]);
			DT = new DataTable();
			Assert.True(D.SQL_Select_DOC(DT));
			Assert.Equal(2, DT.Rows.Count);
			Assert.Equal(typeof(string), DT.Columns["DOCNUMBER"].DataType);

			CDOCUMENT H = new CDOCUMENT();
			Assert.True(D.SQL_Select_DOC(H, "D1", "inv"));
			Assert.Equal("P1", H.strCODE);
			Assert.Equal("ООО Ромашка", H.strNAME);
			Assert.False(H.bStatus);
			CResult R = D.SQL_Select_DOC(H, "D9", "inv");
			Assert.False(R.bResult);
			Assert.Contains("D9", R.strMessage);
			D.Close();
		}

		[Fact]
		public void ListsPartnersAndFindsOneByCode()
		{
			Assert.True(D.SQL_Insert_CPERSON(new CPERSON { strCODE = "17", strNAME = "ООО" }));
			Assert.True(D.SQL_Insert_CPERSON(new CPERSON { strCODE = "18", strNAME = "ИП" }));
			DataTable DT = new DataTable();
			Assert.True(D.SQL_Select_PERSON_PAGE(DT, 0, 10));
			Assert.Equal(2, DT.Rows.Count);
			DT = new DataTable();
			Assert.True(D.SQL_Select_PERSON(DT));
			Assert.Equal(2, DT.Rows.Count);
			CPERSON P = new CPERSON();
			// The code is passed as a number yet finds the partner stored with text code 18.
			Assert.True(D.SQL_Select_PERSON(P, 18));
			Assert.Equal("ИП", P.strNAME);
			Assert.False(D.SQL_Select_PERSON(P, 19));
			D.Close();
		}

		[Fact]
		public void ReadsDocumentLines()
		{
			Import();
			DataTable DT = new DataTable();
			D.SQL_Select_DOCBODY(DT, "D1", "inv");
			Assert.Equal(2, DT.Rows.Count);
			D.SQL_Select_DOCBODY_code(DT, "D1", "inv", "2");
			Assert.Equal("470", DT.Rows[0]["BARCODE"]);
			// DT still held D1's two lines, so one row here means the call replaced them rather
			// than appending.
			Assert.Single(DT.Rows);
			DT = new DataTable();
			D.SQL_Select_DOCBODY_PAGE(DT, "D1", "inv", 0, 10);
			Assert.Equal(-5m, decimal.Parse(DT.Select("CODE = '1'")[0]["DELTA"].ToString()));
			DT = new DataTable();
			D.SQL_Select_DOCBODY_DISPAR(DT, "D1", "inv");
			Assert.Single(DT.Rows);
			Assert.Equal("460", DT.Rows[0]["BARCODE"]);
			double dTotal = -1;
			Assert.True(D.SQL_Select_QTYTOTAL(new CDOCBODY { strDOCNUMBER = "D1", ulCODE = "2", strDescr = "inv" }, ref dTotal));
			Assert.Equal(3, dTotal);
			Assert.True(D.SQL_Select_QTYTOTAL(new CDOCBODY { strDOCNUMBER = "D1", ulCODE = "9", strDescr = "inv" }, ref dTotal));
			Assert.Equal(0, dTotal);
			D.Close();
		}

		[Fact]
		public void EditsDocuments()
		{
			Import();
			// QTY 5 now matches QTYPREDICT and place becomes B2; one row is expected changed.
			Assert.Equal(1, D.SQL_Update_CDOC_B(new CDOCBODY { strDOCNUMBER = "D1", ulCODE = "1", strBARCODE = "460", strDescr = "inv", dQTY = 5, strPlace = "B2" }));
			Assert.Equal(1, D.SQL_Update_DOCH(new CDOCUMENT { strDOCNUMBER = "D1", strDESCRIPTION = "inv", bStatus = true }));
			D.SQL_COMMIT(false);
			DataTable DT = new DataTable();
			D.SQL_Select_DOCBODY_DISPAR(DT, "D1", "inv");
			Assert.Empty(DT.Rows);
			D.SQL_Select_DOCBODY(DT, "D1", "inv", "460");
			Assert.Equal("B2", DT.Rows[0]["PLACE"]);
			CDOCUMENT H = new CDOCUMENT();
			Assert.True(D.SQL_Select_DOC(H, "D1", "inv"));
			Assert.True(H.bStatus);

			D.SQL_Insert_CDOCUMENT(new CDOCUMENT { strDOCNUMBER = "N1", strCODE = "P1", strNAME = "ООО", strDESCRIPTION = "ord" });
			D.SQL_Insert_CDOC(new CDOCBODY { strDOCNUMBER = "N1", ulCODE = "1", strBARCODE = "460", strNAME = "Молоко", strDescr = "ord", dQTY = 1, strAddCode = "" });
			D.SQL_ROLLBACK();
			Assert.False(D.SQL_Select_DOC(H, "N1", "ord"));

			D.SQL_Delete_CDOCUMENT("D1", "inv");
			D.SQL_Delete_CDOC("D1", "inv");
			D.SQL_COMMIT(false);
			// Deleting D1's header and both its lines leaves D2's header and its one line.
			Assert.Equal(1UL, Count("DOCHEADER"));
			Assert.Equal(1UL, Count("DOCBODY"));
			D.Close();
		}
	}
}
