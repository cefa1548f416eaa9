/*
 * Serializable quest definitions. GeneratePrediction rolls one concrete run of a quest into the
 * shared AS_QuestPrediction.Instance, and GenerateDropList gathers the enemy and egg IDs the quest
 * can involve. A prediction takes each section (fixed, or drawn from sectionPool when marked
 * random), rolls an enemy count, fills enemy slots from the section's own list with enemyPool as
 * the fallback, then rolls a death drop per enemy. Draws walk cumulative rates on a 0–100 scale
 * with optional per-entry caps. Rewards are looked up in AS_QuestInfoTable and drop tables in
 * AS_EnemyTable.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// 유산 퀘스트 기본 정보 Define.
/// </summary>
[Serializable]
public class AS_QuestReward
{
    public int money;       // 재화 (돈).
    public int soul;        // 재화 (넋).
    public int rankExp;     // 유산대장 경험치.
    public int charExp;     // 왕파괴자 경험치.
    public int itemID;      // 보상 아이템.
    public int itemCount;   // 아이템 수량.
    public int stone;       // 재화 (젬).
}

/// <summary>
/// 유산 퀘스트 드랍 Define.
/// </summary>
[Serializable]
public class AS_QuestDrop
{
    public int money;       // 재화 (돈).
    public int soul;        // 재화 (넋).
    public int exp;         // 경험치.
    public List<AS_ItemDrop> itemList = new List<AS_ItemDrop>();    // 아이템 목록.
}

/// <summary>
/// 유산 퀘스트 Define.
/// </summary>
[Serializable]
public class AS_QuestDefine
{
    public int ID;                                              // 미션 ID.
    public int stamina;                                         // 스테미나
    public int BGID;                                            // 배경ID
    public int exBossBGM = 0;                                   // BGID -> 익스 보스 BGM 출력
    public int maxSection;                                      // 최대 구간 수.
    public AS_QuestDrop drop;                                   // 미션 드랍.
    /// <summary>
    /// Fallback pool for enemy slots; accumulatedRate must rise along the list, and the last
    /// entry's rate is the top of the roll range.
    /// </summary>
    public List<AS_QuestEnemyDefine> enemyPool = new List<AS_QuestEnemyDefine>();                       // 적 풀.
    public List<AS_QuestSectionDefine> sectionList = new List<AS_QuestSectionDefine>();                 // 구간 리스트.
    /// <summary>
    /// Candidates that replace sections flagged isRandom; an entry count of 0 means no cap on how
    /// often that entry is picked.
    /// </summary>
    public List<AS_QuestSectionDefine> sectionPool = new List<AS_QuestSectionDefine>();                 // 구간 풀.
    
    /// <summary>
    /// Filled only by GenerateDropList; holds enemy IDs and egg IDs together without duplicates.
    /// </summary>
    public List<int> debugDropIDList = new List<int>();     // 드랍 아이템 리스트.

    //
    // 컨트롤 함수
    //

    /// <summary>
    /// 결과 예측 생성.
    /// </summary>
    public void GeneratePrediction()
    {
        InternalGeneratePrediction();
    }

    //
    // 내부 함수
    //

    /// <summary>
    /// 결과 예측 생성.
    /// </summary>
    private void InternalGeneratePrediction()
    {
        AS_QuestPrediction instance = AS_QuestPrediction.Instance;

        // Cleared first and set true only after every section is built, so a reader can tell a
        // half-built prediction; an exception midway leaves it false.
        instance.loaded = false;

        instance.ID = ID;
        instance.BGID = BGID;
        instance.exBossBGM = exBossBGM;
        instance.maxSection = maxSection;

        AS_QuestInfo questInfo;
        // A quest missing from the info table gets an all-default reward instead of null.
        if (AS_QuestInfoTable.Instance.questMap.TryGetValue(ID, out questInfo))
            instance.reward = questInfo.reward;
        else
            instance.reward = new AS_QuestReward();

        // Reference assignment: the prediction and this definition share the same drop object.
        instance.drop = drop;

        // The previous prediction's sections are discarded and the list is rebuilt on every call.
        instance.sectionList.Clear();

        // Pick counts per pool entry, shared by all sections of this one prediction, so a cap
        // limits picks across the whole quest rather than per section.
        int[] randomCountList = new int[sectionPool.Count];

        foreach (AS_QuestSectionDefine section in sectionList)
        {
            var selectSection = section;

            // One roll walks the pool in order and takes the first uncapped entry whose cumulative
            // rate covers it: with rates 30, 70, 100 and rnd 45, entry 1 wins. A capped entry is
            // skipped, so its band falls to the next entry; if nothing matches, the template
            // section itself is used.
            if(section.isRandom)
            {
                var rnd = UnityEngine.Random.Range(0.0f, 100.0f);

                for(int i = 0; i < sectionPool.Count; ++i)
                {
                    if(sectionPool[i].count == 0 || randomCountList[i] < sectionPool[i].count)
                    {
                        if(rnd <= sectionPool[i].accumulatedRate)
                        {
                            selectSection = sectionPool[i];
                            randomCountList[i]++;
                            break;
                        }
                    }
                }
            }

            AS_QuestSection runSection = new AS_QuestSection();

            // Terrain launchers are copied field by field into new objects, so a run never alters
            // the definitions.
            foreach (AS_QuestTerrainStateDefine terrainStateLauncher in selectSection.terrainStateList)
            {
                AS_TerrainStateLauncher runLauncher = new AS_TerrainStateLauncher();

                runLauncher.ID = terrainStateLauncher.ID;
                runLauncher.startTurn = terrainStateLauncher.startTurn;
                runLauncher.isRepeat = terrainStateLauncher.isRepeat;
                runLauncher.coolDown = terrainStateLauncher.coolDown;

                runSection.terrainStateLauncher.Add(runLauncher);
            }

            // 적들의 수 결정.
            int iAddEnemyCount = UnityEngine.Random.Range(selectSection.minEnemy, selectSection.maxEnemy + 1);

            // The count above uses integer Random.Range, whose upper bound is exclusive, hence
            // maxEnemy + 1: min 2 and max 4 yield 2, 3 or 4. Per-entry pick counts exist only when
            // the section lists enemies and are indexed only inside that branch.
            int[] enemyCountList = null;
            if 
                (selectSection.enemyList.Count > 0)
                enemyCountList = new int[selectSection.enemyList.Count];

            for (int j = 0; j < iAddEnemyCount; ++j)
            {
                int enemyID = 0;
                int enemyLevel = 0;
                if(selectSection.enemyList.Count > 0)
                {
                    float rnd = UnityEngine.Random.Range(0.0f, 100.0f);
                    for(int i = 0; i < selectSection.enemyList.Count; ++i)
                    {
                        // Same cumulative walk as the section pool, but capped entries are skipped
                        // before the rate test; if rnd exceeds every remaining rate, no enemy is
                        // chosen here.
                        if (selectSection.enemyList[i].count != 0 && enemyCountList[i] >= selectSection.enemyList[i].count)
                            continue;

                        if (rnd <= selectSection.enemyList[i].accumulatedRate)
                        {
                            enemyID = selectSection.enemyList[i].ID;
                            enemyLevel = selectSection.enemyList[i].level;
                            enemyCountList[i]++;
                            break;
                        }
                    }
                }

                // Reached when the section list is empty, capped out, or rnd fell past its last
                // rate. The pool roll spans 0 to the last entry's rate, so with rising rates some
                // entry always matches; enemyPool needs at least one entry when this runs.
                if(enemyID <= 0 || enemyLevel <= 0)
                {
                    // 임의추가 적이 결정되지 않은 경우는 임의추가 몬스터 풀에서 적을 뽑는다.
                    float maxP = enemyPool[enemyPool.Count - 1].accumulatedRate;
                    float rnd = UnityEngine.Random.Range(0.0f, maxP);

                    for (int i = 0; i < enemyPool.Count; ++i)
                    {
                        if (rnd <= enemyPool[i].accumulatedRate)
                        {
                            enemyID = enemyPool[i].ID;
                            enemyLevel = enemyPool[i].level;
                            break;
                        }
                    }
                }

                // Slots still lacking a positive ID and level are dropped, so a section can hold
                // fewer enemies than were rolled.
                if (enemyID > 0 && enemyLevel > 0)
                {
                    AS_EnemyConfig enemyConfig = new AS_EnemyConfig();

                    enemyConfig.ID = enemyID;
                    enemyConfig.level = enemyLevel;
                    // Filled below, once the section's enemy list is final.
                    enemyConfig.deadDrop = null;

                    runSection.enemyList.Add(enemyConfig);
                }
            }

            // 죽음 드랍확인.
            int totalEgg = 0;
            // totalEgg starts at zero for each section and GenerateDeadDrop lets only one egg
            // through, so the order of the rolls decides which enemy can carry it.
            int enemyCount = runSection.enemyList.Count;
            // Rolls start at a random index, run to the end, then go down from forStart - 1 to 0:
            // with 4 enemies and forStart 2 the order is 2, 3, 1, 0. With no enemies, Range(0, 0)
            // returns 0 and both loops run zero times.
            int forStart = UnityEngine.Random.Range(0, enemyCount);

            // Now the last valid index, used as an inclusive bound.
            enemyCount--;

            for (int j = forStart; j <= enemyCount; ++j)
            {
                var enemyConfig = runSection.enemyList[j];
                enemyConfig.deadDrop = GenerateDeadDrop(enemyConfig.ID, enemyConfig.level, ref totalEgg);
            }

            for (int j = forStart - 1; j >= 0; --j)
            {
                var enemyConfig = runSection.enemyList[j];
                enemyConfig.deadDrop = GenerateDeadDrop(enemyConfig.ID, enemyConfig.level, ref totalEgg);
            }

            instance.sectionList.Add(runSection);
        }

        instance.loaded = true;
    }
	
    /// <summary>
    /// 적 사망 드랍 생성.
    /// </summary>
    /// <param name="charID"> 캐릭터 ID. </param>
    /// <param name="level"> 레벨. </param>
    /// <returns> 사망 아이템 목록. </returns>
    private AS_DeadDropResult GenerateDeadDrop(int charID, int level, ref int totalEgg)
    {
        // Returned empty when the enemy/level pair is unknown or has no drop table.
        AS_DeadDropResult ret = new AS_DeadDropResult();

        AS_EnemyDefine storageEnemyDefine = AS_EnemyTable.Instance.GetEnemyDefine(charID, level);
        if (storageEnemyDefine != null)
        {
            if (storageEnemyDefine.deadDrop == null)
                return ret;

            // One roll is tested against rising thresholds in rateTable: item first, then
            // treasure, then egg, so each band is the gap between thresholds. With 10, 25 and 30,
            // rnd 20 gives treasure and rnd above 30 gives nothing.
            float rnd = UnityEngine.Random.Range(0.0f, 100.0f);
            if(rnd <= storageEnemyDefine.deadDrop.rateTable[AS_DeadDropDefine.ITEM_INDEX])
            {
                ret.itemID = storageEnemyDefine.deadDrop.itemID;
                ret.itemCount = storageEnemyDefine.deadDrop.itemCount;
            }
            else if(rnd <= storageEnemyDefine.deadDrop.rateTable[AS_DeadDropDefine.TREASURE_INDEX])
            {
                ret.treasure = storageEnemyDefine.deadDrop.treasureID;
            }
            else if(rnd <= storageEnemyDefine.deadDrop.rateTable[AS_DeadDropDefine.EGG_INDEX] && totalEgg <= 0)
            {
                // Reached only while no egg has dropped in this section; otherwise a roll in the
                // egg band yields nothing rather than falling back to another drop.
                ret.eggID = storageEnemyDefine.deadDrop.eggID;
                ret.eggLevel = storageEnemyDefine.deadDrop.eggLevel;
                ret.eggSync = storageEnemyDefine.deadDrop.eggSync;
                // Incremented through ref so the caller's per-section total blocks later eggs.
                totalEgg++;
            }
        }

        return ret;
    }
    
    /// <summary>
    /// 드랍 아이템 리스트 생성
    /// </summary>
    public void GenerateDropList()
    {
        this.InternalGenerateDropList();
    }

    /// <summary>
    /// 드랍 아이템 리스트 생성
    /// </summary>
    private void InternalGenerateDropList()
    {
        // Rebuilt from empty on each call; an egg ID equal to an enemy ID appears only once, since
        // both share the list.
        debugDropIDList.Clear();

        // Three passes cover enemyPool, every fixed section and every pool section, so the list
        // holds every enemy a prediction could pick, whatever the random rolls turn out to be.
        for (int i = 0; i < enemyPool.Count; ++i)
        {
            int enemyID = enemyPool[i].ID;
            int enemyLevel = enemyPool[i].level;

            if(!debugDropIDList.Contains(enemyID))
                debugDropIDList.Add(enemyID);

            var storageEnemyDefine = AS_EnemyTable.Instance.GetEnemyDefine(enemyID, enemyLevel);
            if(storageEnemyDefine != null && storageEnemyDefine.deadDrop != null)
            {
                // An eggID of 0 is treated as no egg and left out.
                if(storageEnemyDefine.deadDrop.eggID != 0)
                {
                    if (!debugDropIDList.Contains(storageEnemyDefine.deadDrop.eggID))
                    {
                        debugDropIDList.Add(storageEnemyDefine.deadDrop.eggID);
                    }
                }
            }
        }

        // Fixed sections, scanned by their own enemy lists whether or not they are flagged
        // isRandom.
        foreach(var section in sectionList)
        {
            for (int i = 0; i < section.enemyList.Count; ++i)
            {
                int enemyID = section.enemyList[i].ID;
                int enemyLevel = section.enemyList[i].level;

                if (!debugDropIDList.Contains(enemyID))
                    debugDropIDList.Add(enemyID);

                var storageEnemyDefine = AS_EnemyTable.Instance.GetEnemyDefine(enemyID, enemyLevel);
                if (storageEnemyDefine != null && storageEnemyDefine.deadDrop != null)
                {
                    if (storageEnemyDefine.deadDrop.eggID != 0)
                    {
                        if (!debugDropIDList.Contains(storageEnemyDefine.deadDrop.eggID))
                        {
                            debugDropIDList.Add(storageEnemyDefine.deadDrop.eggID);
                        }
                    }
                }
            }
        }

        // Pool sections that random slots may swap in; Contains keeps each ID at its first
        // appearance.
        foreach (var section in sectionPool)
        {
            for (int i = 0; i < section.enemyList.Count; ++i)
            {
                int enemyID = section.enemyList[i].ID;
                int enemyLevel = section.enemyList[i].level;

                if (!debugDropIDList.Contains(enemyID))
                    debugDropIDList.Add(enemyID);

                var storageEnemyDefine = AS_EnemyTable.Instance.GetEnemyDefine(enemyID, enemyLevel);
                if (storageEnemyDefine != null && storageEnemyDefine.deadDrop != null)
                {
                    if (storageEnemyDefine.deadDrop.eggID != 0)
                    {
                        if (!debugDropIDList.Contains(storageEnemyDefine.deadDrop.eggID))
                        {
                            debugDropIDList.Add(storageEnemyDefine.deadDrop.eggID);
                        }
                    }
                }
            }
        }
    }
}
