using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;

/* C# doesn't suffer from most of the problems of JS wrt's to C3's
 * language abstractions library (Lang.*). So this class is partially empty.
 */

namespace BrariNo
{
	public class Lang
	{
		/*
		 * For generic per-char iteration of a string. Static type declaration equivalent to IEnumerable<char>
		 */
		public static char[] StringEnumerator(string s)
		{
			return s.ToCharArray();
		}
		
		/* This in C3 creates a new array of the right JS type corresponding to the C++ type of its
		 * elements.
		 */
		public static T[] ArrayFromRepr<T>(T[] repr)
		{
			return repr ;
		}

		public static T[] ArrayToRepr<T>(T[] a)
		{
			return a ;
		}

		public static List<T> ListFromRepr<T>(List<T> repr)
		{
			return repr ;
		}

		public static List<T> ListToRepr<T>(List<T> l)
		{
			return l ;
		}

		public static Dictionary<T,S> DictionaryFromRepr<T,S>(object repr)
		{
			if (repr == null)
				return null ;

			if (repr is Dictionary<T,S>)
				return repr as Dictionary<T,S> ;

			return null ;
		}

		public static Dictionary<string,S> StringDictionaryToRepr<S>(Dictionary<string,S> dict)
		{
			// No real action needed here; no types to maintain across languages	
			return dict;
		}
		
		public static void AddHandler(System.EventHandler ev, Action handler)
		{
			// Event handling is very dyno.. so ignore
		}
		
		public static XDocument StringToXml(string str)
		{
			return XDocument.Parse(str);
		}
		
		public static string XmlToString(XDocument oxml)
		{
			return oxml.ToString() ;
		}
	}

	public static class LangExtensions
	{
		/* Does nothing: lets a value be named where it is deliberately left unused.
		 */
		public static void NullOp(this object o)
		{
		}
	}
}
