using UnityEngine;

/// <summary>
/// Home screen banners, downloaded to persistentDataPath/Data/AS_BannerDefine.json
/// (see AS_BannerTableBase). The singleton creates itself on first use and loads the local copy
/// at once.
/// </summary>
public class AS_BannerTable : AS_BannerTableBase
{
    private static AS_BannerTable _instance;

    public static AS_BannerTable instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (AS_BannerTable)FindObjectOfType(typeof(AS_BannerTable));
                if (_instance == null)
                {
                    GameObject container = new GameObject();
                    container.name = "BannerTable";
                    _instance = (AS_BannerTable)container.AddComponent(typeof(AS_BannerTable));
                }
            }
            return _instance;
        }
    }

    protected override string FileName { get { return "AS_BannerDefine.json"; } }

    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
        LoadData();
    }
}
