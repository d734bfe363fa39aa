/*
 * Round-trips CSETTINGSE and CLIC through XMLFile, which places a bare file name beside the
 * assembly that holds CSETTINGSE; each test instance uses a random name and Dispose deletes that
 * file.
 */
using System;
using System.IO;
using Xunit;

namespace AlraTo.Tests
{
	public class SettingsTests : IDisposable
	{
		private readonly string strName = "alrato-" + Guid.NewGuid().ToString("N") + ".xml";
		private readonly string strDir = Path.GetDirectoryName(typeof(CSETTINGSE).Assembly.Location);

		[Fact]
		public void SettingsAreSavedAndLoadedBesideTheLibrary()
		{
			CSETTINGSE S = new CSETTINGSE();
			// Default database and exchange paths sit in that same folder.
			Assert.Equal(Path.Combine(strDir, "Documents.db"), S.sDocumentsFile);
			Assert.Equal(Path.Combine(strDir, "Wares.db"), S.sWaresFile);
			Assert.Equal(Path.Combine(strDir, "Import"), S.sImportPath);
			Assert.Equal(Path.Combine(strDir, "Export"), S.sExportPath);

			S.bAuto = true; S.dQTYForAuto = 2.5; S.sAdmin = "7";
			new XMLFile<CSETTINGSE>().Save(strName, S);
			Assert.True(File.Exists(Path.Combine(strDir, strName)));
			CSETTINGSE L = new XMLFile<CSETTINGSE>().Load(strName);
			Assert.True(L.bAuto);
			Assert.Equal(2.5, L.dQTYForAuto);
			Assert.Equal("7", L.sAdmin);
			Assert.Equal(S.sWaresFile, L.sWaresFile);

			// A missing file throws FileNotFoundException, the case Program catches to write
			// defaults.
			Assert.Throws<FileNotFoundException>(() => new XMLFile<CSETTINGSE>().Load("none-" + strName));
		}

		[Fact]
		public void LicenceDataIsSavedAndLoaded()
		{
			new XMLFile<CLIC>().Save(strName, new CLIC { lic = "AB-12" });
			Assert.Equal("AB-12", new XMLFile<CLIC>().Load(strName).lic);
		}

		public void Dispose() { File.Delete(Path.Combine(strDir, strName)); }
	}
}
