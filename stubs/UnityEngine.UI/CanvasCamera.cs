// Stand-in for the UI side of UnityEngine: Canvas, CanvasGroup, ICanvasRaycastFilter, Camera (real projection math for a perspective or
// orthographic camera filling the Screen), RectTransformUtility (screen points to rect space and back) and the
// text enums. Nothing is rendered.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Mimics the engine's canvas and camera types without rendering. Camera maps points between
    /// world and screen through its transform and a perspective or orthographic frustum.
    /// RectTransformUtility casts the ray through a screen point onto a rect's plane to find local
    /// points and hits.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is Canvas c) root = c;
                return root;
            }
        }
        // Layout and meshes are not rebuilt by the canvas here (LayoutRebuilder does the layout), so this does nothing.
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float a = 1f;
        public float alpha { get => a; set => a = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }

    public sealed class Camera : Behaviour
    {
        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        static int pixelWidth => Screen.width;
        static int pixelHeight => Screen.height;
        static float aspect => (float)pixelWidth / Math.Max(1, pixelHeight);

        // Half the view's height at a depth (in camera space, z forward).
        float HalfHeight(float z) => orthographic ? orthographicSize : z * MathF.Tan(fieldOfView * 0.5f * MathF.PI / 180f);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.InverseTransformPoint(position);
            float h = HalfHeight(p.z);
            if (h == 0f) return new Vector3(pixelWidth * 0.5f, pixelHeight * 0.5f, p.z);
            return new Vector3((p.x / (h * aspect) + 1f) * 0.5f * pixelWidth, (p.y / h + 1f) * 0.5f * pixelHeight, p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            Vector3 local = new Vector3((position.x / pixelWidth * 2f - 1f) * h * aspect, (position.y / pixelHeight * 2f - 1f) * h, position.z);
            return transform.TransformPoint(local);
        }
    }

    public static class RectTransformUtility
    {
        // With no camera (an overlay canvas) world space is screen pixels.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
            => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        // Where the ray through the screen point meets the rect's plane.
        static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            if (rect == null) return false;
            Vector3 origin, dir;
            if (cam == null) { origin = new Vector3(screenPoint.x, screenPoint.y, rect.position.z - 1f); dir = new Vector3(0f, 0f, 1f); }
            else if (cam.orthographic) { origin = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f)); dir = cam.transform.rotation * new Vector3(0f, 0f, 1f); }
            else { origin = cam.transform.position; dir = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 1f)) - origin; }
            Vector3 normal = rect.rotation * new Vector3(0f, 0f, -1f);
            float along = Vector3.Dot(dir, normal);
            if (Mathf.Abs(along) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - origin, normal) / along;
            worldPoint = origin + dir * t;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
            => ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
            => RectangleContainsScreenPoint(rect, screenPoint, null);
    }
}
