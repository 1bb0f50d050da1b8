/*
 * Runs the race loop of a duck racing game as a single Unity MonoBehaviour. A GameState value
 * moves through preparing, waiting for a touch, running, finishing and either the next level or
 * game over, and ChangeState updates the interface, music and analytics on each move. FixedUpdate
 * polls the press, counts down `delay` to leave prepareLevel and nextLevel, and applies
 * rewarded-video results. StartGameLevel builds the road, player car and computer cars, and
 * EndGame destroys them before the next build. Public entry points called from outside, such as
 * CarDidCrash, EnterGoal and DidEnterHole, score events and move the state on, while lifetime
 * counters persist in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using Facebook.Unity;

/// <summary>
/// Only the first instance to run Awake becomes `instance` and initialises itself; later copies
/// skip all setup in Awake, but their other Unity callbacks still run.
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set once in Awake by the first GameManager; other code reaches the manager and its
    /// playerData through it.
    /// </summary>
    public static GameManager instance;
    /// <summary>
    /// Phases of one race. ChangeState ignores a request for the state already held, so each case's
    /// setup runs once per entry.
    /// </summary>
    public enum GameState
    {
        loading,
        prepareLevel,
        touchToStart,
        running,
        inGoal,
        levelCompleted,
        nextLevel,
        falling,
        gameOver,
        /// <summary>
        /// Entered from CarDidCrash when the slowdown tip is shown; TouchBegan does nothing in this
        /// state, so taps cannot restart until something else changes the state.
        /// </summary>
        forcedPopup,
        /// <summary>
        /// Held while the revive countdown is on screen; a tap in this state cancels the revive
        /// through CancelRespawnTapped.
        /// </summary>
        waitRespawn

    }
    /// <summary>
    /// Gates input in FixedUpdate: done runs normal input handling, wait (set by DidSplash) ignores
    /// input while a boss or world intro coroutine is starting, and show lets a tap skip the intro.
    /// </summary>
    enum IntroState
    {
        done,
        wait,
        show
    }
    public PlayerCar playerCar;
    public RoadScript road;
    public RectTransform canvasTransform;
    public Transform rewardContainer;

    /// <summary>
    /// Whether the press was held on the previous FixedUpdate, so a press calls TouchBegan only on
    /// its first step and a release reaches ThrustDidChange once.
    /// </summary>
    bool touching;
    public GameObject title;
    public GameObject introObject;
    public GameObject reviveObject;
    public GameObject levelObject;
    public Animator tutorial;
    public Text levelLabel;
    public Text nextLevelLabel;
    public Text scoreLabel;
    public Text bestScoreLabel;
    public Text instructionLabel;
    public Text introTitle;
    public Text introText;
    public Image scoreImage;
    public Image introImage;
    public Sprite bossSprite;
    public Sprite[] introSprites;
    public Transform duckLayout;
    public ProgressDuck progressPrefab;
    /// <summary>
    /// One progress icon per computer car; a car's duckIndex is its index here, which
    /// AddScoreForBoss and AddScoreForComputerCrash use to highlight it. EndGame destroys and
    /// clears them.
    /// </summary>
    List<ProgressDuck> progressDucks = new List<ProgressDuck>();
    public Image respawnImage;
    public Text respawnLabel;

    public RewardLabelScript rewardLabelPrefab;


    /// <summary>
    /// Countdown in FixedUpdate steps, decremented only while the state is prepareLevel or
    /// nextLevel, and acted on once it drops below zero. Example: delay 2 goes 1, 0, -1, so the
    /// transition fires on the third step.
    /// </summary>
    int delay;

    /// <summary>
    /// Crashed opponents this level; reset in StartGameLevel, raised by each opponent crash and
    /// once when the boss takes its last hit, and used to escalate crash rewards.
    /// </summary>
    int crashedCars;
    /// <summary>
    /// Starts at 1 each level and grows by one for every living computer car reaching the goal
    /// first, so when the player arrives it equals the player's finishing place.
    /// </summary>
    int placeInGoal;


    /// <summary>
    /// Cleared at the start of each pass in AddComputerCars and set on the pass that creates the
    /// boss, which is the last pass, so afterwards it holds the boss for ShowBoss's camera.
    /// </summary>
    PlayerCar bossDuck;
    /// <summary>
    /// Anchor transform handed to the road builders; StartGameLevel hides it once the road is
    /// built.
    /// </summary>
    public RoadTile startTile;
    /// <summary>
    /// Road seed, normally the level number with fixed overrides for some levels; passed to
    /// GenerateRoad and saved as "last_seed" when a race starts running.
    /// </summary>
    int currentSeed;

    /// <summary>
    /// Recomputed in the default level branch and then reset to the final number of start positions
    /// before the cars are created.
    /// </summary>
    public int enemyNum;
    /// <summary>
    /// Hits on the boss this level, reset in StartGameLevel; compared with maxBossHits using
    /// equality, so only the exact hit that reaches the limit counts the boss as crashed.
    /// </summary>
    int bossHits;
    public int maxBossHits = 3;

    /// <summary>
    /// Spawned effect objects owned by the level; RemoveParticles destroys every entry and empties
    /// the list during EndGame.
    /// </summary>
    public List<GameObject> particles = new List<GameObject>();

    public GameObject levelView;
    public StageScript stageView;


    public bool showAvatarNames;
    public bool showAvatarColors;
    public bool showTopList;

    /// <summary>
    /// When set, UpdateRanks hides or numbers each car's rankLabel, so every car then needs a
    /// rankLabel.
    /// </summary>
    public bool showRank;

    public bool persistentOpponents;

    public bool newFeverMode;

    /// <summary>
    /// Packs opponents onto consecutive start positions from 1 instead of spacing them out, both
    /// for generated levels and when repacking hand-built levels.
    /// </summary>
    public bool massStart;

    public bool newDriftMode;

    public bool autoTriggerFever;


    public bool respawnOpponents;

    /// <summary>
    /// Inverts the pressed state passed to ThrustDidChange, so releasing drives thrust and pressing
    /// stops it.
    /// </summary>
    public bool reversedThrust;

    public bool ducklings;

    /// <summary>
    /// Indexed with i modulo the array length in AddComputerCars, so avatarColors1 must hold at
    /// least one colour, and avatarColors2 too when showAvatarColors is on.
    /// </summary>
    public Color[] avatarColors1;
    public Color[] avatarColors2;

    public AvatarLabelScript avatarLabelPrefab;

    public RankLabelScript rankLabelPrefab;

    /// <summary>
    /// Name labels for the current computer cars; AddComputerCars destroys and clears them before
    /// creating new ones.
    /// </summary>
    List<AvatarLabelScript> avatars = new List<AvatarLabelScript>();

    List<RankLabelScript> rankLabels = new List<RankLabelScript>();

    /// <summary>
    /// Why the last level failed: 0 after a start or win, 1 for a crash, 2 for reaching the goal
    /// behind another car; passed to LevelEnded and the LevelFailed analytics event.
    /// </summary>
    int failedType = 0;

    [HideInInspector]
    public LevelRaceReport raceReport;

    IntroState introState;

    /// <summary>
    /// True on levels 10, 20, 30 and so on; set in StartGameLevel and used to pick the boss intro,
    /// a single boss opponent and a shorter road.
    /// </summary>
    public bool isBossLevel;

    /// <summary>
    /// True on levels 11, 21, 31 and so on (level 1 excluded); DidSplash uses it to play the world
    /// intro.
    /// </summary>
    public bool isNewWorld;


    /// <summary>
    /// Set when the average drag between steps exceeds 7 during a press; a win with it set shows
    /// the nosteer tip.
    /// </summary>
    public bool didSteer;
   



    [HideInInspector]
    public PlayerData playerData;
    public GameState state;
    /// <summary>
    /// Stored only when prepareLevel is entered, so the touchToStart case can tell the first launch
    /// (coming from loading) from later rounds.
    /// </summary>
    public GameState fromState;


    [HideInInspector]
    public List<PlayerCar> computerCars;



    [HideInInspector]
    public bool recordVideo = false;

  

    /// <summary>
    /// lives is refilled to maxLives at every level start and each revive spends one; since a
    /// revive needs lives above zero, a value of 1 allows one revive per level.
    /// </summary>
    int maxLives = 1;
    int lives;
    /// <summary>
    /// Boss prefab names under "Ducks/", indexed by GetBossIndex, which yields 0 to 9.
    /// </summary>
    List<string> bossList = new List<string> { "Boss_Mini", "Boss_King", "Boss_Devil", "Boss_Robot", "Boss_Duckman", "Boss_Ninja", "Boss_Skeleton", "Boss_Dragon", "Boss_Zombie", "Boss_Suit", "Boss_Pig" };

    [HideInInspector]
    public bool autoPlay;
    [HideInInspector]
    public List<AutoPlayReport> autoPlayReports = new List<AutoPlayReport>();
    [HideInInspector]
    public AutoPlayReport currentReport;
    [HideInInspector]
    public int autoPlayTries;
    [HideInInspector]
    public bool extraHardLevel;

    public Transform tube;


    public AudioSource ambientSource;
    public AudioSource musicSource;
    public AudioClip musicClip;
    public AudioClip loseClip;
    public AudioClip winClip;


    public LocalDB localDB;
    /// <summary>
    /// Time.time of the last SyncAllData; it stays 0 until Start runs the first sync, which keeps
    /// focus events before that from syncing.
    /// </summary>
    private float lastSync;


    /// <summary>
    /// Everything here runs only for the first GameManager, before any Start, so Start and
    /// FixedUpdate can rely on playerData, raceReport and noAds existing.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            playerData = new PlayerData();
            Application.targetFrameRate = 60;

            // Read before Start so Start already knows whether to show the banner.
            noAds = PlayerPrefs.GetInt("noAds", 0) == 1;
            InitApp();
            // Number of FixedUpdate steps to wait in prepareLevel before the first level is built.
            delay = 3;
            // Setting loading lets Start's switch to prepareLevel record loading as fromState,
            // which triggers the first-launch interface and a score reset.
            state = GameState.loading;

            // Created here as well so FixedUpdate can register taps before StartGameLevel makes
            // the per-level report.
            raceReport = new LevelRaceReport(playerData.level);


            // Single touch only; input is read as one pressed or released state.
            Input.multiTouchEnabled = false;

            // Counts app launches in PlayerPrefs; levelCompleted asks for a store review once this
            // is above 3.
            int s = PlayerPrefs.GetInt("session", 0);
            s++;
            PlayerPrefs.SetInt("session", s);
            InitLocalDB();

        }
    }

    /// <summary>
    /// Records the sync time first, so OnApplicationFocus measures its 20-second gap from this
    /// call.
    /// </summary>
    void SyncAllData()
    {
        lastSync = Time.time;
        localDB.SyncAppConfig();
    }

    /// <summary>
    /// Opens the local database for the stored user_id, using "0" when none is stored, and saves
    /// LocalDB.local_db as "db_version".
    /// </summary>
    void InitLocalDB()
    {
        string userID = PlayerPrefs.GetString("user_id", "0");
        localDB = new LocalDB(LocalDB.local_db, userID);
        if (localDB == null)
        {
            Debug.Log("localDB failed!!");
        }
        PlayerPrefs.SetString("db_version", LocalDB.local_db);
    }

    /// <summary>
    /// Resyncs when focus returns, but only after a first sync and more than 20 seconds later.
    /// Example: last sync at 100 s, focus at 125 s gives 25, which syncs; focus at 110 s does not.
    /// </summary>
    void OnApplicationFocus(bool inFocus)
    {
        if (inFocus)
        {
            float time = Time.time - lastSync;
            // lastSync > 0 skips the case before Start has synced.
            if (lastSync > 0 && time > 20)
            {
                SyncAllData();
            }
        }
    }


    /// <summary>
    /// Lifetime revive count in PlayerPrefs, surviving restarts; GetInt returns 0 for a missing
    /// key. CheckAvatars unlocks the video5 and video50 avatars from it.
    /// </summary>
    int respawnCount
    {
        get
        {
            return PlayerPrefs.GetInt("respawnCount");
        }
        set
        {
            PlayerPrefs.SetInt("respawnCount", value);
        }
    }


    /// <summary>
    /// Lifetime count of perfect jumps in PlayerPrefs, raised by AddJumpScore; CheckAvatars unlocks
    /// the jump10 and jump100 avatars from it.
    /// </summary>
    int jumpCount
    {
        get
        {
            return PlayerPrefs.GetInt("jumpCount");
        }
        set
        {
            PlayerPrefs.SetInt("jumpCount", value);
        }
    }

    // Use this for initialization
    void Start()
    {
        // noAds was already loaded in Awake, so a buyer sees no banner at launch.
        if (!noAds)
        {
        AdsManager.instance.ShowBanner();
        }
        // The rank view stays hidden until the touchToStart or game-over paths show it.
        RankLevelScript.instance.Hide();

        levelObject.SetActive(false);
        // Starts the prepareLevel countdown that FixedUpdate turns into touchToStart and the first
        // StartGameLevel call.
        ChangeState(GameState.prepareLevel);

        // Passing 1 unlocks boss avatars only for levels already beaten, because the stored level
        // is one past the last won level.
        CheckAvatars(1);

        // First sync; it also gives lastSync a nonzero value so later focus events can resync.
        SyncAllData();
    }



    void InitApp()
    {
    }

    public bool noAds;
    /// <summary>
    /// Returns at once if already bought; otherwise persists the flag, hides the banner and saves
    /// PlayerPrefs immediately so the purchase survives a crash.
    /// </summary>
    public void DidPurchaseNoAds()
    {
        if (noAds) return;
        noAds = true;
        PlayerPrefs.SetInt("noAds", 1);

        AdsManager.instance.HideBanner();

        PlayerPrefs.Save();
    }
    /// <summary>
    /// Loads "folder/name" from Resources as a GameObject and returns it as an Object, or null when
    /// nothing is found at that path.
    /// </summary>
    public Object LoadPrefab(string folder, string name)
    {
        Object g = Resources.Load<GameObject>(folder + "/" + name);
        if (g == null)
        {
           
            return null;
        }
        return g;
    }
    /// <summary>
    /// Refreshes the SafeZone panel on every call, then runs the entry setup for the new state only
    /// when it differs from the current one.
    /// </summary>
    public void ChangeState(GameState newState)
    {
        if(SafeZone.instance != null)
        {
            SafeZone.instance.UpdatePanel();
        }
        // Repeated requests for the current state return here, after the SafeZone refresh.
        if (state == newState) return;

        // This local hides the field of the same name; the field is written only in the
        // prepareLevel case.
        GameState fromState = state;
        state = newState;
        switch (state)
        {
            case GameState.loading:
                {
                    break;
                }
            case GameState.prepareLevel:
                {

                    instructionLabel.transform.parent.gameObject.SetActive(false);
                    levelLabel.text = "" + playerData.level;
                    nextLevelLabel.text = "" + (playerData.level + 1);
                    reviveObject.SetActive(false);
                    SettingsButton.instance.Show(true);

                    ThrustButton.instance.gameObject.SetActive(false);

                    // Saved so the next touchToStart can see whether this round began from
                    // loading.
                    this.fromState = fromState;

                    stageView.Show(false);
                    levelView.SetActive(false);

                    // The score is reset when coming from loading or gameOver but kept after
                    // levelCompleted, so it accumulates across won levels.
                    switch (fromState)
                    {
                        case GameState.loading:
                            {
                                GameManager.instance.playerData.score = 0;
                                break;

                            }


                        // After a loss the rank view and the hand tutorial return for the next
                        // attempt.
                        case GameState.gameOver:
                            {
                                GameManager.instance.playerData.score = 0;
                                RankLevelScript.instance.Show();
                                scoreImage.gameObject.SetActive(false);
                                tutorial.Play("Hand");
                                break;

                            }

                        // After a win only the tutorial animation changes; the score and rank view
                        // are left alone.
                        case GameState.levelCompleted:
                            {
                                tutorial.Play("NoHand");
                                break;


                            }
                    }
                    break;
                }

            // Entered from prepareLevel, after a revive, at the end of an intro, or when DidSplash
            // fires for an ordinary level.
            case GameState.touchToStart:
                {

                    // Only the first round after launch, where prepareLevel itself came from
                    // loading, turns on the level view, rank view and hand tutorial here.
                    if (fromState == GameState.prepareLevel && this.fromState == GameState.loading)
                    {
                        levelObject.SetActive(true);
                        RankLevelScript.instance.Show();
                        scoreImage.gameObject.SetActive(false);
                        tutorial.Play("Hand");



                        stageView.Show(false);
                        levelView.SetActive(false);
                        SettingsButton.instance.Show(true);
                    }
                    // If the score image cannot be hidden the exception is logged and the
                    // transition carries on.
                    try
                    {
                        scoreImage.gameObject.SetActive(false);
                    }
                    catch (System.Exception)
                    {
                        Debug.Log("could not set ScoreImage to Active, because not in main thread");
                    }

                    break;
                }

            // Starts a race: analytics, thrust button, music, and the seed saved as "last_seed".
            case GameState.running:
                {
                    AnalyticsManager.instance.LevelStart(playerData.level);
                    RankLevelScript.instance.Hide();
                    scoreImage.gameObject.SetActive(false);
                    instructionLabel.transform.parent.gameObject.SetActive(false);
                    tutorial.Play("Hide");
                    ThrustButton.instance.gameObject.SetActive(true);
                    // During video recording the thrust button is switched back off right after
                    // being shown.
                    if (recordVideo)
                    {
                        ThrustButton.instance.gameObject.SetActive(false);
                    }

                    SettingsButton.instance.Show(false);

                    stageView.Hide();
                    levelView.SetActive(true);
                    scoreLabel.gameObject.SetActive(true);
                    bestScoreLabel.gameObject.SetActive(false);





                    PlayerPrefs.SetInt("last_seed", currentSeed);


                    if (recordVideo)
                    {
                        HideInterface();
                    }

                    // Race music loops; the win and lose clips set by EnterGoal and CarDidCrash
                    // play once.
                    musicSource.clip = musicClip;
                    musicSource.Play();
                    musicSource.loop = true;

                    break;
                }

            // Entered by EnterGoal on a win; the player is past the finish and DidEnterHole will
            // move on to levelCompleted.
            case GameState.inGoal:
                {
                    bestScoreLabel.text = playerData.bestScore.FormatScore();
                    instructionLabel.transform.parent.gameObject.SetActive(false);
                    tutorial.Play("Hide");

                    SettingsButton.instance.Show(true);

                    stageView.Show(false);
                    levelView.SetActive(false);

                    ThrustButton.instance.gameObject.SetActive(false);
                    break;
                }

            // Entered from DidEnterHole; it shows the stage view and, during autoplay, closes the
            // current report as a success and appends a fresh one for the next level.
            case GameState.levelCompleted:
                {

                    AnalyticsManager.instance.LevelCompleted(playerData.level, raceReport);
                    stageView.Show(true);
                    if (autoPlay)
                    {

                        currentReport.succeeded = true;
                        currentReport.placeInGoal = placeInGoal;
                        currentReport = new AutoPlayReport();
                        autoPlayReports.Add(currentReport);
                    }

                    // Asks for a review once: the counter becomes 1 and blocks later requests, and
                    // it needs more than 3 launches.
                    int s = PlayerPrefs.GetInt("session", 0);
                    int count = PlayerPrefs.GetInt("ask_for_review", 0);
                    if (count == 0 && s > 3)
                    {
                        PlayerPrefs.SetInt("ask_for_review", count + 1);
                        NativeReviewRequest.RequestReview();
                    }
                   


                    break;
                }

            // Logs the failure with failedType and raceReport; restarting is left to a tap through
            // TouchBegan.
            case GameState.gameOver:
                {

                    instructionLabel.transform.parent.gameObject.SetActive(false);
                    bestScoreLabel.text =  playerData.bestScore.FormatScore();
                    AnalyticsManager.instance.LevelFailed(playerData.level, failedType, raceReport);
                    break;
                }

            // The labels show the level after LevelUp, since DidEnterHole raised it before this
            // state is reached.
            case GameState.nextLevel:
                {

                    instructionLabel.transform.parent.gameObject.SetActive(false);
                    levelLabel.text = "" + playerData.level;
                    nextLevelLabel.text = "" + (playerData.level + 1);
                    break;
                }

            // Set when a level starts with the player falling in, from the nextLevel path.
            case GameState.falling:
                {
                    tutorial.Play("Hide");
                    break;
                }
        }
    }

    /// <summary>
    /// Shows the current score formatted by FormatScore; the scoring methods call it after each
    /// AddScore.
    /// </summary>
    public void UpdateScore()
    {
        scoreLabel.text = playerData.score.FormatScore();
    }

    /// <summary>
    /// Hides every overlay used for video recording; the thrust button is handled separately.
    /// </summary>
    void HideInterface()
    {
        scoreImage.gameObject.SetActive(false);
        instructionLabel.transform.parent.gameObject.SetActive(false);
        tutorial.Play("Hide");
        bestScoreLabel.gameObject.SetActive(false);
        levelView.SetActive(false);
        stageView.Hide();
    }

    /// <summary>
    /// Builds a whole level: resets per-level counters, picks the road (a hand-written tile list
    /// for early levels or a generated road), creates the player and computer cars and resets the
    /// camera. Called from FixedUpdate once a countdown expires, with startsFalling true when
    /// coming from nextLevel.
    /// </summary>
    public void StartGameLevel(bool startsFalling)
    {
        // Stops the fog fade and fail coroutines by name; this only reaches coroutines started by
        // string name, as AnimateFogColor is.
        StopCoroutine("AnimateFogColor");
        StopCoroutine("ShowFailed");

        int buildStartTime = System.Environment.TickCount;

        // Each level gets a full set of lives and a new report.
        lives = maxLives;
        raceReport = new LevelRaceReport(playerData.level);


        // Examples: level 20 gives boss true and new world false, level 21 gives new world true,
        // and level 1 gives neither.
        isBossLevel = (((playerData.level % 10 == 0) && playerData.level > 0));
        isNewWorld = (((playerData.level % 10 == 1) && playerData.level > 1));
        introState = IntroState.done;
         stageView.Show(false);

        // Starts the ambient sound for this level's world; FadeInAmbient stops any running
        // fade-out first.
        StartCoroutine("FadeInAmbient");

       

        // Reset so only steering in this level can trigger the nosteer tip.
        didSteer = false;

        // Enters falling before building so the transition's tutorial hide happens first.
        if (startsFalling)
        {
            ChangeState(GameState.falling);
        }


        // Difficulty grows with the natural log of the level. Example: level 1 gives 0.05, level
        // 10 gives 0.05 + 0.18 × 2.303 ≈ 0.46, and level 200 gives about 1.004, which is clamped
        // to 1 below before reaching the cars.
        float avgEnemyDistanceFactor = (0.05f + 0.18f * Mathf.Log(playerData.level));

        // Video recording forces the forest universe and hides the banner and overlays; normal
        // play sets colours from the level.
        if (recordVideo)
        {
            if (playerData.level == 25)
            {
                ColorManager.instance.SelectUniverse(UniverseType.forest);
            }
            else
            {
                ColorManager.instance.SelectUniverse(UniverseType.forest);
            }
            AdsManager.instance.HideBanner();

            SettingsButton.instance.Show(false);

            stageView.Hide();
            levelView.SetActive(false);
            tutorial.Play("Hide");



        }
        else
        {
            ColorManager.instance.SetupLevel(playerData.level);
        }






        // Per-level counters that the scoring and failure paths read.
        crashedCars = 0;
        failedType = 0;
        bossHits = 0;


        // Only used by GenerateRoad, the boss adjustments, the log and the autoplay report;
        // hand-built levels keep it for reporting only.
        int requestedRoadLength = 10;


        // The seed defaults to the level, and the overrides below replace it for a few specific
        // levels.
        currentSeed = playerData.level;


        List<int> enemyStartPositions;

        //easter egg
        if (playerData.level == 10)
        {
            currentSeed = 5000010;
        }
        if (playerData.level == 11)
        {
            currentSeed = 10;
        }

        if (playerData.level == 17)
        {
            currentSeed = 16000003;
        }

        if (playerData.level == 24)
        {
            currentSeed = 24000000;
        }

        if (playerData.level == 25)
        {
            currentSeed = 25000000;
        }

        if (playerData.level == 30)
        {
            currentSeed = 3000000;
        }
        if (playerData.level == 42)
        {
            currentSeed = 2000042;
        }
        if (playerData.level == 335)
        {
            currentSeed = 335000000;
        }
        if (playerData.level == 862)
        {
            currentSeed = 862000000;
        }

        if (playerData.level == 936)
        {
            currentSeed = 936000000;
        }

        if (playerData.level == 959)
        {
            currentSeed = 959000000;
        }








        // Marks hand-built levels so GenerateRoad is skipped; levels 10, 15 and every level from
        // 20 up fall to the default generated branch.
        bool flat = false;
        switch (playerData.level)
        {
            // Hand-built levels pass an explicit tile name list plus the start positions of the
            // computer cars to BuildCustomRoadWithTiles, which lays the road from startTile.
            case 1:
                {
                    enemyStartPositions = new List<int>();
                    enemyStartPositions.Add(11);
                    enemyStartPositions.Add(13);


                    road.BuildCustomRoadWithTiles(startTile.transform, new string[] { "s1", "s1", "s1", "s1", "l4", "s1", "s1", "r4", "s1", "s1", "l4", "s1", "s1", "r1", "r1", "r1", "s1", "s1", "s1", "l1", "l1", "l1", "l1", "s1", "s1", "r4", "r4", "r4", "r4", "s1", "l4", "l4", "s1", "s1", ":goalFinish" }
                                                                                    , 1, 0, enemyStartPositions);
                    flat = true;
                    break;

                }

            case 2:
                {
                    enemyStartPositions = new List<int> { 9, 11 };


                    road.BuildCustomRoadWithTiles(startTile.transform, new string[] {
                        "s1", "s1", "s1", "s1", "r1", "s1", "s1", "s1", "l3", "l3", "s1", "s1", "s1", "l1", "l1"
          , ":bigOmega", "l1", "l1", "s1", "s1", "r4", "r4", "s1", "r3", "r3", "s1", "l3", "l3", "s1", "s1",
            "l1", ":goalFinish"
                }, 1, 0, enemyStartPositions);
                    flat = true;
                    break;

                }

            case 3:
                {
                    enemyStartPositions = new List<int> { 7, 9, 11 };


                    road.BuildCustomRoadWithTiles(startTile.transform, new string[] {
                        "s1", "s1", "s1", "s1", "r3", "s1", "s1", "s1", "s1", ":smallJump", "s1", "s1", ":bigOmega",
            "l3", "l3", "s1", "s1", "s1", "r3", "r3", "s1", "s1", "s1", "s1", "r3", "r3", "s1", "bridgeUp", "s1",
            "s1", "s1", "l1", "l1", "s1", "s1", "r3", "r3", "s1", "r1", "r1", "bridgeDown", "s1", "s1", "s1", "l3",
            "s1", "s1", "s1", "s1", "s1", ":goalFinish"
                }, 1, 0, enemyStartPositions);
                    flat = true;
                    break;

                }


            case 4:
                {
                    enemyStartPositions = new List<int> { 3, 7, 11, 15 };


                    road.BuildCustomRoadWithTiles(startTile.transform, new string[] {
"s1", "s1", "l3", "l3", "bridgeUp", "s1", "bridgeDown", "s1", "l4", "l4", "s1", "l1", "l1",
"s1", "s1", "s1", "l1", "l1", "s1", "s1", "s1", "s1", ":bigOmega", "s1", "s1", "s1", "s1", "s1", "s1", "s1", "s1", "l3", "l3", "s1", ":fever", "s1", "r4", "r4", "r4", "r4",
            ":smallJump", "s1", "s1", "s1", "s1", "r1", "s1", "s1", "l1", "s1", "s1", "s1", "r1", "s1", "r1", ":goalFinish"
                }, 1, 0, enemyStartPositions);
                    flat = true;
                    break;

                }


            case 5:
                {
                    enemyStartPositions = new List<int> { 5, 9, 13, 17 };


                    road.BuildCustomRoadWithTiles(startTile.transform, new string[] { "s1", "s1", ":left270", "s1", "s1", "s1", ":left270",
                        "s1", "s1", "s1", "s1", "s1","r4", "r4", "s1", "s1", "s1", "r1", "s1", "s1", ":smallJump", "s1", "s1", "s1", "l1",
                        "s1", "s1", "r1", "s1", "s1", "r1", "r1", "s1", "s1", "l1", "s1", ":goalFinish" }


                    , 1, 0, enemyStartPositions);
                    // Level 5 also sets a requested length, which only shows in the log and
                    // report, since this road is built from its tile list.
                    requestedRoadLength = 50;
                    flat = true;
                    break;

                }




            case 6:
                {
                    enemyStartPositions = new List<int> { 5, 9, 13, 17 };


                    road.BuildCustomRoadWithTiles(startTile.transform, new string[] {
                        "s1", "s1", "l1", "l1", "l1", "s1", "s1", "r1", "r1", "r1", "r1", "s1", "s1", "l3", "l3", "l3",
            "l3", "s1", "s1", "s1", "s1", "r3", "r3", "s1", "s1", "r1", "s1", "l1", ":bigOmega", "l1", "s1", "s1", "l1",
            "s1", "s1", "r1", "s1", "s1", "s1", "s1", "s1", "s1", "l1", "s1", "s1", "s1", "r4", "r4", "l4", "l4", "s1",
            "l1", ":goalFinish"
            }, 1, 0, enemyStartPositions);
                    flat = true;
                    break;

                }




            case 7:
                {
                    enemyStartPositions = new List<int> { 3, 5, 7, 9 };


                    road.BuildCustomRoadWithTiles(startTile.transform, new string[] {
                        "s1", "s1", "s1", "s1", "s1", "s1", "l1", "s1", ":right270", "s1", ":right270", "s1", "s1", "r3", "r3", "s1",
                        "r1", "s1", "s1", "r1", "r1", "bridgeUp", "s1", "l1", "l1", "bridgeDown", "s1", ":right270", "s1", "r3", "r3", "r3","s1",
                        "s1", "r1", "s1", "s1", "s1", "s1", "l1", ":bigOmega", "l4", "l4", "l1", "s1", "r1", "r1", "r1", "r1", "s1", "s1", "l3", "l1",
                        "l1", "l1", "s1", "s1", "r3", "r3", "s1", "l3", "l3", ":goalFinish"
                    }, 1, 0, enemyStartPositions);
                    flat = true;
                    break;

                }


            case 8:
                {
                    enemyStartPositions = new List<int> { 8, 11, 14, 17 };


                    road.BuildCustomRoadWithTiles(startTile.transform, new string[] {
                        "s1", "s1", "s1", "s1", "r3", "s1", ":right270", "s1", "s1", "r4", "r4", "l4", "l4", "r1", "s1", "l3",
            "l3", "s1", "s1", "r3", "r3", "l3", "l3", "s1", "s1", ":smallJump", ":bigOmega", "s1", "s1", "s1", "s1", "s1",
            "bridgeUp", "r1", "r1", "s1", "s1", "bridgeDown", "s1", "s1", "r1", "s1", "s1", "r1", "r1", "s1", "s1", "s1", "l4",
            "l4", "s1", "s1", "r1", "s1", "r4", "r4", ":goalFinish"
                    }, 1, 0, enemyStartPositions);
                    flat = true;
                    break;

                }


            case 9:
                {
                    enemyStartPositions = new List<int> { 12, 15, 18, 21 };


                    road.BuildCustomRoadWithTiles(startTile.transform, new string[] {
                        "s1", "s1", "l3", "l3", "s1", "s1", "r1", "s1", "s1", "r1", "s1", "s1", "l1", "l1", "l1",
            "s1", "s1", "r1", "r1", "r1", "s1", "s1", "s1", "bridgeUp", ":right270", "bridgeDown", "s1", ":smallJump", "r1", "s1", "s1",
            "s1", "s1", "l1", "s1", "s1", "s1", "s1", "r1", "s1", "r1", "s1", "s1", "s1", "r1", "r1", "s1", "s1", "l1", "s1", "s1",
            "s1", "s1", "r1", "s1", "s1", "s1", "l4", "l4", "s1", "s1", "s1", "s1", ":goalFinish"
                    }, 1, 0, enemyStartPositions);
                    flat = true;
                    break;

                }





            case 11:
                {
                    enemyStartPositions = new List<int> { 12, 15, 18, 21, 24, 27 };
                    road.BuildCustomRoadWithTiles(startTile.transform, new string[] {
                        "s1", "s1", "s1", "l3", "l3", "s1", "r3", "r3", "s1", "s1", "s1", ":right270", "s1", "s1", "s1", "s1", "bridgeUp",
                        "bridgeDown", "s1", "r4", "r4", "r4", "r4", "s1", "s1", "s1", "s1", "l4", "l4", "s1", ":bigOmega", "s1", "s1", "l3", "l3",
                        "s1", "s1", "l4", "l4", "s1", "s1", "r1", "r1", "r1", "r1", "s1", "l4", "l4", "s1", "s1", "l1", "l1", "l1", "s1", "s1", "s1", "r1",
                        "s1", ":smallJump", ":left180", "s1", "s1", "s1", "r1", "bridgeUp", "s1", "r1", "r1", "bridgeDown", "s1", "s1", "s1", "r1", "s1",
                        "s1", "s1", "s1", ":goalFinish"
                    }, 1, 0, enemyStartPositions);
                    flat = true;
                    break;
                }


            case 12:
                {
                    enemyStartPositions = new List<int> { 12, 15, 18, 21, 24 };
                    road.BuildCustomRoadWithTiles(startTile.transform, new string[] {
                        "s1", "s1", "s1", ":right270", "s1", "s1", "r1", "r1", "s1", "s1", "s1", "s1", "l3", "l3", "s1", "r4", "r4", "r4",
                        "s1", "s1", "r1", "s1", "l4", "l4", "s1", ":smallJump", "l3", "l3", "s1", "s1", "s1", "r1", "r1", "r1", "r1", "s1",
                        "s1", "s1", "bridgeUp", "bridgeDown", "s1", "s1", "s1", "s1", "r4", "r4", "r4", "s1", "s1", "r4", "r4", "r4", "r4",
                        "r4", "s1", "bridgeUp", "s1", "s1", "bridgeDown", "s1", "s1", "s1", "l4", "l4", "s1", ":left180", "s1", "bridgeUp", "s1",
                        "bridgeDown", "s1", "r1", "r1", "r1", "r1", "s1", "bridgeUp", "s1", "s1", "bridgeDown", ":goalFinish"
                    }, 1, 0, enemyStartPositions);
                    flat = true;
                    break;

                }


            case 13:
                {
                    enemyStartPositions = new List<int> { 12, 15, 18, 21, 24 };
                    road.BuildCustomRoadWithTiles(startTile.transform, new string[] {
                        "s1", "l4", "l4", "s1", "s1", "s1", "s1", "r3", "r3", "r1", "bridgeUp", "bridgeDown", "s1", "r1", "r1", "r1", "r1",
                        "s1", "l1", "bridgeUp", "s1", "bridgeDown", "s1", "s1", "s1", "s1", "r1", "bridgeUp", "bridgeDown", "s1", "s1", "s1", "r3", "r3", "r3",
                        "bridgeUp", "bridgeDown", "s1", "s1", "s1", "l3", "l3", "s1", "s1", "s1", ":right270", "s1", "s1", "s1", "s1", "s1", "l3", "l3", "s1",
                        "r3", "r3", "bridgeUp", "bridgeDown", "bridgeUp", "bridgeDown", "s1", "s1", "r1", "r1", "r1", "r1", "s1", "l1", "l1", "l1", "bridgeUp",
                        "bridgeDown", "s1", "s1", "s1", "r3", "r3", "s1", "s1", "s1", ":right180", "bridgeUp", "bridgeUp", "bridgeDown", "bridgeDown", "s1", "s1", "s1",
                        "s1", "s1", "s1", "s1", "l1", "l1", "l1", ":goalFinish"
                    }, 1, 0, enemyStartPositions);
                    flat = true;
                    break;

                }




            case 14:
                {
                    enemyStartPositions = new List<int> { 12, 15, 18, 21, 24 };
                    road.BuildCustomRoadWithTiles(startTile.transform, new string[] {
                        "s0", "s0", "s0", "s0", "st1", "s1", "s1", "s1", "s1", "s1", "s1", "l4", "l4", "s1", ":leftSpiral", "s1", "bridgeDown", "s1", "l3", "l3",
                        "r4", "r4", "s1", "s1", ":right270", "s1", "s1", "s1", "s1", ":smallJump", "s1", "s1", "s1", "s1", "l4", "l4", "l4", "s1", "s1", "s1", "s1",
                        "r1", "s1", ":smallJump", "s1", ":right270", "s1", ":left270", "s1", "r1", "s1", "s1", "r1", "s1", "s1", "s1", "r4", "r4", "s1", "l1", "s1",
                        "s1", "s1", "r1", "s1", "s1", "s1", ":goalFinish"
                    }, 1, 0, enemyStartPositions);
                    flat = true;
                    break;

                }


            case 16:
                {
                    enemyStartPositions = new List<int> { 12, 15, 18, 21, 24 };
                    road.BuildCustomRoadWithTiles(startTile.transform, new string[] {
                        "s1", "l1", "l1", "l1", "l1", "s1", "r3", "r3", "r1", "r1", "bridgeUp", "bridgeDown", "s1", "s1", "l3", "l3", "bridgeUp", "bridgeDown",
                        ":right180", "bridgeUp", "bridgeDown", "s1", "s1", "s1", "s1", "l4", "l4", "l4", "l4", "s1", "s1", "r4", "r4", ":left180", "bridgeUp", "bridgeDown",
                        "r4", "r4", "r4", "r4", "s1", "s1", "s1", "s1", "l4", "l4", "s1", "s1", ":right180", "bridgeUp", "bridgeDown", "s1", "l1", "l1", "l1", "bridgeUp", "bridgeDown",
                        "s1", "s1", "s1", "r1", "r1", "r1", "r1", "bridgeUp", "bridgeDown", "s1", "s1", "s1", "l1", "l1", "l1", "l1", "s1", "r1", "s1", "s1", "s1", "s1", "s1", "s1",
                        "s1", "s1", "s1", "s1", ":goalFinish"
                    }, 1, 0, enemyStartPositions);
                    flat = true;
                    break;

                }

            case 17:
                {
                    enemyStartPositions = new List<int> { 12, 15, 18, 21, 24 };
                    road.BuildCustomRoadWithTiles(startTile.transform, new string[] {
                        "s1", "s1", "r1", "r1", "r1", "r1", "bridgeUp", "bridgeDown", "s1", "s1", "r1", "bridgeUp", "bridgeDown", "s1", "r1", "bridgeUp",
                        "bridgeDown", "s1", "s1", "l4", "l4", "l4", "l4", "s1", "s1", "r1", "bridgeUp", "bridgeDown", "s1", "s1", "s1", "r1", "r1", "r1",
                        "bridgeUp", "bridgeDown", "s1", "s1", "r4", "r4", "s1", "l1", "l1", "l1", "bridgeUp", "bridgeDown", "s1", "s1", "r4", "r4", "r4", "s1", "s1",
                        ":right270", "s1", ":smallJump", "l1", "l1", "l4", "l4", "s1", "s1", "r1", "r1", "r1", "r1", "bridgeUp", "bridgeDown", "s1", "s1", ":left180",
                        "bridgeUp", "bridgeDown", "s1", "s1", "s1", "s1", "l4", "bridgeUp", "s1", "s1", "bridgeDown", "s1", "s1", "l1",
                        ":goalFinish"
                    }, 1, 0, enemyStartPositions);
                    flat = true;
                    break;
                }


            case 18:
                {
                    enemyStartPositions = new List<int> { 12, 15, 18, 21, 24 };
                    road.BuildCustomRoadWithTiles(startTile.transform, new string[] {
                        "s1", "s1", "l4", "l4", "s1", ":left180", "s1", "bridgeUp", "s1", "bridgeDown", "s1", "s1", "l4", "l4", "s1", "s1",
                        "r4", "r4", "r4", "r4", "r4", "s1", "l4", "l4", "l4", "s1", "s1", "l3", "l3", ":left270", "s1", "s1", "r3", "r3",
                        "s1", "s1", ":smallJump", "l3", "l3", "l3", "l3", "s1", "bridgeUp", "s1", ":smallJump", "s1", "bridgeDown", "s1", "s1", ":left180", "s1", "s1",
                        "r1", "r1", "r1", "r1", "s1", "s1", "s1", "s1", "l4", "l4", "s1", "s1", "l4", "s1", "bridgeUp", "s1", "s1", "s1", "l1", "bridgeDown",
                        "bridgeUp", "s1", "s1", "s1", "s1", "bridgeDown", "s1", "l3", "l3", "s1", "s1", "s1", "s1", "r1", "r1", "r1", "r1", "s1", "s1", "s1",
                        "s1", "s1", "s1", "r1", "s1", "s1", "r1", ":goalFinish"
                    }, 1, 0, enemyStartPositions);
                    flat = true;
                    break;

                }



            case 19:
                {
                    enemyStartPositions = new List<int> { 3, 6, 9, 12, 15 };
                    road.BuildCustomRoadWithTiles(startTile.transform, new string[] {
                        "s1", "s1", "bridgeUp", "bridgeDown", "s1", ":left270", "bridgeUp", "bridgeDown", "s1", "s1", "s1", "l4", "l4", "s1", "s1", "s1",
                        "s1", "l3", "l3", "s1", "s1", "s1", "s1", "s1", "s1", "s1", "l3", "r3", "r3", "r3", "r3", "r3", "r3", "l3", "s1", "s1", "s1",
                        "l1", "l1", "l1", "s1", "s1", ":smallJump", "s1", ":left270", "s1", "s1", "l1", "s1", "s1", "l4", "l4", "s1", "s1", "r1", "r1", "r1",
                        "s1", "r4", "r4", "s1", "s1", "l1", "l1", "l1", "l1", "s1", "s1", "s1", "l1", "s1", "s1", "s1", "s1", "s1", ":left270","s1","s1","l1","l1","s1","s1","s1",
                         "l2a", "l2b","l2b", "l2b", "l2b", "l2c", "s1", "bridgeDown", "s1", ":goalFinish"


                    }, 1, 0, enemyStartPositions);
                    flat = true;
                    break;

                }



            // Generated levels: 3 + floor(ln level) opponents. Example: level 10 gives ln 10 ≈
            // 2.30, so 5 opponents.
            default:
                {
                    enemyNum = 3 + (int)Mathf.Log(playerData.level);
                    enemyStartPositions = new List<int> { };
                    // New-world levels from 21 on, without massStart, get one extra opponent
                    // packed one apart with a gap after the fifth. Example: level 21 gives 3 + 3 +
                    // 1 = 7 opponents at 3, 4, 5, 6, 7, 14, 15.
                    if (playerData.level % 10 == 1 && playerData.level >= 20 && !massStart)
                    {
                        int gap = 1;
                        int start = 3;

                        enemyNum++;
                        for (int i = 0; i < enemyNum; i++)
                        {
                            enemyStartPositions.Add(start + i * gap);
                            // After placing the fifth car (i == 4) the base moves 6 further,
                            // leaving a gap before the rest.
                            if (i == 4) start += 6;
                        }
                    }
                    else
                    {
                        // Other levels space opponents 3 apart from 3, or 1 apart from 1 with
                        // massStart. Example: 5 opponents give 3, 6, 9, 12, 15, or 1 to 5.
                        int gap;
                        int start;
                        if (massStart)
                        {
                            gap = 1;
                            start = 1;
                        }
                        else
                        {
                            gap = 3;
                            start = 3;
                        }
                        for (int i = 0; i < enemyNum; i++)
                        {
                            enemyStartPositions.Add(start + i * gap);
                        }
                    }




                    // Example: level 10 requests 40 + floor(20 × 2.303) = 86 tiles.
                    requestedRoadLength = 40 + (int)(20 * Mathf.Log(playerData.level));



                    break;
                }
        }

        // Video recording on a non-falling start replaces everything with a fixed road, seed 0 and
        // five start positions, built with startTile rotated to -45 degrees around Y and then set
        // to 45.
        if(recordVideo && !startsFalling)
        {
            currentSeed = 0;
            enemyStartPositions.Clear();
            enemyStartPositions = new List<int> { 12, 15, 18, 21, 24 };
            levelView.SetActive(false);
            stageView.Hide();
            scoreImage.gameObject.SetActive(false);

            startTile.transform.eulerAngles = Vector3.up * -45;
            road.BuildCustomRoadWithTiles(startTile.transform, new string[] {
            "s1", "s1", "r1", "r1", "r1", "r1", "bridgeUp", "bridgeDown", "s1", "s1", "r1", "bridgeUp", "bridgeDown", "s1", "r1", "bridgeUp",
            "bridgeDown", "s1", "s1", "l4", "l4", "l4", "l4", "s1", "s1", "r1", "bridgeUp", "bridgeDown", "s1", "s1", "s1", "r1", "r1", "r1",
            "bridgeUp", "bridgeDown", "s1", "s1", "r4", "r4", "s1", "l1", "l1", "l1", "bridgeUp", "bridgeDown", "s1", "s1", "r4", "r4", "r4", "s1", "s1",
            ":right270", "s1","jump", "s1", "s1", "l1", "l1", "l4", "l4", "s1", "s1", "r1", "r1", "r1", "r1", "bridgeUp", "bridgeDown", "s1", "s1", ":left180",
            "bridgeUp", "bridgeDown", "s1", "s1", "s1", "s1", "l4", "bridgeUp", "s1", "s1", "bridgeDown", "s1", "s1", "l1",
            ":goalFinish"
            }, 3, 0, enemyStartPositions);
            startTile.transform.eulerAngles = Vector3.up * 45;
        }
        else
        {

            // Boss levels from 20 to 90 shorten the road by 20; example: level 20 requests 40 +
            // floor(20 × 3.0) = 99, reduced to 79.
            if (isBossLevel)
            {
                if ((playerData.level > 10 && playerData.level < 100))
                {
                    requestedRoadLength -= 20;
                }
            }

            // Level 10 instead gets 10 more: 86 + 10 = 96.
            if (isBossLevel && playerData.level == 10)
            {
                requestedRoadLength += 10;
            }




            // Hand-built roads are already built; with massStart only their start positions are
            // repacked to 1, 2, 3 and so on, keeping the same count.
            if (flat)
            {
                if (massStart)
                {
                    int gap = 1;
                    int start = 1;

                    enemyNum = enemyStartPositions.Count;
                    enemyStartPositions = new List<int> { };
                    for (int i = 0; i < enemyNum; i++)
                    {
                        enemyStartPositions.Add(start + i * gap);

                    }

                }
            }
            else
            {

                // Generated roads use the unclamped difficulty factor, since the clamp to 1
                // happens after this call.
                road.GenerateRoad(startTile.transform, playerData.level, requestedRoadLength, currentSeed, avgEnemyDistanceFactor, enemyStartPositions);
            }

        }



        // The anchor tile is hidden once a road exists.
        startTile.gameObject.SetActive(false);
        // The player car and the opponents receive a factor of at most 1.
        if(avgEnemyDistanceFactor>1)
        {
            avgEnemyDistanceFactor = 1;
        }

        // The player is set up before the opponents; the autoplay report below reads data from the
        // built road and the created cars.
        playerCar.SetupPlayerCar(playerData.level, startsFalling, avgEnemyDistanceFactor);

        // Boss levels race a single opponent, the boss, at start position 10, whatever positions
        // were prepared above.
        if (isBossLevel)
        {
            enemyStartPositions = new List<int> { 10 };
        }

        // enemyNum now matches the positions actually used for the cars.
        enemyNum = enemyStartPositions.Count;

       // Creates the opponents, their labels and progress icons, then ranks everyone.
       AddComputerCars(avgEnemyDistanceFactor, enemyStartPositions, isBossLevel);

        // Nobody has finished yet, so the player is on course for first place.
        placeInGoal = 1;

        CameraScript.instance.Reset(startsFalling);

        UnityEngine.Debug.Log("Road Length: " + road.goalIndex + " requested: " + requestedRoadLength + "\n");
        // Only the first try of a level fills the autoplay report; the head start is read from the
        // last created computer car, so at least one must exist.
        if (autoPlay && autoPlayTries == 0)
        {
            this.currentReport.level = playerData.level;
            this.currentReport.roadLength = road.goalIndex;
            this.currentReport.requestedRoadLength = requestedRoadLength;
            this.currentReport.enemies = enemyNum;
            this.currentReport.enemyHeadStart = computerCars[computerCars.Count - 1].roadIndex;
            this.currentReport.difficulty = avgEnemyDistanceFactor;
            road.PostProcessForReport(currentReport);
        }

        // Counts builds of this level; DidEnterHole resets it to 0 when the level is won.
        autoPlayTries++;

        Debug.Log("Build time:" + (System.Environment.TickCount - buildStartTime) + "ms");

        // Strong players get an occasional extra-hard level: successRatio of at least 0.8 and a
        // 15% roll.
        if (playerData.successRatio >= 0.8f && Random.value < 0.15f)
        {
            extraHardLevel = true;
            Debug.Log("Extra hard level");
        }
        else
        {
            extraHardLevel = false;
        }

    }


    /// <summary>
    /// Tears down the level in order: effects, opponents with their rank labels, the player car,
    /// the road, running coroutines, confetti and progress icons. RestartGame, CancelRespawnTapped,
    /// FadedToBlack and a tap at game over call it before a new level is prepared.
    /// </summary>
    void EndGame()
    {
        RemoveParticles();
        RemoveComputerCars();

        playerCar.RemovePlayerCar();

        road.DestroyRoad();



        StopCoroutine("AnimateFogColor");
        StopCoroutine("ShowFailed");


        // Confetti belongs to the road object but is cleaned up separately here.
        road.confetti.CleanUp();

        for (int i = 0; i < progressDucks.Count; i++)
        {
            Destroy(progressDucks[i].gameObject);
        }

        progressDucks.Clear();
    }


    /// <summary>
    /// Destroys every tracked effect object and empties the list so the next level starts with
    /// none.
    /// </summary>
    void RemoveParticles()
    {
        for (int i = 0; i < particles.Count; i++)
        {
            Destroy(particles[i]);
        }
        particles.Clear();
    }

    /// <summary>
    /// Creates one computer car per start position, or only the first when autoplay is on, and
    /// gives each a name label, colours and a progress icon. The last position holds the leading
    /// car and on boss levels the boss.
    /// </summary>
    void AddComputerCars(float difficulty, List<int> enemyStartPositions, bool bossLevel)
    {
        // A new list is made each time; RemoveComputerCars is expected to have destroyed the old
        // cars already.
        computerCars = new List<PlayerCar>();
        for (int i = 0; i < avatars.Count; i++)
        {
            Destroy(avatars[i].gameObject);

        }
        avatars.Clear();

        for (int i = 0; i < rankLabels.Count; i++)
        {
            Destroy(rankLabels[i].gameObject);

        }
        rankLabels.Clear();

        // The loop count; autoplay keeps only one opponent.
        int maxIndex = enemyStartPositions.Count;



        if (autoPlay)
        {
            maxIndex = 1;
        }

        for (int i = 0; i < maxIndex; i++)
        {
            // The last start position is the furthest ahead, so that car starts as leader and, on
            // boss levels, becomes the boss.
            bool first = (i == enemyStartPositions.Count - 1);
            // Reset on each pass so bossDuck ends up set only by the pass that creates the boss.
            bossDuck = null;
            GameObject g;
            if (bossLevel && first)
            {
                int bossIndex = GetBossIndex(playerData.level);
                g = Instantiate(PrefabManager.instance.getPrefab("Ducks/"+bossList[bossIndex]));
                bossDuck = g.GetComponent<PlayerCar>();
            }
            else
            {
                g = Instantiate(PrefabManager.instance.getPrefab("Ducks/Enemy1"));
                
            }

            var comp = g.GetComponent<PlayerCar>();
            comp.gameObject.name = "computer car " + i;
            comp.isFirst = first;

            // Start position of this car, passed to SetupComputerCar together with the level,
            // difficulty, boss flag and side.
            int pos = enemyStartPositions[i];
           
            // Even indices get -1 and odd indices 1 as the last argument, alternating sides.
            comp.SetupComputerCar(playerData.level, pos, difficulty, bossLevel && first, (i % 2 == 0) ? -1 : 1);

            // Place counts down from the back: with 5 cars, index 0 gets place 4 and index 4 gets
            // place 0.
            comp.place = enemyStartPositions.Count - i - 1;
            // Taken before the icon is added, so it is the index the new icon will have in
            // progressDucks.
            comp.duckIndex = progressDucks.Count;

            computerCars.Add(comp);
            if (showAvatarNames)
            {
                AvatarLabelScript label = Instantiate(avatarLabelPrefab);
                label.transform.SetParent(rewardContainer);
                label.Init(comp.transform, i);
                avatars.Add(label);
            }
            // The main colour also tints the progress icon, even when car colours are off.
            Color main = avatarColors1[i % avatarColors1.Length];
            // The boss keeps its own materials; other cars get two colours on material slots 0 and
            // 1 when avatar colours are on.
            if (showAvatarColors && !(bossLevel && first))
            {
                comp.rend.materials[0].SetColor("_Color", main);
                comp.rend.materials[1].SetColor("_Color", avatarColors2[i % avatarColors2.Length]);
            }

            // Each icon is moved to the front of duckLayout, so later cars, which start further
            // ahead, appear first.
            ProgressDuck progress = Instantiate(progressPrefab);
            progress.transform.SetParent(duckLayout);
            progress.transform.localScale = Vector3.one;
            progress.Init(comp, main);
            progress.transform.SetSiblingIndex(0);
            progressDucks.Add(progress);
        }


        // Sets the initial ranks and isFirst flags.
        UpdateRanks();
    }

    /// <summary>
    /// Destroys each computer car and its rank label when one is present, then empties the list.
    /// </summary>
    void RemoveComputerCars()
    {
        for (int i = 0; i < computerCars.Count; i++)
        {
                if (computerCars[i].rankLabel != null)
                {
                    Destroy(computerCars[i].rankLabel.gameObject);
                }
            Destroy(computerCars[i].gameObject);

        }

        computerCars.Clear();
    }

    public void GameWillStart()
    {
    }

    /// <summary>
    /// Runs on every physics step: applies any finished rewarded video first, then reads the press
    /// and advances timed transitions according to introState.
    /// </summary>
    public void FixedUpdate()
    {
        // Rewarded-video results are applied here on the next physics step rather than inside the
        // ad callback.
        CheckResumeRV();

        switch (introState)
        {
            case IntroState.done:
                {
                    // A held mouse button or space bar counts as a press; the first step of a
                    // press begins a touch and later steps measure drag.
                    if (MouseManager.fixedMouseButton || Input.GetKey("space"))
                    {
                        // First step of a press: acts through TouchBegan and counts one tap in the
                        // race report.
                        if (!touching)
                        {

                            touching = true;
                            TouchBegan(touching);

                            raceReport.RegisterTap();
                        }
                        else
                        {
                            // Held press: the report accumulates drag, and an average above 7
                            // marks steering and resets the average so it must build up again.
                            raceReport.RegisterTouchDrag();
                            if (raceReport.avgDrag > 7)
                            {
                                Debug.Log("No steering!!!" + raceReport.avgDrag);
                                didSteer = true;
                                raceReport.avgDrag = 0;

                            }


                        }
                    }
                    else
                    {
                        // Without a press, untouched time is only recorded while racing.
                        if (state == GameState.running)
                        {
                            raceReport.NotTouching();
                        }
                        // On release, thrust is set to the released state, or to pressed when
                        // reversedThrust is on.
                        if (touching)
                        {
                            touching = false;
                            playerCar.ThrustDidChange(reversedThrust ? !touching : touching);
                        }
                    }


                    // After FadedToBlack the nextLevel countdown expires and the next level is
                    // built with the player falling in.
                    if (state == GameState.nextLevel)
                    {
                        delay--;
                        if (delay < 0)
                        {
                            // Parks the counter high before the state changes to touchToStart and
                            // then, inside StartGameLevel, to falling.
                            delay = 10000;
                            ChangeState(GameState.touchToStart);
                            StartGameLevel(true);
                        }
                    }


                    switch (state)
                    {

                        default:
                            break;

                        // When the countdown expires the state goes to touchToStart before the
                        // level is built, so StartGameLevel's falling transition and the first
                        // touch both see the new state.
                        case GameState.prepareLevel:
                            {
                                delay--;
                                if (delay < 0)
                                {
                                    ChangeState(GameState.touchToStart);
                                    // A one-shot PlayerPrefs flag turns on video recording at
                                    // level 25; it is cleared so the next launch plays normally.
                                    if (PlayerPrefs.GetInt("videoRecording") == 1)
                                    {
                                        recordVideo = true;

                                        playerData.level = 25;


                                        CameraScript.instance.PrepareVideoRecording();
                                        PlayerPrefs.SetInt("videoRecording", 0);
                                    }

                                    // recordVideo and the level are set before this call, so the
                                    // build uses them.
                                    StartGameLevel(false);
                                }
                                break;
                            }
                    }


                    // Autoplay sets up the player car as an automatic driver and simulates a touch
                    // on every step in touchToStart (starting the race) and gameOver (restarting
                    // the level).
                    if (autoPlay)
                    {
                        switch (state)
                        {
                            case GameState.touchToStart:
                                {

                                    playerCar.autoPlay = true;
                                    playerCar.SetupComputerCar(playerData.level, 0, 0.5f, false, 0);
                                    playerCar.isComputerCar = false;
                                    TouchBegan(true);
                                    break;
                                }
                            case GameState.gameOver:
                                {
                                    playerCar.autoPlay = true;
                                    playerCar.SetupComputerCar(playerData.level, 0, 0.5f, false, 0);
                                    playerCar.isComputerCar = false;
                                    TouchBegan(true);
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                    break;
                }

            // A press during an intro stops both intro coroutines, restores the cameras and goes
            // to touchToStart, doing the same work the coroutines do when they end.
            case IntroState.show:
                {
                    if (MouseManager.fixedMouseButton || Input.GetKeyDown("space"))
                    {
                        StopCoroutine("ShowBoss");
                        StopCoroutine("ShowWorld");
                        BossCamera.instance.Off();
                        CameraScript.instance.Reset(false);
                        introObject.SetActive(false);
                        introState = IntroState.done;
                        instructionLabel.transform.parent.gameObject.SetActive(false);
                        tutorial.Play("NoHand");
                        ShowInterstitial();
                        ChangeState(GameState.touchToStart);
                        // Marks the press as held, so the same press is not taken as a new touch
                        // that would start the race on the next step.
                        touching = true;
                    }
                    break;
                }

        }
    }


    /// <summary>
    /// Five-second revive countdown: the label shows the seconds left rounded up and the ring
    /// drains. Example: at 1.2 s the label shows ceil(3.8) = 4 and the fill is 0.76. When it runs
    /// out it only hides the offer; the state stays waitRespawn until a tap.
    /// </summary>
    IEnumerator RespawnCount()
    {
        reviveObject.SetActive(true);
        float elapsedTime = 0f;
        var duration = 5f;
        while (elapsedTime < duration)
        {
            // Clamped so the last pass shows exactly 0 and an empty ring.
            elapsedTime = Mathf.Min(duration, elapsedTime + Time.deltaTime);
            float t = (elapsedTime) / duration;

            respawnLabel.text = Mathf.CeilToInt(duration - elapsedTime).ToString();
            respawnImage.fillAmount = 1f - t;
            yield return new WaitForEndOfFrame();
        }
        reviveObject.SetActive(false);

    }

    /// <summary>
    /// Accepts a revive. Outside the editor it shows a rewarded video whose callback only sets
    /// flags for CheckResumeRV; in the editor it revives at once with the same steps CheckResumeRV
    /// uses.
    /// </summary>
    public void RespawnTapped()
    {
        StopCoroutine("RespawnCount");
        reviveObject.SetActive(false);
        instructionLabel.transform.parent.gameObject.SetActive(false);


        // The ad callback may run at any point, so it only records the result and leaves the state
        // work to FixedUpdate.
        if (!Application.isEditor)
        {

            AdsManager.instance.ShowRewardedVideo((bool completed) =>
            {
                if (completed)
                {
                    Debug.Log("rewarded video completed ok!");
                    reward = true;
                }
                else
                {
                    Debug.Log("rewarded video closed!");
                    reward = false;
                }
                resumeAfterReward = true;
            });

            return;
        }

        // Revive: back to touchToStart, one life spent, score reset, car and road respawned, and
        // the lifetime revive count raised.
        ChangeState(GameState.touchToStart);

        lives--;
        playerData.ResetScore();

        playerCar.Respawn();

        road.Respawn();

        reviveObject.SetActive(false);
        instructionLabel.transform.parent.gameObject.SetActive(false);
        tutorial.Play("NoHand");



        respawnCount++;
    }




    /// <summary>
    /// Set by the rewarded-video callback and consumed once by CheckResumeRV; reward records
    /// whether the video was watched to the end.
    /// </summary>
    private bool resumeAfterReward;
    private bool reward;
    /// <summary>
    /// Runs at the start of FixedUpdate; with no pending result it returns at once.
    /// </summary>
    public void CheckResumeRV()
    {
        if (!resumeAfterReward) return;
        // Cleared first so one ad result is handled only once.
        resumeAfterReward = false;

        // A completed video revives the player exactly as the editor path of RespawnTapped does,
        // plus an analytics event.
        if (reward)
        {
            Debug.Log("Rewarded video completed OK");
            AnalyticsManager.instance.WatchedRewardedVideo();
            ChangeState(GameState.touchToStart);

            lives--;
            playerData.ResetScore();

            playerCar.Respawn();

            road.Respawn();

            reviveObject.SetActive(false);
            instructionLabel.transform.parent.gameObject.SetActive(false);
            tutorial.Play("NoHand");



            respawnCount++;
        }
        else
        {
            // An unfinished video shows the instruction panel and ends the run as if the revive
            // was declined.
            Debug.Log("Rewarded video was not completed");
            instructionLabel.transform.parent.gameObject.SetActive(true);
            CancelRespawnTapped();
        }
    }

    /// <summary>
    /// Declines the revive: stops the countdown, tears down the level and passes through gameOver,
    /// which logs the failure, before prepareLevel resets the score and starts a 4-step countdown
    /// to a rebuild.
    /// </summary>
    public void CancelRespawnTapped()
    {
        StopCoroutine("RespawnCount");
        reviveObject.SetActive(false);
        delay = 4;
        EndGame();
        ChangeState(GameState.gameOver);
        ChangeState(GameState.prepareLevel);

        ShowInterstitial();
    }

    /// <summary>
    /// Handles the first step of a press according to the state: starts or steers the race,
    /// declines a revive, or restarts after game over; other states ignore it.
    /// </summary>
    public void TouchBegan(bool touchingIn)
    {
        switch (state)
        {

            // The race starts on the first touch: running is entered, thrust follows the press,
            // and the report's drag and start time are reset.
            case GameState.touchToStart:
                {


                    ChangeState(GameState.running);
                    playerCar.ThrustDidChange(reversedThrust ? !touchingIn : touchingIn);

                    raceReport.touchDragDistance = 0;
                    raceReport.levelStartTime = Time.time;

                    break;
                }

            case GameState.running:
                {

                    playerCar.ThrustDidChange(reversedThrust ? !touchingIn : touchingIn);


                    break;
                }

            // A tap on the revive screen counts as declining it.
            case GameState.waitRespawn:
                {
                    CancelRespawnTapped();
                    break;
                }
            // A tap after game over clears the level, hides the score image and returns to
            // prepareLevel with a 2-step countdown.
            case GameState.gameOver:
                {
                    EndGame();
                    playerData.ResetScore();

                    scoreImage.gameObject.SetActive(false);

                    delay = 2;

                    // Autoplay retries without ads, and gives up after more than 4 builds of the
                    // same level by marking the report failed and switching autoplay off.
                    if (autoPlay)
                    {
                        if (autoPlayTries > 4)
                        {
                            this.currentReport.succeeded = false;
                            ToggleAutoPlay();
                            break;
                        }

                        ChangeState(GameState.prepareLevel);
                        break;
                    }



                    ChangeState(GameState.prepareLevel);
                    ShowInterstitial();
                    break;
                }
            // Transitional states ignore taps.
            case GameState.inGoal:
            case GameState.levelCompleted:
            case GameState.nextLevel:
            case GameState.falling:
            case GameState.forcedPopup:
                {
                    break;
                }

        }
    }

    /// <summary>
    /// Finishes the splash step: ordinary levels go straight to touchToStart, while boss and
    /// new-world levels wait in IntroState.wait and run their intro coroutine, which later allows
    /// skipping.
    /// </summary>
    public void DidSplash()
    {
        TipManager.instance.Hide();
        if (isBossLevel == false && isNewWorld == false)
        {
            ChangeState(GameState.touchToStart);
            ShowInterstitial();
            instructionLabel.transform.parent.gameObject.SetActive(false);
            tutorial.Play("NoHand");

        }
        else
        {

            // wait blocks all input until the coroutine switches to show.
            introState = IntroState.wait;

            if (isBossLevel)
            {
                StartCoroutine("ShowBoss");
            }
            else if (isNewWorld)
            {
                StartCoroutine("ShowWorld");
            }

        }



    }
    /// <summary>
    /// Clears the level and score, then returns to prepareLevel so FixedUpdate rebuilds after a
    /// 2-step countdown; ToggleAutoPlay uses it in both directions.
    /// </summary>
    public void RestartGame()
    {
        EndGame();
        playerData.ResetScore();

        delay = 2;
        ChangeState(GameState.prepareLevel);
    }




    /// <summary>
    /// Handles the player's crash only while racing: records the failure, then either offers a
    /// revive, shows a tip, or ends the game.
    /// </summary>
    public void CarDidCrash()
    {
        if (this.state == GameState.running)
        {
            // Type 1 marks a crash for LevelEnded and the analytics event.
            failedType = 1;
            playerData.LevelEnded(false, failedType);
            raceReport.LevelDone(false);
            // The lose music plays once below.
            delay = 60;
            UpdateRanks();
            FeverMeterScript.instance.Hide();

            musicSource.clip = loseClip;
            musicSource.Play();
            musicSource.loop = false;

            // A revive is possible only with lives left and no computer car already at the goal.
            bool respawnAvailable = lives > 0 && (placeInGoal == 1);



            bool tipAvailable = false;

            // Finds the furthest roadIndex among living computer cars, or 0 if none are alive.
            int minPosInGoal = 0;
            for (int i = computerCars.Count - 1; i > -1; i--)
            {
                if (computerCars[i].state == DuckState.alive)
                {
                    minPosInGoal = Mathf.Max(computerCars[i].roadIndex, minPosInGoal);
                }
            }


            // Refuses revives that cannot win. Example: goal 100, respawn at 40 leaves 60,
            // furthest opponent at 70 leaves 30, and 60 > 45 refuses. Near the end, respawn at 95
            // leaves 5, opponent at 97 leaves 3, and 5 < 10 with 5 > 3 also refuses.
            int respawnDistance = (road.goalIndex - playerCar.respawnIndex);
            int raceDistance = (road.goalIndex - minPosInGoal);

            if (respawnDistance > raceDistance * 1.5f || (respawnDistance < 10 && respawnDistance > raceDistance))
            {
                respawnAvailable = false;
            }

            // No revive offer without a loaded rewarded video.
            if (!AdsManager.instance.IsRewardedVideoReady())
            {
                respawnAvailable = false;
            }


            if (autoPlay)
            {
                respawnAvailable = false;
            }
            ThrustButton.instance.gameObject.SetActive(false);
            // Tips are tried in order: slowdown, then jump on a hole-jump tile, then fever on a
            // 180 or 270 turn tile. Any tip shown blocks the revive, and later tips are skipped
            // once one is shown.
            if (TipManager.instance.Show(TipType.slowdown))
            {
                tipAvailable = true;
                respawnAvailable = false;
                ChangeState(GameState.forcedPopup);
            }
            // A shown jump tip goes to gameOver directly rather than forcedPopup.
            if (playerCar.currentTile.sequenceType == SequenceType.holeJump && !tipAvailable)
            {
                if (TipManager.instance.Show(TipType.jump))
                {
                    tipAvailable = true;
                    respawnAvailable = false;
                    ChangeState(GameState.gameOver);
                }

            }
            // Loop tiles get the fever tip, but only if no earlier tip was shown.
            if (playerCar.currentTile.sequenceType == SequenceType.left270 ||
                playerCar.currentTile.sequenceType == SequenceType.right270 ||
                playerCar.currentTile.sequenceType == SequenceType.left180 ||
                playerCar.currentTile.sequenceType == SequenceType.right180)
            {
                if (!tipAvailable && TipManager.instance.Show(TipType.fever))
                {
                    tipAvailable = true;
                    respawnAvailable = false;
                    ChangeState(GameState.gameOver);
                }
            }
            // The revive offer puts the game in waitRespawn and starts the 5-second countdown
            // coroutine by name, so StopCoroutine can end it.
            if (respawnAvailable)
            {
                instructionLabel.transform.parent.gameObject.SetActive(true);
                ChangeState(GameState.waitRespawn);
                StartCoroutine("RespawnCount");
            }
            else
            {
                // With neither a revive nor a tip the game ends and the instruction panel is
                // shown.
                if (!tipAvailable)
                {
                    ChangeState(GameState.gameOver);
                    instructionLabel.transform.parent.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Scores a jump by distance: above 1.5 is perfect (10 points, adds to the lifetime jump
    /// count), above 1.2 great (5), anything else good (1). Example: 1.3 scores 5.
    /// </summary>
    public void AddJumpScore(float jumpDist)
    {
        int score = 0;
        string message = "";
        RewardLabelScript label = Instantiate(rewardLabelPrefab);
        // Thresholds are checked from the top, so 1.5 exactly is only great.
        if (jumpDist > 1.5f)
        {
            jumpCount++;
            message = LocalizationManager.GetLocalizedValue("Perfect Jump", "Perfect Jump");
            score = 10;
        }
        else if (jumpDist > 1.2f)
        {
            message = LocalizationManager.GetLocalizedValue("Great Jump", "Great Jump");
            score = 5;
        }
        else
        {
            message = LocalizationManager.GetLocalizedValue("Good Jump", "Good Jump");
            score = 1;


        }
        if (score > 0)
        {
            playerData.AddScore(score);
            label.Init(playerCar.transform, message + "\n+" + score, 1.25f,24);
            UpdateScore();
        }

    }


    /// <summary>
    /// Scores a hit on the boss: the nth hit gives 5 × n points (5, 10, 15), and the label appears
    /// on the player when atSelf is true, otherwise on the boss.
    /// </summary>
    public void AddScoreForBoss(PlayerCar duck, bool atSelf)
    {
        bossHits++;

        progressDucks[duck.duckIndex].Highlight();

        // On the hit that reaches maxBossHits the boss counts as a crashed opponent and ranks are
        // refreshed.
        if (bossHits == maxBossHits)
        {
            crashedCars++;
            UpdateRanks();
        }



        RewardLabelScript label = Instantiate(rewardLabelPrefab);
        string message = "";
        switch (bossHits)
        {
            case 1:
                {
                    message = LocalizationManager.GetLocalizedValue("Good", "Good!");
                    break;
                }
            case 2:
                {

                    message = LocalizationManager.GetLocalizedValue("Great", "Great!");
                    break;
                }
            case 3:
                {

                    message = LocalizationManager.GetLocalizedValue("Awesome", "Awesome!");
                    break;
                }
            default:
                {

                    message = LocalizationManager.GetLocalizedValue("Awesome", "Awesome!");
                    break;
                }
        }


        // Example: the second hit adds 10 points and shows "Great!".
        float score = 5 * bossHits;
        playerData.AddScore(score);
        label.Init(atSelf ? playerCar.transform : duck.transform, message + "\n+" + (int)score, 0.75f);
        UpdateScore();

    }

    /// <summary>
    /// Scores an opponent crash while racing; the reward rises with each crash this level and is
    /// capped at 5: 1, 2, 3, 4, 5, 5 and so on.
    /// </summary>
    public void AddScoreForComputerCrash(PlayerCar duck)
    {


        if (state == GameState.running)
        {


            progressDucks[duck.duckIndex].Highlight();




            crashedCars++;
            // Example: the third crash adds 3 points and shows "Wow"; the sixth adds 5 and shows
            // "Amazing!".
            float score = Mathf.Min(5, 1 * crashedCars);
            playerData.AddScore(score);
            RewardLabelScript label = Instantiate(rewardLabelPrefab);
            string message = "";
            switch (crashedCars)
            {
                case 1:
                    {
                        message = "Nice";
                        break;
                    }
                case 2:
                    {

                        message = "Cool";
                        break;
                    }
                case 3:
                    {

                        message = "Wow";
                        break;
                    }
                case 4:
                    {

                        message = "Awesome";

                        break;
                    }

                default:
                    {

                        message = "Amazing!";
                        break;
                    }
            }
            label.Init(duck.transform, message + "\n+" + (int)score, 0.75f);
            UpdateScore();
            UpdateRanks();
            Debug.Log("hit enemy, isFirst:" + playerCar.isFirst);
        }

    }

    /// <summary>
    /// Adds the given drift score with a label only while racing.
    /// </summary>
    public void AddScoreForDrifting(int tScore, string message)
    {
        if (state == GameState.running)
        {
            playerData.AddScore(tScore);
            RewardLabelScript label = Instantiate(rewardLabelPrefab);
            label.Init(playerCar.transform, message + "\n+" + tScore, 0.5f);
            UpdateScore();
        }
    }



    /// <summary>
    /// Unlocks boss avatars for every tenth level passed and the jump and video avatars by lifetime
    /// counts, then reports progress toward each. before is 1 at launch, where the stored level is
    /// one past the last won one, and 0 on a win, before LevelUp. Example: winning level 10 gives
    /// 10 &gt;= 10 for boss9, and relaunching at level 11 gives 11 &gt;= 11.
    /// </summary>
    void CheckAvatars(int before)
    {
        if (playerData.level >= 10 + before)
        {
            AvatarManager.instance.UnLockAvatar("boss9");
        }
        if (playerData.level >= 20 + before)
        {
            AvatarManager.instance.UnLockAvatar("boss19");

        }
        if (playerData.level >= 30 + before)
        {
            AvatarManager.instance.UnLockAvatar("boss29");

        }
        if (playerData.level >= 40 + before)
        {
            AvatarManager.instance.UnLockAvatar("boss39");

        }
        if (playerData.level >= 50 + before)
        {
            AvatarManager.instance.UnLockAvatar("boss49");

        }
        if (playerData.level >= 60 + before)
        {
            AvatarManager.instance.UnLockAvatar("boss59");

        }
        if (playerData.level >= 70 + before)
        {
            AvatarManager.instance.UnLockAvatar("boss69");

        }
        if (playerData.level >= 80 + before)
        {
            AvatarManager.instance.UnLockAvatar("boss79");

        }
        if (playerData.level >= 90 + before)
        {
            AvatarManager.instance.UnLockAvatar("boss89");

        }
        if (playerData.level >= 100 + before)
        {
            AvatarManager.instance.UnLockAvatar("boss99");

        }

        // Progress is sent for every avatar whether it is locked or not.
        AvatarManager.instance.SetProgress("boss9", playerData.level);
        AvatarManager.instance.SetProgress("boss19", playerData.level);
        AvatarManager.instance.SetProgress("boss29", playerData.level);
        AvatarManager.instance.SetProgress("boss39", playerData.level);
        AvatarManager.instance.SetProgress("boss49", playerData.level);
        AvatarManager.instance.SetProgress("boss59", playerData.level);
        AvatarManager.instance.SetProgress("boss69", playerData.level);
        AvatarManager.instance.SetProgress("boss79", playerData.level);
        AvatarManager.instance.SetProgress("boss89", playerData.level);
        AvatarManager.instance.SetProgress("boss99", playerData.level);


        // Thresholds 10 and 100 on the lifetime perfect-jump count.
        if (jumpCount >= 10)
        {
            AvatarManager.instance.UnLockAvatar("jump10");
        }
        if (jumpCount >= 100)
        {
            AvatarManager.instance.UnLockAvatar("jump100");
        }

        AvatarManager.instance.SetProgress("jump10", jumpCount);
        AvatarManager.instance.SetProgress("jump100", jumpCount);


        // Thresholds 5 and 50 on the lifetime revive count.
        if (respawnCount >= 5)
        {
            AvatarManager.instance.UnLockAvatar("video5");
        }
        if (respawnCount >= 50)
        {
            AvatarManager.instance.UnLockAvatar("video50");
        }

        AvatarManager.instance.SetProgress("video5", respawnCount);
        AvatarManager.instance.SetProgress("video50", respawnCount);



    }

    /// <summary>
    /// Called while racing: clamps the percentage to 0 to 100 for playerData, adds 0.1 points per
    /// call and refreshes the score and ranks.
    /// </summary>
    public void UpdateLevelProgress(float percentage, int roadIndex)
    {
        if (state != GameState.running)
        {
            return;
        }
        // Two clamps keep the value between 0 and 100.
        percentage = Mathf.Min(100, percentage);
        percentage = Mathf.Max(0, percentage);
        playerData.percentageCompleted = percentage;
        // The score grows by 0.1 on every progress call during a race.
        playerData.AddScore(0.1f);
        UpdateScore();
        UpdateRanks();
    }
    /// <summary>
    /// Called when a car reaches the goal while racing. Computer cars only advance placeInGoal; the
    /// player wins when still first or under autoplay, otherwise the level is lost with the place
    /// shown. Returns true only for a player win.
    /// </summary>
    public bool EnterGoal(PlayerCar car)
    {
        if (state != GameState.running)
        {
            return false;
        }
        // Only living computer cars take a place; false is returned for every computer car.
        if (car.isComputerCar)
        {
            if (car.state == DuckState.alive)
                placeInGoal++;
            return false;
        }
        playerCar.ThrustDidChange(false);
        Debug.Log("EnterGoal place:" + placeInGoal + " isFirst:" + car.isFirst);
        // A win needs both no opponent finished and isFirst from UpdateRanks; autoplay counts
        // every finish as a win.
        if ((placeInGoal == 1 && car.isFirst) || autoPlay)
        {
            playerData.LevelEnded(true, 0);
            raceReport.LevelDone(true);
            CheckAvatars(0);

            StartCoroutine("ShowResult", true);
            playerCar.anim.SetBool("Winner", true);
            ChangeState(GameState.inGoal);

            road.confetti.DidPassFinishLine();

            RankLevelScript.instance.AddScore();

            musicSource.clip = winClip;
            musicSource.Play();
            musicSource.loop = false;

            if (didSteer)
            {
                TipManager.instance.Show(TipType.nosteer);
            }

            return true;
        }
        else
        {
            // Type 2 marks finishing behind another car.
            failedType = 2;
            playerData.LevelEnded(false, failedType);
            raceReport.LevelDone(false);

            delay = 180;
            ChangeState(GameState.gameOver);
            musicSource.clip = loseClip;
            musicSource.Play();
            musicSource.loop = false;

            // On a boss level the instruction panel shows only if the boss tip was not shown.
            if (isBossLevel)
            {
                if (!TipManager.instance.Show(TipType.boss))
                {
                    instructionLabel.transform.parent.gameObject.SetActive(true);
                }
            }
            else
            {
                instructionLabel.transform.parent.gameObject.SetActive(true);
            }
            // Places 2 to 5 show the localized "GoalPlace" text with the place appended to the key
            // (for example "GoalPlace3"); 6th and lower show "DID NOT QUALIFY".
            if (placeInGoal > 1)
            {
                scoreImage.gameObject.SetActive(true);
                switch (placeInGoal)
                {

                    case 2: { scoreLabel.text = LocalizationManager.GetLocalizedValue("GoalPlace" + placeInGoal, null); break; }
                    case 3: { scoreLabel.text = LocalizationManager.GetLocalizedValue("GoalPlace" + placeInGoal, null); break; }
                    case 4: { scoreLabel.text = LocalizationManager.GetLocalizedValue("GoalPlace" + placeInGoal, null); break; }
                    case 5: { scoreLabel.text = LocalizationManager.GetLocalizedValue("GoalPlace" + placeInGoal, null); break; }

                    default:
                        {
                            scoreLabel.text = LocalizationManager.GetLocalizedValue("NQ", "DID NOT QUALIFY");
                            break;
                        }
                }
            }

            return false;

        }
    }

    /// <summary>
    /// Waits half a second and then ends.
    /// </summary>
    IEnumerator ShowResult(bool succeeded)
    {
        yield return new WaitForSeconds(0.5f);

    }

    /// <summary>
    /// Called when a car drops into the goal hole; ranks are refreshed for any car, but only the
    /// player in inGoal completes the level.
    /// </summary>
    public void DidEnterHole(PlayerCar car)
    {

        // Runs before the state checks, so every car's entry refreshes ranks.
        UpdateRanks();

        // Only a player who won in EnterGoal gets past here; the level is raised, autoplay tries
        // reset, and the fog fade leads on to FadedToBlack.
        if (state != GameState.inGoal) return;
        if (car.isComputerCar) return;

        Debug.Log("DidEnterHole");

        StartCoroutine("AnimateFogColor");
        ChangeState(GameState.levelCompleted);

        autoPlayTries = 0;
        playerData.LevelUp();

        StartCoroutine("FadeOutAmbient");

    }


    /// <summary>
    /// End of the fog fade: clears the level and enters nextLevel, whose 2-step countdown in
    /// FixedUpdate builds the next level.
    /// </summary>
    public void FadedToBlack()
    {
        EndGame();
        delay = 2;

        Debug.Log("FadedToBlack: " + state);
        ChangeState(GameState.nextLevel);
    }



    /// <summary>
    /// Eases fog and camera background colour to black over 1.2 seconds using EaseOutCubic from the
    /// starting fog colour, then calls FadedToBlack.
    /// </summary>
    IEnumerator AnimateFogColor()
    {
        Color startColor = RenderSettings.fogColor;
        Color endColor = ColorManager.instance.currentUniverse.fogColor;
        endColor = Color.black;
        float duration = 1.2f;
        float elapsedTime = 0f;
        // Elapsed time is clamped so the last pass lands exactly on the end colour.
        while (elapsedTime < duration)
        {
            elapsedTime = Mathf.Min(duration, elapsedTime + Time.deltaTime);
            RenderSettings.fogColor = startColor.EaseOutCubic(endColor, elapsedTime, duration);
            CameraScript.instance.mainCamera.GetComponent<Camera>().backgroundColor = startColor.EaseOutCubic(endColor, elapsedTime, duration);
            yield return new WaitForEndOfFrame();
        }
        FadedToBlack();

    }

    /// <summary>
    /// Switches autoplay on or off and restarts the level. Turning it on starts a new report list,
    /// runs time 20 times faster, lowers quality and keeps running in the background; turning it
    /// off restores normal speed and logs all reports as CSV rows.
    /// </summary>
    public void ToggleAutoPlay()
    {
        if (!autoPlay)
        {
            autoPlayReports = new List<AutoPlayReport>();
            currentReport = new AutoPlayReport();
            autoPlayReports.Add(currentReport);
            autoPlayTries = 0;
            autoPlay = true;
            // Fixed steps scale with timeScale as well, so countdowns and races play out 20 times
            // faster.
            Time.timeScale = 20;
            RestartGame();
            QualitySettings.SetQualityLevel(1);
            Application.runInBackground = true; 
        }
        else
        {
            autoPlay = false;
            playerCar.autoPlay = false;
            Time.timeScale = 1;
            RestartGame();

            QualitySettings.SetQualityLevel(0);
            // One CSV row per report after the header.
            string s = "<color=green>Autoplay result:</color>\n" + AutoPlayReport.csvHeader();

            foreach (AutoPlayReport report in autoPlayReports)
            {
                s += report.ToString() + "\n";
            }

            Debug.Log(s);
        }
    }

    /// <summary>
    /// Orders all living cars by roadProgress, furthest first, then sets rank labels, places and
    /// the isFirst flag. It does nothing once the player is in inGoal or levelCompleted, so
    /// standings freeze after a win.
    /// </summary>
    public void UpdateRanks()
    {
        // Standings stop updating after the player has won.
        if (state == GameState.inGoal || state == GameState.levelCompleted)
        {
            return;
        }

        // Dead computer cars are left out, lose isFirst, and have their rank label hidden when
        // ranks are shown.
        List<PlayerCar> unsortedCars = new List<PlayerCar>();

        for (int i = computerCars.Count - 1; i > -1; i--)
        {
            if (computerCars[i].state == DuckState.alive)
            {

                unsortedCars.Add(computerCars[i]);
            }
            else
            {
                if (showRank)
                {
                    computerCars[i].rankLabel.Hide();
                }
                computerCars[i].isFirst = false;
            }
        }
        // The player is added last, so on a tie with a computer car the computer car ranks ahead.
        if (playerCar.state == DuckState.alive)
            unsortedCars.Add(playerCar);
        else
        {
            if (showRank)
                playerCar.rankLabel.Hide();
        }

        // Insertion sort by descending roadProgress: each car goes before the first sorted car it
        // strictly passes, otherwise to the end. Example: progress 5, 9, 7 in that order sorts to
        // 9, 7, 5.
        List<PlayerCar> sortedCars = new List<PlayerCar>();

        for (int i = 0; i < unsortedCars.Count; i++)
        {
            bool inserted = false;

            for (int j = 0; j < sortedCars.Count; j++)
            {
                // Strict comparison keeps equal-progress cars in insertion order.
                if (unsortedCars[i].roadProgress > sortedCars[j].roadProgress)
                {
                    sortedCars.Insert(j, unsortedCars[i]);
                    inserted = true;
                    break;
                }
            }
            if (!inserted)
            {
                sortedCars.Add(unsortedCars[i]);
            }
        }

        // Place and label are set only when ranks are shown and the car is not in the hole.
        for (int i = 0; i < sortedCars.Count; i++)
        {
            if (showRank)
            {
                if (sortedCars[i].inHole)
                {
                    sortedCars[i].rankLabel.Hide();
                }
                else
                {
                    sortedCars[i].rankLabel.SetIndex(i, sortedCars[i] == playerCar);
                    sortedCars[i].place = i;
                }
            }
            // isFirst is updated only while no computer car has finished; after that the earlier
            // flags stay.
            if (placeInGoal == 1)
            {
                sortedCars[i].isFirst = i == 0;
            }

        }
    }

    /// <summary>
    /// Counts fevers for the race report.
    /// </summary>
    public void didGetFever()
    {
        raceReport.feverNum++;

    }
    /// <summary>
    /// Boss number from the current level's tens digit, 0 to 9, read from playerData.level.
    /// Examples: level 30 gives 3, level 110 gives 1, level 100 gives 0.
    /// </summary>
    public int GetBossIndex(int level)
	{
		int bossNum = ((playerData.level) / 10) % 10;
   
		
		if(playerData.level == 5)
		{
			bossNum = 0;
		}
		return bossNum;
	}

	/// <summary>
	/// World number from the current level: (level / 10) % 4, reading playerData.level, so four
	/// worlds repeat every 40 levels. Examples: level 25 gives 2, level 41 gives 0.
	/// </summary>
	public int GetWorldIndex(int level)
	{
		return ((playerData.level) / 10) % 4;
			
	}
  

    /// <summary>
    /// Boss intro: fills the intro panel, points the boss camera at bossDuck, allows skipping after
    /// 0.5 s and ends on its own after 5 s with touchToStart and an interstitial. A skip in
    /// FixedUpdate stops it and does the same closing work.
    /// </summary>
    IEnumerator ShowBoss()
    {
        scoreImage.gameObject.SetActive(false);
        TipManager.instance.Hide();
        ThrustButton.instance.gameObject.SetActive(false);

        int bossIndex = GetBossIndex(playerData.level);
        introText.text = LocalizationManager.GetLocalizedValue("boss" + bossIndex + "name", "");
        introImage.sprite = bossSprite;
        introTitle.text = LocalizationManager.GetLocalizedValue("BossLevel", "BOSS LEVEL");
        BossCamera.instance.On(bossDuck.transform);
        introObject.SetActive(true);

        // Skipping becomes possible only after this wait, so the press that triggered the splash
        // does not dismiss the intro.
        yield return new WaitForSeconds(0.5f);
        introState = IntroState.show;
        yield return new WaitForSeconds(4.5f);

        BossCamera.instance.Off();
        instructionLabel.transform.parent.gameObject.SetActive(false);
        tutorial.Play("NoHand");
        introObject.SetActive(false);
        introState = IntroState.done;
        ChangeState(GameState.touchToStart);
        ShowInterstitial();
    }
    /// <summary>
    /// World intro: starts the camera's own ShowWorld coroutine, shows the world name and number
    /// and its sprite, allows skipping after 1 s and ends on its own after 10 s.
    /// </summary>
    IEnumerator ShowWorld()
    {
        CameraScript.instance.StartCoroutine("ShowWorld");

        scoreImage.gameObject.SetActive(false);

        ThrustButton.instance.gameObject.SetActive(false);

        int worldIndex = GetWorldIndex(playerData.level);
        introTitle.text = LocalizationManager.GetLocalizedValue("world" + worldIndex, "");

        string support = LocalizationManager.GetLocalizedValue("world_no", "WORLD {0}");
        // World number is 1 + level / 10; example: level 21 shows world 3.
        introText.text = string.Format(support, 1 + playerData.level/10);
        introImage.sprite = introSprites[worldIndex];
        introObject.SetActive(true);
        // introSprites needs an entry for each of the four world indices.
        yield return new WaitForSeconds(1);
        introState = IntroState.show;
        yield return new WaitForSeconds(9f);
        CameraScript.instance.Reset(false);
        instructionLabel.transform.parent.gameObject.SetActive(false);
        tutorial.Play("NoHand");
        introObject.SetActive(false);
        introState = IntroState.done;
        ChangeState(GameState.touchToStart);
        ShowInterstitial();
    }

    /// <summary>
    /// Interstitials are skipped entirely after the no-ads purchase.
    /// </summary>
    void ShowInterstitial()
    {
        if(noAds) return;
        AdsManager.instance.ShowInterstitialIfReady();
    }

    /// <summary>
    /// Fever start: adds 5 points and shows a larger "FEVER!" label on the player without the
    /// number.
    /// </summary>
    public void StartFever()
    {
        RewardLabelScript label = Instantiate(rewardLabelPrefab);

        string message = LocalizationManager.GetLocalizedValue("Fever", "FEVER!");

        float score = 5;
        playerData.AddScore(score);
        label.Init(playerCar.transform, message + "\n", 1.25f,48);
        UpdateScore();
    }




    /// <summary>
    /// Plays the ambient loop of the level's world and fades it in over 2 seconds when the volume
    /// is below 1; the clip restarts only when it changes.
    /// </summary>
    IEnumerator FadeInAmbient()
    {
        StopCoroutine("FadeOutAmbient");
        int worldIndex = GetWorldIndex(playerData.level);
        List<string> worlds = new List<string> { "beach", "forest", "desert", "meadow"};

        // Video recording maps level 25 to world 0 and level 26 to world 1.
        if(recordVideo && playerData.level == 25)
        {
            worldIndex = 0;
        }
        if(recordVideo && playerData.level == 26)
        {
            worldIndex = 1;
        }
       
        AudioClip newClip = (AudioClip)Resources.Load("Ambient/ambient_" + worlds[worldIndex]);

        // Keeping the same clip avoids restarting the loop between levels of one world.
        if(newClip != ambientSource.clip)
        {
            ambientSource.clip = newClip;
            ambientSource.Play();
        }
         
        // The fade runs volume from 0 to 1 through RSLerp.EaseInOutCubic and ends on exactly 1.
        if (ambientSource.volume < 1f)
        {
            var elapsedTime = 0f;
            var duration = 2f;
            while (elapsedTime < duration)
            {
                elapsedTime = Mathf.Min(duration, elapsedTime + Time.deltaTime);
                ambientSource.volume = RSLerp.EaseInOutCubic(0, 1f, elapsedTime, duration);
                yield return new WaitForEndOfFrame();
            }
            ambientSource.volume = 1;
        }
    }
    /// <summary>
    /// Fades the ambient volume from 1 to 0 over 1 second with EaseInOutCubic and ends on exactly
    /// 0; FadeInAmbient stops it by name when the next level starts.
    /// </summary>
    IEnumerator FadeOutAmbient()
    {
       
        var elapsedTime = 0f;
        var duration = 1f;
        while (elapsedTime < duration)
        {
            elapsedTime = Mathf.Min(duration, elapsedTime + Time.deltaTime);
            ambientSource.volume = RSLerp.EaseInOutCubic(1, 0, elapsedTime, duration);
            yield return new WaitForEndOfFrame();
        }
        ambientSource.volume = 0;

    }
}
