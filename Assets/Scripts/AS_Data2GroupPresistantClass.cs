/*
 * Keeps one copy of this object across scene loads; any later copy destroys its own GameObject in
 * Awake.
 */
using UnityEngine;

public class AS_Data2GroupPresistantClass : MonoBehaviour
{
	private static AS_Data2GroupPresistantClass instance;
	
	void Awake ()
	{
		if (instance != null && instance != this)
		{
			Destroy(this.gameObject);
			return;
		}
	    DontDestroyOnLoad(gameObject);
		instance = this;
	}
	
}
