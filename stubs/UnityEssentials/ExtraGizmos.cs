// Stand-in for UnityEssentials' ExtraGizmos and DebugUtility (editor gizmos and debug lines: nothing is drawn).
using UnityEngine;

namespace UnityEssentials
{
    public static class ExtraGizmos
    {
        public static void DrawPoint(Vector3 position, float size = 0.1f, bool depthTest = true) { }
        public static void DrawAxes(Vector3 position, Quaternion rotation, float size) { }
        public static void DrawArrow(Vector3 origin, Vector3 direction, float length) { }
        public static void DrawArrowBetween(Vector3 from, Vector3 to, Color? color = null, bool depthTest = true) { }
        public static void DrawText(Vector3 position, string text, Color? color = null, TextAnchor anchor = TextAnchor.MiddleCenter) { }
        public static void DrawWireCircle(Vector3 center, Vector3 normal, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius, int segments = 16, bool depthTest = true, bool billboard = false) { }
        public static void DrawWireRectangle(Vector3 center, Vector3 normal, Vector2 size, bool depthTest = true) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCombinedCube(Vector3 center, Vector3 size, float fillAlpha) { }
        public static void DrawWireCone(Vector3 position, AxisDirection direction, float radius, float height, int segments = 16, bool depthTest = true) { }
        public static void DrawCone(Vector3 position, AxisDirection direction, float radius, float height) { }
        public static void DrawCollider(Collider collider, float fillAlpha) { }
    }

    public static class DebugUtility
    {
        public static void DrawRaycast(Ray ray, RaycastHit hit, float distance, float size, Color color, float duration = 0f) { }
    }
}
