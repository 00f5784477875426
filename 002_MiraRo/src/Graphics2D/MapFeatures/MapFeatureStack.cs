/*
 * Adds type lookup to the map feature stack: Get returns the first feature in stack order of type
 * T, subclasses included, or null; TryGet wraps that as a bool.
 */
using UnityEssentials.Collections;

namespace MiraRo.Graphics2D.MapFeatures
{
    [System.Serializable]
    public class MapFeatureStack : ComponentStack<MapFeature>
    {
        public T Get<T>() where T : MapFeature
        {
            foreach (MapFeature feature in stack)
            {
                if (feature is T match)
                {
                    return match;
                }
            }

            return null;
        }

        public bool TryGet<T>(out T feature) where T : MapFeature
        {
            feature = Get<T>();
            return feature != null;
        }
    }
}
