/*
 * Checks CUDBGoods on a new Wares.db in each test's own temp folder: creation and reopening,
 * import and export, lookups by code and barcode, adding goods to document lines, place checks,
 * and commit and rollback. Add gives each good the name Товар plus its code and the ADDCODE A plus
 * its code, so asserts can predict them; Count starts at 99 so a call that never writes the count
 * is caught. Each test closes the database itself.
 */
using System.Data;
using Xunit;

namespace AlraTo.Tests
{
	public class GoodsTests : Temp
	{
		private readonly CUDBGoods G;

		public GoodsTests()
		{
			G = new CUDBGoods(Params("Wares.db"));
			Assert.True(G.Open());
		}
		private ulong Count()
		{
			ulong ulCount = 99;
			G.SQL_Select_COUNT("GOODS", ref ulCount);
			return ulCount;
		}
		private void Add(string strCode, string strBarcode, string strPlace)
		{
			G.SQL_Insert_CGOOD(new CGOOD { strCODE = strCode, strBARCODE = strBarcode, strNAME = "Товар " + strCode, strPLACE = strPlace, strAddCode = "A" + strCode });
		}

		[Fact]
		public void NewFileIsCreatedAndReopenedWithItsRows()
		{
			Assert.True(System.IO.File.Exists(File("Wares.db")));
			Assert.Equal(0UL, Count());
			Add("1", "460", "A");
			G.SQL_COMMIT(false);
			G.Close();

			Assert.True(G.Open());
			Assert.Equal(1UL, Count());
			G.Close();
		}

		[Fact]
		public void ImportReplacesGoodsSkipsRepeatsAndFailsWithoutLosingThem()
		{
			Add("9", "999", "");
			G.SQL_COMMIT(false);
			// Import fields are barcode, code, name, place, ADDCODE; the blank line is passed
			// over, the repeat of 460001 keeps the first name, and good 9 is replaced, leaving 2
			// rows.
			string strFile = File("goods.txt", "460001;1;Молоко;A1;M\r\n\r\n460002;2;Хлеб;;\r\n460001;1;Молоко снова;A1;M\r\n", 1251);
			Assert.True(G.io_txt_readGoods(strFile, txtEncoding.Windows1251, txtDelimiter.Semicolon));
			DataTable DT = new DataTable();
			Assert.True(G.SQL_Select_GOOD_barcode(DT, "460001"));
			Assert.Equal("Молоко", DT.Rows[0]["NAME"]);
			Assert.Equal(2UL, Count());

			File("bad.txt", "460003;3;Сыр;B;S\n460004;4;Короткая\n", 1251);
			CResult R = G.io_txt_readGoods(File("bad.txt"), txtEncoding.Windows1251, txtDelimiter.Semicolon);
			Assert.False(R.bResult);
			// The second line has three fields, so the file fails; Count stays 2 and code 3 from
			// the valid first line is absent, so a failed import keeps the previous goods.
			Assert.Contains("Неверное количество полей", R.strMessage);
			Assert.False(G.io_txt_readGoods(File("none.txt"), txtEncoding.Windows1251, txtDelimiter.Semicolon));
			Assert.Equal(2UL, Count());
			Assert.False(G.SQL_Select_GOOD_code(DT, "3"));
			G.Close();
		}

		[Fact]
		public void ExportWritesCodeFirst()
		{
			Add("1", "460", "A");
			Assert.True(G.io_txt_writeGoods(File("out.txt"), txtEncoding.UTF8, txtDelimiter.Tabs));
			// Export writes the code first, swapping the first two import fields.
			Assert.Equal(new[] { "1\t460\tТовар 1\tA\tA1" }, System.IO.File.ReadAllLines(File("out.txt")));
			G.Close();
		}

		[Fact]
		public void FindsByCodeOrBarcodeAndListsAll()
		{
			Add("1", "460", "A");
			Add("1", "461", "A");
			Add("2", "470", "B");
			DataTable DT = new DataTable();
			Assert.True(G.SQL_Select_GOOD_code(DT, "1"));
			// Codes are not unique: both barcodes of code 1 come back.
			Assert.Equal(2, DT.Rows.Count);
			Assert.True(G.SQL_Select_GOOD_barcode(DT, "470"));
			Assert.Equal("2", DT.Rows[0]["CODE"]);
			Assert.False(G.SQL_Select_GOOD_barcode(DT, "999"));
			DT = new DataTable();
			G.SQL_Select(DT, "GOODS");
			Assert.Equal(3, DT.Rows.Count);
			Assert.Equal(3UL, Count());
			G.Close();
		}

		[Fact]
		public void AddsEachGoodToTheDocumentLinesOnce()
		{
			Add("1", "460", "A");
			Add("1", "461", "A");
			DataTable DT = new DataTable();
			foreach (string strColumn in "DOCNUMBER DESCRIPTION PLACE CODE BARCODE NAME QTY QTYPREDICT ADDCODE".Split(' ')) DT.Columns.Add(strColumn);
			Assert.True(G.SQL_Select_GOOD_FORBODY_code("D1", DT, "1", "inv"));
			Assert.True(G.SQL_Select_GOOD_FORBODY_code("D1", DT, "1", "inv"));
			// Repeating the call adds nothing: each good appears once per document, so code 1
			// gives two rows and barcode 461 one.
			Assert.Equal(2, DT.Rows.Count);
			DT.Rows.Clear();
			Assert.True(G.SQL_Select_GOOD_FORBODY_barcode("D1", DT, "461", "inv"));
			Assert.True(G.SQL_Select_GOOD_FORBODY_barcode("D1", DT, "461", "inv"));
			Assert.Equal(1, DT.Rows.Count);
			Assert.Equal("D1", DT.Rows[0]["DOCNUMBER"]);
			Assert.Equal("A1", DT.Rows[0]["ADDCODE"]);
			G.SQL_COMMIT(false);
			G.Close();
		}

		[Fact]
		public void PlaceCheck()
		{
			Add("1", "460", "A");
			Add("2", "470", "");
			// 0 when the good is at that place, 1 when its place is empty, 2 when it is elsewhere
			// or unknown.
			Assert.Equal(0, G.SQL_Select_CheckPlaceBarcode("460", "A"));
			Assert.Equal(1, G.SQL_Select_CheckPlaceBarcode("470", "A"));
			Assert.Equal(2, G.SQL_Select_CheckPlaceBarcode("460", "B"));
			Assert.Equal(2, G.SQL_Select_CheckPlaceCode("3", "A"));
			Assert.Equal(0, G.SQL_Select_CheckPlaceCode("1", "A"));
			G.SQL_COMMIT(false);
			G.Close();
		}

		[Fact]
		public void EditsAreKeptOnCommitAndUndoneOnRollback()
		{
			Add("1", "460", "A");
			// A second insert of the same code and barcode still reports success.
			Assert.True(G.sql_insert_CGOOD(new CGOOD { strCODE = "1", strBARCODE = "460", strNAME = "again" }));
			G.SQL_COMMIT(false);
			Add("2", "470", "B");
			G.SQL_Delete_CGOOD(new CGOOD { strCODE = "1", strBARCODE = "460" });
			// Before the rollback only good 2 is left; the rollback brings back good 1 and drops
			// good 2.
			Assert.Equal(1UL, Count());
			G.SQL_ROLLBACK();
			DataTable DT = new DataTable();
			Assert.True(G.SQL_Select_GOOD_code(DT, "1"));
			Assert.False(G.SQL_Select_GOOD_code(DT, "2"));
			G.SQL_Trancate("GOODS");
			G.SQL_COMMIT(false);
			Assert.Equal(0UL, Count());
			G.Close();
		}
	}
}
