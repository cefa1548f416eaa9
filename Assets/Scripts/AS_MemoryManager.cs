/*
 * On a low-memory warning, appends a line to AS_Log.txt in persistent storage and asks the battle
 * on the Main Camera to free memory. It then unloads unused assets and forces a garbage
 * collection.
 */
using UnityEngine;
using System.IO;
using System.Text;

public class AS_MemoryManager : MonoBehaviour {
	
	string filePath;
	FileStream fs;
	// Use this for initialization
	void Start () {
		filePath = Application.persistentDataPath + "/AS_Log.txt";
		fs = new FileStream(filePath, FileMode.Append, FileAccess.Write);
	}
	
	///メモリーの空きがない場合の処理
	public void ReceivedMemoryWarning(string message)
	{
		// メモリの開放処理
		AddText(fs, "Memory Manager RECEIVED LOW MEMORY WARNING! : " + System.DateTime.Now.ToString() + "\r\n");
		// Flushed so the entry reaches disk before the cleanup runs.
		fs.Flush();
		
		AS_BattleMainClass battle = null;
		
		GameObject gobj = GameObject.Find("Main Camera");
		if (gobj != null) {
			battle = gobj.GetComponent<AS_BattleMainClass>();
			if (battle != null) {
				battle.MemoryWarningClear();
			}
		}
		
		
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
	
	/// <summary>
	/// テキストファイルに文字列を書き込む。
	/// </summary>
	/// <param name="fs">FileStream.</param>
	/// <param name="value">書き込む文字列</param>
	private static void AddText(FileStream fs, string value)
	{
		// GetBytes emits no byte-order mark, so each entry holds only the text bytes.
		byte[] info = new UTF8Encoding(true).GetBytes(value);
		fs.Write(info, 0, info.Length);
	}
}
