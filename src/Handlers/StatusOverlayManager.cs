/*
 * Fades one shared full-screen tinted overlay toward a requested opacity. A lazily created
 * singleton builds the overlay through VignetteHelper in Awake. UpdateOverlay sets the tint and
 * the target alpha. Update eases the alpha toward that target each frame and hides the overlay
 * once it reaches zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ObroVio.Helpers;

namespace ObroVio.Handlers
{
    public class StatusOverlayManager : MonoBehaviour
    {
        private static StatusOverlayManager _instance;
        /// <summary>
        /// Reading this when no instance exists creates a persistent GameObject, and AddComponent
        /// runs Awake at once, which registers the instance and builds the overlay.
        /// </summary>
        public static StatusOverlayManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("StatusOverlayManager_AutoCreated");
                    _instance = go.AddComponent<StatusOverlayManager>();
                    UnityEngine.Object.DontDestroyOnLoad(go);
                }
                return _instance;
            }
        }

        // Master UI Panel reference
        private GameObject _masterOverlay;
        private UnityEngine.UI.Image _overlayImage;

        // Target transition states
        private float _targetAlpha = 0f;
        private const float FadeSpeed = 1.5f;

        void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
                UnityEngine.Object.DontDestroyOnLoad(gameObject);
            }
            else if (_instance != this)
            {
                // A second manager destroys itself and returns before building an overlay, so only
                // one master overlay is ever created by this class.
                UnityEngine.Object.Destroy(gameObject);
                return;
            }

            // Initialize our communal master overlay canvas once at startup
            _masterOverlay = VignetteHelper.CreateOverlay("MasterStatusOverlay", new Color(1f, 1f, 1f, 0f), false);
            if (_masterOverlay != null)
            {
                _overlayImage = _masterOverlay.GetComponentInChildren<UnityEngine.UI.Image>(true);
            }
        }

        /// <summary>
        /// This component lives on its own GameObject, not on the overlay, so it keeps updating
        /// after the overlay is deactivated.
        /// </summary>
        void Update()
        {
            if (_masterOverlay == null || _overlayImage == null) return;

            float current = _overlayImage.color.a;
            if (!Mathf.Approximately(current, _targetAlpha))
            {
                // Alpha moves by 1.5 per second, so going from 0 to a target of 0.6 takes about
                // 0.4 seconds.
                float next = Mathf.MoveTowards(current, _targetAlpha, Time.deltaTime * FadeSpeed);
                VignetteHelper.SetIntensity(_masterOverlay, next);

                // Toggle GameObject state off only once fully faded out safely
                if (next <= 0f && _targetAlpha == 0f)
                {
                    _masterOverlay.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Called by MessageRouter or stat loop updates to resolve the current priority state tier
        /// </summary>
        public void UpdateOverlay(Color color, float intensity, bool enabled, float strength = 1.0f)
        {
            if (_masterOverlay == null) return;

            if (enabled)
            {
                // For example, intensity 0.8 with strength 0.5 gives a target of 0.4, and
                // SetIntensity caps the applied alpha at 0.95.
                _targetAlpha = intensity * strength;
                _masterOverlay.SetActive(true);

                // Adopt tint instantly so color cross-overs don't flash visually
                if (_overlayImage != null)
                {
                    Color c = color;
                    c.a = _overlayImage.color.a; // Preserve alpha fading progress
                    _overlayImage.color = c;
                }
            }
            else
            {
                // Disabling only lowers the target, and the overlay stays visible until Update
                // fades it to zero and deactivates it.
                _targetAlpha = 0f;
            }
        }
    }
}
