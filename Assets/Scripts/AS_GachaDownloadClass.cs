/*
 * Fetches the data and image files for one character ID. DownloadPatch starts a single coroutine
 * that runs the downloads one after another and sets Loaded when all are done. The definition
 * table is fetched every time, and three other tables only when their file is missing. Then come
 * the character's full image, box icon and cut-in, plus its first appear voice when voices are
 * enabled, each only if not already present. Every download goes through DownloadBase and shared
 * fields, so only one can run at a time; the coroutine waits on DownloadComplete and saves the
 * patch list at the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_GachaDownloadClass : MonoBehaviour {
	/// <summary>
	/// False from DownloadPatch until the whole sequence ends.
	/// </summary>
	public bool Loaded;

	private int DownloadCharID;
	private bool DownloadComplete;
	private string DownloadFolder;
	private string DownloadName;
	private System.Action DownLoadCB;
	/// <summary>
	/// Count of failed replies for the current file. Each Download* method resets it, but retries
	/// do not.
	/// </summary>
	private int DownloadError;
	/// <summary>
	/// MD5 from the last successful reply, which the file's callback records in the patch list.
	/// </summary>
	private string DownloadMD5;

	public void DownloadPatch(int charID) {
		Loaded = false;
		StartCoroutine(coDownloadPatch(charID));
	}
	
	private IEnumerator coDownloadPatch(int charID) {
		DownloadCharID = charID;
		
		// Keeps the app running in the background and the screen awake during the downloads. Both
		// settings are restored at the end.
		Application.runInBackground = true;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// 騾壻ｿ｡隕∵ｱよ懸蜑・蜃ｺ迴ｾ蠕・■・・ｼ碁壼ｸｸ騾壻ｿ｡隱・ｽ謎ｿ｡荳ｭ・・
		AS_ConnectingMsgClass.Show();

		//==================================
		// 閾ｪ蛻・・蠢・ｦ√↑豐√・蜈ｨ驛ｨ蜿門ｾ・
		// 蜿門ｾ玲ｸ医∩蛻､螳壻ｻ倥″縺ｧ蜿門ｾ玲姶縺・繝ｫ繝ｼ繝励け繝ｫ
		// 6rarity蜉蜻ｪ蝠・・縲・ｈ縺・↑豌励・ｻ倥°縺ｪ縺・→蝠城｡御ｻ倥″縺ｫ蜉蝗√ｋ縺・
		//==================================
		DownloadCharDefind();
		// The definition table is fetched on every run, unlike the tables below, which are fetched
		// only when their file is missing.
		while(DownloadComplete==false) {
			yield return null;
		}
		// Reloaded after the download so the voice lookup below reads the new definitions.
		AS_CharacterTable.Instance.Reload();
		
		// Each wait loop relies on DownloadBase having cleared DownloadComplete synchronously
		// inside the Download* call, before the first check.
		if(System.IO.File.Exists(Application.persistentDataPath + "/GameData/AS_CharacterFullPosDefine.unity3d")==false) {
			//豸亥､ｱ譎ゅｂDL隧ｦ陦後☆繧・
			DownloadCharFullPos();
			while(!DownloadComplete) {
				yield return null;
			}
			AS_CharacterFullPosTable.Instance.Reload();
		}
		//騾壻ｿ｡譁・ｭ怜・髮・粧繧ょｮ壼ｽ｢謚懊

		if(System.IO.File.Exists(Application.persistentDataPath + "/GameData/AS_StringTable.unity3d") == false) {
			DownloadStringTable();
			while(!DownloadComplete) {
				yield return null;
			}
			AS_StringTable.Instance.Reload();
		}
		
		//謌先ｻ匁怙螟ｧ繝ｬ繝吶Ν蜿門ｾ・
		if(System.IO.File.Exists(Application.persistentDataPath + "/GameData/AS_AllCharLevel.unity3d") == false) {
			DownloadAllCharLevelTable();
			while(!DownloadComplete) {
				yield return null;
			}
			AS_LevelTable.Instance.Reload();
		}


		//==================================
		// 縺吶〒縺ｫ蜿門ｾ玲ｸ医↑繧峨せ繧ｭ繝・・
		// 縺ｪ縺上※繧医°縺｣縺溘ｉ蜿門ｾ・
		// Full繝ｻIcon繝ｻCutIn
		//==================================
		// full逕ｻ蜒丞叙蠕・
		if(AS_PatchCheckClass.CharFullExist(DownloadCharID) == false) {
			DownloadChar();
			while(!DownloadComplete) {
				yield return null;
			}
		}
		// 繧｢繧､繧ｳ繝ｳ逕ｻ蜒丞叙蠕・
		if(AS_PatchCheckClass.CharIconExist(DownloadCharID) == false) {
			DownloadCharIcon();
			while(!DownloadComplete) {
				yield return null;
			}
		}
		// 繧ｫ繝・ヨ繧､繝ｳ逕ｻ蜒丞叙蠕・
		if(AS_PatchCheckClass.CharCutInExist(DownloadCharID) == false) {
			DownloadCharCutIn();
			while(!DownloadComplete) {
				yield return null;
			}
		}
		

		//==================================
		// 譌｢縺ｫ蜿門ｾ玲ｸ医↑繧峨せ繧ｭ繝・・
		// 譛ｪ蜿門ｾ励↑繧牙叙蠕・
		//==================================
		// 髻ｳ螢ｰ蜿門ｾ・
		if(AS_GlobalData.Instance.CharVoiceEnabled) {
			// Reads this character's reloaded definition and fetches only its first appear voice,
			// skipping it when the list or the name is empty.
			AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[DownloadCharID];
			if(def.Voice.Appear != null && 0 < def.Voice.Appear.Count && !string.IsNullOrEmpty(def.Voice.Appear[0])){
				if(AS_PatchCheckClass.VoiceExist(def.Voice.Appear[0]) == false) {
					DownloadCharVoice(def.Voice.Appear[0]+".unity3d");
					while(DownloadComplete == false) {
						yield return null;
					}
				}
			}
		}
		

		// Saves the MD5 entries that the callbacks recorded during this run.
		AS_PatchListClass.Instance.Save();


		AS_ConnectingMsgClass.hide();
		Loaded = true;

		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		Application.runInBackground = false;
	}
	
	#region 譌｢蟄伜・逅・ｼ宣P繧貞・髯､・・
	private void DownloadCharDefind() {
		DownloadFolder = "/GameData/";
		DownloadName = "AS_CharacterDefine.unity3d";
		// Each Download* method fills the shared fields before calling DownloadBase, so the
		// callback and names match the file in flight.
		DownLoadCB = DownloadCharDefindCallBack;
		DownloadError = 0;
		DownloadBase();
	}

	private void DownloadCharDefindCallBack() {
		AS_PatchListClass.Instance.Md5GameData("AS_CharacterDefine", DownloadMD5);
	}

	private void DownloadStringTable() {
		DownloadFolder = "/GameData/";
		DownloadName = "AS_StringTable.unity3d";
		DownLoadCB = DownloadStringTableCallBack;
		DownloadError = 0;
		DownloadBase();
	}

	private void DownloadStringTableCallBack() {
		AS_PatchListClass.Instance.Md5GameData("AS_StringTable", DownloadMD5);
	}

	private void DownloadCharFullPos() {
		DownloadFolder = "/GameData/";
		DownloadName = "AS_CharacterFullPosDefine.unity3d";
		DownLoadCB = DownloadCharFullPosCallBack;
		DownloadError = 0;
		DownloadBase();
	}

	private void DownloadCharFullPosCallBack() {
		AS_PatchListClass.Instance.Md5GameData("AS_CharacterFullPosDefine", DownloadMD5);
	}

	private void DownloadAllCharLevelTable() {
		DownloadFolder = "/GameData/";
		DownloadName = "AS_AllCharLevel.unity3d";
		DownLoadCB = DownloadAllCharLevelTableCallBack;
		DownloadError = 0;
		DownloadBase();
	}

	private void DownloadAllCharLevelTableCallBack() {
		AS_PatchListClass.Instance.Md5GameData("AS_AllCharLevel", DownloadMD5);
	}

	private void DownloadChar() {
		DownloadFolder = "/CharFull/";
		// D4 pads the ID to four digits, so 12 gives Mon_0012_n.unity3d.
		DownloadName = string.Format("Mon_{0:D4}_n.unity3d", DownloadCharID);
		DownLoadCB = DownloadCharCallBack;
		DownloadError = 0;
		DownloadBase();
	}

	private void DownloadCharCallBack() {
		AS_PatchListClass.Instance.Md5CharFull(DownloadCharID, DownloadMD5);
	}

	private void DownloadCharIcon() {
		DownloadFolder = "/CharBox/";
		DownloadName = string.Format("Box_Mon_{0:D4}.unity3d", DownloadCharID);
		DownLoadCB = DownloadCharIconCallBack;
		DownloadError = 0;
		DownloadBase();
	}

	private void DownloadCharIconCallBack() {
		AS_PatchListClass.Instance.Md5CharBox(DownloadCharID, DownloadMD5);
	}

	private void DownloadCharCutIn() {
		DownloadFolder = "/CutIn/";
		DownloadName = string.Format("CutIn{0:D4}SpriteCollection.unity3d", DownloadCharID);
		DownLoadCB = DownloadCharCutInCallBack;
		DownloadError = 0;
		DownloadBase();
	}

	private void DownloadCharCutInCallBack() {
		AS_PatchListClass.Instance.Md5CharCutIn(DownloadCharID, DownloadMD5);
	}

	private void DownloadCharVoice(string id) {
		DownloadFolder = "/Voice/";
		DownloadName = id;
		DownLoadCB = DownloadCharVoiceCallBack;
		DownloadError = 0;
		DownloadBase();
	}
	
	private void DownloadCharVoiceCallBack() {
		// Voice entries are keyed by name without the .unity3d extension.
		AS_PatchListClass.Instance.Md5Voice(DownloadName.Replace(".unity3d", ""), DownloadMD5);
	}
	
	/// <summary>
	/// Also serves as the reconnect callback. It resets DownloadComplete but keeps DownloadError
	/// and the other fields, so a retry fetches the same file.
	/// </summary>
	private void DownloadBase() {
		DownloadComplete = false;
		StartCoroutine(ClientDownloadBase());
	}
	
	private IEnumerator ClientDownloadBase() {
		// 騾壻ｿ｡蛯咲ｷｨ謌・
		AS_ClientImageLoader command = new AS_ClientImageLoader();

		AS_Log.Log("----------- Start Download " + DownloadFolder + " " + DownloadName);
		command.Execute(DownloadFolder, DownloadName);
		do {
			yield return null;
			if(command.IsTimeout()){
				// A timeout retries without counting toward DownloadError.
				AS_ConnectingMsgClass.ReConnecting(DownloadBase);
				yield break;
			}
		}while(!command.CheckReply());

		// 隗｣譫末凾縺ｫ縺帙Α蜃ｺ縺溘ｉ蜀埼∽ｿ｡
		if(command.ParseError()){
			AS_Log.Error("Parse Reply Fail - DownloadBase");
			AS_ConnectingMsgClass.ReConnecting(DownloadBase);
			yield break;
		}
		
		if(command.result){
			DownloadMD5 = command.GetMd5();
			// The callback runs only with a non-empty MD5, but the download is marked complete
			// either way.
			if(string.IsNullOrEmpty(DownloadMD5) == false){
				if(DownLoadCB != null){
					DownLoadCB();
				}
			}
			DownloadComplete = true;
		}else{
			// Failed replies are retried up to three times: DownloadError goes 0, 1, 2, 3, and the
			// fourth failure marks the download complete without a callback, so the sequence moves
			// on.
			if(DownloadError < 3){
				DownloadError++;
				AS_ConnectingMsgClass.ReConnecting(DownloadBase);
			}else{
				DownloadComplete = true;
			}
		}
	}
	#endregion
}
