/*
 * Generates at runtime every image the phone overlay draws, and draws them through Unity's
 * immediate-mode GUI. Shapes are written as signed distance functions (negative inside). They are
 * sampled at pixel centres with a one-pixel soft edge and alpha-blended in painter's order onto a
 * square Canvas buffer. Panels, icons, wallpapers, the ring and the disc are each built on first
 * request, uploaded as bilinear, clamped textures flagged by Keep, and cached in static fields or
 * dictionaries. The drawing helpers multiply their tint into GUI.color and restore it afterwards,
 * so they belong inside an OnGUI pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WobblyLifePlus
{
    /// <summary>Procedural textures drawn in code.</summary>
    internal static class Gfx
    {
        // Anti-aliased panels via 9-slice, one texture per radius.
        private static readonly Dictionary<int, GUIStyle> panels = new Dictionary<int, GUIStyle>();
        /// <summary>
        /// Lazily created 2x2 opaque white texture; Fill tints it through GUI.color to draw solid
        /// rectangles.
        /// </summary>
        private static Texture2D white;

        public static Texture2D White
        {
            get
            {
                // The null check also catches a texture Unity has destroyed, because
                // UnityEngine.Object compares equal to null once destroyed, so a lost texture is
                // rebuilt instead of drawn.
                if (white == null) { white = new Texture2D(2, 2, TextureFormat.RGBA32, false); white.SetPixels(new Color[] { Color.white, Color.white, Color.white, Color.white }); white.Apply(); white.hideFlags = HideFlags.HideAndDontSave; }
                return white;
            }
        }

        /// <summary>
        /// HideAndDontSave keeps generated textures out of scene saves and out of unused-asset
        /// unloading, so the cached references stay valid across scene loads.
        /// </summary>
        public static void Keep(UnityEngine.Object o) { o.hideFlags = HideFlags.HideAndDontSave; }

        /// <summary>
        /// Builds, or returns from the cache, a white rounded-square mask for one integer radius.
        /// Panel clamps radius to 1..48, so the cache holds at most 48 styles.
        /// </summary>
        private static GUIStyle PanelStyle(int radius)
        {
            GUIStyle style;
            if (panels.TryGetValue(radius, out style)) return style;
            // The texture is two radii plus two pixels wide. Example: radius 4 gives a 10x10
            // texture whose centre c is 4.5.
            int s = radius * 2 + 2;
            Texture2D tex = new Texture2D(s, s, TextureFormat.RGBA32, false);
            Color[] px = new Color[s * s];
            float c = (s - 1) / 2f;
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    // Distance outside an inner square of half-width 0.5 around the centre. For
                    // radius 4, pixel x=4 gives |4-4.5|-0.5 = 0, so the middle rows and columns
                    // lie on the flat sides.
                    float qx = Mathf.Max(Mathf.Abs(x - c) - (c - radius), 0), qy = Mathf.Max(Mathf.Abs(y - c) - (c - radius), 0);
                    // Adding 0.5 and then taking 0.5 - d leaves alpha = clamp01(radius -
                    // distance). Corner pixel (0,0) at radius 4 has distance about 5.66, so alpha
                    // is 0. Pixels near distance 4 fade over one pixel.
                    float d = Mathf.Sqrt(qx * qx + qy * qy) - radius + 0.5f;
                    px[y * s + x] = new Color(1, 1, 1, Mathf.Clamp01(0.5f - d));
                }
            tex.SetPixels(px);
            tex.Apply();
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            Keep(tex);
            style = new GUIStyle();
            style.normal.background = tex;
            // Each border is radius+1, exactly half the texture, so the four corner quarters are
            // drawn at their pixel size and only the seam between the halves is stretched across
            // the rect.
            style.border = new RectOffset(radius + 1, radius + 1, radius + 1, radius + 1);
            panels[radius] = style;
            return style;
        }

        /// <summary>Rounded rect fill, tinted.</summary>
        public static void Panel(Rect r, Color color, float radius)
        {
            if (r.width < 1 || r.height < 1) return;
            // The radius is capped at half the shorter side minus one, floored, and clamped to
            // 1..48. Example: a 200x30 rect asking for 20 gets min(20, 14) = 14. A 3x3 rect asking
            // for 10 floors 0.5 to 0 and is raised to 1.
            int rad = Mathf.Clamp(Mathf.FloorToInt(Mathf.Min(radius, Mathf.Min(r.width, r.height) / 2f - 1)), 1, 48);
            Color prev = GUI.color;
            // The tint is multiplied into the current GUI.color rather than replacing it, so an
            // outer fade or tint still applies to the panel.
            GUI.color = new Color(color.r * prev.r, color.g * prev.g, color.b * prev.b, color.a * prev.a);
            GUI.Box(r, "", PanelStyle(rad));
            // GUI.color is restored so later GUI calls do not inherit this panel's tint.
            GUI.color = prev;
        }

        /// <summary>
        /// Square-cornered counterpart of Panel: stretches the white texture over r with the same
        /// multiplied tint and restore.
        /// </summary>
        public static void Fill(Rect r, Color color)
        {
            Color prev = GUI.color;
            GUI.color = new Color(color.r * prev.r, color.g * prev.g, color.b * prev.b, color.a * prev.a);
            GUI.DrawTexture(r, White);
            GUI.color = prev;
        }

        /// <summary>
        /// Draws tex stretched over r with alpha blending. Only the alpha of GUI.color is scaled,
        /// so an outer colour tint still applies. A null texture draws nothing.
        /// </summary>
        public static void Tex(Rect r, Texture2D tex, float alpha = 1f)
        {
            if (tex == null) return;
            Color prev = GUI.color;
            GUI.color = new Color(prev.r, prev.g, prev.b, prev.a * alpha);
            GUI.DrawTexture(r, tex, ScaleMode.StretchToFill, true);
            GUI.color = prev;
        }

        /// <summary>
        /// Signed distance to a circle of radius r: negative inside, zero on the rim. Wrapping it
        /// as Abs(Circle(...)) - t elsewhere turns a filled disc into a ring 2t wide.
        /// </summary>
        private static float Circle(float x, float y, float cx, float cy, float r) { float dx = x - cx, dy = y - cy; return Mathf.Sqrt(dx * dx + dy * dy) - r; }
        /// <summary>
        /// Signed distance to a rounded rectangle centred at (cx, cy) with half-extents hw, hh and
        /// corner radius r.
        /// </summary>
        private static float Box(float x, float y, float cx, float cy, float hw, float hh, float r)
        {
            float qx = Mathf.Abs(x - cx) - (hw - r), qy = Mathf.Abs(y - cy) - (hh - r);
            float ix = Mathf.Max(qx, 0), iy = Mathf.Max(qy, 0);
            // The first term measures distance outside the inset box. The Min/Max term stays
            // negative inside, so interior points report how deep they are.
            return Mathf.Sqrt(ix * ix + iy * iy) + Mathf.Min(Mathf.Max(qx, qy), 0) - r;
        }
        /// <summary>
        /// Signed distance to a capsule from (ax, ay) to (bx, by) whose total thickness is w. Its
        /// ends are rounded, so joined segments meet without gaps.
        /// </summary>
        private static float Seg(float x, float y, float ax, float ay, float bx, float by, float w)
        {
            float pax = x - ax, pay = y - ay, bax = bx - ax, bay = by - ay;
            // h is the projection of the point onto the segment, clamped to 0..1 so points beyond
            // either end measure to that endpoint.
            float h = Mathf.Clamp01((pax * bax + pay * bay) / (bax * bax + bay * bay));
            float dx = pax - bax * h, dy = pay - bay * h;
            return Mathf.Sqrt(dx * dx + dy * dy) - w / 2f;
        }
        /// <summary>
        /// Square N x N colour buffer, row-major as Px[y * N + x], that starts fully transparent.
        /// BuildIcon writes Px directly for the chip background; Fill composites shapes over it.
        /// </summary>
        private sealed class Canvas
        {
            public readonly Color[] Px;
            public readonly int N;
            public Canvas(int n) { N = n; Px = new Color[n * n]; }
            /// <summary>Blend a soft-edged shape (negative sdf is inside) over the buffer.</summary>
            public void Fill(Func<float, float, float> sdf, Color col)
            {
                for (int y = 0; y < N; y++)
                    for (int x = 0; x < N; x++)
                    {
                        // Samples at the pixel centre. An sdf of -0.5 or less gives full coverage
                        // and +0.5 or more gives none, so edges fade over one pixel. Coverage is
                        // then scaled by the colour's alpha.
                        float a = Mathf.Clamp01(0.5f - sdf(x + 0.5f, y + 0.5f)) * col.a;
                        if (a <= 0) continue;
                        Color bg = Px[y * N + x];
                        // Straight-alpha "over" blend. Example: half coverage of white over a
                        // transparent pixel gives oA = 0.5 and rgb (1 * 0.5) / 0.5 = 1. The edge
                        // stays white instead of darkening toward the empty pixel's black.
                        float oA = a + bg.a * (1 - a);
                        Px[y * N + x] = oA <= 0 ? bg : new Color(
                            (col.r * a + bg.r * bg.a * (1 - a)) / oA, (col.g * a + bg.g * bg.a * (1 - a)) / oA, (col.b * a + bg.b * bg.a * (1 - a)) / oA, oA);
                    }
            }
            /// <summary>
            /// Uploads the buffer. Unity's SetPixels treats row 0 as the bottom, so larger y in the
            /// icon code is higher on screen.
            /// </summary>
            public Texture2D ToTexture()
            {
                Texture2D t = new Texture2D(N, N, TextureFormat.RGBA32, false);
                t.SetPixels(Px);
                t.Apply();
                t.filterMode = FilterMode.Bilinear;
                t.wrapMode = TextureWrapMode.Clamp;
                Gfx.Keep(t);
                return t;
            }
        }

        /// <summary>
        /// Unpacks 0xRRGGBB into a Color by shifting out each byte and dividing by 255. Alpha is
        /// passed separately.
        /// </summary>
        private static Color Hex(int rgb, float a = 1f) { return new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f, a); }
        public static Color Col(int rgb, float a = 1f) { return Hex(rgb, a); }

        // One vector icon per app, drawn with the SDF canvas: a rounded-square
        // gradient chip in the app's own colour with an emblem.
        private static readonly Dictionary<string, Texture2D> icons = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Icon textures are cached by app name. Every unknown name gets its own grey gear texture,
        /// built once per distinct name.
        /// </summary>
        public static Texture2D Icon(string name)
        {
            Texture2D tex;
            // A cached entry that Unity has destroyed compares equal to null and is rebuilt in
            // place.
            if (icons.TryGetValue(name, out tex) && tex != null) return tex;
            tex = BuildIcon(name);
            icons[name] = tex;
            return tex;
        }
        /// <summary>
        /// Renders a 96-pixel icon. The chip colours are chosen per name first, then the emblem
        /// shapes are blended on top in the order listed, so later shapes cover earlier ones.
        /// </summary>
        private static Texture2D BuildIcon(string name)
        {
            Canvas c = new Canvas(96);
            int chip; int chipBottom;
            switch (name)
            {
                case "taxi": chip = 0xFFD84D; chipBottom = 0xFF9F1C; break;
                case "garage": chip = 0x5DB0FF; chipBottom = 0x2563EB; break;
                case "bank": chip = 0x4BE08A; chipBottom = 0x12A150; break;
                case "weather": chip = 0x7CCBFF; chipBottom = 0x2D7FF9; break;
                case "selfie": chip = 0xFF7FC0; chipBottom = 0xE63E8A; break;
                case "messages": chip = 0xB58CFF; chipBottom = 0x6C3FE0; break;
                case "music": chip = 0xFF8A65; chipBottom = 0xE5383B; break;
                case "shop": chip = 0xFFB347; chipBottom = 0xF06A1D; break;
                case "games": chip = 0x6EE7A0; chipBottom = 0x16A34A; break;
                case "worlds": chip = 0x67E8F9; chipBottom = 0x0E7490; break;
                case "pets": chip = 0xFFB4D2; chipBottom = 0xEC4899; break;
                case "summon": chip = 0xD8B4FE; chipBottom = 0x9333EA; break;
                case "build": chip = 0xFDE047; chipBottom = 0xCA8A04; break;
                case "jobs": chip = 0x93C5FD; chipBottom = 0x1D4ED8; break;
                case "plus": chip = 0xFFD54A; chipBottom = 0xF97316; break;
                case "tools": chip = 0xFCA5A5; chipBottom = 0xDC2626; break;
                default: chip = 0xB4C0D0; chipBottom = 0x5E6B80; break;
            }
            Color chipTop = Hex(chip);
            Color chipBot = Hex(chipBottom);
            for (int y = 0; y < 96; y++)
                for (int x = 0; x < 96; x++)
                {
                    // A rounded box centred at 48,48 with half-extents 48 covers the whole canvas.
                    // Its alpha trims only the corners, with radius 22.
                    float a = Mathf.Clamp01(0.5f - Box(x + 0.5f, y + 0.5f, 48, 48, 48, 48, 22));
                    // The gradient runs from chipBottom at row 0 to chip at row 95. Since row 0 is
                    // drawn at the bottom, the lighter chip colour ends up on top.
                    Color bg = Color.Lerp(chipBot, chipTop, y / 95f);
                    bg.a = a;
                    c.Px[y * 96 + x] = bg;
                }

            Color ink = Color.white;          // emblem colour
            Color dark = Hex(0x1F2A44);
            // Translucent black, used under the bank coin as a drop shadow offset one pixel right
            // and three down.
            Color soft = new Color(0f, 0f, 0f, 0.18f);

            switch (name)
            {
                case "taxi":    // A dark taxi with light windows.
                    // The body and cabin are unioned with Min before filling, so their overlap is
                    // blended only once.
                    c.Fill((x, y) => Mathf.Min(Box(x, y, 48, 38, 31, 11, 7), Box(x, y, 48, 52, 18, 10, 6)), dark);
                    c.Fill((x, y) => Mathf.Min(Box(x, y, 40, 52, 6.5f, 5.5f, 2), Box(x, y, 56, 52, 6.5f, 5.5f, 2)), Hex(0xBFE6FF));
                    c.Fill((x, y) => Box(x, y, 48, 67, 9, 4.5f, 2), ink);                               // roof sign
                    c.Fill((x, y) => Box(x, y, 48, 36, 31, 2.2f, 1), Hex(0xFFD84D));                   // yellow stripe
                    c.Fill((x, y) => Mathf.Min(Circle(x, y, 31, 27, 9), Circle(x, y, 65, 27, 9)), Hex(0x111111));
                    c.Fill((x, y) => Mathf.Min(Circle(x, y, 31, 27, 4), Circle(x, y, 65, 27, 4)), Hex(0xCCCCCC));
                    break;
                case "garage":  // A garage with a slatted door.
                    // Two capsules rise from the sides to a peak at (48, 76) to form the roof.
                    // Round caps close the joint.
                    c.Fill((x, y) => Mathf.Min(Seg(x, y, 17, 52, 48, 76, 8), Seg(x, y, 48, 76, 79, 52, 8)), ink);
                    c.Fill((x, y) => Box(x, y, 48, 36, 27, 19, 3), ink);
                    c.Fill((x, y) => Box(x, y, 48, 32, 18, 14, 2), Hex(0x24488F));                     // door
                    // Each Fill runs its lambda before the loop advances, so every slat uses its
                    // own yy, seven pixels apart from 22 to 43.
                    for (int k = 0; k < 4; k++)
                    {
                        float yy = 22 + k * 7;
                        c.Fill((x, y) => Seg(x, y, 32, yy, 64, yy, 2.2f), Hex(0x7FA6E8));
                    }
                    break;
                case "bank":    // A round coin with a dollar sign.
                    c.Fill((x, y) => Circle(x, y, 49, 45, 31), soft);
                    c.Fill((x, y) => Circle(x, y, 48, 48, 31), Hex(0xFFD43B));
                    // Abs(sdf) minus 2 gives a ring 4 pixels wide on radius 24, inset from the
                    // coin's edge.
                    c.Fill((x, y) => Mathf.Abs(Circle(x, y, 48, 48, 24)) - 2f, Hex(0xE0A800));
                    // Five capsules trace the S of the dollar sign. The vertical bar that follows
                    // is drawn over them.
                    c.Fill((x, y) => Mathf.Min(Mathf.Min(Seg(x, y, 39, 60, 57, 60, 4.5f), Seg(x, y, 39, 60, 39, 48, 4.5f)),
                                 Mathf.Min(Mathf.Min(Seg(x, y, 39, 48, 57, 48, 4.5f), Seg(x, y, 57, 48, 57, 36, 4.5f)), Seg(x, y, 39, 36, 57, 36, 4.5f))), Hex(0xA86A00));
                    c.Fill((x, y) => Seg(x, y, 48, 29, 48, 67, 4), Hex(0xA86A00));
                    break;
                case "weather":
                    // The sun is painted first so the cloud, filled later, covers part of it.
                    c.Fill((x, y) => Circle(x, y, 34, 62, 14), Hex(0xFFE04D));                          // sun, behind the cloud
                    for (int k = 0; k < 8; k++)
                    {
                        // Eight rays at 45-degree steps, each running from 19 to 26 pixels out
                        // from the sun's centre.
                        float ang = k * Mathf.PI / 4;
                        float dx = Mathf.Cos(ang), dy = Mathf.Sin(ang);
                        c.Fill((x, y) => Seg(x, y, 34 + dx * 19, 62 + dy * 19, 34 + dx * 26, 62 + dy * 26, 4), Hex(0xFFE04D));
                    }
                    c.Fill((x, y) => Mathf.Min(Mathf.Min(Circle(x, y, 40, 36, 13), Circle(x, y, 57, 41, 17)),
                                 Mathf.Min(Circle(x, y, 72, 35, 11), Box(x, y, 56, 30, 28, 9, 8))), ink);
                    break;
                case "selfie":  // Camera with a lens.
                    c.Fill((x, y) => Mathf.Min(Box(x, y, 48, 44, 32, 22, 8), Box(x, y, 35, 66, 10, 5, 3)), ink);
                    c.Fill((x, y) => Circle(x, y, 48, 44, 15), dark);
                    c.Fill((x, y) => Circle(x, y, 48, 44, 10.5f), Hex(0x4DA3FF));
                    c.Fill((x, y) => Circle(x, y, 44, 48, 3.5f), ink);                                  // lens glint
                    c.Fill((x, y) => Circle(x, y, 70, 58, 3.5f), Hex(0xFFD84D));
                    break;
                case "messages":// A speech bubble with three dots.
                    // A rounded box plus a slanted capsule pointing down-left forms the bubble and
                    // its tail.
                    c.Fill((x, y) => Mathf.Min(Box(x, y, 48, 52, 29, 21, 12), Seg(x, y, 34, 36, 27, 24, 8)), ink);
                    c.Fill((x, y) => Mathf.Min(Circle(x, y, 36, 52, 4.5f), Mathf.Min(Circle(x, y, 48, 52, 4.5f), Circle(x, y, 60, 52, 4.5f))), Hex(0x6C3FE0));
                    break;
                case "music":   // Two notes.
                    c.Fill((x, y) => Mathf.Min(Circle(x, y, 36, 28, 11), Circle(x, y, 63, 24, 11)), ink);
                    c.Fill((x, y) => Mathf.Min(Seg(x, y, 45, 30, 45, 72, 5.5f), Seg(x, y, 72, 26, 72, 66, 5.5f)), ink);
                    c.Fill((x, y) => Seg(x, y, 45, 72, 72, 66, 8), ink);
                    break;
                case "shop":    // A shopping bag.
                    c.Fill((x, y) => Box(x, y, 48, 42, 26, 22, 5), ink);
                    c.Fill((x, y) => Mathf.Abs(Circle(x, y, 48, 64, 11)) - 3f, ink);                    // ring
                    c.Fill((x, y) => Box(x, y, 48, 72, 30, 9, 0), Hex(0xF06A1D));
                    c.Fill((x, y) => Mathf.Min(Circle(x, y, 38, 50, 4), Circle(x, y, 58, 50, 4)), Hex(0xF06A1D));
                    break;
                case "games":   // A gamepad.
                    c.Fill((x, y) => Mathf.Min(Box(x, y, 48, 48, 32, 16, 14), Mathf.Min(Circle(x, y, 26, 40, 12), Circle(x, y, 70, 40, 12))), ink);
                    c.Fill((x, y) => Mathf.Min(Box(x, y, 30, 50, 9, 3, 1), Box(x, y, 30, 50, 3, 9, 1)), dark);
                    c.Fill((x, y) => Mathf.Min(Circle(x, y, 64, 54, 4), Circle(x, y, 72, 46, 4)), Hex(0x16A34A));
                    break;
                case "worlds":  // A globe with an outline.
                    c.Fill((x, y) => Circle(x, y, 48, 48, 31), Hex(0x38BDF8));
                    c.Fill((x, y) => Mathf.Min(Circle(x, y, 40, 54, 12), Circle(x, y, 58, 38, 9)), Hex(0x4ADE80));   // continents
                    c.Fill((x, y) => Mathf.Abs(Circle(x, y, 48, 48, 31)) - 2.5f, ink);
                    break;
                case "pets":    // A paw.
                    c.Fill((x, y) => Circle(x, y, 48, 38, 15), ink);
                    c.Fill((x, y) => Mathf.Min(Mathf.Min(Circle(x, y, 28, 58, 7), Circle(x, y, 40, 68, 7)), Mathf.Min(Circle(x, y, 56, 68, 7), Circle(x, y, 68, 58, 7))), ink);
                    break;
                case "summon":  // A sparkle.
                    c.Fill((x, y) => Mathf.Min(Seg(x, y, 48, 18, 48, 78, 9), Seg(x, y, 18, 48, 78, 48, 9)), ink);
                    c.Fill((x, y) => Mathf.Min(Seg(x, y, 30, 30, 66, 66, 5), Seg(x, y, 30, 66, 66, 30, 5)), ink);
                    c.Fill((x, y) => Circle(x, y, 48, 48, 9), Hex(0xFDE047));
                    break;
                case "build":   // Blocks.
                    c.Fill((x, y) => Mathf.Min(Box(x, y, 34, 32, 13, 12, 2), Box(x, y, 62, 32, 13, 12, 2)), ink);
                    c.Fill((x, y) => Box(x, y, 48, 58, 13, 12, 2), Hex(0xEF4444));
                    break;
                case "jobs":
                    c.Fill((x, y) => Box(x, y, 48, 46, 27, 23, 3), Hex(0xD6A15E));
                    c.Fill((x, y) => Box(x, y, 48, 46, 4, 23, 0), Hex(0xF5E0B8));
                    c.Fill((x, y) => Box(x, y, 48, 66, 27, 3, 0), Hex(0xB7803F));
                    break;
                case "tools":   // A magnifier.
                    c.Fill((x, y) => Seg(x, y, 30, 28, 62, 62, 10), ink);
                    c.Fill((x, y) => Circle(x, y, 66, 66, 13), ink);
                    c.Fill((x, y) => Circle(x, y, 72, 72, 6), Hex(0xDC2626));
                    break;
                case "plus":    // A plus sign on a disc.
                    c.Fill((x, y) => Circle(x, y, 48, 46, 30), Hex(0xFFF7E0));
                    c.Fill((x, y) => Mathf.Min(Box(x, y, 48, 46, 18, 5, 2), Box(x, y, 48, 46, 5, 18, 2)), Hex(0xF97316));
                    break;
                default:        // A gear.
                    for (int k = 0; k < 8; k++)
                    {
                        float ang = k * Mathf.PI / 4;
                        float dx = Mathf.Cos(ang), dy = Mathf.Sin(ang);
                        c.Fill((x, y) => Seg(x, y, 48 + dx * 20, 48 + dy * 20, 48 + dx * 31, 48 + dy * 31, 10), ink);
                    }
                    c.Fill((x, y) => Circle(x, y, 48, 48, 25), ink);
                    c.Fill((x, y) => Circle(x, y, 48, 48, 11), Hex(0x788499));
                    break;
            }
            return c.ToTexture();
        }

        /// <summary>
        /// Wallpaper textures keyed by clamped theme index. Editing a Theme after its wallpaper is
        /// built has no effect, because the cached texture is returned.
        /// </summary>
        private static readonly Dictionary<int, Texture2D> wallpapers = new Dictionary<int, Texture2D>();

        public static Texture2D Ring
        {
            get
            {
                if (ring != null) return ring;
                Canvas c = new Canvas(128);
                // An outline ring 8 pixels thick centred on radius 58 in a 128-pixel texture,
                // leaving a few pixels of margin for the soft edge.
                c.Fill((x, y) => Mathf.Abs(Circle(x, y, 64, 64, 58)) - 4f, Color.white);
                ring = c.ToTexture();
                return ring;
            }
        }
        private static Texture2D ring;

        public static Texture2D Disc
        {
            get
            {
                if (disc != null) return disc;
                Canvas c = new Canvas(64);
                // A filled disc of radius 30 in a 64-pixel texture, leaving a margin of two
                // pixels.
                c.Fill((x, y) => Circle(x, y, 32, 32, 30), Color.white);
                disc = c.ToTexture();
                return disc;
            }
        }
        private static Texture2D disc;

        // Wallpapers: rounded vertical gradient and a sparse handful of dots.
        public static readonly Theme[] Themes = new Theme[]
        {
            new Theme("Sky",    0x56B4FF, 0xCFF1FF, 0x2D7FF9, false),
            new Theme("Sunset", 0xFF6A88, 0xFFC371, 0xFF5E62, false),
            new Theme("Mint",   0x2BD2A7, 0xB6F5D8, 0x12A150, false),
            new Theme("Night",  0x0F1B3D, 0x4B3C8F, 0x7E6BFF, true),
            new Theme("Candy",  0xFF9AE1, 0x9AA8FF, 0xE63E8A, false),
            new Theme("Lava",   0x3A0D12, 0xFF5A1F, 0xFF8A3D, true),
        };

        public static Texture2D Wallpaper(int index)
        {
            // Out-of-range indices are clamped, so -1 yields the first theme and 99 the last,
            // never an exception.
            index = Mathf.Clamp(index, 0, Themes.Length - 1);
            Texture2D tex;
            if (wallpapers.TryGetValue(index, out tex) && tex != null) return tex;
            Theme theme = Themes[index];
            Color[] px = new Color[124 * 258];
            Color top = Hex(theme.Top), bottom = Hex(theme.Bottom);
            for (int y = 0; y < 258; y++)
                for (int x = 0; x < 124; x++)
                {
                    // A rounded rectangle filling the whole 124x258 image with corner radius 12.5.
                    // Only the corners become transparent.
                    float a = Mathf.Clamp01(0.5f - Box(x + 0.5f, y + 0.5f, 62, 129, 62, 129, 12.5f));
                    Color bg = Color.Lerp(bottom, top, y / 257f);
                    bg.a = a;
                    px[y * 124 + x] = bg;
                }

            // The seed depends only on the index, so each theme's dot layout is the same on every
            // build.
            System.Random rng = new System.Random(1234 + index);
            // Star themes get 38 small bright dots (radius 0.7 to 2.1, alpha 0.55 to 0.95). The
            // others get 9 large faint blobs (radius 8 to 28, alpha 0.10 to 0.22).
            int count = theme.Stars ? 38 : 9;
            for (int i = 0; i < count; i++)
            {
                float cx = (float)rng.NextDouble() * 124, cy = (float)rng.NextDouble() * 258;
                float r = theme.Stars ? 0.7f + (float)rng.NextDouble() * 1.4f : 8 + (float)rng.NextDouble() * 20;
                float alpha = theme.Stars ? 0.55f + (float)rng.NextDouble() * 0.4f : 0.10f + (float)rng.NextDouble() * 0.12f;
                // Only a bounding box two pixels larger than the dot is scanned, clipped to the
                // image, instead of the whole wallpaper.
                int minX = Mathf.Max(0, (int)(cx - r - 2)), maxX = Mathf.Min(123, (int)(cx + r + 2));
                int minY = Mathf.Max(0, (int)(cy - r - 2)), maxY = Mathf.Min(257, (int)(cy + r + 2));
                for (int y = minY; y <= maxY; y++)
                    for (int x = minX; x <= maxX; x++)
                    {
                        float a = Mathf.Clamp01(0.5f - Circle(x + 0.5f, y + 0.5f, cx, cy, r)) * alpha;
                        Color bg = px[y * 124 + x];
                        // Dots lighten toward white and keep the pixel's alpha. Pixels with alpha
                        // 0.5 or less are skipped, so the soft rounded corners are never
                        // brightened.
                        if (a > 0 && bg.a > 0.5f) px[y * 124 + x] = new Color(Mathf.Lerp(bg.r, 1, a), Mathf.Lerp(bg.g, 1, a), Mathf.Lerp(bg.b, 1, a), bg.a);
                    }
            }

            tex = new Texture2D(124, 258, TextureFormat.RGBA32, false);
            tex.SetPixels(px);
            tex.Apply();
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            Keep(tex);
            wallpapers[index] = tex;
            return tex;
        }

        /// <summary>
        /// Wallpaper settings. Top and Bottom are 0xRRGGBB colours for the gradient ends, and Stars
        /// picks the dot style. Wallpaper never reads Name or Accent.
        /// </summary>
        public sealed class Theme
        {
            public string Name;
            public int Top, Bottom, Accent;
            public bool Stars;
            public Theme(string n, int t, int b, int a, bool s) { Name = n; Top = t; Bottom = b; Accent = a; Stars = s; }
        }
    }
}
