/*
 * Runs one exchange pass: loads settings.xml, or saves one with the defaults when it is missing,
 * opens the goods and documents databases it names, runs the enabled imports and prints the row
 * count of each table. With exactly four arguments it finds the barcode in the goods, records the
 * quantity on that document line, marks the header done, commits and lists the lines that still
 * differ. It then runs the enabled exports and closes both databases. Open, import and export
 * results go through Print, so a failed step shows its message and the run goes on.
 */
using System;
using System.Data;
using System.IO;

namespace AlraTo.Example
{
	// Пример вызывающей стороны: настройки, обе базы, импорт, учёт одной строки документа, экспорт
	public static class Program
	{
		private static void Print(string strWhat, CResult R)
		{
			// CResult converts to bool through bResult, so the message is printed only on failure.
			Console.WriteLine("{0}: {1}", strWhat, R ? "OK" : R.strMessage);
		}

		public static int Main(string[] args)
		{
			// 1. Настройки рядом с программой
			XMLFile<CSETTINGSE> XF = new XMLFile<CSETTINGSE>();
			CSETTINGSE S;
			// Only a missing file falls back to defaults; any other exception from Load is not
			// caught.
			try { S = XF.Load("settings.xml"); Console.WriteLine("settings.xml loaded"); }
			catch (FileNotFoundException) { S = new CSETTINGSE(); XF.Save("settings.xml", S); Console.WriteLine("settings.xml saved with the defaults"); }

			// 2. Базы товаров и документов
			CUDBGoods G = new CUDBGoods(new CUDBParams("dba", "sql", S.sWaresFile));
			CUDBDocs D = new CUDBDocs(new CUDBParams("dba", "sql", S.sDocumentsFile));
			Print("open " + S.sWaresFile, G.Open());
			Print("open " + S.sDocumentsFile, D.Open());

			// 3. Импорт
			if (S.bImportWares) Print("import goods.txt", G.io_txt_readGoods(Path.Combine(S.sImportPath, "goods.txt"), txtEncoding.UTF8, txtDelimiter.Semicolon));
			if (S.bImportParthners) Print("import partners.txt", D.io_txt_readParthners(Path.Combine(S.sImportPath, "partners.txt"), txtEncoding.UTF8, txtDelimiter.Semicolon));
			if (S.bImportDocs)
			{
				Print("import docheaders.txt", D.io_txt_readDocH(Path.Combine(S.sImportPath, "docheaders.txt"), txtEncoding.UTF8, txtDelimiter.Semicolon));
				Print("import docbodies.txt", D.io_txt_readDocB(Path.Combine(S.sImportPath, "docbodies.txt"), txtEncoding.UTF8, txtDelimiter.Semicolon));
			}
			ulong ulCount = 0;
			G.SQL_Select_COUNT("GOODS", ref ulCount);
			Console.WriteLine("GOODS: {0}", ulCount);
			foreach (string strTable in new string[] { "PARTHNERS", "DOCHEADER", "DOCBODY" })
			{
				D.SQL_Select_COUNT(strTable, ref ulCount);
				Console.WriteLine("{0}: {1}", strTable, ulCount);
			}

			// 4. Учёт количества по штрих-коду: DOCNUMBER DESCRIPTION BARCODE QTY
			if (args.Length == 4)
			{
				DataTable DT = new DataTable();
				// Returns false when no good has this barcode; otherwise DT holds the good's row,
				// read below from Rows[0].
				if (!G.SQL_Select_GOOD_barcode(DT, args[2]))
				{
					Console.WriteLine("barcode {0} is not in the goods: nothing recorded", args[2]);
				}
				else
				{
					Console.WriteLine("goods {0} {1}", DT.Rows[0]["CODE"], DT.Rows[0]["NAME"]);
					// Code and place come from the goods row, not the arguments; double.Parse
					// follows the current culture and throws on a QTY that is not a number, before
					// anything is written.
					CDOCBODY B = new CDOCBODY { strDOCNUMBER = args[0], strDescr = args[1], strBARCODE = args[2], ulCODE = DT.Rows[0]["CODE"].ToString(), strPlace = DT.Rows[0]["PLACE"].ToString(), dQTY = double.Parse(args[3]) };
					Console.WriteLine("lines recorded: {0}", D.SQL_Update_CDOC_B(B));
					Console.WriteLine("documents done: {0}", D.SQL_Update_DOCH(new CDOCUMENT { strDOCNUMBER = args[0], strDESCRIPTION = args[1], bStatus = true }));
					D.SQL_COMMIT(false);
					D.SQL_Select_DOCBODY_DISPAR(DT, args[0], args[1]);
					Console.WriteLine("lines still differing: {0}", DT.Rows.Count);
					foreach (DataRow R in DT.Rows) Console.WriteLine("  {0} {1} {2}: {3} of {4}", R["CODE"], R["BARCODE"], R["NAME"], R["QTY"], R["QTYPREDICT"]);
				}
			}

			// 5. Экспорт
			Directory.CreateDirectory(S.sExportPath);
			if (S.bExportParthners) Print("export partners.txt", D.io_txt_writePersons(Path.Combine(S.sExportPath, "partners.txt"), txtEncoding.UTF8, txtDelimiter.Semicolon));
			if (S.bExportDocs)
			{
				Print("export docheaders.txt", D.io_txt_writeDocH(Path.Combine(S.sExportPath, "docheaders.txt"), txtEncoding.UTF8, txtDelimiter.Semicolon));
				// Gets a folder ending in the separator, not a file name: the method names the
				// file documents plus a 14-digit stamp and .csv, as DocsTests checks.
				Print("export documents<time>.csv", D.io_txt_writeDocB(S.sExportPath + Path.DirectorySeparatorChar, txtEncoding.UTF8, txtDelimiter.Semicolon));
			}
			if (S.bExportWares) Print("export goods.txt", G.io_txt_writeGoods(Path.Combine(S.sExportPath, "goods.txt"), txtEncoding.UTF8, txtDelimiter.Semicolon));

			// 6. Закрытие баз
			G.Close();
			D.Close();
			return 0;
		}
	}
}
