/*
 * Runs a game picker and six mini-games inside the phone, all sharing one set of state fields that
 * Start resets for the chosen game. Each frame, Tick advances that game from the Nav input and
 * unscaled time, and hands Snake, Car Dodge and Whack-a-Wobbly to TickSnakeDodgeWhack. Draw and
 * DrawSnakeDodgeWhack then render the same fields with IMGUI. A run ends by its timer, by a crash
 * or by Back, and every route goes through Finish, which pays the score times a per-game rate,
 * capped at 250. The over flag stops a finished run from paying twice until Start begins a new one.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Rewired;
using UnityEngine;

namespace WobblyLifePlus
{
    // Six quick games scored with money.
    internal sealed class GamesApp : App
    {
        private int game = -1;          // -1 = the game picker
        /// <summary>
        /// Names and Blurbs are indexed by game number and must stay in the same order as the
        /// per-game branches in Tick, Draw and Finish.
        /// </summary>
        private static readonly string[] Names = { "Coin Catch", "Wobble Hop", "Color Tap", "Snake", "Car Dodge", "Whack-a-Wobbly" };
        private static readonly string[] Blurbs = {
            "Left/Right: catch coins, dodge rocks.  $3 a coin",
            "A / Enter / Space: flap!  $5 a gate",
            "Press A when the colour matches!  $4 a hit",
            "Arrows: eat apples, don't bite yourself!  $4 an apple",
            "Left/Right: dodge the cars!  $3 a car",
            "Move + A: bonk the Wobblies!  $4 a bonk",
        };
        private int sel;
        private float endAt;
        private int score;
        private bool over;
        /// <summary>
        /// Shared by the moving-object games. In Coin Catch and Car Dodge, x is the lane and y the
        /// fall progress from top to bottom, and in Coin Catch z is 1 for a rock. In Wobble Hop, x
        /// is the gate's horizontal position, y its gap centre and z marks a gate already scored.
        /// </summary>
        private readonly List<Vector3> things = new List<Vector3>();
        /// <summary>
        /// Player position: one of five lanes in Coin Catch, one of three in Car Dodge, or a cell
        /// 0–8 of the 3x3 grid in Whack-a-Wobbly.
        /// </summary>
        private int lane = 2;
        /// <summary>
        /// Wobble Hop height and speed in fractions of the frame, 0 at the top and 1 at the bottom,
        /// so a negative velocity moves up.
        /// </summary>
        private float hopY, hopVel;
        private float spawnAt, switchAt, stepAt, popAt;
        /// <summary>
        /// Color Tap indices 0–3 into TapCols and TapNames: the colour to wait for and the colour
        /// currently shown.
        /// </summary>
        private int target, shown;
        /// <summary>
        /// Whack-a-Wobbly's active hole, or -1 when none is up.
        /// </summary>
        private int pop = -1;
        /// <summary>
        /// Snake cells on a 16x12 grid, head first.
        /// </summary>
        private readonly List<Vector2> snake = new List<Vector2>();
        private Vector2 dir, apple;

        public GamesApp(PhoneMod mod) : base(mod, "Games", "games") { }

        public override void Open() { game = -1; sel = 0; }

        /// <summary>
        /// Pressing Back during a run pays out the current score, returns to the picker and
        /// consumes the press. From the picker it returns false, so the phone handles Back.
        /// </summary>
        public override bool OnBack()
        {
            if (game >= 0) { Finish(); game = -1; return true; }
            return false;
        }

        private void Start(int g)
        {
            game = g; score = 0; over = false; things.Clear();
            hopY = 0.5f; hopVel = 0;
            // Wobble Hop, Snake and Car Dodge get a 999 s limit, so in practice they end only when
            // the player crashes. The other games run for 30 s.
            endAt = Time.unscaledTime + ((g == 1 || g == 3 || g == 4) ? 999f : 30f);
            snake.Clear(); snake.Add(new Vector2(8, 6)); snake.Add(new Vector2(7, 6)); snake.Add(new Vector2(6, 6));
            dir = new Vector2(1, 0); apple = new Vector2(12, 6);
            // Centres the player: lane 1 of three for Car Dodge, cell 4 of the grid for
            // Whack-a-Wobbly, and lane 2 of five otherwise.
            lane = g == 4 ? 1 : g == 5 ? 4 : 2;
            // popAt 0 makes the first Wobbly appear on the first tick. The half-second spawnAt
            // delay gives a moment before the first coin, gate or car arrives.
            popAt = 0;
            spawnAt = Time.unscaledTime + 0.5f; switchAt = 0;
            Mod.Sfx("ding");
        }

        private void Finish()
        {
            // Guards against the timer, a crash and Back all paying the same run.
            if (game < 0 || over) return;
            over = true;
            int pay = game == 0 || game == 4 ? 3 : game == 1 ? 5 : 4;
            // Example: 60 Wobble Hop gates at $5 make 300, which is capped to 250. A zero score
            // pays nothing and shows no notice.
            int won = Mathf.Min(score * pay, 250);
            // The coin sound and the notice follow only when AddMoney reports success.
            if (won > 0 && G.AddMoney(won))
            {
                Mod.Sfx("coin");
                Mod.Notify("Games", Names[game] + ": " + score + " points = +$" + won + "!", "games");
            }
        }

        public override void Tick(Nav n)
        {
            float now = Time.unscaledTime;
            // Clamping the step to 0.05 s stops a frame hitch from moving objects past the catch
            // and crash windows in one jump.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            if (game < 0)
            {
                // Adding Names.Length keeps the wrap positive: from 0 with Dy -1 it gives (0 - 1 +
                // 6) % 6 = 5.
                if (n.Dy != 0) { sel = (sel + n.Dy + Names.Length) % Names.Length; Mod.Tap(); }
                if (n.Ok) Start(sel);
                return;
            }
            // After a run ends, the screen stays frozen on the result until A restarts the same
            // game.
            if (over) { if (n.Ok) Start(game); return; }
            if (now > endAt) { Finish(); return; }

            if (game >= 3) { TickSnakeDodgeWhack(n, now, dt); return; }

            if (game == 0) // Coin Catch — catch the coin under you
            {
                if (n.Dx != 0) lane = Mathf.Clamp(lane + n.Dx, 0, 4);
                if (now > spawnAt)
                {
                    spawnAt = now + 0.55f;
                    // Adds a new item in a random lane of five at the top, and makes it a rock 22%
                    // of the time.
                    things.Add(new Vector3(UnityEngine.Random.Range(0, 5), 0, UnityEngine.Random.value < 0.22f ? 1 : 0));
                }
                // Walks backwards so that RemoveAt doesn't skip the next item.
                for (int i = things.Count - 1; i >= 0; i--)
                {
                    // At 0.55 per second, an item takes about 1.6 s to reach the catch band of
                    // 0.86–0.96.
                    Vector3 t = things[i]; t.y += dt * 0.55f; things[i] = t;
                    if (t.y > 0.86f && t.y < 0.96f && (int)t.x == lane)
                    {
                        things.RemoveAt(i);
                        // A rock costs 2 points, never going below 0. A coin adds 1.
                        if (t.z > 0) { score = Mathf.Max(0, score - 2); Mod.Sfx("tap"); } else { score++; Mod.Sfx("coin"); }
                    }
                    else if (t.y > 1.05f) things.RemoveAt(i);
                }
            }
            else if (game == 1) // Wobble Hop — flap through gaps
            {
                // Each flap sets the upward speed outright rather than adding to it. Gravity of
                // 2.6 per second squared then pulls it back down.
                if (n.Ok || K.Down(KeyCode.Space)) { hopVel = -1.05f; Mod.Tap(); }
                hopVel += dt * 2.6f; hopY += hopVel * dt;
                // Gates arrive every 1.7 s from just past the right edge. Their gap centres stay
                // between 0.28 and 0.72, so the ±0.15 gap never runs off the frame.
                if (now > spawnAt) { spawnAt = now + 1.7f; things.Add(new Vector3(1.1f, UnityEngine.Random.Range(0.28f, 0.72f), 0)); }
                for (int i = things.Count - 1; i >= 0; i--)
                {
                    Vector3 g = things[i]; g.x -= dt * 0.32f;
                    // A gate scores once, when it passes x 0.2, just behind the bird at 0.25.
                    // Setting z stops it from scoring again.
                    if (g.z == 0 && g.x < 0.2f) { g.z = 1; score++; Mod.Sfx("ding"); }
                    things[i] = g;
                    // A crash means being within 0.06 of the bird's x while more than 0.15 from
                    // the gap centre. That 0.15 is the same half-gap Draw uses for the pillars.
                    if (Mathf.Abs(g.x - 0.25f) < 0.06f && Mathf.Abs(hopY - g.y) > 0.15f) { Finish(); return; }
                    if (g.x < -0.2f) things.RemoveAt(i);
                }
                // Leaving the top or bottom of the frame also ends the run.
                if (hopY > 1 || hopY < 0) { Finish(); return; }
            }
            else // Color Tap
            {
                if (now > switchAt)
                {
                    switchAt = now + 0.75f;
                    shown = UnityEngine.Random.Range(0, 4);
                    // Forcing the target colour 40% of the time, on top of the random 1-in-4 pick,
                    // keeps matches coming.
                    if (UnityEngine.Random.value < 0.4f) shown = target;
                }
                // Picks a random target only in the first 0.1 s of a run, and only while nothing
                // is scored and target is still 0. Otherwise the target left from before stays.
                if (score == 0 && target == 0 && now - endAt + 30f < 0.1f) target = UnityEngine.Random.Range(0, 4);
                if (n.Ok)
                {
                    // A hit picks a new target, and zeroing switchAt swaps the shown colour on the
                    // next tick. A miss costs 1 point, never going below 0.
                    if (shown == target) { score++; Mod.Sfx("coin"); target = UnityEngine.Random.Range(0, 4); switchAt = 0; }
                    else { score = Mathf.Max(0, score - 1); Mod.Sfx("tap"); }
                }
            }
        }

        // Snake, Car Dodge and Whack-a-Wobbly.
        private void TickSnakeDodgeWhack(Nav n, float now, float dt)
        {
            if (game == 3) // Snake
            {
                // Turns are only allowed across the axis of the last step, so the snake can't
                // reverse into itself even with two turns between steps. A horizontal press wins
                // when both arrive in the same frame.
                Vector2 last = snake[0] - snake[1];
                if (n.Dx != 0 && last.x == 0) dir = new Vector2(n.Dx, 0);
                else if (n.Dy != 0 && last.y == 0) dir = new Vector2(0, n.Dy);
                if (now < stepAt) return;
                // Step time shrinks by 0.004 s per apple down to a 0.08 s floor. For example,
                // score 10 gives 0.13 s, and from score 23 on it stays at 0.08 s.
                stepAt = now + Mathf.Max(0.08f, 0.17f - score * 0.004f);
                Vector2 head = snake[0] + dir;
                // The walls are the 16x12 grid edge. The self-check runs before the tail moves, so
                // stepping into the tail's current cell also ends the run.
                if (head.x < 0 || head.y < 0 || head.x >= 16 || head.y >= 12 || snake.Contains(head)) { Finish(); return; }
                snake.Insert(0, head);
                // Eating an apple skips the tail removal below, which is how the snake grows by
                // one cell.
                if (head == apple)
                {
                    score++; Mod.Sfx("coin");
                    // Tries up to 50 random cells off the snake. If all 50 land on it, the last
                    // pick is kept.
                    for (int tries = 0; tries < 50; tries++)
                    {
                        apple = new Vector2(UnityEngine.Random.Range(0, 16), UnityEngine.Random.Range(0, 12));
                        if (!snake.Contains(apple)) break;
                    }
                }
                else snake.RemoveAt(snake.Count - 1);
            }
            else if (game == 4) // Car Dodge
            {
                // Three lanes, clamped at the edges with no wrap.
                if (n.Dx != 0) lane = Mathf.Clamp(lane + n.Dx, 0, 2);
                // Cars speed up and arrive more often with each car passed. The spawn gap starts
                // at 0.9 s and drops 0.02 s per point, reaching its 0.35 s floor from score 28.
                float speed = 0.45f + score * 0.02f;
                if (now > spawnAt)
                {
                    spawnAt = now + Mathf.Max(0.35f, 0.9f - score * 0.02f);
                    things.Add(new Vector3(UnityEngine.Random.Range(0, 3), -0.1f, 0));
                }
                for (int i = things.Count - 1; i >= 0; i--)
                {
                    Vector3 t = things[i]; t.y += dt * speed; things[i] = t;
                    // The hit band of 0.78–0.92 lines up with the player's car, which is drawn at
                    // 0.8 of the height.
                    if (t.y > 0.78f && t.y < 0.92f && (int)t.x == lane) { Finish(); return; }
                    // Points come only when a car leaves the bottom of the road.
                    if (t.y > 1.05f) { things.RemoveAt(i); score++; }
                }
            }
            else // Whack-a-Wobbly
            {
                // Left and right wrap within the row. From cell 5 with Dx +1, the column becomes
                // (2 + 1 + 3) % 3 = 0 and the row is kept, giving cell 3.
                if (n.Dx != 0) lane = (lane % 3 + n.Dx + 3) % 3 + (lane / 3) * 3;
                // Up and down wrap across rows. From cell 7 with Dy +1, the result is (7 + 3 + 9)
                // % 9 = 1.
                if (n.Dy != 0) lane = (lane + n.Dy * 3 + 9) % 9;
                if (now > popAt)
                {
                    pop = UnityEngine.Random.Range(0, 9);
                    // The Wobbly moves on a timer whether hit or not. The interval starts at 1.1 s
                    // and shrinks 0.03 s per point to a 0.5 s floor.
                    popAt = now + Mathf.Max(0.5f, 1.1f - score * 0.03f);
                }
                if (n.Ok)
                {
                    // A bonk hides the Wobbly until the next pop, so it can't be hit twice. A miss
                    // costs nothing.
                    if (lane == pop) { score++; pop = -1; Mod.Sfx("coin"); }
                    else Mod.Sfx("tap");
                }
            }
        }

        private void DrawSnakeDodgeWhack(PhoneUi ui, Rect f)
        {
            float U = ui.U;
            if (game == 3) // Snake: grid of cells
            {
                // Uses the largest square cell that fits 16x12 cells in the frame, and centres the
                // grid.
                float cs = Mathf.Min(f.width / 16, f.height / 12);
                Rect grid = new Rect(f.center.x - cs * 8, f.center.y - cs * 6, cs * 16, cs * 12);
                Gfx.Fill(grid, new Color(0.1f, 0.25f, 0.12f));
                GUI.color = new Color(1, 0.25f, 0.25f);
                GUI.DrawTexture(new Rect(grid.x + apple.x * cs, grid.y + apple.y * cs, cs, cs), Gfx.Disc);
                for (int i = 0; i < snake.Count; i++)
                {
                    GUI.color = i == 0 ? new Color(1, 0.9f, 0.3f) : new Color(0.4f, 0.95f, 0.4f);
                    // Each cell is inset one pixel on every side so the segments read as separate
                    // blocks. The head is drawn yellow.
                    GUI.DrawTexture(new Rect(grid.x + snake[i].x * cs + 1, grid.y + snake[i].y * cs + 1, cs - 2, cs - 2), Gfx.White);
                }
                GUI.color = Color.white;
            }
            else if (game == 4) // Car Dodge: the player's car on a 3-lane road
            {
                float lw = f.width / 3;
                // Draws two lane dividers, at one third and two thirds of the width.
                for (int i = 1; i < 3; i++) Gfx.Fill(new Rect(f.x + i * lw - 0.4f * U, f.y, 0.8f * U, f.height), new Color(1, 1, 1, 0.35f));
                // Each car's hue follows its lane, so all cars in one lane share a colour.
                foreach (Vector3 c in things)
                    Gfx.Panel(new Rect(f.x + c.x * lw + lw * 0.2f, f.y + c.y * f.height, lw * 0.6f, f.height * 0.12f),
                        Color.HSVToRGB((c.x * 0.3f + 0.05f) % 1, 0.7f, 1f), 1.5f * U);
                Gfx.Panel(new Rect(f.x + lane * lw + lw * 0.22f, f.y + f.height * 0.8f, lw * 0.56f, f.height * 0.12f), new Color(1, 0.85f, 0.2f), 1.5f * U);
            }
            else // Whack-a-Wobbly: nine holes
            {
                // Three cells of 1/3.3 of the shorter side leave a margin around the grid. Each
                // hole is inset 8% on each side.
                float cellw = Mathf.Min(f.width, f.height) / 3.3f;
                for (int i = 0; i < 9; i++)
                {
                    Rect c = new Rect(f.center.x + (i % 3 - 1.5f) * cellw + cellw * 0.08f, f.center.y + (i / 3 - 1.5f) * cellw + cellw * 0.08f, cellw * 0.84f, cellw * 0.84f);
                    Gfx.Panel(c, i == lane ? Mod.Accent : new Color(0.25f, 0.18f, 0.12f), cellw * 0.2f);
                    // The popped Wobbly is drawn as a yellow disc with two eyes.
                    if (i == pop)
                    {
                        GUI.color = new Color(1, 0.85f, 0.2f);
                        GUI.DrawTexture(new Rect(c.x + cellw * 0.15f, c.y + cellw * 0.12f, cellw * 0.54f, cellw * 0.54f), Gfx.Disc);
                        GUI.color = Color.black;
                        GUI.DrawTexture(new Rect(c.x + cellw * 0.3f, c.y + cellw * 0.3f, cellw * 0.06f, cellw * 0.1f), Gfx.White);
                        GUI.DrawTexture(new Rect(c.x + cellw * 0.47f, c.y + cellw * 0.3f, cellw * 0.06f, cellw * 0.1f), Gfx.White);
                        GUI.color = Color.white;
                    }
                }
            }
        }

        // Snake / Car / Whack use their own input handling above.
        private static readonly Color[] TapCols = { new Color(1, 0.3f, 0.3f), new Color(0.3f, 0.6f, 1f), new Color(0.35f, 0.9f, 0.4f), new Color(1, 0.85f, 0.2f) };
        /// <summary>
        /// The order matches TapCols and the 0–3 range of target and shown.
        /// </summary>
        private static readonly string[] TapNames = { "RED", "BLUE", "GREEN", "YELLOW" };

        public override void Draw(PhoneUi ui, Rect a)
        {
            float U = ui.U;
            if (game < 0)
            {
                for (int i = 0; i < Names.Length; i++)
                {
                    // Rows are 20U apart and 18U tall, leaving a 2U gap between them.
                    Rect row = new Rect(a.x, a.y + i * 20 * U, a.width, 18 * U);
                    Gfx.Panel(row, i == sel ? Mod.Accent : new Color(0, 0, 0.05f, 0.5f), 3 * U);
                    ui.Text(new Rect(row.x + 3 * U, row.y + 1 * U, row.width, 9 * U), Names[i], 4.4f, Color.white, TextAnchor.MiddleLeft, true);
                    ui.Text(new Rect(row.x + 3 * U, row.y + 9 * U, row.width - 6 * U, 8 * U), Blurbs[i], 2.6f, new Color(1, 1, 1, 0.85f), TextAnchor.MiddleLeft, false, true);
                    Event ev = Event.current;
                    // A left click on a row starts that game directly. The event is used up so no
                    // other IMGUI control also reacts to it.
                    if (ev.type == EventType.MouseDown && ev.button == 0 && row.Contains(ev.mousePosition)) { sel = i; Start(i); ev.Use(); }
                }
                return;
            }
            Rect f = new Rect(a.x, a.y + 7 * U, a.width, a.height - 7 * U);
            Gfx.Panel(f, new Color(0.05f, 0.08f, 0.2f, 0.85f), 3 * U);
            // A countdown appears only for the 30-second games: Coin Catch, Color Tap and
            // Whack-a-Wobbly.
            ui.Text(new Rect(a.x, a.y, a.width, 6 * U), Names[game] + "   score " + score + (game == 0 || game == 2 || game == 5 ? "   " + Mathf.Max(0, Mathf.CeilToInt(endAt - Time.unscaledTime)) + "s" : ""), 3.4f, Color.white, TextAnchor.MiddleLeft, true);
            if (game >= 3) DrawSnakeDodgeWhack(ui, f);
            else if (game == 0)
            {
                float laneW = f.width / 5;
                foreach (Vector3 t in things)
                {
                    // Fall progress maps to 90% of the frame height, so items arrive just above
                    // the catcher bar at the bottom.
                    Rect r = new Rect(f.x + t.x * laneW + laneW * 0.25f, f.y + t.y * f.height * 0.9f, laneW * 0.5f, laneW * 0.5f);
                    GUI.color = t.z > 0 ? new Color(0.45f, 0.4f, 0.4f) : new Color(1, 0.82f, 0.15f);
                    GUI.DrawTexture(r, Gfx.Disc); GUI.color = Color.white;
                }
                Gfx.Panel(new Rect(f.x + lane * laneW + laneW * 0.1f, f.yMax - 6 * U, laneW * 0.8f, 4 * U), new Color(0.4f, 0.9f, 1f), 2 * U);
            }
            else if (game == 1)
            {
                foreach (Vector3 g in things)
                {
                    // Each gate is drawn as two pillars with a gap of 0.15 of the height on either
                    // side of its centre, matching the crash test in Tick.
                    float x = f.x + g.x * f.width, gap = 0.15f * f.height, cy = f.y + g.y * f.height;
                    Gfx.Fill(new Rect(x - 3 * U, f.y, 6 * U, cy - gap - f.y), new Color(0.3f, 0.85f, 0.4f));
                    Gfx.Fill(new Rect(x - 3 * U, cy + gap, 6 * U, f.yMax - cy - gap), new Color(0.3f, 0.85f, 0.4f));
                }
                float R = 6 * U;
                GUI.color = new Color(1, 0.6f, 0.2f);
                // The bird sits at a quarter of the width, where Tick tests the gates.
                GUI.DrawTexture(new Rect(f.x + 0.25f * f.width - R / 2, f.y + hopY * f.height - R / 2, R, R), Gfx.Disc);
                GUI.color = Color.white;
            }
            else
            {
                ui.Text(new Rect(f.x, f.y + 4 * U, f.width, 8 * U), "Tap when you see " + TapNames[target] + "!", 4, TapCols[target], TextAnchor.MiddleCenter, true);
                float s = Mathf.Min(f.width, f.height) * 0.5f;
                Gfx.Panel(new Rect(f.center.x - s / 2, f.center.y - s / 2 + 4 * U, s, s), TapCols[shown], s * 0.2f);
            }
            // The result overlay is drawn on top of the frozen game.
            if (over)
            {
                Gfx.Panel(new Rect(f.x + 4 * U, f.center.y - 10 * U, f.width - 8 * U, 20 * U), new Color(0, 0, 0, 0.8f), 3 * U);
                ui.Text(new Rect(f.x, f.center.y - 10 * U, f.width, 12 * U), "Score " + score + "!", 5, Color.white, TextAnchor.MiddleCenter, true);
                ui.Text(new Rect(f.x, f.center.y + 1 * U, f.width, 8 * U), "A / Enter = again    B = back", 3, Color.white, TextAnchor.MiddleCenter);
            }
        }
    }
}
