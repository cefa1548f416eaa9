/*
 * Sequential reward type ids 0 to 2, with MAX_TYPE as their count, 3.
 */
using UnityEngine;

public struct AS_RewardType
{
    public static readonly int MONEY = 0;
    public static readonly int SOUL = AS_RewardType.MONEY + 1;
    public static readonly int EXP = AS_RewardType.SOUL + 1;

    public static readonly int MAX_TYPE = AS_RewardType.EXP + 1;
}
