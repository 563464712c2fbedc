/*
 * Holds one power as an asset: its kind, its progress in play, its effect and the sprites its
 * menus use. The host's Power helper fills the kind, the effect fields and the sprites, leaving
 * Level, Active, _Index and PrefebsProjection at their defaults.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates a reusable asset holding one power, editable in the inspector.
/// </summary>
[CreateAssetMenu(fileName = "Power.asset", menuName = "Power")]
public class Powers : ScriptableObject
{
    public PowerList Power;
    [Header("Progress")]
    public int Level;
    public bool Active;
    public int _Index;
    public int PrefebsProjection;

    [Header("Effect")]
    public float Damage;
    public float DamageIncreasePerLevel;
    public GameObject Prefebs;
    public Vector3 PrefebsSpeed;
    public float PrefebsLifeTime;
    public float PrefebsTime;

    [Header("UI")]
    public Sprite PowerSelectionSprite;
    public Sprite PowerSelectionHoverSprite;
    public List<Sprite> PowerLevelUi = new List<Sprite>();
    public List<Sprite> PowerLevelHoverUi = new List<Sprite>();
    public List<Sprite> PowerUiIcon = new List<Sprite>();
}
