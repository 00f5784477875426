// Stand-in for Animation Rigging's Rig: keeps its weight (0..1); no constraints are solved.
namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        [SerializeField] private float m_Weight = 1f;

        public float weight { get => m_Weight; set => m_Weight = Mathf.Clamp01(value); }
    }
}
