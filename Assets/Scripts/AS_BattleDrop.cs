/*
 * Spawns a collectible battle drop, tosses it to a landing spot, bobs it there and, on request,
 * flies it to a collector before granting its reward. StartDrop picks the sprite, scale, bob
 * amplitude and landing tween by drop type. Update then bobs the sprite and keeps the shadow on
 * the ground. StartGet works only after StartDrop; it tweens the drop to its target and ends in
 * GetComplete. GetComplete applies the reward through battleMain, which must be assigned, and
 * deactivates the object so the next StartDrop can reuse it.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class AS_BattleDrop : MonoBehaviour
{
    /// <summary>
    /// isActive is true from StartDrop until GetComplete. startGet is true while the collect tween
    /// runs. StartGet checks both flags.
    /// </summary>
    public bool isActive = false;
    public bool startGet = false;
    public GameObject particleEffect = null;	
    public GameObject starEffect = null;

    private AS_DropType dropType;
    private int dropValue;
    private bool isOverkill = false;
    
    public AS_BattleMainClass battleMain;
    
    public GameObject charObject = null;
    
    public GameObject dropObject;
    public GameObject shadowObject = null;
    /// <summary>
    /// startScale is the drop sprite's size. yOffset is both the base of the landing height and the
    /// shadow's scale.
    /// </summary>
    private float startScale = 1f;
    public float yOffset = 0.5f;

    /// <summary>
    /// Offset passed with the particle effect spawned on the character that picks up an SP or HP
    /// drop.
    /// </summary>
    private Vector3 getParticleOffset = new Vector3(0,2f,1);

    /// <summary>
    /// Bob phase in seconds, wrapped into one period of maxFloatTime. maxFloatDist is the bob
    /// amplitude.
    /// </summary>
    private float curFloatTime = 0f;
    private float maxFloatTime = 5f;
    private float maxFloatDist = 1f;
    
    private float curMoveTime = 0f;
    /// <summary>
    /// dropTime is the landing tween length and is set in each branch of StartDrop. getMoveTime is
    /// the collect tween length.
    /// </summary>
    private float dropTime = 1.3f;
    private float getMoveTime = 0.5f;

    /// <summary>
    /// World targets for the last fallback branch of StartGet, indexed by the drop type's integer
    /// value.
    /// </summary>
    private static Vector3[] destPos = new Vector3[]
    {
        new Vector3(0, 0, 0),				// AS_DropType.NONE,			// 0
        new Vector3(6.707242f, 18.24773f, 0),     // AS_DropType.MONEY,			// 1
        new Vector3(-5.14f, 1.5f, -7.95f),		// AS_DropType.SOUL,			// 2
        new Vector3(0, 0, 0),				// AS_DropType.SP1,				// 3
        new Vector3(0, 0, 0),				// AS_DropType.HP1,				// 4
        new Vector3(0, 0, 0),				// AS_DropType.SP2,				// 5
        new Vector3(0, 0, 0),				// AS_DropType.HP2,				// 6
        new Vector3(3.25f, 1.5f, -7.95f),	// AS_DropType.EXP,				// 7
        new Vector3(0, 0, 0),				// AS_DropType.EGG,				// 8
        new Vector3(-0.15f, 1.5f, -7.95f),	// 9
        new Vector3(0, 0, 0),				// AS_DropType.CLAYDOLL1,		// 10
        new Vector3(0, 0, 0),				// AS_DropType.CLAYDOLL2,		// 11
        new Vector3(0, 0, 0),				// AS_DropType.CLAYDOLL3,		// 12
        new Vector3(0, 0, 0),				// AS_DropType.CLAYDOLL4,		// 13
        new Vector3(0, 0, 0),				// AS_DropType.CLAYDOLL5,		// 14
        new Vector3(0, 0, 0),				// AS_DropType.SOUL_POINT		// 15
        new Vector3(0, 0, 0),				// AS_DropType.TIMETICKET   	// 16
    };
    
    // DropType name used to get actual sprite name of sprite animation
    private static readonly string[] DropSpriteName = new string[] {
        string.Empty,				// AS_DropType.NONE,			// 0
        "Drop_Coin",				// AS_DropType.MONEY,			// 1
        "Drop_Soul",				// AS_DropType.SOUL,			// 2
        "Drop_Skill",				// AS_DropType.SP1,				// 3 
        "Drop_Heart",				// AS_DropType.HP1,				// 4
        "Drop_Skill",				// AS_DropType.SP2,				// 5
        "Drop_Heart",				// AS_DropType.HP2,				// 6
        "Drop_Soul",				// AS_DropType.EXP,				// 7
        string.Empty,			    // AS_DropType.EGG,				// 8
        "Drop_Soul",				// 9
        "ClayDoll_1",				// AS_DropType.CLAYDOLL1,		// 10
        "ClayDoll_2",				// AS_DropType.CLAYDOLL2,		// 11
        "ClayDoll_3",				// AS_DropType.CLAYDOLL3,		// 12
        "ClayDoll_4",				// AS_DropType.CLAYDOLL4,		// 13
        "ClayDoll_5",				// AS_DropType.CLAYDOLL5		// 14
        "Soul",                     // AS_DropType.SOUL_POINT		// 15
        string.Empty                // AS_DropType.TIMETICKET       // 16
    };	
		
	/// <summary>
	/// Keeps the drop hidden until StartDrop activates it.
	/// </summary>
	void Awake()
	{
		gameObject.SetActive(false);
	}
	
	// Use this for initialization
	void Start ()
	{
	}

    // Update is called once per frame
    void Update()
    {
        // The shadow copies x and z but stays at y 0, so it marks the ground under the drop while
        // the drop flies or bobs.
        if (shadowObject != null)
        {
            shadowObject.transform.position = new Vector3(
                gameObject.transform.position.x,
                0,
                gameObject.transform.position.z);
        }

		// Subtracting one period instead of resetting to 0 keeps the phase continuous, so the bob
		// does not jump.
		curFloatTime += Time.deltaTime;
		if(curFloatTime > maxFloatTime)
			curFloatTime -= maxFloatTime;

        // One sine cycle per maxFloatTime. With maxFloatTime 3 and curFloatTime 0.75 the angle is
        // π/2, so yPos is the full +maxFloatDist; at 2.25 s it is -maxFloatDist.
        float yPos = maxFloatDist * Mathf.Sin(2.0f * Mathf.PI * curFloatTime / maxFloatTime);

        // set drop position
        dropObject.transform.localPosition = new Vector3(0, yPos, 0);

    }

	/// <summary>
	/// Activates the drop at pos, or at a fixed local spot for an overkill drop. It picks the look
	/// from _dropType and starts an arc of 0.5 s, or 1.3 s for overkill, to the point where the
	/// drop will bob. _dropType must be a valid index into DropSpriteName, because the default case
	/// indexes that table with it.
	/// </summary>
	public void StartDrop(int _dropType, int _dropValue, Vector3 pos, bool _isOverkill) 
    {
		isActive = true;
		startGet = false;

        isOverkill = _isOverkill;
        if (shadowObject)
        {
            shadowObject.SetActive(!isOverkill);
        }
		
		gameObject.SetActive(true);

		dropType = (AS_DropType) _dropType;
		dropValue = _dropValue;

        // 회전 속도 조정
        maxFloatTime = 5f;

        // set sprite
		switch(dropType)
		{
		// maxFloatTime is reset to 5 just before this switch, because SOUL, SP1 and HP1 set it to
		// 3 and the object is reused. The animated types here keep the same size whether or not
		// the drop is an overkill.
		case AS_DropType.MONEY:
			dropObject.GetComponent<tk2dSpriteAnimator>().Play("Coin");
			startScale = 0.03f;
			yOffset = 0.84f;
			maxFloatDist = 0.4f;
			break;
		case AS_DropType.SOUL:
			dropObject.GetComponent<tk2dSpriteAnimator>().Play("SoulStone");
			startScale = 0.018f;
			yOffset = 0.6f;
			maxFloatDist = 0.5f;
			maxFloatTime = 3f;
			break;
		case AS_DropType.SP1:
			dropObject.GetComponent<tk2dSpriteAnimator>().Play("SkillStone");
			startScale = 0.018f;
			yOffset = 0.6f;
			maxFloatDist = 0.5f;
			maxFloatTime = 3f;
			break;
		case AS_DropType.HP1:
			dropObject.GetComponent<tk2dSpriteAnimator>().Play("HealStone");
			startScale = 0.018f;
			yOffset = 0.6f;
			maxFloatDist = 0.5f;
			maxFloatTime = 3f;
			break;
		case AS_DropType.SP2:
			dropObject.GetComponent<tk2dSpriteAnimator>().Play("SkillStone");
			startScale = 0.04f;
			yOffset = 1.2f;
			maxFloatDist = 0.3f;
			break;
		case AS_DropType.HP2:
			dropObject.GetComponent<tk2dSpriteAnimator>().Play("HealStone");
			startScale = 0.04f;
			yOffset = 1.2f;
			maxFloatDist = 0.3f;
			break;
		case AS_DropType.EGG:
			dropObject.GetComponent<tk2dSpriteAnimator>().Stop();
			// For EGG, dropValue is an item id. Its icon number is zero-padded to four digits, so
			// icon 7 gives "Icon0007".
			int eggId = _dropValue;
			AS_ItemDefine itemDefine = AS_ItemDataDefine.GetInstance().Find(eggId);
			string iconStr = "Icon" + string.Format("{0:D4}", itemDefine.icon);
			dropObject.GetComponent<tk2dSprite>().SetSprite(battleMain.GetItemSpriteCollection(), iconStr);

            // Overkill drops use far larger scales, an amplitude of 18 and yOffset 0, because they
            // are placed and moved in local coordinates below rather than at the world pos.
            if (!isOverkill)
            {
                startScale = 0.035f * 1.0f;
                yOffset = 1.5f;
                maxFloatDist = 0.4f * 1.0f;
            }
            else
            {
                startScale = 1.58f;
                yOffset = 0f;
                maxFloatDist = 18f * 1.0f;
            }

            break;
		case AS_DropType.SOUL_POINT:
			dropObject.GetComponent<tk2dSpriteAnimator>().Stop();
            dropObject.GetComponent<tk2dSprite>().SetSprite(battleMain.GetItemSpriteCollection(), "point_stone");

			if (!isOverkill)
			{
                startScale = 0.035f * 1.0f;
	
				yOffset = 1.5f;
				maxFloatDist = 0.4f * 1.0f;
			}
			else
			{
				startScale = 1f;
				yOffset = 0f;
				maxFloatDist = 18f * 1.0f;
			}

            
			break;

            case AS_DropType.TIMETICKET:
                dropObject.GetComponent<tk2dSpriteAnimator>().Stop();
                int timeTicketId = _dropValue;
                // The ticket sprite name is "Ticket" followed by the unpadded id, so id 3 gives
                // "Ticket3".
                string timeTicketIconStr2 = "Ticket" + (int)timeTicketId;
                dropObject.GetComponent<tk2dSprite>().SetSprite(battleMain.GetItemSpriteCollection(), timeTicketIconStr2);

                if (!isOverkill)
                {
                    startScale = 0.035f * 1.0f;
                    yOffset = 1.5f;
                    maxFloatDist = 0.4f * 1.0f;
                }
                else
                {
                    startScale = 1f;
                    yOffset = 0f;
                    maxFloatDist = 18f * 1.0f;
                }

                break;


                default:
			dropObject.GetComponent<tk2dSpriteAnimator>().Stop();

			// All remaining types take their sprite name from DropSpriteName by integer type.
			dropObject.GetComponent<tk2dSprite>().SetSprite(battleMain.GetItemSpriteCollection(), DropSpriteName[(int)dropType]);

			if (!isOverkill )
			{
				startScale = 0.03f * 1.0f;
				yOffset = 2.2f;
				maxFloatDist = 0.4f * 1.0f;
			}
			else
			{
				startScale = 1.3f;
				yOffset = 0f;
				maxFloatDist = 18f * 1.0f;
			}
			break;
		}

        // set size
        gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
        // The root stays at unit scale, so startScale alone sets the sprite's size. The shadow's
        // scale follows yOffset, for example 0.6 for SOUL.
        dropObject.transform.localScale = new Vector3(startScale, startScale, 1f);
        if (shadowObject)
        {
            shadowObject.transform.localScale = new Vector3(yOffset, yOffset, 1f);
        }

        // set start postion
		if (isOverkill)
		{
			gameObject.transform.localPosition = new Vector3(-465, -65 , 100);
		}
        else
        {
            gameObject.transform.position = pos;
            
        }

		// set end position and start move
		if (isOverkill)
		{
			float x = 0f;
			float y = -400f;
			float z = 100;

			Vector3 destPos = new Vector3(x, y, z);
			dropTime = 1.3f;

			Vector3[] path = new Vector3[2];
			// Start (-465,-65,100) and end (0,-400,100) meet at midpoint (-232.5,-232.5,100).
			// Adding (50,50,0) gives (-182.5,-182.5,100), which bends the flight.
			path[0] = Vector3.Lerp(gameObject.transform.localPosition, destPos, 0.5f) + new Vector3(50, 50, 0);
			path[1] = destPos;

			TweenParms par = new TweenParms().Prop("localPosition", new PlugVector3Path(path, EaseType.EaseInOutSine, PathType.Linear));
			HOTween.To(gameObject.transform, dropTime, par);

			if (particleEffect != null)
			{
				particleEffect.GetComponent<ParticleSystem>().Play();		
			}
			if (starEffect != null)
			{
				starEffect.GetComponent<ParticleSystem>().Play();        
			}
		}
		else
		{
			float deltaX;

			// Types from CLAYDOLL1 through TIMETICKET, by integer range, land straight ahead. All
			// others scatter 1 to 6 units left or right at random, and every drop gets a z jitter
			// of up to 0.8.
			if ((int)dropType >= (int)AS_DropType.CLAYDOLL1
				&& (int)dropType <= (int)AS_DropType.TIMETICKET)
			{
				deltaX = 0f;
			}
			else
			{
				deltaX = Random.Range(1.0f, 6.0f);
				if(Random.Range(0, 2) == 0)
					deltaX *= -1;
			}
			float destX = pos.x + deltaX;
			// Landing height is yOffset plus one bob amplitude, so HP1 lands at 0.6 + 0.5 = 1.1.
			float destY = yOffset + maxFloatDist;
			float destZ = pos.z + Random.Range(-0.8f, 0.8f);
			
			Vector3 destPos = new Vector3(destX, destY, destZ);

			dropTime = 0.5f;
			
			Vector3[] path = new Vector3[2];
			// Raising the midpoint 5 units makes the drop hop in an arc instead of sliding.
			path[0] = Vector3.Lerp(pos, destPos, 0.5f) + new Vector3(0, 5, 0);
			path[1] = destPos;
			
			TweenParms par = new TweenParms().Prop("position", new PlugVector3Path(path, EaseType.EaseInOutSine, PathType.Linear));
			HOTween.To(gameObject.transform, dropTime, par);
		}
    }

	// move to Front door
	public void StartGet()
	{
		// Ignores drops that are not out or are already flying, so repeated calls do nothing.
		if (!isActive || startGet)
			return;
		
		// Set before the branches. The SP and HP branches clear it when no character is found, so
		// a later call can retry while the drop stays on the field.
		startGet = true;

		curMoveTime = 0f;
		getMoveTime = 0.5f;

		// A random delay of up to 0.3 s staggers drops that are collected together.
		float getDelay = Random.Range(0f, 0.3f);
        if (dropType == AS_DropType.SP1 || dropType == AS_DropType.SP2)
        {
            // The drop flies to the character battleMain chooses and shrinks to 0.2. GetComplete
            // later uses the same charObject.
            charObject = battleMain.GetPlayerCharObjectToAddSP();
            if (charObject)
            {
                TweenParms par = new TweenParms().Prop("position", charObject.transform.position + AS_BattleDefine.CHAR_GET_DROP_OFFSET).Prop("localScale", new Vector3(0.2f, 0.2f, 1f)).Ease(EaseType.EaseInOutSine).Delay(getDelay).OnComplete(GetComplete);
                HOTween.To(gameObject.transform, getMoveTime, par);
            }
            else
            {
                AS_Log.Error("StartGet: dropType:" + dropType + ", cannot found valid char object");
                startGet = false;
            }
        }
        else if (dropType == AS_DropType.HP1 || dropType == AS_DropType.HP2)
        {
            charObject = battleMain.GetPlayerCharObjectToAddHP();
            if (charObject)
            {
                TweenParms par = new TweenParms().Prop("position", charObject.transform.position + AS_BattleDefine.CHAR_GET_DROP_OFFSET).Prop("localScale", new Vector3(0.2f, 0.2f, 1f)).Ease(EaseType.EaseInOutSine).Delay(getDelay).OnComplete(GetComplete);
                HOTween.To(gameObject.transform, getMoveTime, par);
            }
            else
            {
                AS_Log.Error("StartGet: dropType:" + dropType + ", cannot found valid char object");
                startGet = false;
            }
        }
        else if ((int)dropType >= (int)AS_DropType.CLAYDOLL1 && (int)dropType <= (int)AS_DropType.CLAYDOLL5)
        {
            Vector3 destPos;
            destPos = new Vector3();
            TweenParms par = new TweenParms();

            // Without overkill, clay dolls fly to a fixed world point and shrink to 0.4. With
            // overkill, they rise to local y 20 and z 200, keeping their x and scale.
            if (!isOverkill)
            {
                destPos.x = 2.687157f;
                destPos.y = 16.73056f;
                destPos.z = 0;
                par.Prop("position", destPos);

            }
            else
            {
                destPos.x = gameObject.transform.localPosition.x;
                destPos.y = 20f;
                destPos.z = 200f;
                par.Prop("localPosition", destPos);
            }
            if (!isOverkill)
            {
                
                par.Prop("localScale", new Vector3(0.4f, 0.4f, 1f));
            }
            par.Ease(EaseType.EaseInOutSine).Delay(getDelay).OnComplete(GetComplete);
            HOTween.To(gameObject.transform, getMoveTime, par);
        }
        else if (dropType == AS_DropType.EGG)
        {
            Vector3 destPos;
            destPos = new Vector3();
            // EGG, SOUL_POINT and TIMETICKET rise straight up to local y 20, keeping local x and
            // z.
            destPos.x = gameObject.transform.localPosition.x;
            destPos.y = 20f;
            destPos.z = gameObject.transform.localPosition.z;

            TweenParms par = new TweenParms().Prop("localPosition", destPos).Ease(EaseType.EaseInOutSine).Delay(getDelay).OnComplete(GetComplete);
            HOTween.To(gameObject.transform, getMoveTime, par);
        }
        else if (dropType == AS_DropType.MONEY)
        {
            // Coins fly to the coin dummy position supplied by battleMain.
            Vector3 destPos = battleMain.GetCoinDummyPos();

            TweenParms par = new TweenParms().Prop("position", destPos).Ease(EaseType.EaseInOutSine).Delay(getDelay).OnComplete(GetComplete);
            HOTween.To(gameObject.transform, getMoveTime, par);
        }
        else if (dropType == AS_DropType.SOUL_POINT)
        {
            Vector3 destPos;
            destPos = new Vector3();
            destPos.x = gameObject.transform.localPosition.x;
            destPos.y = 20f;
            destPos.z = gameObject.transform.localPosition.z;

            TweenParms par = new TweenParms().Prop("localPosition", destPos).Ease(EaseType.EaseInOutSine).Delay(getDelay).OnComplete(GetComplete);
            HOTween.To(gameObject.transform, getMoveTime, par);
        }
        else if (dropType == AS_DropType.TIMETICKET)
        {
            Vector3 destPos;
            destPos = new Vector3();
            destPos.x = gameObject.transform.localPosition.x;
            destPos.y = 20f;
            destPos.z = gameObject.transform.localPosition.z;

            TweenParms par = new TweenParms().Prop("localPosition", destPos).Ease(EaseType.EaseInOutSine).Delay(getDelay).OnComplete(GetComplete);
            HOTween.To(gameObject.transform, getMoveTime, par);
        } 
        else
        {
            
            // The class-qualified name reaches the static table, which the local destPos variables
            // in this method would otherwise hide. This branch covers SOUL, EXP, index 9 and any
            // type not matched above.
            Vector3 destPos = AS_BattleDrop.destPos[(int)dropType];

            TweenParms par = new TweenParms().Prop("position", destPos).Ease(EaseType.EaseInOutSine).Delay(getDelay).OnComplete(GetComplete);
            HOTween.To(gameObject.transform, getMoveTime, par);
        }
	}			

	/// <summary>
	/// Called by HOTween when the collect tween finishes. It grants the reward by type, then
	/// returns the drop to its inactive state.
	/// </summary>
	public void GetComplete()
	{
		switch(dropType)
		{
		case AS_DropType.MONEY:
			battleMain.AddMoney(dropValue);			
			battleMain.PlaySound("coindrop");
			break;
		case AS_DropType.SOUL:
			battleMain.AddSoul(dropValue);
			break;
		case AS_DropType.EXP:
			battleMain.AddExp(dropValue);
			break;
        case AS_DropType.SP1:
			// SP1 adds 1 SP and SP2 adds 2; HP1 and HP2 call AddRecover with 1 or 2. The reward
			// goes to the character stored by StartGet and is skipped if that reference is gone.
			if (charObject)
			{
				charObject.GetComponent<AS_BattleCharacterClass>().AddSP(1);
				charObject.GetComponent<AS_BattleCharacterClass>().SpawnParticleEffect(AS_BattleMainBaseClass.SP_ADD_EFFECT, getParticleOffset);
			}
            break;
        case AS_DropType.SP2:
			if (charObject)
			{
				charObject.GetComponent<AS_BattleCharacterClass>().AddSP(2);
				charObject.GetComponent<AS_BattleCharacterClass>().SpawnParticleEffect(AS_BattleMainBaseClass.SP_ADD_EFFECT, getParticleOffset);
			}
            break;
        case AS_DropType.HP1:
			if (charObject)
			{
				charObject.GetComponent<AS_BattleCharacterClass>().AddRecover(1f);
				charObject.GetComponent<AS_BattleCharacterClass>().SpawnParticleEffect(AS_BattleMainBaseClass.SP_ADD_EFFECT, getParticleOffset);
			}
            break;
        case AS_DropType.HP2:
			if (charObject)
			{
				charObject.GetComponent<AS_BattleCharacterClass>().AddRecover(2f);
				charObject.GetComponent<AS_BattleCharacterClass>().SpawnParticleEffect(AS_BattleMainBaseClass.SP_ADD_EFFECT, getParticleOffset);
			}
            break;
        case AS_DropType.CLAYDOLL1:
        case AS_DropType.CLAYDOLL2:
        case AS_DropType.CLAYDOLL3:
        case AS_DropType.CLAYDOLL4:
        case AS_DropType.CLAYDOLL5:
			// CLAYDOLL1 maps to 1 and each later doll to the next number, assuming the five values
			// are consecutive, as the range checks in this class also assume.
			battleMain.AddEgg(1, (int)dropType - (int)AS_DropType.CLAYDOLL1 + 1);
			battleMain.PlaySound("eggdrop");
            break;

        // No reward is applied here for EGG and SOUL_POINT.
        case AS_DropType.EGG:
            break;
        case AS_DropType.SOUL_POINT:
			break;

        case AS_DropType.TIMETICKET:
            battleMain.AddExTicketGet(1);
            break;
        default:
			break;
		}
        
        // Clearing the state and deactivating lets the next StartDrop reuse this object. With
        // isActive false, StartGet also ignores the drop.
        charObject = null;
	    isActive = false;
        startGet = false;
        gameObject.SetActive(false);
	}
}
