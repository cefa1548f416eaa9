using UnityEngine;

/// <summary>
/// Shop screen banners, downloaded to persistentDataPath/Data/AS_ShopBannerDefine.json
/// (see AS_BannerTableBase). The singleton creates itself on first use and loads the local copy
/// at once.
/// </summary>
public class AS_ShopBannerDefine : AS_BannerTableBase
{
    private static AS_ShopBannerDefine _instance;

    public static AS_ShopBannerDefine instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (AS_ShopBannerDefine)FindObjectOfType(typeof(AS_ShopBannerDefine));
                if (_instance == null)
                {
                    GameObject container = new GameObject();
                    container.name = "ShopBannerDefine";
                    _instance = (AS_ShopBannerDefine)container.AddComponent(typeof(AS_ShopBannerDefine));
                }
            }
            return _instance;
        }
    }

    protected override string FileName { get { return "AS_ShopBannerDefine.json"; } }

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
