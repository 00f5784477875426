/*
 * Empty component with no fields or behaviour, so adding it to an object changes nothing.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEssentials;


namespace MiraRo {
    public class ReflectionProbeBaker : MonoBehaviour {
    }
}
