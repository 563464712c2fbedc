/*
 * Serializable settings bundle holding an enemy listing asset, wave counters and ratio, and lists
 * of all and active powers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GameFunction
{
    public EnemyTypeListing wavesData;
    public int _CurWave;
    [Header("Wave")]
    public int _Wave;
    public int WaveRatio;

    [Header("Powers")]
    public List<Powers> AllPowers;
    public List<Powers> ActivePowers;
}
