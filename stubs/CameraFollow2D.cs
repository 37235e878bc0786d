// Replacement for the third-party 2D camera follower: keeps the camera rig on its target's x and y.
using UnityEngine;

namespace N.Fridman.CameraFollow.Scripts
{
    public class CameraFollow2D : MonoBehaviour
    {
        public Transform playerTransform;

        void LateUpdate()
        {
            if (playerTransform == null) return;
            Vector3 target = playerTransform.position;
            transform.position = new Vector3(target.x, target.y, transform.position.z);
        }
    }
}
