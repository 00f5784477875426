/*
 * Registers each Volume under a chosen type in a static map so other code can fetch it by type,
 * and None opts out. A later object with an already registered type logs an error, sets its own
 * type to None and destroys this component, which keeps the first registration. Destroying a
 * registered component removes its entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEssentials;

namespace MiraRo {
    [RequireComponent(typeof(Volume))]
    public class VolumeSingleton : MonoBehaviour {
        public enum Type {
            None,
            FreezeEffect,
            LowHealthEffect,
            SleepEffect,
            PhotoFilter
        }

        [SerializeField] private Type type;

        private static Dictionary<Type, Volume> Instances = new();

        void Start() {
            if (type == Type.None) return;
            // Volume's null check treats a destroyed Volume as null, so an entry whose Volume is
            // gone is overwritten instead of reported as a duplicate.
            if (Instances.GetValueOrDefault(type) != null) {
                Debug.LogError($"Multiple instances of VolumeSingleton with type {type} found, destroying duplicate.");
                type = Type.None;
                Destroy(this);
                return;
            }
            if(type != Type.None) Instances[type] = GetComponent<Volume>();
        }

        private void OnDestroy() {
            // A duplicate was set to None before its destroy, so it leaves the original's entry.
            Instances.Remove(type);
        }

        public static Volume Get(Type type) {
            if (type == Type.None) return null;
            return Instances.GetValueOrDefault(type);
        }

        /// <summary>
        /// Unlike Get, this returns true for an entry whose Volume was destroyed while its
        /// component lives. None is never stored, so passing it yields false.
        /// </summary>
        public static bool TryGet(Type type, out Volume volume) {
            return Instances.TryGetValue(type, out volume);
        }
    }
}
