/*
 * Holds script-visible content metadata and normalises it before use. clone copies fields by name
 * from an arbitrary object, then sanitizeData trims the object id and every tag name and value,
 * prefixes reserved "c3." values with an underscore, and cuts them to MAX_PARAMETER_LENGTH
 * characters. Problems are logged without a ping. The cleaned result is traced unless the id is
 * the global session id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Browser;

namespace BrariNo
{
	[ScriptableType] 
	public class FennoniaContentInfo 
	{
		public const int MAX_PARAMETER_LENGTH = 128;

		public string objectId;
		public Dictionary<string,string> tags;
		public List<string> candidateResources;
		public bool resourceSelection;
		public Dictionary<string,string> monitoringOptions ;
		
		public FennoniaContentInfo(string pObjectId, List<string> pCandidateResources, Dictionary<string,string> pTags) 
		{
			objectId = pObjectId;
			tags = pTags;
			candidateResources = pCandidateResources;
			resourceSelection = false;
		}
		
		public void sanitizeData() 
		{				
			objectId = sanitizeString(objectId, "Null title", true, "objectId");
				
			//
			// Default is empty dictionary
			//
			if (tags == null) 
			{ 
				tags = new Dictionary<string,string>()  ;
			}
			
			// Keys are copied first because the dictionary is changed inside the loop; a renamed
			// key overwrites any existing entry with the same cleaned name.
			List<string> tagNames = new List<string>();
			foreach(string key in tags.Keys)
			{
				tagNames.Add(key) ;
			}
			
			foreach (string t in tagNames)
			{
				string n = sanitizeString(t, "null", false, "tag name") ;
				string v = sanitizeString(tags[t], "null", false, "tag value");
				if (n != t)
				{
					tags.Remove(t) ;
					tags[n] = v ;
				}
				
				if (v != tags[n]) 
				{
					tags[n] = v ;
				}
				
			}
			
			if (objectId != Utils.GLOBAL_SESSION_OBJECT_ID)
				Trace.Info("FennoniaContentInfo:" , "user input=" + toTrace() ); 
					
		}
		
		private static string sanitizeString(object s, string defaultVal, bool allowC3GlobalObjectId, string name) 
		{
			if (s == null)
			{
				Utils.ReportErrorContinue("FennoniaContentInfo: " + name + " is null", false);
				s=defaultVal ;
			}
				
			string so = s.ToString();
			so = so.Trim();
			
			// Only the object id may keep the global session id unchanged; a tag named "c3.global"
			// still gets the prefix.
			if (!(allowC3GlobalObjectId && (so == Utils.GLOBAL_SESSION_OBJECT_ID)))
			{
				if (so.Length >= 3 && so.Substring(0,3) == "c3.")
				{
                     Utils.ReportErrorContinue("FennoniaContentInfo: " + name + " is reserved IGNORE:" + so, false );
					so = "_" + so ;
				}
			}
			// Runs after prefixing, so a 128-character "c3." value grows to 129 and is cut back to
			// 128.
			if (so.Length > MAX_PARAMETER_LENGTH)
			{
				Utils.ReportErrorContinue("FennoniaContentInfo: " + name + " is too long IGNORE:" + so, false );
				so = so.Substring(0,MAX_PARAMETER_LENGTH) ;
			}
					
			return so ;
		}
		
		
	
		private string toTrace()
		{
			string str ;
			str = "{ objectId=\"" + objectId  + "\"\n   resourceSelection=" + resourceSelection + "\n   candidateResources=[" ;
			
			if (candidateResources != null)
				foreach ( string tn in candidateResources)
					str +=  tn + ", "; 
			
			str += "]\n    tags={";
            foreach (KeyValuePair<string, string> te in tags)
            {
					str += te.Key + "=\"" + te.Value + "\", " ;
			}
            str += "}\n   };";
			
			
			return str ;
		}
		
		public static FennoniaContentInfo clone (object from)
		{
			// Fields of the wrong type come back null from the as-casts. sanitizeData then
			// substitutes "Null title" for the id and an empty tag dictionary, while
			// candidateResources and monitoringOptions stay as read.
			string objectId = Reflection.GetField("objectId", from) as string ;
			Dictionary<string,string> tags = Reflection.GetField("tags", from) as Dictionary<string,string> ;
			List<string> candidateResources = Reflection.GetField("candidateResources", from) as List<string> ;
			
			FennoniaContentInfo cci = new FennoniaContentInfo(objectId, candidateResources, tags);
			cci.monitoringOptions = Reflection.GetField("monitoringOptions", from) as Dictionary<string,string> ;
			
			
			object resourceSelection = Reflection.GetField("resourceSelection", from);
			// Anything other than a boxed bool leaves the constructor's false in place.
			if (resourceSelection != null && (resourceSelection is bool))
			    cci.resourceSelection = (bool) resourceSelection ;
			
			cci.sanitizeData();
			
			return cci ;	
		}
		
	}
}
