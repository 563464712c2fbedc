/*
 * Runs one play session of a wave-based survival game: it moves the player, steers enemies toward
 * them, applies damage both ways, fires timed powers, collects dropped pickups for XP, and handles
 * level-ups, pausing and the end screen. Start resets every power and starts the first wave.
 * Update drives the timer, keys and power cooldowns. FixedUpdate steers enemies, moves the player
 * and, about every half second, runs the area attack and pickup collection. Filling the XP bar
 * pauses play and offers three powers. Picking one goes through SelectPower, which configures that
 * power and then calls XpUpPanel to advance to the next wave. The Pause flag and the index order
 * of Agents are shared by nearly every method.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using FancyScrollView;

[System.Serializable]
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// The player's agent is moved directly with Move rather than by pathing, and its position is
    /// both every enemy's destination and the centre of the attack and pickup overlap checks.
    /// </summary>
    public NavMeshAgent Player;
    public Animator PlayerAnim;
    /// <summary>
    /// Live enemies, addressed by index: FixedUpdate renames each enemy object to its index every
    /// step, and Attack and _Attack find entries with IndexOf, so removing an entry shifts every
    /// later index down by one.
    /// </summary>
    public List<Enemy> Agents;

    /// <summary>
    /// With these defaults, Move's lerp factor LerpTime * 1 * (1 - 0.25) reaches 1 once LerpTime
    /// passes about 1.33 s. LerpTime is never reset, so from then on TargetDirection simply equals
    /// Movement.
    /// </summary>
    [SerializeField] private float Smoothing = .25f;
    [SerializeField] private float TargetLerpSpeed = 1f;

    Vector3 Movement;
    Vector3 TargetDirection;
    float LerpTime;

    /// <summary>
    /// Drained in FixedUpdate whenever no shield is up, refilled by HealthRegain up to _MaxHealth;
    /// reaching zero or below starts EndFunction from Update.
    /// </summary>
    public float Health = 100f;
    public float Xp = 0f;
    /// <summary>
    /// Starts at 0, so Start shows "Level 0"; it is raised once per filled XP bar.
    /// </summary>
    int Level;

    public LayerMask EnemyLayerMask;
    public LayerMask JamesLayerMask;

    private float ElapsedTime; // Track elapsed time
    private int Minutes;
    private int Seconds;

    public UI _UI;
    /// <summary>
    /// Prefab dropped where an enemy dies; CollectJames picks these up by JamesLayerMask.
    /// </summary>
    public GameObject m_James;
    GameObject Jame;
    /// <summary>
    /// World point that collected pickups are tweened toward before they are destroyed.
    /// </summary>
    public Transform JamesPos;
    public AnimationCurve _animation;

    /// <summary>
    /// Set by the pause panel, the level-up choice, stage completion and EndFunction; while true,
    /// power timers don't fire, the clock stops, and FixedUpdate halts every enemy instead of
    /// moving anything.
    /// </summary>
    public bool Pause = false;

    /// <summary>
    /// Countdown for Attack and CollectJames. It is reduced in FixedUpdate, so they run about every
    /// 0.5 s of physics time.
    /// </summary>
    private float a_Time = 1f;

    #region GameFunctions

    /// <summary>
    /// Indices into GameFunction.AllPowers for the three offered choices; the PowerOption and
    /// OnPointer handlers read entries 0, 1 and 2.
    /// </summary>
    public List<int> TempAllPower = new List<int>();

    public GameFunction GameFunction;

    GameObject m_Enemy;

    #endregion

    #region Bullet

    GameObject Bullets;
    /// <summary>
    /// Turned on by the first Bullet pick; b_Time is its cooldown and BulletTime the reset value.
    /// </summary>
    bool Bullet = false;
    float b_Time;
    float BulletTime;
    public GameObject BulletSwap;
    GameObject m_Bullet;
    /// <summary>
    /// Shots per volley, copied from the power's PrefebsProjection in SelectPower; Fire splits a
    /// full circle between them.
    /// </summary>
    int BulletProjection;
    GameObject BulletPrefeb;
    Vector3 BulletSpeed;
    float BulletLifeTime;
    Bullet _bullet;
    float _bulletDamage;

    #endregion

    #region CactusRoll

    /// <summary>
    /// CactusProjection is the number of four-way rounds per volley, raised by one per pick up to
    /// 5.
    /// </summary>
    public bool CactusRoll = false;
    public GameObject CactusPrefeb;
    public GameObject CactusSwap;
    public Vector3 CactusSpeed;
    public float CactusTime;
    public float CactustLifeTime;
    GameObject Cactuses;
    GameObject m_Cactus;
    Cactus _Cactus;
    float _CactusDamage;
    float c_Time;
    public int CactusProjection;

    #endregion

    #region Seed's Bomb

    public bool SeedBomb = false;
    public GameObject SeedsPrefebs;
    public Transform SeedsSwap;
    public float SeedBombRadious;
    public Vector3 SeedBombRotSpeed;
    /// <summary>
    /// Raised by 2 per pick while below 21, starting from its Inspector value; each bomb in a
    /// volley waits SeedBombTime / SeedBombProjection.
    /// </summary>
    public float SeedBombProjection;
    public float SeedBombTime;
    float s_Time;
    GameObject s_Boom;
    GameObject Seeds;
    SeedBomb _SeedBomb;
    float _SeedBombDamage;
    /// <summary>
    /// One SpriteState value, refilled with each offered power's hover sprite before being assigned
    /// to that button.
    /// </summary>
    SpriteState ss;

    #endregion

    #region HealthRegain

    public bool HealthReg = false;
    /// <summary>
    /// Accumulates across picks, so each HealthReg pick adds to the amount restored per tick rather
    /// than replacing it.
    /// </summary>
    private float HealthRegAmount;
    public float HealthRegTime;
    private float h_Time;
    private float _MaxHealth = 100;
    /// <summary>
    /// The XP needed to level, raised by 100 each level: with 10 XP per pickup the first level
    /// takes 10 pickups, the second 20, and the third 30.
    /// </summary>
    private float _MaxXp = 100f;

    #endregion

    #region Shield

    public bool Shield = false;
    /// <summary>
    /// _Shield is the current shield, m_Shield its full value, ShieldTime the refill cooldown and
    /// h_Shield that cooldown's countdown.
    /// </summary>
    private float _Shield;
    private float m_Shield;
    private float ShieldTime;
    private float h_Shield;
    public GameObject ShieldSphere;

    #endregion

    #region Spawn

    GameObject _Agent;
    float Angle;
    float c_Angle;
    Vector3 s_Pos;
    public Collider[] _Enemy;
    int TempIndex;
    GameObject TempJames;
    int _index;
    public Collider[] _James;
    /// <summary>
    /// False while EnemySpawn is still adding a wave; FixedUpdate steers nothing until it is true.
    /// </summary>
    bool Spawned = true;
    NavMeshTriangulation Triangulation;

    #endregion

    private void Start()
    {
        // Empty parent objects that group spawned bullets, cacti, pickups, bombs and enemies in
        // the hierarchy.
        Bullets = new GameObject();
        Bullets.name = "Bullets";

        Cactuses = new GameObject();
        Cactuses.name = "Cactus";

        Jame = new GameObject();
        Jame.name = "James";

        Seeds = new GameObject();
        Seeds.name = "Seeds";

        _UI.EndPanel.SetActive(false);
        _UI.LevelText.text = "Level " + Level.ToString();

        c_Time = CactusTime;

        ShieldSphere.SetActive(false);

        m_Enemy = new GameObject();
        m_Enemy.name = "Enemy";

        Cursor.visible = false;

        StartCoroutine(EnemySpawn());

        // Clears level, projection count, active flag and icon slot on every power, so a run
        // starts with no powers and Bullet's projection count begins at 0.
        for (int i = 0; i < GameFunction.AllPowers.Count; i++)
        {
            GameFunction.AllPowers[i].PrefebsProjection = 0;
            GameFunction.AllPowers[i].Level = 0;
            GameFunction.AllPowers[i].Active = false;
            GameFunction.AllPowers[i]._Index = 0;
        }
    }

    public IEnumerator EnemySpawn()
    {
        // Spawned is false while the wave is being built; FixedUpdate skips steering until it
        // turns true again at the end.
        Spawned = false;
        // Every tenth wave (10, 20, 30, ...) the remainder is 0 and _Wave moves to the next enemy
        // tier.
        GameFunction.WaveRatio = GameFunction._CurWave % 10;

        if (GameFunction._CurWave >= 10 && GameFunction.WaveRatio == 0)
        {
            GameFunction._Wave++;
        }

        // Doubled remainder = number of next-tier enemies. For _CurWave 3 it is 6, so the loop
        // below spawns 14 of tier _Wave and 6 of tier _Wave + 1. For _CurWave 10 it is 0, giving
        // 20 of the new tier. The total is 20 because the remainder never exceeds 9.
        GameFunction.WaveRatio = GameFunction.WaveRatio * 2;

        for (int i = 0; i < 2; i++)
        {
            // Pass 0 spawns from Enemies[_Wave] and pass 1 from Enemies[_Wave + 1], so wavesData
            // must have an entry one past the current tier.
            for (int j = 0; j < (i == 0 ? 20 - GameFunction.WaveRatio : GameFunction.WaveRatio); j++)
            {
                // Yields once per enemy so the wave is spread over frames.
                yield return new WaitForSeconds(0f);
                _Agent = Instantiate(GameFunction.wavesData.Enemies[GameFunction._Wave + i].Enemy, transform.position, Quaternion.identity);
                _Agent.transform.parent = m_Enemy.transform;
                Debug.Log(GameFunction.wavesData.Enemies[GameFunction._Wave + i].Enemy.name);
                if (_Agent.TryGetComponent(out Enemy _agent))
                {
                    Agents.Add(_agent);
                    // Health here and the stats set by SpawnRandomEnemy both come from
                    // Enemies[_Wave], so both passes get the same tier's numbers and differ only
                    // by prefab.
                    Agents[Agents.Count - 1].AgentHealth = GameFunction.wavesData.Enemies[GameFunction._Wave].EnemyHealth;
                    Agents[Agents.Count - 1].Mat.material.color = new Color(1f, 1f, 1f, 1f);
                    // Tagging the wave lets _Attack tell this wave's enemies, which respawn on
                    // death, from older ones, which are removed.
                    Agents[Agents.Count - 1].Wave = GameFunction._CurWave;
                    SpawnRandomEnemy(Agents.Count - 1);
                }
            }
        }

        Spawned = true;
    }

    void Update()
    {
        if (!Pause)
        {
            Timer();
        }


        if (Input.GetKeyDown(KeyCode.R))
        {
            // R restarts the run the same way as Retry.
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }

        // Escape is ignored while the power choice, stage-completed or end panel is open, so the
        // pause panel cannot unpause the game behind it.
        if (Input.GetKeyDown(KeyCode.Escape) && !_UI.XpUpPanel.activeSelf && !_UI.StageColpletedPanel.activeSelf && !_UI.EndPanel.activeSelf)
        {
            // Read before the toggle: opening the panel shows the cursor and closing hides it, and
            // Pause then mirrors the panel.
            Cursor.visible = !_UI.PausePanel.activeSelf;
            _UI.PausePanel.SetActive(!_UI.PausePanel.activeSelf);
            Pause = _UI.PausePanel.activeSelf;

            if (!Pause)
            {
                _UI.PausePanel.GetComponent<HomeMenu>().ResetUI();
            }
        }

        // This runs while health is at or below zero and the game is unpaused; EndFunction sets
        // Pause at once, which stops further starts.
        if (Health <= 0 && !Pause)
        {
            StartCoroutine(EndFunction());
            Cursor.visible = true;
        }

        // Each power timer counts down in the else branch even while its power is off or the game
        // is paused. After a pick, or after unpausing, the first volley usually fires at once.
        if (b_Time <= 0 && Bullet && !Pause)
        {
            b_Time = BulletTime;
            StartCoroutine(Fire());
        }
        else
        {
            b_Time -= Time.deltaTime;
        }

        if (c_Time <= 0 && CactusRoll && !Pause)
        {
            c_Time = CactusTime;
            StartCoroutine(Cactus());
        }
        else
        {
            c_Time -= Time.deltaTime;
        }

        if (s_Time <= 0 && SeedBomb && !Pause)
        {
            s_Time = SeedBombTime;
            StartCoroutine(SeedsBomb());
        }
        else
        {
            s_Time -= Time.deltaTime;
        }

        if (h_Time <= 0 && HealthReg && !Pause)
        {
            h_Time = HealthRegTime;
            StartCoroutine(HealthRegain());
        }
        else
        {
            h_Time -= Time.deltaTime;
        }

        // The shield refills only after it is fully spent and the ShieldTime cooldown has run out.
        // On the first pick h_Shield is still 0, so it fills at once.
        if (h_Shield <= 0 && Shield && !Pause && _Shield <= 0)
        {
            h_Shield = ShieldTime;
            _Shield = m_Shield;
            _UI.ShieldBar.DOFillAmount(_Shield / m_Shield, .25f);
            ShieldSphere.SetActive(true);
        }
        else
        {
            // This countdown runs only while the shield is empty and does not check Pause, so the
            // cooldown keeps running behind the pause panel.
            if (_Shield <= 0 && Shield) h_Shield -= Time.deltaTime;
        }
    }

    void FixedUpdate()
    {
        if (!Pause)
        {
            if (Agents.Count != 0 && Spawned)
            {
                for (int i = 0; i < Agents.Count; i++)
                {
                    if (Agents[i].Agent.gameObject.activeSelf)
                    {
                        if (Agents[i].Agent.isStopped)
                        {
                            // Clears the stop set in the previous step; the branches below stop
                            // the agent again if it is still in range.
                            Agents[i].Agent.isStopped = false;
                        }
                        if (Agents[i].Agent.gameObject.name != i.ToString())
                        {
                            Agents[i].Agent.gameObject.name = i.ToString();
                        }

                        Agents[i].Agent.destination = Player.transform.position;

                        // A LongRange enemy within 5 units stands and deals AgentDamage / 100
                        // every physics step. For AgentDamage 50 that is 0.5 per step, or 25 a
                        // second at Unity's default 50 steps a second.
                        if (Vector3.Distance(Agents[i].Agent.transform.position, Player.transform.position) <= 5 && Agents[i].EnemyType == Enemy.m_Enemy.LongRange)
                        {
                            Agents[i].Partical.SetActive(true);
                            Agents[i].transform.LookAt(Player.transform.position);
                            // Damage goes to the shield while any remains. The shield is not
                            // clamped, so it can go below zero, which is what lets Update start
                            // its cooldown.
                            if (Shield && _Shield > 0)
                            {
                                _Shield = _Shield - (Agents[i].AgentDamage / 100);
                                _UI.ShieldBar.DOFillAmount(_Shield / m_Shield, .25f);
                            }
                            else
                            {
                                Health = Health - (Agents[i].AgentDamage / 100);
                                _UI.HealthBar.DOFillAmount(Health / _MaxHealth, .25f);
                                _UI.HealthBar.color = _UI.HealthbarColor.Evaluate(Health / _MaxHealth);
                                ShieldSphere.SetActive(false);
                            }
                            Agents[i].Agent.isStopped = true;
                            Agents[i].Agent.GetComponent<Enemy>().animator.SetBool("Walk", false);
                        }
                        else if (Vector3.Distance(Agents[i].Agent.transform.position, Player.transform.position) <= 1.75f && Agents[i].EnemyType == Enemy.m_Enemy.Attack)
                        {
                            Agents[i].Partical.SetActive(false);
                            if (Shield && _Shield > 0)
                            {
                                _Shield = _Shield - (Agents[i].AgentDamage / 100);
                                _UI.ShieldBar.DOFillAmount(_Shield / m_Shield, .25f);
                            }
                            else
                            {
                                Health = Health - (Agents[i].AgentDamage / 100);
                                _UI.HealthBar.DOFillAmount(Health / _MaxHealth, .25f);
                                _UI.HealthBar.color = _UI.HealthbarColor.Evaluate(Health / _MaxHealth);
                                ShieldSphere.SetActive(false);
                            }
                            Agents[i].Agent.isStopped = true;
                            Agents[i].Agent.GetComponent<Enemy>().animator.SetBool("Walk", false);
                        }
                        else
                        {
                            Agents[i].Partical.SetActive(false);
                            Agents[i].Agent.isStopped = false;
                            Agents[i].Agent.GetComponent<Enemy>().animator.SetBool("Walk", true);
                        }
                    }
                }
            }
            Move();

            if (a_Time <= 0)
            {
                a_Time = .5f;
                Attack();
                CollectJames();
            }
            else
            {
                a_Time -= Time.deltaTime;
            }
        }
        else
        {
            // While paused, every agent is stopped; the unpaused branch clears the stop again on
            // its next step.
            if (Agents.Count != 0)
            {
                for (int i = 0; i < Agents.Count; i++)
                {
                    if (!Agents[i].Agent.isStopped)
                    {
                        Agents[i].Agent.isStopped = true;
                    }
                }
            }
        }
    }

    IEnumerator Fire()
    {
        // Starting from zero each volley means the shots land on the same angles every time.
        BulletSwap.transform.localEulerAngles = Vector3.zero;
        // With 6 projectiles each shot turns the spawner 60 degrees, giving one full circle per
        // volley.
        Angle = 360f / BulletProjection;

        for (int i = 1; i <= BulletProjection; i++)
        {
            BulletSwap.transform.localEulerAngles = new Vector3(0, BulletSwap.transform.localEulerAngles.y + Angle, 0);

            // b_Time has just been reset to BulletTime and keeps counting down in Update while
            // this runs. The first shot waits BulletTime / BulletProjection (3 s over 6 shots
            // gives 0.5 s), and later waits read the smaller remaining time.
            yield return new WaitForSeconds(b_Time / BulletProjection);

            m_Bullet = Instantiate(BulletPrefeb, BulletSwap.transform.position, BulletSwap.transform.rotation);
            m_Bullet.transform.parent = Bullets.transform;
            _bullet = m_Bullet.GetComponent<Bullet>();
            _bullet.Speed = BulletSpeed;
            _bullet.LifeTime = BulletLifeTime;
            _bullet._gameManager = this;
            _bullet.Damage = _bulletDamage;
        }
    }

    IEnumerator Cactus()
    {
        CactusSwap.transform.localEulerAngles = Vector3.zero;
        // Four 90-degree turns per round fire one cactus in each of four directions. The turns add
        // up to 360 degrees, so every round repeats the same four directions.
        c_Angle = 90;

        for (int i = 0; i < CactusProjection; i++)
        {
            yield return new WaitForSeconds(.65f);

            CactusSwap.transform.localEulerAngles = new Vector3(0, CactusSwap.transform.localEulerAngles.y + c_Angle, 0);

            m_Cactus = Instantiate(CactusPrefeb, CactusSwap.transform.position, CactusSwap.transform.rotation);
            m_Cactus.transform.parent = Cactuses.transform;
            _Cactus = m_Cactus.GetComponent<Cactus>();
            _Cactus.Speed = CactusSpeed;
            _Cactus.LifeTime = CactustLifeTime;
            _Cactus._gameManager = this;
            _Cactus.Damage = _CactusDamage;

            CactusSwap.transform.localEulerAngles = new Vector3(0, CactusSwap.transform.localEulerAngles.y + c_Angle, 0);

            m_Cactus = Instantiate(CactusPrefeb, CactusSwap.transform.position, CactusSwap.transform.rotation);
            m_Cactus.transform.parent = Cactuses.transform;
            _Cactus = m_Cactus.GetComponent<Cactus>();
            _Cactus.Speed = CactusSpeed;
            _Cactus.LifeTime = CactustLifeTime;
            _Cactus._gameManager = this;
            _Cactus.Damage = _CactusDamage;

            CactusSwap.transform.localEulerAngles = new Vector3(0, CactusSwap.transform.localEulerAngles.y + c_Angle, 0);

            m_Cactus = Instantiate(CactusPrefeb, CactusSwap.transform.position, CactusSwap.transform.rotation);
            m_Cactus.transform.parent = Cactuses.transform;
            _Cactus = m_Cactus.GetComponent<Cactus>();
            _Cactus.Speed = CactusSpeed;
            _Cactus.LifeTime = CactustLifeTime;
            _Cactus._gameManager = this;
            _Cactus.Damage = _CactusDamage;
            CactusSwap.transform.localEulerAngles = new Vector3(0, CactusSwap.transform.localEulerAngles.y + c_Angle, 0);

            m_Cactus = Instantiate(CactusPrefeb, CactusSwap.transform.position, CactusSwap.transform.rotation);
            m_Cactus.transform.parent = Cactuses.transform;
            _Cactus = m_Cactus.GetComponent<Cactus>();
            _Cactus.Speed = CactusSpeed;
            _Cactus.LifeTime = CactustLifeTime;
            _Cactus._gameManager = this;
            _Cactus.Damage = _CactusDamage;
        }
    }

    IEnumerator SeedsBomb()
    {
        // SeedBombProjection is a float, so the loop runs once per whole unit of it.
        for (int i = 1; i <= SeedBombProjection; i++)
        {
            yield return new WaitForSeconds(SeedBombTime / SeedBombProjection);

            // Each bomb lands at a random point in a square of side 2 * SeedBombRadious centred on
            // SeedsSwap, at SeedsSwap's height.
            s_Pos = new Vector3(Random.Range(SeedsSwap.transform.position.x - SeedBombRadious, SeedsSwap.transform.position.x + SeedBombRadious), SeedsSwap.transform.position.y, Random.Range(SeedsSwap.transform.position.z - SeedBombRadious, SeedsSwap.transform.position.z + SeedBombRadious));

            s_Boom = Instantiate(SeedsPrefebs, s_Pos, Quaternion.identity);
            s_Boom.transform.parent = Seeds.transform;
            _SeedBomb = s_Boom.GetComponent<SeedBomb>();
            _SeedBomb.Rot = SeedBombRotSpeed;
            _SeedBomb._gameManager = this;
            _SeedBomb.Damage = _SeedBombDamage;
        }
    }

    IEnumerator HealthRegain()
    {
        // Regeneration stops at _MaxHealth.
        Health = Mathf.Min(Health + HealthRegAmount, _MaxHealth);

        _UI.HealthBar.DOFillAmount(Health / _MaxHealth, .25f);
        _UI.HealthBar.color = _UI.HealthbarColor.Evaluate(Health / _MaxHealth);
        yield return new WaitForSeconds(.25f);
    }

    void Move()
    {
        Movement.x = Input.GetAxis("Horizontal");
        Movement.z = Input.GetAxis("Vertical");

        // Normalizing keeps diagonal input from moving faster than straight input.
        Movement.Normalize();

        if (Movement.x != 0 || Movement.z != 0)
        {
            PlayerAnim.SetBool("Idle", false);
        }
        else
        {
            PlayerAnim.SetBool("Idle", true);
        }

        TargetDirection = Vector3.Lerp(TargetDirection, Movement, Mathf.Clamp01(LerpTime * TargetLerpSpeed * (1f - Smoothing)));

        if (Movement != Vector3.zero)
        {
            Player.Move(TargetDirection * Player.speed * Time.deltaTime);

            if (Movement != Player.transform.forward)
            {
                // Turns at most angularSpeed degrees per second toward the input direction.
                Player.transform.rotation = Quaternion.RotateTowards(Player.transform.rotation, Quaternion.LookRotation(Movement, Vector3.up), Player.angularSpeed * Time.deltaTime);
            }
        }

        LerpTime += Time.deltaTime;
    }

    void Attack()
    {
        // Every enemy within 8 units loses 2 health per call, which at one call per half second is
        // 4 a second: an enemy with 20 health dies after 10 calls, about 5 s.
        _Enemy = Physics.OverlapSphere(Player.transform.position, 8f, EnemyLayerMask);

        if (_Enemy != null)
        {
            foreach (var enemy in _Enemy)
            {
                TempIndex = Agents.IndexOf(enemy.gameObject.GetComponent<Enemy>());
                Agents[TempIndex].AgentHealth = Agents[TempIndex].AgentHealth - 2f;

                // Only the first enemy to reach zero is handled in a call. The break also skips
                // damage for the remaining enemies in the overlap until the next call.
                if (Agents[TempIndex].AgentHealth <= 0)
                {
                    _Attack(enemy.transform);
                    break;
                }
            }
        }
    }

    public void _Attack(Transform obj)
    {
        _index = Agents.IndexOf(obj.gameObject.GetComponent<Enemy>());
        // Stopped so the agent doesn't keep chasing while it is moved or removed.
        Agents[_index].Agent.isStopped = true;

        // The pickup is dropped half a unit below the enemy's position, facing the player.
        TempJames = Instantiate(m_James, new Vector3(obj.position.x, obj.position.y - .5f, obj.position.z), Quaternion.identity);
        TempJames.transform.parent = Jame.transform;
        TempJames.transform.LookAt(Player.gameObject.transform.position);

        // Enemies from an earlier wave are removed for good, shifting later indices. Current-wave
        // enemies are recycled to a new random point with fresh stats, so a wave never thins out
        // until the next one starts.
        if (Agents[_index].Wave != GameFunction._CurWave)
        {
            Agents[_index].Agent.gameObject.SetActive(false);
            Agents.RemoveAt(_index);
            Destroy(obj.gameObject, 1f);
        }
        else
        {
            SpawnRandomEnemy(_index);
        }
    }

    void CollectJames()
    {
        // Pickups within 3 units are pulled in. Each is destroyed after 0.21 s, before the next
        // check half a second later, so it is counted once.
        _James = Physics.OverlapSphere(Player.transform.position, 3f, JamesLayerMask);

        if (_James != null)
        {
            foreach (var james in _James)
            {
                james.gameObject.transform.LookAt(Player.transform);
                james.gameObject.transform.DOMove(JamesPos.position, .25f).SetEase(_animation);
                james.gameObject.transform.DOScale(.5f, .2f);
                Xp = Xp + 10;

                // Reaching the bar's limit pauses play, resets XP, raises the limit by 100 and
                // offers three distinct random powers on the buttons.
                if (Xp >= _MaxXp)
                {
                    StartCoroutine(PowerPanel(true));
                    Pause = true;
                    Xp = 0;
                    _MaxXp = _MaxXp + 100;
                    Level++;
                    _UI.LevelText.text = "Level " + Level.ToString();
                    TempAllPower.Clear();
                    TempAllPower = GenerateRandom(0, GameFunction.AllPowers.Count, 3);

                    // Each button reads TempAllPower[i], so there must be no more buttons than the
                    // three indices drawn. Each offered power's PowerLevelUi needs an entry at its
                    // current Level.
                    for (int i = 0; i < _UI.PowerButtons.Count; i++)
                    {
                        _UI.PowerButtons[i].image.sprite = GameFunction.AllPowers[TempAllPower[i]].PowerSelectionSprite;
                        _UI.PowerButtons[i].transition = Selectable.Transition.SpriteSwap;
                        ss.highlightedSprite = GameFunction.AllPowers[TempAllPower[i]].PowerSelectionHoverSprite;
                        _UI.PowerButtons[i].spriteState = ss;
                        _UI.PowerButtons[i].interactable = true;
                        _UI.PowerLevels[i].sprite = GameFunction.AllPowers[TempAllPower[i]].PowerLevelUi[GameFunction.AllPowers[TempAllPower[i]].Level];
                    }
                }

                _UI.XpBar.DOFillAmount(Xp / _MaxXp, .25f);
                Destroy(james.gameObject, .21f);
            }
        }
    }

    void XpUpPanel()
    {
        // Runs after a power is chosen: every level-up advances the wave counter. _Wave changes
        // only inside EnemySpawn, so this check sees the tier from the previous spawn.
        GameFunction._CurWave++;

        if (GameFunction._Wave >= 70)
        {
            _UI.StageColpletedPanel.SetActive(true);
            Pause = true;
            Cursor.visible = true;
        }
        else
        {
            StartCoroutine(EnemySpawn());
            Pause = false;
        }
    }

    void Timer()
    {
        ElapsedTime += Time.deltaTime;

        // Formats as mm:ss, e.g. 125 s becomes 02:05; minutes past 99 simply print more digits.
        Minutes = Mathf.FloorToInt(ElapsedTime / 60);
        Seconds = Mathf.FloorToInt(ElapsedTime % 60);

        _UI.Time.text = string.Format("{0:00}:{1:00}", Minutes, Seconds);
    }

    public void Retry()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    void SpawnRandomEnemy(int SpawnIndex)
    {
        DoSpawnEnemy(SpawnIndex);
    }

    void DoSpawnEnemy(int SpawnIndex)
    {
        // The whole NavMesh is triangulated on every spawn, and a random vertex is used as the
        // spawn point.
        Triangulation = NavMesh.CalculateTriangulation();

        int vertexIndex = Random.Range(0, Triangulation.vertices.Length);

        NavMeshHit hit;
        // The vertex is snapped to the nearest NavMesh point within 2 units before warping the
        // agent there.
        if (NavMesh.SamplePosition(Triangulation.vertices[vertexIndex], out hit, 2f, NavMesh.AllAreas))
        {
            Agents[SpawnIndex].Agent.Warp(hit.position);
            Agents[SpawnIndex].Agent.enabled = true;
        }
        else
        {
            // On failure the agent stays where it was, but the stat reset below still runs.
            Debug.LogError(string.Format("Unable to place NavMeshAgent on NavMesh. Tried to use {0}", Triangulation.vertices[vertexIndex]));
        }

        Agents[SpawnIndex].Agent.isStopped = false;
        // Stats come from the current tier Enemies[_Wave], overwriting whatever the enemy had from
        // its last life.
        Agents[SpawnIndex].AgentHealth = GameFunction.wavesData.Enemies[GameFunction._Wave].EnemyHealth;
        Agents[SpawnIndex].Agent.speed = GameFunction.wavesData.Enemies[GameFunction._Wave].EnemySpeed;
        Agents[SpawnIndex].Mat.material.color = new Color(1f, 1f, 1f, 1f);
        Agents[SpawnIndex].AgentDamage = GameFunction.wavesData.Enemies[GameFunction._Wave].EnemyDamage;
    }

    /// <summary>
    /// Button handlers: each closes the panel and then applies the power offered in its slot.
    /// </summary>
    public void PowerOptionOne(Button btn)
    {
        StartCoroutine(PowerPanel(false));
        SelectPower(GameFunction.AllPowers[TempAllPower[0]]);
    }

    public void PowerOptionTwo(Button btn)
    {
        StartCoroutine(PowerPanel(false));
        SelectPower(GameFunction.AllPowers[TempAllPower[1]]);
    }

    public void PowerOptionThree(Button btn)
    {
        StartCoroutine(PowerPanel(false));
        SelectPower(GameFunction.AllPowers[TempAllPower[2]]);
    }

    /// <summary>
    /// Shows the hover sprite for the power's current level. Once Level reaches PowerLevelUi.Count,
    /// the last entry is used instead of indexing past the list.
    /// </summary>
    public void OnPointerEnterOne(Image img)
    {
        if (GameFunction.AllPowers[TempAllPower[0]].Level < GameFunction.AllPowers[TempAllPower[0]].PowerLevelUi.Count)
        {
            img.sprite = GameFunction.AllPowers[TempAllPower[0]].PowerLevelHoverUi[GameFunction.AllPowers[TempAllPower[0]].Level];
        }
        else
        {
            img.sprite = GameFunction.AllPowers[TempAllPower[0]].PowerLevelHoverUi[GameFunction.AllPowers[TempAllPower[0]].PowerLevelUi.Count - 1];
        }
    }

    /// <summary>
    /// Restores the non-hover sprite under the same index rule as the enter handler.
    /// </summary>
    public void OnPointerExitOne(Image img)
    {
        if (GameFunction.AllPowers[TempAllPower[0]].Level < GameFunction.AllPowers[TempAllPower[0]].PowerLevelUi.Count)
        {
            img.sprite = GameFunction.AllPowers[TempAllPower[0]].PowerLevelUi[GameFunction.AllPowers[TempAllPower[0]].Level];
        }
        else
        {
            img.sprite = GameFunction.AllPowers[TempAllPower[0]].PowerLevelUi[GameFunction.AllPowers[TempAllPower[0]].PowerLevelUi.Count - 1];
        }
    }

    public void OnPointerEnterTwo(Image img)
    {
        if (GameFunction.AllPowers[TempAllPower[1]].Level < GameFunction.AllPowers[TempAllPower[1]].PowerLevelUi.Count)
        {
            img.sprite = GameFunction.AllPowers[TempAllPower[1]].PowerLevelHoverUi[GameFunction.AllPowers[TempAllPower[1]].Level];
        }
        else
        {
            img.sprite = GameFunction.AllPowers[TempAllPower[1]].PowerLevelHoverUi[GameFunction.AllPowers[TempAllPower[1]].PowerLevelUi.Count - 1];
        }
    }

    public void OnPointerExitTwo(Image img)
    {
        if (GameFunction.AllPowers[TempAllPower[1]].Level < GameFunction.AllPowers[TempAllPower[1]].PowerLevelUi.Count)
        {
            img.sprite = GameFunction.AllPowers[TempAllPower[1]].PowerLevelUi[GameFunction.AllPowers[TempAllPower[1]].Level];
        }
        else
        {
            img.sprite = GameFunction.AllPowers[TempAllPower[1]].PowerLevelUi[GameFunction.AllPowers[TempAllPower[1]].PowerLevelUi.Count - 1];
        }
    }

    public void OnPointerEnterThree(Image img)
    {
        if (GameFunction.AllPowers[TempAllPower[2]].Level < GameFunction.AllPowers[TempAllPower[2]].PowerLevelUi.Count)
        {
            img.sprite = GameFunction.AllPowers[TempAllPower[2]].PowerLevelHoverUi[GameFunction.AllPowers[TempAllPower[2]].Level];
        }
        else
        {
            img.sprite = GameFunction.AllPowers[TempAllPower[2]].PowerLevelHoverUi[GameFunction.AllPowers[TempAllPower[2]].PowerLevelUi.Count - 1];
        }
    }

    public void OnPointerExitThree(Image img)
    {
        if (GameFunction.AllPowers[TempAllPower[2]].Level < GameFunction.AllPowers[TempAllPower[2]].PowerLevelUi.Count)
        {
            img.sprite = GameFunction.AllPowers[TempAllPower[2]].PowerLevelUi[GameFunction.AllPowers[TempAllPower[2]].Level];
        }
        else
        {
            img.sprite = GameFunction.AllPowers[TempAllPower[2]].PowerLevelUi[GameFunction.AllPowers[TempAllPower[2]].PowerLevelUi.Count - 1];
        }
    }

    private void SelectPower(Powers power)
    {
        // A first pick takes the next free icon slot (its position in ActivePowers) and remembers
        // it in _Index. Later picks update that slot's icon with the sprite for the level before
        // the increment.
        if (!power.Active)
        {
            power.Active = true;
            GameFunction.ActivePowers.Add(power);
            _UI.AllPowersSprite[GameFunction.ActivePowers.Count - 1].sprite = power.PowerUiIcon[power.Level];
            power._Index = GameFunction.ActivePowers.Count - 1;
        }
        else
        {
            if (power.PowerUiIcon.Count > power.Level)
            {
                _UI.AllPowersSprite[power._Index].sprite = power.PowerUiIcon[power.Level];
            }
        }

        power.Level++;

        // Level is capped at 6, but the projection and amount rules below keep applying on every
        // later pick.
        if (power.Level > 6)
        {
            power.Level = 6;
        }

        if (power.Power._Powers == PowerList.m_Powers.SeedBomb)
        {
            SeedBomb = true;

            if (SeedBombProjection < 21)
            {
                SeedBombProjection = SeedBombProjection + 2;
                // Damage uses the new level. With Damage 10 and DamageIncreasePerLevel 5, the
                // second pick (Level 2) gives 10 + 5 * 2 = 20.
                _SeedBombDamage = power.Damage + power.DamageIncreasePerLevel * power.Level;
            }
        }
        else if (power.Power._Powers == PowerList.m_Powers.Bullet)
        {
            // Prefab, speed and lifetime are copied only on the first pick; later picks update
            // only the cooldown, shot count and damage.
            if (!Bullet)
            {
                Bullet = true;
                BulletPrefeb = power.Prefebs;
                BulletSpeed = power.PrefebsSpeed;
                BulletLifeTime = power.PrefebsLifeTime;
            }

            BulletTime = power.PrefebsTime;

            // Grows by 2 per pick from 0 while below 21, so it goes 2, 4, ..., 20, 22 and stops at
            // 22.
            if (power.PrefebsProjection < 21)
            {
                power.PrefebsProjection = power.PrefebsProjection + 2;
                BulletProjection = power.PrefebsProjection;
                _bulletDamage = power.Damage + power.DamageIncreasePerLevel * power.Level;
            }
        }
        else if (power.Power._Powers == PowerList.m_Powers.CactusRoll)
        {
            CactusRoll = true;

            if (CactusProjection < 5)
            {
                CactusProjection++;
                _CactusDamage = power.Damage + power.DamageIncreasePerLevel * power.Level;
            }
        }
        else if (power.Power._Powers == PowerList.m_Powers.HealthReg)
        {
            HealthReg = true;
            // The tick interval shrinks with level: PrefebsTime 10 at Level 2 gives a tick every 5
            // s.
            HealthRegTime = power.PrefebsTime / power.Level;
            HealthRegAmount = HealthRegAmount + power.Damage + (power.Level * power.DamageIncreasePerLevel);
        }
        else if (power.Power._Powers == PowerList.m_Powers.Shield)
        {
            Shield = true;
            // The current shield is not refilled here; the new capacity applies from the next
            // refill in Update.
            ShieldTime = power.PrefebsTime - .5f;
            m_Shield = power.Damage + (power.Level * power.DamageIncreasePerLevel);
        }

        // Called last, so the wave advances only after the chosen power is configured.
        XpUpPanel();
    }

    public List<int> GenerateRandom(int min, int max, int numbers)
    {
        List<int> _Temp = new List<int>();
        for (int i = min; i < max; i++)
        {
            _Temp.Add(i);
        }

        // Fisher-Yates shuffle of min..max-1; the first numbers entries are distinct. max - min
        // must be at least numbers, or GetRange throws.
        for (int i = 0; i < _Temp.Count; i++)
        {
            int temp = _Temp[i];
            int randomIndex = Random.Range(i, _Temp.Count);
            _Temp[i] = _Temp[randomIndex];
            _Temp[randomIndex] = temp;
        }

        return _Temp.GetRange(0, numbers);
    }

    IEnumerator PowerPanel(bool Active)
    {
        if (Active)
        {
            Cursor.visible = true;
            Player.GetComponent<Players>().Part.SetActive(true);
            _UI.XpUpPanel.SetActive(true);
            _UI.XpUpPanel.transform.localScale = Vector3.zero;
            // The panel pops from zero to full size with a bounce over 0.65 s; Pause has already
            // been set by CollectJames.
            _UI.XpUpPanel.transform.DOScale(1f, .65f).SetEase(Ease.OutBounce);
            yield return new WaitForSeconds(0);
        }
        else
        {
            Cursor.visible = false;
            // The options stop taking clicks while the panel shrinks, so a choice is made once.
            for (int i = 0; i < _UI.PowerButtons.Count; i++)
            {
                _UI.PowerButtons[i].interactable = false;
            }
            // Play resumes as soon as the choice is applied in SelectPower; this only finishes the
            // shrink animation and hides the panel afterwards.
            _UI.XpUpPanel.transform.DOScale(0f, .65f).SetEase(Ease.OutBounce);
            yield return new WaitForSeconds(.65f);
            _UI.XpUpPanel.SetActive(false);
            Player.GetComponent<Players>().Part.SetActive(false);
        }
    }

    public void _Play()
    {
        _UI.PausePanel.GetComponent<HomeMenu>().ResetUI();
        _UI.PausePanel.SetActive(false);
        Pause = false;
    }

    public void _Home()
    {
        _UI.PausePanel.GetComponent<HomeMenu>().ResetUI();
        _UI.PausePanel.SetActive(false);
        Pause = true;

        // Saves "Menu" under the "NextSnc" key before switching to the Loading scene.
        PlayerPrefs.SetString("NextSnc", "Menu");
        SceneManager.LoadScene("Loading");
    }

    IEnumerator EndFunction()
    {
        // Setting Pause first keeps Update's health check from starting this coroutine again on
        // the next frame.
        Pause = true;
        yield return new WaitForSeconds(0);
        _UI.TopPanel.SetActive(false);
        _UI.ep_Level.text = Level.ToString();
        _UI.ep_Timel.text = string.Format("{0:00}:{1:00}", Minutes, Seconds);
        _UI.EndPanel.SetActive(true);

        float alpha = 0f;

        // Fades the end panel's background from clear to half-opaque black over 0.65 s while its
        // first child pops in.
        DOTween.To(() => alpha, x => alpha = x, 0.5f, 0.65f)
        .OnUpdate(() => _UI.EndPanel.GetComponent<Image>().color = new Color(0f, 0f, 0f, alpha));

        _UI.EndPanel.transform.GetChild(0).localScale = Vector3.zero;
        _UI.EndPanel.transform.GetChild(0).DOScale(1f, .65f).SetEase(Ease.OutBounce);
    }
}
