/*
 * Static wrapper over the application's isolated storage settings. Every accessor calls initialize
 * first. When the store cannot be opened, each accessor returns a neutral value instead of
 * throwing: zero, false, an empty list, null or the given default.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace BrariNo
{
	public class PersistentConfig
	{
		static IsolatedStorageSettings _data;
		
		public PersistentConfig()
		{
			Utils.ReportError("PersistentConfig: is an all-static class");
		}

		static bool initialize()
		{
			// The store is cached once obtained; after a failure _data stays null, so the next
			// call tries again.
			if (_data == null)
			{
				try
				{
					_data = IsolatedStorageSettings.ApplicationSettings;
				}
				catch (Exception)
				{
					return false;
				}
			}
			return true;
		}

		public static int size
		{
			get
			{
				if (!initialize())
				{
					return 0;
				}
				return _data.Count;
			}
		}

		public static bool HasProperty(string vname)
		{
			if (!initialize())
			{
				return false;
			}
			return _data.Contains(vname);
		}

		public static List<string> EnumProperties()
		{
			List<string> vnames = new List<string>();
			if (!initialize())
			{
				return vnames;
			}
			foreach (string vn in _data.Keys) 
			{
				vnames.Add(vn);
			}
			return vnames;
		}

		public static object GetProperty(string vname)
		{
			if (!initialize())
			{
				return null;
			}
			return _data[vname];
		}
	
		/*
		 * Does PersistentConfig require us to serialize function pointers into/out of memory? I don't believe so.
		 */
		public static object SafeGetPropElse(string key, object deflt) 
		{
			if (!initialize())
			{
				return deflt ;
			}
			if (_data.Contains(key)) {
				return _data[key];
			}
			return deflt;
		}

		public static bool SetProperty(string vname, object val)
		{
			try
			{
				if (!initialize())
				{
					return false;
				}
				_data [vname] = val;
				// Reports success by checking that the key is present afterwards; an exception
				// from the assignment also gives false.
				return _data.Contains(vname);
			}
			catch (Exception)
			{
				return false;
			}
		}
		
		public static bool DeleteProperty(string vname)
		{
			if (!initialize())
			{
				return false;
			}
			// False both when the store is unavailable and when the key was absent.
			return _data.Remove(vname);
		}
	}
}
