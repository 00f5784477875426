/*
 * Holds a heightmap texture and its height range as an asset, exposed through read-only
 * properties.
 */
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
	public class MapData : ScriptableObject
	{
		[SerializeField, ReadOnly] private Texture2D heightmap;
		[SerializeField] private FloatRange heightmapRange;
		public Texture2D Heightmap => heightmap;
		public FloatRange HeightmapRange => heightmapRange;
	}
}
