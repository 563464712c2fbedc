/*
 * Editor-creatable asset listing enemy entries, each a prefab with health, damage and speed
 * values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "EnemyListing.asset", menuName = "EnemyListing")]
public class EnemyTypeListing : ScriptableObject
{
    public List<m_Enemy> Enemies = new List<m_Enemy>();
}

[System.Serializable]
public class m_Enemy
{
    public GameObject Enemy;
    public float EnemyHealth;
    public float EnemyDamage;
    /// <summary>
    /// Entries start at 3.5 unless edited.
    /// </summary>
    public float EnemySpeed = 3.5f;
}
