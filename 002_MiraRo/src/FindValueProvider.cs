/*
 * In Awake, connects the gauges and lamp controllers under this object to a ValueProvider found on
 * a sibling object. It walks the parent's other children in order and takes the first one that
 * carries a ValueProvider. Every Gauge below is switched to read from it, and every
 * LampStateController gets it for its active state, and then the search stops. Without a parent or
 * a matching sibling, nothing changes.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace MiraRo
{
    public class FindValueProvider : MonoBehaviour
    {
        private void Awake()
        {
            if (transform.parent)
            {
                foreach (Transform sibling in transform.parent)
                {
                    // Skip this object
                    if (sibling == transform)
                        continue;
                    
                    if (sibling.TryGetComponent(out ValueProvider p))
                    {
                        foreach (var gauge in GetComponentsInChildren<Gauge>())
                        {
                            gauge.ValueSource.type = ValueRefType.ValueProvider;
                            gauge.ValueSource.valueProvider = p;
                        }

                        foreach (var lamp in GetComponentsInChildren<LampStateController>())
                        {
                            lamp.ActiveStateRef.valueProvider = p;
                        }
                        
                        return;
                    }
                }
            }
        }
    }
}
