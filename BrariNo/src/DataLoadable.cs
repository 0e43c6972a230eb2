/*
 * Wraps a byte array so it can be read as UTF-8 text or XML; null input to either factory yields a
 * null wrapper, not an empty one.
 */
using System.Xml.Linq;

namespace BrariNo
{
	public class DataLoadable
	{
		private byte[] _arr ;
		
		public static DataLoadable FromByteArray(byte[] arr)
		{
			if (arr == null)
				return null ;

			return new DataLoadable() { _arr = arr } ;
		}
		
		public byte[] ToByteArray()
		{
			return _arr ;
		}
			
		public static DataLoadable FromString(string str)
		{
			if (str == null)
				return null ;
			
			return DataLoadable.FromByteArray(System.Text.Encoding.UTF8.GetBytes(str)) ;
		}
		
		public string ToStr()
		{
			return System.Text.Encoding.UTF8.GetString(_arr, 0, _arr.Length) ;
		}
				
		/// <summary>
		/// Null bytes give null; otherwise the text is parsed as a whole XML document.
		/// </summary>
		public XDocument ToXml()
		{
			if (_arr == null)
				return null ;

			return Lang.StringToXml(ToStr()) ;
		}
	}
}
