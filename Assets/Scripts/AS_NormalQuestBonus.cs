/*
 * Loads a bonus table from a JSON file under the persistent data path into a list of AS_QuestBonus
 * records, each with a time window and three multipliers. One persistent instance holds the table:
 * Instance finds or creates it, Awake removes duplicates and creates the list, and Start calls
 * LoadData. LoadData clears state and starts GetJSONUpdate, which reads the file, parses it and
 * fills the list through ParseBonusTable and ParseQuestBonus. Callers should check loaded and
 * notExist together, because a missing or timed-out file sets notExist and never sets loaded.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

[System.Serializable]
public class AS_QuestBonus
{
	public string startTime;
	public string endTime;
	/// <summary>
	/// All multipliers start at 1, so a record changes only the reward named in its entry.
	/// </summary>
	public float expBonus = 1.0f;
	public float moneyBonus = 1.0f;
	public float eggBonus = 1.0f;
}
public class AS_NormalQuestBonusTable : MonoBehaviour
{
	private readonly string FILENAME = "/Data/AS_NormalQuestBonusTable.json";
	private static AS_NormalQuestBonusTable instance;
	
	public int version = 0;
	public JSONObject jsonObject = null;
	public List<AS_QuestBonus> bonusList;
	public bool loaded = false;
	public bool notExist = false;
	
	public static AS_NormalQuestBonusTable Instance
	{ 
		get
		{
			if (instance == null)
			{
				instance = (AS_NormalQuestBonusTable) FindObjectOfType(typeof(AS_NormalQuestBonusTable));
                if (instance == null)
                {
					GameObject container = new GameObject();
					container.name = "NormalQuestBonus";
					instance = (AS_NormalQuestBonusTable) container.AddComponent(typeof(AS_NormalQuestBonusTable));
				}
			}
			return instance;
		}
	}
	
    void Awake()
    {
        // A second copy destroys its whole GameObject, so the first instance keeps the table
        // across scene loads.
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
        } 
        else 
        {
            DontDestroyOnLoad(this.gameObject);
            instance = this;
            // Init must run before LoadData, because Reset clears bonusList; Awake runs before
            // Start, which keeps that order.
            Init();
        }
    }
	
	void Start()
	{
		LoadData();
	}
	
	private void Init()
	{
		bonusList = new List<AS_QuestBonus>();
	}
	
	IEnumerator GetJSONUpdate()
	{
		string path = Application.persistentDataPath + FILENAME;
		string textData = "";
		
		if (Application.platform == RuntimePlatform.WindowsEditor)
		{
			// The editor path waits one frame and then reads the file synchronously.
			yield return null;
			StreamReader reader = null;
			
			try
			{
				reader = File.OpenText(path);
			}
			catch (Exception e)
			{
				AS_Log.Error("ERROR: Data parsing error. File:" + path);
				AS_Log.Error("Exception:" + e.ToString());
				notExist = true;
				yield break;
			}
			
			textData = reader.ReadToEnd();
			reader.Close();
			reader.Dispose();
		}
		else
		{
			path = "file://" + path;
			WWW www = new WWW(path);
			float elapsedTime = 0.0f;
			
			// Waits at most about 10 seconds of frame time, e.g. about 600 frames at 60 fps,
			// before giving up.
			while(!www.isDone)
			{
				elapsedTime += Time.deltaTime;
				if (elapsedTime >= 10.0f) break;
				yield return null;
			}
			
			if (www.isDone == false || !string.IsNullOrEmpty(www.error))
			{
				AS_Log.Error(string.Format("www fail!\n{0}", www.error));
				AS_Log.Error("ERROR: File not exist:" + path );
					notExist = true;
					yield break;
			}
			textData = www.text;
			if(AS_GlobalData.Instance.isDebugShowLoadFileLog) AS_Log.Log("Elapased Time: " + elapsedTime + " to load: " + FILENAME);
		}
		
		// If parsing throws, notExist stays false but loaded still becomes true, and the list may
		// hold only the entries added before the exception.
		try
		{
			jsonObject = JSONObject.Parse(textData);
			if (jsonObject != null)
			{ 	
				ParseBonusTable(jsonObject);
			}
			else
			{
				notExist = true;
				AS_Log.Error("ERROR: Fail to parse JSON file:" + path);
			}
		}
		catch (Exception e)
		{
			AS_Log.Error("ERROR: Data parsing error. File:" + FILENAME);
			AS_Log.Error("Exception:" + e.ToString());
		}
		
		loaded = true;
	}
	
	private void ParseBonusTable(JSONObject jsonObject)
	{		
		foreach (KeyValuePair<string, JSONValue> item in jsonObject) 
		{	
			// Matches the key without regard to case; array elements that are not objects are
			// skipped.
			if (string.Compare(item.Key, "bonus", true) == 0)
			{
				if (item.Value.Type == JSONValueType.Array)
				{
					foreach (JSONValue jsonValue in item.Value.Array)
					{
						if (jsonValue.Type == JSONValueType.Object)
						{
							AS_QuestBonus newBonus = new AS_QuestBonus();
							ParseQuestBonus(jsonValue.Obj, newBonus);
							bonusList.Add(newBonus);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Reads reward and multiplier in any key order and applies them after the loop. Keys ignore
	/// case but reward values do not: {"reward":"money","bonus":1.5} sets moneyBonus to 1.5 and
	/// leaves the other two at 1. An unknown reward applies nothing, and a missing bonus key
	/// applies 0.
	/// </summary>
	public void ParseQuestBonus(JSONObject jsonObject, AS_QuestBonus bonus)
	{
		string reward = "";
		float bonusMultiple = 0.0f;
		
		foreach (KeyValuePair<string, JSONValue> item in jsonObject) 
		{
			if (string.Compare(item.Key, "reward", true) == 0)
			{
				reward = item.Value.Str;
			}
			else if (string.Compare(item.Key, "bonus", true) == 0)
			{
				bonusMultiple = (float)item.Value.Number;
				
			}
			else if (string.Compare(item.Key, "startTime", true) == 0)
			{
				bonus.startTime = item.Value.Str;
			}
			else if (string.Compare(item.Key, "endTime", true) == 0)
			{
				bonus.endTime = item.Value.Str;
				
			}
		}
		
		if (reward == "exp") bonus.expBonus = bonusMultiple;
		else if (reward == "money") bonus.moneyBonus = bonusMultiple;
		else if (reward == "egg") bonus.eggBonus = bonusMultiple;
	}
	
	
	public void LoadData()
	{
		// Clearing first stops a reload from adding entries twice.
		Reset();
		StartCoroutine(GetJSONUpdate());
	}
	
	public void Reset()
	{
		jsonObject = null;
		bonusList.Clear();
		loaded = false;
		notExist = false;
	}
}
