/*
 * Plays a scripted story scene: the script is split into pages at "/p", each page's inline
 * commands (/Name, /m[...], /bg[...], /c[...], /clear[...], /ss[...]) are carried out and removed
 * from the text, then the remaining text is typed out one character at a time on TextMeshStory.
 * The StartDrama overloads and StartDramaByString activate StoryLayer, store the callback in scb
 * and start the AVGParse coroutine. StoryButtonDown and StoryButtonUp drive page advance and
 * typing speed while it runs. Objects the commands create are named "BG", "TachiS1".."TachiS3" and
 * "TachiSS1".."TachiSS3", so later commands and OnDestroy find them again with GameObject.Find.
 * Start must have resolved TextMeshStory before any text is typed.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;
using Holoville.HOTween;
using SmoothMoves;

public class AS_Drama : MonoBehaviour
{
	public GameObject StoryLayer = null;
	public delegate void scriptCB();
	/// <summary>
	/// Callback of the most recent start call. SkipButtonDown invokes this field, while AVGParse
	/// invokes the copy it was started with.
	/// </summary>
	scriptCB scb = null;
	public TextMesh TextMeshStory;
	public UIFadeInOut StoryFadeInOut = null;
	/// <summary>
	/// Set by AVGParse after each typed character and cleared by StoryButtonDown. A page with no
	/// characters never sets it, so it moves on without waiting.
	/// </summary>
	bool storyScriptWaitButton = false;
	float StorySpeed = 100f;
	/// <summary>
	/// Seconds between typed characters. While the story button is held it is divided by 32, for
	/// example 0.08 / 32 = 0.0025 s.
	/// </summary>
	float charWait = 0.08f;

	/// <summary>
	/// Script id used by the parameterless StartDrama.
	/// </summary>
	public int DramaID = 5001;

	void Start()
	{
		if (StoryLayer == null)
		{
			AS_Log.Error("StoryLayer not set!");
			return;
		}
		
		// Both lookups expect a child named "Text" under StoryLayer and reuse the same object for
		// the text and its fader.
		TextMeshStory = StoryLayer.transform.Find("Text").GetComponent<TextMesh>();
		StoryFadeInOut = StoryLayer.transform.Find("Text").GetComponent<UIFadeInOut>();
		TextMeshStory.lineSpacing = 1.5f;
	}

	void OnDestroy()
	{
		// Each tk2d sprite made by CreateFromTexture refers to a generated sprite collection on
		// its own GameObject, so that object is destroyed along with the sprite.
		GameObject tmpbg = GameObject.Find("Story/BG");
		if (tmpbg != null)
		{
			GameObject tmpbgd = tmpbg.GetComponent<tk2dSprite>().Collection.GetComponent<tk2dSpriteCollectionData>().gameObject;
			Destroy(tmpbgd);
			Destroy(tmpbg);
		}
		
		for (int i = 1; i <= 3; i++)
		{
			tmpbg = GameObject.Find("TachiS" + i);
			if (tmpbg != null)
			{
				GameObject tmpbgd = tmpbg.GetComponent<tk2dSprite>().Collection.GetComponent<tk2dSpriteCollectionData>().gameObject;
				Destroy(tmpbgd);
				Destroy(tmpbg);
			}
		}
		
		// TachiSS objects are instantiated prefabs without a generated collection, so only the
		// object itself is destroyed.
		for (int i = 1; i <= 3; i++)
		{
			tmpbg = GameObject.Find("TachiSS" + i);
			if (tmpbg != null)
			{
				Destroy(tmpbg);
			}
		}
	}
	
	/// <summary>
	/// The script key is 1500000 + id, so the default DramaID 5001 reads key 1505001. Escaped "\n"
	/// sequences in the text become real line breaks.
	/// </summary>
	public void StartDrama(int id, scriptCB cb)
	{
		StoryLayer.SetActive(true);
		scb = cb;

		try
		{
			string str = ST.s(1500000+id);
			StartCoroutine(AVGParse(str.Replace("\\n","\n"), cb));
		}
		catch(Exception e)
		{
			AS_Log.Error("Exception:"+e.ToString());
			TextMeshStory.text = string.Empty;
		}
	}
	
	public void StartDramaByString(string str, scriptCB cb)
	{
		StoryLayer.SetActive(true);
		scb = cb;
		
		try
		{
			// Real newlines are removed before escaped ones are converted, so only "\n" written as
			// two characters ends up as a line break.
			str = str.Replace("\n", string.Empty);
			str = str.Replace("\\n","\n");
			StartCoroutine(AVGParse(str, cb));
		}
		catch(Exception e)
		{
			AS_Log.Error("Exception:"+e.ToString());
			TextMeshStory.text = string.Empty;
		}
	}

	/// <summary>
	/// Same as the two-argument StartDrama, but the key base is supplied by the caller as offset.
	/// </summary>
	public void StartDrama(int offset, int id, scriptCB cb)
	{
		StoryLayer.SetActive(true);
		scb = cb;
		
		try
		{
			string str = ST.s(offset+id);
			StartCoroutine(AVGParse(str.Replace("\\n","\n"), cb));
		}
		catch(Exception e)
		{
			AS_Log.Error("Exception:"+e.ToString());
			TextMeshStory.text = string.Empty;
		}
	}
	
	public void StartDrama()
	{
		// No callback is passed, so reaching the end of the script or pressing skip calls nothing.
		StartDrama(DramaID, null);
	}

	/// <summary>
	/// Clearing the flag releases the wait at the end of the current page, and the divide speeds up
	/// typing until StoryButtonUp multiplies by the same factor.
	/// </summary>
	public void StoryButtonDown()
	{
		storyScriptWaitButton = false;
		charWait = charWait/32;
	}
	
	public void StoryButtonUp()
	{
		// Restores the speed only when it is paired with an earlier StoryButtonDown. Unpaired
		// calls leave charWait scaled by 32.
		charWait = charWait*32;
	}

	/// <summary>
	/// The coroutine is not stopped here, so the stored callback runs while AVGParse may still be
	/// typing.
	/// </summary>
	public void SkipButtonDown()
	{
		if (scb != null)
			scb();
	}
	
	IEnumerator AVGParse(string str, scriptCB callback)
	{
		// Every "/p" ends a page. For example, "Hi/pBye" gives two pages, "Hi" and "Bye", each
		// handled in turn.
		string[] scriptArr = str.Split(new string[] { "/p" }, StringSplitOptions.None);
		
		int count = 0;
		while (count < scriptArr.Length)
		{
			int cnt = 0;
			// Each pass handles the first match of each command type and removes it, and the loop
			// repeats while any '/' remains. A slash that no handler removes keeps the loop going
			// until the cap of 50 passes below.
			while (scriptArr[count].Contains("/"))
			{
				if (scriptArr[count].Contains("/Name"))
				{
					// Replaces every "/Name" with the player's name, so its slash no longer keeps
					// the loop running.
					scriptArr[count] = scriptArr[count].Replace("/Name", AS_GlobalData.Instance.playerData.playerName);
				}
				if (scriptArr[count].Contains("/m["))
				{
					// Group 1 is a Resources path for the music clip.
					Match tmp = Regex.Match(scriptArr[count], @"\/m\[([^\]]*)\]");
					if (tmp.Success)
					{
						GameObject spt = GameObject.FindGameObjectWithTag("MainCamera");
						if (null != spt)
						{
							AudioSource src = spt.GetComponent<AudioSource>();	
							// When a clip is already assigned, the volume is tweened to 0 over 0.5
							// s and the clip is stopped. The volume is then put back so the new
							// clip starts at the old level.
							AudioClip oldbgm = src.audio.clip;
							if (null != oldbgm)
							{
								float oldbgmvol = src.volume;
								HOTween.To(src, 0.5f, new TweenParms().Prop("volume", 0f));
								yield return new WaitForSeconds(0.5f);
								oldbgm = null;
								src.audio.Stop();
								src.volume = oldbgmvol;
							}
							
							Resources.UnloadUnusedAssets();
							AudioClip bgm = Resources.Load(tmp.Groups[1].Value) as AudioClip;
							
							// When the clip is not in Resources, the loader component on this
							// object fetches it by file name without folder or extension. For
							// example, "BGM/Victory" becomes "Victory", and the coroutine polls
							// every frame until Loaded is set.
							if (bgm == null)
							{
								AS_AssetsBundleBattleBGMClass loader = GetComponent<AS_AssetsBundleBattleBGMClass>();
								loader.Reset();
								loader.Load(System.IO.Path.GetFileNameWithoutExtension(tmp.Groups[1].Value));
								do
								{
									yield return null;
								} while (!loader.Loaded);
								src.audio.clip = loader.bgmClip;

								loader.Reset();
								src.Play();
							}
							else
							{
								src.audio.clip = bgm;
								src.Play();
							}
						}

						// The tag is removed even when no MainCamera exists, so the page still
						// proceeds, silently.
						scriptArr[count] = scriptArr[count].Replace(tmp.Groups[0].Value, string.Empty);
					}
				}
				if (scriptArr[count].Contains("/bg["))
				{
					// Expects /bg[path,scale], with scale a decimal number such as 2 or 1.5.
					Match tmp = Regex.Match(scriptArr[count], @"\/bg\[([^\]]*),([0-9]*\.?[0-9]+)\]");
					if (tmp.Success)
					{
						Texture td = Resources.Load(tmp.Groups[1].Value) as Texture;
						if (td != null)
						{
							GameObject spt = GameObject.Find("Story/BG");
							if (spt != null)
							{
								GameObject sptd = spt.GetComponent<tk2dSprite>().Collection.GetComponent<tk2dSpriteCollectionData>().gameObject;
								Destroy(sptd);
								Destroy(spt);
								GameObject starseff = GameObject.Find("Story/star effect");
								if (null != starseff)
								{
									starseff.SetActive(false);
								}
							}
							Rect rc = new Rect(0f, 0f, td.width, td.height);
							// The second size value is 1 / scale * 2 * width / 1080. For example,
							// scale 2 with a 1080-pixel-wide texture gives 1. The anchor is the
							// bottom center of the texture.
							spt = tk2dSprite.CreateFromTexture(td, tk2dSpriteCollectionSize.Explicit(1f, 1f / float.Parse(tmp.Groups[2].Value) * 2f * td.width / 1080f), rc, new Vector2(td.width / 2f, 0f));
							
							spt.transform.parent = StoryLayer.transform;
							spt.transform.localPosition = new Vector3(spt.transform.localPosition.x, 960f, 0f);
							spt.name = "BG";
							
							Resources.UnloadUnusedAssets();

							// The tag is removed only after a texture loaded. Otherwise it stays,
							// and the page keeps looping until the 50-pass cap.
							scriptArr[count] = scriptArr[count].Replace(tmp.Groups[0].Value, string.Empty);
						}
						else
						{
							AS_Log.Error("Incorrect BG texture.");
						}
					}
					else
					{
						AS_Log.Error("Texture not found!: " + tmp.Groups[1].Value);
					}
				}
				if (scriptArr[count].Contains("/c["))
				{
					// Expects /c[path,slot] with a single-digit slot, and only slots 1 to 3 are
					// accepted.
					Match tmp = Regex.Match(scriptArr[count], @"\/c\[([^\]]*),([0-9])\]");
					if (tmp.Success)
					{
						if (int.Parse(tmp.Groups[2].Value) > 0 && int.Parse(tmp.Groups[2].Value) <= 3)
						{
							AS_Log.Log(tmp.Groups[1].Value);
							// Lookup order is Resources first, then a "<path>.unity3d" bundle file
							// under persistentDataPath, then a fixed fallback texture from
							// Resources.
							Texture td = Resources.Load(tmp.Groups[1].Value) as Texture;
							if (td == null)
							{
								string url = string.Empty;
								url = "file:///" + Application.persistentDataPath + "/" + tmp.Groups[1].Value + ".unity3d";
								WWW www = new WWW(url);
								yield return www;
								if (www.assetBundle != null)
								{
									td = Instantiate(www.assetBundle.mainAsset) as Texture;
									www.assetBundle.Unload(false);
								}
								else
								{
									td = Resources.Load("CharFull/Mon_0182_n",typeof(Texture)) as Texture;
								}
								www.Dispose();
							}

							if (td != null)
							{
								// A sprite already in the same slot fades out over 0.25 s and is
								// destroyed before the new one is made.
								GameObject spt = GameObject.Find("TachiS" + tmp.Groups[2].Value);
								if (spt != null)
								{
									HOTween.To(spt.GetComponent<tk2dAnimationAdapter>(), 0.25f,
									      new TweenParms().Prop("color",new Color(1f,1f,1f,0)));
									
									yield return new WaitForSeconds(0.25f);

									GameObject sptd = spt.GetComponent<tk2dSprite>().Collection.GetComponent<tk2dSpriteCollectionData>().gameObject;
									Destroy(sptd);
									Destroy(spt);
								}

								Rect rc = new Rect(0f, 0f, td.width, td.height);
								// The anchor x is width * (1 - slot/4): slot 1 gives 0.75 of the
								// width, slot 2 gives 0.5 and slot 3 gives 0.25. This offsets each
								// slot horizontally, while anchor y is fixed at 0.75 of the
								// height.
								spt = tk2dSprite.CreateFromTexture(td, tk2dSpriteCollectionSize.PixelsPerMeter(1f), rc, new Vector2(td.width * (1-(float.Parse(tmp.Groups[2].Value)/4)), td.height * 0.75f));
								// The sprite starts fully transparent, and tk2dAnimationAdapter
								// gives HOTween a "color" property to fade it in.
								spt.GetComponent<tk2dSprite>().color = new Color(1f,1f,1f,0);
								spt.AddComponent("tk2dAnimationAdapter");
								spt.transform.parent = StoryLayer.transform;
								spt.transform.localPosition = new Vector3(spt.transform.localPosition.x, -125f, -340f);
								spt.name = "TachiS" + tmp.Groups[2].Value;


								HOTween.To(spt.GetComponent<tk2dAnimationAdapter>(), 0.25f,
								      new TweenParms().Prop("color",new Color(1f,1f,1f,1)));

								Resources.UnloadUnusedAssets();
								yield return new WaitForSeconds(0.25f);

								scriptArr[count] = scriptArr[count].Replace(tmp.Groups[0].Value, string.Empty);
							}
							else
							{
								AS_Log.Error("Texture not found!: " + tmp.Groups[1].Value);
							}
						}
						else
						{
							AS_Log.Error("Slot incorrect in AVG.");
						}
					}
				}
				
				if (scriptArr[count].Contains("/clear["))
				{
					// Unlike the other commands, every /clear[n] in the page is handled in one
					// pass by walking NextMatch. Each cleared slot fades out and removes both its
					// TachiS and its TachiSS object.
					Match tmp = Regex.Match(scriptArr[count], @"\/clear\[([0-9])\]");
					while (tmp.Success)
					{
						GameObject spt = GameObject.Find("TachiS" + tmp.Groups[1].Value);
						if (spt != null)
						{
							HOTween.To(spt.GetComponent<tk2dAnimationAdapter>(), 0.25f,
							      new TweenParms().Prop("color",new Color(1f,1f,1f,0)));
							
							yield return new WaitForSeconds(0.25f);
							
							GameObject sptd = spt.GetComponent<tk2dSprite>().Collection.GetComponent<tk2dSpriteCollectionData>().gameObject;
							Destroy(sptd);
							Destroy(spt);

							Resources.UnloadUnusedAssets();
						}

						spt = GameObject.Find("TachiSS" + tmp.Groups[1].Value);
						if (spt != null)
						{
							HOTween.To(spt.GetComponent<BoneAnimation>(), 0.25f,
							      new TweenParms().Prop("mMeshColor",new Color(1f,1f,1f,0)));
							
							yield return new WaitForSeconds(0.25f);
							Destroy(spt);
						}
						
						// The matches were taken from the string before any removal, but Groups[0]
						// still holds the exact tag text to delete.
						scriptArr[count] = scriptArr[count].Replace(tmp.Groups[0].Value, string.Empty);
						tmp = tmp.NextMatch();
					}
				}
				
				if (scriptArr[count].Contains("/ss["))
				{
					// Expects /ss[prefab,slot,animation]: a Resources prefab with a BoneAnimation
					// that plays the named clip. Slots outside 1 to 3 leave the tag in the page.
					Match tmp = Regex.Match(scriptArr[count], @"\/ss\[([^\]]*),([0-9]),([^\]]*)\]");
					if (tmp.Success && int.Parse(tmp.Groups[2].Value) > 0 && int.Parse(tmp.Groups[2].Value) <= 3)
					{
						AS_Log.Log(tmp.Groups[1].Value);

						GameObject spt = GameObject.Find("TachiSS" + tmp.Groups[2].Value);
						if (spt != null)
						{
							HOTween.To(spt.GetComponent<BoneAnimation>(), 0.25f,
							      new TweenParms().Prop("mMeshColor",new Color(1f,1f,1f,0)));
							
							yield return new WaitForSeconds(0.25f);
							Destroy(spt);
						}
						
						spt = Instantiate(Resources.Load(tmp.Groups[1].Value)) as GameObject;
						spt.transform.parent = StoryLayer.transform;
						BoneAnimation bonani = spt.GetComponent<BoneAnimation>();
						bonani.playAutomatically = false;
						bonani.Play(tmp.Groups[3].Value);
						bonani.SetMeshColor(new Color(1f,1f,1f,0));
						// x = 270 * slot - 540, so slot 1 sits at -270, slot 2 at 0 and slot 3 at
						// 270. y is moved 240 below the prefab's own position.
						spt.transform.localPosition = new Vector3(270f * int.Parse(tmp.Groups[2].Value) - 540f, spt.transform.localPosition.y - 240f, -340f);
						spt.name = "TachiSS" + tmp.Groups[2].Value;
						
						HOTween.To(bonani, 0.25f,
						      new TweenParms().Prop("mMeshColor",new Color(1f,1f,1f,1)));
						
						Resources.UnloadUnusedAssets();
						yield return new WaitForSeconds(0.25f);
						
						scriptArr[count] = scriptArr[count].Replace(tmp.Groups[0].Value, string.Empty);
					}
				}
				
				cnt++;
				// After 50 passes the page is typed as it stands, including any tags left in it.
				if (cnt == 50)
				{
					AS_Log.Error("Script dead looped, breaking");
					break;
				}
			}

			IEnumerator strEnum = scriptArr[count].GetEnumerator();
			string outText = string.Empty;
			int linecharcount = 0;
			while (strEnum.MoveNext())
			{
				yield return new WaitForSeconds(charWait);

				// The first line holds 16 characters. The character that starts each new line
				// resets the counter to 0, so later lines hold 17. Line breaks already in the text
				// are counted like any other character.
				linecharcount++;
				if (linecharcount <= 16)
				{
					outText += strEnum.Current;
				}
				else
				{
					outText = outText + "\n" + strEnum.Current;
					linecharcount = 0;
				}
				
				TextMeshStory.text = outText;

				storyScriptWaitButton = true;
			}

			bool tmpflash = false;
			// Until the button is pressed, every 0.25 s the text toggles between the plain page
			// and the page with ST.s(1505000) appended.
			while (storyScriptWaitButton)
			{
				yield return new WaitForSeconds(0.25f);
				if (tmpflash)
				{
					TextMeshStory.text = outText + ST.s(1505000);
					tmpflash = false;
				}
				else
				{
					TextMeshStory.text = outText;
					tmpflash = true;
				}
				yield return null;
			}
			outText = string.Empty;

			count++;
		}
		
		// Runs once, after the last page has been confirmed.
		if (callback != null)
		{
			callback();
		}
		
		yield break;
	}
}
