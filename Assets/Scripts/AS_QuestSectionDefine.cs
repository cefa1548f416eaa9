using UnityEngine;
using System;
using System.Collections.Generic;

/*===============================================
 * 작성일: 2016-11-15
 * 
 * 퀘스트 섹션 정의
 * - 보통 Json 파일에서 데이터를 가져와 사용한다
===============================================*/
[System.SerializableAttribute]
public class AS_QuestSectionDefine
{
    public float rate;
    public float accumulatedRate;           // 누적 확률(0 - 1.0)
    public int minEnemy;                    // 최소 적 수
    public int maxEnemy;                    // 최대 적 수
    public bool isRandom = false;           // 적 스폰 종류 출력 방식(true: 랜덤, false: 순차) ex) (true -> 1, 2, 3 │ false -> 1, 1, 3)
    public int count = 0;                   // 스폰 배열의 카운트
    /// <summary>
    /// The lists start empty rather than null. A section with no enemies or terrain states can be
    /// iterated without a null check.
    /// </summary>
    public List<AS_QuestEnemyDefine> enemyList = new List<AS_QuestEnemyDefine>();
    public List<AS_QuestTerrainStateDefine> terrainStateList = new List<AS_QuestTerrainStateDefine>();
}
