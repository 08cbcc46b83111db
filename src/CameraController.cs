using UnityEngine;

public class CameraController : MonoBehaviour
{
    public static Transform target;
    public Vector3 offsetFromTarget = new Vector3(0, 6, -8);

    //follows the target from behind, after it has moved this step
    void LateUpdate()
    {
        if (target == null)
        {
            return;
        }
        transform.position = target.position + target.rotation * offsetFromTarget;
        transform.rotation = target.rotation;
    }
}
