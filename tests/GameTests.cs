/*
 * Each test plays a run headless: Begin seeds the random generator and loads the game, then
 * Engine.Frame is stepped while GameManager's fields and UI are checked. Quiet and Freeze park
 * every enemy at speed 0 far from the player, so that only the enemy moved by Place acts. Choose
 * and LevelUp force the power offer and the level-up, and Wait turns seconds into frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game's jobs, one test each, through GameManager in the example's scene.
/// </summary>
public class GameTests
{
    static void Wait(float seconds)
    {
        // The frame count is seconds over the fixed step, rounded to the nearest whole frame, so a
        // wait shorter than half a step runs no frame.
        for (int i = 0; i < Math.Round(seconds / Engine.Step); i++) Engine.Frame();
    }

    /// <summary>
    /// A fresh run; setUp changes the scene before GameManager.Start.
    /// </summary>
    static GameManager Begin(Action<GameManager> setUp = null)
    {
        // The fixed seed makes every draw from UnityEngine.Random repeat across runs, and the axis
        // is zeroed because held axes outlive a test.
        UnityEngine.Random.InitState(3);
        Input.Hold("Horizontal", 0);
        Game.Begin();
        setUp?.Invoke(Game.Manager);
        // This first frame runs Start, so it sees what setUp changed.
        Engine.Frame();
        return Game.Manager;
    }

    /// <summary>
    /// Every enemy held still, far from the player.
    /// </summary>
    static void Freeze(GameManager gm)
    {
        foreach (Enemy enemy in gm.Agents)
        {
            enemy.Agent.speed = 0;
            // At (20, 0, 20) an enemy is about 28 units from the origin and, at speed 0, stays
            // there.
            enemy.Agent.Warp(new Vector3(20, 0, 20));
        }
    }

    static GameManager Quiet()
    {
        GameManager gm = Begin();
        Wait(1);
        Freeze(gm);
        return gm;
    }

    static Enemy Place(GameManager gm, float x, float z)
    {
        // Place always moves the first agent, so repeated calls in one test move the same enemy.
        Enemy enemy = gm.Agents[0];
        enemy.Agent.Warp(new Vector3(x, 0, z));
        return enemy;
    }

    /// <summary>
    /// The mask has only the bit of Game.JamesLayer set, so only gem colliders in range are
    /// counted.
    /// </summary>
    static int Gems(Vector3 at, float radius) => Physics.OverlapSphere(at, radius, 1 << Game.JamesLayer).Length;

    /// <summary>
    /// Picks the power of that kind through the first button, then holds the next wave still too.
    /// </summary>
    static Powers Choose(GameManager gm, PowerList.m_Powers kind)
    {
        int index = gm.GameFunction.AllPowers.FindIndex(p => p.Power._Powers == kind);
        // The wanted index comes first, then the next two wrapped modulo 5, so the offer is three
        // distinct entries out of five.
        gm.TempAllPower = new List<int> { index, (index + 1) % 5, (index + 2) % 5 };
        // The first button takes TempAllPower[0], the wanted power.
        gm.PowerOptionOne(gm._UI.PowerButtons[0]);
        // Half a second lets the next wave spawn before it is frozen too.
        Wait(.5f);
        Freeze(gm);
        return gm.GameFunction.AllPowers[index];
    }

    /// <summary>
    /// A gem dropped at the player's feet; the enemy respawned is held still again.
    /// </summary>
    static void Drop(GameManager gm)
    {
        // Killing an enemy placed at the origin drops its gem under the player, and the wait lets
        // it be picked up.
        gm._Attack(Place(gm, 0, 0).transform);
        Freeze(gm);
        Wait(.8f);
    }

    static void LevelUp(GameManager gm)
    {
        // One gem gives 10 xp, as the gem test shows, so 90 becomes 100 and reaches Level 1.
        gm.Xp = 90;
        Drop(gm);
    }

    [Fact]
    public void RunBegins()
    {
        // Level is set to 3 before Start and read back as 0, so Start resets power levels.
        GameManager gm = Begin(g => g.GameFunction.AllPowers[0].Level = 3);
        Assert.False(gm._UI.EndPanel.activeSelf);
        Assert.False(gm.ShieldSphere.activeSelf);
        Assert.Equal("Level 0", gm._UI.LevelText.text);
        Assert.False(Cursor.visible);
        Assert.Equal(0, gm.GameFunction.AllPowers[0].Level);
        Wait(.5f);
        Assert.Equal(20, gm.Agents.Count);
    }

    [Theory]
    [InlineData(0, 0, 0, 20, 0)]
    [InlineData(13, 0, 0, 14, 6)]
    [InlineData(20, 1, 2, 20, 0)]
    public void WaveMakeUp(int curWave, int wave, int movedTo, int first, int second)
    {
        // Rows: at _CurWave 0 all 20 enemies share one kind; at _CurWave 13 they split 14 and 6;
        // at _CurWave 20 with _Wave 1 the index steps to 2 and all 20 are melee.
        GameManager gm = Begin(g => { g.GameFunction._CurWave = curWave; g.GameFunction._Wave = wave; });
        Wait(.5f);
        Assert.Equal(movedTo, gm.GameFunction._Wave);
        // Even entries of the example's asset are melee enemies, odd ones long range.
        Enemy.m_Enemy type = movedTo % 2 == 0 ? Enemy.m_Enemy.Attack : Enemy.m_Enemy.LongRange;
        Assert.Equal(first, gm.Agents.Count(a => a.EnemyType == type));
        Assert.Equal(second, gm.Agents.Count(a => a.EnemyType != type));
        // Health is 4 plus the wave index, for example 6 at wave 2.
        Assert.All(gm.Agents, a => Assert.Equal(4 + movedTo, a.AgentHealth));
        Assert.All(gm.Agents, a => Assert.InRange(a.transform.position.x, -20, 20));
    }

    [Fact]
    public void EnemiesChaseAndHurt()
    {
        GameManager gm = Begin();
        Wait(.5f);
        float before = gm.Agents.Sum(a => Vector3.Distance(a.transform.position, Vector3.zero));
        Wait(.5f);
        // A smaller total distance to the origin shows the enemies closing on the player.
        Assert.True(gm.Agents.Sum(a => Vector3.Distance(a.transform.position, Vector3.zero)) < before);

        Freeze(gm);
        float health = gm.Health;
        Enemy enemy = Place(gm, 4, 0);
        Wait(.1f);
        // A melee enemy 4 units away does no harm in 0.1 s.
        Assert.Equal(health, gm.Health);
        enemy.EnemyType = Enemy.m_Enemy.LongRange;
        Wait(.1f);
        Assert.True(enemy.Partical.activeSelf);
        // As long range it fires, and health falls by 5 percent of AgentDamage, that is 5 for a
        // damage of 100.
        Assert.Equal(health - 5 * enemy.AgentDamage / 100, gm.Health, 3);

        enemy.EnemyType = Enemy.m_Enemy.Attack;
        enemy.AgentDamage = 100;
        health = gm.Health;
        Place(gm, 1, 0);
        Wait(.2f);
        // Melee contact at 1 unit for 0.2 s with damage 100 costs exactly 10 health.
        Assert.Equal(health - 10, gm.Health, 3);
        Place(gm, 20, 20);
        Wait(.3f);
        // The bar's fill is Health over 100 and its colour follows HealthbarColor at that
        // fraction.
        Assert.Equal(gm.Health / 100, gm._UI.HealthBar.fillAmount, 3);
        Assert.Equal(gm._UI.HealthbarColor.Evaluate(gm.Health / 100).r, gm._UI.HealthBar.color.r, 3);
    }

    [Fact]
    public void PlayerMoves()
    {
        GameManager gm = Quiet();
        Input.Hold("Horizontal", 1);
        Wait(1);
        // One second at full right input moves the player between 1 and 5 along x, keeps z and
        // turns it to a yaw of 90.
        Assert.InRange(gm.Player.transform.position.x, 1, 5);
        Assert.Equal(0, gm.Player.transform.position.z, 3);
        Assert.Equal(90, gm.Player.transform.rotation.eulerAngles.y, 1);
        Assert.False(gm.PlayerAnim.GetBool("Idle"));
        Input.Hold("Horizontal", 0);
        Wait(.1f);
        Assert.True(gm.PlayerAnim.GetBool("Idle"));
    }

    [Fact]
    public void AttackKillsRespawnsCurrentAndRemovesOlder()
    {
        GameManager gm = Quiet();
        Enemy current = Place(gm, 5, 0), older = gm.Agents[1];
        older.Agent.Warp(new Vector3(-5, 0, 0));
        // Wave -1 marks this enemy as older than the current wave.
        older.Wave = -1;
        Wait(2);
        // Both enemies die within 2 s: the older one is deactivated and dropped, leaving 19, while
        // the current one respawns with speed 3.5, and each leaves a gem.
        Assert.Equal(19, gm.Agents.Count);
        Assert.False(older.gameObject.activeSelf);
        Assert.Contains(current, gm.Agents);
        Assert.Equal(3.5f, current.Agent.speed);
        Assert.Equal(1, Gems(new Vector3(5, 0, 0), 1));
        Assert.Equal(1, Gems(new Vector3(-5, 0, 0), 1));
    }

    [Fact]
    public void GemsGiveXpAndLevelUpOffersThreePowers()
    {
        GameManager gm = Quiet();
        Drop(gm);
        Assert.Equal(10, gm.Xp);
        // The gem is gone from within 5 units, so it was picked up.
        Assert.Equal(0, Gems(Vector3.zero, 5));

        LevelUp(gm);
        Assert.Equal("Level 1", gm._UI.LevelText.text);
        Assert.True(gm.Pause && Cursor.visible && gm._UI.XpUpPanel.activeSelf);
        Game.Command("key Escape");
        Game.Command("key Escape");
        // After two Escape presses the game is still paused with the cursor shown.
        Assert.True(gm.Pause && Cursor.visible);
        Assert.Equal(0, gm._UI.XpBar.fillAmount);
        // The offer holds three distinct powers, and each button shows that power's selection,
        // hover and level-0 sprites.
        Assert.Equal(3, gm.TempAllPower.Distinct().Count());
        for (int i = 0; i < 3; i++)
        {
            Powers power = gm.GameFunction.AllPowers[gm.TempAllPower[i]];
            Assert.Same(power.PowerSelectionSprite, gm._UI.PowerButtons[i].image.sprite);
            Assert.Same(power.PowerSelectionHoverSprite, gm._UI.PowerButtons[i].spriteState.highlightedSprite);
            Assert.Same(power.PowerLevelUi[0], gm._UI.PowerLevels[i].sprite);
        }
    }

    [Fact]
    public void ChoosingAPowerStartsTheNextWave()
    {
        GameManager gm = Quiet();
        LevelUp(gm);
        Powers power = gm.GameFunction.AllPowers[gm.TempAllPower[1]];
        Assert.True(Game.Click("PowerOptionTwo"));
        // The second click must not add another level, so Level stays 1.
        Game.Click("PowerOptionTwo");
        Assert.True(power.Active);
        Assert.Equal(1, power.Level);
        Assert.Same(power.PowerUiIcon[0], gm._UI.AllPowersSprite[0].sprite);
        Assert.False(gm.Pause);
        Wait(.7f);
        Assert.False(gm._UI.XpUpPanel.activeSelf);
        Assert.Equal(1, gm.GameFunction._CurWave);
        // After the choice the next wave, _CurWave 1, brings the agent count to 40.
        Assert.Equal(40, gm.Agents.Count);
    }

    [Fact]
    public void PowerLevelIsHeldAtSix()
    {
        GameManager gm = Quiet();
        Powers power = null;
        // Seven picks of one power leave its level at 6, and its icon is the one at index 6.
        for (int i = 0; i < 7; i++) power = Choose(gm, PowerList.m_Powers.CactusRoll);
        Assert.Equal(6, power.Level);
        Assert.Same(power.PowerUiIcon[6], gm._UI.AllPowersSprite[0].sprite);
    }

    [Fact]
    public void StageCompletesAtWaveSeventy()
    {
        // With _CurWave 700 and _Wave 69, the next choice shows the stage-completed panel instead
        // of a new wave.
        GameManager gm = Begin(g => { g.GameFunction._CurWave = 700; g.GameFunction._Wave = 69; });
        Wait(.5f);
        Choose(gm, PowerList.m_Powers.Shield);
        Assert.True(gm._UI.StageColpletedPanel.activeSelf && gm.Pause && Cursor.visible);
        Assert.Equal(20, gm.Agents.Count);
    }

    [Fact]
    public void HoverSwapsTheLevelImage()
    {
        GameManager gm = Quiet();
        LevelUp(gm);
        Powers power = gm.GameFunction.AllPowers[gm.TempAllPower[0]];
        // Entering swaps the level image to the hover sprite, and leaving puts back the plain one.
        gm.OnPointerEnterOne(gm._UI.PowerLevels[0]);
        Assert.Same(power.PowerLevelHoverUi[0], gm._UI.PowerLevels[0].sprite);
        gm.OnPointerExitOne(gm._UI.PowerLevels[0]);
        Assert.Same(power.PowerLevelUi[0], gm._UI.PowerLevels[0].sprite);
    }

    /// <summary>
    /// After the power is chosen, an enemy held 12 behind the player, beyond the automatic attack.
    /// </summary>
    static Enemy Target(GameManager gm, PowerList.m_Powers kind)
    {
        Choose(gm, kind);
        // At 12 units behind the player only the chosen power can reach the enemy.
        return Place(gm, 0, -12);
    }

    /// <summary>
    /// Yaws are rounded to whole degrees, taken modulo 360 so that 360 reads 0, and sorted so that
    /// the order of the find does not matter.
    /// </summary>
    static float[] Facings<T>() where T : Component => UnityEngine.Object.FindObjectsOfType<T>().Select(t => MathF.Round(t.transform.rotation.eulerAngles.y) % 360).OrderBy(y => y).ToArray();

    static void AssertKilled(GameManager gm, Enemy enemy)
    {
        Assert.DoesNotContain(enemy, gm.Agents);
        // A gem at (0, 0, -12) shows the enemy died where it was held.
        Assert.Equal(1, Gems(new Vector3(0, 0, -12), 1));
    }

    [Fact]
    public void BulletsTurnAroundThePlayerAndKill()
    {
        GameManager gm = Quiet();
        Enemy enemy = Target(gm, PowerList.m_Powers.Bullet);
        Wait(1.2f);
        // Two bullets face opposite ways, at 0 and 180 degrees.
        Assert.Equal(new[] { 0f, 180f }, Facings<Bullet>());
        Wait(1);
        AssertKilled(gm, enemy);
    }

    [Fact]
    public void CactiRollFourWaysAndKill()
    {
        GameManager gm = Quiet();
        Enemy enemy = Target(gm, PowerList.m_Powers.CactusRoll);
        while (Facings<Cactus>().Length == 0) Engine.Frame();
        Assert.Equal(new[] { 0f, 90f, 180f, 270f }, Facings<Cactus>());
        Wait(2);
        AssertKilled(gm, enemy);
    }

    [Fact]
    public void SeedsSpinAndBlowUpOnEnemies()
    {
        GameManager gm = Quiet();
        Choose(gm, PowerList.m_Powers.SeedBomb);
        while (UnityEngine.Object.FindObjectsOfType<SeedBomb>().Length == 0) Engine.Frame();
        SeedBomb seed = UnityEngine.Object.FindObjectsOfType<SeedBomb>()[0];
        Vector3 at = seed.transform.position;
        // The seed lands within 6 of the origin on x, and half a second later it has spun to a yaw
        // of 90.
        Assert.InRange(at.x, -6, 6);
        Wait(.5f);
        Assert.Equal(90, seed.transform.rotation.eulerAngles.y, 1);
        Enemy enemy = Place(gm, at.x, at.z);
        Wait(.1f);
        Assert.DoesNotContain(seed, UnityEngine.Object.FindObjectsOfType<SeedBomb>());
        // An enemy put on the seed sets it off within 0.1 s, and both are gone.
        Assert.DoesNotContain(enemy, gm.Agents);
    }

    [Fact]
    public void HealthRegainHealsEveryPeriod()
    {
        GameManager gm = Quiet();
        Choose(gm, PowerList.m_Powers.HealthReg);
        gm.Health = 50;
        Wait(9.3f);
        Assert.Equal(50, gm.Health);
        Wait(.5f);
        // Health stays at 50 for 9.3 s and reads 53 by 9.8 s, so 3 is healed in that window and
        // the bar shows 0.53.
        Assert.Equal(53, gm.Health);
        Assert.Equal(.53f, gm._UI.HealthBar.fillAmount, 3);
    }

    [Fact]
    public void ShieldSoaksFirstAndRefillsOnlyOnceEmpty()
    {
        GameManager gm = Quiet();
        Choose(gm, PowerList.m_Powers.Shield);
        float health = gm.Health;
        Assert.True(gm.ShieldSphere.activeSelf);
        Assert.Equal(1, gm._UI.ShieldBar.fillAmount, 2);
        Enemy enemy = Place(gm, 0, 0);
        enemy.AgentDamage = 100;
        // Damage 100 makes the soak visible, and the huge health keeps the enemy alive through the
        // automatic attacks.
        enemy.AgentHealth = 1e6f;
        Wait(.2f);
        Place(gm, 20, 20);
        Wait(.3f);
        // Contact for 0.2 s leaves health unchanged and the shield between half and 65 percent.
        Assert.Equal(health, gm.Health);
        float shield = gm._UI.ShieldBar.fillAmount;
        Assert.InRange(shield, .5f, .65f);
        Wait(5);
        // Five seconds later the partly used shield has not refilled.
        Assert.Equal(shield, gm._UI.ShieldBar.fillAmount);
        Place(gm, 0, 0);
        Wait(.4f);
        Place(gm, 20, 20);
        Assert.True(gm.Health < health);
        Assert.False(gm.ShieldSphere.activeSelf);
        Wait(4.8f);
        Assert.True(gm.ShieldSphere.activeSelf);
        // Further contact empties the shield and hurts the player; the sphere goes off, and within
        // 4.8 s it is back at full.
        Assert.Equal(1, gm._UI.ShieldBar.fillAmount);
    }

    [Fact]
    public void TimerCountsAndStopsWhilePaused()
    {
        GameManager gm = Quiet();
        Wait(60);
        // Quiet's 1 s plus 60 s reads 01:01, and a paused run keeps that time.
        Assert.Equal("01:01", gm._UI.Time.text);
        Game.Command("key Escape");
        Wait(2);
        Assert.Equal("01:01", gm._UI.Time.text);
    }

    [Fact]
    public void PauseMenuPlayAndHome()
    {
        GameManager gm = Begin();
        HomeMenu menu = gm._UI.PausePanel.GetComponent<HomeMenu>();
        Game.Command("key Escape");
        Assert.True(gm.Pause && Cursor.visible && gm._UI.PausePanel.activeSelf);
        menu.Pages[0].SetActive(false);
        menu.Pages[1].SetActive(true);
        Game.Command("key Escape");
        Assert.False(gm.Pause || Cursor.visible || gm._UI.PausePanel.activeSelf);
        // Closing the pause menu hides it and brings back the first page.
        Assert.True(menu.Pages[0].activeSelf && !menu.Pages[1].activeSelf);

        Game.Command("key Escape");
        Game.Command("click _Play");
        Assert.False(gm.Pause || gm._UI.PausePanel.activeSelf);
        Game.Command("click _Home");
        // _Home stores "Menu" under NextSnc and loads the Loading scene.
        Assert.Equal("Menu", PlayerPrefs.GetString("NextSnc"));
        Assert.Equal("Loading", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void RestartBeginsAFreshRun()
    {
        GameManager gm = Quiet();
        Game.Command("key R");
        Assert.NotSame(gm, Game.Manager);
        // R builds a new GameManager whose timer starts at 00:00; Retry does the same by reloading
        // the Game scene.
        Assert.Equal("00:00", Game.Manager._UI.Time.text);
        gm = Game.Manager;
        Game.Command("click Retry");
        Assert.NotSame(gm, Game.Manager);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void GameOverShowsTheEndPanel()
    {
        GameManager gm = Quiet();
        gm.Health = 0;
        Wait(1);
        // At zero health the end panel shows within a second, the top panel is hidden and the run
        // pauses.
        Assert.True(gm.Pause && Cursor.visible && gm._UI.EndPanel.activeSelf);
        Assert.False(gm._UI.TopPanel.activeSelf);
        Assert.Equal("0", gm._UI.ep_Level.text);
        Assert.Equal("00:01", gm._UI.ep_Timel.text);
        Assert.Equal(.5f, gm._UI.EndPanel.GetComponent<UnityEngine.UI.Image>().color.a, 3);
        // The end panel's image reaches alpha 0.5 and its first child reaches scale 1.
        Assert.Equal(1, gm._UI.EndPanel.transform.GetChild(0).localScale.x, 3);
    }

    [Fact]
    public void GenerateRandomGivesDistinctNumbersInRange()
    {
        GameManager gm = Begin();
        List<int> numbers = gm.GenerateRandom(2, 7, 5);
        // Five numbers drawn from 2 to 6 must be that whole range, and asking for 3 numbers from a
        // range of 2 throws.
        Assert.Equal(new[] { 2, 3, 4, 5, 6 }, numbers.OrderBy(n => n));
        Assert.Throws<ArgumentException>(() => gm.GenerateRandom(0, 2, 3));
    }
}
