// Stand-in for UnityEssentials' extension methods (exceptions, numbers, vectors, colours, rects, components, keys).
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace UnityEssentials
{
    public static class Extensions
    {
        /// Logs the exception, preceded by the message when one is given.
        public static void LogException(this Exception exception, string message = null, Object context = null)
        {
            if (message != null)
                Debug.LogError(message, context);
            Debug.LogException(exception);
        }

        /// Wraps the exception in one that carries the message.
        public static Exception AddMessage(this Exception exception, string message) =>
            new Exception($"{message}: {exception.Message}", exception);

        public static float Abs(float value) => Math.Abs(value);

        /// Wraps an angle in degrees to -180..180.
        public static float ClampAngle(this float angle)
        {
            angle %= 360f;
            if (angle > 180f) angle -= 360f;
            else if (angle <= -180f) angle += 360f;
            return angle;
        }

        /// Seconds of the day as "HH:MM:SS".
        public static string ToTimeString(this int seconds) =>
            $"{seconds / 3600:00}:{seconds / 60 % 60:00}:{seconds % 60:00}";

        /// Deferred call in the editor; at run time the action runs at once.
        public static void EditorDelayCall(this Object obj, Action action) => action();

        /// The mask of the layers that collide with this layer.
        public static int GetCollisionLayerMask(this int layer)
        {
            int mask = 0;
            for (int i = 0; i < 32; i++)
                if (!Physics.GetIgnoreLayerCollision(layer, i))
                    mask |= 1 << i;
            return mask;
        }

        public static bool ContainsLayer(this LayerMask mask, int layer) => (mask.value & (1 << layer)) != 0;

        /// The Input System key for a legacy key code (Key.None when there is none).
        public static Key ToKey(this KeyCode keyCode)
        {
            string name = keyCode.ToString();
            if (name.StartsWith("Alpha")) name = "Digit" + name.Substring(5);
            else if (name.StartsWith("Keypad")) name = "Numpad" + name.Substring(6);
            else if (name.EndsWith("Control")) name = name.Replace("Control", "Ctrl");
            else if (name.EndsWith("Command") || name.EndsWith("Windows") || name.EndsWith("Apple"))
                name = name.StartsWith("Left") ? "LeftMeta" : "RightMeta";
            else if (name == "Return") name = "Enter";
            else if (name == "BackQuote") name = "Backquote";
            else if (name == "Numlock") name = "NumLock";
            else if (name == "Menu") name = "ContextMenu";
            else if (name == "Print") name = "PrintScreen";
            return Enum.TryParse(name, out Key key) ? key : Key.None;
        }
    }

    public static class VectorExtensions
    {
        public static Vector2 Abs(this Vector2 v) => new Vector2(Math.Abs(v.x), Math.Abs(v.y));
        public static float Sum(this Vector2 v) => v.x + v.y;
        public static float Max(this Vector3 v) => Mathf.Max(v.x, Mathf.Max(v.y, v.z));

        public static Vector2 XZ(this Vector3 v) => new Vector2(v.x, v.z);
        public static Vector2 XY(this Vector3 v) => new Vector2(v.x, v.y);
        /// (x, y, this.y): lays a 2D vector on the horizontal plane.
        public static Vector3 XVY(this Vector2 v, float y = 0) => new Vector3(v.x, y, v.y);

        public static Vector3 WithX(this Vector3 v, float x) => new Vector3(x, v.y, v.z);
        public static Vector3 WithY(this Vector3 v, float y) => new Vector3(v.x, y, v.z);
        public static Vector2 WithX(this Vector2 v, float x) => new Vector2(x, v.y);
        public static Vector2 WithY(this Vector2 v, float y) => new Vector2(v.x, y);

        public static Vector3 Clamp(this Vector3 v, float min, float max) =>
            new Vector3(Mathf.Clamp(v.x, min, max), Mathf.Clamp(v.y, min, max), Mathf.Clamp(v.z, min, max));

        /// Each angle wrapped to -180..180.
        public static Vector3 ClampAngle(this Vector3 v) =>
            new Vector3(v.x.ClampAngle(), v.y.ClampAngle(), v.z.ClampAngle());

        /// Degrees between this normal and up.
        public static float GetSlopeAngle(this Vector3 normal) => Vector3.Angle(normal, Vector3.up);

        public static Quaternion ExtractRotation(this Matrix4x4 m) =>
            Quaternion.LookRotation(m.GetColumn(2), m.GetColumn(1));
    }

    public static class ColorExtensions
    {
        public static Color WithAlpha(this Color c, float alpha) => new Color(c.r, c.g, c.b, alpha);
        public static Color MultiplyAlpha(this Color c, float factor) => new Color(c.r, c.g, c.b, c.a * factor);
    }

    public static class RectExtensions
    {
        /// Cuts a strip of the given width off the right edge.
        public static void SplitHorizontalRight(this Rect rect, float width, out Rect rest, out Rect right)
        {
            rest = new Rect(rect.x, rect.y, rect.width - width, rect.height);
            right = new Rect(rect.xMax - width, rect.y, width, rect.height);
        }

        /// Cuts a strip of the given height off the top.
        public static void SplitVertical(this Rect rect, float height, out Rect top, out Rect rest)
        {
            top = new Rect(rect.x, rect.y, rect.width, height);
            rest = new Rect(rect.x, rect.y + height, rect.width, rect.height - height);
        }

        /// Cuts a strip of the given height off the bottom; the strip comes first.
        public static void SplitVerticalBottom(this Rect rect, float height, out Rect bottom, out Rect rest)
        {
            bottom = new Rect(rect.x, rect.yMax - height, rect.width, height);
            rest = new Rect(rect.x, rect.y, rect.width, rect.height - height);
        }

        /// Shrinks every side by the amount.
        public static Rect Inset(this Rect rect, float amount) =>
            new Rect(rect.x + amount, rect.y + amount, rect.width - 2 * amount, rect.height - 2 * amount);
    }

    public static class ComponentExtensions
    {
        /// GetComponent that logs an error when the component is missing.
        public static T GetRequiredComponent<T>(this Component component)
        {
            T result = component.GetComponent<T>();
            if (result == null || (result is Object o && o == null))
                Debug.LogError($"{component.name} requires a {typeof(T).Name} component.", component);
            return result;
        }

        public static bool TryGetComponentInParent<T>(this Component component, out T result)
        {
            result = component.GetComponentInParent<T>();
            return result != null && !(result is Object o && o == null);
        }

        /// Editor selection; nothing is selected at run time.
        public static bool IsSelectedInEditor(this GameObject gameObject) => false;

        /// "Root/Child/Leaf". A name shared by several siblings gets its rank among them ("Leaf#1").
        public static string GetHierarchyPathString(this Transform transform)
        {
            string segment = transform.name;
            var parent = transform.parent;
            if (parent == null) return segment;

            int rank = 0, same = 0;
            for (int i = 0; i < parent.childCount; i++)
            {
                var sibling = parent.GetChild(i);
                if (sibling.name != segment) continue;
                if (sibling == transform) rank = same;
                same++;
            }
            if (same > 1) segment += "#" + rank;
            return parent.GetHierarchyPathString() + "/" + segment;
        }
    }
}
