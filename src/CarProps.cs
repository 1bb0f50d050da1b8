/*
 * Holds a set of float tuning values with defaults and can duplicate them into a separate
 * instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CarProps
{

    

    public float followRoad = 0.049f;
    public float turnCar0 = 8.5f;
    public float turnCar1 = 7f;
    public float thrustValue = 1.6f;
    public float planAhead = 0.25f;
    public float drag = 1.05f;
    public float thrust = 0f;
    public float perfectMinimumRadius = 0.2f;

    /// <summary>
    /// Copies all eight fields into a new object, so later changes to either copy do not affect the
    /// other.
    /// </summary>
    public CarProps Clone()
    {
        CarProps clone = new CarProps()
        {
            followRoad = followRoad,
            turnCar0 = turnCar0,
            turnCar1 = turnCar1,
            thrustValue = thrustValue,
            planAhead = planAhead,
            drag = drag,
            thrust = thrust,
            perfectMinimumRadius = perfectMinimumRadius
        };
        return clone;
    }
}
