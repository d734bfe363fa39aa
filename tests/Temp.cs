/*
 * Gives each test a new folder under the system temp path, deleted with its contents on Dispose;
 * File returns a path in it, first writing the text when given, in UTF-8 unless another code page
 * is named.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace AlraTo.Tests
{
	// Временная папка теста и открытые в ней базы
	public class Temp : IDisposable
	{
		public readonly string strDir = Path.Combine(Path.GetTempPath(), "alrato-" + Guid.NewGuid().ToString("N"));

		public Temp() { Directory.CreateDirectory(strDir); }

		public string File(string strName, string strText = null, int iCodePage = 65001)
		{
			string strPath = Path.Combine(strDir, strName);
			if (strText != null) System.IO.File.WriteAllText(strPath, strText, Encoding.GetEncoding(iCodePage));
			return strPath;
		}
		public CUDBParams Params(string strName) { return new CUDBParams("dba", "sql", File(strName)); }

		// Закрывает окна сообщений, которые покажет action; возвращает их число
		public static int CloseBoxes(Action action)
		{
			int iClosed = 0;
			using (Timer T = new Timer { Interval = 200 })
			{
				// The forms timer ticks only while a message loop runs, such as a modal box shown
				// during action; each tick closes every open form and counts it.
				T.Tick += delegate
				{
					for (int i = Application.OpenForms.Count - 1; i >= 0; i--) { Application.OpenForms[i].Close(); iClosed++; }
				};
				T.Start();
				action();
			}
			return iClosed;
		}
		public void Dispose() { Directory.Delete(strDir, true); }
	}
}
