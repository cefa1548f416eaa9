/*
 * On Start, replaces this object with an instance of ParticleObj that takes its parent, name,
 * local position and scale, then destroys itself; with no prefab set, the object stays.
 */
using UnityEngine;

public class ParticleLink : MonoBehaviour {

	public GameObject ParticleObj = null;
	
	// Use this for initialization
	void Start () {
		if( ParticleObj == null )
		{
			return;	
		}
		
		GameObject GO = Instantiate(ParticleObj) as GameObject;
		GO.name = gameObject.name;
		
		GO.transform.parent = transform.parent;
		GO.transform.localPosition = transform.localPosition;
		GO.transform.localScale = transform.localScale;
		
		ParticleObj = null;
		Destroy(gameObject);
	}	
}
