/*
 * Serializable holder of UI references assigned in the Inspector: time and level texts, health,
 * shield and XP bar images, a health bar gradient, end, top, pause, level-up and stage panels, and
 * power buttons with their level and sprite images.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class UI
{
    public TMP_Text Time;
    [Space]
    public Image HealthBar;
    public Image ShieldBar;
    public Image XpBar;
    public TMP_Text LevelText;
    [Space]
    public Gradient HealthbarColor;
    [Space]
    public GameObject EndPanel;
    public GameObject TopPanel;
    [Space]
    public TMP_Text ep_Level;
    public TMP_Text ep_Timel;
    [Space]
    public GameObject XpUpPanel;
    public GameObject StageColpletedPanel;
    public GameObject PausePanel;
    [Space]
    public List<Button> PowerButtons;
    public List<Image> PowerLevels;
    public List<Image> AllPowersSprite;
}
