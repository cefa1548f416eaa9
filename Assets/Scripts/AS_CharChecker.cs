/*
 * Browses characters by number. CurCharID is changed by Up, Down or the inspector, and Update
 * compares it with prevCharID to call ChangeChar. ChangeChar reloads the box texture, full-body
 * texture, cut-in sprite collection and battle prefab for that number from Resources, using an
 * asset bundle only when Resources returns nothing. It then stores up to eight of the battle
 * character's animation names in anistates. The changeAni coroutine steps through those names
 * every two seconds and plays each one.
 */
using UnityEngine;
using System.Collections;

public class AS_CharChecker : MonoBehaviour {
	
	public GameObject CharBox;
	public GameObject CharFull;
	public GameObject CutIn;
	public GameObject CharID;
	public GameObject AniID;
	
	public int CurCharID = 1;
	/// <summary>
	/// Both start at 1, so Update loads nothing until CurCharID differs, for example when the
	/// inspector sets another value.
	/// </summary>
	private int prevCharID = 1;
	
	tk2dSpriteCollectionData collectionData;
	GameObject tempCollection;
	
	GameObject charPrefab = null;
	GameObject battleChar = null;
	
	int curAni = 0;
	/// <summary>
	/// Eight slots; an empty slot means no animation and is skipped by changeAni.
	/// </summary>
	string[] anistates = {string.Empty, string.Empty, string.Empty, string.Empty,
		string.Empty, string.Empty, string.Empty, string.Empty};
	
	// Use this for initialization
	void Start () {
		CharID.GetComponent<TextMesh>().text = CurCharID.ToString();
		StartCoroutine("changeAni");
	}
	
	// Update is called once per frame
	void Update () {
		// Up and Down only change the field; loading happens on the next Update, so several
		// changes in one frame load only the final id.
		if(CurCharID != prevCharID)
		{
			ChangeChar(CurCharID);
			prevCharID = CurCharID;
			CharID.GetComponent<TextMesh>().text = CurCharID.ToString();
		}
	}
	
	void ChangeChar(int i)
	{
		///CharBox///
		CharBox.GetComponent<tk2dSpriteFromTexture>().texture = null;
		// The sprite's texture is cleared first so the old texture is no longer referenced when
		// unused assets are freed.
		Resources.UnloadUnusedAssets();
		
		string uri = string.Empty;
		WWW www = new WWW(uri);
		
		// D4 pads to four digits: id 7 loads "CharBox/Box_Mon_0007".
		CharBox.GetComponent<tk2dSpriteFromTexture>().texture =
			(Texture)Resources.Load(string.Format("CharBox/Box_Mon_{0:D4}", i), typeof(Texture));
		
		if (CharBox.GetComponent<tk2dSpriteFromTexture>().texture == null && www.assetBundle != null)
		{
			CharBox.GetComponent<tk2dSpriteFromTexture>().texture =
				(Texture)Instantiate(www.assetBundle.mainAsset);

			// Unload(true) also releases the bundle's loaded assets; the sprite keeps the
			// Instantiate copy.
			www.assetBundle.Unload(true);
		}
		
		www.Dispose();
		
		CharBox.GetComponent<tk2dSpriteFromTexture>().ForceBuild();
		
		///CharFull///
		CharFull.GetComponent<tk2dSpriteFromTexture>().texture = null;
		Resources.UnloadUnusedAssets();
		
		uri = string.Empty;
		www = new WWW(uri);

		CharFull.GetComponent<tk2dSpriteFromTexture>().texture =
			(Texture)Resources.Load(string.Format("CharFull/Mon_{0:D4}_n", i), typeof(Texture));

		if(www.assetBundle != null)
		{
			if (CharFull.GetComponent<tk2dSpriteFromTexture>().texture == null)
			{
				CharFull.GetComponent<tk2dSpriteFromTexture>().texture =
					(Texture)Instantiate(www.assetBundle.mainAsset);
			}

			www.assetBundle.Unload(true);
		}
		
		www.Dispose();
		
		CharFull.GetComponent<tk2dSpriteFromTexture>().ForceBuild();
		
		///CutIn///
		if(collectionData != null)
		{
			// The previous cut-in instance is destroyed before a new collection is loaded.
			Destroy(tempCollection);
			Resources.UnloadUnusedAssets();
		}
		
		uri = string.Empty;
		www = new WWW(uri);
		
		collectionData = (tk2dSpriteCollectionData)
			Resources.Load(string.Format("CutIN/CutIn{0:D4}Spritecollection", i), typeof(tk2dSpriteCollectionData));
		
		if(www.assetBundle != null)
		{
			if (collectionData == null)
			{
				tempCollection = Instantiate(www.assetBundle.mainAsset) as GameObject;
       			collectionData = tempCollection.GetComponent<tk2dSpriteCollectionData>();
			}
			
			// Unload(false) keeps objects already loaded from the bundle, which the collection
			// instance and charPrefab still use.
			www.assetBundle.Unload(false);
		}
		
		www.Dispose();
		
		if (collectionData != null)
		{
			// Sprite names follow the same padding: id 12 selects "Cut-in_Monster0012".
			CutIn.GetComponent<tk2dSprite>().SetSprite(collectionData, "Cut-in_Monster" + i.ToString("0000"));
		}

		///BattleChar///
		if(charPrefab != null)
		{
			charPrefab = null;
			if (battleChar != null)
			{
				// The old battle character is removed before the new one is spawned, so only one
				// exists at a time.
				Destroy (battleChar);
				Resources.UnloadUnusedAssets();
			}
		}
		
		uri = string.Empty;
		www = new WWW(uri);
		
		charPrefab = 
			(GameObject)Resources.Load(string.Format("BattleChar/BattleChar{0:D4}Prefab", i), typeof(GameObject));
		
		if(www.assetBundle != null)
		{
			if (charPrefab == null)
			{
				charPrefab = (GameObject) www.assetBundle.mainAsset;
			}
			
			www.assetBundle.Unload(false);
		}
		
		www.Dispose();
		
		if(charPrefab != null)
		{
			battleChar = Instantiate(charPrefab) as GameObject;
			// Placed under the scene object named "BattleChar" at unit scale and local origin.
			battleChar.transform.parent = GameObject.Find("BattleChar").transform;
			battleChar.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			battleChar.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			
			
			Animation ani = battleChar.GetComponent<Animation>();
			
			curAni = 0;
			int aniIdx = 0;
			anistates = new string[]{string.Empty, string.Empty, string.Empty, string.Empty,
				string.Empty, string.Empty, string.Empty, string.Empty};
			
			// Only the first eight animations of a model are kept in anistates.
			foreach (AnimationState state in ani)
			{
				// Stops after eight animations; any further ones are ignored.
				if (aniIdx >= anistates.Length)
				{
					break;
				}
				anistates[aniIdx] = state.name;
				aniIdx++;
			}
			
			// curAni was reset to 0, so the first animation's name is shown.
			AniID.GetComponent<TextMesh>().text = anistates[curAni];
		}
	}
	
	public void Up()
	{
		CurCharID++;
	}
	
	public void Down()
	{
		// Neither Up nor Down is bounded: Down from 1 gives 0 and loads "Box_Mon_0000".
		CurCharID--;
	}
	
	/// <summary>
	/// With three animations, slots 3 to 7 are empty, so after slot 2 plays, five two-second ticks
	/// pass silently before slot 0 plays again.
	/// </summary>
	private IEnumerator changeAni()
	{
		while(true)
		{
			yield return new WaitForSeconds(2.0f);
		
			curAni++;
			
			if(curAni > anistates.Length - 1)
			{
				curAni = 0;
			}
			
			if(anistates[curAni] != string.Empty && (battleChar != null))
			{
				Animation ani = battleChar.GetComponent<Animation>();
				ani.Play(anistates[curAni]);
				
				AniID.GetComponent<TextMesh>().text = anistates[curAni];
			}
			
		}
	}
}
