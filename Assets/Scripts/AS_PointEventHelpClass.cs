/*
 * Shows a paged help viewer whose pages are textures loaded from asset bundles in the Event folder
 * under persistent data. Show stores the page names and close callback, then loads the first page.
 * Dragging the button more than 125 units sideways flips pages through LoadHelp, which fades and
 * slides the current image out, slides the new one in and loads its texture with LoadTexture.
 * WaitFade blocks new flips while a slide runs, and CloseButton hides the viewer and runs the
 * callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_PointEventHelpClass : MonoBehaviour
{
    private MeshRenderer MeshHelp;
    private tk2dTextMesh tk2dTextMeshCount;

    private Transform DragButton;
    private bool DragDown = false;
    private Vector3 DragOrgPos;

    private int CurrHelp;
    private List<string> HelpList;

    private System.Action Callback = null;

    /// <summary>
    /// Set by LoadHelp for the length of a slide; Update and the page buttons ignore drags while it
    /// is true.
    /// </summary>
    private bool WaitFade = false;

    void Awake()
    {
        DragButton = this.gameObject.transform.Find("DraggableButton");
        DragOrgPos = DragButton.localPosition;

        MeshHelp = this.gameObject.transform.Find("Help").GetComponent<MeshRenderer>();
        MeshHelp.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");


        tk2dTextMeshCount = this.gameObject.transform.Find("Count").GetComponent<tk2dTextMesh>();
    }

    void Update()
    {
        if (!WaitFade && DragDown)
        {
            var pos = DragButton.transform.localPosition;
            // Dragging right past 125 units goes to the previous page and dragging left past -125
            // goes to the next; DragDown is cleared so one press flips at most one page.
            if (pos.x - DragOrgPos.x > 125.0f)
            {
                DragDown = false;
                ButtonLast();

            }
            else if (pos.x - DragOrgPos.x < -125.0f)
            {
                DragDown = false;
                ButtonNext();
            }
        }
    }

    public void Show(List<string> helplist,System.Action callback)
    {
        CurrHelp = 0;
        HelpList = helplist;
        Callback = callback;
        this.gameObject.SetActive(true);

        tk2dTextMeshCount.text = (CurrHelp + 1) + " / " + helplist.Count;
        StartCoroutine(ShowHelp());
    }

    IEnumerator ShowHelp()
    {
        this.gameObject.SetActive(true);
        MeshHelp.renderer.enabled = false;
        StartCoroutine(LoadTexture(HelpList[0]));

        CurrHelp = 0;
        tk2dTextMeshCount.text = (CurrHelp + 1) + " / " + HelpList.Count;

        yield return new WaitForSeconds(0.3f);
        // Frees unused assets after a 0.3 second pause.
        Resources.UnloadUnusedAssets();


        WaitFade = false;
    }

    public void CloseButton()
    {
        this.gameObject.SetActive(false);

        if (Callback != null)
            Callback();
    }

    public void DragButtonDown()
    {
        DragDown = true;
    }

    public void DragButtonRelease()
    {
        DragDown = false;

        // Releasing snaps the drag button back to the position recorded in Awake.
        DragButton.transform.localPosition = DragOrgPos;
    }

    void ButtonNext()
    {
        if (WaitFade)
            return;

        CurrHelp++;
        // Wraps around: with 3 pages, index 2 advances to 3 and resets to 0.
        if (CurrHelp >= HelpList.Count)
            CurrHelp = 0;

        StartCoroutine(LoadHelp(true));
    }

    void ButtonLast()
    {
        if (WaitFade)
            return;

        CurrHelp--;
        // Wraps the other way: index 0 goes back to Count - 1.
        if (CurrHelp < 0)
            CurrHelp = HelpList.Count - 1;

        StartCoroutine(LoadHelp(false));
    }

    IEnumerator LoadHelp(bool next)
    {
        WaitFade = true;

        var eff = MeshHelp.GetComponent<UIEffectColor>();
        if (eff != null)
        {
            // Fades the image alpha from 1 to 0 over 0.4 seconds while it slides out, to -1100 for
            // next and to +1100 for previous.
            eff.ColorStart.a = 1.0f;
            eff.ColorEnd.a = 0.0f;
            eff.LifeTime = 0.4f;
            eff.ReStart();
        }
        var fade = MeshHelp.GetComponent<UIFadeInOut>();
        var vv = MeshHelp.transform.localPosition;
        fade.MoveEffect(vv.x, next ? -1100.0f : 1100.0f, UIFadeInOut.DefSpeed, false);
        while (!fade.IsMoveEnd())
            yield return null;

        tk2dTextMeshCount.text = (CurrHelp + 1) + " / " + HelpList.Count;
        // The new page slides in from the opposite side to 0 while its texture loads in a separate
        // coroutine.
        fade.MoveEffect(next ? 1100.0f : -1100.0f, 0.0f, UIFadeInOut.DefSpeed, false);

        StartCoroutine(LoadTexture(HelpList[CurrHelp]));


        while (!fade.IsMoveEnd())
            yield return null;


        WaitFade = false;

        // Waits until a texture is assigned before freeing unused assets.
        while (MeshHelp.renderer.material.mainTexture == null)
            yield return null;

        Resources.UnloadUnusedAssets();
    }

    IEnumerator LoadTexture(string filename)
    {
        var url = "file://" + Application.persistentDataPath + "/Event/" + filename + ".unity3d";
        while (!Caching.ready)
            yield return null;

        // Caching must be ready before LoadFromCacheOrDownload is used; with caching on, the
        // bundle is stored under version 1.
        var www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
        yield return www;

        if (www.error != null && www.error != "")
        {
            MeshHelp.renderer.material.mainTexture = null;
        }
        else if (www.assetBundle != null)
        {
            if (www.assetBundle.mainAsset != null)
            {
                MeshHelp.renderer.material.mainTexture = (Texture)www.assetBundle.mainAsset;
            }
            // Unload(false) releases the bundle but keeps the texture already taken from it.
            www.assetBundle.Unload(false);
        }

        www.Dispose();

        // When a texture is present, the renderer is shown and faded in from alpha 0 to 1 over 0.3
        // seconds.
        if (MeshHelp.renderer.material.mainTexture != null)
        {
            MeshHelp.renderer.enabled = true;
            var eff = MeshHelp.GetComponent<UIEffectColor>();
            if (eff != null)
            {
                eff.ColorStart.a = 0.0f;
                eff.ColorEnd.a = 1.0f;
                eff.LifeTime = 0.3f;
                eff.ReStart();
            }
        }
    }
}
