/*
 * Static lookups into AS_StringTable's stringMap. s uses the id as given, while sys adds 1300000,
 * so sys(5) reads 1300005. Both return an empty string when the id is missing.
 */
using UnityEngine;

public class ST : MonoBehaviour {
	void Start () {}
	
	public static string sys(int strnum) {
		string str;
		if( AS_StringTable.Instance.stringMap.TryGetValue(1300000+strnum, out str) )
		return str;
		
		return string.Empty;
	}
	
	public static string s(int strnum) {
		string str;
		if( AS_StringTable.Instance.stringMap.TryGetValue(strnum, out str) )
		return str;

		return string.Empty;
	}
}
