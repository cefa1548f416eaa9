/*
 * Holds an id with a list of float damageUp values.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

//--------------------------------------------
// AS_ChainSkillFactor
//
public class AS_ChainSkillFactor {
	public int id;
	public List<float> damageUp = new List<float>();
}
