using UnityEngine;

/// <summary>
/// Follows the lander at a fixed distance unless something else moves it.
/// </summary>
public class MainCamera : MonoBehaviour
{
    public bool CustomMovement;
    public Vector3 Distance = new Vector3(0f, 2f, -10f);

    public Vector3 Target()
    {
        Lander lander = Game.Instance.CurrentLander;
        return lander != null ? lander.transform.position + Distance : transform.position;
    }

    public void JumpToTarget()
    {
        transform.position = Target();
    }

    void Update()
    {
        if (!CustomMovement)
        {
            JumpToTarget();
        }
    }
}
