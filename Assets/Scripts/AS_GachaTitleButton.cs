/*
 * Drives one slot of the gacha title bar. Pressing and releasing its draggable button tells the
 * owning AS_GachaTitleClass whether the user tapped or dragged. A coroutine counts Seconds down
 * once per second and shows only the largest whole unit left. AS_GachaTitleClass puts this
 * component on both the drag button and the icon, fills Index, GachaID and Seconds, and then calls
 * StartTime on the icons.
 */
using System.Collections;
using UnityEngine;

public class AS_GachaTitleButton : MonoBehaviour
{
    public AS_GachaTitleClass GachaTitle;
    public GameObject TimeObject;
    public Vector3 orgPos;
    public int Index;
    public int GachaID;
    public int Seconds;

    /// <summary>
    /// Tells the title class which slot is held so it can hide the other drag buttons, then records
    /// the start position so release can tell a tap from a drag.
    /// </summary>
    private void DraggableButtonDown()
    {
        if (GachaTitle)
            GachaTitle.TitleDragButtonDown(Index);

        orgPos = gameObject.transform.localPosition;
    }

    private void DraggableButtonRelease()
    {
        // A move of less than 20 units (squared length below 400) counts as a tap. For example, a
        // shift of (12, 10) gives 244 and selects this slot, while (20, 5) gives 425 and ends a
        // drag instead.
        if ((gameObject.transform.localPosition - orgPos).sqrMagnitude < 20.0f * 20.0f && GachaTitle)
            GachaTitle.SelectGacha(Index, GachaID);
        else if (GachaTitle)
            GachaTitle.TitleDragButtonUp();
    }

    public void StartTime()
    {
        StartCoroutine(valiTime());
    }

    /// <summary>
    /// Loops for as long as the object runs coroutines. The TimeD, TimeH and TimeM children and the
    /// tk2dTextMesh are looked up once, before the loop.
    /// </summary>
    IEnumerator valiTime()
    {
        GameObject goD = TimeObject.transform.Find("TimeD").gameObject;
        GameObject goH = TimeObject.transform.Find("TimeH").gameObject;
        GameObject goM = TimeObject.transform.Find("TimeM").gameObject;
        tk2dTextMesh tm = TimeObject.GetComponent<tk2dTextMesh>();

        while (true)
        {
            Seconds--;
            // Clamped at zero, so an expired timer stays hidden on every later tick.
            if (Seconds < 0) Seconds = 0;
            if (TimeObject != null)
            {
                // Only the largest unit is shown. For example, 90061 seconds gives m=1501, h=25
                // and d=1, so "1" appears with the day marker, while 3599 seconds gives 59 with
                // the minute marker.
                int m = Seconds / 60;
                int h = m / 60;
                int d = h / 24;
                TimeObject.SetActive(true);
                goD.SetActive(false);
                goH.SetActive(false);
                goM.SetActive(false);
                if (d > 0)
                {
                    tm.text = d.ToString();
                    goD.SetActive(true);
                }
                else if (h > 0)
                {
                    tm.text = h.ToString();
                    goH.SetActive(true);
                }
                else if (m > 0)
                {
                    tm.text = m.ToString();
                    goM.SetActive(true);
                }
                else if (Seconds > 0)
                {
                    tm.text = "1";
                    goM.SetActive(true);
                }
                else
                {
                    TimeObject.SetActive(false);
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }
}
