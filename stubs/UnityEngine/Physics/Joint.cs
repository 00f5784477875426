// Stand-in for UnityEngine's Joint and CharacterJoint (the link between two rigidbodies; only its connection is kept).
namespace UnityEngine
{
    public class Joint : Component
    {
        [SerializeField] private Rigidbody m_ConnectedBody;

        public Rigidbody connectedBody { get => m_ConnectedBody; set => m_ConnectedBody = value; }
    }

    public class CharacterJoint : Joint
    {
    }
}
