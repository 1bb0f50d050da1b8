using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A duckling waiting on a road tile; the player's duck picks it up and it follows in a chain,
/// each duckling where its leader was ten physics steps before.
/// </summary>
public class Duckling : MonoBehaviour
{
    public List<Vector3> posList = new List<Vector3>();
    PlayerCar leaderDuck;
    Duckling leaderDuckling;
    bool following;

    public void Init(RoadTile tile)
    {
        following = false;
        transform.SetParent(tile.transform);
    }

    void OnTriggerEnter(Collider other)
    {
        PlayerCar duck = other.GetComponent<PlayerCar>();
        if (duck != null && !duck.isComputerCar && !following)
        {
            duck.AddDuckling(this);
        }
    }

    public void Connect(PlayerCar leader, bool respawn)
    {
        leaderDuck = leader;
        leaderDuckling = null;
        Follow(leader.transform, respawn);
    }

    public void Connect(Duckling leader, bool respawn)
    {
        leaderDuck = null;
        leaderDuckling = leader;
        Follow(leader.transform, respawn);
    }

    /// <summary>
    /// After a respawn the chain starts again right at its leader.
    /// </summary>
    void Follow(Transform leader, bool respawn)
    {
        following = true;
        transform.SetParent(null);
        gameObject.SetActive(true);
        if (respawn)
        {
            transform.position = leader.position;
            posList.Clear();
        }
    }

    public void ManualUpdate()
    {
        if (!following)
        {
            return;
        }
        List<Vector3> path = leaderDuck != null ? leaderDuck.posList : leaderDuckling.posList;
        if (path.Count == 0)
        {
            return;
        }
        transform.position = path[path.Count - 1];
        posList.Insert(0, transform.position);
        if (posList.Count > 10)
        {
            posList.RemoveAt(10);
        }
    }

    public void Release()
    {
        following = false;
    }

    /// <summary>
    /// At the goal hole the duckling leaves the chain and is hidden.
    /// </summary>
    public void Goal()
    {
        following = false;
        gameObject.SetActive(false);
    }
}
