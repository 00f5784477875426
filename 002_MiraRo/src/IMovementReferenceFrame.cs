/*
 * Interface for regions that report linear and angular velocity at a point, with a shared static
 * Instances list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiraRo
{
    public interface IMovementReferenceFrame
    {
        public static List<IMovementReferenceFrame> Instances = new();

        bool IsAffectedByReferenceFrame(Vector3 point);
        void GetReferenceFrameVelocity(Vector3 point, out Vector3 linearVelocity, out Vector3 angularVelocity);
    }
}
