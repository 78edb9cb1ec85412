/*
 * Money-gated shop actions for the phone apps. Each purchase first goes through Pay, which shows a
 * notice and returns false on failure, then unlocks the item on the local player's unlocker and
 * calls Save. The clothing and prop catalogs are built lazily and cached in static lists. Clothing
 * icons and prop entries arrive later through asynchronous load callbacks that fill in the cached
 * objects. The summon helpers return null on success or a message string to show, and spawn
 * network prefabs at a point from InFront. A Harmony postfix raises the world's player cap.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace WobblyLifePlus
{
    // Shared actions: spending money, dressing the player, rides, pets, summoning people and props, and saving.
    internal static class Plus
    {
        /// <summary>
        /// Returns true only after deducting the price and playing the coin sound. On either failed
        /// check it shows a notice under the given app name and icon, leaves the balance alone and
        /// returns false, so callers must stop there.
        /// </summary>
        public static bool Pay(int price, string app, string icon)
        {
            if (!G.HasMoney()) { PhoneMod.Instance.Notify(app, "Load into your world first!", icon); return false; }
            if (G.Money() < price) { PhoneMod.Instance.Notify(app, "You need $" + price.ToString("N0") + ". Do a job or play Games!", icon); return false; }
            G.AddMoney(-price); PhoneMod.Instance.Sfx("coin"); return true;
        }

        public static void Save()
        {
            // Failures are only logged, so callers cannot tell whether saving worked; BuyRide's
            // refund, for one, never runs because of a save error.
            try { if (SaveGameManager.InstanceExists) SaveGameManager.Instance.SaveAll(); }
            catch (Exception e) { PhoneMod.Warn("save: " + e.Message); }
        }

        // Catalog assets arrive under ugly codenames; give them real-ish names.
        public static string Pretty(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return "Mystery item";
            // Example: "Wardrobe_Icon_CowboyHat(Clone)" first becomes "Wardrobe Icon CowboyHat".
            // The prefix strip leaves " CowboyHat", the camel-case pass gives " Cowboy Hat", and
            // the whitespace collapse and trim give "Cowboy Hat".
            string s = raw.Replace("(Clone)", "").Replace("_", " ").Replace("-", " ");
            // Each prefix is replaced with a space rather than removed, so the words on either
            // side stay apart; the collapse below then merges the extra spaces.
            foreach (string j in new[] { "Wardrobe Icons ", "Wardrobe Icon ", "Wardrobe ", "Prop Shop Icons ", "Prop Shop ", "Icons ", "Icon ", "icon ", "Clothing ", "clothing ", "Prefab", "Sprite", "UI " })
                s = s.Replace(j, " ");
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            // A space is inserted only at a lower-to-upper boundary, so runs of capitals such as
            // "NPC" stay together.
            for (int i = 0; i < s.Length; i++) { char c = s[i]; if (i > 0 && char.IsUpper(c) && char.IsLower(s[i - 1])) b.Append(' '); b.Append(c); }
            string r = Regex.Replace(b.ToString(), @"\s+", " ").Trim();
            // This falls back when stripping left nothing; for example, a raw name of just
            // "Prefab" ends up empty.
            return r.Length > 0 ? r : "Mystery item";
        }

        /// <summary>
        /// Asked marks that Ask has already started the icon load. Icon and Name are filled in by
        /// that load's callback, so both can change after the item is first listed.
        /// </summary>
        public sealed class Cloth { public ClothingAssetReference Ref; public string Name; public Sprite Icon; public bool Asked; public int Price; }
        private static List<Cloth> clothes;

        public static List<Cloth> Clothes()
        {
            // The cache is reused only when it is non-empty. An empty result, such as when the
            // clothing manager is not present yet, is rebuilt on the next call.
            if (clothes != null && clothes.Count > 0) return clothes;
            clothes = new List<Cloth>();
            try
            {
                ClothingManager cm = UnitySingleton<ClothingManager>.Instance;
                ClothingAssetReference[] refs = cm ? cm.GetAllClothingReferences() : null;
                if (refs == null) return clothes;
                foreach (ClothingAssetReference r in refs)
                {
                    if (r == null || r.selectionType == ClothingSelectionType.None) continue;
                    // Hats cost 250, Individual pieces 900, and every other kept type 400.
                    int price = r.selectionType == ClothingSelectionType.Hat ? 250 : (r.selectionType == ClothingSelectionType.Individual) ? 900 : 400;
                    // Placeholder names number the kept items in order, so a hat that is the third
                    // kept item is "Hat #3" until Ask replaces the name.
                    clothes.Add(new Cloth { Ref = r, Name = Kind(r.selectionType) + " #" + (clothes.Count + 1), Price = price });
                }
            }
            catch (Exception e) { PhoneMod.Warn("clothes list: " + e.Message); }
            return clothes;
        }
        public static string Kind(ClothingSelectionType t)
        {
            switch (t) { case ClothingSelectionType.Hat: return "Hat"; case ClothingSelectionType.Top: return "Top"; case ClothingSelectionType.Bottoms: return "Pants"; default: return "Outfit"; }
        }

        // One-off: fetch the icon (and a nicer name) for an item.
        public static void Ask(Cloth c)
        {
            // Asked is set before the load starts, so repeated calls start only one load; a load
            // that throws is never retried.
            if (c.Asked) return;
            c.Asked = true;
            // The sprite's name replaces the placeholder only when it is longer than two
            // characters.
            try { if (c.Ref.clothingIcon != null) c.Ref.clothingIcon.Load(s => { if (s) { c.Icon = s; if (s.name.Length > 2) c.Name = Pretty(s.name); } }); }
            catch (Exception) { }
        }
        public static bool Owns(Cloth c)
        {
            PlayerController me = G.Me();
            PlayerControllerUnlocker u = me ? me.GetPlayerControllerUnlocker() : null;
            // Any failure, or having no local player, counts as not owned.
            try { return u && u.IsClothingUnlocked(c.Ref); } catch (Exception) { return false; }
        }
        public static void BuyOrWear(Cloth c)
        {
            PhoneMod mod = PhoneMod.Instance; PlayerController pc = G.Me();
            if (!pc || !pc.GetPlayerCharacter()) { mod.Notify("Shop", "Load into your world first!", "shop"); return; }
            bool owned = Owns(c);
            // Owned items are worn for free; unowned ones are paid for first and then unlocked,
            // and a refused unlock gives the money back.
            if (!owned)
            {
                if (!Pay(c.Price, "Shop", "shop")) return;
                try { pc.GetPlayerControllerUnlocker().UnlockClothing(mod, c.Ref); }
                catch (Exception e) { PhoneMod.Warn("unlock: " + e.Message); G.AddMoney(c.Price); mod.Notify("Shop", "The " + c.Name + " is sold out right now. Money back!", "shop"); return; }
            }
            Wear(pc, c.Ref);
            mod.Notify("Shop", (owned ? "Looking good in your " : "You bought the ") + c.Name + "!", "shop");
        }
        public static void Wear(PlayerController pc, ClothingAssetReference r)
        {
            try
            {
                PlayerClothesData cd = pc.GetPlayerCharacter().GetPlayerCharacterCustomize().GetClothesData();
                // The piece starts white, then each case copies the colour of the piece already in
                // that slot through Visible, so a re-dressed slot keeps its old colour.
                ClothingPieceData piece = new ClothingPieceData { clothingPrefabGUID = r.clothingGuid, clothingPrimaryColor = (SerializableColor)Color.white };
                switch (r.selectionType)
                {
                    case ClothingSelectionType.Hat: piece.clothingPrimaryColor = Visible(cd.ClothingHat.clothingPrimaryColor); cd.ClothingHat = piece; break;
                    case ClothingSelectionType.Top: piece.clothingPrimaryColor = Visible(cd.ClothingTop.clothingPrimaryColor); cd.ClothingTop = piece; break;
                    case ClothingSelectionType.Bottoms: piece.clothingPrimaryColor = Visible(cd.ClothingBottom.clothingPrimaryColor); cd.ClothingBottom = piece; break;
                    // Individual pieces and any other type go into the outfit slot.
                    default: piece.clothingPrimaryColor = Visible(cd.ClothingOutfit.clothingPrimaryColor); cd.ClothingOutfit = piece; break;
                }
                // Both the persistent copy and the live character are updated, so the change shows
                // at once and is included in the save that follows.
                pc.GetPlayerPersistentData().CurrentClothes = cd;
                pc.ClientUpdateClothes(cd);
                Save();
            }
            catch (Exception e) { PhoneMod.Warn("wear: " + e); }
        }
        // unset struct colour would render you invisible
        private static SerializableColor Visible(SerializableColor c)
        {
            // Example: an alpha of 0 becomes opaque white, while any positive alpha keeps the
            // colour as it is.
            return c.a <= 0f ? (SerializableColor)Color.white : c;
        }

        public static bool OwnsRide(Ride r)
        {
            PlayerController pc = G.Me();
            PlayerControllerUnlocker u = pc ? pc.GetPlayerControllerUnlocker() : null;
            try { return u && r.Ref != null && u.IsVehicleUnlocked(r.Ref.vehicleGuid); } catch (Exception) { return false; }
        }
        // Price from 1500 to 5000, fixed per car name
        public static int RidePrice(Ride r) { int h = Mathf.Abs(r.Name.GetHashCode()) % 8; return 1500 + h * 500; }

        public static void BuyRide(Ride r)
        {
            PhoneMod mod = PhoneMod.Instance; PlayerController pc = G.Me();
            if (!pc) { mod.Notify("Shop", "Load into your world first!", "shop"); return; }
            // An owned car costs nothing and is not unlocked again.
            if (OwnsRide(r)) { mod.Notify("Shop", "You already own the " + r.Name + ". Find it in your garage!", "shop"); return; }
            // RidePrice depends only on the name, so the refund in the catch returns exactly what
            // was charged here. Example: h = 3 gives 1500 + 3 × 500 = 3000.
            if (!Pay(RidePrice(r), "Shop", "shop")) return;
            try
            {
                pc.GetPlayerControllerUnlocker().UnlockVehicle(r.Ref);
                Save();
                mod.Notify("Shop", "The " + r.Name + " is yours forever!", "shop");
            }
            catch (Exception e)
            {
                PhoneMod.Warn("buy ride: " + e);
                G.AddMoney(RidePrice(r));   // unlock refused (no slot left, or only the host can) - don't charge
                mod.Notify("Shop", "That car is sold out right now. Money back!", "shop");
            }
        }

        // Pets you can adopt.
        public static PetAssetReference[] Pets()
        {
            // Returns null when the manager is missing or the call throws, so callers must handle
            // null.
            try { PetManager pm = UnitySingleton<PetManager>.Instance; return pm ? pm.GetAllPets() : null; }
            catch (Exception) { return null; }
        }
        public static string PetName(PetAssetReference p)
        {
            try { return Pretty(p.GetPetName()); } catch (Exception) { return "Pet"; }
        }
        public static void AdoptPet(PetAssetReference p, int price)
        {
            PhoneMod mod = PhoneMod.Instance; PlayerController pc = G.Me();
            PlayerControllerPet pet = pc ? pc.GetPlayerControllerPet() : null;
            if (!pet) { mod.Notify("Pets", "Load into your world first!", "pets"); return; }
            // If the unlock check throws, the pet is treated as new and charged for.
            bool had = false; try { had = pet.IsPetUnlocked(p); } catch (Exception) { }
            if (!had && !Pay(price, "Pets", "pets")) return;
            bool unlocked = had;
            try
            {
                // Already-unlocked pets skip both payment and unlock and are only moved into a
                // slot.
                if (!had) pet.UnlockPet(p.prefab);
                unlocked = true;
                int slot = 0;
                // Picks the first of the three slots that is empty or already holds this pet. If
                // all three hold other pets, slot stays 0 and that pet is replaced. Example: slot
                // 0 holds another pet and slot 1 is empty, so slot becomes 1.
                for (int i = 0; i < 3; i++)
                {
                    PetData? d = pet.GetPetInSlot(i);
                    if (!d.HasValue || d.Value.guid == p.GetGuid()) { slot = i; break; }
                }
                string n = PetName(p);
                // Only the stored name is capped at 14 characters; the notice below uses the full
                // name.
                if (n.Length > 14) n = n.Substring(0, 14);
                pet.SetPetSlot(slot, p, new PetData { guid = p.GetGuid(), petName = n, petColor = (SerializableColor)Color.white });
                pet.SetActivePet(slot);
                Save();
                mod.Notify("Pets", "Say hi to your " + PetName(p) + "!", "pets");
            }
            catch (Exception e)
            {
                PhoneMod.Warn("pet: " + e);
                // A refused unlock gives the money back; an unlocked pet is not charged again.
                if (!unlocked) G.AddMoney(price);
                mod.Notify("Pets", "Your pet is shy. Try again in a moment!", "pets");
            }
        }

        public static Vector3 InFront(float dist, float up = 1f)
        {
            PlayerCharacter me = G.Char();
            // With no character this returns the zero vector, so summons would land at the world
            // origin.
            if (!me) return Vector3.zero;
            // Forward is flattened onto the ground plane so looking up or down does not tilt the
            // spot. A near-vertical facing falls back to world forward. Example: dist 2.5 and up
            // 1.2 give a point 2.5 units ahead of the feet and 1.2 above them.
            Vector3 fwd = me.transform.forward; fwd.y = 0f;
            if (fwd.sqrMagnitude < 0.01f) fwd = Vector3.forward;
            return me.GetCenterFeetPosition() + fwd.normalized * dist + Vector3.up * up;
        }
        // Server-placed so it walks around for everyone
        public static string SummonNpc()
        {
            // Returns a message to show on refusal and null once the spawn is requested.
            if (!G.IsHost()) return "Only the host can summon people.";
            PersistentContentManager pcm = UnitySingleton<PersistentContentManager>.Instance;
            DynamicObject prefab = pcm ? pcm.GetNPCDynamicVehiclePrefab() : null;
            if (!prefab) return "Nobody is free right now. Try again soon!";
            Vector3 at = InFront(2.5f, 1.2f);
            // The callback dresses the spawned person after the network spawn finishes; a spawn
            // that yields no behaviour is ignored.
            NetworkPrefab.SpawnNetworkPrefab(prefab.gameObject, x =>
            {
                if (!x) return;
                try
                {
                    CharacterCustomize cc = x.GetComponentInChildren<CharacterCustomize>();
                    if (cc) cc.SetClothesData(RandomOutfit());
                }
                catch (Exception e) { PhoneMod.Warn("npc clothes: " + e.Message); }
            }, at, Quaternion.identity, null, true, false, false, true);
            return null;
        }
        private static PlayerClothesData RandomOutfit()
        {
            PlayerClothesData d = new PlayerClothesData();
            List<Cloth> all = Clothes();
            // Picks a random catalogue item of the given type with a random hue at saturation 0.6
            // and full brightness. A type with no items yields a default piece.
            Func<ClothingSelectionType, ClothingPieceData> pick = (ClothingSelectionType t) =>
            {
                List<Cloth> pool = all.FindAll((Cloth c) => c.Ref.selectionType == t);
                if (pool.Count == 0) return default(ClothingPieceData);
                Color col = Color.HSVToRGB(UnityEngine.Random.value, 0.6f, 1f);   // a lively, saturated shade for everyone
                return new ClothingPieceData { clothingPrefabGUID = pool[UnityEngine.Random.Range(0, pool.Count)].Ref.clothingGuid, clothingPrimaryColor = (SerializableColor)col };
            };
            d.ClothingHat = pick(ClothingSelectionType.Hat);
            d.ClothingTop = pick(ClothingSelectionType.Top);
            d.ClothingBottom = pick(ClothingSelectionType.Bottoms);
            // The outfit slot is left at its default, so the person wears the picked hat, top and
            // pants.
            return d;
        }

        public sealed class Prop { public string Name; public AssetReference Ref; public Sprite Icon; }
        private static List<Prop> props;
        private static bool propsAsked;

        public static List<Prop> Props()
        {
            if (props == null) props = new List<Prop>();                  // always return a list - never null for the Summon screen
            // propsAsked makes the lookup run once, even if no shops were found; ResetProps is the
            // only way to run it again.
            if (propsAsked) return props;
            propsAsked = true;
            // Loads finish into the list they were started for, so a ResetProps in between
            // leaves the new list to its own lookup.
            List<Prop> into = props;
            try
            {
                HashSet<string> seen = new HashSet<string>();
                // Only PropShop objects present in the loaded scenes at call time are searched.
                foreach (PropShop shop in UnityEngine.Object.FindObjectsOfType<PropShop>())
                {
                    ShopPropCatalog cat = shop ? shop.GetPropCatalog() : null;
                    if (!cat) continue;
                    foreach (AssetReferenceT<ShopPropItem> arr in cat.GetPropItems())
                    {
                        // Runtime keys remove duplicates of items that several shops share.
                        if (arr == null || !arr.RuntimeKeyIsValid() || !seen.Add(arr.RuntimeKey.ToString())) continue;
                        AsyncOperationHandle<ShopPropItem> op = Addressables.LoadAssetAsync<ShopPropItem>(arr);
                        // Entries are added as each async load completes. The returned list
                        // therefore starts empty and grows afterwards, in completion order rather
                        // than catalogue order.
                        op.Completed += (AsyncOperationHandle<ShopPropItem> h) =>
                        {
                            ShopPropItem it = h.Result;
                            if (!it || it.propPrefabRef == null) return;
                            // The name comes from the icon sprite when there is one, otherwise
                            // from the item itself.
                            into.Add(new Prop { Name = Pretty(it.iconSprite ? it.iconSprite.name : it.name), Ref = it.propPrefabRef, Icon = it.iconSprite });
                        };
                    }
                }
            }
            catch (Exception e) { PhoneMod.Warn("props: " + e.Message); }
            return props;
        }

        // Clear the cached prop list + the one-shot flag so the next Props() call re-runs the lookup.
        public static void ResetProps()
        {
            propsAsked = false;
            props = null;
        }
        // Props are network prefabs, so the host places them and everyone sees them.
        public static string SummonProp(Prop p)
        {
            // Returns a message on refusal and null once the spawn is requested.
            if (!G.IsHost()) return "Only the host can summon things.";
            NetworkPrefab.SpawnNetworkPrefab(p.Ref, null, InFront(2.5f, 1.5f), Quaternion.identity, null, true, true, false, true);
            return null;
        }
    }

    // Let more people into worlds.
    [HarmonyPatch(typeof(GameInstance), "GetMaxAllowedPlayers")]
    internal static class MorePlayersPatch
    {
        public static int Max = 8;
        /// <summary>
        /// This only raises the game's limit and never lowers it: a result of 4 becomes 8, while 16
        /// stays 16.
        /// </summary>
        static void Postfix(ref int __result) { if (Max > __result) __result = Max; }
    }
}
