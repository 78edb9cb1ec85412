/*
 * Fills each device's app list and defines the list-style apps the devices show. Each app fills
 * Rows in Build; a Row holds a label, right-hand text, an optional tap action and optional Chip
 * colour, Pic image and Left/Right actions. Sel and Top hold the selected row and the scroll
 * position. ShopApp and SummonApp keep a page field: -1 is their top menu, and OnBack returning
 * true means the app used the back press itself. JobsApp keeps its active job in static fields, so
 * its Tick method and every JobsApp instance see the same delivery.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WobblyLifePlus
{
    // wires up the apps of each device
    internal static class PlusApps
    {
        /// <summary>
        /// One instance of shop, games, worlds, pets, garage, bank, weather, music and settings is
        /// shared across several device lists, so state such as ShopApp's page is the same on every
        /// device that lists it. The arcade gets its own separate GamesApp.
        /// </summary>
        public static void Build(PhoneMod m, MessagesApp messages)
        {
            var shop = new ShopApp(m);
            var games = new GamesApp(m);
            var worlds = new WorldsApp(m);
            var pets = new PetsApp(m);
            var garage = new GarageApp(m);
            var weather = new WeatherApp(m);
            var music = new MusicApp(m);
            var settings = new SettingsApp(m);

            var bank = new BankApp(m);
            m.DevApps[PhoneMod.Phone].AddRange(new App[] { shop, games, worlds, pets, new TaxiApp(m), garage, bank, weather,
                                              new SelfieApp(m), messages, music, settings });
            m.DevApps[PhoneMod.Tablet].AddRange(new App[] { new SummonApp(m), new BuildApp(m), new ToolsApp(m),
                                              worlds, garage, pets, games, weather, music, settings });
            m.DevApps[PhoneMod.Arcade].Add(new GamesApp(m));
            m.DevApps[PhoneMod.Pc].AddRange(new App[] { shop, new JobsApp(m), games, worlds, bank, pets,
                                              messages, music, settings });
        }
    }

    // shop: clothes, hats and cars
    internal sealed class ShopApp : ListApp
    {
        private static readonly string[] Aisles = { "Hats", "Tops", "Pants", "Outfits", "Cars" };
        /// <summary>
        /// -1 shows the aisle list. 0 to 4 index Aisles, and 4 is the car aisle.
        /// </summary>
        private int page = -1;

        public ShopApp(PhoneMod mod) : base(mod, "Shop", "shop") { }

        /// <summary>
        /// Reopening the app always starts at the aisle list.
        /// </summary>
        protected override void OnOpen() { page = -1; }

        public override bool OnBack()
        {
            // Leaving an aisle also resets selection and scroll, so the aisle list is not shown
            // scrolled to the old position.
            if (page >= 0) { page = -1; Sel = 0; Top = 0; return true; }
            return false;
        }

        protected override float HeaderHeight(PhoneUi ui) { return 7f * ui.U; }

        protected override void DrawHeader(PhoneUi ui, Rect r)
        {
            Gfx.Panel(r, new Color(1f, 0.55f, 0.15f, 0.9f), ui.U * 2.5f);
            ui.Text(new Rect(r.x + ui.U * 2, r.y, r.width, r.height), page < 0 ? "WobMart - everything you want!" : Aisles[page], 3.2f, Color.white, TextAnchor.MiddleLeft, true, false);
            // Shows "---" when G.HasMoney reports no money value.
            ui.Text(new Rect(r.x, r.y, r.width - ui.U * 2, r.height), "$" + (G.HasMoney() ? G.Money().ToString("N0") : "---"), 3.2f, Color.white, TextAnchor.MiddleRight, true, false);
        }

        protected override void Build()
        {
            if (page < 0)
            {
                for (int a = 0; a < Aisles.Length; a++)
                {
                    // A for-loop variable is shared by all iterations, so each row's lambda needs
                    // its own copy of the index.
                    int i = a;
                    Rows.Add(new Row(Aisles[a], ">", () => { page = i; Sel = 0; Top = 0; }));
                }
                return;
            }
            if (page == 4)
            {
                foreach (Ride ride in G.Rides())
                {
                    Ride r = ride;
                    bool owned = Plus.OwnsRide(r);
                    Rows.Add(new Row(r.Name, owned ? "OWNED" : "$" + Plus.RidePrice(r).ToString("N0"),
                                     () => Plus.BuyRide(r)) { Chip = owned ? new Color(0.4f, 1f, 0.5f) : new Color(1f, 0.8f, 0.2f) });
                }
                if (Rows.Count == 0) Rows.Add(new Row("The car shop opens when you are in your world.", null, null));
                return;
            }
            // Pages 0 to 3 map to Hat, Top, Bottoms and Individual. Any other value also falls
            // through to Individual, but page 4 has already returned.
            var type = page == 0 ? ClothingSelectionType.Hat
                     : page == 1 ? ClothingSelectionType.Top
                     : page == 2 ? ClothingSelectionType.Bottoms
                     : ClothingSelectionType.Individual;
            // Counts only clothes of the chosen type, so n matches the row index in this list. For
            // example, with Top = 10, rows 8 to 24 ask for previews.
            int n = 0;
            foreach (Plus.Cloth c0 in Plus.Clothes())
            {
                if (c0.Ref.selectionType != type) continue;
                Plus.Cloth c = c0;
                // only ask for a preview image for rows near the visible part of the list
                if (n >= Top - 2 && n <= Top + 14) Plus.Ask(c);
                bool owned = Plus.Owns(c);
                // Rows with an icon get no Chip; the grey chip only stands in when c.Icon is not
                // set.
                Rows.Add(new Row(c.Name, owned ? "WEAR" : "$" + c.Price.ToString(), () => Plus.BuyOrWear(c))
                { Pic = c.Icon, Chip = c.Icon ? null : (Color?)new Color(0.8f, 0.8f, 0.9f) });
                n++;
            }
            // No matching clothes at all gives a single row with no action.
            if (Rows.Count == 0)
                Rows.Add(new Row("Clothes are still loading. Try again in a moment!", null, null));
        }
    }

    // travel to the extra islands and back home
    internal sealed class WorldsApp : ListApp
    {
        public WorldsApp(PhoneMod mod) : base(mod, "Worlds", "worlds") { }
        protected override float HeaderHeight(PhoneUi ui) { return 6f * ui.U; }
        protected override void DrawHeader(PhoneUi ui, Rect r)
        {
            ui.Text(r, PlusWorld.Away ? "You are on " + PlusWorld.Here.Name + "!" : "New worlds far out at sea. Collect the gold coins!", 3f, new Color(1f, 1f, 1f, 0.85f), TextAnchor.MiddleLeft, false, false);
        }
        protected override void Build()
        {
            // The home row only appears while away.
            if (PlusWorld.Away)
                Rows.Add(new Row("Go home", "Wobbly Island", () => Travel(null)) { Chip = new Color(0.4f, 0.9f, 0.4f) });
            foreach (PlusIsle isle0 in PlusWorld.Isles)
            {
                PlusIsle isle = isle0;
                Rows.Add(new Row(isle.Name, PlusWorld.Here == isle ? "here" : null, () => Travel(isle)) { Chip = isle.Fog });
                // The blurb is a separate row with no action, placed under its island.
                Rows.Add(new Row("   " + isle.Blurb, null, null));
            }
        }
        /// <summary>
        /// A null isle means going home. Go and GoHome return a problem message, or null on
        /// success.
        /// </summary>
        private void Travel(PlusIsle isle)
        {
            string problem = isle == null ? PlusWorld.GoHome() : PlusWorld.Go(isle);
            // On failure the phone stays open and only shows the problem.
            if (problem != null) { Mod.Notify("Worlds", problem, "worlds"); return; }
            // Success flashes the island's fog colour, or light blue when going home, then plays a
            // sound, sends a notice and closes the phone.
            Mod.Ui.Flash(isle != null ? isle.Fog : new Color(0.6f, 0.9f, 1f), 1f, true);
            Mod.Sfx("whoosh");
            Mod.Notify("Worlds", isle == null ? "Welcome home!" : "Welcome to " + isle.Name + "!", "worlds");
            Mod.Close();
        }
    }

    // adopt an in-game pet
    internal sealed class PetsApp : ListApp
    {
        public PetsApp(PhoneMod mod) : base(mod, "Pets", "pets") { }
        protected override float HeaderHeight(PhoneUi ui) { return 6f * ui.U; }
        protected override void DrawHeader(PhoneUi ui, Rect r)
        {
            ui.Text(r, "Adopt a pet. It follows you around!", 3f, new Color(1f, 1f, 1f, 0.85f), TextAnchor.MiddleLeft, false, false);
        }
        protected override void Build()
        {
            PetAssetReference[] list = Plus.Pets();
            if (list == null || list.Length == 0)
            {
                Rows.Add(new Row("Pets are still loading...", null, null));
                return;
            }
            PlayerController me = G.Me();
            // With no player controller, pf is null and every pet shows as not adopted.
            PlayerControllerPet pf = me ? me.GetPlayerControllerPet() : null;
            foreach (PetAssetReference p in list)
            {
                if (p == null) continue;
                PetAssetReference pet = p;
                // an adopted pet shows CALL
                bool have = false;
                // Any exception while checking leaves have false, so that pet is listed at $600.
                try { have = pf && pf.IsPetUnlocked(pet); } catch (Exception) { }
                // Tapping calls AdoptPet with a price of 600 whether the row shows CALL or the
                // price.
                Rows.Add(new Row(Plus.PetName(pet), have ? "CALL" : "$600", () => Plus.AdoptPet(pet, 600))
                { Chip = have ? new Color(0.4f, 1f, 0.5f) : new Color(1f, 0.75f, 0.85f) });
            }
        }
    }

    // make people, toys and shop things appear in front of you
    internal sealed class SummonApp : ListApp
    {
        /// <summary>
        /// -1 is the main menu and 0 is the shop-things list; no other page value is used.
        /// </summary>
        private int page = -1;

        public SummonApp(PhoneMod mod) : base(mod, "Summon", "summon") { }
        protected override void OnOpen() { page = -1; }

        public override bool OnBack()
        {
            if (page >= 0) { page = -1; Sel = 0; Top = 0; return true; }
            return false;
        }

        protected override float HeaderHeight(PhoneUi ui) { return 6f * ui.U; }

        protected override void DrawHeader(PhoneUi ui, Rect r)
        {
            ui.Text(r, G.IsHost() ? "Make things appear in front of you!" : "Only the host can summon. Ask them!",
                    3f, new Color(1f, 1f, 1f, 0.85f), TextAnchor.MiddleLeft, false, false);
        }

        protected override void Build()
        {
            if (page < 0)
            {
                Rows.Add(new Row("A person", "NPC", () => Did(Plus.SummonNpc(), "Hello there!"))
                { Chip = new Color(1f, 0.8f, 0.6f) });
                Rows.Add(new Row("A crowd of people", "5 NPCs",
                                 delegate
                                 {
                                     string first = null;
                                     // SummonNpc returns null on success, so the loop keeps going
                                     // while summons succeed. It stops after five NPCs or at the
                                     // first problem. For example, if the third call fails, two
                                     // NPCs appear and that problem is shown.
                                     for (int i = 0; i < 5 && first == null; i++) first = Plus.SummonNpc();
                                     Did(first, "Party time!");
                                 }) { Chip = new Color(1f, 0.6f, 0.4f) });
                for (int i = 0; i < PlusBuild.Toys.Length; i++)
                {
                    int toy = i;
                    Rows.Add(new Row(PlusBuild.Toys[i], "toy", () => Did(PlusBuild.Toy(toy), PlusBuild.Toys[toy] + "!"))
                    { Chip = Color.HSVToRGB(i / 7f, 0.5f, 1f) });
                }
                Rows.Add(new Row("Wobbly shop things", ">", () => { page = 0; Sel = 0; Top = 0; Plus.Props(); })
                { Chip = new Color(0.6f, 0.8f, 1f) });
                Rows.Add(new Row("Vehicles", "Garage", () => Mod.OpenApp(Mod.Apps.Find(a => a is GarageApp))) { Chip = new Color(1f, 0.5f, 0.5f) });
                Rows.Add(new Row("My pet", "Pets", () => Mod.OpenApp(Mod.Apps.Find(a => a is PetsApp))) { Chip = new Color(1f, 0.75f, 0.85f) });
                return;
            }
            List<Plus.Prop> props = Plus.Props();
            foreach (Plus.Prop p in props)
            {
                Plus.Prop prop = p;
                Rows.Add(new Row(prop.Name, null, () => Did(Plus.SummonProp(prop), prop.Name + "!")) { Pic = prop.Icon });
            }
            // With no props found, tapping the row clears the prop list and searches again.
            if (props.Count == 0)
                Rows.Add(new Row("Looking for toys... visit a shop area or try again.", null,
                         () => { Plus.ResetProps(); Plus.Props(); }));
        }

        /// <summary>
        /// A null problem means success: the done text is shown, then a sound and a flash follow.
        /// </summary>
        private void Did(string problem, string done)
        {
            Mod.Notify("Summon", problem ?? done, "summon");
            if (problem == null)
            {
                Mod.Sfx("ding");
                Mod.Ui.Flash(new Color(0.8f, 0.6f, 1f, 0.6f), 0.5f, false);
            }
        }
    }

    // place coloured things, the arcade machine, the worlds portal and the PC
    internal sealed class BuildApp : ListApp
    {
        private static readonly Color[] Cols = { new Color(1f, 0.85f, 0.2f), new Color(0.3f, 0.6f, 1f), new Color(1f, 0.35f, 0.35f),
                                                 new Color(0.4f, 0.9f, 0.4f), new Color(0.85f, 0.5f, 1f), Color.white, new Color(0.2f, 0.2f, 0.25f) };
        private static readonly string[] ColNames = { "Yellow", "Blue", "Red", "Green", "Purple", "White", "Black" };
        /// <summary>
        /// Index into Cols and ColNames, which must stay the same length and in matching order.
        /// </summary>
        private int colour;

        public BuildApp(PhoneMod mod) : base(mod, "Build", "build") { }

        protected override void Build()
        {
            // A tap or Right moves to the next colour. Left adds Cols.Length before subtracting so
            // the index never goes negative: from 0 it gives (0+7-1)%7 = 6, Black.
            Rows.Add(new Row("Colour", ColNames[colour] + "   < >", () => colour = (colour + 1) % Cols.Length)
            {
                Chip = Cols[colour],
                Left = () => colour = (colour + Cols.Length - 1) % Cols.Length,
                Right = () => colour = (colour + 1) % Cols.Length
            });
            for (int i = 0; i < PlusBuild.Names.Length; i++)
            {
                int what = i;
                Rows.Add(new Row(PlusBuild.Names[i], null, () =>
                {
                    // The colour is read when the row is tapped, while the row's Chip shows the
                    // colour that was set when the list was built.
                    string problem = PlusBuild.Place(what, Cols[colour]);
                    Mod.Notify("Build", problem ?? (PlusBuild.Names[what] + " placed!"), "build");
                    if (problem == null) Mod.Sfx("tap");
                }) { Chip = Cols[colour] });
            }
            // The right-hand text switches to "move here" once the arcade machine is placed.
            Rows.Add(new Row("Arcade machine", PlusArcade.Placed ? "move here" : "put here",
                             () => { string p = PlusArcade.PlaceHere(); Mod.Notify("Build", p ?? ("Arcade time! Walk up to it and press " + Mod.OpenKeyName + "."), "build"); })
            { Chip = new Color(0.45f, 0.2f, 0.85f) });
            Rows.Add(new Row("Worlds portal", PlusPortal.Placed ? "move here" : "put here",
                             () => { string p = PlusPortal.PlaceHere(); Mod.Notify("Build", p ?? "Walk through the portal to visit the worlds!", "build"); })
            { Chip = new Color(0.75f, 0.45f, 1f) });
            Rows.Add(new Row("My PC", PlusPc.Placed ? "move here" : "put here",
                             () => { string p = PlusPc.PlaceHere(); Mod.Notify("Build", p ?? ("Your PC is here! Walk up to it and press " + Mod.OpenKeyName + "."), "build"); })
            { Chip = new Color(0.3f, 0.6f, 1f) });
            Rows.Add(new Row("Clear my building", PlusBuild.Count.ToString() + " things",
                             () => { PlusBuild.Clear(); Mod.Notify("Build", "All cleared!", "build"); }) { Chip = new Color(0.6f, 0.6f, 0.6f) });
        }
    }

    // delivery jobs to faraway places, paid on arrival
    internal sealed class JobsApp : ListApp
    {
        /// <summary>
        /// Target, Reward, started and Taxied are static so the static Tick and every JobsApp
        /// instance share one active job. A null Target means no job.
        /// </summary>
        public static Place Target;
        public static int Reward;
        private readonly System.Random rng = new System.Random();
        private static float started;
        public static bool Taxied;

        public JobsApp(PhoneMod mod) : base(mod, "Jobs", "jobs") { }
        protected override float HeaderHeight(PhoneUi ui) { return 16f * ui.U; }
        protected override void DrawHeader(PhoneUi ui, Rect r)
        {
            Gfx.Panel(r, new Color(0.2f, 0.35f, 0.75f, 0.9f), ui.U * 3f);
            string s = Target == null ? "Pick a delivery job. Get there (any way you like) to get paid!" : ("Deliver to " + Target.Name + " for $" + Reward.ToString() + ". Use Taxi = only half pay!");
            ui.Text(new Rect(r.x + ui.U * 2, r.y, r.width - ui.U * 4, r.height), s, 3f, Color.white, TextAnchor.MiddleLeft, true, true);
        }

        protected override void Build()
        {
            // While a job is active, the only row offered is to cancel it, which clears Target.
            if (Target != null)
            {
                Rows.Add(new Row("Cancel this job", null, () => Target = null));
                return;
            }
            PlayerCharacter me = G.Char();
            if (!me) { Rows.Add(new Row("Load into your world first!", null, null)); return; }
            List<Place> all = G.Places(me.GetCenterFeetPosition());
            int shown = 0;
            foreach (Place p0 in all)
            {
                Vector3 here = me.GetCenterFeetPosition();
                float d = Vector3.Distance(here, p0.Pos);
                // Places closer than 120 units are skipped.
                if (d < 120f) continue; // too close to bother
                // Pay is about 0.35 per unit of distance, rounded to the nearest 10 and kept
                // between 60 and 600. For example, d = 800 gives 28 * 10 = 280, d = 150 gives 50
                // and is raised to 60, and d = 2000 gives 700 and is lowered to 600.
                int pay = Mathf.Clamp(Mathf.RoundToInt(d * 0.35f / 10f) * 10, 60, 600);
                Place p = p0;
                Rows.Add(new Row("Package to " + p.Name, "$" + pay.ToString(), () =>
                {
                    Target = p;
                    Reward = pay;
                    Taxied = false;
                    // This start time is what Tick uses to check for an arrival that is too quick.
                    started = Time.time;
                    Mod.Notify("Jobs", "Go to " + p.Name + "!", "jobs");
                    Mod.Close();
                }) { Chip = new Color(1f, 0.8f, 0.3f) });
                // At most eight jobs are listed, taken in the order G.Places returns them.
                if (++shown >= 8) break;
            }
            if (shown == 0) Rows.Add(new Row("No jobs right now. Explore and look again!", null, null));
        }

        // pays out once the player reaches the target
        public static void Tick(PhoneMod mod)
        {
            // Checks only once per call, so it must be called again and again for an arrival to be
            // seen.
            if (Target == null) return;
            PlayerCharacter me = G.Char();
            // A sqrMagnitude of 900 means arriving within 30 units of the target.
            if (!me || (me.GetCenterFeetPosition() - Target.Pos).sqrMagnitude > 900f) return;
            // Taxi use and a quick arrival each halve the pay, and the two do not stack. The
            // division is by whole numbers, so 90 pays 45.
            int pay = Taxied ? Reward / 2 : Reward;
            if (Time.time - started < 8f) pay = Reward / 2; // arriving too quickly only pays half
            G.AddMoney(pay);
            mod.Sfx("coin");
            mod.Notify("Jobs", "Delivered to " + Target.Name + "! +$" + pay.ToString(), "jobs");
            // Clearing Target makes the job pay out only once; Taxied is reset when the next job
            // is taken.
            Target = null;
            Taxied = false;
        }
    }

}
