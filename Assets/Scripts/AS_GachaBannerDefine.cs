using UnityEngine;

/// <summary>
/// Gacha screen banners, downloaded to persistentDataPath/Data/AS_GachaBannerDefine.json
/// (see AS_BannerTableBase). The singleton creates itself on first use and loads the local copy
/// at once.
/// </summary>
public class AS_GachaBannerDefine : AS_BannerTableBase
{
    private static AS_GachaBannerDefine _instance;

    public static AS_GachaBannerDefine instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (AS_GachaBannerDefine)FindObjectOfType(typeof(AS_GachaBannerDefine));
                if (_instance == null)
                {
                    GameObject container = new GameObject();
                    container.name = "GachaBannerDefine";
                    _instance = (AS_GachaBannerDefine)container.AddComponent(typeof(AS_GachaBannerDefine));
                }
            }
            return _instance;
        }
    }

    protected override string FileName { get { return "AS_GachaBannerDefine.json"; } }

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
