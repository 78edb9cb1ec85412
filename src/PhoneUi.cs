/*
 * Draws a phone, tablet, PC monitor or arcade cabinet overlay with Unity's immediate-mode GUI,
 * along with the hold-to-open ring, notification banners and full-screen flashes. Every OnGUI pass
 * goes through Draw, which first runs Layout. Layout recomputes the device rectangles and the
 * scale unit U, and every later size is a multiple of U. The device frame is drawn first, then the
 * wallpaper and status or task bar, then either the home grid or the current app under a title
 * bar, and finally the bottom bar. Apps draw their own content through the public Text and
 * DrawRows helpers, so those helpers rely on U and Screen from the same pass. Keyboard and gamepad
 * navigation goes through HomeNav, which shares HomeSel and HomeCols with the mouse handling in
 * DrawHome.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WobblyLifePlus
{
    /// <summary>
    /// Holds the layout and the transient visual state for one PhoneMod, which supplies device
    /// type, open state, apps and actions; nothing here changes the mod except through its methods.
    /// </summary>
    sealed class PhoneUi
    {
        /// <summary>
        /// One queued notification; Start and Until are unscaled-time stamps that drive the
        /// fade-in, the fade-out and the removal.
        /// </summary>
        sealed class Banner
        {
            public string Title;
            public string Text;
            public string Icon;
            public float Start;
            public float Until;
        }

        /// <summary>
        /// Newest banners are at the end, and the list is capped at three by Notify.
        /// </summary>
        readonly List<Banner> banners = new List<Banner>();
        readonly PhoneMod mod;

        /// <summary>
        /// One label style shared by all text calls and mutated before each one, so every caller
        /// sets each field it depends on.
        /// </summary>
        GUIStyle lbl;
        Vector2 lastMouse;
        /// <summary>
        /// True only when the cursor moved more than 2 pixels since the previous repaint; hover
        /// selection waits for it so a resting cursor does not override keyboard choices.
        /// </summary>
        bool mouseMoved;

        // last screen flash
        float flashStart, flashLen;
        float ringStart;
        Color flashColor;
        bool rings;

        // per frame layout
        public float U;
        public Rect Phone;
        public Rect Screen;

        public int HomeSel;      // grid position of the selected app
        public int HomeCols = 4; // wraps at this many per row
        /// <summary>
        /// Open animation progress; 0 is fully hidden and 1 is fully raised and opaque.
        /// </summary>
        public float Anim;

        public PhoneUi(PhoneMod mod)
        {
            this.mod = mod;
        }

        /// <summary>
        /// The banner lives for 3.6 seconds of unscaled time, so it still expires while the game is
        /// paused or slowed.
        /// </summary>
        public void Notify(string title, string text, string icon)
        {
            Banner b = new Banner
            {
                Title = title,
                Text = text,
                Icon = icon,
                Start = Time.unscaledTime,
                Until = Time.unscaledTime + 3.6f
            };
            // Adding a fourth banner drops the oldest, so at most three stack at once.
            banners.Add(b);
            while (banners.Count > 3) banners.RemoveAt(0);
        }

        /// <summary>
        /// A later call replaces the previous flash rather than queuing it; a length of zero or
        /// less shows nothing.
        /// </summary>
        public void Flash(Color c, float seconds, bool withRings)
        {
            flashColor = c;
            flashStart = Time.unscaledTime;
            flashLen = seconds;
            rings = withRings;
            ringStart = Time.unscaledTime;
        }

        // --------------------------------------------------------------- geometry

        void Layout()
        {
            // Sets U, Phone and Screen for this pass. The phone branch makes U a hundredth of the
            // phone width, while the other devices make U a two-hundredth of their height.
            float sw = UnityEngine.Screen.width, sh = UnityEngine.Screen.height;
            float sp = mod.SizeScale;

            // Every device but the phone takes the wide-screen path; the PC is given the monitor
            // proportions and offsets here.
            if (mod.Dev != PhoneMod.Phone)
            {
                // big game monitor. resize by EDITING this ratio and nothing else,
                // so the width can never end up out of proportion
                bool monitor = mod.Dev == PhoneMod.Pc;

                // Width-to-height ratio: 1.75 for the PC, 1.25 for the arcade and 1.5 otherwise.
                // Example with a 1920x1080 screen, SizeScale 1 and the PC: h = min(842.4, 972) =
                // 842.4, w = 1474.2, which fits under 0.94 of the width, so U = 4.212.
                float aspect = monitor ? 1.75f : (mod.Dev == PhoneMod.Arcade ? 1.25f : 1.5f);
                float h = Mathf.Min(sh * (monitor ? 0.78f : 0.76f) * Mathf.Min(sp, 1.1f), sh * 0.9f);
                float w = h * aspect;
                // When the screen is too narrow, the width is capped and the height is taken back
                // from the ratio, so the shape is kept.
                if (w > sw * 0.94f) { w = sw * 0.94f; h = w / aspect; }

                U = h / 200f;

                // Ease(0) = 0 puts the device 18% of its height below center, and it rises into
                // place as Anim reaches 1.
                float lift = (1f - Ease(Anim)) * h * 0.18f;
                Phone = new Rect((sw - w) / 2f, (sh - h) / 2f + lift - (monitor ? h * 0.05f : 0f), w, h);

                float sb = (monitor ? 2.4f : 4.2f) * U;
                // The screen is inset by the same border on all four sides, which is thinner for
                // the PC.
                Screen = new Rect(Phone.x + sb, Phone.y + sb, Phone.width - sb * 2f, Phone.height - sb * 2f);
                return;
            }

            // the phone is 1:2, the width every measurement below is taken from
            float h0 = Mathf.Min(sh * 0.8f * sp, sh * 0.96f);
            float w0 = h0 / 2f;
            // On a narrow screen the phone is limited to half the screen width, and the height is
            // doubled from that to keep 1:2.
            if (w0 > sw * 0.5f) { w0 = sw * 0.5f; h0 = w0 * 2f; }

            // Example with 1920x1080 and SizeScale 1: h0 = min(864, 1036.8) = 864, w0 = 432 and U
            // = 4.32, so 1 design unit is about 4 pixels.
            U = w0 / 100f;

            // away from the chat instead of on top of it
            float x = sw - w0 - Mathf.Max(sw * 0.03f, 16f);
            // When the right-hand margin would push the phone past the left edge, it is centered
            // instead.
            if (x < 8f) x = (sw - w0) / 2f;

            // opens by lifting from below: an outward slide doesn't fit on a screen
            float rise = (1f - Ease(Anim)) * h0 * 0.18f;
            Phone = new Rect(x, (sh - h0) / 2f + rise, w0, h0);

            float inset = 3.4f * U;
            Screen = new Rect(Phone.x + inset, Phone.y + inset, Phone.width - inset * 2, Phone.height - inset * 2);
        }

        /// <summary>
        /// Ease-out quadratic: it starts fast and slows near 1, with Ease(0.5) = 0.75. Input is
        /// clamped, so values outside 0..1 are safe.
        /// </summary>
        static float Ease(float t)
        {
            t = Mathf.Clamp01(t);
            return 1f - (1f - t) * (1f - t);
        }

        void EnsureStyles()
        {
            // The style is built once, on the first call during a GUI pass, because GUI.skin is
            // read only inside OnGUI.
            if (lbl != null) return;
            lbl = new GUIStyle(GUI.skin.label);
            lbl.richText = false;
            lbl.padding = new RectOffset(0, 0, 0, 0);
            lbl.margin = new RectOffset(0, 0, 0, 0);
        }

        // size is in design units, so type scales with the phone
        public void Text(Rect r, string s, float size, Color c,
            TextAnchor anchor = TextAnchor.MiddleLeft, bool bold = false, bool wrap = false)
        {
            // Null or empty text draws nothing, which lets callers pass optional labels straight
            // through.
            if (string.IsNullOrEmpty(s)) return;
            EnsureStyles();
            // The font is never smaller than 8 px. Example: size 3.5 with U = 4.32 gives 15.12,
            // rounded to 15 px.
            lbl.fontSize = Mathf.Max(8, Mathf.RoundToInt(size * U));
            lbl.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            lbl.alignment = anchor;
            lbl.wordWrap = wrap;
            // Wrapped text may overflow its rect downward, while single-line text is clipped at
            // the rect edges.
            lbl.clipping = wrap ? TextClipping.Overflow : TextClipping.Clip;
            lbl.normal.textColor = c;
            GUI.Label(r, s, lbl);
        }

        /// <summary>
        /// Measures at the same scaled font size that Text would use, so results match only when U
        /// is unchanged between the two calls.
        /// </summary>
        public float TextWidth(string s, float size, bool bold = false)
        {
            EnsureStyles();
            lbl.fontSize = Mathf.Max(8, Mathf.RoundToInt(size * U));
            lbl.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            lbl.wordWrap = false;
            return lbl.CalcSize(new GUIContent(s)).x;
        }

        /// <summary>
        /// Measures wrapped height for the given pixel width, which suits sizing multi-line blocks
        /// before they are drawn.
        /// </summary>
        public float TextHeight(string s, float size, float width, bool bold = false)
        {
            EnsureStyles();
            lbl.fontSize = Mathf.Max(8, Mathf.RoundToInt(size * U));
            lbl.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            lbl.wordWrap = true;
            return lbl.CalcHeight(new GUIContent(s), width);
        }

        // ------------------------------------------------------------------ draw

        public void Draw()
        {
            Event e = Event.current;
            if (e.type == EventType.Repaint)
            {
                // The movement is measured only on Repaint, so each frame compares against the
                // previous frame rather than the previous event.
                mouseMoved = (e.mousePosition - lastMouse).sqrMagnitude > 4f;
                lastMouse = e.mousePosition;
            }

            // Layout runs before the hide check, so the public U, Phone and Screen stay current
            // even while nothing is drawn.
            Layout();
            if (mod.HideForShot) return;

            // A very low depth places this GUI above other IMGUI windows drawn with higher depth
            // values.
            GUI.depth = -1000;

            if (mod.IsOpen && !mod.HideForShot && Anim > 0.01f) DrawPhone();

            // hold-to-open ring rides near the bottom so you can watch it fill
            if (mod.HoldProgress > 0.04f && !mod.IsOpen)
            {
                float rw = UnityEngine.Screen.width, rh = UnityEngine.Screen.height;
                float r = rh * 0.05f;
                Vector2 c = new Vector2(rw / 2f, rh * 0.8f);
                Gfx.Panel(new Rect(c.x - r * 1.7f, c.y - r * 1.45f, r * 3.4f, r * 3.6f),
                    new Color(0f, 0f, 0f, 0.45f), r * 0.6f);
                // Twenty dots around a circle of radius r, starting at the top and going clockwise
                // in screen coordinates.
                int segs = 20;
                for (int i = 0; i < segs; i++)
                {
                    float a = (float)i / segs * Mathf.PI * 2f - Mathf.PI / 2f;
                    float d = r * 0.34f;
                    // A dot lights once progress covers its whole share. At progress 0.5, dots
                    // with i + 1 up to 10 light, which is exactly half; the 0.001 absorbs float
                    // error at the boundaries.
                    bool lit = (i + 1f) / segs <= mod.HoldProgress + 0.001f;
                    Color prev = GUI.color;
                    GUI.color = lit ? new Color(0.4f, 1f, 0.55f, 1f) : new Color(1f, 1f, 1f, 0.3f);
                    GUI.DrawTexture(new Rect(c.x + Mathf.Cos(a) * r - d / 2f, c.y + Mathf.Sin(a) * r - d / 2f, d, d),
                        Gfx.Disc);
                    GUI.color = prev;
                }
                // The label size is divided by U because Text multiplies by U again, so the font
                // comes out at about half the ring radius in pixels whenever U is at least 1.
                Text(new Rect(c.x - r, c.y - r * 0.4f, r * 2f, r * 0.8f), mod.HoldWhich == PhoneMod.Tablet ? "Tablet" : (PlusPc.Near() ? "PC" : PlusArcade.Near() ? "Arcade" : "Phone"),
                    r * 0.5f / Mathf.Max(U, 1f), Color.white, TextAnchor.MiddleCenter, true, false);
            }

            DrawBanners();
            DrawEffects();
        }

        // a thing resting on the table as well as living in your phone
        void DrawPhone()
        {
            Color prev = GUI.color;
            // Alpha grows 1.6 times faster than Anim, so the device is opaque from Anim 0.625
            // while it is still rising.
            GUI.color = new Color(1, 1, 1, Mathf.Clamp01(Anim * 1.6f));

            Rect p = Phone;

            if (mod.Dev == PhoneMod.Pc)
            {
                DrawMonitor(p);
            }
            else if (mod.Dev == PhoneMod.Tablet)
            {
                DrawTabletBody(p);
            }
            else if (mod.Dev == PhoneMod.Arcade)
            {
                DrawCabinet(p);
            }
            else
            {
                // shadow on the table
                Gfx.Panel(new Rect(p.x - U * 0.6f, p.y + U * 1.2f, p.width + U * 1.2f, p.height + U * 0.6f),
                    new Color(0f, 0f, 0f, 0.30f), 13f * U);
                // brushed metal bezel
                Gfx.Panel(new Rect(p.x - U * 0.4f, p.y - U * 0.4f, p.width + U * 0.8f, p.height + U * 0.8f),
                    new Color(0.62f, 0.64f, 0.7f, 1f), 12.2f * U);
                Gfx.Panel(p, new Color(0.05f, 0.05f, 0.07f, 1f), 11.8f * U);
                // side buttons, so it reads as a phone at a glance
                Gfx.Panel(new Rect(p.xMax + U * 0.2f, p.y + p.height * 0.22f, U * 0.9f, p.height * 0.09f),
                    new Color(0.5f, 0.52f, 0.58f), U * 0.4f);
                Gfx.Panel(new Rect(p.x - U * 1.1f, p.y + p.height * 0.18f, U * 0.9f, p.height * 0.05f),
                    new Color(0.5f, 0.52f, 0.58f), U * 0.4f);
                Gfx.Panel(new Rect(p.x - U * 1.1f, p.y + p.height * 0.26f, U * 0.9f, p.height * 0.08f),
                    new Color(0.5f, 0.52f, 0.58f), U * 0.4f);
            }

            // Non-phone devices shift the theme by Dev times 2, wrapping around. Example:
            // ThemeIndex 1, Dev 2 (the PC) and 6 themes gives (1 + 4) % 6 = 5.
            Gfx.Tex(Screen, Gfx.Wallpaper(mod.Dev == PhoneMod.Phone ? mod.ThemeIndex : (mod.ThemeIndex + mod.Dev * 2) % Gfx.Themes.Length), 1f);
            App app = mod.Current;
            // Inside an app the wallpaper is dimmed so rows and text stay readable over it.
            if (app != null) Gfx.Panel(Screen, new Color(0f, 0f, 0.05f, 0.42f), (mod.Dev == PhoneMod.Phone ? 9f : 3f) * U);

            if (mod.Dev == PhoneMod.Pc) DrawTaskbar(); else DrawStatusBar();

            // Content sits above the taskbar for the PC, and between the status bar and the bottom
            // bar otherwise.
            Rect content = mod.Dev == PhoneMod.Pc
                ? new Rect(Screen.x + 4f * U, Screen.y + 4f * U, Screen.width - 8f * U, Screen.height - 4f * U - 17f * U)
                : new Rect(Screen.x + 3.2f * U, Screen.y + 10f * U, Screen.width - 6.4f * U, Screen.height - 10f * U - 11f * U);

            if (app != null && mod.Dev != PhoneMod.Phone)
            {
                // an app gets the middle of the screen, with margins to frame it
                float aw = Mathf.Min(content.width, 150f * U);
                // An app on a wide device is at most 150 units wide and centered horizontally. The
                // phone keeps the full content width.
                content = new Rect(content.center.x - aw / 2f, content.y, aw, content.height);
                if (mod.Dev == PhoneMod.Pc)
                {
                    Gfx.Panel(new Rect(content.x - 2f * U, content.y - 1f * U, content.width + 4f * U, content.height + 2f * U),
                        new Color(0.1f, 0.1f, 0.18f, 0.92f), 3f * U);
                    Gfx.Panel(new Rect(content.x - 2f * U, content.y - 1f * U, content.width + 4f * U, 10f * U), mod.Accent, 3f * U);
                }
            }

            if (app == null)
            {
                DrawHome(content);
            }
            else
            {
                // The title bar takes the top of the area, and the app draws only in the rect
                // below it.
                Rect inner = DrawTitleBar(app, content);
                app.Draw(this, inner);
            }

            DrawBottom();

            GUI.color = prev;
        }

        // a flat 2D tablet, for back at home where the walls are
        void DrawTabletBody(Rect p)
        {
            // every bit of this is scaled from one place: the body
            Gfx.Panel(new Rect(p.x - U * 0.8f, p.y + U * 1.6f, p.width + U * 1.6f, p.height + U * 0.8f),
                new Color(0f, 0f, 0f, 0.30f), 9f * U);
            Gfx.Panel(new Rect(p.x - U * 0.5f, p.y - U * 0.5f, p.width + U * 1f, p.height + U * 1f),
                new Color(0.78f, 0.8f, 0.86f, 1f), 8.5f * U);
            Gfx.Panel(p, new Color(0.06f, 0.06f, 0.09f, 1f), 8f * U);
            // A small round dot on the left edge of the body.
            Gfx.Panel(new Rect(p.x + 1.3f * U, p.center.y - 1f * U, 2f * U, 2f * U), new Color(0.2f, 0.22f, 0.3f), 1f * U);
        }

        // the arcade cabinet
        void DrawCabinet(Rect p)
        {
            Gfx.Panel(new Rect(p.x - 6f * U, p.y - 22f * U, p.width + 12f * U, p.height + 30f * U), new Color(0.45f, 0.2f, 0.85f, 1f), 6f * U);
            Gfx.Panel(new Rect(p.x - 2f * U, p.y - 19f * U, p.width + 4f * U, 15f * U), new Color(1f, 0.8f, 0.15f, 1f), 3f * U);
            Text(new Rect(p.x, p.y - 19f * U, p.width, 15f * U), "PLUS ARCADE", 10f, new Color(0.45f, 0.1f, 0.6f), TextAnchor.MiddleCenter, true);
            Gfx.Panel(p, new Color(0.05f, 0.05f, 0.08f, 1f), 3f * U);
        }

        // a PC screen, for when you're sat at it
        void DrawMonitor(Rect p)
        {
            // The stand height is limited by the gap between the monitor bottom and the screen
            // edge, minus 6 units. The extra 2 units tuck it under the frame.
            float sh = UnityEngine.Screen.height;
            // stand under the bottom edge only, and never taller than the gap below,
            // because that's what sticks out of a screen proper and gets cut off
            Rect st = new Rect(p.center.x - p.width * 0.05f, p.yMax - 2f * U, p.width * 0.10f, Mathf.Min(p.height * 0.12f, sh - p.yMax - 6f * U) + 2f * U);
            Gfx.Panel(st, new Color(0.55f, 0.57f, 0.64f, 1f), 1.5f * U);
            Gfx.Panel(new Rect(p.center.x - p.width * 0.16f, st.yMax - 2f * U, p.width * 0.32f, 4f * U),
                new Color(0.62f, 0.64f, 0.7f, 1f), 2f * U);

            Gfx.Panel(new Rect(p.x - U * 1f, p.y + U * 1.6f, p.width + U * 2f, p.height),
                new Color(0f, 0f, 0f, 0.30f), 4f * U);
            Gfx.Panel(p, new Color(0.08f, 0.08f, 0.11f, 1f), 3.5f * U);
            Gfx.Panel(new Rect(p.center.x - 3f * U, p.yMax - 1.6f * U, 6f * U, 1f * U), new Color(0.3f, 0.9f, 0.5f, 0.9f), 0.5f * U);
        }

        void DrawTaskbar()
        {
            Rect s = Screen;
            // The bar is 13 units tall at the bottom of the screen, which matches the 17 units
            // reserved below the content in DrawPhone, leaving 4 units spare.
            Rect bar = new Rect(s.x, s.yMax - 13f * U, s.width, 13f * U);
            Gfx.Fill(bar, new Color(0.06f, 0.07f, 0.12f, 0.90f));
            Gfx.Tex(new Rect(bar.x + 2f * U, bar.y + 1.5f * U, 10f * U, 10f * U), Gfx.Icon("plus"), 1f);
            Text(new Rect(bar.x + 14f * U, bar.y, 60f * U, bar.height), "WobbleOS", 4f, Color.white, TextAnchor.MiddleLeft, true);
            // The clock and the amount shown are produced by G; the amount is shown with thousands
            // separators, and "---" stands in when none is available.
            Text(new Rect(bar.xMax - 62f * U, bar.y, 60f * U, bar.height),
                G.ClockText() + "    $" + (G.HasMoney() ? G.Money().ToString("N0") : "---"),
                4f, Color.white, TextAnchor.MiddleRight, true);
        }

        void DrawStatusBar()
        {
            Rect s = Screen;
            Color ink = new Color(1, 1, 1, 0.95f);
            Text(new Rect(s.x + 5.5f * U, s.y + 1.2f * U, 24f * U, 6f * U), G.ClockText(), 3.3f, ink, TextAnchor.MiddleLeft, true);
            Gfx.Panel(new Rect(s.center.x - 10.5f * U, s.y + 1.5f * U, 21f * U, 4.8f * U), new Color(0f, 0f, 0f, 1f), 2.4f * U);
            // signal bars, building in height
            float bx = s.xMax - 26f * U;
            for (int i = 0; i < 4; i++)
            {
                // Bar heights are 1.2, 2.0, 2.8 and 3.6 units, all bottom-aligned at 5.2 units
                // below the top of the screen.
                float h = (1.2f + i * 0.8f) * U;
                Gfx.Fill(new Rect(bx + i * 1.7f * U, s.y + 5.2f * U - h, 1.1f * U, h), ink);
            }
            // battery
            Rect bat = new Rect(s.xMax - 15.5f * U, s.y + 2.5f * U, 8f * U, 3.4f * U);
            Gfx.Panel(bat, ink, 1f * U);
            Gfx.Panel(new Rect(bat.x + 0.45f * U, bat.y + 0.45f * U, bat.width - 0.9f * U, bat.height - 0.9f * U),
                new Color(0.07f, 0.07f, 0.1f, 1f), 0.7f * U);
            // The green fill is a fixed 90% of the battery interior.
            Gfx.Panel(new Rect(bat.x + 0.85f * U, bat.y + 0.85f * U, (bat.width - 1.7f * U) * 0.9f, bat.height - 1.7f * U),
                new Color(0.35f, 0.95f, 0.5f, 1f), 0.5f * U);
            Gfx.Panel(new Rect(bat.xMax + 0.2f * U, bat.y + 1f * U, 0.7f * U, 1.4f * U), ink, 0.3f * U);
        }

        void DrawBottom()
        {
            Rect s = Screen;
            // swipe bar
            Gfx.Panel(new Rect(s.center.x - 13f * U, s.yMax - 3.6f * U, 26f * U, 1.2f * U), new Color(1, 1, 1, 0.85f), 0.6f * U);

            Rect hint = new Rect(s.x + 2f * U, s.yMax - 9.6f * U, s.width - 4f * U, 4.4f * U);
            // The hint text follows PadMode, so it matches the current input method.
            Text(hint, mod.PadMode ? "A = pick     B = back     B at home = close" : "Arrows + Enter, or click.   Backspace = back, P / T = close",
                2.1f, new Color(1, 1, 1, 0.6f), TextAnchor.MiddleCenter);

            // hit area over the swipe bar, read after the content, so an app's own
            // clicks keep priority
            Event e = Event.current;
            // The hit area is wider and taller than the visible swipe bar, which is 26 by 1.2
            // units, so it is easier to hit.
            Rect swipeHit = new Rect(s.center.x - 20f * U, s.yMax - 6.5f * U, 40f * U, 6.5f * U);
            if (e.type == EventType.MouseUp && e.button == 0 && swipeHit.Contains(e.mousePosition))
            {
                mod.GoHomeOrClose();
                e.Use();
            }
        }

        // -------------------------------------------------------------- home / title

        void DrawHome(Rect area)
        {
            Color ink = Color.white;

            if (mod.Dev == PhoneMod.Pc)
            {
                // it's a desktop, there's nowhere to have come back to
                Text(new Rect(area.x, area.y, area.width, 15f * U), "Welcome to your PC!", 7f, ink, TextAnchor.MiddleCenter, true);
            }
            else
            {
                Text(new Rect(area.x, area.y + 1f * U, area.width, 15f * U), G.ClockText(), 13f, ink, TextAnchor.MiddleCenter, true);
            }
            // A positive day number from G is shown as "Wobbly Day N"; otherwise today's weekday
            // name from the system clock is used.
            int day = G.DayNumber();
            Text(new Rect(area.x, area.y + 15.5f * U, area.width, 5f * U),
                day > 0 ? "Wobbly Day " + day : System.DateTime.Now.ToString("dddd"), 3.3f, new Color(1, 1, 1, 0.85f), TextAnchor.MiddleCenter);

            List<App> apps = mod.Apps;
            // The phone always uses 4 columns; other devices fit one per 30 units, clamped to
            // 4..8. Example: a 150-unit wide area gives 5.
            int cols = mod.Dev == PhoneMod.Phone ? 4 : Mathf.Clamp(Mathf.FloorToInt(area.width / (30f * U)), 4, 8);
            // Stored here so that HomeNav moves vertically by the same row width that was last
            // drawn.
            HomeCols = cols;
            float cell = area.width / cols;
            float tile = 17f * U;
            float top = area.y + (mod.Dev == PhoneMod.Phone ? 30f : 26f) * U;
            float rowH = 30f * U;

            Event e = Event.current;
            for (int i = 0; i < apps.Count; i++)
            {
                int c = i % cols, row = i / cols;
                Rect cellR = new Rect(area.x + c * cell, top + row * rowH, cell, rowH);
                Rect tileR = new Rect(cellR.center.x - tile / 2f, cellR.y, tile, tile);

                // Hover changes the selection only on a repaint after real mouse movement, so
                // arrow-key choices survive a cursor that is not moving.
                if (cellR.Contains(e.mousePosition) && mouseMoved && e.type == EventType.Repaint) HomeSel = i;

                if (HomeSel == i)
                    Gfx.Panel(new Rect(cellR.x + 0.8f * U, cellR.y - 1.6f * U, cellR.width - 1.6f * U, tile + 8.5f * U),
                        new Color(1f, 1f, 1f, 0.28f), 3.5f * U);

                Gfx.Panel(new Rect(tileR.x + 0.3f * U, tileR.y + 0.9f * U, tileR.width, tileR.height),
                    new Color(0f, 0f, 0f, 0.22f), 4f * U);
                Gfx.Tex(tileR, apps[i].Icon, 1f);
                // Badges above 9 are shown as "9+" so the text fits in the small circle.
                if (apps[i].Badge > 0)
                {
                    Rect b = new Rect(tileR.xMax - 4.6f * U, tileR.y - 1.4f * U, 5.6f * U, 5.6f * U);
                    Gfx.Panel(b, new Color(1f, 0.22f, 0.25f, 1f), 3f * U);
                    Text(b, apps[i].Badge > 9 ? "9+" : apps[i].Badge.ToString(), 3f, ink, TextAnchor.MiddleCenter, true);
                }
                Text(new Rect(cellR.x, tileR.yMax + 1.2f * U, cellR.width, 4.4f * U),
                    apps[i].Name, 2.6f, ink, TextAnchor.MiddleCenter, true);

                // A click opens the app and consumes the event. The return also skips the
                // remaining tiles and the footer for this event, because the open app replaces the
                // home screen.
                if (e.type == EventType.MouseUp && e.button == 0 && cellR.Contains(e.mousePosition))
                {
                    HomeSel = i;
                    mod.OpenApp(apps[i]);
                    e.Use();
                    return;
                }
            }

            Text(new Rect(area.x, area.yMax - 10f * U, area.width, 6f * U), "Hi! Pick an app.", 3f,
                new Color(1, 1, 1, 0.8f), TextAnchor.MiddleCenter);
        }

        public void HomeNav(Nav n)
        {
            // With no apps there is nothing to select, and this check also avoids modulo by zero
            // below.
            int total = mod.Apps.Count;
            if (total == 0) return;
            int cols = HomeCols;

            // Horizontal moves wrap through the whole list rather than within a row. Example: with
            // 10 apps, going left from 0 gives (0 - 1 + 10) % 10 = 9.
            if (n.Dx != 0) HomeSel = (HomeSel + n.Dx + total) % total;
            if (n.Dy != 0)
            {
                int pos = HomeSel + n.Dy * cols;
                // Going up from the top row jumps to the same column in the last row. Example: 10
                // apps, 4 columns, from 1 gives 1 + 2 * 4 = 9.
                if (pos < 0) pos = HomeSel % cols + ((total - 1) / cols) * cols;
                // Going past the end returns to the same column in the first row. Example: from 9,
                // 9 + 4 = 13 is past the end, so the selection becomes 9 % 4 = 1.
                if (pos >= total) pos = HomeSel % cols;
                HomeSel = Mathf.Clamp(pos, 0, total - 1);
            }
            // Ok opens whatever is selected after this call's movement has been applied.
            if (n.Ok) mod.OpenApp(mod.Apps[HomeSel]);
        }

        Rect DrawTitleBar(App app, Rect area)
        {
            float h = 8.2f * U;
            Rect bar = new Rect(area.x, area.y, area.width, h);
            Event e = Event.current;

            Text(new Rect(bar.x, bar.y, 6f * U, h), "<", 5f, new Color(1, 1, 1, 0.95f), TextAnchor.MiddleCenter, true);
            Gfx.Tex(new Rect(bar.x + 6.5f * U, bar.y + 0.6f * U, 7f * U, 7f * U), app.Icon, 1f);
            Text(new Rect(bar.x + 15f * U, bar.y, bar.width - 15f * U, h), app.Name, 4.4f, Color.white,
                TextAnchor.MiddleLeft, true);

            // hit area over the chevron: that's the actual way back
            Rect backR = new Rect(bar.x, bar.y, 14f * U, h);
            // The 14-unit hit area covers both the 6-unit chevron and the app icon.
            if (e.type == EventType.MouseUp && e.button == 0 && backR.Contains(e.mousePosition))
            {
                mod.GoBack();
                e.Use();
            }

            // The inner area starts 9.6 units down, which is the 8.2-unit bar plus a 1.4-unit gap.
            return new Rect(area.x, area.y + 9.6f * U, area.width, area.height - 9.6f * U);
        }

        // ------------------------------------------------------------ scrolling list

        public void DrawRows(Rect area, List<Row> rows, ref int sel, ref int top)
        {
            if (rows.Count == 0) return;

            float rh = 9.6f * U;
            float gap = 1.3f * U;
            // The height gains one extra gap because the last row needs no gap under it. Example:
            // 100 units gives floor(101.3 / 10.9) = 9 visible rows.
            int visible = Mathf.Max(1, Mathf.FloorToInt((area.height + gap) / (rh + gap)));

            // Keeps sel in range and scrolls top just enough to keep it visible. Example: sel 12,
            // top 0 and 9 visible gives top 4.
            sel = Mathf.Clamp(sel, 0, rows.Count - 1);
            if (sel < top) top = sel;
            if (sel >= top + visible) top = sel - visible + 1;

            Event e = Event.current;
            if (e.type == EventType.ScrollWheel && area.Contains(e.mousePosition))
            {
                // The wheel scrolls one row per event whatever the delta size; it moves only the
                // view and leaves sel unchanged.
                top += e.delta.y > 0 ? 1 : -1;
                e.Use();
            }
            // top never goes past the point where the last row sits at the bottom, and it stays 0
            // when everything fits.
            top = Mathf.Clamp(top, 0, Mathf.Max(0, rows.Count - visible));

            for (int vis = 0; vis < visible; vis++)
            {
                int idx = top + vis;
                if (idx >= rows.Count) break;
                Row row = rows[idx];

                Rect r = new Rect(area.x, area.y + vis * (rh + gap), area.width, rh);
                bool hover = r.Contains(e.mousePosition);
                // Only selectable rows take hover selection, and non-selectable rows are drawn as
                // small section labels.
                if (hover && mouseMoved && e.type == EventType.Repaint && row.Selectable) sel = idx;

                bool focused = sel == idx && row.Selectable;

                if (!row.Selectable)
                {
                    Text(new Rect(r.x + 1f * U, r.y, r.width, r.height), row.Label, 3f, new Color(1, 1, 1, 0.7f),
                        TextAnchor.LowerLeft, true);
                    continue;
                }

                if (focused)
                    Gfx.Panel(new Rect(r.x - 0.6f * U, r.y - 0.6f * U, r.width + 1.2f * U, r.height + 1.2f * U),
                        mod.Accent, 3.4f * U);
                Gfx.Panel(r, focused ? new Color(0.05f, 0.08f, 0.20f, 0.88f) : new Color(0f, 0f, 0.05f, 0.5f), 3f * U);

                float x = r.x + 3f * U;
                if (row.Pic)
                {
                    Texture2D tex = row.Pic.texture;
                    Rect tr = row.Pic.textureRect;
                    Rect card = new Rect(x - 1f * U, r.center.y - 3.9f * U, 7.8f * U, 7.8f * U);
                    Gfx.Panel(card, new Color(1, 1, 1, 0.9f), 1.6f * U);
                    // Draws only the sprite's part of its texture by converting the pixel texture
                    // rect into 0..1 texture coordinates.
                    if (tex)
                        GUI.DrawTextureWithTexCoords(new Rect(card.x + 0.5f * U, card.y + 0.5f * U, card.width - U, card.height - U),
                            tex, new Rect(tr.x / tex.width, tr.y / tex.height, tr.width / tex.width, tr.height / tex.height));
                    x += 8.2f * U;
                }
                else if (row.Chip.HasValue)
                {
                    Gfx.Panel(new Rect(x, r.center.y - 2.2f * U, 4.4f * U, 4.4f * U), row.Chip.Value, 2.2f * U);
                    x += 6.6f * U;
                }

                // The detail column is sized at about 2.2 units per character plus 2, capped at
                // 42% of the row. Example: "12 coins" is 8 characters, giving 19.6 units.
                float dw = string.IsNullOrEmpty(row.Detail) ? 0f : Mathf.Min(r.width * 0.42f, row.Detail.Length * 2.2f * U + 2f * U);
                Text(new Rect(x, r.y, r.xMax - x - dw - 2f * U, r.height), row.Label, 3.5f, Color.white,
                    TextAnchor.MiddleLeft, focused);
                if (dw > 0)
                    Text(new Rect(r.xMax - dw - 2.5f * U, r.y, dw, r.height), row.Detail, 2.8f, new Color(1, 1, 1, 0.72f),
                        TextAnchor.MiddleRight);

                if (e.type == EventType.MouseUp && e.button == 0 && hover)
                {
                    sel = idx;
                    mod.Tap();
                    // Run takes priority, and Right is used only when a row has no Run. The early
                    // return stops other rows from handling the same click.
                    if (row.Run != null) row.Run();
                    else if (row.Right != null)
                    {
                        row.Right();
                    }
                    e.Use();
                    return;
                }
            }

            // The arrows appear only when rows are hidden above or below the window.
            if (top > 0)
                Text(new Rect(area.xMax - 5f * U, area.y - 3f * U, 5f * U, 4f * U), "^", 3f, new Color(1, 1, 1, 0.7f),
                    TextAnchor.MiddleCenter, true);
            if (top + visible < rows.Count)
                Text(new Rect(area.xMax - 5f * U, area.yMax - 1.2f * U, 5f * U, 4f * U), "v", 3f, new Color(1, 1, 1, 0.7f),
                    TextAnchor.MiddleCenter, true);
        }

        // --------------------------------------------------------- banners and flash

        void DrawBanners()
        {
            float now = Time.unscaledTime;
            // Expired banners are removed before drawing, so the loop index i is also the stacking
            // slot.
            banners.RemoveAll(b => now > b.Until);

            for (int i = 0; i < banners.Count; i++)
            {
                Banner b = banners[i];
                // 0.25 seconds of fade in and 0.25 seconds of fade out, combined by taking the
                // lower value. Example: 0.1 s after the start, show is 0.4, Ease gives 0.64 and
                // the banner sits 2.88 units above its slot.
                float appear = Mathf.Clamp01((now - b.Start) / 0.25f);
                float gone = Mathf.Clamp01((b.Until - now) / 0.25f);
                float show = Mathf.Min(appear, gone);

                Rect r;
                // Banners stay inside the device screen only once it is more than half open;
                // otherwise they float at the top right of the game window.
                if (mod.IsOpen && !mod.HideForShot && Anim > 0.5f)
                {
                    // inside the screen, dropping down from the top like iOS
                    float drop = (1f - Ease(show)) * -8f * U;
                    r = new Rect(Screen.x + 2.2f * U, Screen.y + 8.4f * U + i * 12.5f * U + drop, Screen.width - 4.4f * U, 11f * U);
                }
                else
                {
                    // free floating when you've not got the phone open
                    float w = 44f * U;
                    float drop = (1f - Ease(show)) * -8f * U;
                    // The 14-pixel margins are fixed pixels, while the width and spacing still
                    // scale with U.
                    r = new Rect(UnityEngine.Screen.width - w - 14f, 14f + i * 12.5f * U + drop, w, 11f * U);
                }

                Color prev = GUI.color;
                GUI.color = new Color(1, 1, 1, show);
                Gfx.Panel(new Rect(r.x, r.y + 0.6f * U, r.width, r.height), new Color(0f, 0f, 0f, 0.25f), 3.4f * U);
                Gfx.Panel(r, new Color(0.97f, 0.97f, 1f, 0.97f), 3.4f * U);
                // A banner with no icon name falls back to "messages".
                Texture2D ic = Gfx.Icon(b.Icon ?? "messages");
                Gfx.Tex(new Rect(r.x + 1.6f * U, r.y + 1.6f * U, 7.8f * U, 7.8f * U), ic, 1f);
                Text(new Rect(r.x + 10.8f * U, r.y + 1f * U, r.width - 12f * U, 4.4f * U), b.Title, 3.1f, new Color(0.08f, 0.1f, 0.2f), TextAnchor.MiddleLeft, true);
                Text(new Rect(r.x + 10.8f * U, r.y + 5.2f * U, r.width - 12f * U, 4.6f * U), b.Text, 2.7f, new Color(0.25f, 0.28f, 0.38f), TextAnchor.MiddleLeft);
                GUI.color = prev;
            }
        }

        // the last flash, fading out, with optional rings spreading from the middle
        void DrawEffects()
        {
            float now = Time.unscaledTime;

            if (flashLen > 0f && now < flashStart + flashLen)
            {
                // t runs from 0 to 1 over the flash, and alpha falls with the square of (1 - t),
                // so the fade is fast at first and slow at the end.
                float t = (now - flashStart) / flashLen;
                float fade = (1f - t) * (1f - t);
                Gfx.Fill(new Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height), new Color(flashColor.r, flashColor.g, flashColor.b, fade * flashColor.a));
                if (rings)
                {
                    float cx = UnityEngine.Screen.width / 2f, cy = UnityEngine.Screen.height / 2f;
                    float maxR = Mathf.Max(UnityEngine.Screen.width, UnityEngine.Screen.height) * 0.6f;
                    for (int i = 0; i < 3; i++)
                    {
                        // Three rings start 0.18 apart and expand 1.4 times faster than t. Ring 0
                        // ends at t about 0.71 and ring 2 at about 0.97, and rings at 0 or at full
                        // size are skipped.
                        float k = Mathf.Clamp01(t * 1.4f - i * 0.18f);
                        if (k <= 0f || k >= 1f) continue;
                        float rad = k * maxR;
                        Color prev = GUI.color;
                        GUI.color = new Color(flashColor.r, flashColor.g, flashColor.b, (1f - k) * 0.8f);
                        GUI.DrawTexture(new Rect(cx - rad, cy - rad, rad * 2f, rad * 2f), Gfx.Ring);
                        GUI.color = prev;
                    }
                }
            }
        }
    }
}
