/*
 * Keeps a four-word identifier in persistent config under "uuid". Init loads it and replaces a
 * missing, non-array or wrongly sized value with a new four-element array. SetUuid stores a new
 * identifier and also makes its first word the ping id.
 */
using System;

namespace BrariNo
{
	public class Uuid {

		public const string UUID_PROPERTY_NAME = "uuid";

		public Uuid()
		{
			throw new Exception("Uuid is a static class");
		}
		
		public static void Init ()
		{
			//
			// Read in the UUID from persistent storage,
			//
			_uuid = Lang.ArrayFromRepr<uint>(PersistentConfig.SafeGetPropElse(UUID_PROPERTY_NAME, null) as uint[]);
			
			//
			// Didn't read in anything from storage, or got the wrong kind of uuid
			//
			
			if (_uuid != null && _uuid.Length != 4)
				_uuid = null ;
			
			if (_uuid == null)
			{
				_uuid = new uint[4] ;
			}
		}

		
		public static void SetUuid (uint[] id) 
		{
			// A wrong length is reported through Assert, but the value is still stored.
			Utils.Assert(id.Length == 4, "id must have 4 ints");
			
			_uuid = id ;
			
			uint[] uuidRepr = Lang.ArrayToRepr<uint>(_uuid) ;
					
			PersistentConfig.SetProperty (UUID_PROPERTY_NAME, uuidRepr);
			Ping.Id = _uuid[0] ;
		}
		
		public static void Cleanup ()
		{
			_uuid = null ;
		}

		private static uint[] _uuid = null ;
		public static uint[] uuid { 
			get { 
				// Asserts that Init has run; before Init, or after Cleanup, the report is sent and
				// null is returned.
				Utils.Assert(_uuid != null, "Uuid") ;
				return _uuid; 
			}
		}
		
		
		public static void TESTAPI_deleteUuid ()
		{
			PersistentConfig.DeleteProperty (UUID_PROPERTY_NAME);
			
			_uuid = new uint[4] ;
		}
		
		public static uint[] TESTAPI_uuidNoAssert { get { return _uuid; } }

		public static bool TESTAPI_isEqual (uint[] other) 
		{
			// Lengths must match before the words are compared one by one.
			if (other.Length != _uuid.Length) 
				return false ;
			
			for (int i = 0; i < _uuid.Length; ++i) 
			{
				if (_uuid[i] != other[i])
					return false ;
			}
			
			return true ;
		}

		public static bool TESTAPI_X_isEqual_Repr (uint[] id) 
		{
			return TESTAPI_isEqual(Lang.ArrayFromRepr<uint> (id));
		}
	}

}
