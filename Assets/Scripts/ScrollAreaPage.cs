/*
 * Pages a row of GameObjects horizontally inside the "Content" child, placing them one Width
 * apart, and keeps dot indicators and left and right arrows in step with the current page. Callers
 * add pages with SetObject, call ValiLoop afterwards when LoopScroll is on, and use ClearObject to
 * empty the row. Input comes through DragButtonDown, DragButtonRelease, NextButton, LastButton and
 * ButtonClick. Each frame, Update moves Content with the drag handle, turns a long drag into a
 * page change, and returns Content to curPage * -Width once the UIFadeInOut move has ended. Every
 * method reads or updates the same state: curPage, ButtonID and the Dot list.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Scroll
/// 2013-08-08
/// </summary>

public class ScrollAreaPage: MonoBehaviour 
{
	/// <summary>
	/// Seconds between automatic page advances when AutoScroll is on. Update counts this only while
	/// the view is idle.
	/// </summary>
	public float AutoTime = 5.0f;
	/// <summary>
	/// Spacing of pages in Content's local x. Page n sits at n * Width and is centred when Content
	/// is at n * -Width.
	/// </summary>
	public float Width = 540;
	public float Speed = 3000;

    public bool WithScale = false;
    public bool AutoScroll = false;
    /// <summary>
    /// How far the drag handle must move from its rest position before a drag becomes a page
    /// change. A move to the right goes to the previous page; a move to the left goes to the next
    /// page.
    /// </summary>
    public float AutoRange = 150.0f;
    /// <summary>
    /// A tap counts only while the drag handle's x stays within this distance of 0. ButtonClick and
    /// a locked NextButton both use this check.
    /// </summary>
    public float ClickRange = 12.5f;
    /// <summary>
    /// Lowest scale given to a page that is within one Width of the centre. Pages further away
    /// still get 0.
    /// </summary>
    public float ScaleLimit = 0.0f;
    public bool LoopScroll = false;
    /// <summary>
    /// When set, a drag cannot start, and NextButton and LastButton snap Content to the page
    /// instead of animating it.
    /// </summary>
    public bool LockScroll = false;

    public System.Action ButtonCallBack = null;
    public System.Action ScrollCallBack = null;

    GameObject DragButton = null;
    GameObject Content = null;
    UIFadeInOut FadeInOut = null;
    GameObject ArrowL = null;
    GameObject ArrowR = null;
    /// <summary>
    /// Copies made by ValiLoop. EndLoopObject is a copy of the first page placed after the last
    /// page. HeadLoopObject is a copy of the last page placed at -Width. Wrap-around animations end
    /// on these copies.
    /// </summary>
    GameObject HeadLoopObject = null;
    GameObject EndLoopObject = null;
    /// <summary>
    /// The first and last pages added through SetObject; ValiLoop copies them.
    /// </summary>
    GameObject HeadObject = null;
    GameObject EndObject = null;

    GameObject DotLayer = null;
    GameObject DotDummy = null;
    
    /// <summary>
    /// One dot per page, in the same order as ButtonID. It is filled only while DotLayer is active.
    /// </summary>
    List<DotClass> Dot = new List<DotClass>();
    /// <summary>
    /// Page ids in the order they were added. A page's index here is also its child index and its
    /// dot index.
    /// </summary>
    List<int> ButtonID = new List<int>();

    /// <summary>
    /// Index of the current page in ButtonID. Content's resting x is always derived from it as
    /// curPage * -Width.
    /// </summary>
    int curPage = 0;
    bool DragDown = false;
    /// <summary>
    /// Rest position of the drag handle, captured once in Awake. DragButtonRelease puts the handle
    /// back here.
    /// </summary>
    Vector3 DragOrgPos;
    float AutoTimeCount = 0;

	
    /// <summary>
    /// Each child is looked up by a fixed name or path, so every one of them must exist when the
    /// component wakes.
    /// </summary>
    void Awake()
    {
        DragButton = transform.Find("DraggableButton").gameObject;
        DragOrgPos = DragButton.transform.localPosition;
        Content = transform.Find("Content").gameObject;
        FadeInOut = Content.GetComponent<UIFadeInOut>();
        ArrowL = (transform.Find("Button").transform.Find("LastButton")).gameObject;
        ArrowR = (transform.Find("Button").transform.Find("NextButton")).gameObject;
        DotLayer = transform.Find("Dot").gameObject;
        DotDummy = DotLayer.transform.Find("Dummy").gameObject;
    }

    void Update()
    {
        if ( DragDown ) 
        { 
            //拖動
            Vector3 pos = Content.transform.localPosition;
            // Content follows the handle on top of the current page's offset. For example, on page
            // 2 with Width 540 and the handle at x -100, Content goes to x -1180.
            pos.x = DragButton.transform.localPosition.x + curPage * -Width;
            Content.transform.localPosition = pos;

            // DragDown is cleared before the page change, so the drag ends at once. The same drag
            // therefore cannot trigger a second change.
            if (DragButton.transform.localPosition.x - DragOrgPos.x > AutoRange )
            {
                DragDown = false;
                LastButton();
            } else
            if ( DragButton.transform.localPosition.x - DragOrgPos.x < -AutoRange  )
            {
                DragDown = false;
                NextButton();
            }
        } else
        if (FadeInOut.IsMoveEnd())
        { 
			// In loop mode Content jumps straight to the page. After a wrap animation ends on a
			// loop copy, this moves Content onto the real page at the other end.
			if( LoopScroll)
			{
				if( Content.transform.localPosition.x != curPage * -Width )
				{
					var newPos = Content.transform.localPosition;
                	newPos.x = curPage * -Width;
                	Content.transform.localPosition = newPos;
				}
			} else
			{
				//不拖動
	            if ( Content.transform.localPosition.x != curPage * -Width ) 
	            {  
         			// Without loop mode, a released drag or any other offset is animated back to
         			// the current page at Speed.
         			FadeInOut.MoveEffect(Content.transform.localPosition.x, curPage * -Width, Speed, false);
	            } 
			}
        }

        // Scales are refreshed every frame after Content has moved, so they follow both dragging
        // and animations.
        UpdateScale();
        if (AutoScroll)
        {
            // The timer runs only while there is no drag, there are at least two pages and no move
            // is running. Any other frame resets the timer, so a full AutoTime of idle time is
            // needed before the next advance.
            if ( (!DragDown) && (ButtonID.Count > 1) && FadeInOut.IsMoveEnd()) 
            {
                AutoTimeCount += Time.deltaTime;
                if (AutoTimeCount > AutoTime)
                {
                    AutoTimeCount = 0;
                    NextButton();
                }
            }
            else
            {
                AutoTimeCount = 0;
            }
        }
    }

    //更新被選中GameObject的Scale
    void UpdateScale()
    {
        if (WithScale == false)
        {
            return;
        }
        
        float dist;
        Vector3 scale;
        GameObject go;

        // Child i is taken to be page i. SetObject parents pages in order and ValiLoop adds its
        // copies after them, so the first ButtonID.Count children are the pages.
        for (int i = 0; i < ButtonID.Count; i ++)
        {
            go = Content.transform.GetChild(i).gameObject;
            dist = go.transform.localPosition.x + Content.transform.localPosition.x;
            if ( System.Math.Abs(dist) <= Width )
            {
                // Scale falls off linearly with distance from the centre. For example, with Width
                // 540, a page at x 1080 and Content at x -810, the distance is 270 and the scale
                // is 0.5.
                dist = 1.0f - (System.Math.Abs(dist) / Width);
                if (dist < ScaleLimit )
                {
                    dist = ScaleLimit;
                }
                scale.x = scale.y = dist;
            }
            else
            { 
                scale.x = scale.y = 0;
            }
            scale.z = 1;
            go.transform.localScale = scale;
        }

		// The loop copies are scaled separately because they are not among the first
		// ButtonID.Count children.
		if( LoopScroll )
		{
	        if ( EndLoopObject != null )
	        {
	            dist = EndLoopObject.transform.localPosition.x + Content.transform.localPosition.x;
	            if ( System.Math.Abs(dist) <= Width )
	            {
	                dist = 1.0f - (System.Math.Abs(dist) / Width);
	                if (dist < ScaleLimit )
	                {
	                    dist = ScaleLimit;
	                }
	                scale.x = scale.y = dist;
	            }
	            else
	            { 
	                scale.x = scale.y = 0;
	            }
	            scale.z = 1;
                EndLoopObject.transform.localScale = scale;
	        } 

	        if ( HeadLoopObject != null )
	        {
	            dist = HeadLoopObject.transform.localPosition.x + Content.transform.localPosition.x;
	            if ( System.Math.Abs(dist) <= Width )
	            {
	                dist = 1.0f - (System.Math.Abs(dist) / Width);
	                if (dist < ScaleLimit )
	                {
	                    dist = ScaleLimit;
	                }
	                scale.x = scale.y = dist;
	            }
	            else
	            { 
	                scale.x = scale.y = 1;
	            }
                scale.z = 1;
	    		HeadLoopObject.transform.localScale = scale;
	        }
		}
      
    }

    public void SetObjectSize( int size)
    {

    }

    public int GetObjectSize()
    {
        return ButtonID.Count;
    }

    /// <summary>
    /// The index argument is not used; the page is appended after the existing ones.
    /// </summary>
    public void SetObject( int index, int pageID, GameObject go)
    {
		SetObject(pageID,go);
    }

    public void SetObject(int pageID, GameObject go)
    {
        ButtonID.Add(pageID);
        Vector3 pos = go.transform.localPosition;
        go.transform.parent = Content.transform;
        // A new page goes one Width to the right of the previous one. For example, the third page
        // goes to x 1080 when Width is 540.
        pos.x = (ButtonID.Count - 1)* Width;
        go.transform.localPosition = pos;
        
        // The arrows are set as if the view is on the first page.
        ArrowR.SetActive(ButtonID.Count > 1 );
        ArrowL.SetActive(false);
        
        if (ButtonID.Count == 1 )
        {
            // The first page added is both head and end; every later page replaces only EndObject.
            HeadObject = EndObject = go;
        }
        else
        {
            EndObject = go;
        }

        if (DotLayer.activeSelf == true)
        {
            pos = DotLayer.transform.localPosition;
            // The dots are 55 apart and the layer is shifted left by half their total span to keep
            // them centred. For example, three dots at 0, 55 and 110 in a layer at -55 appear at
            // -55, 0 and 55.
            pos.x = (ButtonID.Count - 1)* -55f/2f;
            DotLayer.transform.localPosition = pos;

            GameObject DotGo = (GameObject)Instantiate(DotDummy) as GameObject;
            DotGo.SetActive(true);
            DotGo.transform.parent = DotLayer.transform;

            pos = DotDummy.transform.localPosition;
            pos.x = 55 * (ButtonID.Count - 1);
            DotGo.transform.localPosition = pos;
            Dot.Add(DotGo.GetComponent<DotClass>());
            Dot[Dot.Count - 1].SetState(false);
            // The new dot starts off, then the current page's dot is lit again.
            Dot[curPage].SetState(true);
        }

        if (WithScale)
        {
            float dist;
            Vector3 scale;

            // ScaleLimit is not applied here. UpdateScale applies it on later frames while
            // WithScale is on.
            dist = go.transform.localPosition.x + Content.transform.localPosition.x;
            if ( System.Math.Abs(dist) <= Width )
            {
                dist = 1.0f - (System.Math.Abs(dist) / Width);
                scale.x = scale.y = dist;
            }
            else
            { 
                scale.x = scale.y = 0;
            }
            scale.z = 1;

            go.transform.localScale = scale;
        }
    }

    /// <summary>
    /// Call after every SetObject. It adds clones for wrap-around: a copy of the first page after
    /// the last slot and a copy of the last page at -Width. Calling it again destroys the old head
    /// and end clones first.
    /// </summary>
    public void ValiLoop()
    {
		// At least one page is needed, because the copies are made from HeadObject and EndObject.
		if( HeadObject == null ) return;
		if( EndObject == null ) return;

		if( LoopScroll )
		{
			if( EndLoopObject != null )
			{
				Destroy(EndLoopObject);
			}
	        EndLoopObject = (GameObject)GameObject.Instantiate(HeadObject);
			EndLoopObject.transform.parent = Content.transform;
	        Vector3 pos = HeadObject.transform.localPosition;
	        // For example, with three pages and Width 540, the copy of the first page goes to x
	        // 1620, right after the last page at 1080.
	        pos.x = ButtonID.Count *Width;
	        EndLoopObject.transform.localPosition = pos;

			if( HeadLoopObject != null )
			{
				Destroy(HeadLoopObject);
			}

	        HeadLoopObject = (GameObject)GameObject.Instantiate(EndObject);
			HeadLoopObject.transform.parent = Content.transform;
	        pos = HeadObject.transform.localPosition;
	        // The copy of the last page sits one Width left of page 0, where LastButton's wrap
	        // animation ends.
	        pos.x = -Width;
	        HeadLoopObject.transform.localPosition = pos;
			
			// The new copies get an initial scale right away rather than waiting for the next
			// UpdateScale.
			if (WithScale)
	        {
	            float dist;
	            Vector3 scale;
	
	            dist = EndLoopObject.transform.localPosition.x + Content.transform.localPosition.x;
	            if ( System.Math.Abs(dist) <= Width )
	            {
	                dist = 1.0f - (System.Math.Abs(dist) / Width);
	                scale.x = scale.y = dist;
	            }
	            else
	            { 
	                scale.x = scale.y = 0;
	            }
	            scale.z = 1;
	            EndLoopObject.transform.localScale = scale;

	            dist = HeadLoopObject.transform.localPosition.x + Content.transform.localPosition.x;
	            if ( System.Math.Abs(dist) <= Width )
	            {
	                dist = 1.0f - (System.Math.Abs(dist) / Width);
	                scale.x = scale.y = dist;
	            }
	            else
	            { 
	                scale.x = scale.y = 0;
	            }
	            scale.z = 1;
	            HeadLoopObject.transform.localScale = scale;
	        }
		}
    }

    public void ClearObject()
    {   
        curPage = 0;
        if ( HeadLoopObject != null)
        {
            Destroy(HeadLoopObject);
        }
        if ( EndLoopObject != null )
        {
            Destroy(EndLoopObject);
        }        
        HeadLoopObject = null;
        EndLoopObject = null;
        HeadObject = null;
        EndObject = null;
        // Destroy takes effect at the end of the frame, so childCount and the child indexes stay
        // stable during this loop.
        for ( int i = 0 ; i < (Content.transform.childCount) ; i++)
        {
            Destroy(Content.transform.GetChild(i).gameObject);
            if (DotLayer.activeSelf == true && i < Dot.Count)
            {
                // Loop clones are children with no dot, so only indexes within the dot list have
                // a dot to destroy.
                Destroy(Dot[i].gameObject);
            }
        }
		ButtonID.Clear();
        Dot.Clear();


        // Content returns to x 0, the position of page 0, ready for new pages.
        Vector3 pos = Content.transform.localPosition;
        pos.x = 0;
        Content.transform.localPosition = pos;
    }

	public int GetCurPageID()
	{
		// The id of the current page. With no pages, indexing the empty list throws.
		return ButtonID[curPage];
	}

    #region Button

    public void DragButtonDown( ) 
    {
        // A drag starts only when scrolling is unlocked and no page animation is running.
        if ( (LockScroll == false) && (FadeInOut.IsMoveEnd()) )
        {
            DragDown = true;
        }
    }

    public void DragButtonRelease()
    {
        DragDown = false;
        // The handle snaps back to its rest position. Update then animates Content to the current
        // page, or snaps it there in loop mode.
        DragButton.transform.localPosition = DragOrgPos;
    }

    public void NextButton() 
    {
        if ( LockScroll ) 
        {
            // When locked, the call goes ahead only if the handle is within ClickRange of x 0.
            if (System.Math.Abs(DragButton.transform.localPosition.x) > ClickRange)
            { return; }
        }

        // Presses are ignored while a page animation is still running.
        if (!FadeInOut.IsMoveEnd()) 
        { return; }

        if( LoopScroll == false)
        {
            if (curPage + 1 >= ButtonID.Count)
            {
                return;
            }
            curPage ++;
        } else
        {
            // In loop mode the index wraps from the last page to 0.
            curPage ++;
            if (curPage == ButtonID.Count)
            {
                curPage = 0;
            }
        }

        // The arrows are shown only when a neighbouring page exists, even in loop mode.
        ArrowL.SetActive(curPage > 0);
        ArrowR.SetActive(curPage + 1 < ButtonID.Count);
        if( LockScroll == false )
        {
			// On a wrap to page 0 the animation targets the copy after the last page. For example,
			// with three pages and Width 540, it goes to -1620, and Update then snaps Content to
			// 0.
			FadeInOut.MoveEffect(Content.transform.localPosition.x, 
                (curPage != 0 ? curPage : ButtonID.Count) * -Width, Speed, false);
        } 
        else
        {
            // Locked scrolling moves Content instantly with no animation.
            Vector3 newPos = Content.transform.localPosition;
            newPos.x = curPage * -Width;
            Content.transform.localPosition = newPos;
        }

        if (DotLayer.activeSelf == true)
        {
            for (int i = 0; i < Dot.Count; i++)
            {
                Dot[i].SetState(curPage == i);
            }
        }

        // ScrollCallBack runs after curPage, the arrows and the dots are all updated.
        if ( ScrollCallBack != null )
        {
            ScrollCallBack();
        }



    }

    public void LastButton()
    {
        if (!FadeInOut.IsMoveEnd()) 
        { return; }

        if( LoopScroll == false)
        {
            // Below page 0 there is nothing to go back to unless loop mode is on.
            if (LoopScroll == false && curPage <= 0)
            { return; }
            curPage --;
        } else
        {
            curPage --;
            if (curPage < 0)
            {
                // In loop mode, going back from page 0 wraps to the last page.
                curPage = ButtonID.Count - 1 ;
            }
        }

        ArrowL.SetActive(curPage > 0);
        ArrowR.SetActive(curPage + 1 < ButtonID.Count);
        if( LockScroll == false)
        {
            // On a wrap to the last page the animation targets the copy at -Width. For example, it
            // goes to x 540 when Width is 540, and Update then snaps Content to (count - 1) *
            // -Width.
            FadeInOut.MoveEffect(Content.transform.localPosition.x,
                (curPage != (ButtonID.Count - 1) ? curPage : -1) * -Width, Speed, false);
        } 
        else
        {
            Vector3 newPos = Content.transform.localPosition;
            newPos.x = curPage * -Width;
            Content.transform.localPosition = newPos;
        }
        
        if (DotLayer.activeSelf == true)
        {
            for (int i = 0; i < Dot.Count; i++)
            {
                Dot[i].SetState(curPage == i);
            }
        }

        
        if ( ScrollCallBack != null )
        {
            ScrollCallBack();
        }
    }

    public void ButtonClick()
    {
        // A release counts as a click only when the handle has barely moved, which separates a tap
        // from a drag.
        if ( System.Math.Abs(DragButton.transform.localPosition.x) <= ClickRange )
        {
            if ( ButtonCallBack != null )
            {
                ButtonCallBack();
            }
        }
    }

	public void ForceSetTarget(int index,bool WithOutScale = false)
	{
		// The index is used as given with no range check; Content jumps there without animation.
		curPage = index;

        
		Vector3 newPos = Content.transform.localPosition;
        newPos.x = curPage * -Width;
        Content.transform.localPosition = newPos;

		// Passing true skips the scale refresh.
		if( WithOutScale == false )
		{
	        UpdateScale();
		}

        if (DotLayer.activeSelf == true)
        {
            for (int i = 0; i < Dot.Count; i++)
            {
                Dot[i].SetState(curPage == i);
            }
        }

        ArrowL.SetActive(curPage > 0);
        ArrowR.SetActive(curPage + 1 < ButtonID.Count);
    }

	public void ForceSetTargetByID(int id)
	{
		for( int i =0 ; i < ButtonID.Count ; i++ )
		{
			// Only the first page with a matching id is used. If no page matches, curPage stays as
			// it is, but the scales and arrows are still refreshed.
			if( ButtonID[i] == id )
			{
				ForceSetTarget(i,true);
				break;
			}
		}
        
		UpdateScale();
        ArrowL.SetActive(curPage > 0);
        ArrowR.SetActive(curPage + 1 < ButtonID.Count);
	}

    public void EnableButton( bool state )
    {
        // The colliders are found again by path on each call. The flag turns input on or off for
        // the drag handle and both arrows together.
        transform.Find ("DraggableButton").GetComponent<BoxCollider>().enabled = state;
        transform.Find ("Button/LastButton").GetComponent<BoxCollider>().enabled = state;
        transform.Find ("Button/NextButton").GetComponent<BoxCollider>().enabled = state;
    }
    #endregion
}
