/*
 * Holds a character icon prefab reference assigned in the Inspector.
 */
using UnityEngine;

public class CharListSettingClass : MonoBehaviour {

	public GameObject charIconPrefab = null;

}
