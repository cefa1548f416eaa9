/*
 * Sets this object's TextMesh text from ST.s for StringID, turning literal "\n" sequences into
 * line breaks.
 */
using UnityEngine;

public class StringMeshMapper : MonoBehaviour 
{
	public int StringID;
	public int EndStringID;
	TextMesh tm;

	void Awake()
	{
		if( EndStringID > 0 )
		{
			// The integer Random.Range excludes its upper bound, so the +1 makes EndStringID
			// itself a possible pick.
			StringID = Random.Range(StringID,EndStringID + 1);
		}
		GetComponent<TextMesh>().text = ST.s(StringID).Replace("\\n","\n");
	}
}
