/*
 * Describes one road piece: lane and path transforms, fence, fever and arrow objects, and links to
 * neighbouring tiles. The hasFever setter hides every fever ramp, decides from the tile's sequence
 * type and index whether fever applies, shows at most the chosen ramp and swaps the plain sides
 * for it; hasFence and ShowArrow toggle their objects directly.
 */
using UnityEngine;



public class RoadTile : MonoBehaviour
{

    public Transform endPoint; // origo is for buildings and car, endpoint for pathing
    public Transform leftLane;
    public Transform rightLane;
    public Transform origo;

    public RoadType roadType;
    public GameObject fence;
    public GameObject sides;
    public bool horizontal; // Only straight tiles can be orientated vertically, to make for turnarounds
	public FeverSide feverRamp;
    public FeverSide feverStart;
    public FeverSide feverEnd;
    public GameObject fenceCollider;
    public GameObject startLine;
    public GameObject arrow90;
    public GameObject arrow135;
    public int turnAngle; // This is to correct car rotation for left 90 degree cars.

    bool _hasFence;
    bool _hasFever;
    public bool hasArrow;
    
    [HideInInspector]
    public int indexNumber;
    [HideInInspector]
    public int yLevel;
    [HideInInspector]
    public int startAngle;
    [HideInInspector]
    public int endAngle;
    
    public SequenceType sequenceType;
    public int sequenceIndex;
   
    [HideInInspector]
    public int carNum;

    [HideInInspector]
    public RoadTile nextTile;
    [HideInInspector]
    public RoadTile previousTile;

    [HideInInspector]
    public int innerLane;
    [HideInInspector]
    public int optimalLane;
    [HideInInspector]
    public int optimalEnemyLane;

  
    void Awake()
    {
        // Goes through the setter, so every tile starts with fever objects hidden and sides shown.
        hasFever = false;
    }

    /// <summary>
    /// show 1 shows the 90-degree arrow, 2 the 135-degree one, and any other value hides both.
    /// </summary>
    public void ShowArrow(int show)
    {
        if(arrow90 != null)
        {
            arrow90.SetActive(show == 1);
            hasArrow = show == 1;
        }
        if(arrow135 != null)
        {
            arrow135.SetActive(show == 2);
            // With both arrows present, show 1 keeps hasArrow true here; if arrow90 is missing,
            // show 1 leaves it false.
            hasArrow = show == 2 || (arrow90 != null && show == 1);
        }
        
    }

    public bool hasFever
    {
        get
        {
            return _hasFever;
        }
        set
        {   
            _hasFever = value;

            if(feverStart != null)
            {
                // All three ramps are hidden first so at most one is shown below.
                feverStart.transform.parent.gameObject.SetActive(false);
            }
            if(feverRamp != null)
            {
                feverRamp.transform.parent.gameObject.SetActive(false);
            }
            if(feverEnd != null)
            {
                feverEnd.transform.parent.gameObject.SetActive(false);
            }


            switch (this.sequenceType)
            {
                case SequenceType.left270:
                case SequenceType.right270:
                {
                    // Only indexes 4 to 7 of a 270 sequence keep fever; index 4 makes feverStart
                    // the ramp and index 7 feverEnd, and that choice stays in feverRamp for later
                    // sets. Those tiles need the matching object assigned, as it is used without a
                    // null check.
                    int firstIndex = 4;
                    int lastIndex = 7;
                    if(sequenceIndex < firstIndex || sequenceIndex > lastIndex)
                    {
                        _hasFever = false;
                    }
                    if(sequenceIndex == firstIndex)
                    {
                        feverRamp = feverStart;
                        feverRamp.transform.parent.gameObject.SetActive(value);
                    }
                    if(sequenceIndex == lastIndex)
                    {
                        feverRamp = feverEnd;
                        feverRamp.transform.parent.gameObject.SetActive(value);
                    }
                    if(feverRamp != null)
                    {
                        // Left270 at index 5 with value true shows the assigned ramp and hides
                        // sides; at index 8 fever is cleared, so the ramp is hidden and sides
                        // return.
                        feverRamp.transform.parent.gameObject.SetActive(_hasFever);
                    }
                    

                }
                break;
                case SequenceType.left180:
                case SequenceType.right180:
                {
                    // Here only indexes below 2 are cleared; index 2 takes feverStart and index 4
                    // feverEnd.
                    int firstIndex = 2;
                    int lastIndex = 4;
                    if(sequenceIndex < 2)
                    {
                        _hasFever = false;
                    }
                    if(sequenceIndex == firstIndex)
                    {
                        feverRamp =  feverStart;
                        feverRamp.transform.parent.gameObject.SetActive(value);
                    }
                    if(sequenceIndex == lastIndex)
                    {
                        feverRamp =  feverEnd;
                        feverRamp.transform.parent.gameObject.SetActive(value);
                    }
                    if(feverRamp != null)
                    {
                        feverRamp.transform.parent.gameObject.SetActive(_hasFever);
                    }
                    
                }
                break;
                case SequenceType.fever:
                case SequenceType.feverLeft:
                case SequenceType.feverRight:
                {
                    // Fever sequences keep fever only at indexes 1 and 2 and use the assigned
                    // feverRamp unchanged.
                    int firstIndex = 1;
                    int lastIndex = 2;
                    if(sequenceIndex < firstIndex || sequenceIndex > lastIndex)
                    {
                        _hasFever = false;
                    }
                    
                    if(feverRamp != null)
                    {
                        feverRamp.transform.parent.gameObject.SetActive(_hasFever);
                    }
                }
                break;
                default:
                break;
            }

            if(sides != null)
            {
                // Sides and fever ramp are mutually exclusive.
                sides.SetActive(!_hasFever);
            }

        }
    }

    public bool hasFence
    {
        get
        {
            return _hasFence;
        }
        set
        {
            _hasFence = value;
            // fence must be assigned, as it is toggled without a check.
            fence.SetActive(value);
        }
    }

    


    
}
