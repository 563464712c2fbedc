// The host's part, done by a console program: it builds the game scene (what the scene file would hold,
// with blank placeholder art), loads it, and plays it frame by frame from commands typed on standard
// input, printing what the screen shows after each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Keeps what Assets makes once (waves, powers and the gem, cactus and seed prefabs) across scene
/// loads. It also keeps Manager, the GameManager of the scene on screen, which Click and Screen
/// read; while Manager is null, Click refuses and Screen prints only the scene and cursor.
/// </summary>
public static class Game
{
    /// <summary>
    /// As masks these become 1 &lt;&lt; 8 = 256 and 1 &lt;&lt; 9 = 512, the form Build and Screen
    /// use.
    /// </summary>
    public const int EnemyLayer = 8, JamesLayer = 9;
    static EnemyTypeListing waves;
    static List<Powers> powers;
    static GameObject james, cactus, seed;
    public static GameManager Manager;

    /// <summary>
    /// Makes the assets once, then loads a fresh game scene; its objects start on the next frame.
    /// </summary>
    public static void Begin()
    {
        // waves is null only before the first call, so a later Begin reuses the assets and adds no
        // second sceneLoaded handler, which would build the scene twice per load.
        if (waves == null)
        {
            Assets();
            // Each load of Game builds a new GameManager; loading any other scene sets Manager to
            // null.
            SceneManager.sceneLoaded += (scene, mode) => Manager = scene.name == "Game" ? Build() : null;
        }
        SceneManager.LoadScene("Game");
        // LoadScene only asks for the load; SceneManager.Load, the last step of Engine.Frame,
        // carries it out at the end of this frame.
        Engine.Frame();
    }

    static void Assets()
    {
        GameObject melee = EnemyPrefab("Melee enemy", Enemy.m_Enemy.Attack), ranged = EnemyPrefab("Ranged enemy", Enemy.m_Enemy.LongRange);
        waves = new EnemyTypeListing();
        // 71 entries, i from 0 to 70: even i gets the melee prefab and odd i the ranged one, with
        // health 4 + i and damage 1 + i, so entry 70 is melee with 74 and 71.
        for (int i = 0; i <= 70; i++)
        {
            waves.Enemies.Add(new m_Enemy { Enemy = i % 2 == 0 ? melee : ranged, EnemyHealth = 4 + i, EnemyDamage = 1 + i });
        }
        // The gem prefab is only a collider on the gem layer, which is what JamesLayerMask and
        // Screen's gem count select.
        james = new GameObject("James") { layer = JamesLayer };
        james.AddComponent<Collider>();
        // Only the bullet becomes a Powers prefab; Build hands the cactus and seed to GameManager,
        // and the other four powers get null.
        GameObject bullet = new GameObject("Bullet");
        bullet.AddComponent<Bullet>();
        cactus = new GameObject("Cactus");
        cactus.AddComponent<Cactus>();
        seed = new GameObject("Seed");
        seed.AddComponent<SeedBomb>();
        // After the kind come damage, damage added per level, PrefebsTime and the prefab: Bullet
        // does 3 plus 1 per level, with a time of 2.
        powers = new List<Powers>
        {
            Power(PowerList.m_Powers.Bullet, 3, 1, 2, bullet),
            Power(PowerList.m_Powers.CactusRoll, 4, 1, 0, null),
            Power(PowerList.m_Powers.SeedBomb, 6, 2, 0, null),
            Power(PowerList.m_Powers.HealthReg, 2, 1, 10, null),
            Power(PowerList.m_Powers.Shield, 20, 5, 5, null),
        };
    }

    /// <summary>
    /// Each component Enemy references is added and wired into its fields, with a Partical child
    /// that starts inactive; the layer is what EnemyLayerMask picks out.
    /// </summary>
    static GameObject EnemyPrefab(string name, Enemy.m_Enemy type)
    {
        var prefab = new GameObject(name) { layer = EnemyLayer };
        prefab.AddComponent<Collider>();
        Enemy enemy = prefab.AddComponent<Enemy>();
        enemy.EnemyType = type;
        enemy.Agent = prefab.AddComponent<NavMeshAgent>();
        enemy.Mat = prefab.AddComponent<Renderer>();
        enemy.animator = prefab.AddComponent<Animator>();
        enemy.Partical = Node("Partical", prefab, false);
        return prefab;
    }

    /// <summary>
    /// Sprite names follow the enum name: Shield, Shield hover, then Shield level 0 to 6, Shield
    /// level hover 0 to 6 and Shield icon 0 to 6.
    /// </summary>
    static Powers Power(PowerList.m_Powers kind, float damage, float perLevel, float time, GameObject prefab)
    {
        return new Powers
        {
            Power = new PowerList { _Powers = kind }, Damage = damage, DamageIncreasePerLevel = perLevel, PrefebsTime = time,
            Prefebs = prefab, PrefebsSpeed = new Vector3(0, 0, 12), PrefebsLifeTime = 1.5f,
            PowerSelectionSprite = Art(kind + ""), PowerSelectionHoverSprite = Art(kind + " hover"),
            PowerLevelUi = Arts(kind + " level "), PowerLevelHoverUi = Arts(kind + " level hover "), PowerUiIcon = Arts(kind + " icon "),
        };
    }

    static Sprite Art(string name) => new Sprite { name = name };

    static List<Sprite> Arts(string name) => Enumerable.Range(0, 7).Select(i => Art(name + i)).ToList();

    static GameObject Node(string name, GameObject parent, bool active = true)
    {
        var node = new GameObject(name);
        node.transform.parent = parent?.transform;
        node.SetActive(active);
        return node;
    }

    static T Add<T>(string name, GameObject parent) where T : Component, new() => Node(name, parent).AddComponent<T>();

    /// <summary>
    /// The game scene's objects, as the scene file would hold them.
    /// </summary>
    static GameManager Build()
    {
        // 81 vertices on a 9 by 9 grid, 5 apart: i % 9 picks the column and i / 9 the row, so i =
        // 0 gives (-20, 0, -20) and i = 80 gives (20, 0, 20).
        NavMesh.Walkable = Enumerable.Range(0, 81).Select(i => new Vector3(i % 9 * 5 - 20, 0, i / 9 * 5 - 20)).ToArray();
        GameObject player = Node("Player", null);
        NavMeshAgent agent = player.AddComponent<NavMeshAgent>();
        agent.speed = 5;
        agent.angularSpeed = 720;
        player.AddComponent<Players>().Part = Node("Part", player, false);

        GameObject canvas = Node("Canvas", null), top = Node("TopPanel", canvas), end = Node("EndPanel", canvas), choice = Node("XpUpPanel", canvas, false);
        end.AddComponent<Image>();
        GameObject content = Node("Content", end), pause = Node("PausePanel", canvas, false);
        // Order matters: ResetUI leaves only index 0, Main, active, and Screen names whichever
        // page is active.
        pause.AddComponent<HomeMenu>().Pages = new List<GameObject> { Node("Main", pause), Node("Settings", pause, false) };
        var ui = new UI
        {
            Time = Add<TMP_Text>("Time", top), HealthBar = Add<Image>("HealthBar", top), ShieldBar = Add<Image>("ShieldBar", top),
            XpBar = Add<Image>("XpBar", top), LevelText = Add<TMP_Text>("LevelText", top),
            HealthbarColor = new Gradient { colorKeys = new[] { new GradientColorKey(new Color(1, 0, 0), 0), new GradientColorKey(new Color(0, 1, 0), 1) } },
            EndPanel = end, TopPanel = top, ep_Level = Add<TMP_Text>("Level", content), ep_Timel = Add<TMP_Text>("Time", content),
            XpUpPanel = choice, StageColpletedPanel = Node("StageCompletedPanel", canvas, false), PausePanel = pause,
            PowerButtons = new List<Button>(), PowerLevels = new List<Image>(),
            AllPowersSprite = Enumerable.Range(0, powers.Count).Select(i => Add<Image>("PowerIcon" + i, top)).ToList(),
        };
        ui.ShieldBar.fillAmount = ui.XpBar.fillAmount = 0;
        // The keys are red at 0 and green at 1, and 1 is not below the last key's time, so
        // Evaluate(1) returns pure green; Evaluate(0.5) would give (0.5, 0.5, 0).
        ui.HealthBar.color = ui.HealthbarColor.Evaluate(1);
        // Three buttons, each with a level image child; Click maps names ending in One, Two and
        // Three to indexes 0, 1 and 2 of these lists.
        for (int i = 0; i < 3; i++)
        {
            Button button = Add<Button>("PowerButton" + i, choice);
            button.image = button.gameObject.AddComponent<Image>();
            ui.PowerButtons.Add(button);
            ui.PowerLevels.Add(Add<Image>("PowerLevel" + i, button.gameObject));
        }

        // All of this is set inside the load, before any frame calls this GameManager's Start.
        GameManager manager = Add<GameManager>("GameManager", null);
        manager.Player = agent;
        manager.PlayerAnim = player.AddComponent<Animator>();
        manager.Agents = new List<Enemy>();
        manager.EnemyLayerMask = 1 << EnemyLayer;
        manager.JamesLayerMask = 1 << JamesLayer;
        manager._UI = ui;
        manager.m_James = james;
        manager.JamesPos = Node("JamesPos", player).transform;
        manager.JamesPos.localPosition = Vector3.up;
        // The stub evaluates this curve as 3t² - 2t³ from 0 to 1: 0.25 gives 0.15625 and 0.5 gives
        // 0.5.
        manager._animation = AnimationCurve.EaseInOut(0, 0, 1, 1);
        manager.GameFunction = new GameFunction { wavesData = waves, AllPowers = powers, ActivePowers = new List<Powers>() };
        manager.BulletSwap = Node("BulletSwap", player);
        manager.CactusPrefeb = cactus;
        manager.CactusSwap = Node("CactusSwap", player);
        manager.CactusSpeed = new Vector3(0, 0, 8);
        manager.CactusTime = 4;
        manager.CactustLifeTime = 2;
        manager.SeedsPrefebs = seed;
        manager.SeedsSwap = Node("SeedsSwap", player).transform;
        manager.SeedBombRadious = 6;
        manager.SeedBombRotSpeed = new Vector3(0, 180, 0);
        manager.SeedBombTime = 3;
        manager.ShieldSphere = Node("ShieldSphere", player);
        return manager;
    }

    /// <summary>
    /// What the scene's buttons and pointer events call: GameManager's public handler with its button or
    /// level image, taken only while that is on screen and, for a button, interactable.
    /// </summary>
    public static bool Click(string name)
    {
        // Only public instance methods declared on GameManager itself are reachable; the click is
        // refused when there is no Manager, no such method, a return value or more than one
        // parameter.
        MethodInfo handler = Manager == null ? null : typeof(GameManager).GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        if (handler == null || handler.ReturnType != typeof(void) || handler.GetParameters().Length > 1)
        {
            return false;
        }
        Component target = null;
        if (handler.GetParameters().Length == 1)
        {
            // A name ending in Two gives 1; a name with none of the three endings gives -1.
            int i = Array.FindIndex(new[] { "One", "Two", "Three" }, name.EndsWith);
            Type type = handler.GetParameters()[0].ParameterType;
            // Only Button and Image parameters are served, from the same index of PowerButtons or
            // PowerLevels; any other type leaves target null, which is refused.
            target = type == typeof(Button) ? Manager._UI.PowerButtons[i] : type == typeof(Image) ? Manager._UI.PowerLevels[i] : null;
            if (target == null || !target.gameObject.activeInHierarchy || target is Button button && !button.interactable)
            {
                return false;
            }
        }
        handler.Invoke(Manager, target == null ? null : new object[] { target });
        return true;
    }

    public static string Screen()
    {
        string scene = "scene " + SceneManager.GetActiveScene().name + " | cursor " + (Cursor.visible ? "shown" : "hidden");
        if (Manager == null)
        {
            return scene;
        }
        UI ui = Manager._UI;
        var panels = new List<string>();
        if (ui.TopPanel.activeSelf) panels.Add("top");
        // Each choice prints its button's sprite name and, in parentheses, its level image's; an
        // unset sprite prints as empty.
        if (ui.XpUpPanel.activeSelf) panels.Add("power choice: " + string.Join(", ", Enumerable.Range(0, 3).Select(i => ui.PowerButtons[i].image.sprite?.name + " (" + ui.PowerLevels[i].sprite?.name + ")")));
        if (ui.StageColpletedPanel.activeSelf) panels.Add("stage completed");
        if (ui.PausePanel.activeSelf) panels.Add("pause: " + ui.PausePanel.GetComponent<HomeMenu>().Pages.Find(p => p.activeSelf)?.name);
        if (ui.EndPanel.activeSelf) panels.Add($"end: level {ui.ep_Level.text} time {ui.ep_Timel.text} background alpha {ui.EndPanel.GetComponent<Image>().color.a:0.00} content scale {ui.EndPanel.transform.GetChild(0).localScale.x:0.00}");
        Color health = ui.HealthBar.color;
        Transform player = Manager.Player.transform;
        // Spheres of radius float.MaxValue count every collider on each layer wherever it lies;
        // the heading is the y Euler angle, 0 to 360.
        return $"{ui.Time.text} | {ui.LevelText.text} | health {Manager.Health:0.0} | bars: health {ui.HealthBar.fillAmount:0.00} colour ({health.r:0.00}, {health.g:0.00}, {health.b:0.00}), shield {ui.ShieldBar.fillAmount:0.00}"
            + $"{(Manager.ShieldSphere.activeSelf ? " sphere" : "")}, xp {ui.XpBar.fillAmount:0.00} | panels: {string.Join("; ", panels)} | powers: {string.Join(", ", ui.AllPowersSprite.Where(s => s.sprite != null).Select(s => s.sprite.name))} | {scene}"
            + $" | enemies {Physics.OverlapSphere(player.position, float.MaxValue, 1 << EnemyLayer).Length}, gems {Physics.OverlapSphere(player.position, float.MaxValue, 1 << JamesLayer).Length}"
            + $", player at {player.position} facing {player.rotation.eulerAngles.y:0}{(Manager.PlayerAnim.GetBool("Idle") ? " idle" : "")}";
    }

    /// <summary>
    /// Carries out one typed command; false for an unknown one or one with a missing number.
    /// </summary>
    public static bool Command(string line)
    {
        // Runs of spaces are dropped; a blank line has no first word and falls through to false.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float value = 0;
        switch (words.FirstOrDefault())
        {
            // wait 1 runs 50 frames of 0.02 s; a value of zero or less runs none, yet the command
            // still succeeds.
            case "wait" when words.Length == 2 && float.TryParse(words[1], out value):
                for (int i = 0; i < Math.Round(value / Engine.Step); i++) Engine.Frame();
                return true;
            // Runs no frame; the held value acts in the frames that later commands run.
            case "axis" when words.Length == 3 && float.TryParse(words[2], out value):
                Input.Hold(words[1], value);
                return true;
            // The key is pressed for just this frame, because Engine.Frame releases pressed keys
            // at its end.
            case "key" when words.Length == 2 && Enum.TryParse(words[1], out KeyCode key):
                Input.Press(key);
                Frame();
                return true;
            // A refused click makes the when clause false, so the line is reported as skipped.
            case "click" when words.Length == 2 && Click(words[1]):
                Frame();
                return true;
        }
        return false;
    }

    /// <summary>
    /// One frame; where it loaded a scene, that scene's first frame too, as the screen shows it.
    /// </summary>
    static void Frame()
    {
        // Compared by reference, so reloading Game, which builds a new GameManager, also counts as
        // a change.
        GameManager before = Manager;
        Engine.Frame();
        if (Manager != before)
        {
            Engine.Frame();
        }
    }

    public static void Main()
    {
        Begin();
        // Begin's frame only carries out the load; this one starts the scene's objects before the
        // first screen is printed.
        Engine.Frame();
        Console.WriteLine(Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (Command(line))
            {
                Console.WriteLine(Screen());
            }
            else if (line.Trim() != "")
            {
                Console.Error.WriteLine("skipped (unknown, missing its number, or not on screen): " + line);
            }
        }
    }
}
