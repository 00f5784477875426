// Stand-in for UnityEngine's Collision (what OnCollisionEnter/Exit receive: the other collider, contacts, impulse, relative velocity).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collision
    {
        private readonly ContactPoint[] m_Contacts;

        internal Collision(Collider other, ContactPoint[] contacts, Vector3 impulse, Vector3 relativeVelocity)
        {
            collider = other;
            m_Contacts = contacts;
            this.impulse = impulse;
            this.relativeVelocity = relativeVelocity;
        }

        public Collider collider { get; }
        public Vector3 impulse { get; }
        public Vector3 relativeVelocity { get; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                if (body != null) return body.transform;
                return collider != null ? collider.transform : null;
            }
        }

        public int contactCount => m_Contacts.Length;
        public ContactPoint[] contacts => (ContactPoint[])m_Contacts.Clone();
        public ContactPoint GetContact(int index) => m_Contacts[index];

        public int GetContacts(ContactPoint[] contacts)
        {
            int n = System.Math.Min(contacts.Length, m_Contacts.Length);
            for (int i = 0; i < n; i++) contacts[i] = m_Contacts[i];
            return n;
        }

        public int GetContacts(List<ContactPoint> contacts)
        {
            contacts.Clear();
            contacts.AddRange(m_Contacts);
            return m_Contacts.Length;
        }
    }
}
