/*
 * A component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace MiraRo
{
    public class GlobalAudioController : MonoBehaviour
    {
    }
}
