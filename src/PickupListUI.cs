/*
 * Shows recent pickups as a stacked list of notifications in a screen-space overlay canvas. Create
 * builds the canvas and attaches this component, and Awake adds a zero-height root rect that every
 * entry hangs from. Callers push PickupData through Enqueue, and each Update runs Tick. Tick
 * places the root from Plugin settings, spawns at most one queued entry when the spawn timer
 * allows, ages out expired entries, then eases the rest toward their slots. A larger backlog
 * speeds up both spawning and expiry, and only the first exception from Tick is logged.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ItemPickupList;

public struct PickupData
{
    public Sprite Icon;
    public UnityEngine.AddressableAssets.AssetReferenceT<Sprite> IconReference;
    public string Name;
    public string Desc;
    /// <summary>
    /// Only its RGB part is used, as the hex color of the name, so alpha is ignored.
    /// </summary>
    public Color Color;
    /// <summary>
    /// Shown as a smaller "xN" suffix only when above 1.
    /// </summary>
    public int Count;
}

// Stacks the most recent pickups in a vertical list on-screen.
// New entries slide in at the end of the list; when one times out
// the rest close the gap by sliding in place.
// The whole HUD is a hand-built uGUI canvas, so it has no dependency on
// the game's own HUD prefab layout.
public class PickupListUI : MonoBehaviour
{
    /// <summary>
    /// Assigned only by Create.
    /// </summary>
    public static PickupListUI Instance;
    private const float Width = 380f;
    private const float Height = 56f;
    private const float Gap = 6f;
    private const float Margin = 20f;
    /// <summary>
    /// Governs both the horizontal slide and the fade-in.
    /// </summary>
    private const float SlideTime = 0.25f;
    private const float FadeTime = 0.5f;

    private RectTransform root;
    private TMP_FontAsset font;
    private readonly Queue<PickupData> waiting = new Queue<PickupData>();
    private readonly List<Entry> active = new List<Entry>();
    /// <summary>
    /// Counts down in backlog-scaled seconds and is reset to SpawnInterval on each dequeue.
    /// </summary>
    private float spawnTimer;
    /// <summary>
    /// Never cleared, so later Tick failures go unlogged.
    /// </summary>
    private bool errorLogged;

    private class Entry
    {
        public GameObject Go;
        public RectTransform Rt;
        public CanvasGroup Group;
        public float Age;
        public float CurY; // current animated y offset
    }

    public static void Create()
    {
        var go = new GameObject("ItemPickupListCanvas", typeof(Canvas), typeof(CanvasScaler));
        DontDestroyOnLoad(go);
        var c = go.GetComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay;
        // Draws above overlay canvases with a lower sorting order.
        c.sortingOrder = 500;
        var s = go.GetComponent<CanvasScaler>();
        s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        s.referenceResolution = new Vector2(1920f, 1080f);
        s.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
        s.matchWidthOrHeight = 0.5f;
        Instance = go.AddComponent<PickupListUI>();
    }

    private void Awake()
    {
        var r = new GameObject("ItemPickupListRoot", typeof(RectTransform));
        root = (RectTransform)r.transform;
        root.SetParent(transform, false);
        // Zero height, so entries are placed purely by y offsets around the root's pivot.
        root.sizeDelta = new Vector2(Width, 0f);
    }

    public void Enqueue(PickupData data)
    {
        waiting.Enqueue(data);
    }

    private TMP_FontAsset FindFont()
    {
        // Takes the first font found on any loaded HGTextMeshProUGUI, and falls back to the TMP
        // default if none has one.
        var texts = Resources.FindObjectsOfTypeAll<RoR2.UI.HGTextMeshProUGUI>();
        foreach (var t in texts)
        {
            if (t && t.font)
                return t.font;
        }
        return TMP_Settings.defaultFontAsset;
    }

    // Vertical target offsets (relative to the active horizontal anchor).
    private static float TargetY(int i, int count, float ay)
    {
        // The 28 is half of Height, which puts an entry's edge on the root because entries pivot
        // at their vertical center. With step 62, top slots are -28, -90, -152. Centered with
        // three entries, they are 62, 0, -62.
        float step = Height + Gap;
        if (ay >= 1f)
            return -28f - i * step; // top: first in the list is nearest the top
        if (ay <= 0f)
            return 28f + (count - 1 - i) * step; // bottom: last is nearest the bottom
        return (((count - 1) * 0.5f) - i) * step; // middle: the list is centered vertically
    }

    private void Update()
    {
        try
        {
            Tick();
        }
        catch (Exception e)
        {
            if (!errorLogged)
            {
                errorLogged = true;
                Plugin.Log.LogError("Pickup list error: " + e);
            }
        }
    }

    private void Tick()
    {
        if (!root) return;
        // Unscaled time keeps the list animating while game time is slowed or paused.
        float dt = Time.unscaledDeltaTime;

        Plugin.GetAnchor(Plugin.Position.Value, out float ax, out float ay);
        // Side margin from the screen edge; none on a centered axis.
        float mx = ax < 0.5f ? Margin : (ax > 0.5f ? -Margin : 0f);
        float my = ay < 0.5f ? Margin : (ay > 0.5f ? -Margin : 0f);
        Vector2 anchor = new Vector2(ax, ay);
        // Anchors and pivot are made equal so the root sits on the chosen screen point, offset
        // only by the margin and config.
        root.anchorMax = root.anchorMin = root.pivot = anchor;
        root.anchoredPosition = new Vector2(mx + Plugin.OffsetX.Value, my + Plugin.OffsetY.Value);
        root.localScale = Vector3.one * Plugin.Scale.Value;

        for (int i = active.Count - 1; i >= 0; i--)
        {
            // Drops entries whose GameObject was destroyed elsewhere, which Unity reports as null.
            if (active[i].Go == null)
                active.RemoveAt(i);
        }

        int backlog = waiting.Count + active.Count;
        // Example: 3 waiting plus 2 active gives a backlog of 5. With SpeedPerQueued 0.25, speed
        // is 1 + 4 × 0.25 = 2, then capped at MaxSpeed.
        float speed = 1f + Mathf.Max(0, backlog - 1) * Plugin.SpeedPerQueued.Value;
        speed = Mathf.Min(speed, Plugin.MaxSpeed.Value);

        spawnTimer -= dt * speed;

        if (waiting.Count > 0 && active.Count < Plugin.MaxVisible.Value && spawnTimer <= 0f)
        {
            var data = waiting.Dequeue();
            // The timer is reset before Spawn, so a failed entry still costs one interval, and its
            // data is dropped.
            spawnTimer = Plugin.SpawnInterval.Value;
            try
            {
                var entry = Spawn(data);
                active.Add(entry);
                // The new entry starts at its final slot, so it only slides horizontally while the
                // others shift.
                entry.CurY = TargetY(active.Count - 1, active.Count, ay);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Failed to create list entry (" + data.Name + "): " + e);
            }
        }

        float duration = Plugin.BaseDuration.Value;
        for (int i = active.Count - 1; i >= 0; i--)
        {
            var e = active[i];
            // Age is also scaled by speed, so a large backlog shortens each entry's time on
            // screen.
            e.Age += dt * speed;
            if (e.Age >= duration)
            {
                Destroy(e.Go);
                active.RemoveAt(i);
            }
        }

        // Left-anchored entries come in from the left, right-anchored ones from the right, and
        // centered ones only fade.
        float ox = ax < 0.5f ? -1f : (ax > 0.5f ? 1f : 0f);
        Vector2 entryAnchor = new Vector2(ax, 0.5f);
        for (int i = 0; i < active.Count; i++)
        {
            var e = active[i];
            float target = TargetY(i, active.Count, ay);
            // Frame-rate-independent smoothing. At 60 fps the factor is 1 - e^(-14/60), about 0.21
            // of the remaining gap per frame.
            e.CurY = Mathf.Lerp(e.CurY, target, 1f - Mathf.Exp(-14f * dt));

            e.Rt.anchorMax = e.Rt.anchorMin = e.Rt.pivot = entryAnchor;
            float p = Mathf.Clamp01(e.Age / SlideTime);
            // Ease-out curve: at p = 0.5, eased = 0.75, so most of the slide happens early.
            float eased = 1f - (1f - p) * (1f - p);
            // Slide in horizontally from beyond the anchored screen edge.
            float lx = ox * Mathf.Lerp(410f, 0f, eased);
            e.Rt.anchoredPosition = new Vector2(lx, e.CurY);

            float fadeIn = Mathf.Clamp01(e.Age / SlideTime);
            // Reaches 0 exactly at duration. For example, with duration 5 and age 4.75, fadeOut is
            // 0.5.
            float fadeOut = Mathf.Clamp01((duration - e.Age) / FadeTime);
            e.Group.alpha = Mathf.Min(fadeIn, fadeOut);
        }
    }

    /// <summary>
    /// Builds the background, icon and text hierarchy under root. If any step throws, it destroys
    /// the partial object and rethrows so Tick can log the failure.
    /// </summary>
    private Entry Spawn(PickupData d)
    {
        if (!font)
            font = FindFont();

        var go = new GameObject("Pickup", typeof(RectTransform), typeof(CanvasGroup), typeof(Image));
        try
        {
            var rt = (RectTransform)go.transform;
            rt.SetParent(root, false);
            rt.sizeDelta = new Vector2(Width, Height);

            var bg = go.GetComponent<Image>();
            bg.color = new Color(0f, 0f, 0f, 0.55f);

            var iconGo = new GameObject("Icon", typeof(RectTransform), typeof(Image));
            var iconRt = (RectTransform)iconGo.transform;
            iconRt.SetParent(rt, false);
            iconRt.anchorMin = iconRt.anchorMax = new Vector2(0f, 0.5f);
            iconRt.pivot = new Vector2(0f, 0.5f);
            iconRt.sizeDelta = new Vector2(48f, 48f);
            iconRt.anchoredPosition = new Vector2(4f, 0f);
            var icon = iconGo.GetComponent<Image>();
            icon.preserveAspect = true;
            icon.raycastTarget = false;
            // Hands both the reference and the direct sprite to PickupIconLoader, which fills the
            // image.
            icon.gameObject.AddComponent<PickupIconLoader>().Load(icon, d.IconReference, d.Icon);

            var textGo = new GameObject("Text", typeof(RectTransform), typeof(RoR2.UI.HGTextMeshProUGUI));
            var textRt = (RectTransform)textGo.transform;
            textRt.SetParent(rt, false);
            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            // The left inset of 60 clears the icon, which spans 4 to 52.
            textRt.offsetMin = new Vector2(60f, 2f);
            textRt.offsetMax = new Vector2(-6f, -2f);
            var t = textGo.GetComponent<RoR2.UI.HGTextMeshProUGUI>();
            if (font) t.font = font;
            t.fontSize = 18;
            t.alignment = TextAlignmentOptions.Left;
            t.enableWordWrapping = false;
            t.overflowMode = TextOverflowModes.Ellipsis;
            string rgb = ColorUtility.ToHtmlStringRGB(d.Color);
            string count = d.Count > 1 ? " <size=80%>x" + d.Count + "</size>" : "";
            // The name is tinted with the entry's color. The description follows on a second,
            // smaller grey line, and ellipsis trims any overflow.
            t.text = "<color=#" + rgb + ">" + d.Name + "</color>" + count + "\n<size=70%><color=#CCCCCC>" + d.Desc
                     + "</color></size>";

            var cg = go.GetComponent<CanvasGroup>();
            // Stays invisible until Tick sets the alpha, and ignores raycasts so the list never
            // captures input.
            cg.alpha = 0f;
            cg.blocksRaycasts = false;
            cg.interactable = false;

            var entry = new Entry();
            entry.Go = go;
            entry.Rt = rt;
            entry.Group = cg;
            entry.Age = 0f;
            // Tick replaces this right after adding the entry.
            entry.CurY = 0f;
            return entry;
        }
        catch
        {
            Destroy(go);
            throw;
        }
    }
}
