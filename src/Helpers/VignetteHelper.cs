using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ObroVio.Helpers
{
    public static class VignetteHelper
    {
        /// <summary>
        /// Generated once and shared by every overlay created here.
        /// </summary>
        private static Sprite _generatedVignette;

        /// <summary>
        /// Generates and initializes a full-screen DontDestroyOnLoad overlay with a tinted vignette image.
        /// </summary>
        public static GameObject CreateOverlay(string name, Color color, bool startEnabled = false)
        {
            // Root canvas
            GameObject obj = new GameObject(name);
            // The overlay survives scene loads, so whoever calls this owns destroying it.
            UnityEngine.Object.DontDestroyOnLoad(obj);

            Canvas canvas = obj.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 90; // Just under game menus to prevent clipping behind panels

            CanvasScaler scaler = obj.AddComponent<CanvasScaler>();
            // UI size scales with the screen relative to a 1920x1080 reference.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);

            // Vignette image holder
            GameObject imgObj = new GameObject("VignetteImage");
            imgObj.transform.SetParent(obj.transform);

            Image img = imgObj.AddComponent<Image>();
            if (_generatedVignette == null)
            {
                _generatedVignette = CreateRadialSprite();
            }
            img.sprite = _generatedVignette;
            img.type = Image.Type.Simple;
            // The alpha of color is the starting intensity. SetIntensity later replaces only the
            // alpha and keeps the tint.
            img.color = color;
            img.raycastTarget = false; // Crucial: Prevents the graphic overlay from stopping gameplay mouse clicks

            RectTransform rt = img.GetComponent<RectTransform>();
            // These anchors stretch the image over the whole canvas.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.one;

            // With startEnabled false the overlay stays hidden until something activates it.
            obj.SetActive(startEnabled);
            return obj;
        }

        /// <summary>
        /// Procedurally generates a transparent radial texture (clear center, opaque white border).
        /// </summary>
        private static Sprite CreateRadialSprite()
        {
            // Alpha is (dist / center)^2.5, clamped to 1. At the centre it is 0. At dist 64 it is
            // 0.5^2.5, about 0.18. At the edge midpoints (dist 128) and out into the corners it is
            // 1.
            int size = 256;
            Texture2D tex = new Texture2D(size, size);
            // Clamp stops sampling at the border from wrapping around to the opposite edge.
            tex.wrapMode = TextureWrapMode.Clamp;

            float center = size / 2.0f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    float alpha = Mathf.Clamp01(Mathf.Pow(dist / center, 2.5f));
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }

            // Apply uploads the SetPixel changes to the GPU. Without it the sprite would not show
            // them.
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Applies vignette intensity alpha level safely to ready display overlays
        /// </summary>
        public static void SetIntensity(GameObject overlay, float intensity)
        {
            if (overlay == null) return;
            Image img = overlay.GetComponentInChildren<Image>();
            if (img != null)
            {
                Color c = img.color;
                // Intensity is clamped to 0 to 0.95, so the tint never fully covers the screen.
                // For example, 1.2 becomes 0.95 and -0.3 becomes 0.
                c.a = Mathf.Clamp(intensity, 0f, 0.95f);
                img.color = c;
            }
        }
    }
}
