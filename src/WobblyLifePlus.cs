/*
 * Runs the overlay's per-frame logic and holds its settings and shared state. The constructor
 * binds every config entry first, then builds chat, UI, synth and apps from those values. The host
 * calls Update, LateUpdate and OnGUI each frame. Update polls the pads, advances the selfie state
 * machine, the friend greeting and the hold-to-open ring, and ticks the other subsystems. Then,
 * depending on IsOpen, it either opens a device or routes one Nav step to the home screen or to
 * Current. Cursor state is saved when a device opens and restored when it closes, and other
 * classes reach everything through the static Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace WobblyLifePlus
{
    /// <summary>
    /// The constructor stores itself in the static Instance, so constructing a second object
    /// silently replaces the reference the rest of the code uses.
    /// </summary>
    internal sealed class PhoneMod
    {
        public const string Version = "1.0.0";
        /// <summary>
        /// These device indices select a list in DevApps and a name in DevNames, so OpenDevice only
        /// works for 0 to 3; any other value throws on the DevNames lookup, which Update catches by
        /// closing.
        /// </summary>
        public const int Phone = 0;
        public const int Tablet = 1;
        public const int Pc = 2;
        public const int Arcade = 3;
        internal static PhoneMod Instance;

        /// <summary>
        /// This is static so the static Info and Warn helpers work anywhere; before the constructor
        /// runs they drop messages instead of throwing.
        /// </summary>
        private static ManualLogSource log;

        #region settings

        private readonly ConfigEntry<KeyCode> openKey;
        private readonly ConfigEntry<KeyCode> tabletKey;
        private readonly ConfigEntry<bool> padCombo;
        private readonly ConfigEntry<int> theme;
        private readonly ConfigEntry<int> size;
        private readonly ConfigEntry<bool> sound;
        private readonly ConfigEntry<float> volume;
        private readonly ConfigEntry<int> bonusAmount;
        /// <summary>
        /// Holds a yyyy-MM-dd text compared by plain string equality in BonusReady, so any stored
        /// text other than today's date counts as unclaimed.
        /// </summary>
        private readonly ConfigEntry<string> lastBonus;
        private readonly ConfigEntry<string> friendName;
        private readonly ConfigEntry<string> ollamaUrl;
        private readonly ConfigEntry<string> ollamaModel;

        #endregion

        public readonly PhoneUi Ui;
        public readonly Chat Chat;
        private readonly MessagesApp messages;
        public readonly List<App>[] DevApps = { new List<App>(), new List<App>(), new List<App>(), new List<App>() };
        private readonly XPads pads = new XPads();
        public readonly Synth Synth = new Synth();

        /// <summary>
        /// Dev changes only in OpenDevice and picks which DevApps list Apps returns; a null Current
        /// means the home screen is showing.
        /// </summary>
        public int Dev;
        public List<App> Apps { get { return DevApps[Dev]; } }
        public App Current;

        public bool IsOpen;
        public bool HideForShot;
        public bool PadMode;
        private bool savedCursorVisible;
        private CursorLockMode savedLock;
        /// <summary>
        /// lastDirX, lastDirY and nextRepeat carry ReadNav's key-repeat timing from one frame to
        /// the next.
        /// </summary>
        private int lastDirX, lastDirY;
        private float nextRepeat;
        /// <summary>
        /// Update compares against openedAt so the same key press that opened the device cannot
        /// close it within 0.15 s; firstOpenAt stays -1 until the first open and is never reset.
        /// </summary>
        private float openedAt = -99f;
        private float firstOpenAt = -1f;
        private bool helloSent;
        public int SelfieCountdown;                 // 1..3, 0 = not arming
        public string LastPhoto;                    // newest saved selfie
        // Selfie capture runs as a small state machine over Update frames: count in,
        // hide the phone, shoot a few frames later, then watch for the PNG.
        private int selfieStage;                    // 0 idle, 1 counting, 2 hidden, 3 waiting
        /// <summary>
        /// This is the frame number at or after which stage 2 takes the screenshot.
        /// </summary>
        private int shootFrame;
        private float selfieNext;                   // stage deadline
        private string selfiePath;

        // Hold-for-a-second on the D-pad is how the controller opens the phone: a ring
        // fills so it can't fire by accident.
        public float HoldProgress;
        /// <summary>
        /// A holdStart of -1 means no hold is running. holdDone latches after the ring fires and
        /// stays set until the direction is released or changed.
        /// </summary>
        private float holdStart = -1f;
        private bool holdDone;
        public int HoldWhich;                       // 0 phone, 1 tablet

        /// <summary>
        /// Config entries must be bound before Chat and Synth are created, because both read those
        /// values. PlusApps.Build runs last because it receives this instance and the finished
        /// messages app.
        /// </summary>
        public PhoneMod(ConfigFile config, ManualLogSource logger)
        {
            Instance = this;
            log = logger;
            openKey = config.Bind("Keys", "OpenKey", KeyCode.P, "Open and close the phone.");
            tabletKey = config.Bind("Keys", "TabletKey", KeyCode.T, "Open and close the tablet (summon, tools, worlds). Controller: hold D-pad Up.");
            padCombo = config.Bind("Keys", "ControllerHold", true, "Hold the D-pad Down button for about a second on an Xbox controller to open the phone (a ring fills up). Closing: B on the home screen.");
            theme = config.Bind("Phone", "Wallpaper", 0,
                new ConfigDescription("Wallpaper number: 0 Sky, 1 Sunset, 2 Mint, 3 Night, 4 Candy, 5 Lava.", new AcceptableValueRange<int>(0, 5)));
            size = config.Bind("Phone", "Size", 1, new ConfigDescription("0 small, 1 medium, 2 large.", new AcceptableValueRange<int>(0, 2)));
            sound = config.Bind("Phone", "Sounds", true, "Tap sounds, notification dings and music.");
            volume = config.Bind("Phone", "MusicVolume", 0.6f, new ConfigDescription("Music volume.", new AcceptableValueRange<float>(0f, 1f)));
            bonusAmount = config.Bind("Bank", "DailyBonus", 250, new ConfigDescription("Money you get once per real day.", new AcceptableValueRange<int>(1, 100000)));
            lastBonus = config.Bind("Bank", "LastBonusDay", "", "The real day you last took the bonus (filled in by the game).");
            friendName = config.Bind("Messages", "FriendName", "Forge", "Name of your AI friend.");
            ollamaUrl = config.Bind("Messages", "OllamaUrl", "http://127.0.0.1:11434", "Where Ollama runs on this PC.");
            ollamaModel = config.Bind("Messages", "OllamaModel", "forge-gemma", "Ollama model your friend uses.");

            PlusPc.Init(config);
            PlusPortal.Init(config);
            PlusArcade.Init(config);
            // Max is read from the entry only once, here, so later edits to the setting do not
            // reach MorePlayersPatch through this assignment.
            MorePlayersPatch.Max = config.Bind("Players", "MaxOnlinePlayers", 8,
                new ConfigDescription("How many players can join your online game when you host (the game normally allows 4).",
                                      new AcceptableValueRange<int>(4, 16))).Value;

            Chat = new Chat(ollamaUrl.Value, ollamaModel.Value);
            Ui = new PhoneUi(this);
            // The synth starts at the saved volume; SetVolume writes Synth.Volume back to the
            // config, so the file keeps whatever value the synth accepted.
            Synth.Volume = volume.Value;
            messages = new MessagesApp(this);
            PlusApps.Build(this, messages);
        }

        public static void Info(string text) { if (log != null) log.LogInfo(text); }
        public static void Warn(string text) { if (log != null) log.LogWarning(text); }

        public string OpenKeyName { get { return openKey.Value.ToString(); } }
        public string TabletKeyName { get { return tabletKey.Value.ToString(); } }
        /// <summary>
        /// The clamp keeps the index inside Gfx.Themes even if that array is shorter than the
        /// config's allowed range of 0 to 5.
        /// </summary>
        public int ThemeIndex { get { return Mathf.Clamp(theme.Value, 0, Gfx.Themes.Length - 1); } }
        public Color Accent { get { return Gfx.Col(Gfx.Themes[ThemeIndex].Accent, 1f); } }
        /// <summary>
        /// Size 0 scales to 0.8, 1 to 1.0 and 2 to 1.2; values outside the range fall to the
        /// nearest end.
        /// </summary>
        public float SizeScale { get { return size.Value <= 0 ? 0.8f : (size.Value >= 2 ? 1.2f : 1f); } }
        public string SizeName { get { return size.Value <= 0 ? "Small" : (size.Value >= 2 ? "Large" : "Medium"); } }
        public bool SoundOn { get { return sound.Value; } }
        public string FriendName { get { return friendName.Value; } }
        public int BonusAmount { get { return bonusAmount.Value; } }

        // --- a tiny bit of shared helper for the apps ---
        public void Notify(string title, string text, string icon) { Ui.Notify(title, text, icon); }
        public void Sfx(string name) { if (sound.Value) Synth.Sfx(name); }
        public void Tap() { Sfx("tap"); }

        public void SetVolume(float v) { Synth.SetVolume(v); volume.Value = Synth.Volume; }
        /// <summary>
        /// Adding the length keeps the sum non-negative before the modulo, because C# % keeps the
        /// dividend's sign; with six themes, index 0 and dir -1 gives (0 - 1 + 6) % 6 = 5.
        /// </summary>
        public void CycleTheme(int dir) { theme.Value = (ThemeIndex + dir + Gfx.Themes.Length) % Gfx.Themes.Length; }
        /// <summary>
        /// The same wrap over three sizes: size 0 with dir -1 gives (0 - 1 + 3) % 3 = 2, which is
        /// Large.
        /// </summary>
        public void CycleSize(int dir) { size.Value = (Mathf.Clamp(size.Value, 0, 2) + dir + 3) % 3; }
        /// <summary>
        /// Turning sound off also stops any running tune; turning it back on does not restart one.
        /// </summary>
        public void ToggleSound() { sound.Value = !sound.Value; if (!sound.Value) Synth.StopTune(); }

        private static string Today { get { return DateTime.Now.ToString("yyyy-MM-dd"); } }
        /// <summary>
        /// This compares local calendar dates, so the bonus becomes ready again at local midnight
        /// rather than 24 hours after the claim.
        /// </summary>
        public bool BonusReady { get { return lastBonus.Value != Today; } }
        public void MarkBonusClaimed() { lastBonus.Value = Today; }
        public string BonusWait
        {
            get
            {
                // This measures the time to the next local midnight; at 21:30 the difference is
                // 2:30, which shows as "again in 2h 30m".
                TimeSpan t = DateTime.Today.AddDays(1) - DateTime.Now;
                return "again in " + ((int)t.TotalHours) + "h " + t.Minutes + "m";
            }
        }

        #region selfie

        public bool SelfieBusy { get { return selfieStage != 0; } }

        public void StartSelfie()
        {
            // Calls made while a selfie is in progress are ignored, so a second tap cannot restart
            // the count-in.
            if (selfieStage != 0) return;
            selfieStage = 1;
            // Unscaled time keeps the countdown running even when the game's time scale is changed
            // or zero.
            selfieNext = Time.unscaledTime + 3f;
            SelfieCountdown = 3;
            Sfx("ding");
        }

        private void SelfieTick()
        {
            if (selfieStage == 0) return;
            if (selfieStage == 1)
            {
                // Rounding up turns 2.3 s left into 3 and 0.2 s into 1; the Max keeps the display
                // at 1 until the deadline, and then the next lines set it to 0.
                SelfieCountdown = Mathf.Max(1, Mathf.CeilToInt(selfieNext - Time.unscaledTime));
                if (Time.unscaledTime < selfieNext) return;
                SelfieCountdown = 0;
                string dir = PhotoFolder();
                // The file name is stamped with local time to the second and placed in the folder
                // that PhotoFolder has just created.
                selfiePath = Path.Combine(dir, "Wobbly_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png");
                HideForShot = true;                         // phone disappears before the shutter
                shootFrame = Time.frameCount + 3;           // let it vanish first
                selfieStage = 2;
            }
            else if (selfieStage == 2)
            {
                // Waiting three frames after HideForShot is set lets frames render with the phone
                // hidden before the capture runs.
                if (Time.frameCount < shootFrame) return;
                try
                {
                    // Unity's CaptureScreenshot writes the file later rather than inside this
                    // call, so stage 3 polls for the file instead of treating this return as
                    // saved.
                    ScreenCapture.CaptureScreenshot(selfiePath);
                    selfieStage = 3;
                    selfieNext = Time.unscaledTime + 4f;
                }
                catch (Exception ex)
                {
                    Warn("Selfie failed: " + ex.Message);
                    FinishSelfie(false);
                }
            }
            else if (selfieStage == 3)
            {
                bool done = false;
                // A non-empty file means the photo is saved. An exception during the check counts
                // as not yet done, and after 4 s without a file the selfie finishes as failed.
                try { done = File.Exists(selfiePath) && new FileInfo(selfiePath).Length > 0; }
                catch (Exception) { }
                if (done || Time.unscaledTime > selfieNext) FinishSelfie(done);
            }
        }

        private void FinishSelfie(bool saved)
        {
            // Clearing HideForShot here is what finally brings the phone back, because Close keeps
            // it set while a selfie is running.
            HideForShot = false;
            selfieStage = 0;
            SelfieCountdown = 0;
            if (saved)
            {
                LastPhoto = selfiePath;
                Ui.Flash(Color.white, 0.55f, false);
                Sfx("shutter");
                Notify("Selfie", "Saved! Look in Pictures > Wobbly Life PLUS Photos.", "selfie");
                Info("Selfie saved: " + selfiePath);
            }
            else
            {
                Notify("Selfie", "Oops, the photo did not save. Try again!", "selfie");
            }
        }

        // The user's Pictures folder, wherever Windows keeps it; if Windows reports none,
        // "Pictures" under the user profile. Saved photos end up in
        // <your Pictures>\Wobbly Life PLUS Photos, or in the game's data folder if that fails.
        private static string PhotoFolder()
        {
            try
            {
                string pictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                if (string.IsNullOrEmpty(pictures))
                    pictures = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Pictures");
                string dir = Path.Combine(pictures, "Wobbly Life PLUS Photos");
                Directory.CreateDirectory(dir);
                return dir;
            }
            catch (Exception) { }
            string fallback = Path.Combine(Application.persistentDataPath, "Wobbly Life PLUS Photos");
            Directory.CreateDirectory(fallback);
            return fallback;
        }

        #endregion

        #region open / close

        public void OpenPhone() { OpenDevice(Phone); }
        public static readonly string[] DevNames = { "Phone", "Tablet", "PC", "Arcade" };

        public void OpenDevice(int dev)             // 0 phone, 1 tablet, 2 pc, 3 arcade
        {
            // An open device must be closed before another can open, so this call cannot switch
            // devices directly.
            if (IsOpen) return;
            Dev = dev;
            // Each open starts on the home screen with the first tile selected and no app current,
            // except for the arcade case below.
            Ui.HomeSel = 0;
            IsOpen = true;
            openedAt = Time.unscaledTime;
            if (firstOpenAt < 0f) firstOpenAt = Time.unscaledTime;
            // The cursor state is saved here for Close to restore; while open, LateUpdate frees
            // and shows the cursor every frame.
            savedCursorVisible = Cursor.visible;
            savedLock = Cursor.lockState;
            PhoneBlock.PlayerId = G.RewiredId();
            PhoneBlock.Active = true;
            Current = null;
            // Seeding the last direction with the hold that opens the device (Up for the tablet,
            // Down otherwise) and delaying repeat by 0.6 s means that hold does not move the
            // selection at once; it only repeats if still held after 0.6 s.
            lastDirX = 0; lastDirY = dev == Tablet ? -1 : 1;
            nextRepeat = Time.unscaledTime + 0.6f;
            Sfx("tap");
            if (dev == Arcade && Apps.Count > 0) { Current = Apps[0]; Apps[0].Open(); }  // arcade opens straight into the games
            Info(DevNames[dev] + " opened (blocking Rewired player " + PhoneBlock.PlayerId + ").");
        }

        public void Close()
        {
            if (!IsOpen) return;
            IsOpen = false;
            // Without a running selfie this clears HideForShot; with one it stays true until
            // FinishSelfie clears it.
            HideForShot = HideForShot && selfieStage != 0;   // an in-progress selfie keeps it safely hidden
            PhoneBlock.Active = false;
            Cursor.lockState = savedLock;
            Cursor.visible = savedCursorVisible;
        }

        public void OpenApp(App app) { Current = app; app.Open(); Tap(); }

        public void GoBack()
        {
            if (Current == null) { Close(); return; }
            // When OnBack returns true, the app has handled back itself and stays current.
            if (Current.OnBack()) return;                   // app keeps its own (e.g. album back to chat)
            if (Dev == Arcade) { Close(); return; }         // the arcade's OS swipe-back: out to the game
            Current = null;
            Tap();
        }

        public void GoHomeOrClose()
        {
            // Inside an app this returns to the home screen; on the home screen it closes the
            // device.
            if (Current != null) { Current = null; Tap(); return; }
            Close();
        }

        #endregion

        #region frame

        public void Update()
        {
            try
            {
                // Pads are polled first so HoldTick and ReadNav both see this frame's button
                // states.
                pads.Poll();
                Chat.Pump();
                SelfieTick();
                HelloTick();
                // The hold ring runs only while closed and with the option on; it yields 0 for
                // phone, 1 for tablet, or -1.
                int holdDev = (!IsOpen && padCombo.Value) ? HoldTick() : -1;
                if (holdDev >= 0) PadMode = true;
                // wantOpen is captured before the subsystem ticks and is used below to close an
                // open device with either key.
                bool wantOpen = K.Down(openKey.Value) || K.Down(tabletKey.Value);
                PlusWorld.Tick(this);
                PlusPc.Tick();
                PlusBuild.Tick(this);
                JobsApp.Tick(this);
                ToolsApp.Tick();
                PlusPortal.Tick(this);
                PlusArcade.Tick();

                if (!IsOpen)
                {
                    // While G.Me() returns null, nothing opens; the later close keys are not
                    // reached either, because this branch only runs when closed.
                    if (G.Me() == null) return;          // closed when you enter/leave a world
                    // Proximity decides which device the phone key opens: the PC is checked before
                    // the arcade, and the phone is the default; the tablet key and the Up hold
                    // always give the tablet.
                    if (K.Down(openKey.Value) || holdDev == Phone)
                        OpenDevice(PlusPc.Near() ? Pc : (PlusArcade.Near() ? Arcade : Phone));
                    else if (K.Down(tabletKey.Value) || holdDev == Tablet) OpenDevice(Tablet);
                    return;
                }

                bool typing = Current != null && Current.Typing;
                // The typing check stops a letter typed into a text box from closing the device
                // when it matches the open or tablet key.
                if (wantOpen && !typing && Time.unscaledTime - openedAt > 0.15f) { Close(); return; }

                // Freeze input while the selfie is arming / hiding, so a held direction key
                // can't walk the cursor or drag the page during the count-in.
                if (selfieStage != 0) return;

                Nav nav = ReadNav(typing);
                // After a back step that leaves the device open, every Nav field is cleared so the
                // same frame cannot also move or confirm on the screen just reached.
                if (nav.Back) { GoBack(); if (!IsOpen) return; nav.Back = false; nav.Ok = false; nav.Dx = nav.Dy = 0; }
                if (!IsOpen) return;
                if (Current == null) Ui.HomeNav(nav);
                else
                {
                    if (typing && nav.Back) nav.Back = false;       // back just un-focuses a text box
                    Current.Tick(nav);
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown during the frame is logged and closes the device, which
                // also sets PhoneBlock.Active back to false.
                log.LogError(ex);
                Close();
            }
        }

        public void LateUpdate()
        {
            if (!IsOpen) return;
            try
            {
                // The cursor is forced free every LateUpdate while open, not only once at open.
                // Anim rises 5 per second, so it goes from 0 to 1 in 0.2 s.
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                if (Ui.Anim < 1f) Ui.Anim = Mathf.Min(1f, Ui.Anim + Time.unscaledDeltaTime * 5f);
            }
            catch (Exception) { }
        }

        public void OnGUI()
        {
            try
            {
                // After closing, Anim falls toward 0 here at 8 per unscaled second until it
                // reaches 0.
                if (!IsOpen && Ui.Anim > 0f) Ui.Anim = Mathf.Max(0f, Ui.Anim - Time.unscaledDeltaTime * 8f);
                Ui.Draw();
                PlusPc.DrawHint(this);      // tells a terminal-curious player what to do
                PlusWorld.DrawMap();        // the size-up view floats over any screen
            }
            catch (Exception ex) { log.LogError(ex); }
        }

        // Once you're in a world and the game has run 40 s, your friend pings you once.
        private void HelloTick()
        {
            // The 40 s is unscaled time since launch, not since entering a world; the check
            // repeats every frame until G.Me() is non-null, and then sends once.
            if (helloSent || Time.unscaledTime < 40f || G.Me() == null) return;
            helloSent = true;
            messages.ForgeSays("Hi! It's " + FriendName + ". Open Messages to chat with me!", true);
        }

        // Loading bar: D-pad down (phone) or up (tablet) held about a second.
        // A sideways press or switching direction wipes it.
        private int HoldTick()
        {
            int pressed = -1;
            // All four pads are scanned, and a later pad's choice overwrites an earlier one; a pad
            // holding left or right is skipped entirely.
            for (int id = 0; id < 4; id++)
            {
                bool left = pads.Held(id, 4);
                bool right = pads.Held(id, 8);
                bool up = pads.Held(id, 1);
                bool down = pads.Held(id, 2);
                if (left || right) continue;                  // sideways presses don't count
                if (down && !up) pressed = Phone;             // down alone: phone
                else if (up && !down) pressed = Tablet;       // up alone: tablet
            }
            // Releasing the D-pad, or switching between up and down mid-hold, resets the ring; on
            // a switch it then restarts for the new direction.
            if (pressed < 0 || (holdStart >= 0f && pressed != HoldWhich))
            {
                holdStart = -1f;
                holdDone = false;
                HoldProgress = 0f;
                if (pressed < 0) return -1;
            }
            HoldWhich = pressed;
            if (holdDone) return -1;                          // already opened, wait for a reset
            if (holdStart < 0f) holdStart = Time.unscaledTime;
            // The ring fills over 0.8 s, so a 0.4 s hold shows 0.5.
            HoldProgress = Mathf.Clamp01((Time.unscaledTime - holdStart) / 0.8f);
            if (HoldProgress < 1f) return -1;
            holdDone = true;
            // Progress drops to 0 on firing so the ring empties while the holdDone latch blocks a
            // second open.
            HoldProgress = 0f;
            return pressed;
        }

        #endregion

        #region input

        private Nav ReadNav(bool typing)
        {
            Nav n = new Nav();
            int dx = 0, dy = 0;
            if (!typing)
            {
                // Opposite keys cancel each other, so holding left and right together gives dx 0.
                if (K.Held(KeyCode.LeftArrow) || K.Held(KeyCode.A)) dx -= 1;
                if (K.Held(KeyCode.RightArrow) || K.Held(KeyCode.D)) dx += 1;
                if (K.Held(KeyCode.UpArrow) || K.Held(KeyCode.W)) dy -= 1;
                if (K.Held(KeyCode.DownArrow) || K.Held(KeyCode.S)) dy += 1;
                if (K.Down(KeyCode.Return) || K.Down(KeyCode.KeypadEnter) || K.Down(KeyCode.Space) || K.Down(KeyCode.E)) n.Ok = true;
                if (K.Down(KeyCode.Backspace) || K.Down(KeyCode.Escape) || Input.GetMouseButtonDown(1)) n.Back = true;
            }
            else
            {
                // While typing, keyboard keys are left for the text box and only a right click
                // counts as back.
                if (Input.GetMouseButtonDown(1)) n.Back = true;
            }

            for (int id = 0; id < 4; id++)
            {
                if (pads.Held(id, 4)) dx -= 1;                // D-pad left
                if (pads.Held(id, 8)) dx += 1;                // D-pad right
                if (pads.Held(id, 1)) dy -= 1;                // D-pad up
                if (pads.Held(id, 2)) dy += 1;                // D-pad down
                float sx = pads.StickX(id), sy = pads.StickY(id);
                // The stick needs more than 0.6 deflection to count. Stick up is positive Y but
                // maps to dy -1, which matches the arrow keys.
                if (sx < -0.6f) dx -= 1; else if (sx > 0.6f) dx += 1;
                if (sy > 0.6f) dy -= 1; else if (sy < -0.6f) dy += 1;
                if (pads.Pressed(id, 4096)) { n.Ok = true; PadMode = true; }     // A
                if (pads.Pressed(id, 8192)) { n.Back = true; PadMode = true; }   // B
            }

            // Keyboard and all four pads are summed and then clamped. On a diagonal the horizontal
            // part is dropped, so vertical wins.
            dx = Mathf.Clamp(dx, -1, 1); dy = Mathf.Clamp(dy, -1, 1);
            if (dx != 0 && dy != 0) dx = 0;
            // The first step fires at once, the next after 0.38 s, and then every 0.11 s while the
            // same direction is held; holding down for 0.6 s gives steps at 0, 0.38, 0.49 and
            // 0.60.
            if (dx == 0 && dy == 0) { lastDirX = lastDirY = 0; }
            else if (dx != lastDirX || dy != lastDirY) { n.Dx = dx; n.Dy = dy; lastDirX = dx; lastDirY = dy; nextRepeat = Time.unscaledTime + 0.38f; }
            else if (Time.unscaledTime >= nextRepeat) { n.Dx = dx; n.Dy = dy; nextRepeat = Time.unscaledTime + 0.11f; }

            // A keyboard key press that moves or confirms means you're not on a controller,
            // so the screen goes back to showing the mouse cursor.
            if ((n.Dx != 0 || n.Dy != 0 || n.Ok) && Input.anyKeyDown) PadMode = false;
            return n;
        }

        #endregion
    }

    /// <summary>
    /// Selectable is true when any of Run, Left or Right is set; a row built with only a label and
    /// detail reports false.
    /// </summary>
    internal sealed class Row
    {
        public string Label, Detail;
        public Color? Chip;
        public Sprite Pic;                 // kid-made icon, drawn instead of the chip tile
        public Action Run, Left, Right;
        public bool Selectable { get { return Run != null || Left != null || Right != null; } }
        public Row(string label, string detail = null, Action run = null) { Label = label; Detail = detail; Run = run; }
    }
}
