/*
 * Asset holding the styling that the map renderer and its compositor read: path styles and
 * animation values, point shape and size, range line and terrain colors, icons from a texture
 * array, a text atlas, and a lazily created text renderer. Most fields are plain inspector values;
 * only the text renderer and the icon lookup carry logic.
 */
using UnityEngine;

namespace MiraRo.Graphics2D
{
    [CreateAssetMenu(menuName = "Map Render Settings", order = 100)]
    public class WorldMapRenderSettings : ScriptableObject
    {
        #region Path Rendering

        [System.Serializable]
        public struct PathStyle : UnityEssentials.IDrawInlined
        {
            public enum Animation
            {
                Static,
                Animated
            }

            public DashStyleType dashStyleType;
            public Color color;
            public Animation colorAnimation;
        }

        [Space]
        public PathStyle activePathStyle;
        public PathStyle inactivePathStyle;
        public PathStyle highlightedPathStyle;
        [Range(0, 1)]
        public float pathAnimationAlpha = 0.25f;
        public float pathAnimationFrequency = 1f;
        public int pathLineWeight = 2;

        public bool pathPointFill;

        [Space]
        public ShapeType pathPointShape = ShapeType.Circle;
        /// <summary>
        /// Shown in the inspector only when the point shape is Polygon.
        /// </summary>
        [UnityEssentials.ShowIf(nameof(pathPointShape), ShapeType.Polygon)]
        public int pathPointPolygonSides = 3;
        public Size pathPointSize = Size.Pixels(8);

        #endregion

        #region Range Lines

        [Space]
        public Color rangeLineColor = Color.gray;
        public int rangeLineWeight = 1;

        #endregion

        #region Terrain Rendering

        [Space]
        public Color terrainGradientLowColor = Color.black;
        public Color terrainGradientHighColor = Color.white;
        public Color terrainContourLineColor = Color.white;

        #endregion

        #region Icons

        [System.Serializable]
        public class Icon
        {
            public int spriteIndex;
            public bool rotateIcon;
            public Color defaultColor = Color.white;
        }

        [Space]
        public Texture2DArray iconTextureArray;
        public int iconSize = 32;
        [UnityEssentials.Expand(true)]
        public Icon vehicleIcon;
        [UnityEssentials.Expand(true)]
        public Icon checkpointIcon;
        [UnityEssentials.Expand(true)]
        public Icon resourceIcon;

        #endregion

        public TextGridAtlas textGridAtlas;

        [SerializeField] private TextRenderer textRendererPrefab;

        private TextRenderer textRendererInstance;
        public TextRenderer TextRenderer
        {
            get
            {
                // Created from the prefab on first access and reused afterwards; while no prefab
                // is assigned the getter returns null and creates nothing.
                if (textRendererInstance == null)
                {
                    if (textRendererPrefab == null)
                    {
                        return null;
                    }

                    // The copy is kept inactive, hidden and excluded from saving, so it does not
                    // show or persist in the scene on its own.
                    textRendererInstance = Instantiate(textRendererPrefab);
                    textRendererInstance.gameObject.SetActive(false);
                    textRendererInstance.gameObject.hideFlags = HideFlags.HideAndDontSave;
                }

                return textRendererInstance;
            }
        }

        /// <summary>
        /// Maps 0, 1 and 2 to the vehicle, checkpoint and resource icons; any other index, negative
        /// included, yields the vehicle icon.
        /// </summary>
        public Icon GetIcon(int i)
        {
            switch (i)
            {
                case 0: return vehicleIcon;
                case 1: return checkpointIcon;
                case 2: return resourceIcon;
                default: return vehicleIcon;
            }
        }
    }
}
