/*
 * Plain data holders for goods, persons, document headers and document lines, plus a settings
 * class, a license holder and a database-parameter holder, all kept as public fields. XMLFile<T>
 * writes any type with a public parameterless constructor to XML and reads it back through
 * XmlSerializer. It resolves file names against the executing assembly's folder. CSETTINGSE builds
 * its default file and folder paths from that same folder.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace AlraTo
{
	///<summary>
	/// Товары
	///</summary>
	public class CGOOD
	{
		/// <summary>
		/// Every field starts as null; this type sets no defaults.
		/// </summary>
		public string strCODE;
		public string strNAME;
		public string strBARCODE;
		public string strPLACE;
	    public string strAddCode;

		public CGOOD()
		{
		}
	}
	///<summary>
	/// Персоны
	///</summary>
	public class CPERSON
	{
		public string strCODE;
		public string strNAME;

		public CPERSON()
		{
		}
	}
	///<summary>
	/// Документы
	///</summary>
	public class CDOCUMENT
	{
		public string strDOCNUMBER;
		public string strCODE;
		public string strNAME;
		public string strDESCRIPTION;
		public bool bStatus;

		public CDOCUMENT()
		{
		}
	}
	///<summary>
	/// Тело докумнтов
	///</summary>
	public class CDOCBODY
	{
		public string strDOCNUMBER;
		public string ulCODE;
		public string strNAME;
		public string strBARCODE;
		/// <summary>
		/// Quantities are doubles, so fractional amounts can be stored.
		/// </summary>
		public double dQTY;
		public double dQTYPredict;
		public string strPlace;
		public string strDescr;
        public string strAddCode;
		public double dQTYToAdd;
		public CDOCBODY()
		{
		}
	}
	/// <summary>
	/// Настройки
	/// </summary>
	[System.Serializable]
	public class CSETTINGSE
	{
		/// <summary>
		/// Each constructor default below is kept when a loaded XML file has no element for the
		/// field, because XmlSerializer runs the parameterless constructor before filling fields.
		/// </summary>
		public string sDocumentsFile;			// Файл с документами
		public string sWaresFile;				// Файл с товарами
		public ulong ulMemory;					// Занято памяти	(Мб)
		public ulong ulBattery;					// Заряд батареи	(%)
		public string sImportPath;				// Путь импорта
		public string sExportPath;				// Путь экспорта
		public string sAdmin;					// Админский код
		public bool bExportWares;				// Флаг Выгружать товары
		public bool bExportDocs;				// Флаг Выгружать документы
		public bool bExportParthners;			// Флаг Выгружать контрагентов

		public bool bImportWares;				// Флаг Загружать товары
		public bool bImportDocs;				// Флаг Загружать документы
		public bool bImportParthners;			// Флаг Загружать контрагентов

        public bool bShowAddCode;				// Флаг показывать доп. артикул

		public bool bPlace;						// Брать места из файла
		public bool bAllowChangeAuto;			// Разрешить менять разрешение смены фактического кол-ва автоматически
		public bool bAuto;						// Разрешение смены фактического кол-ва автоматически
		public double dQTYForAuto;				// Кол-во для замены
		public string sDescriptionContains;		// Подсветка строк для таблцы Заголовков содержит
		public int iActionCode;					// Код перехода

		/// <summary>
		/// Each table has a group of four strings whose semicolon-separated entries line up by
		/// position. For example, inventory has two sizes, two column names, and two show and two
		/// export flags. A column added to one string of a group needs an entry in the other three.
		/// </summary>
		public string inventory_sizes = "100;55";
		public string inventory_columns = "Штрих-код;Кол-во";
		public string inventory_columns_show = "1;1";
		public string inventory_columns_export = "1;1";

		public string barcodes_sizes = "55;100;200";
		public string barcodes_columns = "Код;Штрих-код;Наименование";
		public string barcodes_columns_show = "1;1;1";
		public string barcodes_columns_export = "1;1;1";

		public string doclist_sizes = "25;120;55;100;100";
		public string doclist_columns = "Зк.;№ док.;Код контрагента;Контрагент;Описание";
		public string doclist_columns_show = "1;1;1;1;1";
		public string doclist_columns_export = "1;1;1;1;1";

		public string review_sizes = "55;90;100;100;90;90;90;90";
		public string review_columns = "Код;Доп. артикул;Наименование;Штрих-код;Кол-во;Кол-во пр.;Разница;Место";
		public string review_columns_show = "1;1;1;1;1;1;1;1";
		public string review_columns_export = "1;1;1;1;1;1;1;1";

		public string select_sizes = "55;90;200;90";
		public string select_columns = "Код;Наименование;Штрих-код;Кол-во";
		public string select_columns_show = "1;1;1;1";
		public string select_columns_export = "1;1;1;1";

		/// <summary>
		/// Unlike the other groups, this group's first string is named newdoc_code, but it holds
		/// the same kind of entries as the sizes strings.
		/// </summary>
		public string newdoc_code = "55;200";
		public string newdoc_columns = "Код контрагента;Контрагент";
		public string newdoc_columns_show = "1;1";
		public string newdoc_columns_export = "1;1";

        /// <summary>
        /// All five font sizes start at 10 and are independent of each other.
        /// </summary>
        public int FontSizeSelect = 10;
        public int FontSizeReview = 10;
        public int FontSizeDocList = 10;
        public int FontSizeBarcodes = 10;
        public int FontSizeNewDocument = 10;
        public bool bAllowChangeForms = true;

		public CSETTINGSE()
		{
			// Both data files default to the folder that holds the running assembly, not to the
			// current working directory.
			sDocumentsFile = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Documents.db");
			sWaresFile = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Wares.db");
			ulMemory = 512;
			ulBattery = 15;
			// The import and export folders are only path strings here; nothing in this file
			// creates them.
			sImportPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Import");
			sExportPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Export");
			bPlace = false;
            sAdmin = "1";
			bExportDocs = true;
			bExportParthners = true;
			bExportWares = true;
			bImportDocs = true;
			bImportParthners = true;
			bImportWares = true;
            bShowAddCode = false;
			bAllowChangeAuto = true;
			bAuto = false;
			dQTYForAuto = 1;
			sDescriptionContains = "";
			iActionCode = 0;
		}
	}
	/// <summary>
	/// Данные по лицензии
	/// </summary>
	[System.Serializable]
	public class CLIC
	{
		public string lic;
		public CLIC()
		{
			// Set to an empty string so a fresh instance serializes with an empty element rather
			// than omitting the field.
			lic = "";
		}
	}
	
	public class CUDBParams
	{
		public string strUID;
		public string strPWD;
		public string strDBF;

		/// <summary>
		/// Without a parameterless constructor, this type cannot be used with XMLFile&lt;T&gt;,
		/// whose new() constraint requires one.
		/// </summary>
		public CUDBParams(string strUID, string strPWD, string strDBF)
		{ this.strUID = strUID; this.strPWD = strPWD; this.strDBF = strDBF; }
	}

	[System.Serializable]
	public class XMLFile<T> where T : new()
	{
		/// <summary>
		/// StreamWriter creates the file or overwrites it completely. If fileName is an absolute
		/// path, Path.Combine returns it unchanged.
		/// </summary>
		public void Save(string fileName, T t)
		{
			XmlSerializer forSave = new XmlSerializer(typeof(T));
			StreamWriter swr = new StreamWriter(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), fileName)); forSave.Serialize(swr, t); swr.Close();
		}
		public T Load(string fileName)
		{
			XmlSerializer forLoad = new XmlSerializer(typeof(T));
			// FileMode.Open throws when the file does not exist, so callers must handle a missing
			// file themselves.
			FileStream fs = new FileStream(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), fileName), FileMode.Open);
			// The T created with new is replaced by the deserialized object. If deserialization
			// throws, the stream is still closed by finally and the exception reaches the caller.
			T t = new T(); try { t = (T)forLoad.Deserialize(fs); } finally { fs.Close(); } return t;
		}
	}
}
