/*
 * Every frame, in edit mode too, moves this object to the local player's position plus a fixed
 * offset and can copy the player's rotation.
 */
using MiraRo.Players;
using UnityEngine;

namespace MiraRo
{

    [ExecuteAlways]
    public class FollowPlayer : MonoBehaviour
    {
        [SerializeField] private Vector3 localOffset;
        [SerializeField] private bool inheritRotation;

        private void LateUpdate()
        {
            if (Player.LocalInstance)
            {
                this.SetPosition(Player.LocalInstance.transform);
            }
        }

        private void SetPosition(Transform target)
        {
            // The offset is added in world space, so it does not turn with the player even when
            // rotation is inherited.
            this.transform.position = target.position + this.localOffset;
            if (this.inheritRotation)
            {
                this.transform.rotation = target.rotation;
            }
        }
    }
}
