using UnityEngine;
using System;

public class AS_BattleResultMainClass : MonoBehaviour {
	
	public GameObject battleResultUI;
	// Use this for initialization
	void Start () {
		AS_Log.Log("Resources.UnloadUnusedAssets()");
		// Frees assets left over from the battle scene before the result UI builds its own.
		Resources.UnloadUnusedAssets();
		GC.Collect();
		battleResultUI.GetComponent<AS_BattleResultClass>().Show();
	}

	// Update is called once per frame
	void Update () {
	
	}
}
