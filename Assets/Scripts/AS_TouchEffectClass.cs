/*
 * Plays a particle at each new touch. Awake creates four hidden copies of ParticlePrefab under
 * TouchEffectLayer. On the first frame a touch appears, Update moves the next copy in rotation to
 * the touch point and restarts it; nothing more spawns until all touches lift.
 */
using UnityEngine;

public class AS_TouchEffectClass : MonoBehaviour {

	public GameObject TouchEffectLayer;
	public GameObject ParticlePrefab;
	GameObject[] ParticleObject = new GameObject[4];
	
	public tk2dCamera Cam;
	
	private bool touch = false;
	private int ParticleCount = 0;
	private Vector3 PosBuf;

	void Awake(){
		for(int i=0; i<4; i++){
			ParticleObject[i] = (GameObject)Instantiate(ParticlePrefab);
			ParticleObject[i].transform.parent = this.TouchEffectLayer.transform;
			ParticleObject[i].SetActive(false);
		}
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.touchCount == 0) {
			this.touch = false;
			return;
		}
		
		if(!this.touch){
			this.touch = true;

			Ray ray = this.Cam.ScreenCamera.ScreenPointToRay(Input.GetTouch(0).position);
			this.PosBuf = ray.origin;
			this.PosBuf.z = 0f;
			this.ParticleObject[this.ParticleCount].transform.localPosition = this.PosBuf;

			// Toggling off then on restarts a particle even while it is still playing.
			this.ParticleObject[ParticleCount].SetActive(false);
			this.ParticleObject[ParticleCount].SetActive(true);

			this.ParticleCount ++;
			// After index 3 the count wraps to 0, so a fifth touch reuses the first particle.
			if(this.ParticleCount >= 4) this.ParticleCount = 0;
		}
	}
}
