/*
 * Simulates one racing duck on a chain of RoadTile objects, either as the player's car or, after
 * SetupComputerCar, as a computer opponent or boss. Setup fills currentCarProps from carProps plus
 * level, fever and boss variants. FixedUpdate then advances aimTile, raycasts down to find road
 * contact and the current tile, decides thrust, steers toward a lane target and hands the velocity
 * blend to OldPhysics or NewPhysics according to GameManager.newDriftMode. Fever progress comes
 * from RampFever or SpeedFever; StartFever runs CountDownFever_CR, which swaps in fever props, and
 * EndFever restores the level props. Update drives audio, animator flags and the player's jump
 * states, and the collision callbacks handle crashes, opponent knocks and boss hits; FixedUpdate
 * does nothing until a setup method has assigned aimTile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TapticPlugin;
using UnityEngine;
using static UnityEngine.ParticleSystem;

public class PlayerCar : MonoBehaviour
{
    /// <summary>
    /// FixedUpdate zeroes the computer/autoplay thrust thresholds once tilesAhead exceeds this
    /// value. SetupPlayerCar resets it to 1000.
    /// </summary>
    private int maxTilesAhead = 1000;
    /// <summary>
    /// Scales thrust, plan-ahead distance and the computer speed thresholds. SetupPlayerCar
    /// overwrites it with its difficultyIn argument; SetupComputerCar's parameter of the same name
    /// hides this field, so that method does not change it.
    /// </summary>
    private float difficulty = 0.2f;

    public bool thrustOn;
    public Vector3 aimPos;

    /// <summary>
    /// Base tuning. Setup and EndFever clone it into currentCarProps. The reference is readonly but
    /// its members are not: the reversedThrust branch of SetupPlayerCar changes them in place, so
    /// those values carry into every later clone.
    /// </summary>
    [HideInInspector] public readonly CarProps carProps = new CarProps ();
    /// <summary>
    /// Fever tuning. SetupFeverProps fills it, and CountDownFever_CR clones it while a fever runs.
    /// </summary>
    private CarProps carFeverProps = new CarProps ();
    /// <summary>
    /// Boss tuning. SetupBossProps fills it, and StartBossRun and EndBossRun clone it.
    /// </summary>
    private CarProps carBossProps = new CarProps ();

    [HideInInspector] public int roadIndex;
    /// <summary>
    /// Life cycle read throughout FixedUpdate: alive cars drive, isHit computer cars time out after
    /// 120 physics steps, and dead cars emit no particles.
    /// </summary>
    [HideInInspector] public DuckState state;
    [HideInInspector] public bool inGoal;
    [HideInInspector] public bool inHole;
    /// <summary>
    /// Rigidbody velocity magnitude, refreshed at the start of every FixedUpdate and reused by the
    /// thrust thresholds, physics blends and fever gain.
    /// </summary>
    public float speed;

    public Animator anim;
    public RoadTile currentTile;
    public RoadTile lastTile;
    public RoadTile aimTile;
    public Renderer rend;

    public GameObject models;
    public Transform modelParent;
    public Transform model;
    public Rigidbody rigidbody;
    private float steeringWheel;
    private GameObject aimSphere;

    // fever glow
    public Transform crown;
    /// <summary>
    /// The thrust particle system. EmissionParticles writes only the constantMax of its
    /// rate-over-time curve.
    /// </summary>
    public ParticleSystem myParticleSystem;
    ParticleSystem.EmissionModule emissionModule;
    public ParticleSystem feverStars;
    public ParticleSystem feverParty;
    public TrailRenderer feverTrail;

    /// <summary>
    /// Renderer materials captured from the avatar. EndFever puts them back after StartFever has
    /// swapped in feverMaterials.
    /// </summary>
    Material[] duckMaterials;
    /// <summary>
    /// One slot per duck material, each referring to the single feverMaterial, so swapping arrays
    /// keeps the renderer's slot count.
    /// </summary>
    Material[] feverMaterials;
    public Material feverMaterial;
    public Color[] feverColors;

    /// <summary>
    /// True while a run of qualifying fever tiles is being counted by RampFever. EndFever leaves
    /// currentCarProps alone while this is set.
    /// </summary>
    [HideInInspector] public bool risingFever;
    /// <summary>
    /// True between the first CountDownFever_CR step and the end of that coroutine, or an earlier
    /// EndFever call from a crash or the goal.
    /// </summary>
    [HideInInspector] public bool fever;
    /// <summary>
    /// Tile index where the current rising fever began. HighlightSection gets whether the car has
    /// moved past it.
    /// </summary>
    int risingFeverFromIndex;
    int feverFromIndex;

    /// <summary>
    /// Fraction of the current tile already covered. Turning tiles measure it by angle around the
    /// tile's origo; straight tiles measure it by projection, clamped to 0..0.99.
    /// </summary>
    float tileProgress;
    /// <summary>
    /// Percentage of the road to the goal, built from tile index plus tileProgress and capped at
    /// 105.
    /// </summary>
    public float roadProgress;

    Animator m_Animator;

    /// <summary>
    /// Chain of followers. The first one is connected to this car and each later one to the
    /// duckling before it.
    /// </summary>
    private List<Duckling> ducklings = new List<Duckling>();

    /// <summary>
    /// Tile index that Respawn returns to. It is the last tile with road contact that is not in a
    /// holeJump sequence.
    /// </summary>
    public int respawnIndex;

    /// <summary>
    /// Lane choice: -1 selects aimTile.leftLane, 0 the endPoint and 1 the rightLane.
    /// </summary>
    int lane;
    /// <summary>
    /// This opponent's lane on straight, horizontal tiles, and the sideways start offset of 0.12
    /// units per step.
    /// </summary>
    int enemyLane;
    /// <summary>
    /// Physics steps since the down ray last touched road within 0.21 units. Driving logic runs
    /// only while it is below 8.
    /// </summary>
    int framesSinceRoadContact;

    int layerRoad;
    int layerFloor;
    int layerCar;
    int layerFence;
    int layerEnemy;
    int layerObstacle;

    [HideInInspector] public bool isComputerCar;
    [HideInInspector] public bool isBoss;

    /// <summary>
    /// This car's tile index minus the player car's tile index, refreshed on computer or autoplay
    /// steps.
    /// </summary>
    int tilesAhead;
    /// <summary>
    /// Counts physics steps spent in isHit by a computer car. It gates the road-puff death (more
    /// than 3), re-hits (more than 60) and the 120-step timeout.
    /// </summary>
    int framesSinceHit;
    int scoreDelay;
    /// <summary>
    /// Difficulty saved by StartBossRun and restored by EndBossRun.
    /// </summary>
    float savedDifficulty;

    public bool roadContact;

    /// <summary>
    /// Working tuning used every step. It is null until a setup method clones carProps, and
    /// StartFever, EndFever and the boss runs replace it.
    /// </summary>
    CarProps currentCarProps;
    /// <summary>
    /// Props in use when the first fever of a streak started. CountDownFever_CR eases fever values
    /// back toward them.
    /// </summary>
    CarProps preFeverProps;

    /// <summary>
    /// Set by a falling start. FixedUpdate then only runs HandleFalling until the car has come back
    /// out of the water twice.
    /// </summary>
    bool falling;
    bool underneathWater;
    int underneathWaterCount;
    bool spacePressed;

    [HideInInspector] public bool autoPlay;

    /// <summary>
    /// Highest tile index aimTile has reached. Only a new best advances roadIndex and refreshes
    /// bestRoadIndexTime, which the stall checks compare against.
    /// </summary>
    int bestRoadIndex;
    float bestRoadIndexTime;
    float hitExplosionTime;

    /// <summary>
    /// Remaining physics steps of a knock. While positive, FixedUpdate skips thrust and NewPhysics
    /// skips its grip force; collisions set it to 23 or 30.
    /// </summary>
    int stunned;

    // boss stuff
    int bossHits;

    bool grinding;

    public RankLabelScript rankLabel;
    public RankLabelScript rankLabelPrefab;

    [HideInInspector] public int feverCount;

    float lastHaptic;
    float emissionRate;

    [HideInInspector]
    public int place;

    /// <summary>
    /// Added to the computer speed thresholds (scaled 0.1 to 0.5 per road type). UpdateDynamicSpeed
    /// and the boss runs set it.
    /// </summary>
    float extraSpeed;

    private bool _isFirst;

    /// <summary>
    /// Time thrust was last switched on through ThrustDidChange. The player stall check waits at
    /// least one second after it.
    /// </summary>
    private float thrustOnTimestamp;
    private bool notUpright;

    private void Awake()
    {
        // Awake caches the rigidbody and the layer numbers used by raycast masks and collision
        // filters, before any setup method runs.
        rigidbody = GetComponent<Rigidbody>();
        layerRoad = LayerMask.NameToLayer("Road");
        layerFloor = LayerMask.NameToLayer("Floor");
        layerCar = LayerMask.NameToLayer("Car");
        layerFence = LayerMask.NameToLayer("RoadBarrier");
        layerEnemy = LayerMask.NameToLayer("Enemy");
        layerObstacle = LayerMask.NameToLayer("Obstacle");
        // Moves the mass point to 0.03 above and 0.04 behind the body origin, which changes how
        // the body tips under forces and torques.
        rigidbody.centerOfMass = new Vector3(0, 0.03f, -0.04f);
        // Only base carProps exist at this point; setup applies currentCarProps.drag later.
        rigidbody.drag = carProps.drag;
    }

    /// <summary>
    /// Setting this shows the crown only when the race has computer cars, and hides it otherwise,
    /// whatever value is set.
    /// </summary>
    public bool isFirst {
        get
        {
            return _isFirst;
        }
        set
        {
            if (GameManager.instance.computerCars.Count > 0)
                crown.gameObject.SetActive(value);
            else
                crown.gameObject.SetActive(false);

            _isFirst = value;
        }
    }

    /// <summary>
    /// Swaps the placeholder model for an avatar prefab placed under modelParent with a neutral
    /// local transform. It captures the new renderer's materials and builds a same-length fever
    /// array from feverMaterial.
    /// </summary>
    public void SetupAvatar(string avatarName)
    {
        GameObject go = Instantiate<GameObject>(PrefabManager.instance.getPrefab("Avatars/" + avatarName));
        rend = go.GetComponent<Renderer>();
        duckMaterials = rend.materials;
        go.transform.SetParent(modelParent);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        go.transform.localEulerAngles = Vector3.zero;

        feverMaterials = new Material[duckMaterials.Length];
        for (int i = 0; i < feverMaterials.Length; i++)
            feverMaterials[i] = feverMaterial;

        // The old model is destroyed only after the new one is in place, and model then points at
        // the avatar.
        Destroy(model.gameObject);
        model = go.transform;
    }

    /// <summary>
    /// Applies level-specific steering on top of currentCarProps, which must already be a fresh
    /// clone. In newDriftMode with difficulty 0.5, planAhead becomes 0.7 × (0.15 + 0.015) = 0.1155.
    /// </summary>
    public void SetupCarPropsForLevel(int level)
    {
        if (GameManager.instance.newDriftMode) {
            speedFactor = 0.1f;
            // Restores followRoad from the base props; only level 1 then lowers it to 0.055.
            currentCarProps.followRoad = carProps.followRoad;
            currentCarProps.planAhead = 0.7f * (0.15f + 0.03f * difficulty);
            rigidbody.drag = currentCarProps.drag;
            if (level == 1)
                currentCarProps.followRoad = 0.055f;
        }
        else
        {
            speedFactor = 0.1f;
            switch (level)
            {
                case 1:
                    currentCarProps.followRoad = 0.062f;
                    break;
                case 2:
                    currentCarProps.followRoad = 0.05f;
                    break;
                case 3:
                    currentCarProps.followRoad = 0.057f;
                    break;
                case 4:
                    // Level 4 changes only the radius that RampFever uses, so followRoad keeps its
                    // cloned base value.
                    currentCarProps.perfectMinimumRadius = 0.12f;
                    break;
                default:
                    currentCarProps.followRoad = 0.048f;
                    break;
            }
        }
        // For the player, thrust is thrustValue plus speedFactor × difficulty; for example 0.1 ×
        // 0.5 adds 0.05. Computer cars set their own thrust after this call, because
        // SetupComputerCar marks the car as computer before calling here.
        if (!isComputerCar)
            currentCarProps.thrust = currentCarProps.thrustValue + speedFactor * difficulty;
    }

    /// <summary>
    /// Writes the fixed fever tuning into carFeverProps. The newDriftMode branch overrides
    /// followRoad and thrustValue.
    /// </summary>
    private void SetupFeverProps()
    {
        Debug.Log("SetupFeverProps()");
        carFeverProps.turnCar0 = 30;
        carFeverProps.turnCar1 = 37;
        carFeverProps.thrustValue = 1.9f;
        carFeverProps.followRoad = 0.1f;
        if (GameManager.instance.newDriftMode) {
            carFeverProps.followRoad = 0.11f;
            carFeverProps.thrustValue = 3.1f;
        }
    }

    /// <summary>
    /// Writes the fixed boss tuning that StartBossRun and EndBossRun clone. EndBossRun calls it
    /// again so any changes to carBossProps are undone.
    /// </summary>
    private void SetupBossProps()
    {
        carBossProps.turnCar0 = 12;
        carBossProps.turnCar1 = 10;
        carBossProps.thrustValue = 5f;
        carBossProps.followRoad = 0.06f;
    }

    /// <summary>
    /// Puts a non-boss car back on the tile at respawnIndex. It moves the carNum occupancy count
    /// from the old tile to that tile, resets goal and hole flags and the stall timer, blinks the
    /// model, and re-links the player's duckling chain. It runs through Invoke after a computer car
    /// dies, and needs currentTile to be set.
    /// </summary>
    public void Respawn()
    {
        if (isBoss)
            return;
        GameManager.instance.UpdateRanks();

        RoadTile respawnTile = GameManager.instance.road.roadList[respawnIndex];
        aimTile = respawnTile;
        framesSinceRoadContact = 0;
        currentTile.carNum--;
        currentTile = aimTile;
        currentTile.carNum++;
        lastTile = currentTile;
        transform.position = currentTile.transform.position;
        transform.rotation = currentTile.transform.rotation;
        state = DuckState.alive;
        inGoal = false;
        inHole = false;
        roadIndex = respawnIndex;
        bestRoadIndex = respawnIndex;
        // Resetting the best-tile time here keeps the 4- and 12-second stall checks from killing
        // the car as soon as it respawns.
        bestRoadIndexTime = Time.time;

        StartCoroutine("AnimateRespawnColor");
        // UnHide also cancels a pending delayed Hide from the crash that led here.
        UnHide();
        if (!isComputerCar)
        {
            for (int i = 0; i < ducklings.Count; i++)
            {
                Duckling duckling = ducklings[i];
                if (i == 0)
                {
                    duckling.Connect(this, true);
                }
                else
                {
                    duckling.Connect(ducklings[i - 1], true);
                }
            }
        }
    }

    /// <summary>
    /// Blinks the renderer: each blink hides it for 40% and shows it for 60% of duration/blinks.
    /// The player gets 16 blinks over 2 s, so 0.05 s off and 0.075 s on.
    /// </summary>
    IEnumerator AnimateRespawnColor()
    {
        // Stops the emission flash so the two renderer effects do not run together.
        StopCoroutine("AnimateHitColor");
        float duration = 2;
        int blinks = 16;
        if (isComputerCar) {
            duration = 1;
            blinks = 8;
        }
        for (int i = 0; i < blinks; i++) {
            rend.enabled = false;
            yield return new WaitForSeconds (0.4f * duration / blinks);
            rend.enabled = true;
            yield return new WaitForSeconds (0.6f * duration / blinks);
        }
    }

    /// <summary>
    /// Ends the blink and forces the renderer on, in case the coroutine stopped during a hidden
    /// half.
    /// </summary>
    void StopRespawnColor()
    {
        StopCoroutine("AnimateRespawnColor");
        rend.enabled = true;
    }

    /// <summary>
    /// Resets this object as the player's car on the first tile, either standing or dropping into
    /// the water. Order matters: the props are cloned only after the reversedThrust changes to
    /// carProps, and SetupCarPropsForLevel needs that clone to exist.
    /// </summary>
    public void SetupPlayerCar(int level, bool startsFalling, float difficultyIn)
    {
        duckMaterials = rend.materials;
        UnHide();
        // EndFever returns early if the object is still marked as a computer car; isComputerCar is
        // cleared further down.
        EndFever();

        anim.SetBool("Winner", false);
        anim.SetBool("Break", false);
        emissionModule = myParticleSystem.emission;
        emissionRate = 300f;
        isFirst = false;
        jumpState = JumpState.idle;
        // The player starts at 15% of its 300-per-second particle rate.
        EmissionParticles(0.15f * emissionRate);
        lane = 0;
        aimTile = GameManager.instance.road.firstTile;
        framesSinceRoadContact = 0;
        currentTile = aimTile;
        lastTile = currentTile;
        respawnIndex = currentTile.indexNumber;
        feverTileCount = 0;
        FeverMeterScript.instance.Reset();
        feverSequenceIndex = -1;
        // The player joins the first tile's occupancy count; RemovePlayerCar and Respawn take it
        // back off.
        currentTile.carNum++;
        thrustOn = false;

        isComputerCar = false;
        // The standing start is 0.20 units ahead of the first tile's origin, along its forward
        // direction.
        Vector3 position = GameManager.instance.road.firstTile.transform.position + GameManager.instance.road.firstTile.transform.forward * 0.20f;

        roadIndex = 0;
        feverCount = 0;
        roadProgress = 0f;
        if (rigidbody!=null) {
            rigidbody.velocity = new Vector3(0, 0, 0);
            rigidbody.angularVelocity = new Vector3(0, 0, 0);
        }

        if (!startsFalling) {
            transform.position = position;
            transform.rotation = GameManager.instance.road.firstTile.transform.rotation;
        } else {
            // A falling start begins 3.5 units up and 0.14 back with colliders off. The falling
            // flag hands every FixedUpdate to HandleFalling until the car has come back out of the
            // water twice.
            transform.position = position + 3.5f * Vector3.up - 0.14f * currentTile.transform.forward;
            EnableColliders(false);
            falling = true;
            if(rigidbody!=null) {
                rigidbody.angularDrag = 0.1f;

                // The integer overload of Random.Range excludes the top value, so r is 0 to 3 and
                // picks one of four starting tilts and spins.
                int r = UnityEngine.Random.Range(0, 4);
                switch (r)
                {
                    case 0:
                        transform.eulerAngles = new Vector3(80f, 45f, 0);
                        rigidbody.transform.eulerAngles = new Vector3(80f, 45f, 0);
                        rigidbody.angularVelocity = new Vector3(0, 0, 0);
                        break;
                    case 1:
                        transform.eulerAngles = new Vector3(80f, 45f, 0);
                        rigidbody.AddRelativeTorque(new Vector3(-0.39f, 0, 0));
                        break;
                    case 2:
                        transform.eulerAngles = new Vector3(89f, 45f, 0);
                        rigidbody.transform.eulerAngles = new Vector3(89f, 45f, 0);
                        rigidbody.AddRelativeTorque(new Vector3(-0.06f, 0, 0));
                        break;
                    case 3:
                        transform.eulerAngles = new Vector3(89f, 120f, 0);
                        rigidbody.transform.eulerAngles = new Vector3(89f, 120f, 0);
                        float dx = UnityEngine.Random.value-0.5f;
                        float dy = UnityEngine.Random.value-0.5f;
                        float dz = UnityEngine.Random.value-0.5f;
                        dx = -5.833221f;
                        dy = 0.06828439f;
                        dz = 2.946528f;

                        rigidbody.AddRelativeTorque(new Vector3(dx, dy, dz));
                        break;
                    default:
                        break;
                }
            }
        }
        
        inGoal = false;
        inHole = false;
        bestRoadIndex = 0;
        bestRoadIndexTime = Time.time;

        difficulty = difficultyIn;

        // The reversed control scheme changes the shared base props in place, and it must happen
        // before the clone below so currentCarProps sees the new values.
        if (GameManager.instance.reversedThrust) {
            carProps.drag = 0.5f;
            carProps.thrustValue = 0.9f;
            carFeverProps.thrustValue = 1.2f;
            carProps.turnCar0 = 10;
        }

        currentCarProps = carProps.Clone();
        SetupCarPropsForLevel(level);
        SetupFeverProps();
        SetupBossProps();
        // Clears the computer-style state so an object reused from an earlier race does not keep
        // its old lead limit or hit timers.
        tilesAhead = 0;
        maxTilesAhead = 1000;
        state = DuckState.alive;
        framesSinceHit = 0;
        scoreDelay = 0;
        if (rigidbody != null)
            rigidbody.drag = currentCarProps.drag;
        grinding = false;
        risingFever = false;
        fever = false;
        anim.SetBool("GrindLeft", false);
        anim.SetBool("GrindRight", false);
        ParticleSystem.EmissionModule feverEm = feverStars.emission;
        feverEm.rateOverTime = 0;

        // The rank label is created once and reused by later player setups, then reparented under
        // the reward container and bound to this transform.
        if (GameManager.instance.showRank)
        {
            if (rankLabel == null)
                rankLabel = Instantiate (rankLabelPrefab);
            rankLabel.transform.SetParent(GameManager.instance.rewardContainer);
            rankLabel.Init(transform);
        }

        notUpright = false;

        // Empties the duckling list without calling Release on the entries.
        ducklings.Clear();
    }

    /// <summary>
    /// Places a computer car on roadList[roadIndex], offset 0.18 forward and 0.12 × enemyLane
    /// sideways, and derives its tuning from the difficulty argument. A boss gets 70% thrust and
    /// the boss idle animation.
    /// </summary>
    public void SetupComputerCar(int level, int roadIndex, float difficulty, bool isBoss, int enemyLane)
    {
        this.isBoss = isBoss;
        emissionModule = myParticleSystem.emission;
        emissionRate = 100f;
        EmissionParticles(0);
        this.enemyLane = enemyLane;
        this.roadIndex = roadIndex;
        RoadTile indexTile = GameManager.instance.road.roadList[roadIndex];
        // A start on a bridgeUp or c1 tile is moved one tile on, so the car starts on the tile
        // after it.
        if (indexTile.roadType == RoadType.bridgeUp|| indexTile.roadType == RoadType.c1) {
            indexTile = indexTile.nextTile;
        }

        aimTile = indexTile.nextTile;
        currentTile = indexTile;
        respawnIndex = currentTile.indexNumber;
        currentTile.carNum++;
        transform.position = indexTile.transform.position;
        transform.rotation = indexTile.transform.rotation;
        transform.position += transform.forward * 0.3f * 0.6f;
        transform.position += 0.12f * transform.right * enemyLane;
        thrustOn = false;
        // The tile's start line, if it has one, is moved 0.1 ahead of the car and shown.
        if (indexTile.startLine != null) {
            indexTile.startLine.transform.position = transform.position + indexTile.transform.forward * 0.1f;
            indexTile.startLine.SetActive(true);
        }
        float autoplayBonus = 0f;

        // The bonus is read before isComputerCar is set, so it applies only to an autoplay object
        // that was not already set up as a computer car. It raises turnCar1 by 2.
        if (autoPlay && !isComputerCar)
            autoplayBonus = 2.0f;

        isComputerCar = true;
        notUpright = false;

        currentCarProps = carProps.Clone();
        SetupCarPropsForLevel(level);
        currentCarProps.thrust = 0.75f + 0.5f * difficulty;
        // Thrust ends as 1.56 plus speedFactor × the difficulty argument; difficulty 1 gives 1.66.
        // newDriftMode replaces this with 0.95 × thrustValue plus the same term.
        currentCarProps.thrust = 1.56f + speedFactor * difficulty;
        if (GameManager.instance.newDriftMode) {
            currentCarProps.thrust = 0.95f * currentCarProps.thrustValue + speedFactor * difficulty;
        }

        // With difficulty 1, followRoad is 0.054 and planAhead is 0.18 (0.126 in newDriftMode).
        currentCarProps.followRoad = 0.046f + 0.008f * difficulty;
        if (GameManager.instance.newDriftMode) {
            currentCarProps.followRoad = 0.052f;
        }
        currentCarProps.turnCar0 = 10;
        currentCarProps.turnCar1 = 8.5f + autoplayBonus;
        currentCarProps.planAhead = 0.15f + 0.03f * difficulty;
        if (GameManager.instance.newDriftMode) {
            currentCarProps.planAhead *= 0.7f;
        }
        if (this.isBoss)
        {
            currentCarProps.thrust *= 0.7f;
            anim.Play("Boss_Idle");
        }

        inGoal = false;
        inHole = false;
        state = DuckState.alive;
        framesSinceHit = 0;

        if (GameManager.instance.showRank)
        {
            // Unlike the player, a computer car creates a new rank label on every setup.
            rankLabel = Instantiate (rankLabelPrefab);
            rankLabel.transform.SetParent(GameManager.instance.rewardContainer);
            rankLabel.Init(transform);
        }
    }

    /// <summary>
    /// Takes the car off its tile's occupancy count and clears the aim, so FixedUpdate returns at
    /// once until the next setup.
    /// </summary>
    public void RemovePlayerCar()
    {
        aimTile = null;
        if (currentTile != null)
        {
            currentTile.carNum--;
            currentTile = null;
        }
        thrustOn = false;
        roadIndex = 0;
        EndFever();
    }

    /// <summary>
    /// Dead cars emit nothing whatever rate is asked. Only the curve's upper constant is changed,
    /// so a random-between-constants curve keeps its lower bound.
    /// </summary>
    void EmissionParticles(float maxRate)
    {
        if (state == DuckState.dead)
            maxRate = 0;
        MinMaxCurve rate = emissionModule.rateOverTime;
        rate.constantMax = maxRate;
        emissionModule.rateOverTime = rate;
    }

    /// <summary>
    /// Switches every collider found by GetComponentsInChildren on this object and its children. A
    /// falling start uses it so the car can drop through the road into the water.
    /// </summary>
    void EnableColliders(bool enable)
    {
        Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
        foreach (Collider c in colliders)
            c.enabled = enable;
    }

    /// <summary>
    /// Adds a follower to the end of the chain. Duplicates are ignored; the first follower is
    /// connected to the car and each later one to the follower added before it.
    /// </summary>
    public void AddDuckling(Duckling duckling)
    {
        if (ducklings.Contains(duckling))
        {
            return;
        }

        ducklings.Add(duckling);
        if (ducklings.Count == 1)
        {
            duckling.Connect(this, false);
        }
        else
        {
            duckling.Connect(ducklings[ducklings.Count - 2], false);
        }
    }

    /// <summary>
    /// Releases each follower but keeps them in the list, so Respawn can connect them again.
    /// </summary>
    public void ReleaseDucklings()
    {
        for (int i = 0; i < ducklings.Count; i++)
        {
            ducklings[i].Release();
        }
    }

    /// <summary>
    /// The player's last ten positions, newest first, recorded each physics step while alive.
    /// </summary>
    public List<Vector3> posList = new List<Vector3>();

    /// <summary>
    /// Per-frame presentation for the player: animator thrust flags, bubble sounds whose loudness
    /// follows speed, and the jump state machine. Computer cars skip all of it.
    /// </summary>
    private void Update()
    {
        if(!isComputerCar && models.activeSelf)
        {
            if (GameManager.instance.reversedThrust) {
                anim.SetBool("Thrust", thrustOn);
                // With reversed thrust, releasing thrust plays the brake animation.
                anim.SetBool("Break", !thrustOn);
            } else {
                anim.SetBool("Thrust", thrustOn);
            }
        }
        if(!isComputerCar)
        {
            if (state == DuckState.alive && roadContact)
            {
                if (thrustOn && !bubbleSource.isPlaying)
                {
                    // Picks a random bubble clip different from the one just played before
                    // starting the next bubble sound.
                    AudioClip clip = bubbleSource.clip;
                    while (clip == bubbleSource.clip)
                        clip = bubbleClips[UnityEngine.Random.Range(0, bubbleClips.Length)];
                    bubbleSource.clip = clip;
                    bubbleSource.Play();
                }
                // Loop volume is 0.2 × speed, clamped to 0.1..0.5: speed 1 gives 0.2, and speed 3
                // or more gives 0.5.
                bubbleLoopSource.volume = Mathf.Max(Mathf.Min(0.2f * rigidbody.velocity.magnitude, 0.5f), 0.1f);
            } else {
                bubbleLoopSource.volume = 0.1f;
            }
        }

        // Jump states: idle turns to prepareJump on a jump tile, and prepareJump turns to jumping
        // once there is no road within 0.1 below. While jumping, sideways velocity is removed, the
        // body leans back toward the tile as it drops, and a landing within 0.15 of a non-jump
        // surface snaps it level and scores the distance.
        if (state == DuckState.alive && !isComputerCar && currentTile != null)
        {
            float jumpHeightThreshold = 0.1f;
            switch (jumpState)
            {
                case JumpState.idle:
                    if (currentTile.roadType == RoadType.jump || currentTile.roadType == RoadType.jumpHole)
                        jumpState = JumpState.prepareJump;
                    break;
                case JumpState.prepareJump:
                    // Updated every prepare step, so at takeoff this holds the last grounded
                    // position, the start of the measured jump.
                    jumpPos = transform.position;
                    bool aboutToJump = Physics.Raycast(transform.position, Vector3.down, jumpHeightThreshold, 1 << layerRoad);
                    if (!aboutToJump)
                    {
                        Debug.Log("start jump");
                        duckSource.clip = jumpClip;
                        duckSource.Play();
                        jumpState = JumpState.jumping;
                        lastJumpHeight = 0f;
                    }
                    break;
                case JumpState.superjumping:
                case JumpState.jumping:
                    RaycastHit hit;
                    Physics.Raycast(transform.position, Vector3.down, out hit, 2f, 1 << layerRoad);

                    // Keeps only the velocity along the tile's forward and up axes, so the jump
                    // cannot drift sideways off the road.
                    rigidbody.velocity = currentTile.transform.forward * Vector3.Dot(rigidbody.velocity, currentTile.transform.forward)
                                        + currentTile.transform.up * Vector3.Dot(rigidbody.velocity, currentTile.transform.up);

                    if (hit.collider != null)
                    {
                        // correct our jump when tipped forward
                        if (jumpState == JumpState.jumping)
                        {
                            // Track the peak height above the road. Once the height drops below
                            // the recorded peak, the car is falling and the jump tip is shown;
                            // until then the current rotation is saved as the pose to ease away
                            // from.
                            if (hit.collider.tag != "jump")
                            {
                                float h = hit.distance;
                                if (h < lastJumpHeight)
                                {
                                    TipManager.instance.ShowMiniTip(TipType.jump);
                                }
                                else
                                {
                                    savedJumpQ = transform.rotation;
                                    lastJumpHeight = h;
                                }
                                // Quaternion.Lerp clamps its factor, so once 2 × xx reaches 1 the
                                // car is held at the tile's rotation for the rest of the fall.
                                float xx = 1f - RSMath.ProgressInInterval (hit.distance, jumpHeightThreshold, lastJumpHeight);
                                rigidbody.angularVelocity = Vector3.zero;
                                Quaternion qTo = currentTile.transform.rotation;
                                transform.rotation = Quaternion.Lerp(savedJumpQ, qTo, 2 * xx);
                            }
                        }
                        // Landing sets the car 0.1 above the hit point, level with the tile,
                        // moving forward at twice the straight-line jump length; a 1.2-unit jump
                        // gives speed 2.4.
                        if (hit.distance <= 0.15f && hit.collider.tag != "jump")
                        {
                            rigidbody.angularVelocity = Vector3.zero;
                            transform.eulerAngles = currentTile.transform.eulerAngles;
                            rigidbody.position = hit.point + Vector3.up * 0.1f;
                            float length = (jumpPos - transform.position).magnitude;
                            rigidbody.velocity = currentTile.transform.forward * length * 2;

                            SmallWaterSplash(transform.position);
                            anim.Play("WaterBounce");

                            jumpState = JumpState.idle;
                            Debug.Log("jump distance: " + length);

                            GameManager.instance.AddJumpScore(length);
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// superjumping is entered only from ThrustDidChange during a jump. It shares the landing check
    /// but skips the lean correction.
    /// </summary>
    enum JumpState { idle, prepareJump, superjumping, jumping }
    JumpState jumpState;

    Vector3 jumpPos;
    Quaternion savedJumpQ;

    /// <summary>
    /// Main driving step. It advances the aim tile, handles goal and hole, probes road contact and
    /// the current tile, picks thrust, builds the steering target and move vector, and runs the
    /// selected physics model. It also handles deaths from falling, timeouts and stalls.
    /// </summary>
    private void FixedUpdate()
    {
        if (!aimTile) {
            return;
        }
        speed = rigidbody.velocity.magnitude;

        // Falling starts bypass everything below until HandleFalling clears the flag.
        if (falling) {
            HandleFalling();
            return;
        }
        if (!isComputerCar) {
            // On goal-finish tiles the player brakes with five times the drag once past the goal
            // after game over. From sequence index 3 it gets a down-and-forward push; otherwise it
            // is nudged forward while slower than 1.2.
            if (currentTile.sequenceType == SequenceType.goalFinish) {
                if (currentTile.indexNumber >= GameManager.instance.road.goalIndex && GameManager.instance.state == GameManager.GameState.gameOver) {
                    rigidbody.drag = 5f * currentCarProps.drag;
                } else if (currentTile.sequenceIndex >= 3) {
                    rigidbody.AddRelativeForce (new Vector3 (0f, -0.2f, 0.05f));
                } else if (speed < 1.2) {
                    rigidbody.AddForce (0.5f * currentTile.transform.forward);
                }
            }
        }
        float dist = Vector3.Distance(transform.position, aimTile.endPoint.position);

        // A nearly stopped car more than 0.3 from its current tile's end aims back at the current
        // tile instead of a tile further on.
        if (speed < 0.5f && Vector3.Distance(transform.position, currentTile.endPoint.position) > 0.3f) {
            aimTile = currentTile;
        }
        if (currentCarProps == null) {
            Debug.Log("currentCarProps was null");
        }
        float planAhead = currentCarProps.planAhead;

        if (stunned > 0) {
            stunned--;
        }

        // The aim moves at most one tile per step. This happens within 0.1 + planAhead ×
        // min(speed, 1.5) of the aim tile's end, or when the car's tile has passed it; planAhead
        // 0.18 at speed 2 gives 0.37.
        if (dist < 0.1f + planAhead * Mathf.Min(speed, 1.5f) || currentTile.indexNumber > aimTile.indexNumber) {
            if (aimTile.nextTile) {
                aimTile = aimTile.nextTile;
            }
            dist = Vector3.Distance(transform.position, aimTile.endPoint.position);
            // roadIndex goes up by one per new best tile, not by the size of the jump in index.
            // The player reports roadIndex × 100 / goalIndex as level progress.
            if (GameManager.instance.road != null && aimTile.indexNumber > bestRoadIndex) {
                roadIndex++;
                if (!isComputerCar) {
                    GameManager.instance.UpdateLevelProgress((roadIndex * 100f) / GameManager.instance.road.goalIndex, roadIndex);
                }
                bestRoadIndex = aimTile.indexNumber;
                bestRoadIndexTime = Time.time;
            }

            if (isComputerCar)
            {
                UpdateDynamicSpeed();
            }

            // Goal entry fires once, at goalIndex − 1. If EnterGoal reports the level finished,
            // the player hands over to the goal camera; if not, it brakes with fivefold drag.
            if (!inGoal && currentTile.indexNumber >= GameManager.instance.road.goalIndex - 1)
            {
                bool levelDone = GameManager.instance.EnterGoal(this);
                inGoal = true;
                if (!isComputerCar)
                {
                    if (levelDone)
                    {
                        CameraScript.instance.InGoal();
                    }
                    else
                    {
                        rigidbody.drag = 5f * currentCarProps.drag;
                    }
                }
                if(fever)
                    EndFever();
            }
            // Three tiles past the goal the car counts as in the hole, the player's ducklings are
            // told, and the rest of this step is skipped.
            if (!inHole && currentTile.indexNumber >= GameManager.instance.road.goalIndex + 3)
            {
                inHole = true;
                GameManager.instance.DidEnterHole(this);
                if (!isComputerCar)
                {
                    for (int i = 0; i < ducklings.Count; i++)
                    {
                        ducklings[i].Goal();
                    }
                }
                return;
            }
        }

        roadContact = false;
        // Casts 0.69 down the car's own up axis from 0.07 above it, on the Road layer. A hit
        // within 0.21 counts as contact. The current tile can advance only one to three tiles
        // forward, or to any tile from a goal-finish tile, which keeps the car from latching onto
        // overlapping track further along. The tile is taken from the hit collider's parent.
        RaycastHit[] hitInfo = Physics.RaycastAll (transform.position + 0.07f * transform.up, -transform.up, 0.69f, 1 << layerRoad);
        if (hitInfo.Length != 0)
        {
            for (int i = 0; i < hitInfo.Length; i++)
            {
                if (hitInfo[i].distance < 0.21f)
                {
                    roadContact = true;
                    roadNormal = hitInfo[i].normal;
                }
                RoadTile tile = hitInfo[i].collider.transform.parent.GetComponent<RoadTile> ();
                if (tile != null && currentTile != null && tile != currentTile) {
                    if (tile.indexNumber == currentTile.indexNumber + 1 || 
                        tile.indexNumber == currentTile.indexNumber + 2 || 
                        tile.indexNumber == currentTile.indexNumber + 3 ||
                        currentTile.sequenceType == SequenceType.goalFinish) {

                        currentTile.carNum--;
                        lastTile = currentTile;
                        currentTile = tile;
                        currentTile.carNum++;
                        // Stops at the first tile switch, so hits after it are not checked for
                        // contact either.
                        break;
                    }
                }
            }
        } else {
            roadContact = false;
        }
        if (roadContact) {
            // After 10 or more airborne steps, a landing replays the current thrust state through
            // ThrustDidChange to restore the button and particle rate.
            if (framesSinceRoadContact >= 10) {
                ThrustDidChange (thrustOn);
            }
            framesSinceRoadContact = 0;
            if (currentTile.sequenceType != SequenceType.holeJump) {
                respawnIndex = currentTile.indexNumber;
            }
        } else {
            framesSinceRoadContact++;
            // Particles go off once, exactly on the tenth airborne step.
            if (framesSinceRoadContact == 10) {
                EmissionParticles (0);
            }
        }

        // Make sure computer Car doesn't hang hit state forever
        if (isComputerCar && state == DuckState.isHit) {
            // 120 physics steps is 2.4 s at Unity's default 50 Hz fixed step.
            framesSinceHit++;
            if (framesSinceHit == 120) {
                state = DuckState.dead;
                HitFloorParticleExplosion (transform.position);
                HideWithDelay (0.1f);
                EndFever();
            }
        }

        // Steering and thrust run only within 8 steps of road contact, so a short hop keeps
        // control but a long flight does not.
        if (framesSinceRoadContact < 8)
        {
            Vector3 target;
            float forwardThreshold, reverseThreshold;

            // Computer and autoplay cars use hysteresis: thrust turns on below forwardThreshold
            // and off above reverseThreshold. At difficulty 0.5 with extraSpeed 0 these are 2.15
            // and 4.15.
            if (isComputerCar || autoPlay)
            {
                forwardThreshold = 1.9f + 0.5f * difficulty + 0.3f * extraSpeed;
                reverseThreshold = 3.9f + 0.5f * difficulty + 0.3f * extraSpeed;

                RoadType nextRoadType = aimTile.roadType;

                // The aim tile's type adjusts the thresholds. The types listed first keep the
                // defaults; loops and bridges also push slow cars forward.
                switch (nextRoadType)
                {
                    case RoadType.st1:
                    case RoadType.c1:
                    case RoadType.s1:
                    case RoadType.s2:
                    case RoadType.sf1:
                    case RoadType.sfr:
                    case RoadType.sfl:
                    case RoadType.fi1:
                    case RoadType.r2a:
                    case RoadType.r2b:
                    case RoadType.r2c:
                    case RoadType.s20:
                    case RoadType.Loop1a:
                    case RoadType.Loop1b:
                    case RoadType.Loop1c:
                    case RoadType.cl2:
                    case RoadType.cl3:
                    case RoadType.cr2:
                    case RoadType.cr3:
                    case RoadType.c4:
                        break;

                    case RoadType.d1:
                    case RoadType.u1:
                        forwardThreshold = 5f + 1f * difficulty;
                        reverseThreshold = 6f + 1f * difficulty;
                        break;
                    case RoadType.l1:
                    case RoadType.r1:
                        forwardThreshold = 1.2f + 0.1f * difficulty + 0.1f * extraSpeed;
                        reverseThreshold = 1.6f + 0.1f * difficulty + 0.1f * extraSpeed;
                        break;
                    case RoadType.l2a:
                    case RoadType.l2b:
                    case RoadType.l2c:
                        forwardThreshold = 1.2f + 0.1f * difficulty + 0.5f * extraSpeed;
                        reverseThreshold = 1.8f + 0.1f * difficulty + 0.5f * extraSpeed;
                        if (speed < 2)
                        {
                            rigidbody.AddRelativeForce(new Vector3(0, 0, 0.8f));
                        }
                        break;
                    case RoadType.l3:
                    case RoadType.r3:
                    case RoadType.l4:
                    case RoadType.r4:
                    case RoadType.sl3:
                    case RoadType.sr3:
                        forwardThreshold = 2.2f + 0.1f * difficulty + 0.3f * extraSpeed;
                        reverseThreshold = 3f + 0.5f * difficulty + 0.3f * extraSpeed;
                        break;
                    case RoadType.bridgeUp:
                    case RoadType.jump:
                        forwardThreshold = 3f + 0.3f * difficulty;
                        reverseThreshold = 5f + 0.3f * difficulty;
                        if (speed < 3.2)
                        {
                            rigidbody.AddRelativeForce(new Vector3(0, 0, 0.8f));
                        }
                        break;
                    case RoadType.bridgeDown:
                        forwardThreshold = 1f + 0.3f * difficulty;
                        reverseThreshold = 4f + 0.3f * difficulty;
                        break;
                    default:
                        break;
                }
                // Both thresholds become 0, so thrust turns off at any speed above zero and can
                // never turn back on. The car coasts while too far ahead of the player or once
                // passed.
                if (tilesAhead > maxTilesAhead)
                {
                    forwardThreshold *= 0;
                    reverseThreshold *= 0;
                }
                if (state == DuckState.passed)
                {
                    forwardThreshold *= 0;
                    reverseThreshold *= 0;
                }

                if (aimTile.nextTile != null)
                {
                    if (aimTile.nextTile.sequenceType == SequenceType.left270 ||
                        aimTile.nextTile.sequenceType == SequenceType.right270)
                    {
                        // When the ninth tile of a 270-degree turn already holds a car, the
                        // thresholds drop to a crawl and a backward-and-down force brakes anything
                        // faster than 0.3. This reads roadList eight places past the aim tile.
                        if (aimTile.nextTile.sequenceIndex == 1 && GameManager.instance.road.roadList[aimTile.indexNumber + 8].carNum > 0)
                        {
                            forwardThreshold = 0.1f;
                            reverseThreshold = 0.2f;
                            if (speed > 0.3)
                            {
                                rigidbody.AddRelativeForce(new Vector3(0, -2, -2));
                            }
                        }
                    }
                }

                // Thrust also turns off whenever the game is not running, and can turn on only
                // while it is.
                if (thrustOn) {
                    if (speed > reverseThreshold || GameManager.instance.state != GameManager.GameState.running)
                    {
                        thrustOn = false;
                        EmissionParticles(0);
                    }
                } else {
                    if (speed < forwardThreshold && GameManager.instance.state == GameManager.GameState.running)
                    {
                        thrustOn = true;
                        EmissionParticles(emissionRate);
                    }
                }

                // Measured against the player car; for an autoplay player this is the car itself,
                // so the value is 0.
                tilesAhead = currentTile.indexNumber - GameManager.instance.playerCar.currentTile.indexNumber;
            }
            else
            {
                // A manually driven player that falls below y −1 enters the hole if it is already
                // in the goal, and otherwise dies and ends any fever.
                if (state == DuckState.alive && transform.position.y < -1f) {
                    if (inGoal && !inHole) {
                        inHole = true;
                        GameManager.instance.DidEnterHole (this);
                    } else if (!inHole) {
                        state = DuckState.dead;
                        GameManager.instance.CarDidCrash ();
                        EndFever ();
                    }
                }

                // Airborne cars emit at a tenth of the rate. Coasting emits a tenth again, and
                // only a hundredth when faster than 2.
                float rateFactor = 1;
                if(!roadContact) {
                    rateFactor = 0.1f;
                }
                if (thrustOn) {
                    EmissionParticles(rateFactor * emissionRate);
                } else {
                    if (speed > 2) {
                        rateFactor = 0.1f;
                    }
                    EmissionParticles(0.1f * rateFactor * emissionRate);
                }
            }

            // Drive force applies only to a live, unstunned car outside the goal. newDriftMode
            // pushes along a blend of facing and motion direction: 0.5 facing on straight tiles
            // and 0.1 on turns, so on turns 90% goes along the current motion.
            if (thrustOn && state == DuckState.alive && !inGoal && stunned<=0) {
                if (GameManager.instance.newDriftMode) {
                    float bias = 0.1f;
                    if (currentTile.turnAngle == 0) {
                        bias = 0.5f;
                    }
                    Vector3 thrustVector = bias * transform.forward.normalized + (1f-bias) * rigidbody.velocity.normalized;
                    rigidbody.AddForce(currentCarProps.thrust * thrustVector, ForceMode.Force);
                } else {
                    rigidbody.AddRelativeForce(new Vector3(0, 0, currentCarProps.thrust));
                }
            }
            // Loop tiles add three times the thrust on top of the normal drive, and this is not
            // limited by state or stun.
            if (thrustOn) {
                if (aimTile.roadType == RoadType.Loop1a || aimTile.roadType == RoadType.Loop1b)
                {
                    rigidbody.AddRelativeForce(new Vector3(0, 0, 3.0f * currentCarProps.thrust));
                }
            }

            target = aimTile.endPoint.position;

            // Opponents take their own lane on straight, horizontal aim tiles and the tile's
            // optimalEnemyLane around turns. The chosen point is then pulled a quarter of the way
            // back to the centre, so lane 1 aims three quarters of the way to the right lane
            // marker.
            if (isComputerCar) {
                if (aimTile.turnAngle == 0 && aimTile.horizontal) {
                    lane = enemyLane;
                }
                if (aimTile.turnAngle != 0 || currentTile.turnAngle != 0) {
                    lane = aimTile.optimalEnemyLane;
                }
                switch (lane) {
                    case -1:
                        target = aimTile.leftLane.position;
                        break;
                    case 0:
                        target = aimTile.endPoint.position;
                        break;
                    case 1:
                        target = aimTile.rightLane.position;
                        break;
                }
                target = 0.75f * target + 0.25f * aimTile.endPoint.position;
            }
            else
            {
                switch (lane)
                {
                    case -1:
                        target = aimTile.leftLane.position;
                        break;
                    case 0:
                        target = aimTile.endPoint.position;
                        break;
                    case 1:
                        target = aimTile.rightLane.position;
                        break;
                }
            }
            // Autoplay aims at the centre, but the player branch below then replaces this with the
            // optimal lane.
            if (autoPlay)
                target = aimTile.endPoint.position;

            // The player and the boss follow the tile's optimalLane. During fever, left turns of
            // 180 or 270 degrees aim at the right lane and right turns at the left lane.
            if (!isComputerCar || isBoss)
            {            
                lane = aimTile.optimalLane;
                switch (lane) {
                    case -1:
                        target = aimTile.leftLane.position;
                        break;
                    case 0:
                        target = aimTile.endPoint.position;
                        break;
                    case 1:
                        target = aimTile.rightLane.position;
                        break;
                }
                if (fever) {
                    if (currentTile.sequenceType == SequenceType.left270|| currentTile.sequenceType == SequenceType.left180) {
                        target = aimTile.rightLane.position;
                    }
                    if (currentTile.sequenceType == SequenceType.right270|| currentTile.sequenceType == SequenceType.right180) {
                        target = aimTile.leftLane.position;
                    }
                }
            }
            // The vector to the target is kept in a field because OldPhysics, NewPhysics and
            // SlingShot steer their velocity blend toward it.
            move = (target - transform.position);

            // The y of this cross product is positive or negative depending on which side of the
            // nose the target lies, and its size grows with the angle between them. It feeds the
            // steering wheel below.
            Vector3 turnThrust = Vector3.Cross(move.normalized, transform.forward.normalized);

            duckVector = (transform.position - currentTile.transform.position);
            if (currentTile.turnAngle != 0) {
                float aAngle = RSMath.GetAngleY(transform.position-currentTile.origo.position, true);
                float cAngle = RSMath.GetAngleY(currentTile.transform.position-currentTile.origo.position, true);
                float diff = Mathf.Abs(RSMath.FixAngle(aAngle-cAngle));
                // For a 90-degree tile, a car 45 degrees around the origo from the tile's start
                // has progress 0.5.
                tileProgress = Mathf.Abs(diff / currentTile.turnAngle);
            } else {
                Vector3 tileVector = currentTile.endPoint.position - currentTile.transform.position;
                tileProgress = Mathf.Max (0, Mathf.Min (0.99f, Vector3.Dot (duckVector, tileVector.normalized) / tileVector.magnitude));
            }
            // With goalIndex 101, each tile is 1%: tile 50 with progress 0.4 gives 50.4.
            float normProgress = 100f/(GameManager.instance.road.goalIndex-1);
            roadProgress = Mathf.Min(105, (currentTile.indexNumber + tileProgress)*normProgress);

            if (roadContact && state == DuckState.alive) {
                // The wheel adds −0.18 × turn each step and keeps 90% of its value, so it settles
                // near 1.8 times a steady turn input.
                steeringWheel -= 0.18f * turnThrust.y;
                steeringWheel *= 0.9f;

                if (currentTile.turnAngle != 0) {
                    // On turning tiles this is the car's distance from the origo minus the radius
                    // of the tile's start point, negated for negative turns. On straight tiles it
                    // is the offset along the tile's left direction.
                    distanceFromCenter = ((transform.position - currentTile.origo.position).magnitude)-(currentTile.origo.position-currentTile.transform.position).magnitude;
                    if (currentTile.turnAngle<0)
                    {
                        distanceFromCenter = -distanceFromCenter;
                    }
                } else {
                    distanceFromCenter = Vector3.Dot(duckVector, -currentTile.transform.right);
                }
                        
                if (GameManager.instance.newDriftMode) {
                    NewPhysics ();
                } else {
                    OldPhysics ();
                }

                if (!isComputerCar) {
                    if (GameManager.instance.newFeverMode) {
                        SpeedFever();
                    } else {
                        RampFever();
                    }
                }
            }
        }

        // Keeps vertical speed in the goal within ±7.
        if (inGoal) {
            rigidbody.velocity = new Vector3 (rigidbody.velocity.x, Mathf.Clamp (rigidbody.velocity.y, -7f, 7f), rigidbody.velocity.z);
        }

        if (autoPlay)
        {
            // An autoplay car that gains no new tile for 12 seconds is killed, to end a stuck run.
            if (state != DuckState.dead && Time.time - bestRoadIndexTime > 12)
            {
                Debug.Log("Killed duck because it did not get anywhere");
                state = DuckState.dead;
                GameManager.instance.CarDidCrash();
                EndFever();
            }
        }

        if (GameManager.instance.newDriftMode) {
            rigidbody.angularDrag = !roadContact ? 2f : 2.8f;
            if (fever) {
                rigidbody.angularDrag = 3f;
            }
        } else {
            // Old physics sets angular drag only outside a jump, leaving the jump code in control
            // there. Drag is nearly zero when airborne for more than 5 steps, hit or in the hole,
            // so the body can tumble, and 50.1 otherwise to damp spin on the road.
            if(jumpState == JumpState.idle)
                rigidbody.angularDrag = ((framesSinceRoadContact > 5 || state == DuckState.isHit || inHole) ? 0.01f : 50.1f);

            if (inHole) {
                rigidbody.angularDrag = 1;
            }
        }
                   
        // In the hole the rotation is held at the tile's rotation every step.
        if (inHole) {
            transform.eulerAngles = currentTile.transform.eulerAngles;
        }

        // This check covers autoplay players as well, since it is outside the manual-driving
        // branch.
        if (state == DuckState.alive && transform.position.y < -1f && !isComputerCar) {
            if (inGoal && !inHole) {
                inHole = true;
                GameManager.instance.DidEnterHole (this);
            } else if (!inHole) {
                state = DuckState.dead;
                GameManager.instance.CarDidCrash ();
                EndFever ();
            }
        }

        if (state == DuckState.alive && !isComputerCar)
        {
            // The position list is refreshed before the ducklings update, so they read this step's
            // position first.
            posList.Insert(0, transform.position);
            if (posList.Count > 10)
            {
                posList = posList.GetRange(0, 10);
            }
            for (int i = 0; i < ducklings.Count; i++)
            {
                ducklings[i].ManualUpdate();
            }
            // A player holding thrust for over a second with no new best tile for 4 seconds is
            // blown up and crashed.
            if (thrustOn && Time.time - bestRoadIndexTime > 4 && Time.time-thrustOnTimestamp>1)
            {
                Debug.Log("Killed duck because it did not get anywhere");
                state = DuckState.dead;
                HideWithDelay(0.1f);
                HitFloorParticleExplosion(transform.position);
                EndFever();
                GameManager.instance.CarDidCrash();
            }
        }
    }

    /// <summary>
    /// Always clears the tile count. The rest runs only if a rising fever was in progress: stop it,
    /// clear grind animations and star emission, and empty the meter.
    /// </summary>
    void StopRisingFever ()
    {
        feverTileCount = 0;
        if (risingFever) {
            Debug.Log ("rising fever stopped at tile:" + currentTile.indexNumber + " speed:" + speed + " sequence: " + currentTile.sequenceType);
            risingFever = false;
            // Ends a rising fever that never reached full fever, or whose fever ran out while it
            // rose, which resets the props.
            if (!fever) {
                EndFever ();
            }

            anim.SetBool ("GrindLeft", false);
            anim.SetBool ("GrindRight", false);
            ParticleSystem.EmissionModule feverEm = feverStars.emission;
            feverEm.rateOverTime = 0;
            ResetFeverProgress ();
        }
    }

    /// <summary>
    /// Runs the falling start. A ray cast upward from just below the car finds road above it,
    /// meaning the car is under water, and pushes it up with an acceleration proportional to depth.
    /// Each entry into the water raises a count; the second exit gives back colliders and normal
    /// drag and ends falling.
    /// </summary>
    void HandleFalling ()
    {
        RaycastHit hitUp;
        bool isUnderWater = Physics.Raycast(transform.position + new Vector3 (0, -0.1f, 0), Vector3.up, out hitUp, 1f, 1 << layerRoad);
        if (isUnderWater) {
            // Depth 0.2 at a 0.02 s step gives 4.5 × 0.3 / 0.02 = 67.5 units/s² upward, applied as
            // acceleration so mass has no effect.
            Vector3 addedForceUp = 4.5f * (hitUp.distance+0.1f) * Vector3.up / Time.deltaTime;
            rigidbody.AddForce (addedForceUp, ForceMode.Acceleration);

            if (underneathWaterCount == 0) {
                WaterSplash (transform.position);
            }

            if (!underneathWater) {
                underneathWater = true;
                // Drag set on entry grows with entry speed: entering at speed 2 gives 7.
                rigidbody.drag = 3f + 2 * speed;
                underneathWaterCount++;
                EmissionParticles (300);
            }
        } else {
            if (underneathWater) {
                underneathWater = false;
                rigidbody.drag = 3f;
                if (underneathWaterCount > 1) {
                    EnableColliders(true);
                    falling = false;
                    underneathWaterCount = 0;
                    EmissionParticles (0);
                    rigidbody.drag = currentCarProps.drag;
                    GameManager.instance.DidSplash ();
                }
            }
        }
        if (underneathWaterCount > 0) {
            rigidbody.angularDrag = 2.1f;
            // After the first dunk, a torque from the rotation between the car's up and world up
            // turns the car back toward upright while angular drag damps it.
            Quaternion rDif = Quaternion.FromToRotation (transform.up, Vector3.up);
            rigidbody.AddTorque (2 * new Vector3 (rDif.x, rDif.y, rDif.z) * Time.deltaTime);
        }
    }

    /// <summary>
    /// Adjusts an opponent's pace against the player whenever its aim tile advances. paceFactor is
    /// its lead in tiles divided by an estimate of tiles left, corrected by success ratio, level
    /// and place. Catching up sets high thrust and extraSpeed, a big lead drops thrust, and the
    /// middle band scales thrust with success ratio. Bosses, negative places and ratios above 1 are
    /// left as they are.
    /// </summary>
    void UpdateDynamicSpeed()
    {
        if (place>=0 && !isBoss)
        {
            float sRatio = GameManager.instance.playerData.successRatio;
            int roadIndexDiff = roadIndex - GameManager.instance.playerCar.roadIndex;

            // With goalIndex 100 and four enemies this is 25 tiles per place.
            int tileGap = (int)((GameManager.instance.road.goalIndex * 1f) / GameManager.instance.enemyNum);

            int prevPlace = place;
            // An opponent ranked behind the player moves up one place per call.
            if (GameManager.instance.playerCar.place < place)
                place--;

            // Example: goalIndex 100, roadIndex 50 and place 1 give 100 − 50 + 1 − 12 = 39 (the
            // place share uses integer division).
            int tilesLeft = GameManager.instance.road.goalIndex - roadIndex + 1 - (prevPlace * tileGap) / 2;
            // These adjustments add up: a ratio of 0.96 adds 5 tiles and a ratio of 0.35 removes
            // 12.
            if (sRatio > 0.95f) {
                tilesLeft += 2;
            }
            if (sRatio > 0.9f) {
                tilesLeft += 2;
            }
            if (sRatio > 0.85f) {
                tilesLeft++;
            }
            if (sRatio < 0.7f) {
                tilesLeft -= 3;
            }
            if (sRatio < 0.6f) {
                tilesLeft -= 3;
            }
            if (sRatio < 0.5f) {
                tilesLeft -= 3;
            }
            if (sRatio < 0.4f) {
                tilesLeft -= 3;
            }
            // Low levels shrink the estimate by 10 − level, and level 1 loses 10 more, 19 in all.
            if (GameManager.instance.playerData.level < 10) {
                tilesLeft -= 10 - GameManager.instance.playerData.level;
                if (GameManager.instance.playerData.level==1)
                    tilesLeft -= 10;
            }

            float paceFactor = 1f;
            // A 5-tile lead over 39 tiles left gives 0.128, the middle band. With fewer than 5
            // tiles left the factor is fixed at 0.2, and before 20% of the road (less 2 per place)
            // it is 0.1, which means catching up.
            if (tilesLeft >= 5) {
                paceFactor = (roadIndexDiff * 1f) / tilesLeft;
            } else {
                paceFactor = 0.2f;
            }
            if (roadIndex < 0.2f * GameManager.instance.road.goalIndex - prevPlace*2) {
                paceFactor = 0.1f;
            }

            if (GameManager.instance.extraHardLevel && prevPlace == 0 && tilesLeft <= 6 && !GameManager.instance.isBossLevel) {
                paceFactor = 0.1f;
            }

            if (sRatio <=1)
            {
                extraSpeed = 0;
                if (paceFactor < 0.12f) {
                    // Catch-up thrust is 1.55 × ratio − 0.1 per place, or 1.4 − 0.04 per place on
                    // the first 30 tiles, times the base thrustValue.
                    float newThruster = 1.55f * sRatio - prevPlace * 0.1f;
					if (currentTile.indexNumber < 30) {
						newThruster = 1.4f - prevPlace * 0.04f;
					}
                    currentCarProps.thrust = newThruster * carProps.thrustValue + speedFactor * difficulty;
                    extraSpeed = 0.5f;
                    if (sRatio > 0.8f) {
                        extraSpeed += 0.1f;
                    }
                    if (sRatio > 0.9f) {
                        extraSpeed += 0.1f;
                    }

                    if (paceFactor < 0.12f) {
                        extraSpeed += 1.5f;
                    }

                    // Example: ratio 0.95 gives 0.5 + 0.1 + 0.1 + 1.5 = 2.2. Second place of four
                    // scales that by 0.9 + 0.4 × 3/4 = 1.2, giving 2.64.
                    extraSpeed *= 0.9f + 0.4f * (GameManager.instance.enemyNum - prevPlace) * 1f / GameManager.instance.enemyNum;
                } else if (paceFactor > 0.25f) {
                    currentCarProps.thrust = 0.6f;
                    if (GameManager.instance.newDriftMode) {
                        float newThruster = 0.55f - prevPlace * 0.04f;
                        currentCarProps.thrust = newThruster * carProps.thrustValue + speedFactor * difficulty;
                    }

                    extraSpeed = 0;
                } else {
                    float newThruster = 0.8f * sRatio - prevPlace * 0.04f;
                    // Up to level 10 the middle-band thrust is scaled from 0.44 at level 1 up to
                    // 0.8 at level 10.
                    if (GameManager.instance.playerData.level <= 10) {
                        newThruster *= 0.4f + 0.4f * GameManager.instance.playerData.level / 10f;
                    }
                    currentCarProps.thrust = newThruster * carProps.thrustValue + speedFactor * difficulty;
                    extraSpeed = 0;
                }
                return;
            }
        }

    }

    /// <summary>
    /// Applies a thrust change for either kind of car: the on-screen button is updated with the
    /// pointer's x position, the particle rate set (300 for the player and 100 for opponents, a
    /// tenth when off and a tenth again in the air), and the on-time stamped for the stall check.
    /// </summary>
    public void ThrustDidChange(bool tOn)
    {
        ThrustButton.instance.UpdateThrustButton (tOn, Input.mousePosition.x);
        float rateFactor = 1;
        if(!roadContact) {
            rateFactor = 0.1f;
        }
        
        if (tOn) {
            EmissionParticles (rateFactor * (isComputerCar ? 100 : 300));
            thrustOn = true;
            thrustOnTimestamp = Time.time;

            // Thrust pressed in mid-jump turns it into a superjump: no angular damping, an upward
            // and forward push, a strong spin, and the lean correction in Update no longer runs.
            if (jumpState == JumpState.jumping)
            {
                rigidbody.angularDrag = 0;
                rigidbody.AddForce (30 * Vector3.up + 20 * transform.forward, ForceMode.Force);
                rigidbody.angularVelocity = transform.forward * 1000f - transform.right * 1000f;
                lastJumpTime = Time.time;
                jumpState = JumpState.superjumping;
            }


        } else {
            EmissionParticles (0.1f * rateFactor * (isComputerCar ? 100 : 300));
            thrustOn = false;
        }
    }

    /// <summary>
    /// Hiding is delayed with Invoke; UnHide cancels it, so a respawn inside the delay stays
    /// visible.
    /// </summary>
    private void HideWithDelay(float duration)
    {
        Invoke("Hide", duration);
    }

    void Hide()
    {
        models.SetActive(false);
    }

    void UnHide()
    {
        CancelInvoke("Hide");
        models.SetActive(true);
    }

    /// <summary>
    /// A fever pickup fills the meter and starts fever for the player only. The pickup's position
    /// is still readable after Destroy, which takes effect at the end of the frame.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (isComputerCar)
            return;

        if (other.tag == "FeverPickup")
        {
            feverProgress = 1;
            StartFever ();
            Destroy(other.gameObject);
            TriggerFeverPickupParticle(other.gameObject.transform.position);
            if (SettingsButton.vibrateState == VibrateState.on)
            {
                TapticManager.Impact(ImpactFeedback.Heavy);
            }
        }
    }

    /// <summary>
    /// Handles every impact: floor deaths, a hit opponent landing on the road, the player tipping
    /// over, obstacle bounces, and contacts between an opponent and the player, including boss
    /// hits. The car-to-car branch runs on the computer car, so plain rigidbody refers to the
    /// opponent and the player is reached through GameManager.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.layer == layerFloor && state!=DuckState.dead)
        {
            // Touching the floor is fatal only while the current or aim tile is above ground
            // level. The player crash also releases ducklings; opponents may respawn after one
            // second.
            if ((currentTile != null && currentTile.yLevel > 0) || (aimTile != null && aimTile.yLevel > 0)) {
                if (!isComputerCar) {
                    state = DuckState.dead;
                    GameManager.instance.CarDidCrash ();
                    HitFloorParticleExplosion (collision.contacts [0].point);
                    HideWithDelay (0.25f);
                    EmissionParticles (0);
                    EndFever ();
                    ReleaseDucklings ();
                } else {
                    HitFloorParticleExplosion (collision.contacts [0].point);
                    HideWithDelay (0.25f);
                    EmissionParticles (0);
                    state = DuckState.dead;
                    EndFever ();
                    if (GameManager.instance.respawnOpponents) {
                        Invoke ("Respawn", 1f);
                    }
                }
            }
        }

        // A hit opponent that lands back on the road more than 3 steps after the hit vanishes in a
        // water puff.
        if (isComputerCar && collision.gameObject.layer == layerRoad && state==DuckState.isHit && framesSinceHit > 3) {

            Debug.Log("hit road and puff:"+framesSinceHit);
            state = DuckState.dead;
            HitWaterParticleExplosion(transform.position);
            HideWithDelay (0.1f);
            if (GameManager.instance.respawnOpponents) {
                Invoke("Respawn", 1f);
            }
        }

        notUpright = false;
        if (!isComputerCar && collision.gameObject.layer == layerRoad)
        {
            roadContact = true;
            // The player counts as tipped when its up axis has y below 0.3, more than about 72
            // degrees from vertical. It then gets a righting torque and a small lift.
            if (transform.up.y<0.3f && !inGoal) {
                Debug.Log("not upright, try to rotate up");
                // rotate car upright
                Quaternion rDif = Quaternion.FromToRotation(transform.up,Vector3.up);
                rigidbody.AddTorque(1162f * new Vector3(rDif.x,rDif.y, rDif.z)*Time.deltaTime);
                rigidbody.AddForce(5f*Vector3.up);
                notUpright=true;
            }
        }

        if (collision.gameObject.layer == layerObstacle) {
            // Obstacles bounce the car straight away from the contact point at speed 2 and stun it
            // for 30 steps, which suspends thrust.
            Vector3 dir = (transform.position - collision.contacts[0].point).normalized;
            rigidbody.velocity = dir * 2f;
				rigidbody.angularVelocity = Vector3.zero;
            stunned = 30;
            BounceSound();
        }

        if (isComputerCar && collision.gameObject.layer == layerCar)
        {
            float relativeSpeed = collision.relativeVelocity.magnitude;

            Vector3 playerCarToCollisionPointDir = (GameManager.instance.playerCar.transform.position - transform.position).normalized;

            // The player counts as the rammer when its velocity toward this car exceeds a quarter
            // of this car's velocity toward the player.
            bool crash = Vector3.Dot(playerCarToCollisionPointDir, rigidbody.velocity * 0.25f) < Vector3.Dot(-playerCarToCollisionPointDir, GameManager.instance.playerCar.rigidbody.velocity);

            Vector3 playerCarToCollisionPoint = GameManager.instance.playerCar.transform.forward;
            Vector3 playerCarToCollisionPointRight = GameManager.instance.playerCar.transform.right;

            // forwards and rights are the player's forward and right axes, flipped so they point
            // from the player's side toward this opponent.
            Vector3 forwards = -Mathf.Sign(Vector3.Dot(playerCarToCollisionPoint, playerCarToCollisionPointDir.normalized)) * playerCarToCollisionPoint;
            Vector3 rights = -Mathf.Sign(Vector3.Dot(playerCarToCollisionPointRight, playerCarToCollisionPointDir.normalized)) * playerCarToCollisionPointRight;

            if(!isBoss &&  !GameManager.instance.playerCar.fever)
            {
                // Without a ram, a normal opponent gets a small knock of 0.03 × (20 forward + 30
                // right + 10 up), about 1.1 units/s, and is stunned.
                if (!crash)
                {
                    Debug.Log("opponentHitPlayer");     

                    Vector3 vForce = forwards * 20 + rights * 30 + Vector3.up * 10;
                    rigidbody.velocity = vForce * 0.03f;
					rigidbody.angularVelocity = Vector3.zero;
                    stunned = 30;
                    StopCoroutine("AnimateHitColor");
                    StartCoroutine("AnimateHitColor");
                }
                hitExplosionTime = Time.time;
            }

            BounceSound();

            // A hit counts again only for a live car, or more than 60 steps after the last hit.
            if (state == DuckState.alive || framesSinceHit > 60)
            {
                if (!inGoal)
                {
                    if (crash && !isBoss)
                    {

                        // A ram launches the opponent at 0.03 × (50 forward + 100 sideways + 100
                        // up) with matching spin. During player fever, a launch whose horizontal
                        // direction is toward the camera's side is sent straight at the camera at
                        // 7.5 units/s instead.
                        Vector3 vel = forwards * 50f + rights * 100f + Vector3.up * 100;
                        Vector3 v1 = new Vector3(vel.x, 0, vel.z).normalized;

                        Vector3 cameraVel = (CameraScript.instance.mainCamera.position - transform.position).normalized;
                        Vector3 v2 = new Vector3(cameraVel.x, 0, cameraVel.z).normalized;

                        if( Vector3.Dot(v1,v2) >0f && GameManager.instance.playerCar.fever)
                        {
                            vel = cameraVel*250;
                        }


                        rigidbody.velocity = vel*0.03f;
                        rigidbody.angularVelocity = vel * 0.05f;

                        GameManager.instance.AddScoreForComputerCrash(this);
                        hitExplosionTime = Time.time;
                        state = DuckState.isHit;

                    }
                    if (crash)
                    {
                        StopCoroutine("AnimateHitColor");
                        StartCoroutine("AnimateHitColor");
                    }

                    if (SettingsButton.vibrateState == VibrateState.on)
                    {
                        // Haptic strength follows impact speed: medium above 2, light above 0.8,
                        // and light above 0.3 only if this car is still alive.
                        if (relativeSpeed > 2)
                        {
                            TapticManager.Impact(ImpactFeedback.Medium);
                        }
                        else
                            if (relativeSpeed > 0.8)
                        {
                            TapticManager.Impact(ImpactFeedback.Light);
                        }
                        else if (relativeSpeed > 0.3 && state == DuckState.alive)
                        {
                            TapticManager.Impact(ImpactFeedback.Light);

                        }
                    }
                    // Boss contacts shake the camera and count only while the player is not
                    // stunned. A boss hit needs the player behind the boss; any other contact
                    // bounces the player off and stuns it for 30 steps.
                    if (isBoss) {
						CameraScript.instance.shakeCamera(collision.contacts[0].normal * 0.334f);
                        if (GameManager.instance.playerCar.stunned == 0)
                        {
                            if (Vector3.Dot(playerCarToCollisionPointDir, transform.forward) < 0f)
                            {
                                StopCoroutine("AnimateHitColor");
                                StartCoroutine("AnimateHitColor");
                                // Below the hit limit the boss jumps, the player is pushed back
                                // and stunned, and the boss starts a timed run. At the limit the
                                // boss is launched, marked hit and blown up 0.175 s later.
                                bossHits = Mathf.Min(3, bossHits + 1);
                                Debug.Log("boss hit:" + bossHits);

                                Invoke("DuckSound", 0.1f);
                                if (bossHits < GameManager.instance.maxBossHits)
                                {
                                    anim.Play("Boss_Jump");
                                    GameManager.instance.playerCar.rigidbody.AddForce(-10 * GameManager.instance.playerCar.transform.forward, ForceMode.Acceleration);
                                    GameManager.instance.playerCar.stunned = 23;

                                    StartBossRun();
                                    GameManager.instance.AddScoreForBoss(this, false);
                                }
                                if (bossHits == GameManager.instance.maxBossHits)
                                {

                                    rigidbody.AddExplosionForce(200, transform.position + Vector3.down * 0.2f, 0.8f);

                                    hitExplosionTime = Time.time;
                                    state = DuckState.isHit;
                                    HitDuckParticleExplosion(collision.contacts[0].point);
                                    framesSinceHit = 0;
                                    Invoke("BossExplosion", 0.175f);

                                    GameManager.instance.AddScoreForBoss(this, true);
                                }
                            }
                            else
                            {
                                forwards = currentTile.transform.forward;
                                rights = Mathf.Sign(Vector3.Dot(currentTile.transform.right, playerCarToCollisionPointDir.normalized)) * currentTile.transform.right;
                                Vector3 vForce = forwards * 20 + rights * 30 + Vector3.up * 10;
                                GameManager.instance.playerCar.rigidbody.velocity = vForce * 0.05f * 0.75f;
                                GameManager.instance.playerCar.StopCoroutine("AnimateHitColor");
                                GameManager.instance.playerCar.StartCoroutine("AnimateHitColor");
                                GameManager.instance.playerCar.stunned = 30;
                            }

                        }
                    }

                }


            }
        }
    }


    /// <summary>
    /// Spawns a 0.1-scale impact effect at the contact point and a trail parented just behind the
    /// car. Both go into GameManager.instance.particles.
    /// </summary>
    void HitDuckParticleExplosion(Vector3 pos)
    {
        Transform go = Instantiate<GameObject>(PrefabManager.instance.getPrefab("ParticleEffects/Krock")).transform;
        go.transform.position = pos;
        go.localScale = 0.1f * Vector3.one;
        GameManager.instance.particles.Add(go.gameObject);

        Transform trail = Instantiate<GameObject>(PrefabManager.instance.getPrefab("ParticleEffects/Trail")).transform;
        trail.SetParent(transform);
        trail.localScale = 0.1f * Vector3.one;
        trail.eulerAngles = Vector3.zero;
        trail.transform.localPosition = Vector3.back * 0.1f;
        GameManager.instance.particles.Add(trail.gameObject);
    }

    void HitFloorParticleExplosion(Vector3 pos)
    {
        Transform go = Instantiate<GameObject>(PrefabManager.instance.getPrefab("ParticleEffects/Explosion")).transform;
        go.localScale = 0.1f * Vector3.one;

        go.transform.position = pos;
        GameManager.instance.particles.Add(go.gameObject);

        ExploSound();
    }

    void HitWaterParticleExplosion(Vector3 pos)
    {
        Transform go = Instantiate<GameObject>(PrefabManager.instance.getPrefab("ParticleEffects/ExplosionWater")).transform;
        go.localScale = 0.1f * Vector3.one;

        go.transform.position = pos;
        GameManager.instance.particles.Add(go.gameObject);

        ExploSound();
    }


    /// <summary>
    /// The small splash prefab has its own Rigidbody and takes the car's horizontal velocity, so it
    /// moves along with the landing.
    /// </summary>
    void SmallWaterSplash(Vector3 pos)
    {
        Transform go = Instantiate<GameObject>(PrefabManager.instance.getPrefab("ParticleEffects/SmallSplash")).transform;
        Rigidbody rb = go.GetComponent<Rigidbody>();
        var v = rigidbody.velocity;
        v.y = 0;
        rb.velocity = v;
        go.localScale = 1 * Vector3.one;

        rb.position = pos;
        GameManager.instance.particles.Add(go.gameObject);
        duckSource.clip = splashClip;
        duckSource.Play();
    }

    void WaterSplash(Vector3 pos)
    {
        Transform go = Instantiate<GameObject>(PrefabManager.instance.getPrefab("ParticleEffects/Splash")).transform;
        go.localScale = 0.8f * Vector3.one;

        go.transform.position = pos;
        GameManager.instance.particles.Add(go.gameObject);
        duckSource.clip = splashClip;
        duckSource.Play();
    }

    void TriggerFeverPickupParticle(Vector3 pos)
    {
        Transform go = Instantiate<GameObject>(PrefabManager.instance.getPrefab("ParticleEffects/FeverParticle")).transform;
        go.localScale = 0.8f * Vector3.one;
        go.transform.position = pos;
        GameManager.instance.particles.Add(go.gameObject);
    }

    /// <summary>
    /// Fades the emission colour of every renderer material from white to black over 0.8 s with an
    /// ease-out, then sets black exactly. It first ends any respawn blink so the renderer is
    /// visible.
    /// </summary>
    IEnumerator AnimateHitColor()
    {
        StopRespawnColor();
        Color startColor = Color.white;
        Color endColor = Color.black;

        float duration = 0.8f;
        float elapsedTime = 0;

        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            elapsedTime = Mathf.Min(duration, elapsedTime);
            for (int i = 0; i < rend.materials.Length; i++)
            {
                rend.materials[i].SetColor("_EmissionColor", RSLerp.EaseOutCubic(startColor, endColor, elapsedTime, duration));
            }
            yield return new WaitForEndOfFrame();
        }
        for (int i = 0; i < rend.materials.Length; i++)
        {
            rend.materials[i].SetColor("_EmissionColor", endColor);
        }
    }


    void AddRewardForDrifting(float duration)
    {

        if (isComputerCar)
            return;
    }

    /// <summary>
    /// Qualifying tiles highlighted in the current rising fever, compared with the tile target in
    /// RampFever.
    /// </summary>
    int feverTileCount;
    /// <summary>
    /// Round-robin index into feverSources, so consecutive fever sounds can overlap on different
    /// sources.
    /// </summary>
    int feverSourceIndex;
    /// <summary>
    /// Last pitch step played, so each clip plays once per step.
    /// </summary>
    int lastFeverIndex;
    /// <summary>
    /// Index of the first tile of the sequence that last triggered fever, found as tile index minus
    /// sequence index, and −1 after setup. Tiles of that same sequence cannot build a new fever.
    /// </summary>
    int feverSequenceIndex;
    public AudioSource[] feverSources;
    public AudioClip[] feverClips;
    public AudioClip feverClip;
    public AudioSource feverSource;

    public AudioSource bubbleSource;
    public AudioSource bubbleLoopSource;
    public AudioSource bounceSource;
    public AudioSource poffSource;
    public AudioSource duckSource;

    public AudioClip[] bubbleClips;
    public AudioClip[] bounceClips;
    public AudioClip[] poffClips;
    public AudioClip[] duckClips;
    public AudioClip jumpClip, splashClip;

    float curveStartTime;
    float slingStartTime;
    bool feverPressed;
    bool slingPressed;
    float newTurn;
    /// <summary>
    /// Vector from the car to this step's steering target, written in FixedUpdate before the
    /// physics methods use it.
    /// </summary>
    Vector3 move;
    Vector3 duckVector;
    /// <summary>
    /// Signed offset from the tile's centre line or arc, positive to the left on straight tiles.
    /// OldPhysics and RampFever read it.
    /// </summary>
    public float distanceFromCenter;

    /// <summary>
    /// Runs one 2.5-second fever, one iteration per physics step. Tuning jumps to the fever values
    /// and eases back toward the props from before the streak: dv starts at 4.5 and shrinks by 4.5%
    /// per step. With pre-fever thrustValue 1 and fever 1.9, the first step gives 1 + 4.5 × 0.9 =
    /// 5.05, and after 50 steps dv is about 0.45, giving about 1.4. Ambient light falls from 3 to
    /// 1, and EndFever runs when the time is up.
    /// </summary>
    IEnumerator CountDownFever_CR()
    {
        float totalTime = 2.5f;
        if (SettingsButton.vibrateState == VibrateState.on)
        {
            TapticManager.Impact(ImpactFeedback.Heavy);
        }

        if (!fever) {
            fever = true;
                // Restarting the coroutine while in fever extends it, but preFeverProps stays from
                // the first start so the ease aims at the same values.
                feverFromIndex = currentTile.indexNumber;
            preFeverProps = currentCarProps;
            Debug.Log ("Start fever with duration:" + totalTime);
        } else {
                feverFromIndex = currentTile.indexNumber;
            Debug.Log ("Extend fever, total time:" + totalTime);
        }

        float elapsedTime = 0;
        Debug.Log ("Fever, thrustValue from:" + carFeverProps.thrustValue + "to:" + currentCarProps.thrustValue);
        Debug.Log ("Fever, followRoad from:" + carFeverProps.followRoad + "to:" + currentCarProps.followRoad);
        // Kept from before the first fever props replaced currentCarProps, so an extended fever
        // eases toward the same values.
        float toThrustValue = preFeverProps.thrustValue;
        float toFR = preFeverProps.followRoad + 0.03f;
        currentCarProps = carFeverProps.Clone();
        currentCarProps.thrust = currentCarProps.thrustValue + speedFactor * difficulty;
        float dv = 4.5f;
        while (elapsedTime < totalTime)
        {
            elapsedTime += Time.deltaTime;
            elapsedTime = Mathf.Min(elapsedTime, totalTime);
            float progress = elapsedTime / (totalTime);

            RenderSettings.ambientIntensity = 1f + 2f * (1f-progress);
            float newThrustValue = toThrustValue + dv * (carFeverProps.thrustValue - toThrustValue);
            // dv shrinks between the thrust and followRoad updates, so followRoad uses the already
            // reduced factor.
            dv *= 0.955f;
            currentCarProps.thrust =  newThrustValue + speedFactor * difficulty;
            currentCarProps.followRoad = toFR + dv * 
                (carFeverProps.followRoad - toFR);

            // After WaitForFixedUpdate, Time.deltaTime reports the fixed step, so the 2.5 s counts
            // physics time.
            yield return new WaitForFixedUpdate();
        }
        if (fever) {
            Debug.Log ("fever mode is done at tile:" + currentTile.indexNumber);
            fever = false;
        } else {
            Debug.Log ("fever mode is done but fever was already stopped at tile:" + currentTile.indexNumber);
        }


        EndFever ();
    }

    /// <summary>
    /// Starts or extends the player's fever. It lights the fever ramp from the current tile forward
    /// through every tile with hasFever, restarts the countdown coroutine, and switches on the
    /// trail, the burst, the star emission and the fever materials.
    /// </summary>
    public void StartFever ()
    {
        if (isComputerCar) {
            return;
        }

        feverCount++;
        RoadTile t;
        t = currentTile;
        while (t.hasFever) {
            t.feverRamp.HighlightSection (1, true);
            t = t.nextTile;
        }
        TriggerFeverPickupParticle (transform.position);
        feverTileCount = 0;

        feverSource.Play ();
        StopCoroutine ("CountDownFever_CR");
        StartCoroutine ("CountDownFever_CR");
        anim.SetBool ("GrindLeft", false);
        anim.SetBool ("GrindRight", false);
        GameManager.instance.didGetFever ();

        CameraScript.instance.shakeCamera (transform.forward);
        RenderSettings.ambientIntensity = 3.2f;
        if (SettingsButton.vibrateState == VibrateState.on) {
            TapticManager.Impact (ImpactFeedback.Heavy);
        }
        feverTrail.Clear ();
        feverTrail.gameObject.SetActive (true);
        feverParty.Emit (200);
        ParticleSystem.EmissionModule feverEm = feverStars.emission;
        feverEm.rateOverTime = 40;
        rend.materials = feverMaterials;

        GameManager.instance.StartFever ();
    }

    /// <summary>
    /// Ends fever visuals for the player. Props return to the base clone with level tweaks and the
    /// meter is cleared only when no rising fever is counting, so a rising streak is not wiped.
    /// </summary>
    public void EndFever ()
    {
        if (isComputerCar) {
            return;
        }
        Debug.Log ("end fever");
        StopCoroutine ("CountDownFever_CR");
        RenderSettings.ambientIntensity = 1f;
        feverTrail.gameObject.SetActive (false);
        rend.materials = duckMaterials;
        ParticleSystem.EmissionModule feverEm = feverStars.emission;
        feverEm.rateOverTime = 0;
        if (!risingFever) {
            currentCarProps = carProps.Clone ();
            SetupCarPropsForLevel (GameManager.instance.playerData.level);
            currentCarProps.followRoad = carProps.followRoad;
            ResetFeverProgress ();
        }
    }

    /// <summary>
    /// Cycles feverMaterials[0] through feverColors, once around every 0.25 s, blending between
    /// neighbours. Every fever slot refers to that one material, so all slots change together.
    /// </summary>
    IEnumerator FeverColor_CR()
    {
        float elapsedTime = 0;
        float loopTime = 0.25f;
        while (true) {
            elapsedTime += Time.deltaTime;
            float indexF = feverColors.Length * elapsedTime / loopTime % feverColors.Length;
            int index1 = Mathf.FloorToInt (indexF) % feverColors.Length;
            float progress = indexF - index1;
            int index2 = (index1 + 1) % feverColors.Length;
            feverMaterials [0].color = RSLerp.LinearTween (feverColors [index1], feverColors [index2], progress, 1f);
            yield return new WaitForEndOfFrame ();
        }
    }

    /// <summary>
    /// Gives the boss a fast run after a hit and schedules EndBossRun. The time is −1 + (goalIndex
    /// − 5) / 9 × success ratio seconds: goalIndex 50 at ratio 0.9 gives 3.5 s, and level 5 then
    /// takes off 1.5. CancelInvoke keeps only one end pending.
    /// </summary>
    public void StartBossRun()
    {
        Debug.Log("StartBossRun");
        savedDifficulty = difficulty;
        currentCarProps = carBossProps.Clone();
        currentCarProps.thrust = 2.7f + speedFactor * difficulty;
        currentCarProps.followRoad = 0.12f;

        extraSpeed = 0.7f;
        float ratio = GameManager.instance.playerData.successRatio;

        float bossTime = -1 + (GameManager.instance.road.goalIndex-5) / 9f * ratio;
        if (GameManager.instance.playerData.level == 5)
        {
            bossTime -= 1.5f;
        }
        if (GameManager.instance.playerData.level == 9)
        {
            bossTime -= 1.8f;
        }
        if (GameManager.instance.playerData.level == 39)
        {
            bossTime -= 1.2f;
        }

        Debug.Log("Boss run:" + bossTime + " seconds");
        CancelInvoke("EndBossRun");
        Invoke("EndBossRun",bossTime);

    }

    /// <summary>
    /// Returns the boss to cruising: difficulty restored, fresh boss props, thrust 0.75 + 0.5 ×
    /// difficulty and followRoad 0.07.
    /// </summary>
    public void EndBossRun()
    {
        Debug.Log("EndBossRun");
        difficulty = savedDifficulty;
        SetupBossProps();
        currentCarProps = carBossProps.Clone();
        currentCarProps.thrust = 0.75f + 0.5f * difficulty;
        currentCarProps.followRoad = 0.07f;

        extraSpeed = 0;
    }


    /// <summary>
    /// Kills the boss with an explosion parented to it and hides the model 0.1 s later.
    /// </summary>
    public void BossExplosion()
    {
        state = DuckState.dead;
        Transform go = Instantiate<GameObject>(PrefabManager.instance.getPrefab("ParticleEffects/Explosion")).transform;
        go.localScale = 0.1f*Vector3.one;
        ExploSound();
        go.transform.SetParent(transform);
        go.transform.localPosition = Vector3.zero;
        GameManager.instance.particles.Add(go.gameObject);
        HideWithDelay(0.1f);
    }

    void OnDisable()
    {
        if (!isComputerCar)
            Debug.Log("OnDisable called");
    }

    /// <summary>
    /// Plays a random bounce clip, different from the last one, unless one is already playing.
    /// </summary>
    public void BounceSound()
    {
        if(!bounceSource.isPlaying)
        {
            AudioClip clip = bounceSource.clip;
            while (clip == bounceSource.clip)
                clip = bounceClips[UnityEngine.Random.Range(0, bounceClips.Length)];
            bounceSource.clip = clip;
            bounceSource.Play();
        }
    }


    public void ExploSound()
    {
        if (!poffSource.isPlaying)
        {
            AudioClip clip = poffSource.clip;
            while (clip == poffSource.clip)
                clip = poffClips[UnityEngine.Random.Range(0, poffClips.Length)];
            poffSource.clip = clip;
            poffSource.Play();
        }
    }


    /// <summary>
    /// Bosses play the clip for their hit count (hits start at 1, giving index 0); other cars pick
    /// a random clip different from the last one.
    /// </summary>
    public void DuckSound()
    {
        if (!duckSource.isPlaying)
        {
            AudioClip clip = duckSource.clip;
            if (isBoss) {
                clip = duckClips[bossHits - 1];
            }
            else {
                while (clip == duckSource.clip)
                    clip = duckClips[UnityEngine.Random.Range(0, duckClips.Length)];
            }
            duckSource.clip = clip;
            duckSource.Play();
        }
    }

    /// <summary>
    /// Yaws the body by steeringWheel, scaled by turn tuning and by speed with a floor (1.25 for
    /// the player, 0.35 for computer or autoplay cars). It then blends velocity toward the target:
    /// velocity becomes (1 − fr) × velocity + fr × speed toward move. With fr 0.05, 5% of the
    /// heading moves toward the target each step while speed stays roughly the same.
    /// </summary>
    void OldPhysics ()
    {
		if (!isComputerCar && lastTile.hasArrow) {
			TipManager.instance.ShowMiniTip (TipType.slowdown);
		}


        // OLD PHYSICS
        if (!isComputerCar && (currentTile.sequenceType == SequenceType.left270 || currentTile.sequenceType == SequenceType.right270 || currentTile.sequenceType == SequenceType.left180 || currentTile.sequenceType == SequenceType.right180 || currentTile.sequenceType == SequenceType.fever || currentTile.sequenceType == SequenceType.feverLeft || currentTile.sequenceType == SequenceType.feverRight)) {
            // On the player's turn and fever sequences, followRoad is raised or lowered by
            // sequence position and thrust, and speed is cut to 98.7% per step on 180 and 270
            // turns. The final velocity is then set to that speed along the blended direction.
            if (currentTile.turnAngle != 0) {
                newTurn = steeringWheel * Time.deltaTime * (thrustOn ? currentCarProps.turnCar1 + -0.5f : currentCarProps.turnCar0) * 20f * Mathf.Max (speed, (isComputerCar || autoPlay ? 0.35f : 1.25f));
                Quaternion rot = Quaternion.Euler (new Vector3 (0, newTurn, 0));
                rigidbody.MoveRotation (rigidbody.rotation * rot);
                float fr = currentCarProps.followRoad;
                if (currentTile.sequenceType == SequenceType.left180 || currentTile.sequenceType == SequenceType.right180) {
                    fr += (currentTile.sequenceIndex > 2 && currentTile.sequenceIndex < 4 && thrustOn ? 0.005f : 0.025f);
                }
                if (currentTile.sequenceType == SequenceType.left270 || currentTile.sequenceType == SequenceType.right270) {
                    // Example: base fr 0.05 on a 270 at sequence index 5 with thrust gives 0.05 +
                    // 0.02 − 0.055 = 0.015, then + 0.025 outside fever and rising fever, for 0.04.
                    fr += 0.02f - (currentTile.sequenceIndex > 4 && currentTile.sequenceIndex < 7 && thrustOn ? 0.055f : 0);
                    if (fever) {
                        if (currentTile.sequenceIndex >= 4) {
                            fr += 0.035f;
                        }
                    } else if (currentTile.sequenceIndex >= 4 && !risingFever) {
                        fr += 0.020f + 0.005f;
                    }
                }
                Vector3 vel = rigidbody.velocity;
                if (currentTile.sequenceType == SequenceType.left180 || currentTile.sequenceType == SequenceType.right180) {
                    vel = (1f - fr) * rigidbody.velocity + fr * speed * move.normalized;
                    speed *= 0.987f;
                }
                if (currentTile.sequenceType == SequenceType.left270 || currentTile.sequenceType == SequenceType.right270) {
                    vel = (1f - fr) * rigidbody.velocity + fr * speed * move.normalized;
                    if (Mathf.Abs (distanceFromCenter) > 0.15f) {
                        // Past index 4 of a 270, staying more than 0.15 off the arc keeps speed at
                        // 99.9% instead of 98.7%.
                        speed *= 0.987f + (currentTile.sequenceIndex > 4 ? 0.012f : 0);
                    } else {
                        speed *= 0.987f;
                    }
                }
                rigidbody.velocity = speed * vel.normalized;
            } else {
                newTurn = steeringWheel * Time.deltaTime * currentCarProps.turnCar0 * 20f * Mathf.Max (speed, (isComputerCar || autoPlay ? 0.35f : 1.25f));
                Quaternion rot = Quaternion.Euler (new Vector3 (0, newTurn, 0));
                rigidbody.MoveRotation (rigidbody.rotation * rot);
                float fr = currentCarProps.followRoad;
                fr += 0.005f;
                // On the last three tiles before the goal the player's follow strength is fixed at
                // 0.07.
                if (!isComputerCar && aimTile.indexNumber >= GameManager.instance.road.goalIndex - 3) {
                    fr = 0.07f;
                }
                Vector3 vel = (1f - fr) * rigidbody.velocity + fr * speed * move.normalized;
                rigidbody.velocity = vel;
            }
        } else {
            newTurn = steeringWheel * Time.deltaTime * (thrustOn ? currentCarProps.turnCar1 : currentCarProps.turnCar0) * 20f * Mathf.Max (speed, (isComputerCar || autoPlay ? 0.35f : 1.25f));
            Quaternion rot = Quaternion.Euler (new Vector3 (0, newTurn, 0));
            rigidbody.MoveRotation (rigidbody.rotation * rot);
            float fr = currentCarProps.followRoad;
            if (!isComputerCar && aimTile.indexNumber >= GameManager.instance.road.goalIndex - 3) {
                fr = 0.07f;
            }
            Vector3 vel = (1f - fr) * rigidbody.velocity + fr * speed * move.normalized;
            rigidbody.velocity = vel;
        }


        // Grind tiles set the grind animation by turn direction and push the car outward from the
        // turn's origo with a unit force.
        if (currentTile.roadType == RoadType.sr3 || currentTile.roadType == RoadType.sl3) {
            anim.SetBool ("GrindLeft", currentTile.turnAngle > 0);
            anim.SetBool ("GrindRight", currentTile.turnAngle < 0);
            Vector3 dir = (transform.position - currentTile.origo.position).normalized * 1;
            rigidbody.AddForce (dir);
        } else {
            if (!isComputerCar) {
                if (currentTile.turnAngle != 0 && thrustOn) {
                    anim.SetBool ("GrindLeft", currentTile.turnAngle > 0);
                    anim.SetBool ("GrindRight", currentTile.turnAngle < 0);
                } else {
                    anim.SetBool ("GrindLeft", false);
                    anim.SetBool ("GrindRight", false);
                }
            }
        }
    }

    /// <summary>
    /// Steers by a force toward the target applied slightly ahead of the centre of mass, so it
    /// turns the body as well as pulling it. Velocity is then blended toward the target, and the
    /// body is turned to face the end of the tile after aimTile, about the last road normal. Speed
    /// 2 while running gives force 0.15 × 2.8 = 0.42.
    /// </summary>
    void NewPhysics ()
    {  
        // GRIP
        float bias = 0.08f;
        float driftForceFactor = GameManager.instance.state == GameManager.GameState.running ? 0.8f : 0;
        if (isBoss) {
            bias = 0.2f;
        }
        if (stunned <= 0) {
			// bias is how far ahead of the centre the force acts: 0.08 normally and 0.2 for the
			// boss.
			rigidbody.AddForceAtPosition (0.15f * (driftForceFactor + speed) * move.normalized, transform.position + bias * transform.forward);
        }
        float fr = currentCarProps.followRoad;
        if (!isComputerCar && aimTile.indexNumber >= GameManager.instance.road.goalIndex - 3) {
            fr = fr + 0.02f;
        }
        // For the player outside fever with the old fever mode, fast thrust through 270 and 180
        // turns sets follow strength from a per-index table. Late in a 180 the car is also pulled
        // toward the following tile.
        if (!isComputerCar && !fever && !GameManager.instance.newFeverMode) {
            if (currentTile.sequenceType == SequenceType.right270 || currentTile.sequenceType == SequenceType.left270) {
                if (aimTile.sequenceIndex >= 0 && thrustOn && speed > 1.7f) {
                    if (risingFever || currentTile.sequenceIndex <= 6) {
                        switch (aimTile.sequenceIndex) {
                            case 2:
                                fr = 0.04f;
                                break;
                            case 3:
                                fr = 0.035f;
                                break;
                            case 4:
                                fr = 0.025f;
                                break;
                            case 5:
                                fr = 0.022f;
                                break;
                            case 6:
                                fr = 0.022f;
                                break;
                            default:
                                fr = 0.022f;
                                break;
                        }
                    }

                }
            }
            if (aimTile.sequenceType == SequenceType.right180 || aimTile.sequenceType == SequenceType.left180) {
                if (aimTile.sequenceIndex >= 0 && aimTile.sequenceIndex >= 0 && thrustOn && speed > 1.5f) {

                    if (risingFever || currentTile.sequenceIndex <= 2) {
                        switch (aimTile.sequenceIndex) {
                            case 0:
                                fr = 0.032f;
                                break;
                            case 1:
                                fr = 0.03f;
                                break;
                            case 2:
                                fr = 0.04f;
                                break;
                            case 3:
                                fr = 0.03f;
                                break;
                            case 4:
                                fr = 0.02f;
                                break;
                            default:
                                fr = 0.025f;
                                break;
                        }
                    }
				}

				if (thrustOn && currentTile.sequenceIndex >= 4)
				{
					// Needs aimTile.nextTile, as does the facing code below.
					Vector3 dir = aimTile.nextTile.endPoint.position - transform.position;
					rigidbody.AddForce(3f * dir.normalized, ForceMode.Acceleration);
				}
			}
        }

        Vector3 vel = (1f - fr) * rigidbody.velocity + fr * speed * move.normalized;
        rigidbody.velocity = vel;

        // make car face forwards
        if (!inGoal && state == DuckState.alive) {
            Vector3 forwardsNoY = transform.forward;
            forwardsNoY.y = 0;
            // myAngle and driftAngle record the facing and the slip between motion and facing
            // before the rotation is replaced; DriftFever reads driftAngle.
            myAngle = RSMath.GetAngleY (forwardsNoY.normalized, true);
            float velocityAngle = RSMath.GetAngleY (rigidbody.velocity, true);
            driftAngle = RSMath.FixAngle (velocityAngle - myAngle);
            float aimAngle = RSMath.GetAngleY (aimTile.nextTile.endPoint.position - transform.position, true);
            rigidbody.MoveRotation (Quaternion.AngleAxis (aimAngle, roadNormal));
        }
    }

    /// <summary>
    /// Sling steering: while the pointer is held on a turning tile, follow strength eases from half
    /// to double followRoad over 1.5 s and the target speed doubles. A new press restarts the
    /// timing, and a release or a straight tile cancels it.
    /// </summary>
    void SlingShot()
    {
        float thrustAngle = speed;
        float fr = currentCarProps.followRoad;

        if (currentTile.turnAngle != 0)
        {
            if (MouseManager.mouseButtonDown)
            {

                slingPressed = true;
                slingStartTime = Time.time;
            }
            else if (MouseManager.mouseButton)
            {
                if (slingPressed)
                {
                    float slingTime = 1.5f;
                    float st = Mathf.Min(Time.time-slingStartTime,slingTime);
                    fr = RSLerp.EaseInOut(currentCarProps.followRoad*0.5f, currentCarProps.followRoad*2, st,slingTime);
                    thrustAngle *= 2;
                }
            }
            else
            {
                slingPressed = false;
            }
        }
        else
        {
            slingPressed = false;
        }

        Vector3 vel = (1f - fr) * rigidbody.velocity + fr * thrustAngle * move.normalized;
        rigidbody.velocity = vel;
    }

    /// <summary>
    /// Builds fever from driving ramps on fever tiles. A tile qualifies when the car is more than
    /// perfectMinimumRadius off centre or within 0.1 of the ramp's centre line. Highlighted tiles
    /// add to the count; the target is 50 tiles by default, 15 on fever sequences, 20 on 180s and
    /// 25 on 270s. Reaching it starts fever, and leaving qualifying tiles stops the rising fever.
    /// </summary>
    void RampFever()
    {
        if (currentTile.hasFever) {
            int tilesToFever = 50;
            float tileOffset = 1;
            if (currentTile.sequenceType == SequenceType.fever || currentTile.sequenceType == SequenceType.feverRight || currentTile.sequenceType == SequenceType.feverLeft) {
                tilesToFever = 15;
                if (currentTile.feverRamp != null) {
                    Vector3 d = currentTile.feverRamp.transform.position - transform.position;
                    tileOffset = Mathf.Abs (Vector3.Dot (currentTile.feverRamp.transform.right, d));
                }
            }
            if (currentTile.sequenceType == SequenceType.left180 || currentTile.sequenceType == SequenceType.right180) {
                tilesToFever = 20;
            }
            if (currentTile.sequenceType == SequenceType.left270 || currentTile.sequenceType == SequenceType.right270) {
                tilesToFever = 25;
            }

            if (Mathf.Abs (distanceFromCenter) > currentCarProps.perfectMinimumRadius || tileOffset < 0.1f) {

                if (currentTile.feverRamp != null && roadContact) {
                    // HighlightSection reports how many tiles it newly lit. They count only
                    // outside the sequence that last triggered fever.
                    int addedTiles = currentTile.feverRamp.HighlightSection (tileProgress, risingFeverFromIndex < currentTile.indexNumber);
                    if (feverSequenceIndex != currentTile.indexNumber - currentTile.sequenceIndex && addedTiles>0) {
                        feverTileCount+=addedTiles;
                        feverSourceIndex++;
                        AudioSource s = feverSources[feverSourceIndex % feverSources.Length];
                        // Rising pitch step: with 8 clips and a target of 15, a count of 6 gives
                        // floor(8 × 6 / 15) = 3; min keeps a full count on the last clip.
                        int newFeverIndex = Mathf.FloorToInt (1f*feverClips.Length * feverTileCount / tilesToFever);
                        if (newFeverIndex != lastFeverIndex) {
                            lastFeverIndex = newFeverIndex;
                            s.clip = feverClips [Mathf.Min (newFeverIndex, feverClips.Length - 1)];
                               s.Play ();
                        }
                    }
                }

                if (feverSequenceIndex != currentTile.indexNumber - currentTile.sequenceIndex) {
                    // The first qualifying step only marks the fever as rising; haptics and the
                    // meter start on the following steps.
                    if (!risingFever) {
                        risingFever = true;
                        risingFeverFromIndex = currentTile.indexNumber;
                        Debug.Log ("rising fever at tile:" + currentTile.indexNumber + " speed:" + speed + " sequence: " + currentTile.sequenceType);
                        ParticleSystem.EmissionModule feverEm = feverStars.emission;
                        feverEm.rateOverTime = 10;
                    } else {
                        if (SettingsButton.vibrateState == VibrateState.on) {
                            if (Time.time > lastHaptic + 0.07f) {
                                TapticManager.Impact (ImpactFeedback.Light);
                                lastHaptic = Time.time;
                            }
                        }

                        FeverMeterScript.instance.SetProgress (1f * feverTileCount / tilesToFever);


                        if (feverTileCount >= tilesToFever) {
                            feverSourceIndex++;
                            AudioSource s = feverSources[feverSourceIndex % feverSources.Length];
                            s.clip = feverClip;
                            s.Play ();
                            if (!fever) {
                                StartFever ();
                                Debug.Log ("enter fever mode on tile:" + currentTile.indexNumber + " speed:" + speed + " sequence: " + currentTile.sequenceType);
                                // Recording the triggering sequence stops the rest of that
                                // sequence from building another fever.
                                feverSequenceIndex = currentTile.indexNumber - currentTile.sequenceIndex;
                                risingFeverFromIndex = currentTile.indexNumber;
                            } else {
                                Debug.Log ("fever triggered while having fever at tile:" + currentTile.indexNumber);
                                feverSequenceIndex = currentTile.indexNumber - currentTile.sequenceIndex;
                                risingFeverFromIndex = currentTile.indexNumber;
                                StartFever ();
                            }
                        }
                    }
                }
            } else {
                    StopRisingFever();
            }
        } else {
            StopRisingFever ();
        }
    }

    /// <summary>
    /// Stores progress and shows it on the meter; reaching exactly 1 outside fever starts one.
    /// Callers clamp the value, so 1 can be reached.
    /// </summary>
    void SetFeverProgress(float progress)
    {
        feverProgress = progress;
        FeverMeterScript.instance.SetProgress(feverProgress);
        if (!fever && feverProgress==1) {
            StartFever ();
        }
    }

    /// <summary>
    /// Clears both fever counters and the meter, so tile-based and speed-based progress restart
    /// together.
    /// </summary>
    void ResetFeverProgress()
    {
        feverTileCount = 0;
        feverProgress = 0;
        FeverMeterScript.instance.Reset ();
    }

    /// <summary>
    /// Fever meter fraction 0..1 used by the speed and drift modes.
    /// </summary>
    float feverProgress;
    float feverAdd;
    float driftAngle;
    public float myAngle;
    /// <summary>
    /// Multiplier on difficulty added to thrust; every setup branch sets it to 0.1.
    /// </summary>
    float speedFactor = 0.1f;
    /// <summary>
    /// Normal of the last road hit within contact range. NewPhysics turns the body about it.
    /// </summary>
    public Vector3 roadNormal;

    /// <summary>
    /// Adds fever from drifting with thrust: a slip of 25 to 90 degrees maps to 0..1, adding up to
    /// 0.02 per step, so 57.5 degrees adds 0.01. With nothing added and no fever, progress drains
    /// 0.002 per step.
    /// </summary>
    private void DriftFever ()
    {
        float driftFactor = 0;
        feverAdd = 0f;

        if (thrustOn) {
            float angleLow = 25f;
            float angleHigh = 90f;
            driftFactor = Mathf.Clamp01((Mathf.Abs (driftAngle) - angleLow) / (angleHigh - angleLow));
			feverAdd = driftFactor * 0.02f;
        }
        if (!fever && feverAdd == 0f) {
            feverAdd = Mathf.Max (-0.005f, feverAdd - 0.002f);
        }
        SetFeverProgress (Mathf.Clamp01 (feverProgress + feverAdd));
    }

    /// <summary>
    /// Adds 0.0015 × speed − 0.001 per step with thrust on. Speed 2 adds 0.002, filling the meter
    /// from empty in 500 steps, 10 s at 50 Hz. Below about 0.67 nothing is added, and outside fever
    /// the meter drains 0.001 per step.
    /// </summary>
    private void SpeedFever ()
    {
        
        feverAdd = 0f;
        if (thrustOn) {
            feverAdd = Mathf.Max(0, rigidbody.velocity.magnitude * 0.0015f - 0.001f);
        }
        if (!fever && feverAdd == 0f) {
            feverAdd = Mathf.Max (-0.005f, feverAdd - 0.001f);
        }
        SetFeverProgress (Mathf.Clamp01 (feverProgress + feverAdd));
	}

    /// <summary>
    /// Time of the last superjump, set by ThrustDidChange.
    /// </summary>
    float lastJumpTime;
    /// <summary>
    /// Highest road distance seen in the current jump. The lean correction eases from the rotation
    /// saved at that peak.
    /// </summary>
    float lastJumpHeight;
    public int duckIndex;
    float staycolliderTime;
    Collider stayCollider;
}
