/*
 * Abstract inspector base for gauges, holding a value source plus minimum and maximum references.
 * When selected in the editor, it draws the value's connection gizmos in dark azure.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEssentials;

namespace MiraRo
{
    public abstract class Gauge : MonoBehaviour
    {
        [Space(20)] [SerializeField, Expand]
        protected ValueRef value;
        
        [Space(20)] [SerializeField, Expand]
        public ValueRef minValue;
        
        [SerializeField, Expand]
        public ValueRef maxValue;

        public ValueRef ValueSource => value;

        protected void OnDrawGizmosSelected()
        {
            Gizmos.color = Colors.darkAzure;
            value.DrawConnectionGizmos(transform);
        }
    }
}
