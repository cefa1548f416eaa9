/*
 * Holds an effect prefab reference assigned in the Inspector.
 */
using UnityEngine;

public class GachaEffect : MonoBehaviour {
      
	public GameObject EffectPrefab = null;
	
}
