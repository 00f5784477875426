/*
 * Records a rigidbody's position, rotation, linear velocity and angular velocity each time
 * PreFixedUpdate runs. It exposes them as properties that are publicly readable and privately set.
 */
using UnityEngine;

namespace UnityPackagesProject6
{
    [RequireComponent(typeof(Rigidbody))]
    public class KCCPlatform : MonoBehaviour
    {
        Rigidbody rigidbody;
        public Vector3 PreviousPosition { get; private set; }
        public Quaternion PreviousRotation { get; private set; }
        public Vector3 PreviousLinearVelocity { get; private set; }
        public Vector3 PreviousAngularVelocity { get; private set; }

        private void OnEnable()
        {
            // Fetched on enable; RequireComponent ensures a Rigidbody exists on the object.
            rigidbody = GetComponent<Rigidbody>();
        }

        private void OnDisable()
        {
        }

        void PreFixedUpdate()
        {
            PreviousPosition = rigidbody.position;
            PreviousRotation = rigidbody.rotation;
            PreviousLinearVelocity = rigidbody.linearVelocity;
            PreviousAngularVelocity = rigidbody.angularVelocity;
        }
    }
}
