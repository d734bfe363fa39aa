namespace AlraTo
{
	///<summary>
	/// Результат операции: bResult = false, strMessage - текст ошибки
	///</summary>
	public class CResult
	{
		public string strMessage;
		public bool bResult;

		/// <summary>
		/// The default is success with an empty message.
		/// </summary>
		public CResult() : this("", true)
		{
		}
		public CResult(string strMessage, bool bResult)
		{ this.strMessage = strMessage; this.bResult = bResult; }

		/// <summary>
		/// A null CResult throws here, so every method must return an instance.
		/// </summary>
		public static implicit operator bool(CResult R)
		{
			return R.bResult;
		}
	}
	///<summary>
	/// Кодировка файлов обмена (номер кодовой страницы)
	///</summary>
	public enum txtEncoding { Windows1251 = 1251, UTF8 = 65001 }
	///<summary>
	/// Разделитель полей в файлах обмена
	///</summary>
	public enum txtDelimiter { Tabs = 0, Semicolon = 1 }
}
