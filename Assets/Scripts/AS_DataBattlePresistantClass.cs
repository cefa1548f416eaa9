/*
 * Keeps a single copy of this object across scene loads; a later duplicate destroys its GameObject
 * in Awake.
 */
using UnityEngine;

public class AS_DataBattlePresistantClass : MonoBehaviour
{
	private static AS_DataBattlePresistantClass instance;
	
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
