/*
 * Shows the dye palette overlay for the build selection through a single persistent instance that
 * Ensure creates. Each LateUpdate first decides whether the overlay should show at all. The UI is
 * built lazily the first time it is wanted, retrying on later frames until Jotunn's front canvas
 * exists. After that, the swatches and texts are redrawn only when the colour index or the
 * language changes, and Shown exposes the current text to other code.
 */
using System.Collections.Generic;
using DoubleBeds.Core;
using DoubleBeds.Gameplay;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace DoubleBeds.UI
{
    /// <summary>
    /// Shows the dye palette on screen while a double bed is selected for building. The palette is a row of swatches with the current
    /// colour raised and highlighted, its name and the colour keys. The overlay is hidden while the build menu is open or the HUD is
    /// hidden, and it redraws only when the colour or the language changes.
    /// </summary>
    public class PaletteHud : MonoBehaviour
    {
        private static PaletteHud _instance;
        /// <summary>
        /// Returns an empty string when there is no instance, the UI is not built yet, or the
        /// overlay is hidden.
        /// </summary>
        public static string Shown => _instance != null && _instance._root != null && _instance._root.activeSelf ? _instance._name.text + " | " + _instance._keys.text : "";

        private GameObject _root;
        private RectTransform _marker;
        private readonly List<RectTransform> _swatches = new List<RectTransform>();
        private Text _name, _keys;
        private string _last;
        private const float Swatch = 30f, Gap = 6f;

        public static void Ensure()
        {
            // Calling this twice is harmless. On a headless server no overlay is created, so Shown
            // stays empty.
            if (_instance != null || GUIManager.IsHeadless()) return;
            var go = new GameObject("DB_PaletteHud");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<PaletteHud>();
        }

        private bool Build()
        {
            // Returns false when the canvas is not ready yet, so LateUpdate tries again on the
            // next frame.
            if (GUIManager.CustomGUIFront == null) return false;
            _swatches.Clear();
            _root = new GameObject("DB_PaletteRoot", typeof(RectTransform));
            var rt = _root.transform as RectTransform;
            rt.SetParent(GUIManager.CustomGUIFront.transform, false);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0f);
            rt.pivot = new Vector2(0.5f, 0f);
            // The row is every swatch plus the gaps between them. With ten dyes, for example, it
            // is 10 × 36 − 6 = 354, so w = max(378, 560) = 560.
            float row = Palette.All.Length * (Swatch + Gap) - Gap;
            rt.anchoredPosition = new Vector2(0f, 300f);
            float w = Mathf.Max(row + 24f, 560f);
            rt.sizeDelta = new Vector2(w, 118f);

            // A translucent dark panel behind the whole row.
            var bg = new GameObject("bg", typeof(RectTransform), typeof(Image));
            var brt = bg.transform as RectTransform;
            brt.SetParent(rt, false);
            brt.anchorMin = Vector2.zero; brt.anchorMax = Vector2.one; brt.offsetMin = brt.offsetMax = Vector2.zero;
            var img = bg.GetComponent<Image>();
            img.color = new Color(0f, 0f, 0f, 0.45f);
            img.raycastTarget = false;

            // The highlight plate that sits behind the selected swatch.
            _marker = Square(rt, "marker", new Color(1f, 0.83f, 0.42f), Swatch + 8f);

            // The swatches are created after the marker, so they draw on top of it. The marker is
            // 8 units larger, which leaves a 4-unit highlight border around the chosen swatch.
            for (int i = 0; i < Palette.All.Length; i++)
            {
                var dye = Palette.All[i];
                var sw = Square(rt, "swatch_" + dye.Key, new Color((float)dye.R, (float)dye.G, (float)dye.B), Swatch);
                // The swatches are anchored at the panel's bottom-left and pivot on their centre.
                // With w = 560 and row = 354, the first centre lands at x = 103 + 0 + 15 = 118.
                sw.anchoredPosition = new Vector2((w - row) * 0.5f + i * (Swatch + Gap) + Swatch / 2f, 52f);
                _swatches.Add(sw);
            }

            _name = GUIManager.Instance.CreateText("", rt, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -16f), GUIManager.Instance.AveriaSerifBold, 20, GUIManager.Instance.ValheimOrange, true, Color.black, w - 16f, 28f, false).GetComponent<Text>();
            _name.alignment = TextAnchor.MiddleCenter;
            _name.raycastTarget = false;
            _keys = GUIManager.Instance.CreateText("", rt, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 10f), GUIManager.Instance.AveriaSerifBold, 14, new Color(0.92f, 0.9f, 0.85f), true, Color.black, w - 16f, 20f, false).GetComponent<Text>();
            _keys.alignment = TextAnchor.MiddleCenter;
            _keys.raycastTarget = false;
            // Clearing the key forces a full redraw on the first frame after building.
            _last = null;
            return true;
        }

        private static RectTransform Square(RectTransform parent, string name, Color c, float size)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            var rt = go.transform as RectTransform;
            rt.SetParent(parent, false);
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(size, size);
            var img = go.GetComponent<Image>();
            img.color = c;
            img.raycastTarget = false;
            return rt;
        }

        private void LateUpdate()
        {
            // The overlay shows only when the option is on, a double bed is selected, and neither
            // the build menu nor a user-hidden HUD is in the way.
            bool want = Cfg.ShowPalette.Value && Selection.Active(out _) &&
                        !(Hud.IsPieceSelectionVisible() || (Hud.instance != null && Hud.instance.m_userHidden));
            if (!want)
            {
                if (_root != null && _root.activeSelf) _root.SetActive(false);
                return;
            }
            if (_root == null && !Build()) return;
            if (!_root.activeSelf) _root.SetActive(true);
            // The key joins the colour and the language, so switching language also re-translates
            // the texts even if the colour is unchanged.
            string state = Selection.Color + "/" + Localization.instance?.GetSelectedLanguage();
            if (state == _last) return;
            _last = state;
            for (int i = 0; i < _swatches.Count; i++)
            {
                bool on = i == Selection.Color;
                // Every swatch is reset on each redraw, so the previously selected one drops back
                // to its normal size and height of 52.
                _swatches[i].sizeDelta = Vector2.one * (Swatch + (on ? 2f : 0f));
                var p = _swatches[i].anchoredPosition; p.y = 52f + (on ? 5f : 0f);
                _swatches[i].anchoredPosition = p;
                // If Selection.Color matches no swatch, none is raised and the marker stays where
                // it was.
                if (on) _marker.anchoredPosition = _swatches[i].anchoredPosition;
            }
            var dye = Palette.Get(Selection.Color);
            _name.text = Lang.T("db_hud_title", Lang.T("db_color_" + dye.Key));
            // The key hint shows the configured colour keys as text inside the translated line.
            _keys.text = Lang.T("db_hud_keys", Cfg.KeyColor.Value, Cfg.KeyRecolor.Value);
        }
    }
}
