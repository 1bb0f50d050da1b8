/*
 * Builds a track at run time from road tile prefabs, snapping each new tile to the end point of
 * the one before it, then works out driving lanes, poles, decorations, arrows and ducklings from
 * the finished list. GenerateRoad runs a seeded loop: AssignRandomTile fills currentTileInfo with
 * a run of straights or curves or starts a scripted Sequence, physics probes on the Road and
 * SafeArea layers reject overlapping placements, and RemoveLastTile backtracks when the road gets
 * stuck. BuildCustomRoadWithTiles places the same kinds of tiles from a list of names instead.
 * Both builds share roadList, lastTile, currentTileInfo, currentSequence and goalIndex, and both
 * end by calling MakeOptimalLane, DecorateRoad and SetupDucklings in that order. Awake must have
 * loaded the prefabs before either build runs.
 */
using System.Collections.Generic;
using UnityEngine;


public class RoadScript : MonoBehaviour
{
    /// <summary>
    /// Ground object. Its y is the height given to every decoration, its position is the centre
    /// that decorations must keep a minimum distance from, and CreateAndAddTile moves it under the
    /// goal area.
    /// </summary>
    public GameObject floor;
    /// <summary>
    /// Shared material whose colour is set from the current colour theme at the start of each
    /// build, so every renderer using it changes colour together.
    /// </summary>
    public Material sideMaterial;
    public Material floorMaterial;
    /// <summary>
    /// Its four confetti emitters are moved beside the finish-line poles by AddPoleAtTile when
    /// poles are placed on the fi1 tile.
    /// </summary>
    public ConfettiScript confetti;

    [HideInInspector]
    public List<RoadTile> roadList;
    [HideInInspector]
    public RoadTile firstTile;
    [HideInInspector]
    public RoadTile lastTile;
    [HideInInspector]
    public int goalIndex;
    [HideInInspector]
    public int startIndex;

    [HideInInspector]
    public TileInfo currentTileInfo;

    [HideInInspector]
    public RoadComplexity roadComplexity;

    /// <summary>
    /// Running total of StreamScript scale.y values. Each stream tile is given the total reached so
    /// far, so consecutive stream segments carry on from one another.
    /// </summary>
    float streamProgress = 0f;

    /// <summary>
    /// One loaded prefab per RoadType name. CreateAndAddTile indexes this list by the RoadType
    /// value.
    /// </summary>
    List<Object> prefabs = new List<Object>();

    /// <summary>
    /// Scripted tile recipe being emitted. While it is non-null the loop takes tiles from it
    /// instead of asking AssignRandomTile.
    /// </summary>
    Sequence currentSequence;

    /// <summary>
    /// roadLength minus 4. Once lastTile.indexNumber reaches minRoadLength - 3,
    /// AssignCurveAfterStraight steers the heading back toward 45 degrees so the goal sequence can
    /// start.
    /// </summary>
    int minRoadLength;

    private int layerRoad;
    private int layerFence;
    private int layerSafeArea;
    /// <summary>
    /// Bits for the Road and SafeArea layers. Every placement probe uses this mask, so the probes
    /// only see tiles and safe areas already built.
    /// </summary>
    private int layerMask;
    private Object decorationPole;

    /// <summary>
    /// Maps a decoration prefab name to the decorationList indices of its placed copies.
    /// AddDecorationAtTile reads it to group new copies near existing ones.
    /// </summary>
    Dictionary<string, List<int>> decorationCrowds = new Dictionary<string, List<int>>();

    private Duckling ducklingPrefab;
    List<Duckling> ducklingList = new List<Duckling>();

    /// <summary>
    /// Every pole and decoration instantiated for this road, kept so DestroyRoad can remove them.
    /// Crowd entries store indices into this list, so entries must not be removed or reordered
    /// while decorating.
    /// </summary>
    private List<GameObject> decorationList;

    /// <summary>
    /// Fixed recipe of TileInfo entries for one shaped section of road. index points at the entry
    /// being consumed. startRoadIndex is the road index of the section's first tile; it gives each
    /// created tile its sequenceIndex and tells the generator how many tiles to undo when the
    /// section collides. The generator decrements the entries' repeat fields in place, so each
    /// instance is used for only one section.
    /// </summary>
    public class Sequence
    {
        public SequenceType sequenceType;

        public int startRoadIndex;
        public int index;

        public List<TileInfo> tiles = new List<TileInfo>();

        public Sequence(SequenceType sType, int roadIndex)
        {
            this.sequenceType = sType;
            this.startRoadIndex = roadIndex;

            switch (sType)
            {
                // Heading change comes only from l1 tiles: 4 + 2 = 6 tiles at -45 each give -270
                // degrees over 11 tiles. The last three entries have collisionCheck false, so
                // those tiles are placed without probing.
                case SequenceType.left270:
                    this.tiles.Clear();
                    this.tiles.Add(new TileInfo(RoadType.s1, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.c1, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.cl2, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.l1, true, 4));
                    this.tiles.Add(new TileInfo(RoadType.l1, false, 2));
                    this.tiles.Add(new TileInfo(RoadType.cl3, false, 1));
                    this.tiles.Add(new TileInfo(RoadType.c4, false, 1));
                    break;

                case SequenceType.right270:
                    this.tiles.Clear();
                    this.tiles.Add(new TileInfo(RoadType.s1, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.c1, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.cr2, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.r1, true, 4));
                    this.tiles.Add(new TileInfo(RoadType.r1, false, 2));
                    this.tiles.Add(new TileInfo(RoadType.cr3, false, 1));
                    this.tiles.Add(new TileInfo(RoadType.c4, false, 1));
                    break;

                // 1 tile of l0 (no turn) plus 4 l1 tiles at -45 each gives a -180 degree turn over
                // 5 tiles.
                case SequenceType.left180:
                    this.tiles.Clear();
                    this.tiles.Add(new TileInfo(RoadType.l0, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.l1, true, 4));
                    break;

                case SequenceType.right180:
                    this.tiles.Clear();
                    this.tiles.Add(new TileInfo(RoadType.r0, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.r1, true, 4));
                    break;

                // These three recipes hold the fever ramp tiles; CreateAndAddTile flags every tile
                // of these sequence types with hasFever.
                case SequenceType.fever:
                    this.tiles.Clear();
                    this.tiles.Add(new TileInfo(RoadType.s1, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.sf1, true, 2));
                    this.tiles.Add(new TileInfo(RoadType.s0, true, 1));
                    break;

                case SequenceType.feverRight:
                    this.tiles.Clear();
                    this.tiles.Add(new TileInfo(RoadType.r1, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.sfr, true, 2));
                    this.tiles.Add(new TileInfo(RoadType.s0, true, 1));
                    break;

                case SequenceType.feverLeft:
                    this.tiles.Clear();
                    this.tiles.Add(new TileInfo(RoadType.l1, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.sfl, true, 2));
                    this.tiles.Add(new TileInfo(RoadType.s0, true, 1));
                    break;

                case SequenceType.bridge:
                    this.tiles.Clear();
                    this.tiles.Add(new TileInfo(RoadType.bridgeUp, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.bridgeDown, true, 1));
                    break;

                // l3 at -45, six r3 at +45, then l3 at -45 gives a net +180 degrees over 8 tiles.
                case SequenceType.bigOmega:
                    this.tiles.Clear();
                    this.tiles.Add(new TileInfo(RoadType.l3, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.r3, true, 6));
                    this.tiles.Add(new TileInfo(RoadType.l3, true, 1));
                    break;

                // l2a, four l2b and l2c each turn -45, which is -270 degrees in total. The build
                // loops raise yLevel by one when placing l2a, so the road after the spiral counts
                // as elevated.
                case SequenceType.leftSpiral:
                    this.tiles.Clear();
                    this.tiles.Add(new TileInfo(RoadType.l2a, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.l2b, true, 4));
                    this.tiles.Add(new TileInfo(RoadType.l2c, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.s0, true, 1));
                    break;

                // AssignRandomTile does not pick this recipe or the narrow ones below;
                // BuildCustomRoadWithTiles can request them with a ":name" key.
                case SequenceType.longSlope:
                    this.tiles.Clear();
                    this.tiles.Add(new TileInfo(RoadType.u1, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.s1, true, 5));
                    this.tiles.Add(new TileInfo(RoadType.d1, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.d1, true, 2));
                    this.tiles.Add(new TileInfo(RoadType.s1, true, 3));
                    this.tiles.Add(new TileInfo(RoadType.u1, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.u1, true, 1));
                    break;

                // Nine tiles: s0, fi1, s0, three d1, s0, then two s20. The first s20 has
                // sequenceIndex 7, which is where CreateAndAddTile moves the floor. Placing fi1
                // sets goalIndex.
                case SequenceType.goalFinish:
                    this.tiles.Clear();
                    this.tiles.Add(new TileInfo(RoadType.s0, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.fi1, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.s0, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.d1, true, 3));
                    this.tiles.Add(new TileInfo(RoadType.s0, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.s20, false, 2));
                    break;

                case SequenceType.smallJump:
                    this.tiles.Clear();
                    this.tiles.Add(new TileInfo(RoadType.s1, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.jump, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.s1, true, 2));
                    break;

                case SequenceType.holeJump:
                    this.tiles.Clear();
                    this.tiles.Add(new TileInfo(RoadType.s1, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.jumpHole, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.holeEnd, true, 1));
                    break;

                case SequenceType.rightNarrow:
                    this.tiles.Clear();
                    this.tiles.Add(new TileInfo(RoadType.nr4a, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.nr4b, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.nr4c, true, 1));
                    break;

                case SequenceType.leftNarrow:
                    this.tiles.Clear();
                    this.tiles.Add(new TileInfo(RoadType.nl4a, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.nl4b, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.nl4c, true, 1));
                    break;

                case SequenceType.narrowS:
                    this.tiles.Clear();
                    this.tiles.Add(new TileInfo(RoadType.nl4a, true, 1));
                    this.tiles.Add(new TileInfo(RoadType.nl4b, true, 2));
                    this.tiles.Add(new TileInfo(RoadType.nr4b, true, 2));
                    this.tiles.Add(new TileInfo(RoadType.nr4c, true, 1));
                    break;

            }
        }

    }

    /// <summary>
    /// Loads one road prefab per RoadType name in the order Enum.GetNames returns them, which is
    /// value order. prefabs[(int)type] therefore finds the right prefab only while the enum values
    /// run 0, 1, 2 and so on without gaps.
    /// </summary>
    private void Awake()
    {
        var names = System.Enum.GetNames(typeof(RoadType));
        foreach (string name in names)
        {
            prefabs.Add(GameManager.instance.LoadPrefab("RoadTiles", name));
        }

        layerRoad = LayerMask.NameToLayer("Road");
        layerSafeArea = LayerMask.NameToLayer("SafeArea");
        // Combined mask used by every probe. The fence layer is added separately only where
        // decorations and poles are checked.
        layerMask = (1 << layerRoad) | (1 << layerSafeArea);
        layerFence = LayerMask.NameToLayer("RoadBarrier");

        this.decorationPole = GameManager.instance.LoadPrefab("Decoration", "Trunk");

        this.ducklingPrefab = (GameManager.instance.LoadPrefab("Ducks", "Duckling") as GameObject).GetComponent<Duckling>();
    }


    /// <summary>
    /// Decoration prefabs for the current universe, each given a [probabilityFrom, probabilityTo)
    /// slice of the range 0 to probabilityMax.
    /// </summary>
    private List<Decoration> decorationPrefabs;
    float probabilityMax;

    /// <summary>
    /// Builds cumulative weights from each Decoration's frequency for weighted random picking.
    /// Example: frequencies 2, 1 and 3 give ranges [0,2), [2,3) and [3,6), and probabilityMax
    /// becomes 6. Both build methods call it before DecorateRoad reads the ranges.
    /// </summary>
    private void SetupDecorations()
    {
        var names = new List<string>();

        var temp = 0f;

        switch (ColorManager.instance.universeType)
        {
            // An unknown universe type falls through to the beach list.
            default:
            case UniverseType.beach:
                names = new List<string> { "Beach/Ball", "Beach/Bottle", "Beach/Bucket", "Beach/Bucketandspade", "Beach/Castle", "Beach/PalmtreeA", "Beach/PalmtreeB", "Beach/PebblesA", "Beach/PebblesB", "Beach/PebblesC", "Beach/Seastar", "Beach/Shell", "Beach/Chair", "Beach/Parasol" };
                break;

            case UniverseType.forest:
                names = new List<string> { "Forest/Fir", "Forest/Greenspot", "Forest/Greenspot", "Forest/Mushroom", "Forest/Mushrooms", "Forest/Oldtrunk", "Forest/Plant", "Forest/Rock", "Forest/Stump", "Forest/Tree" };
                break;

            case UniverseType.desert:
                {
                    names = new List<string> { "Desert/Cactusa", "Desert/Cactusb", "Desert/Cactusc", "Desert/Cactusd", "Desert/Cactuse", "Desert/Cowskull", "Desert/Desertgrass", "Desert/Desertrocka", "Desert/Desertrockb", "Desert/Desertstones", "Desert/Scorpion", "Desert/Vulture" };
                    break;
                }

            case UniverseType.meadow:
                {
                    names = new List<string> { "Forest/Tree", "Meadow/Bush", "Meadow/Flowersa", "Meadow/Flowersb", "Meadow/Flowersc", "Meadow/Flowersd", "Meadow/Flowerse", "Meadow/Flowersf", "Meadow/Grassplant", "Meadow/Meadowstones" };
                    break;
                }
        }

        this.decorationPrefabs = new List<Decoration>();
        temp = 0;
        foreach (var name in names)
        {
            // Prefabs are looked up by path under "Decoration/", so each list entry must match a
            // path that PrefabManager knows.
            Decoration dec = PrefabManager.instance.getPrefab("Decoration/" + name).GetComponent<Decoration>();
            dec.probabilityFrom = temp;
            temp += dec.frequency;
            dec.probabilityTo = temp;

            decorationPrefabs.Add(dec);
        }
        this.probabilityMax = temp;
    }


    /// <summary>
    /// False while a build is running and set true only after the build's final decoration and
    /// duckling steps finish.
    /// </summary>
    public bool isDone = false;

    public FeverPickup feverPickup;
    /// <summary>
    /// Procedurally builds a road of at least roadLength generated tiles, ending with the goal
    /// sequence. The seed controls all random choices. Expects lastTile to be null (as DestroyRoad
    /// leaves it) so that the first tile takes CreateAndAddTile's first-tile branch.
    /// </summary>
    public void GenerateRoad(Transform startTransform, int level, int roadLength, int seed, float difficulty, List<int> enemyStartPositions)
    {
		// Seeding Unity's global generator makes every later Random call in this build repeatable
		// for the same seed, including decorations and duckling spots.
		UnityEngine.Random.InitState(seed);

        this.isDone = false;
		roadList = new List<RoadTile> ();

		currentTileInfo = new TileInfo(RoadType.st0, false, 1);

        this.roadComplexity = new RoadComplexity(level, difficulty);

        // Start tile, created at startTransform. With no previous tile it becomes index 0 with a
        // heading of 45 degrees.
        CreateAndAddTile (currentTileInfo.roadType, startTransform, 1, currentSequence);

        if (!GameManager.instance.isBossLevel)
        {
            currentTileInfo = new TileInfo(RoadType.s0, false, 1);
            // One extra s0 grid tile for each enemy start position after the first. Example: 4
            // positions give 3 extra tiles; an empty list adds none.
            for (int i = 0; i < enemyStartPositions.Count - 1; i++)
            {
                CreateAndAddTile(currentTileInfo.roadType, lastTile.endPoint.transform, 1, currentSequence);
            }
        }

        currentTileInfo = new TileInfo(RoadType.st1, false, 1);
        CreateAndAddTile (currentTileInfo.roadType, lastTile.endPoint.transform, 1, currentSequence);

        // The first loop pass sees repeat 1, so it skips choosing a run and places one unchecked
        // s1 right after the start line.
        currentTileInfo = new TileInfo(RoadType.s1, false, 1);

        this.sideMaterial.color = ColorManager.instance.currentColorTheme.sideColor;
        this.floorMaterial.color = ColorManager.instance.currentUniverse.floorColor;
        RenderSettings.fogColor = ColorManager.instance.currentUniverse.fogColor;
        CameraScript.instance.mainCamera.GetComponent<Camera>().backgroundColor = ColorManager.instance.currentUniverse.fogColor;
        BossCamera.instance.bossCam.backgroundColor = ColorManager.instance.currentUniverse.fogColor;
        SetupDecorations();

        // See minRoadLength. Example: roadLength 40 starts steering back toward 45 degrees once
        // lastTile.indexNumber reaches 33.
        minRoadLength = roadLength - 4;

        // highBridgeCheck counts passes where an elevated road still has road beneath its end.
        // detourCounter counts backtracks and makes each later undo longer. tileCounter counts
        // tiles placed by this loop. failSafeCounter caps the number of passes.
        var highBridgeCheck = 0;
        var detourCounter = 0;
        var tileCounter = 0;
        var failSafeCounter = 0;

        // Very large placeholder until fi1 is placed and CreateAndAddTile sets the real goal
        // index.
        this.goalIndex = 1000000;
        this.startIndex = 5;
        currentSequence = null;

        // Keeps going until the goal sequence has been fully emitted (gMade set and no sequence
        // active), or for at most 10000 passes.
        for (var gMade = false; ((!gMade) || (currentSequence != null)) && (failSafeCounter < 10000); failSafeCounter++)
        {
            var make = true;

            // A new tile type is chosen only when the current run is used up.
            if (currentTileInfo.repeat <= 0)
            {
                if (currentSequence != null)
                {
                    // Entries are TileInfo objects shared with the sequence, so the decrement here
                    // and the one after placement both change the entry itself. Trace for repeat
                    // 4: the load makes it 3 and placement 2; the next two passes place at 2 then
                    // 1, leaving 0; the next load makes it -1, moves index on and places the
                    // fourth tile. Repeat n therefore yields n tiles.
                    if (currentSequence.index < currentSequence.tiles.Count)
                    {
                        currentTileInfo = currentSequence.tiles[currentSequence.index];
                        currentTileInfo.repeat--;
                        if (currentTileInfo.repeat <= 0)
                        {
                            currentSequence.index++;
                        }
                    }
                    else
                    {
                        // Reaching the end of the goal recipe sets gMade, and clearing
                        // currentSequence then lets the loop condition end the build.
                        if (currentSequence.sequenceType == SequenceType.goalFinish)
                        {
                            gMade = true;
                        }
                        currentSequence = null;
                        if (gMade == false)
                        {
                            // If a new sequence was chosen, nothing is placed this pass.
                            // currentTileInfo.repeat is still zero or below, so the next pass
                            // loads the sequence's first entry.
                            AssignRandomTile();
                        }
                        if (currentSequence != null)
                        {
                            make = false;
                        }
                    }
                }
                else
                {
                    AssignRandomTile();
                    if (currentSequence != null)
                    {
                        make = false;
                    }

                    // Goal trigger: after roadLength loop tiles, each pass has an 80% chance of
                    // starting the goal sequence, but only when the road is at ground level and
                    // heads at 45 degrees, the start heading. This replaces the run just chosen.
                    if ((tileCounter >= roadLength) && (UnityEngine.Random.value < 0.8f) && (this.lastTile.endAngle == 45) && (this.lastTile.yLevel == 1))
                    {
                        currentSequence = new Sequence(SequenceType.goalFinish, lastTile.indexNumber + 1);
                        currentTileInfo = currentSequence.tiles[currentSequence.index];
                        currentTileInfo.repeat--;
                        make = false;
                    }
                }
            }

            // Bridge descent. While the road is elevated and no sequence is active, three short
            // downward rays are cast below the end point, left of it and beside the right lane, at
            // forward offsets 0.03, 0.33, 0.63 and 0.93. If none of them finds road below, the
            // next tile is forced to bridgeDown.
            if (lastTile.yLevel > 1 && currentSequence == null)
            {
                RaycastHit hit1;
                RaycastHit hit2;
                RaycastHit hit3;

                bool hitCheck1 = false;
                bool hitCheck2 = false;
                bool hitCheck3 = false;

                for (int i = 0; i < 4; i++)
                {

                    var raycastOffsetZ = 0.03f + i * 0.3f;

                    if (!hitCheck1)
                    {
                        hitCheck1 = Physics.Raycast(lastTile.endPoint.position + raycastOffsetZ * lastTile.endPoint.forward,
                                                       -Vector3.up,
                                                       out hit1, 0.4f, layerMask);
                        if (hitCheck1)
                        {
                            var colliderObject = hit1.collider.gameObject;
                            // Finding the bridge pieces themselves below sets the counter to 223;
                            // the increment after the loop makes it 224, which is above 3, so the
                            // road backtracks at once instead of waiting for more passes.
                            if (colliderObject.name == "BridgeUpc" || colliderObject.name == "BridgeDownc")
                            {
                                highBridgeCheck = 223;
                            }
                        }

                    }

                    if (!hitCheck2)
                    {
                        hitCheck2 = Physics.Raycast(lastTile.endPoint.position + lastTile.endPoint.TransformDirection(new Vector3(-0.3f, 0, raycastOffsetZ)),
                                                       -Vector3.up,
                                                       out hit2, 0.4f, layerMask);
                        if (hitCheck2)
                        {
                            var colliderObject = hit2.collider.gameObject;
                            if (colliderObject.name == "BridgeUpc" || colliderObject.name == "BridgeDownc")
                            {
                                highBridgeCheck = 223;
                            }
                        }
                    }

                    if (!hitCheck3)
                    {
                        hitCheck3 = Physics.Raycast(lastTile.rightLane.position + lastTile.endPoint.TransformDirection(new Vector3(0.3f, 0, raycastOffsetZ)),
                                                       -Vector3.up,
                                                       out hit3, 0.4f, layerMask);
                        if (hitCheck3)
                        {
                            var colliderObject = hit3.collider.gameObject;
                            if (colliderObject.name == "BridgeUpc" || colliderObject.name == "BridgeDownc")
                            {
                                highBridgeCheck = 223;
                            }
                        }
                    }
                }

                // Road below the end means the road cannot come down yet. It may stay elevated for
                // up to three such passes; on the fourth it backtracks.
                if (hitCheck1 || hitCheck2 || hitCheck3)
                {
                    highBridgeCheck++;


                    if (highBridgeCheck > 3)
                    {

                        detourCounter++;
                        // Unity's integer Range excludes the upper bound, so this removes 4 to 5 +
                        // detourCounter tiles. Example: detourCounter 2 gives 4 to 7. It stops
                        // early when tileCounter reaches 1, so the start area is kept.
                        var unDoKeyCount = UnityEngine.Random.Range(4, 6 + detourCounter);
                        for (var k = 0; k < unDoKeyCount; k++)
                        {
                            this.RemoveLastTile();
                            tileCounter--;
                            if (tileCounter == 1) break;
                        }

                        // Keeps removing while the last tile belongs to a sequence, so the road
                        // never resumes from the middle of a scripted section.
                        while ((lastTile.sequenceType != SequenceType.none) && (tileCounter > 1))
                        {
                            this.RemoveLastTile();
                            tileCounter--;
                        }

                        // Resetting repeat to 0 makes the next pass choose a fresh run from the
                        // shortened road.
                        highBridgeCheck = 0;
                        currentTileInfo.roadType = RoadType.s1;
                        currentTileInfo.repeat = 0;
                        currentSequence = null;
                        make = false;
                    }

                }
                else
                {
                    // Nothing below: the next placement becomes a single bridgeDown, which lowers
                    // yLevel by one.
                    highBridgeCheck = 0;
                    currentTileInfo.roadType = RoadType.bridgeDown;
                    currentTileInfo.repeat = 0;
                }
            }
            else
            {
                highBridgeCheck = 0;
            }


            // Rays cast upward from points around this object's own position along the start
            // direction. Any road found up to 0.5 above those points triggers the same backtrack
            // as a stuck bridge.
            var blocked = Physics.Raycast(this.transform.position + 0.2f * startTransform.forward, Vector3.up, 0.5f, layerMask)
                || Physics.Raycast(this.transform.position + 0.7f * startTransform.forward, Vector3.up, 0.5f, layerMask)
                || Physics.Raycast(this.transform.position + 1.1f * startTransform.forward, Vector3.up, 0.5f, layerMask)
                || Physics.Raycast(this.transform.position - 0.4f * startTransform.forward, Vector3.up, 0.5f, layerMask);

            if (blocked)
            {
                detourCounter++;
                var unDoKeyCount = UnityEngine.Random.Range(4, 6 + detourCounter);
                for (var k = 0; k < unDoKeyCount; k++)
                {
                    this.RemoveLastTile();
                    tileCounter--;
                    if (tileCounter == 1) break;
                }

                while ((lastTile.sequenceType != SequenceType.none) && (tileCounter > 1))
                {
                    this.RemoveLastTile();
                    tileCounter--;
                }

                currentTileInfo.roadType = RoadType.s1;
                currentTileInfo.repeat = 0;
                currentSequence = null;
                make = false;
            }

            if (make)
            {

                // Only entries with collisionCheck set are probed. Start tiles and the final
                // entries of the 270-degree recipes are placed without probing; runs from
                // AssignCurveAfterStraight and AssignStraightAfterCurve are always probed.
                if (currentTileInfo.collisionCheck)
                {
                    // Heading after the candidate tile's turn. Example: endAngle 45 with l1 (-45)
                    // gives yaw 0, so testDir is world forward; s1 keeps 45.
                    var testDir = Quaternion.Euler(0, lastTile.endAngle + 1f * TurnAngleForRoadType(currentTileInfo.roadType), 0) * Vector3.forward;
                    var vecZ = lastTile.endPoint.forward;
                    var result = false;

                    if (lastTile != null)
                    {
                        RaycastHit hit1;
                        // General overlap test: three forward rays along the new heading from the
                        // centre and from 0.3 left and right, a sphere cast from the left lane, a
                        // short downward ray 0.6 ahead, and a sphere cast from the end point. Any
                        // hit marks the placement as blocked.
                        if (Physics.Raycast(lastTile.endPoint.position + 0.03f * vecZ - 0.01f * Vector3.up, testDir, 0.9f, layerMask)
                            || Physics.Raycast(lastTile.endPoint.position + 0.182f * vecZ + lastTile.endPoint.TransformDirection(new Vector3(-0.3f, -0.01f, 0.03f)), testDir, 0.9f, layerMask)
                            || Physics.Raycast(lastTile.endPoint.position + 0.182f * vecZ + lastTile.endPoint.TransformDirection(new Vector3(0.3f, -0.01f, 0.03f)), testDir, 0.9f, layerMask)
                            || Physics.SphereCast(lastTile.leftLane.position + 0.6f * vecZ + 0.07f * Vector3.up, 0.1f, testDir, out hit1, 0.6f, layerMask)
                            || Physics.Raycast(lastTile.endPoint.position + 0.6f * vecZ + 0.1f * Vector3.up, -Vector3.up, 0.1f, layerMask)
                            || Physics.SphereCast(lastTile.endPoint.position, 0.07f, testDir, out hit1, 0.6f, layerMask)
                            )
                        {
                            result = true;
                        }
                    }

                    if ((result == false) && (currentTileInfo.roadType == RoadType.s1))
                    {
                        // A straight also needs a clear sphere of radius 0.18 about 0.35 ahead of
                        // the end point.
                        if (Physics.CheckSphere(lastTile.endPoint.position + 0.05f * vecZ + 0.3f * vecZ, 0.18f, layerMask))
                        {
                            result = true;
                        }
                    }

                    // A bridgeUp needs clear space just above the end point and no road in a
                    // window 0.20 to 0.45 above a point 0.72 ahead, where the ramp climbs.
                    if ((result == false) && (currentTileInfo.roadType == RoadType.bridgeUp))
                    {
                        if (result == false)
                        {
                            if (Physics.Raycast(lastTile.endPoint.position + 0.06f * vecZ, Vector3.up, 0.2f, layerMask))
                            {
                                result = true;
                            }
                        }

                        if (result == false)
                        {
                            if (Physics.Raycast(lastTile.endPoint.position + 0.72f * vecZ + 0.45f * Vector3.up, -Vector3.up, 0.25f, layerMask))
                            {
                                result = true;
                            }
                        }
                    }

                    // A bridgeDown needs room to land. Downward rays at 0.42, 0.6 and 1.2 ahead
                    // scan from 0.1 above to 0.5 below, two spheres check left and right of the
                    // landing point, and one more ray checks below a point 0.8 ahead; any hit
                    // blocks it.
                    if ((currentTileInfo.roadType == RoadType.bridgeDown))
                    {
                        if (result == false)
                        {
                            if (Physics.Raycast(lastTile.endPoint.position + 0.6f * vecZ + 0.1f * Vector3.up, -Vector3.up, 0.6f, layerMask))
                            {
                                result = true;
                            }
                        }

                        if (result == false)
                        {
                            if (Physics.Raycast(lastTile.endPoint.position + 0.42f * vecZ + 0.1f * Vector3.up, -Vector3.up, 0.6f, layerMask))
                            {
                                result = true;
                            }
                        }

                        if (result == false)
                        {
                            if (Physics.Raycast(lastTile.endPoint.position + 1.2f * vecZ + 0.1f * Vector3.up, -Vector3.up, 0.6f, layerMask))
                            {
                                result = true;
                            }
                        }

                        if (result == false)
                        {
                            if (Physics.CheckSphere(lastTile.endPoint.position + 1.2f * vecZ + 0.2f * lastTile.transform.right - 0.3f * Vector3.up, 0.12f, layerMask))
                            {
                                result = true;
                            }
                        }

                        if (result == false)
                        {
                            if (Physics.CheckSphere(lastTile.endPoint.position + 1.2f * vecZ - 0.2f * lastTile.transform.right - 0.3f * Vector3.up, 0.12f, layerMask))
                            {
                                result = true;
                            }
                        }

                        if ((currentTileInfo.collisionCheck) && (lastTile != null))
                        {
                            if (Physics.Raycast(lastTile.endPoint.position + 0.8f * vecZ - 0.1f * Vector3.up, -Vector3.up, 0.4f, layerMask))
                            {
                                result = true;
                            }
                        }
                    }

                    // For d1 the probes use the straight-ahead direction, with one ray down just
                    // past the end point and two forward rays from the road edges.
                    if (currentTileInfo.roadType == RoadType.d1)
                    {
                        testDir = lastTile.endPoint.transform.forward;
                        if ((currentTileInfo.collisionCheck) && (lastTile != null))
                        {
                            if (
                                Physics.Raycast(lastTile.endPoint.position + 0.006f * vecZ, -Vector3.up, 0.6f, layerMask) ||
                                Physics.Raycast(lastTile.endPoint.position + 0.01f * vecZ + lastTile.endPoint.TransformDirection(new Vector3(-0.303f, -0.01f, 0.03f)), testDir, 0.6f, layerMask) ||
                                Physics.Raycast(lastTile.endPoint.position + 0.01f * vecZ + lastTile.endPoint.TransformDirection(new Vector3(0.303f, -0.01f, 0.03f)), testDir, 0.6f, layerMask)
                            )
                            {
                                result = true;
                            }
                        }
                    }

                    if (result == true)
                    {


                        // Inside a sequence, every tile of the sequence placed so far is removed.
                        // Example: startRoadIndex 40 and lastTile index 43 give 43 - 40 + 1 = 4
                        // removals. Clearing the recipe ends that instance, and the next pass
                        // picks a new run.
                        if ((currentSequence) != null)
                        {


                            // undo all and restart sequence

                            var unDoKeyCount = lastTile.indexNumber - currentSequence.startRoadIndex + 1;
                            for (var k = 0; k < unDoKeyCount; k++)
                            {
                                this.RemoveLastTile();
                                tileCounter--;
                            }
                            highBridgeCheck = 0;
                            currentTileInfo.roadType = RoadType.s1;
                            currentTileInfo.repeat = 0;
                            currentSequence.tiles.Clear();
                            currentSequence = null;
                            make = false;
                        }
                        else
                        {
                            // When a turn is blocked outside a sequence, going straight is tested
                            // instead; if straight is clear, one s1 tile replaces the turn.
                            if (currentTileInfo.roadType == RoadType.l1
                                || currentTileInfo.roadType == RoadType.r1
                                || currentTileInfo.roadType == RoadType.l3
                                || currentTileInfo.roadType == RoadType.r3
                                || currentTileInfo.roadType == RoadType.l4
                                || currentTileInfo.roadType == RoadType.r4
                                || currentTileInfo.roadType == RoadType.sr3
                                || currentTileInfo.roadType == RoadType.sl3
                            )
                            {
                                testDir = lastTile.endPoint.forward;
                                result = false;
                                if (Physics.Raycast(lastTile.endPoint.position + 0.03f * testDir - 0.01f * Vector3.up, testDir, 0.9f, layerMask)
                                    || Physics.Raycast(lastTile.endPoint.position + 0.18f * testDir + lastTile.endPoint.TransformDirection(new Vector3(-0.303f, -0.01f, 0.03f)), testDir, 0.9f, layerMask)
                                    || Physics.Raycast(lastTile.endPoint.position + 0.18f * testDir + lastTile.endPoint.TransformDirection(new Vector3(0.303f, -0.01f, 0.03f)), testDir, 0.9f, layerMask)
                                    || Physics.Raycast(lastTile.endPoint.position + 0.6f * testDir + 0.1f * Vector3.up, -Vector3.up, 0.1f, layerMask)
                                )
                                {
                                    result = true;
                                }

                                if (result == false)
                                {
                                    currentTileInfo.roadType = RoadType.s1;
                                    currentTileInfo.repeat = 0;
                                }

                            }

                            // Still blocked: if the space above and ahead is free, the road climbs
                            // over the obstacle with a bridgeUp. Otherwise it backtracks.
                            if (result == true)
                            {
                                // Upward rays from just below the end point at 0.25, 0.5 and 0.8
                                // ahead, plus two spheres, look for road overhead. Road there
                                // means a bridge would cut through existing track.
                                if (Physics.Raycast(lastTile.endPoint.position + 0.5f * vecZ - 0.1f * Vector3.up, Vector3.up, 0.3f, layerMask)
                                    || Physics.Raycast(lastTile.endPoint.position + 0.25f * vecZ - 0.1f * Vector3.up, Vector3.up, 0.3f, layerMask)
                                    || Physics.Raycast(lastTile.endPoint.position + 0.8f * vecZ - 0.1f * Vector3.up, Vector3.up, 0.3f, layerMask)
                                    || Physics.CheckSphere(lastTile.endPoint.position + 0.48f * vecZ + 0.15f * Vector3.up, 0.2f, layerMask)
                                    || Physics.CheckSphere(lastTile.endPoint.position + 1.8f * vecZ + 0.2f * Vector3.up, 0.15f, layerMask)
                                )
                                {
                                    detourCounter++;
                                    var unDoKeyCount = UnityEngine.Random.Range(4, 6 + detourCounter);

                                    // Past 8000 iterations the build gives up and ends the road
                                    // here with the goal set to the current length.
                                    if (failSafeCounter >= 8000)
                                    {
                                        Debug.Log("failSafeCounter: " + failSafeCounter);
                                        goalIndex = tileCounter;
                                        break;
                                    }

                                    // Unlike the other undo loops, this one checks tileCounter
                                    // before each removal, so it can go back all the way to the
                                    // first generated tile.
                                    for (var k = 0; k < unDoKeyCount; k++)
                                    {
                                        if (tileCounter > 0)
                                        {
                                            this.RemoveLastTile();
                                            tileCounter--;
                                        }
                                    }

                                    while ((lastTile.sequenceType != SequenceType.none) && (tileCounter > 1))
                                    {
                                        this.RemoveLastTile();
                                        tileCounter--;
                                    }
                                    highBridgeCheck = 0;
                                    currentSequence = null;
                                    make = false;
                                }
                                else
                                {
                                    // Repeat 0 with make still true places exactly one bridgeUp
                                    // this pass.
                                    currentTileInfo.roadType = RoadType.bridgeUp;
                                    currentTileInfo.repeat = 0;
                                }
                            }
                        }
                    }
                }


                if (make)
                {
                    // yLevel is what later starts the descent probes: bridgeUp and the spiral's
                    // first tile raise it, and bridgeDown lowers it.
                    var yLevel = lastTile.yLevel;
                    if ((currentTileInfo.roadType == RoadType.bridgeUp) || (currentTileInfo.roadType == RoadType.l2a))
                    {
                        yLevel++;
                    }
                    if (currentTileInfo.roadType == RoadType.bridgeDown)
                    {
                        yLevel--;
                    }

                    // Each tile is placed at the previous tile's end point, which defines where
                    // the road continues.
                    CreateAndAddTile(currentTileInfo.roadType, this.lastTile.endPoint.transform, yLevel, currentSequence);
                    currentTileInfo.repeat--;
                    tileCounter++;

                }
            }
        }

        // When the pass cap is hit, the goal index falls back to the loop's tile count so later
        // passes have a finite end.
        if (failSafeCounter >= 10000)
        {
            Debug.Log("failSafeCounter: " + failSafeCounter);
            this.goalIndex = tileCounter;
        }

        // Lane data must exist before SetupDucklings reads optimalLane, and DecorateRoad needs
        // goalIndex, so these three calls keep this order.
        MakeOptimalLane();

        DecorateRoad();

        SetupDucklings();

        this.isDone = true;
	}

    /// <summary>
    /// Places five ducklings on distinct tiles between startIndex and half of goalIndex. Example:
    /// startIndex 5 and goalIndex 60 give goalStart 30, so tiles 5 to 29 (Range excludes its upper
    /// bound).
    /// </summary>
    void SetupDucklings()
    {
        // When ducklings are off, startIndex keeps the value the build set.
        if (!GameManager.instance.ducklings) return;

        for (var i = 0; i < roadList.Count; i++)
        {
            if (roadList[i].roadType == RoadType.st1)
            {
                startIndex = roadList[i].indexNumber + 1;
                break;
            }
        }

        var goalStart = goalIndex / 2;

        var posNumbers = new List<int>();
        for (var i = 0; i < 5; i++)
        {
            var newPos = UnityEngine.Random.Range(startIndex, goalStart);
            var count = 0;
            // After more than 10 repeated draws, each further retry widens the range by one tile,
            // up to goalIndex, so five distinct spots can still be found on a short road.
            while (posNumbers.Contains(newPos))
            {
                newPos = UnityEngine.Random.Range(startIndex, goalStart);
                count++;
                if (count > 10) goalStart = Mathf.Min(goalIndex, goalStart + 1);
            }
            posNumbers.Add(newPos);
        }


        this.ducklingList = new List<Duckling>();

        for (var i = 0; i < posNumbers.Count; i++)
        {
            var tile = roadList[posNumbers[i]];
            var duckling = GameObject.Instantiate(this.ducklingPrefab);
            // optimalLane is -1, 0 or 1, so the duckling sits 0.1 to either side of the tile
            // centre, or on it, and slightly above the surface.
            var pos = tile.transform.position + tile.optimalLane * tile.transform.right * 0.1f + Vector3.up * 0.025f;
            duckling.transform.position = pos;
            duckling.transform.eulerAngles = tile.transform.eulerAngles;
            duckling.transform.localScale = Vector3.one;
            duckling.Init(tile);
            duckling.gameObject.name = "Duckling " + i.ToString();
            this.ducklingList.Add(duckling);
        }
    }

    /// <summary>
    /// Walks the road backwards so each tile sees the turns that come after it. innerLane takes the
    /// side of the nearest turn ahead and keeps it along straights, because nextRightLane is never
    /// reset. optimalLane is ±1 on turns and 0 on straights. optimalEnemyLane keeps that basic
    /// value.
    /// </summary>
    void MakeOptimalLane()
    {
        var nextRightLane = 0;
        var nextLane = 0;
        var enemyNextLane = 0;
        for (var i = roadList.Count - 1; i >= 0; i--)
        {
            var tile = roadList[i];

            // Positive turnAngle is a right turn (+45) and maps to lane 1; a left turn maps to -1.
            if (tile.turnAngle > 0)
            {
                nextRightLane = 1;
                nextLane = 1;
            }
            if (tile.turnAngle < 0)
            {
                nextRightLane = -1;
                nextLane = -1;
            }

            if (tile.sequenceType == SequenceType.leftSpiral)
            {
                nextLane = 0;
            }

            if (tile.turnAngle == 0)
            {
                nextLane = 0;
            }

            enemyNextLane = nextLane;
            // Outside the newer drift mode, scripted sections override the player lane by
            // position. Example for left270 sequenceIndex 0 to 10: 0 to 3 give 1, 4 to 6 give -1,
            // and 7 to 10 give 0.
            if (!GameManager.instance.newDriftMode)
            {
                var seqIndex = tile.sequenceIndex;
                if (tile.sequenceType == SequenceType.left270)
                {
                    if ((seqIndex > 3) && (seqIndex < 7))
                    {
                        nextLane = -1;
                    }
                    else
                    {
                        nextLane = 1;
                    }

                    if (seqIndex > 6)
                    {
                        nextLane = 0;
                    }
                }

                if (tile.sequenceType == SequenceType.right270)
                {
                    if ((seqIndex > 3) && (seqIndex < 7))
                    {
                        nextLane = 1;
                    }
                    else
                    {
                        nextLane = -1;
                    }

                    if (seqIndex > 6)
                    {
                        nextLane = 0;
                    }
                }

                // 180-degree sections use lane ±1 on their first four tiles and 0 from index 4 on.
                if (tile.sequenceType == SequenceType.left180)
                {
                    nextLane = seqIndex > 3 ? 0 : 1;
                }

                if (tile.sequenceType == SequenceType.right180)
                {
                    nextLane = seqIndex > 3 ? 0 : -1;
                }

                if (tile.sequenceType == SequenceType.leftSpiral)
                {
                    nextLane = 0;
                    Debug.Log("Spiral");
                }
            }

            tile.innerLane = nextRightLane;
            tile.optimalLane = nextLane;
            tile.optimalEnemyLane = enemyNextLane;
        }


    }

    /// <summary>
    /// Counts each 270 and 180 section once, by its tile with sequenceIndex 1, as a fever spot, and
    /// counts each bridgeUp tile as a bridge.
    /// </summary>
    public void PostProcessForReport(AutoPlayReport report)
    {
        report.feverSpots = 0;
        report.bridges = 0;
        for (var i = roadList.Count - 1; i >= 0; i--)
        {
            var tile = roadList[i];

            if ((tile.sequenceType == SequenceType.left270) && tile.sequenceIndex == 1)
            {
                report.feverSpots++;
            }

            if ((tile.sequenceType == SequenceType.right270) && tile.sequenceIndex == 1)
            {
                report.feverSpots++;
            }

            if ((tile.sequenceType == SequenceType.left180) && tile.sequenceIndex == 1)
            {
                report.feverSpots++;
            }
            if ((tile.sequenceType == SequenceType.right180) && tile.sequenceIndex == 1)
            {
                report.feverSpots++;
            }

            if (tile.roadType == RoadType.bridgeUp)
            {
                report.bridges++;
            }
        }
    }

    /// <summary>
    /// Places pairs of trunk poles 0.40 to each side of selected tiles between index 2 and the
    /// goal. Increasing i skips the next tiles so poles are spread out. Indexing starts at 2
    /// because the rules look two tiles back through previousTile.
    /// </summary>
    void PlaceAllPoles()
    {
        var poleTranslateX = 0.40f;

        this.decorationList = new List<GameObject>();

        // The start tile always gets a pair, subject to AddPoleAtTile's clearance checks.
        AddPoleAtTile(roadList[0], poleTranslateX);
        AddPoleAtTile(roadList[0], -poleTranslateX);

        for (var i = 2; i < this.goalIndex; i++)
        {
            var tile = roadList[i];

            // Three plain s1 tiles in a row: poles go on the third, and the next two tiles are
            // skipped.
            if ((tile.previousTile.previousTile.roadType == RoadType.s1) && (tile.previousTile.roadType == RoadType.s1) && (tile.roadType == RoadType.s1) && (tile.sequenceType == SequenceType.none))
            {

                AddPoleAtTile(tile, poleTranslateX);
                AddPoleAtTile(tile, -poleTranslateX);
                i += 2;
                continue;
            }

            // A single l1 or r1 between an s1 and the current plain tile: poles go here and one
            // tile is skipped.
            if ((tile.previousTile.previousTile.roadType == RoadType.s1) && (tile.sequenceType == SequenceType.none))
            {
                if ((tile.previousTile.roadType == RoadType.l1) || (tile.previousTile.roadType == RoadType.r1))
                {
                    AddPoleAtTile(tile, poleTranslateX);
                    AddPoleAtTile(tile, -poleTranslateX);
                    i++;
                    continue;
                }
            }

            if ((tile.sequenceType == SequenceType.left270) || (tile.sequenceType == SequenceType.right270))
            {
                if (tile.sequenceIndex == 6)
                {
                    var translateX = 0.40f;
                    if (tile.sequenceType == SequenceType.right270)
                    {
                        translateX = -translateX;
                    }

                    if (GameManager.instance.playerData.level <= 20)
                    {
                        translateX = 0.70f * translateX;
                    }

                    var pos = tile.transform.position + translateX * tile.transform.right - 0f * tile.transform.forward;
                    pos.y += 0.01f;
                    if (GameManager.instance.playerData.level == 8)
                    {
                        pos = tile.transform.position;
                    }
                    continue;
                }
            }

            // Tile 7 of a 270 section, and the tile after it, get no poles.
            if ((tile.sequenceType == SequenceType.left270) || (tile.sequenceType == SequenceType.right270))
            {
                if (tile.sequenceIndex == 7)
                {
                    i++;
                    continue;
                }
            }

            if (tile.roadType == RoadType.bridgeUp)
            {

                AddPoleAtTile(tile, poleTranslateX);
                AddPoleAtTile(tile, -poleTranslateX);
                continue;
            }

            // A second consecutive l1 (or r1, below) after an s1, followed by a plain tile, gets
            // poles, and the next tile is skipped.
            if ((tile.previousTile.previousTile.roadType == RoadType.s1) && (tile.previousTile.roadType == RoadType.l1) && (tile.nextTile.sequenceType == SequenceType.none) && (tile.roadType == RoadType.l1))
            {
                AddPoleAtTile(tile, poleTranslateX);
                AddPoleAtTile(tile, -poleTranslateX);
                i++;
                continue;
            }

            if ((tile.previousTile.previousTile.roadType == RoadType.s1) && (tile.previousTile.roadType == RoadType.r1) && (tile.nextTile.sequenceType == SequenceType.none) && (tile.roadType == RoadType.r1))
            {
                AddPoleAtTile(tile, poleTranslateX);
                AddPoleAtTile(tile, -poleTranslateX);
                i++;
                continue;
            }

            if ((tile.previousTile.previousTile.roadType == RoadType.l1) && (tile.previousTile.roadType == RoadType.l1) && (tile.nextTile.sequenceType == SequenceType.none) && (tile.roadType == RoadType.s1))
            {
                var poleTranslateSpecialX = 0.40f;
                if (GameManager.instance.playerData.level <= 20)
                {
                    poleTranslateSpecialX = 0.30f;
                }
                var pos = tile.transform.position + poleTranslateSpecialX * tile.transform.right + 0.20f * tile.transform.forward;
                if (GameManager.instance.playerData.level == 8)
                {
                    pos = tile.transform.position;
                }
                pos.y += 0.01f;
            }
        }

        // goalIndex - 1 is the fi1 tile on a completed road. The type check handles roads that
        // ended on the pass cap. Poles here also move the confetti emitters.
        var finishTile = roadList[this.goalIndex - 1];
        if (finishTile.roadType == RoadType.fi1)
        {
            this.AddPoleAtTile(finishTile, poleTranslateX);
            this.AddPoleAtTile(finishTile, -poleTranslateX);
        }
    }

    /// <summary>
    /// Poles are placed first, then up to three random decorations per tile from tile 1 past the
    /// goal, then direction arrows are chosen. Depends on decorationPrefabs from SetupDecorations
    /// and on goalIndex.
    /// </summary>
    void DecorateRoad()
    {
        PlaceAllPoles();
        AddRoadSigns();

        this.decorationCrowds = new Dictionary<string, List<int>>();


        var index = 1; // skip start tile

        // Each of the three attempts per tile succeeds with this probability. Example: universe
        // density 0.9 gives 0.3 per attempt, about 0.9 decorations per tile before clearance
        // checks. Level 1 divides it by 3 again, and video recording triples small densities.
        var requestedDensity = ColorManager.instance.currentUniverse.decorationDensity / 3f;
        if (GameManager.instance.playerData.level == 1)
        {
            requestedDensity = requestedDensity / 3f;
        }

        if (GameManager.instance.recordVideo && requestedDensity <= 0.4f)
        {
            requestedDensity = requestedDensity * 3;
        }

        var added = 0;

        // Indices above goalIndex do not read tiles. They place scenery 0.3 units further ahead
        // for each step past the goal, up to 9.6 units from tile goalIndex - 2, filling the area
        // behind the finish.
        for (var i = index; i < this.goalIndex + 33; i++)
        {
            if (i > this.goalIndex)
            {
                var tile = roadList[this.goalIndex - 2];
                for (var k = 0; k < 3; k++)
                {
                    if (UnityEngine.Random.value < requestedDensity)
                    {
                        // afterGoal gives a continuous sideways spread instead of a fixed left or
                        // right side.
                        var result = AddDecorationAtTile(tile.transform.position + 0.3f * (i - this.goalIndex) * tile.transform.forward, tile.transform, true);
                        added += result ? 1 : 0;
                    }
                }
            }
            else
            {
                var tile = roadList[i];

                for (var k = 0; k < 3; k++)
                {
                    if (UnityEngine.Random.value < requestedDensity)
                    {
                        var result = AddDecorationAtTile(tile.transform.position, tile.transform);
                        added += result ? 1 : 0;
                    }
                }
            }
        }
        // disable arrows in video mode

        if (GameManager.instance.recordVideo)
        {
            for (var i = 0; i < roadList.Count; i++)
            {
                var tile = roadList[i];
                tile.ShowArrow(0);
            }
        }
        else
        {
            // Finds runs of consecutive tiles with the same non-zero turnAngle. When a run ends,
            // its first tile shows arrow 1 for a run of 2 tiles or arrow 2 for 3 tiles; other
            // lengths show none. Example: r1, r1, s1 gives arrow 1 on the first r1.
            var sameDirCounter = 0;
            var arrowTile = roadList[0];

            for (var i = 0; i < roadList.Count; i++)
            {
                var tile = roadList[i];
                // Every tile's arrow is cleared first, so only the tiles picked below show one.
                tile.ShowArrow(0);

                if (sameDirCounter == 0)
                {
                    if (tile.turnAngle != 0)
                    {
                        arrowTile = tile;
                        sameDirCounter = 1;
                    }
                }
                else
                {
                    if (arrowTile.turnAngle == tile.turnAngle)
                    {
                        sameDirCounter++;
                    }
                    else
                    {
                        if (sameDirCounter == 2)
                        {
                            arrowTile.ShowArrow(1);
                        }
                        if (sameDirCounter == 3)
                        {
                            arrowTile.ShowArrow(2);
                        }
                        if (tile.turnAngle != 0)
                        {
                            arrowTile = tile;
                            sameDirCounter = 1;
                        }
                        else
                        {
                            sameDirCounter = 0;
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Weighted pick: draws a value between 0 and probabilityMax and returns the first prefab whose
    /// range ends above it. With ranges ending at 2, 3 and 6, a draw of 2.5 returns the second. The
    /// last prefab covers a draw equal to the maximum.
    /// </summary>
    Decoration getItemWithWeightedRandom()
    {
        var rnd = UnityEngine.Random.value * this.probabilityMax;
        foreach (var d in decorationPrefabs)
        {
            if (d.probabilityTo > rnd)
            {
                return d;
            }
        }
        return decorationPrefabs[decorationPrefabs.Count - 1];
    }

    void AddRoadSigns()
    {
    }

    /// <summary>
    /// Tries to place one weighted-random decoration beside the road: a random side, a distance
    /// between the prefab's min and max, at floor height. It gives up if road, safe area or fence
    /// lies within the prefab's radius, or if the spot is too near the floor's centre. Failed tries
    /// repeat until tryNum 4, so up to five attempts. Returns whether one was placed.
    /// </summary>
    bool AddDecorationAtTile(Vector3 tilePos, Transform tile, bool afterGoal = false, int tryNum = 0)
    {
        var prefab = getItemWithWeightedRandom();
        var translateX = UnityEngine.Random.value > 0.5f ? 1f : -1f;
        if (afterGoal)
        {
            translateX = (UnityEngine.Random.value - 0.5f) * 2f;
        }
        Vector3 pos = tilePos + tile.right * translateX * UnityEngine.Random.Range(prefab.min, prefab.max);
        pos.y = floor.transform.position.y;
        RaycastHit hit;

        // With chance crowdedness, the spot moves near an earlier copy of the same prefab, 2 to 3
        // radii along that copy's forward axis, so copies form clusters.
        if (prefab.crowdedness > 0 && UnityEngine.Random.value < prefab.crowdedness && this.decorationCrowds.ContainsKey(prefab.name))
        {
            var existingPositions = this.decorationCrowds[prefab.name];
            var otherIndex = existingPositions[UnityEngine.Random.Range(0, existingPositions.Count)];
            var other = decorationList[otherIndex];

            pos = other.transform.position + other.transform.forward * prefab.radius * (2 + UnityEngine.Random.value);
        }

        // Sphere cast from 3 units above, down 3.2, with the prefab's radius against road, safe
        // area and fence layers. A hit means the decoration would overlap track or fencing.
        if (!Physics.SphereCast(pos + Vector3.up * 3, prefab.radius, -Vector3.up * 4f, out hit, 3.2f, layerMask | 1 << layerFence))
        {
            var distance = (floor.transform.position - pos).magnitude;
            if (distance > 0.6f + prefab.radius + prefab.min)
            {
                var instance = GameObject.Instantiate(prefab);
                var trans = instance.gameObject;
                trans.transform.position = pos;
                trans.transform.parent = this.transform;
                trans.transform.eulerAngles = new Vector3(0, UnityEngine.Random.Range(0, 360), 0);
                trans.transform.localScale = Vector3.one;
                trans.name = prefab.name;
                if (trans.name == "Fir")
                {
                    trans.transform.localScale = 0.9f * Vector3.one;
                }
                this.decorationList.Add(trans);
                if (!this.decorationCrowds.ContainsKey(prefab.name))
                {
                    this.decorationCrowds[prefab.name] = new List<int>();
                }
                // Records this copy's decorationList index under its name so later crowded
                // placements can find it.
                this.decorationCrowds[prefab.name].Add(this.decorationList.Count - 1);
                return true;
            }
        }

        if (tryNum < 4)
        {
            if (AddDecorationAtTile(tilePos, tile, afterGoal, tryNum + 1))
            {
                return true;
            }
        }



        return false;
    }

    /// <summary>
    /// Places one randomly chosen item from the first five decoration prefabs, so at least five
    /// must exist. It is jittered up to 0.1 in x and z, set at a fixed height, slightly tilted and
    /// scaled 1.2, if no road or fence is above or below.
    /// </summary>
    void AddReedAtPos(Vector3 pos)
    {
        Vector3 reedPos = pos + new Vector3(0.2f * (UnityEngine.Random.value - 0.5f), 0, 0.2f * (UnityEngine.Random.value - 0.5f));
        reedPos.y = -0.45f;
        if (!Physics.Raycast(reedPos + Vector3.up, -Vector3.up, 2f, layerMask | 1 << layerFence))
        {
            var distance = (floor.transform.position - reedPos).magnitude;
            if (distance > 0.6f)
            {
                GameObject prefab = GameObject.Instantiate(this.decorationPrefabs[UnityEngine.Random.Range(0, 5)]).gameObject;
                prefab.transform.position = reedPos;
                prefab.transform.parent = this.transform;
                prefab.transform.eulerAngles = new Vector3(8 * (UnityEngine.Random.value - 0.5f), UnityEngine.Random.Range(0, 360), 8 * (UnityEngine.Random.value - 0.5f));
                prefab.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                this.decorationList.Add(prefab);
            }
        }
    }

    /// <summary>
    /// Places a trunk pole beside a tile: offset sideways by translateX and lowered 0.64 below the
    /// tile. It skips the pole if road or fence is within 1 unit above the spot, or if a vertical
    /// 2-unit ray through the final spot hits either.
    /// </summary>
    void AddPoleAtTile(RoadTile tile, float translateX, float translateZ = 0, float translateY = 0)
    {
        var fenceOffset = -0.64f;

        var pos = tile.transform.position + translateX * tile.transform.right + translateZ * tile.transform.forward;
        pos.y += fenceOffset + translateY;
        RaycastHit hit;
        if (Physics.SphereCast(pos, 0.06f, Vector3.up, out hit, 1f, layerMask | 1 << layerFence))
        {
            return;
        }

        // start tile special
        if (tile.roadType == RoadType.st1)
        {
            // On the start line the pole is raised slightly and moved 0.3 forward, in line with
            // the start tile's layout.
            pos.y += 0.06f;
            pos = pos + 0.3f * tile.transform.forward;
        }

        // finish tile special
        if (tile.roadType == RoadType.fi1)
        {
            // At the finish line the pole also sets the confetti emitters 0.1 above the tile: the
            // left pair for negative translateX, the right pair otherwise. This happens even if
            // the final clearance ray then stops the pole.
            pos.y += 0.11f;
            pos = pos + 0.3f * tile.transform.forward;
            Vector3 confettiPos = pos;
            if (translateX < 0)
            {
                confettiPos.y = tile.transform.position.y + 0.1f;
                confetti.confettiLeft1.transform.position = confettiPos;
                confetti.confettiLeft2.transform.position = confettiPos;
            }
            else
            {
                confettiPos.y = tile.transform.position.y + 0.1f;
                confetti.confettiRight1.transform.position = confettiPos;
                confetti.confettiRight2.transform.position = confettiPos;
            }
        }

        if (Physics.Raycast(pos + Vector3.up, -Vector3.up, 2f, layerMask | 1 << layerFence))
        {
            return;
        }

        var tmp = Instantiate(decorationPole) as GameObject;
        tmp.transform.position = pos;
        tmp.transform.parent = this.transform;
        this.decorationList.Add(tmp);
    }

    public void AddFeverPickupAtPos(Vector3 pos)
    {
    }

    /// <summary>
    /// Instantiates the prefab for tileType at tr's position and rotation, links it after lastTile,
    /// works out indices, angles, fever and fence flags, feeds stream tiles, and makes it the new
    /// lastTile. Sequence tiles take their type and sequenceIndex from the sequence passed in.
    /// </summary>
    public void CreateAndAddTile(RoadType tileType, Transform tr, int yLevel, Sequence sequence)
    {
        // Indexing by the enum value relies on Awake's enum-ordered prefab list.
        GameObject tileGO = (GameObject)Instantiate(prefabs[(int)tileType]);
        RoadTile tmp = tileGO.GetComponent<RoadTile>();
        tmp.transform.position = tr.position;
        tmp.transform.rotation = tr.rotation;
        tmp.transform.parent = this.transform;
        tmp.yLevel = yLevel;
        tmp.sequenceType = SequenceType.none;


        roadList.Add(tmp);

        StreamScript stream;


        if (lastTile)
        {
			tmp.indexNumber = lastTile.indexNumber + 1;
			tmp.previousTile = lastTile;
			lastTile.nextTile = tmp;
			tmp.turnAngle = TurnAngleForRoadType (tileType);

            if (tileType == RoadType.fi1)
            {
                goalIndex = tmp.indexNumber + 1;
            }

			// Keeps the heading in the range above -180 and up to 180. Example: 180 + 45 = 225
			// becomes -135, and -135 - 45 = -180 becomes 180.
			var newAngle = lastTile.endAngle + tmp.turnAngle;
			if (newAngle > 180) 
			{
				newAngle -= 360;
			}
			if (newAngle <= -180) 
			{
				newAngle += 360;
			}

			tmp.endAngle = newAngle;
			tmp.startAngle = lastTile.endAngle;

            if (sequence != null)
            {
                tmp.sequenceType = sequence.sequenceType;
                // Position inside the section, counted from 0 at its first tile. Pole, lane,
                // report and floor rules all depend on it.
                tmp.sequenceIndex = tmp.indexNumber - sequence.startRoadIndex;

                // In 270-degree sections, the turning tiles get fever only past fenceEndsAt; 180
                // sections and fever sequences get it on every matching tile.
                if (sequence.sequenceType == SequenceType.left270)
                {
                    if ((tmp.roadType == RoadType.cl2) || (tmp.roadType == RoadType.l1) || (tmp.roadType == RoadType.cl3))
                    {
                        if (tmp.indexNumber > this.roadComplexity.fenceEndsAt)
                        {
                            tmp.hasFever = true;
                        }
                    }
                }

                if (sequence.sequenceType == SequenceType.right270)
                {
                    if ((tmp.roadType == RoadType.cr2) || (tmp.roadType == RoadType.r1) || (tmp.roadType == RoadType.cr3))
                    {
                        if (tmp.indexNumber > this.roadComplexity.fenceEndsAt)
                        {
                            tmp.hasFever = true;
                        }

                    }
                }

                if (sequence.sequenceType == SequenceType.left180 && tmp.roadType == RoadType.l1)
                {
                    tmp.hasFever = true;
                }

                if (sequence.sequenceType == SequenceType.right180 && tmp.roadType == RoadType.r1)
                {
                    tmp.hasFever = true;
                }

                if (sequence.sequenceType == SequenceType.fever || sequence.sequenceType == SequenceType.feverRight || sequence.sequenceType == SequenceType.feverLeft)
                {
                    tmp.hasFever = true;
                }
            }
        }
        else
        {
			// The first tile defines the reference heading of 45 degrees that the goal trigger
			// later looks for.
			tmp.indexNumber = 0;
			tmp.yLevel = yLevel;
            firstTile = tmp;
			tmp.startAngle = 45;
			tmp.endAngle = 45;
			tmp.turnAngle = 0;
        }



        if (tileType == RoadType.fi1)
        {
            goalIndex = tmp.indexNumber + 1;
        }

        // Fenced when before fenceEndsAt or inside the goal section. GenerateRoad's RoadComplexity
        // sets fenceEndsAt to 0, so there only goal tiles are fenced; BuildCustomRoadWithTiles
        // passes its own value.
        if (tmp.fence != null)
        {
            bool hasFence = false;
            if (tmp.indexNumber < this.roadComplexity.fenceEndsAt)
            {
                hasFence = true;
            }

            if ((tmp.sequenceType == SequenceType.goalFinish) && (tmp.sequenceIndex >= 0))
            {
                hasFence = true;
            }

            tmp.hasFence = hasFence;
        }

        // adjust floor position at goal
        if ((tmp.sequenceType == SequenceType.goalFinish) && tmp.sequenceIndex == 7)
        {
            // Moves the floor under the first s20 of the goal section, offset 0.02 in x and z,
            // while keeping its height.
            floor.transform.position = new Vector3(tmp.transform.position.x - 0.02f, floor.transform.position.y, tmp.transform.position.z - 0.02f);
        }

        // setup stream 
        stream = tmp.gameObject.GetComponent<StreamScript>();
        if (stream != null)
        {
            stream.Setup(this.streamProgress);
            this.streamProgress = this.streamProgress + stream.scale.y;

        }

        // Name such as "12.s1": index, then tile type.
        tmp.name = tmp.indexNumber + "." + tmp.roadType;
		lastTile = tmp;

    }

    /// <summary>
    /// Builds a road from names. A key starting with ":" starts the named SequenceType recipe, and
    /// any other key places one tile of that RoadType; both are matched case-insensitively. Reading
    /// starts at keyList[1], because keyIndex is incremented before each read. Tiles are placed
    /// without collision probes, and the loop stops when the keys run out and no sequence is
    /// active, or after 1000 passes.
    /// </summary>
    public void BuildCustomRoadWithTiles(Transform startTransform, string[] keyList, int yLevelStart, int fenceEndsAt, List<int> enemyStartPositions)
    {
        this.isDone = false;

        SetupDecorations();

        this.sideMaterial.color = ColorManager.instance.currentColorTheme.sideColor;
        this.floorMaterial.color = ColorManager.instance.currentUniverse.floorColor;
        RenderSettings.fogColor = ColorManager.instance.currentUniverse.fogColor;
        CameraScript.instance.mainCamera.GetComponent<Camera>().backgroundColor = ColorManager.instance.currentUniverse.fogColor;
        BossCamera.instance.bossCam.backgroundColor = ColorManager.instance.currentUniverse.fogColor;

        roadList = new List<RoadTile>();

        // Fixed complexity values stand in for the random settings; only fenceEndsAt is taken from
        // the caller.
        this.roadComplexity = new RoadComplexity(24, 0.6f);
        this.roadComplexity.fenceEndsAt = fenceEndsAt;

        currentSequence = null;

        var tileCounter = 0;
        var failSafeCounter = 0;
        var keyIndex = 0;


        currentTileInfo = new TileInfo(RoadType.st0, false, 0);
        CreateAndAddTile(currentTileInfo.roadType, startTransform, 1, currentSequence);

        // Extra grid tiles are added only in mass-start mode here, unlike GenerateRoad.
        if (GameManager.instance.massStart && !GameManager.instance.isBossLevel)
        {
            currentTileInfo = new TileInfo(RoadType.s0, false, 1);
            for (int i = 0; i < enemyStartPositions.Count - 1; i++)
            {
                CreateAndAddTile(currentTileInfo.roadType, lastTile.endPoint.transform, 1, currentSequence);
            }
        }

        currentTileInfo = new TileInfo(RoadType.st1, false, 0);
        CreateAndAddTile(currentTileInfo.roadType, lastTile.endPoint.transform, 1, currentSequence);

        for (var gMade = false; ((gMade == false) || (currentSequence != null)) && (failSafeCounter < 1000); failSafeCounter++)
        {
            // True while the current single tile or sequence entry still has copies left to place.
            var induceTileMake = currentTileInfo.repeat > 0;

            // Same shared-entry repeat counting as in GenerateRoad, so an entry with repeat n
            // yields n tiles.
            if ((currentTileInfo.repeat <= 0) && (currentSequence != null))
            {
                if (currentSequence.index < currentSequence.tiles.Count)
                {
                    currentTileInfo = currentSequence.tiles[currentSequence.index];
                    currentTileInfo.repeat--;
                    if (currentTileInfo.repeat <= 0)
                    {
                        currentSequence.index++;
                    }
                    induceTileMake = true;
                }
                else
                {
                    if (currentSequence.sequenceType == SequenceType.goalFinish)
                    {
                        gMade = true;
                    }
                    currentSequence = null;
                    if (currentSequence != null)
                    {
                        induceTileMake = false;
                    }
                }
            }


            // When nothing is pending, the next key is read in the same pass; a sequence key
            // places nothing until the next pass loads its first entry.
            if (induceTileMake == false)
            {
                keyIndex++;
                if (keyIndex >= keyList.Length)
                {
                    gMade = true;
                }
                else
                {
                    var key = keyList[keyIndex];

                    if (key.StartsWith(":"))
                    {
                        var keyText = key.Substring(1, key.Length - 1);
                        // Enum.Parse throws ArgumentException on a name that is not a member, so
                        // every key must name an existing sequence or tile type.
                        SequenceType type = (SequenceType)System.Enum.Parse(typeof(SequenceType), keyText, true);
                        currentSequence = new Sequence(type, lastTile.indexNumber + 1);
                    }
                    else
                    {
                        RoadType type = (RoadType)System.Enum.Parse(typeof(RoadType), key, true);
                        currentTileInfo = new TileInfo(type, false, 1);
                        induceTileMake = true;
                    }


                }

            }

            // Elevation changes follow the same rules as in GenerateRoad.
            if (induceTileMake)
            {
                var yLevel = lastTile.yLevel;
                if ((currentTileInfo.roadType == RoadType.bridgeUp) || (currentTileInfo.roadType == RoadType.l2a))
                {
                    yLevel++;
                }
                if (currentTileInfo.roadType == RoadType.bridgeDown)
                {
                    yLevel--;
                }


                CreateAndAddTile(currentTileInfo.roadType, this.lastTile.endPoint.transform, yLevel, currentSequence);
                currentTileInfo.repeat--;
                tileCounter++;

            }
        }

        MakeOptimalLane();

        DecorateRoad();

        SetupDucklings();

        this.isDone = true;
    }

    /// <summary>
    /// Removes the end tile and steps back one tile. The end tile needs a previous tile, and it
    /// must be the last entry of roadList for the list and the chain to stay in step.
    /// </summary>
    public void RemoveLastTile()
    {
        var tmp = this.lastTile.previousTile;
        tmp.nextTile = null;
        this.lastTile.previousTile = null;
        // DestroyImmediate takes the tile's colliders away at once, so the next probes in the same
        // generation loop no longer see it; Destroy would wait until the end of the frame.
        GameObject.DestroyImmediate(lastTile.gameObject);
        lastTile = tmp;
        roadList.RemoveAt(roadList.Count - 1);
    }

    /// <summary>
    /// Unlinks every tile, then queues tiles, poles, decorations and ducklings for destruction,
    /// leaving lastTile null for the next build. decorationList must already exist, which
    /// PlaceAllPoles ensures.
    /// </summary>
    public void DestroyRoad(){
        this.firstTile = null;
        this.lastTile = null;
        for (var i = 0; i < roadList.Count; i++)
        {
            var tile = roadList[i];
            tile.previousTile = null;
            tile.nextTile = null;
        }
        for (var i = 0; i < roadList.Count; i++)
        {
            Destroy(roadList[i].gameObject);
        }
        roadList.Clear();

         for (var i = 0; i < decorationList.Count; i++)
        {
            Destroy(decorationList[i].gameObject);
        }
        decorationList.Clear();

        for (var i = 0; i < this.ducklingList.Count; i++)
        {
            Destroy(this.ducklingList[i].gameObject);
        }
        this.ducklingList.Clear();
    }


    /// <summary>
    /// Resets each tile's fever ramp, if it has one, without rebuilding the road.
    /// </summary>
    public void Respawn()
    {
        for (var i = 0; i < roadList.Count; i++)
        {
            var tile = roadList[i];

            if (tile.feverRamp != null)
            {
                tile.feverRamp.Reset();
            }
        }
    }

    /// <summary>
    /// Heading change per tile, in degrees: left-curving types -45, right-curving types +45, every
    /// other type 0. Repeated tiles add up, so four l1 give -180.
    /// </summary>
    int TurnAngleForRoadType(RoadType t)
    {
        switch (t)
        {
            case RoadType.l1:
            case RoadType.l2a:
            case RoadType.l2b:
            case RoadType.l2c:
            case RoadType.l3:
            case RoadType.l4:
            case RoadType.sl3:
                return -45;
            case RoadType.r1:
            case RoadType.r3:
            case RoadType.r4:
            case RoadType.sr3:
                return 45;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Chooses the next run. With probability freqSequences, at ground level and from player level
    /// 4 on, it starts a Sequence beginning at the next index. Otherwise a curve run follows an s1
    /// tile and a straight run follows other tiles, written into currentTileInfo.
    /// </summary>
    public void AssignRandomTile()
    {
        // check sequence frequency
        if (UnityEngine.Random.value < roadComplexity.freqSequences && (this.lastTile.yLevel <= 1) && (GameManager.instance.playerData.level >= 4))
        {
            // The sequence's first tile will take this index; collision undo and sequenceIndex are
            // measured from it.
            var idx = this.lastTile.indexNumber + 1;
            // create special sequence
            var seqRoad = UnityEngine.Random.value;

            // Doubling the roll sends boss levels to road-shaped sections only when the raw value
            // is below 0.4, a 40% share instead of 80%.
            if (GameManager.instance.isBossLevel)
            {
                seqRoad *= 2;
            }

            if (seqRoad < 0.8f)
            { // road

                // Cumulative thresholds: cv is advanced inside each condition, so the checks cover
                // 0 to 0.30, 0.30 to 0.60, and so on. Example: r = 0.45 fails the first check,
                // which moves cv to 0.30, then passes the second and picks right270.
                var r = UnityEngine.Random.value;
                var cv = 0f;
                if (r >= cv && r <= (cv = cv + 0.30f))
                {
                    currentSequence = new Sequence(SequenceType.left270, idx);
                }
                if (r >= cv && r <= (cv = cv + 0.30f))
                {
                    currentSequence = new Sequence(SequenceType.right270, idx);
                }
                if (r >= cv && r <= (cv = cv + 0.20f))
                {
                    currentSequence = new Sequence(SequenceType.left180, idx);
                }
                if (r >= cv && r <= (cv = cv + 0.20f))
                {
                    currentSequence = new Sequence(SequenceType.right180, idx);
                }
            }
            else
            {
                var r = UnityEngine.Random.value;
                var cv = 0f;


                if (r >= cv && r <= (cv = cv + 0.35f))
                {
                    currentSequence = new Sequence(SequenceType.bridge, idx);
                }
                if (r >= cv && r <= (cv = cv + 0.30f))
                {
                    currentSequence = new Sequence(SequenceType.bigOmega, idx);
                }
                if (r >= cv && r <= (cv = cv + 0.10f))
                {
                    currentSequence = new Sequence(SequenceType.leftSpiral, idx);
                }
                if (r >= cv && r <= (cv = cv + 0.25f))
                {
                    currentSequence = new Sequence(SequenceType.smallJump, idx);
                }

            }


            // Boss levels re-roll the whole choice instead of keeping a bridge.
            if (GameManager.instance.isBossLevel && (currentSequence.sequenceType == SequenceType.bridge))
            {
                AssignRandomTile();
                return;
            }
        }
        else
        {

            switch (this.lastTile.roadType)
            {
                case RoadType.s1:
                    AssignCurveAfterStraight();
                    break;
                case RoadType.bridgeDown:
                    if (UnityEngine.Random.Range(1, 3) < 0)
                    {
                        AssignCurveAfterStraight();
                    }
                    else
                    {
                        AssignStraightAfterCurve();
                    }
                    break;
                default:
                    AssignStraightAfterCurve();
                    break;
            }
        }
    }


    /// <summary>
    /// Chooses a curve type and a count of curve tiles, up to 14 times, until the resulting heading
    /// passes the difficulty filters; after 14 tries the last choice is kept. Result goes into
    /// currentTileInfo with probing enabled.
    /// </summary>
    public void AssignCurveAfterStraight()
    {

        RoadType curveType = UnityEngine.Random.Range(1, 3) == 1 ? RoadType.l1 : RoadType.r1; // curve
        var repeat = 2; // amount of curves

        var madeTile = false;
        var failSafeCounter = 0;
        while (!madeTile && failSafeCounter < 14)
        {
            madeTile = true;
            failSafeCounter++;

            curveType = UnityEngine.Random.Range(1, 3) == 1 ? RoadType.l1 : RoadType.r1; // curve

            // how often is special curve
            if (UnityEngine.Random.value < 0.2f)
            {
                // 20% of rolls use the l4 and r4 curve variants, which turn by the same 45 degrees
                // per tile.
                curveType = UnityEngine.Random.Range(1, 3) == 1 ? RoadType.l4 : RoadType.r4; // curve
            }

            var turnAngle = (curveType == RoadType.l1 || curveType == RoadType.l4) ? -45 : 45;

            var rndValue = UnityEngine.Random.Range(1, 101);
            var tileEndAngle = lastTile.endAngle;

            // random
            if ((tileEndAngle == 45) || (tileEndAngle == -45) || (tileEndAngle == -135) || (tileEndAngle == 135))
            {
                // Diagonal headings: 40% give 2 tiles, 20% give 3, 25% give 4, 5% give 5 and 10%
                // give 1. Headings of ±90 and the remaining headings below use their own splits.
                if (rndValue > 0 && rndValue <= 40)
                {
                    repeat = 2;
                }
                if (rndValue > 40 && rndValue <= 60)
                {
                    repeat = 3;
                }
                if (rndValue > 60 && rndValue <= 85)
                {
                    repeat = 4;
                }
                if (rndValue > 85 && rndValue <= 90)
                {
                    repeat = 5;
                }
                if (rndValue > 90 && rndValue <= 100)
                {
                    repeat = 1;
                }
            }
            else
            {
                if ((tileEndAngle == 90) || (tileEndAngle == -90))
                {
                    if (rndValue > 0 && rndValue <= 40)
                    {
                        repeat = 3;
                    }
                    if (rndValue > 40 && rndValue <= 50)
                    {
                        repeat = 4;
                    }
                    if (rndValue > 50 && rndValue <= 70)
                    {
                        repeat = 5;
                    }
                    if (rndValue > 70 && rndValue <= 100)
                    {
                        repeat = 1;
                    }
                }
                else
                {
                    if (rndValue > 0 && rndValue <= 10)
                    {
                        repeat = 2;
                    }
                    if (rndValue > 10 && rndValue <= 50)
                    {
                        repeat = 3;
                    }
                    if (rndValue > 50 && rndValue <= 85)
                    {
                        repeat = 4;
                    }
                    if (rndValue > 85 && rndValue <= 90)
                    {
                        repeat = 5;
                    }
                    if (rndValue > 90 && rndValue <= 100)
                    {
                        repeat = 1;
                    }
                }
            }

            // puzzle
            if (this.lastTile.indexNumber >= this.minRoadLength - 3)
            {
                // Near the required length, the turn is forced so the heading returns to 45.
                // Example: -90 + 3 × 45 = 45 and 135 - 2 × 45 = 45. The goal trigger in
                // GenerateRoad needs exactly this heading.
                if (tileEndAngle == 0)
                {
                    curveType = RoadType.r1;
                    repeat = 1;
                    turnAngle = 45;
                }
                if (tileEndAngle == -45)
                {
                    curveType = RoadType.r1;
                    repeat = 2;
                    turnAngle = 45;
                }
                if (tileEndAngle == -90)
                {
                    curveType = RoadType.r1;
                    repeat = 3;
                    turnAngle = 45;
                }
                if (tileEndAngle == -135)
                {
                    curveType = RoadType.r1;
                    repeat = 4;
                    turnAngle = 45;
                }
                if (tileEndAngle == 90)
                {
                    curveType = RoadType.l1;
                    repeat = 1;
                    turnAngle = -45;
                }
                if (tileEndAngle == 135)
                {
                    curveType = RoadType.l1;
                    repeat = 2;
                    turnAngle = -45;
                }
                if (tileEndAngle == 180)
                {
                    curveType = RoadType.l1;
                    repeat = 3;
                    turnAngle = -45;
                }
            }


            // visual turning tiles
            if (repeat == 2)
            {
                // Two-tile turns switch to the l4 or r4 variant 66% of the time, and always when
                // the heading is already at 90 degrees or beyond.
                if ((UnityEngine.Random.value < 0.66f) || (Mathf.Abs(tileEndAngle) >= 90))
                {
                    if (curveType == RoadType.l1)
                    {
                        curveType = RoadType.l4;
                    }
                    if (curveType == RoadType.r1)
                    {
                        curveType = RoadType.r4;
                    }
                }

            }

            // Heading after the whole run, wrapped like CreateAndAddTile. Example: 135 + 2 × 45 =
            // 225 becomes -135.
            var nextAngle = tileEndAngle + turnAngle * repeat;
            if (nextAngle > 180)
            {
                nextAngle -= 360;
            }
            if (nextAngle <= -180)
            {
                nextAngle += 360;
            }



            // Each heading facing away from the start is kept only with its difficulty frequency.
            // Example: difficulty 0.5 gives freqSouthWest 0.225, so about 77.5% of runs ending at
            // -135 are rejected and redrawn.
            if (nextAngle == -135 && UnityEngine.Random.value > roadComplexity.freqSouthWest)
            {
                madeTile = false;
            }
            if (nextAngle == 135 && UnityEngine.Random.value > roadComplexity.freqSouthEast)
            {
                madeTile = false;
            }
            if (nextAngle == 180 && UnityEngine.Random.value > roadComplexity.freqTurnSouth)
            {
                madeTile = false;
            }
            if (nextAngle == 90 && UnityEngine.Random.value > roadComplexity.freqTurnEastOrWest)
            {
                madeTile = false;
            }
            // On the first six tiles, no run may end at 90 degrees or more.
            if ((lastTile.indexNumber < 6) && (nextAngle >= 90))
            {
                madeTile = false;
            }
        }

        currentTileInfo.roadType = curveType;
        currentTileInfo.repeat = repeat;
        currentTileInfo.collisionCheck = true;
    }




    /// <summary>
    /// Chooses the length of a straight s1 run. The base is 1 to 2 plus 0 to 2, so 1 to 4 tiles.
    /// Video recording uses 3, and headings of ±90 use 1 to 2. A long-straight roll, with chance
    /// freqLongStraight, gives 3 to 7 tiles for headings between 40 and 160, otherwise 3 to 5.
    /// </summary>
    void AssignStraightAfterCurve()
    {
        RoadType type = UnityEngine.Random.Range(1, 3) == 1 ? RoadType.l1 : RoadType.r1; // curve
        var repeat = 2; // amount of curves

        type = RoadType.s1;
        if ((UnityEngine.Random.Range(1, 101) <= 100))
        {
            repeat = (UnityEngine.Random.Range(1, 3) + UnityEngine.Random.Range(0, 3));
            if (GameManager.instance.recordVideo)
            {
                repeat = (UnityEngine.Random.Range(3, 4));
            }
            if ((lastTile.endAngle == 90) || (lastTile.endAngle == -90))
            {
                repeat = (UnityEngine.Random.Range(1, 3));
            }

            if (UnityEngine.Random.value <= roadComplexity.freqLongStraight)
            {
                if ((lastTile.endAngle > 40) && (lastTile.endAngle < 160))
                {
                    repeat = UnityEngine.Random.Range(3, 8);
                }
                else
                {
                    repeat = (UnityEngine.Random.Range(1, 3) + UnityEngine.Random.Range(2, 4));
                }

            }
        }
        else
        {
            type = (lastTile.roadType == RoadType.r1) ? RoadType.l1 : RoadType.r1;
            repeat = UnityEngine.Random.Range(1, 4);
        }


        currentTileInfo.roadType = type;
        currentTileInfo.repeat = repeat;
        currentTileInfo.collisionCheck = true;
    }

    /// <summary>
    /// Creates an unparented sphere primitive with diameter 2 × radius at pos, for viewing probe
    /// positions in the scene.
    /// </summary>
    public void createDebugSphere(Vector3 pos, float radius, string name)
    {
        GameObject tmp = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        tmp.transform.position = pos;
        tmp.transform.localScale = new Vector3(2 * radius, 2 * radius, 2 * radius);
        tmp.name = name;
    }

    /// <summary>
    /// Logs the types of every tile except the first and last as quoted, comma-separated names.
    /// </summary>
    public void PrintRoad()
    {
        var str = "";
        for (var i = 1; i < (roadList.Count - 1); i++)
        {
            var tile = roadList[i];
            str += "\"" + tile.roadType.ToString() + "\",";
        }
        Debug.Log(str);
    }


    /// <summary>
    /// Probabilities used while generating, scaled linearly by difficulty. Example: difficulty 0.5
    /// gives freqSouthWest and freqSouthEast 0.225, freqTurnSouth 0.15, freqTurnEastOrWest 0.2,
    /// freqLongStraight 0.025 and freqSequences 0.25.
    /// </summary>
    public class RoadComplexity
    {
        public float freqSouthWest;
        public float freqSouthEast;
        public float freqUTurn;
        public float freqLongStraight;
        public float freqTurnNorth;
        public float freqTurnEastOrWest;
        public float freqTurnSouth;
        public float freqSequences;

        public int fenceEndsAt = 0;

        public RoadComplexity(int level, float difficulty)
        {
            // At difficulty 0 each rare heading is still allowed 5% of the time, and at difficulty
            // 1 this one rises to 40%.
            freqSouthWest = 0.05f + 0.35f * difficulty;       // 2 straight = 135 degree
            freqSouthEast = 0.05f + 0.35f * difficulty;       // 2 straight
            freqTurnNorth = 0.56f;       // 2 straight
            freqTurnSouth = 0.05f + 0.20f * difficulty;       // 3 straight = 180 degree
            freqTurnEastOrWest = 0.05f + 0.30f * difficulty;  // 2 turns
            freqUTurn = 0.40f * difficulty;

            freqLongStraight = 0.05f * difficulty;

            // Chance per run choice that AssignRandomTile starts a scripted section: 0.15 at
            // difficulty 0 up to 0.35 at difficulty 1.
            this.freqSequences = 0.15f + 0.20f * difficulty;

            // fence end
            this.fenceEndsAt = 0;
            if (GameManager.instance.recordVideo)
            {
                this.fenceEndsAt = 0;
            }

        }
    }

    /// <summary>
    /// One pending tile type with its probe flag and remaining count. Sequence entries are handed
    /// to currentTileInfo by reference, so changes made through currentTileInfo also change the
    /// entry stored in the sequence.
    /// </summary>
    public class TileInfo
    {
        public RoadType roadType;
        public bool collisionCheck;
        /// <summary>
        /// Copies still to place. It can go below zero after the last copy, because both the load
        /// step and the placement step decrement it.
        /// </summary>
        public int repeat;

        public TileInfo(RoadType roadType, bool collisionCheck, int repeat)
        {
            this.roadType = roadType;
            this.collisionCheck = collisionCheck;
            this.repeat = repeat;
        }
    }
}
