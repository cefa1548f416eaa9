/*
 * Runs a tip panel: it shows a random tip string and, optionally, a full character picture, then
 * clears AS_GlobalData.Instance.tipsWait. Start launches LoadDes and, when showChar is true,
 * LoadChar; otherwise it clears tipsWait at once. LoadDes waits for the string table, then shows a
 * tip and repeats every 5 s while LoopTip is set. LoadChar waits for the character position table,
 * picks a random character whose shadow is enabled, loads its texture through TextureLoaderClass
 * with a fallback, fades it in and places it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 小知識物件.
/// </summary>
public class AS_TipsClass : MonoBehaviour
{
    public bool LoopTip;
    public bool showChar = true;
    GameObject CharFull, CharFullAnchor;
    MeshRenderer MeshCharFull;
    GameObject DesLayer;
    Vector3 OrgPos;

    void Awake()
    {
        CharFull = transform.Find("CharFull").gameObject;
        CharFullAnchor = CharFull.transform.Find("CharFull").gameObject;
        MeshCharFull = CharFullAnchor.GetComponent<MeshRenderer>();
        // The renderer stays hidden until a texture has been assigned in LoadChar.
        MeshCharFull.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
        MeshCharFull.renderer.enabled = false;

        DesLayer = transform.Find("DesLayer").gameObject;
        OrgPos = CharFull.transform.localPosition;

    }

    void Start()
    {
        AS_Tracer tracer = new AS_Tracer("AS_TipsClass.Start");
        StartCoroutine(LoadDes());

        if (showChar)
        {
            StartCoroutine(LoadChar());
        }
        else
        {
            AS_GlobalData.Instance.tipsWait = false;
        }

        tracer.Exit();
    }
    
    private IEnumerator LoadDes()
    {
        AS_Tracer tracer = new AS_Tracer("AS_TipsClass.LoadDes");

        while (!AS_StringTable.Instance.loaded)
        {
            yield return null;
        }
        tracer.TakeTime("1");

        DesLayer.SetActive(true);
        // The do-while shows at least one tip. LoopTip is read after each 5 s wait, so clearing it
        // stops the loop after the current tip.
        do
        {
            // Integer Random.Range excludes its maximum, so the string id is between 1300951 and
            // 1300966.
            DesLayer.transform.Find("Text").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.s(1300000 + UnityEngine.Random.Range(951, 967)), 16, 4);
            yield return new WaitForSeconds(5);
        } while (LoopTip);

        tracer.Exit();
    }

    private IEnumerator LoadChar()
    {
        AS_Tracer tracer = new AS_Tracer("AS_TipsClass.LoadChar");

        // 等待角色位置物件建立.
        while (AS_CharacterFullPosTable.Instance == null)
        {
            yield return null;
        }
        // 等待角色位置表讀取完成.
        while (!AS_CharacterFullPosTable.Instance.loaded)
        {
            yield return null;
        }
        tracer.TakeTime("1");

        // 挑選有陰影的角色.
        List<int> _l = new List<int>();
        foreach (KeyValuePair<int, AS_CharPosDefine> pair in AS_CharacterFullPosTable.Instance.PosLTable)
        {
            if (pair.Value.ShadowEnable)
            {
                _l.Add(pair.Value.id);
            }
        }

        // Used when no table entry has ShadowEnable set.
        int charID = 6;
        if (_l.Count > 0)
        {
            charID = _l[UnityEngine.Random.Range(0, _l.Count)];
        }
        tracer.TakeTime("2");

        TextureLoaderClass Loader = gameObject.GetComponent<TextureLoaderClass>();
        Loader.CharFull(charID, false);
        while (!Loader.Loaded)
        {
            yield return null;
        }
        tracer.TakeTime("3");

        // 讀不到圖改成小婕.
        if (Loader.texture == null)
        {
            _l.Clear();
            _l.Add(2);
            _l.Add(6);
            _l.Add(10);
            charID = _l[UnityEngine.Random.Range(0, _l.Count)];

            Loader.CharFull(charID, false);
            while (!Loader.Loaded)
            {
                yield return null;
            }
        }
        tracer.TakeTime("4");

        MeshCharFull.renderer.material.mainTexture = Loader.texture;
        // Reset runs only after the texture has been assigned to the material.
        Loader.Reset();
        tracer.TakeTime("5");

        if (MeshCharFull.renderer.material.mainTexture != null)
        {
            MeshCharFull.renderer.enabled = true;
            UIEffectColor eff = CharFullAnchor.GetComponent<UIEffectColor>();
            eff.ColorStart.a = 0;
            eff.ColorEnd.a = 1;
            eff.LifeTime = 0.2f;
            eff.ReStart();

            CharFull.transform.localScale = new Vector3(1.7f, 1.7f, 1);
            // Scales the anchor to the texture's pixel size; a 512x1024 texture gives a scale of
            // (512, 1024, 1).
            CharFullAnchor.transform.localScale = new Vector3(MeshCharFull.renderer.material.mainTexture.width, MeshCharFull.renderer.material.mainTexture.height, 1);
            AS_CharPosDefine data;
            // _l is empty only when no character had a shadow and the first load worked. In that
            // case the 1.7 scale stays and the table is not consulted.
            if (_l.Count > 0 && AS_CharacterFullPosTable.Instance.PosLTable.TryGetValue(charID, out data))
            {
                CharFull.transform.localPosition = data.Pos;
                CharFull.transform.localScale = data.Scale;
            }
        }
        tracer.Exit();

        // Waiting 0.5 s gives the 0.2 s fade time to finish before tipsWait is released.
        yield return new WaitForSeconds(0.5f);
        AS_GlobalData.Instance.tipsWait = false;
    }
}
