/*
 * Drives a notice panel that has a scrolling list of notices and a detail view for one notice.
 * CreateUI instantiates the prefab inactive under a camera anchor, and Awake registers the static
 * instance and caches its child objects by fixed paths. Show scales the panel in, refreshes the
 * content timestamp, and re-fetches the notice table only if that timestamp changed. It then
 * downloads any missing images and builds the list of notices whose time window is open. Show(id)
 * and ShowSystemNotice go straight to one notice's detail. BackButtonClick returns to the list,
 * and CloseButton destroys the panel and restores the input state saved when it was shown.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

public class AS_NoticeMainClass : MonoBehaviour
{
    /// <summary>
    /// Holds the text-line objects cloned by ShowNoticeDetail so that BackButtonClick can destroy
    /// them when it leaves the detail view.
    /// </summary>
    private List<GameObject> ContentList = new List<GameObject>();
    public GameObject NoticLayer;
    private GameObject scrollAreaObject;
    private GameObject scrollAreaObjectDetail;
    public UIFadeInOut NoticFadeInOut;
    tk2dUIScrollableArea scrollAreaClass;
    tk2dUIScrollableArea scrollAreaDetailClass;

    private GameObject BackButtonObject;
    /// <summary>
    /// Template row under the list content, cloned once for each notice row.
    /// </summary>
    private GameObject Dummy;
    private TextMesh TextMeshTitle;
    private GameObject ObjectContent;
    private TextMesh TextMeshTime;
    private GameObject LineObj;
    private tk2dSlicedSprite SlicedSpriteBG;

    private GameObject ImageObj;
    private MeshRenderer MeshBanner;
    /// <summary>
    /// The image's local position as it was in the prefab. Each detail layout places the image
    /// relative to this point, so its offset does not build up over repeated views.
    /// </summary>
    private Vector3 ImageOrgPos;
    /// <summary>
    /// True while the Show scale-in runs. Update ignores the back key during that time, and Show
    /// does not start a second effect.
    /// </summary>
    private bool waitFadeIn;

    /// <summary>
    /// Set by ShowSystemNotice. When it is set, CloseButton loads the title scene instead of
    /// unloading unused assets.
    /// </summary>
    private bool ToTitle;
    AS_BackButtonClass BackButtonChecker;

    /// <summary>
    /// type, value and valueStr are captured from the last notice shown with a texture and passed
    /// on by BannerButaton. type is reset to 0 when no texture is shown.
    /// </summary>
    private int type;
    private int value;
    private string valueStr;
    public static AS_NoticeMainClass instance;
    /// <summary>
    /// Input-enabled state captured by each Show variant and written back by CloseButton.
    /// </summary>
    private bool OldUIManageState;

    private bool getContentUpdateNoSuccess;
    private bool needUpdate;
    /// <summary>
    /// Polled by ShowEffect while the notice request runs. SendClientGetNotice sets it on any
    /// parsed reply, and CancelButtonClick sets it on cancel.
    /// </summary>
    private bool getNoticeSuccess;

    void Awake()
    {
        instance = this;
        NoticFadeInOut = NoticLayer.GetComponent<UIFadeInOut>();
        scrollAreaObject = NoticLayer.transform.Find("ScrollableArea").gameObject;
        scrollAreaClass = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();

        scrollAreaObjectDetail = NoticLayer.transform.Find("ScrollableAreaDetail").gameObject;
        scrollAreaDetailClass = scrollAreaObjectDetail.GetComponent<tk2dUIScrollableArea>();

        BackButtonObject = scrollAreaObjectDetail.transform.Find("ButtonBack").gameObject;
        Dummy = scrollAreaObject.transform.Find("Content/Dummy").gameObject;

        ObjectContent = scrollAreaDetailClass.contentContainer.transform.Find("Detial/Content").gameObject;
        TextMeshTitle = scrollAreaDetailClass.contentContainer.transform.Find("Detial/Title").GetComponent<TextMesh>();
        TextMeshTime = scrollAreaDetailClass.contentContainer.transform.Find("Detial/Time").GetComponent<TextMesh>();
        LineObj = scrollAreaDetailClass.contentContainer.transform.Find("Detial/Line").gameObject;
        SlicedSpriteBG = scrollAreaDetailClass.contentContainer.transform.Find("Detial/BG").GetComponent<tk2dSlicedSprite>();

        // The image child is optional. If it is missing, ImageObj and MeshBanner stay null.
        Transform t = scrollAreaDetailClass.contentContainer.transform.Find("Detial/Image");
        if (t != null)
        {
            ImageObj = t.gameObject;
            MeshBanner = ImageObj.GetComponent<MeshRenderer>();
            MeshBanner.renderer.material.shader = Shader.Find("Unlit/Transparent");
            ImageOrgPos = ImageObj.transform.localPosition;
        }
        
        BackButtonChecker = this.gameObject.GetComponent<AS_BackButtonClass>();
    }



    void Update()
    {
        // The back key does nothing while the Show scale-in runs. Otherwise it goes back from the
        // detail view to the list when the back button is visible, or closes the whole panel.
        if(!waitFadeIn && BackButtonChecker.IsBackButtonClick(true))
        {
            if (scrollAreaObjectDetail.activeSelf && BackButtonObject.activeSelf)
            {
                BackButtonClick();
            }
            else
            {
                CloseButton();
            }
        }
    }

    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Does nothing when an instance already exists. It tries the main UI camera anchor first and
    /// falls back to the plain camera anchor. The new object is left inactive until a Show call
    /// activates NoticLayer.
    /// </summary>
    public static void CreateUI()
    {
        if (instance == null)
        {
            GameObject prefab = Resources.Load("UIPrefabs/NoticeLayer", typeof(GameObject)) as GameObject;
            GameObject newobject = (GameObject)Instantiate(prefab);
            GameObject anchor = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)");
            if (anchor == null)
            {
                anchor = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)");
            }
            newobject.transform.parent = anchor.transform;
            newobject.transform.localPosition = prefab.transform.localPosition;
            newobject.SetActive(false);
        }
    }

    public static void DestroyUI()
    {
        if (instance != null)
        {
            // Clears instance at once, because the object itself is only destroyed later in the
            // frame.
            Destroy(instance.NoticLayer);
            instance = null;
        }
    }

    /// <summary>
    /// Shows the full notice list. Both scroll areas stay hidden until BuildList activates the
    /// list, and the back button is left visible for the detail view.
    /// </summary>
    public void Show()
    {  
       if(tk2dUIManager.Instance != null)
        {
            OldUIManageState = tk2dUIManager.Instance.InputEnabled;
        }
        tk2dUIManager.Instance.InputEnabled = true;
        this.NoticLayer.SetActive(true);
        scrollAreaObject.SetActive(false);
        scrollAreaObjectDetail.SetActive(false);
        BackButtonObject.SetActive(true);

        // Show animation
        if(!waitFadeIn)
        {
            waitFadeIn = true;
            StartCoroutine(ShowEffect());
        }
    }
    /// <summary>
    /// Runs in order: scale-in, content timestamp refresh, a notice table download if needed, then
    /// LoadImage, which in turn starts BuildList.
    /// </summary>
    IEnumerator ShowEffect()
    {
        NoticFadeInOut.ScaleEffect(0.01f, true);
        while (NoticFadeInOut.IsScaleEnd() == false)
        {
            yield return null;
        }
        waitFadeIn = false;
        yield return null;

        AS_ConnectingMsgClass.Show();
        // Snapshot of the timestamp, compared after the refresh to decide whether the cached
        // notice table is stale.
        uint lastContentTS = AS_GlobalData.Instance.contentTS;
        AS_HomeMainClass.instance.ClientGetContentTimestamp();
        while (true)
        {
            if (AS_HomeMainClass.instance.IsContentTimestampSuccess())
                break;
            yield return null;
        }
        // Any difference triggers the download. For example, a timestamp of 100 before the refresh
        // and 105 after it makes a new request. An equal value reuses the cached table.
        if (lastContentTS != AS_GlobalData.Instance.contentTS)
        {
            AS_Log.Warning("Content TS updated. download");
            // Reset before the request starts, so that a true value left from an earlier request
            // cannot end the wait at once.
            getNoticeSuccess = false;
            ClientGetNotice();
            while (true)
            {
                if (getNoticeSuccess)
                    break;
                yield return null;
            }
            CliendLoadImage(false);
        }
        else
        {
            AS_Log.Warning("Content TS no changes");
            CliendLoadImage(false);
        }
    }

    public void Show(int id,Vector3 pos)
    {
        this.NoticLayer.transform.localPosition = pos;
        Show(id);
    }

    /// <summary>
    /// Opens one notice directly. The back button is hidden, so the back key closes the panel. If
    /// no notice has this id, ShowNoticeDetail falls back to the full Show.
    /// </summary>
    public void Show(int id)
    {
        if (tk2dUIManager.Instance != null)
        {
            OldUIManageState = tk2dUIManager.Instance.InputEnabled;
        }
        tk2dUIManager.Instance.InputEnabled = true;
        this.NoticLayer.SetActive(true);
        scrollAreaObject.SetActive(false);
        scrollAreaObjectDetail.SetActive(false);
        BackButtonObject.SetActive(false);

        // reset flag
        waitFadeIn = false;
        StartCoroutine(ShowNoticeDetail(id));

    }

    public void ShowSystemNotice(AS_Notice notice, Vector3 pos)
    {
        this.NoticLayer.transform.localPosition = pos;
        ShowSystemNotice(notice);
    }

    /// <summary>
    /// Shows a given notice object rather than looking one up by id. The detail is laid out only
    /// after the 0.2 scale effect finishes, and closing afterwards loads the title scene.
    /// </summary>
    public void ShowSystemNotice(AS_Notice notice)
    {
        if (tk2dUIManager.Instance != null)
        {
            OldUIManageState = tk2dUIManager.Instance.InputEnabled;
        }
        tk2dUIManager.Instance.InputEnabled = true;
        ToTitle = true;
        this.NoticLayer.SetActive(true);
        scrollAreaObject.SetActive(false);
        scrollAreaObjectDetail.SetActive(false);

        BackButtonObject.SetActive(false);
        NoticFadeInOut.ScaleEffect(0.2f, true);

        // reset flag
        waitFadeIn = false;
        StartCoroutine(ShowSystemNoticeDetail(notice));

    }
    /// <summary>
    /// Destroys the panel first and restores the saved input state last, so input is back on
    /// whichever branch ran.
    /// </summary>
    private void CloseButton()
    {
        this.NoticLayer.SetActive(false);
        DestroyUI();
        if (ToTitle)
        {
            Application.LoadLevel("AS_TitleScene");
        }
        else
        {
            Resources.UnloadUnusedAssets();
        }

        if (tk2dUIManager.Instance != null)
        {
            tk2dUIManager.Instance.InputEnabled = OldUIManageState;
        }
    }

    private void CliendLoadImage(bool reload)
    {
        StartCoroutine(LoadImage(reload));
    }

    /// <summary>
    /// Goes through the same filters BuildList uses and downloads each image that is missing, or
    /// every image when reload is true. It always ends by hiding the connecting message and
    /// starting BuildList.
    /// </summary>
    private IEnumerator LoadImage(bool reload)
    {
        DateTime TimeNow = new DateTime();
        // Adding the seconds elapsed since the year-1 minimum to that minimum gives local now, and
        // the offset is subtracted from it. With an offset of 30, TimeNow is 30 seconds behind the
        // device clock.
        TimeNow = TimeNow.AddSeconds((DateTime.Now - new DateTime()).TotalSeconds - AS_GlobalData.Instance.serverTSOffset);

        for (int i = 0; i < AS_NoticeTable.Instance.noticeMap.Count; i++)
        {
            AS_Notice data = AS_NoticeTable.Instance.noticeMap[i];
            // Platform 1 is kept only on iPhone and platform 2 only on Android. Any other value is
            // kept on every platform.
            if ((data.platform == 1 && (Application.platform != RuntimePlatform.IPhonePlayer)) ||
            (data.platform == 2 && (Application.platform != RuntimePlatform.Android)))
            {
                continue;
            }

            DateTime ed;
            // If parsing fails, ed stays at DateTime.MinValue, so a notice with an unreadable end
            // time counts as expired and is skipped.
            DateTime.TryParseExact(data.endTime, "d-M-yyyy H:m:s", CultureInfo.InvariantCulture, DateTimeStyles.None, out ed);
            if(ed < TimeNow)
            {
                continue;
            }

            string url = Application.persistentDataPath + "/Image/" + AS_NoticeTable.Instance.noticeMap[i].image;
            if(AS_NoticeTable.Instance.noticeMap[i].image == string.Empty)
            {
                continue;
            }

            // A download runs when reload is set or the file is not yet on disk. A timeout only
            // logs and moves on to the next notice.
            if (reload || !File.Exists(url))
            {
                AS_Log.Warning(">>download: " + url);
                AS_ConnectingMsgClass.Show();
                AS_ClientImageLoader command = new AS_ClientImageLoader();
                command.Execute(AS_NoticeTable.Instance.noticeMap[i].image);
                do
                {
                    yield return null;
                    if (command.IsTimeout())
                    {
                        AS_Log.Log("Time out, load : " + AS_NoticeTable.Instance.noticeMap[i].image);
                        break;
                    }
                } while (command.CheckReply() == false);
                if (command.ParseError() == true)
                {

                    AS_Log.Error("Parse Reply Fail");
                }
            }
        }
        AS_ConnectingMsgClass.hide();
        StartCoroutine(BuildList());
    }

    /// <summary>
    /// Lays out one row for each notice whose window is open, top-down, from a posY of 0. Input is
    /// turned off while it builds and turned back on at the end.
    /// </summary>
    private IEnumerator BuildList()
    {
        if (tk2dUIManager.Instance != null)
        {
            tk2dUIManager.Instance.InputEnabled = false;
        }

        scrollAreaObject.SetActive(true);

        DateTime TimeNow = new DateTime();
        TimeNow = TimeNow.AddSeconds((DateTime.Now - new DateTime()).TotalSeconds - AS_GlobalData.Instance.serverTSOffset);

        float posY = 0.0f;
        for (int i = 0; i < AS_NoticeTable.Instance.noticeMap.Count; i++)
        {
            AS_Notice data = AS_NoticeTable.Instance.noticeMap[i];
            if ((data.platform == 1 && (Application.platform != RuntimePlatform.IPhonePlayer)) ||
                (data.platform == 2 && (Application.platform != RuntimePlatform.Android)))
            {
                continue;
            }

            DateTime st;
            DateTime.TryParseExact(data.startTime, "d-M-yyyy H:m:s", CultureInfo.InvariantCulture, DateTimeStyles.None, out st);
            DateTime ed;
            DateTime.TryParseExact(data.endTime, "d-M-yyyy H:m:s", CultureInfo.InvariantCulture, DateTimeStyles.None, out ed);

            // Both bounds are strict. An unparsable start time becomes MinValue and passes the
            // start check, while an unparsable end time becomes MinValue and fails the end check.
            if (st < TimeNow && TimeNow < ed)
            {
                GameObject go = (GameObject)GameObject.Instantiate(this.Dummy);
                go.transform.parent = scrollAreaClass.contentContainer.transform;
                go.transform.localScale = Dummy.transform.localScale;
                // Activating once lets the clone's components run their first-activation setup
                // before SetNotic. The row is then hidden until its image has loaded.
                go.SetActive(true);
                go.SetActive(false);
                if (String.IsNullOrEmpty(AS_NoticeTable.Instance.noticeMap[i].image) == false)
                {
                    if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
                    {
                        string url = Application.persistentDataPath + "/Image/" + AS_NoticeTable.Instance.noticeMap[i].image;
                        try {
                            if (File.Exists(url)) {
                                FileStream stream = new FileStream(url, FileMode.Open);
                                BinaryReader br = new BinaryReader(stream);
                                Texture2D tt = new Texture2D(1, 1);
                                tt.LoadImage(br.ReadBytes((int)stream.Length));
                                go.GetComponent<AS_NoticeButtonClass>().SetNotic(data, tt, NoticLayer);
                                stream.Close();
                                stream.Dispose();
                            } else {
                                go.GetComponent<AS_NoticeButtonClass>().SetNotic(data, null, NoticLayer);
                            }
                        }
				        catch(Exception e) {
                            AS_Log.Error("ERROR: Data parsing error. File:" + url);
                            AS_Log.Error("Exception:" + e.ToString());
                            // A read failure still produces a row, just without an image.
                            go.GetComponent<AS_NoticeButtonClass>().SetNotic(data, null, NoticLayer);
                        }
                    }
                    else
                    {
                        string url = "file://" + Application.persistentDataPath + "/Image/" + AS_NoticeTable.Instance.noticeMap[i].image;
                        WWW www = new WWW(url);
                        float elapsedTime = 0.0f;
                        while (!www.isDone)
                        {
                            elapsedTime += Time.deltaTime;
                            if (elapsedTime > 10.0f)
                                break;
                            yield return null;
                        }
                        if (!www.isDone || !string.IsNullOrEmpty(www.error))
                        {
                            AS_Log.Error("Error or time out : " + www.error);
                            go.GetComponent<AS_NoticeButtonClass>().SetNotic(data, null, NoticLayer);
                        }
                        else
                        {
                            go.GetComponent<AS_NoticeButtonClass>().SetNotic(data, www.texture, NoticLayer);
                        }
                    }
                }
                else
                {
                    go.GetComponent<AS_NoticeButtonClass>().SetNotic(data, null, NoticLayer);
                }
                go.SetActive(true);
                go.transform.localPosition = new Vector3(Dummy.transform.localPosition.x, posY, Dummy.transform.localPosition.z);
                // Each row moves the next one down by its height plus a 10-unit gap, scaled by
                // 0.001. A row of height 200 lowers posY by 0.21.
                posY -= (go.GetComponent<AS_NoticeButtonClass>().GetHight() + 10.0f) * 0.001f;
            }
        }

        // posY is nonzero only when at least one row was added. Content length is the measured
        // length plus 0.05, and never less than the visible length plus 0.05.
        if (posY != 0.0f)
        {
            scrollAreaClass.ContentLength = scrollAreaClass.MeasureContentLength() + 0.05f;

            if (scrollAreaClass.ContentLength < scrollAreaClass.VisibleAreaLength)
            {
                scrollAreaClass.ContentLength = scrollAreaClass.VisibleAreaLength + 0.05f;
            }
        }

        if (tk2dUIManager.Instance != null)
        {
            tk2dUIManager.Instance.InputEnabled = true;
        }
    }

    /// <summary>
    /// Searches linearly for the first notice with a matching ID and loads its image the same way
    /// BuildList does, using AS_Define.DEFAULT_READ_TIMEOUT. If nothing matches, it opens the full
    /// list instead.
    /// </summary>
    private IEnumerator ShowNoticeDetail(int id)
    {
        for (int i = 0; i < AS_NoticeTable.Instance.noticeMap.Count; i++)
        {
            if (id == AS_NoticeTable.Instance.noticeMap[i].ID)
            {
                GameObject go = (GameObject)GameObject.Instantiate(this.Dummy);
                go.transform.parent = scrollAreaClass.contentContainer.transform;
                go.transform.localScale = Dummy.transform.localScale;
                go.SetActive(true);
                go.SetActive(false);


                AS_Notice data = AS_NoticeTable.Instance.noticeMap[i];

                if (String.IsNullOrEmpty(AS_NoticeTable.Instance.noticeMap[i].image) == false)
                {
                    if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
                    {
                        string url = Application.persistentDataPath + "/Image/" + AS_NoticeTable.Instance.noticeMap[i].image;
                        try
                        {
                            if (File.Exists(url))
                            {
                                FileStream stream = new FileStream(url, FileMode.Open);
                                BinaryReader br = new BinaryReader(stream);
                                Texture2D tt = new Texture2D(1, 1);
                                tt.LoadImage(br.ReadBytes((int)stream.Length));
                                ShowNoticeDetail(data, tt);
                                stream.Close();
                                stream.Dispose();
                            }
                            else
                            {
                                ShowNoticeDetail(data);
                            }
                        }
                        catch (Exception e)
                        {
                            AS_Log.Error("ERROR: Data parsing error. File:" + url);
                            AS_Log.Error("Exception:" + e.ToString());
                            ShowNoticeDetail(data);
                        }
                    }
                    else
                    {
                        string url = "file://" + Application.persistentDataPath + "/Image/" + AS_NoticeTable.Instance.noticeMap[i].image;
                        WWW www = new WWW(url);
                        float elapsedTime = 0.0f;
                        while (!www.isDone)
                        {
                            elapsedTime += Time.deltaTime;
                            if (elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT)
                                break;
                            yield return null;
                        }
                        if (!www.isDone || !string.IsNullOrEmpty(www.error))
                        {
                            AS_Log.Log("Error or time out : " + www.error);
                            ShowNoticeDetail(data);
                        }
                        else
                        {
                            ShowNoticeDetail(data, www.texture);
                        }
                    }
                }
                else
                {
                    ShowNoticeDetail(data);
                }
                // Stops after the first match, so duplicate IDs show only the first one.
                yield break;
            }
        }
        Show();
    }

    private IEnumerator ShowSystemNoticeDetail(AS_Notice notice)
    {
        // Waits at least two frames, then until the scale effect started by ShowSystemNotice
        // finishes, before laying out the detail.
        yield return null;
        do
        {
            yield return null;
        } while (NoticFadeInOut.IsScaleEnd() == false);
        ShowNoticeDetail(notice);
    }

    /// <summary>
    /// Lays out the detail view vertically from the image height and the number of wrapped text
    /// lines, then swaps the list for the detail scroll area.
    /// </summary>
    public void ShowNoticeDetail(AS_Notice notice, Texture texture = null)
    {

        TextMeshTitle.text = notice.title;
        DateTime st;
        DateTime.TryParseExact(notice.startTime, "d-M-yyyy H:m:s", CultureInfo.InvariantCulture, DateTimeStyles.None, out st);
        // The format string contains a leading space, so the shown time begins with one.
        TextMeshTime.text = String.Format("{0: yyyy-MM-dd HH:mm}", st);
        // The time is hidden when the start time fails to parse, because st is then MinValue and
        // the difference is 0.
        TextMeshTime.gameObject.SetActive((st - new DateTime()).TotalSeconds > 0);

        GameObject goButton = scrollAreaDetailClass.contentContainer.transform.Find("Detial/BannerButton").gameObject;
        if (texture != null)
        {
			if(texture.width < 32)
				ImageObj.SetActive(false);

            MeshBanner.renderer.material.mainTexture = texture;

			// The image is scaled to a width of 921.6 with its aspect ratio kept. A 1024×512
			// texture gives a height of 460.8.
			float ScaleY = 921.6f * MeshBanner.renderer.material.mainTexture.height / MeshBanner.renderer.material.mainTexture.width;
			ImageObj.transform.localScale = new Vector3(921.6f, ScaleY, 1.0f);
			MeshBanner.renderer.enabled = true;
			ImageObj.SetActive(true);

            // The banner button appears only for Type above 1. The notice's command parameters are
            // kept for BannerButaton.
            goButton.SetActive(notice.Type > 1);
            type = notice.Type;
            value = notice.value;
            valueStr = notice.valueStr;
        }
        else
        {
            ImageObj.SetActive(false);
            goButton.SetActive(false);
            type = 0;
        }

		float ImageHeight = 0;
		if (ImageObj != null && texture != null)
		{
			// Same value as ScaleY. It pushes the text, time and background down by the image
			// height, and stays 0 without a texture.
			ImageHeight = 921.6f / MeshBanner.renderer.material.mainTexture.width * MeshBanner.renderer.material.mainTexture.height;
		}

		// The content is wrapped by StringCommand.LimitMultiLine, and each resulting line gets its
		// own cloned TextMesh.
		string[] strLine = StringCommand.LimitMultiLine(notice.content, 18).Split('\n');
		for (int i=0; i<strLine.Length; i++)
		{
			GameObject go = (GameObject)GameObject.Instantiate(ObjectContent);
			go.SetActive(true);
			go.GetComponent<TextMesh>().text = strLine[i];
			go.transform.parent = ObjectContent.transform.parent;
			
			Vector3 vpos = ObjectContent.transform.localPosition;
			// Lines are 48 units apart below the image. With an image height of 460.8, line index
			// 2 sits 556.8 below the template.
			vpos.y -= (ImageHeight + i * 48);
			go.transform.localPosition = vpos;
			go.transform.localScale = ObjectContent.transform.localScale;
			ContentList.Add(go);
		}

		Vector3 pos = TextMeshTime.transform.localPosition;
		// The time goes one line-step below the last text line, offset by -200. Three lines under
		// a 460.8 image put it at -852.8.
		pos.y = -200.0f - ImageHeight - (strLine.Length + 1) * 48;
		TextMeshTime.transform.localPosition = pos;

		pos = LineObj.transform.localPosition;
		// The divider line sits 40 units above the time.
		pos.y = TextMeshTime.transform.localPosition.y + 40;
		LineObj.transform.localPosition = pos;

		Vector3 dim = SlicedSpriteBG.dimensions;
		// The background height follows the same terms. Three lines under a 460.8 image give
		// 792.8.
		dim.y = 140 + ImageHeight + (strLine.Length + 1) * 48;
		SlicedSpriteBG.dimensions = dim;

        if (goButton.activeSelf && ImageObj.activeSelf)
        {
            // The button takes the image's position from before the recentering below. Its
            // collider is the scaled image height with its center shifted down by half, so the box
            // extends downward from that point.
            goButton.transform.localPosition = ImageObj.transform.localPosition;
            BoxCollider boxcollider = goButton.GetComponent<BoxCollider>();
            pos = boxcollider.size;
            pos.y = texture.height * (921.6f / MeshBanner.renderer.material.mainTexture.width);
            boxcollider.size = pos;

            pos = boxcollider.center;
            pos.y = boxcollider.size.y * -0.5f;
            boxcollider.center = pos;
        }

		if(ImageObj != null && MeshBanner.renderer.material.mainTexture != null)
		{
			pos = ImageOrgPos;
			// Moving the image down by half its scaled height keeps its top edge at the original
			// position. A 460.8-high image moves down 230.4.
			pos.y -= ImageObj.transform.localScale.y * 0.5f;
			ImageObj.transform.localPosition = pos;
		}

        scrollAreaObject.SetActive(false);
        scrollAreaObjectDetail.SetActive(true);

        scrollAreaDetailClass.ContentLength = scrollAreaDetailClass.MeasureContentLength() + 0.05f;
    }

    /// <summary>
    /// Returns from the detail view to the list and destroys the text-line clones created for the
    /// detail.
    /// </summary>
    public void BackButtonClick()
    {
        scrollAreaObject.SetActive(true);
        scrollAreaObjectDetail.SetActive(false);

        for (int i = 0; i < ContentList.Count; i++)
        {
            GameObject.Destroy(ContentList[i]);
        }
    }

    public void BannerButaton()
    {
        // Uses the parameters stored by the last ShowNoticeDetail call that had a texture.
        AS_BannerCommandClass.Cmd((AS_BannerDefine.BANNER_TYPE) type, value, valueStr);
    }

    public void ClientGetNotice()
    {
        StartCoroutine(SendClientGetNotice());
    }

    /// <summary>
    /// Lets ShowEffect stop waiting and go on with the cached notice table.
    /// </summary>
    public void CancelButtonClick()
    {
        getNoticeSuccess = true;
    }

    /// <summary>
    /// Polls the request once per frame. On a timeout or a parse error it hands off to ReConnecting
    /// and ends, and a retry calls ClientGetNotice, which starts a new coroutine.
    /// </summary>
    IEnumerator SendClientGetNotice()
    {
        AS_Tracer tracer = new AS_Tracer(">>>> SendClientGetNotice");
        AS_ClientGetNotice command = new AS_ClientGetNotice();
        command.Execute();
        do
        {
            yield return null;
            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(ClientGetNotice, CancelButtonClick);
                /* Has been Re-connected. exit this process */
                yield break;
            }
        } while (command.CheckReply() == false);
        if (command.ParseError() == true)
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientGetNotice, CancelButtonClick);
            yield break;
        }
        // On a false result ShowEffect still stops waiting and goes on with the cached notices.
        if (command.result == true)
        {
            getNoticeSuccess = true;
            AS_Log.Log("AS_ClientGetNotice Success");
        }
        else
        {
            AS_Log.Error("AS_ClientGetNotice Fail");
            getNoticeSuccess = true;
        }
        tracer.Exit();
    }
}
