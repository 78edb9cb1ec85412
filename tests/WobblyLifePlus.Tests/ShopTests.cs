// Shop, Pets and Summon, and the clothes aisles that Plus prices (issues: Shop, Pets and Summon;
// mend two names).
using System.Linq;
using HawkNetworking;
using Host;
using UnityEngine;
using Xunit;

namespace WobblyLifePlus.Tests
{
    public sealed class ShopTests : GameTest
    {
        /// <summary>
        /// Aisle opens the Shop, picks the aisle's row and waits 0.1 s, then returns the same app,
        /// whose rows now list that aisle.
        /// </summary>
        ShopApp Aisle(string name)
        {
            var shop = OpenApp<ShopApp>(PhoneMod.Phone);
            Pick(shop, name);
            Wait(0.1f);
            return shop;
        }

        [Fact]
        public void Each_clothes_aisle_lists_only_its_own_kind_at_Plus_price()
        {
            Start();
            // Listed joins each row's label and price detail.
            string Listed(string aisle) => string.Join(", ", Aisle(aisle).Rows.Select(r => r.Label + " " + r.Detail));
            Assert.Equal("Cowboy Hat $250, Party Hat $250", Listed("Hats"));
            // GoBack leaves the aisle before the next aisle is picked from the Shop's list.
            Mod.GoBack();
            Assert.Equal("Striped Shirt $400, Hoodie $400", Listed("Tops"));
            Mod.GoBack();
            Assert.Equal("Jeans $400", Listed("Pants"));
            Mod.GoBack();
            Assert.Equal("Astronaut Suit $900, Dino Costume $900", Listed("Outfits"));
        }

        [Fact]
        public void A_hat_is_bought_worn_and_saved_then_worn_for_nothing_and_too_little_money_takes_nothing()
        {
            Start();
            // The first clothing asset is the cowboy hat.
            ClothingAssetReference cowboy = ClothingManager.Instance.All[0];
            ShopApp shop = Aisle("Hats");
            Pick(shop, "Cowboy Hat");
            // The 250 hat leaves 1000 - 250 = 750, and the hat is unlocked, worn with a fully
            // opaque colour and saved.
            Assert.Equal(750, Money);
            Assert.Contains(cowboy.clothingGuid, World.Player.GetPlayerControllerUnlocker().Clothing);
            Assert.Equal(cowboy.clothingGuid, World.Character.GetPlayerCharacterCustomize().GetClothesData().ClothingHat.clothingPrefabGUID);
            Assert.Equal(1f, World.Character.GetPlayerCharacterCustomize().GetClothesData().ClothingHat.clothingPrimaryColor.a);
            Assert.True(SaveGameManager.Instance.Saves > 0);
            Assert.Equal("WEAR", shop.Rows[0].Detail);
            // A hat already owned shows WEAR and is put on again at no cost.
            Pick(shop, "Cowboy Hat");
            Assert.Equal(750, Money);
            Assert.Contains("Looking good in your Cowboy Hat!", Screen);
            Mod.GoBack();
            // The suit costs 900, more than the 750 left, so nothing is taken.
            Pick(Aisle("Outfits"), "Astronaut Suit");
            Assert.Equal(750, Money);
            Assert.Contains("You need $900. Do a job or play Games!", Screen);

            // With the unlocker destroyed the Party Hat cannot be unlocked: the money stays at 750
            // and the cowboy hat is still worn.
            Object.Destroy(World.Player.GetPlayerControllerUnlocker());
            Mod.GoBack();
            Pick(Aisle("Hats"), "Party Hat");
            Assert.Equal(750, Money);
            Assert.Contains("The Party Hat is sold out right now. Money back!", Screen);
            Assert.Equal(cowboy.clothingGuid, World.Character.GetPlayerCharacterCustomize().GetClothesData().ClothingHat.clothingPrefabGUID);
        }

        [Fact]
        public void A_car_costs_its_name_price_unlocks_once_and_a_refused_unlock_gives_the_money_back()
        {
            Start();
            // UpdateMoney adds 9000 to the starting 1000, making 10000 before the car is bought.
            World.Player.GetPlayerControllerEmployment().UpdateMoney(9000);
            ShopApp shop = Aisle("Cars");
            Ride truck = G.Rides().Find(r => r.Name == "Monster Truck");
            // The shown price is Plus.RidePrice, written with thousands separators.
            int price = Plus.RidePrice(truck);
            Assert.Equal("$" + price.ToString("N0"), shop.Rows.Find(r => r.Label == "Monster Truck").Detail);
            Pick(shop, "Monster Truck");
            Assert.Equal(10000 - price, Money);
            Assert.Equal("OWNED", shop.Rows.Find(r => r.Label == "Monster Truck").Detail);
            // A car already owned shows OWNED and a second pick costs nothing.
            Pick(shop, "Monster Truck");
            Assert.Equal(10000 - price, Money);
            Assert.Contains("You already own the Monster Truck. Find it in your garage!", Screen);

            // As a client, not the server, the unlock is refused and the price comes back.
            HawkNetworkManager.DefaultInstance.Server = false;
            Pick(shop, "Ice Cream Van");
            Assert.Equal(10000 - price, Money);
            Assert.Contains("That car is sold out right now. Money back!", Screen);
        }

        [Fact]
        public void Pay_refuses_without_a_wallet_or_enough_money_and_takes_the_price_otherwise()
        {
            Start();
            // 1001 is one more than the wallet holds and is refused; exactly 1000 is allowed and
            // leaves 0.
            Assert.False(Plus.Pay(1001, "Shop", "shop"));
            Assert.Equal(1000, Money);
            Assert.True(Plus.Pay(1000, "Shop", "shop"));
            Assert.Equal(0, Money);
            // One step lets the destroy take effect; with no wallet even a price of 0 is refused,
            // and the message shows after another step.
            Object.Destroy(World.Player.GetPlayerControllerEmployment());
            Wait(World.Step);
            Assert.False(Plus.Pay(0, "Shop", "shop"));
            Wait(World.Step);
            Assert.Contains("Load into your world first!", Screen);
        }

        [Fact]
        public void Pretty_turns_codenames_into_names()
        {
            // The names show the rules by example: icon prefixes, underscores and (Clone) go,
            // joined words split, a hyphen becomes a space, a run of capitals stays together and a
            // bare Prefab becomes Mystery item.
            Assert.Equal("Cowboy Hat", Plus.Pretty("Wardrobe_Icon_CowboyHat(Clone)"));
            Assert.Equal("Beach Umbrella", Plus.Pretty("Prop_Shop_Icons_BeachUmbrella"));
            Assert.Equal("Big NPCHat", Plus.Pretty("Big-NPCHat"));
            Assert.Equal("Mystery item", Plus.Pretty("Prefab"));
            Assert.Equal("Sports Car Red", G.Pretty("SportsCarPlayerVehicle_Red"));
        }
    }

    public sealed class PetsTests : GameTest
    {
        [Fact]
        public void Adopting_pays_600_unlocks_slots_and_calls_the_pet_and_an_adopted_pet_comes_for_nothing()
        {
            Start();
            var pets = OpenApp<PetsApp>(PhoneMod.Tablet);
            PlayerControllerPet mine = World.Player.GetPlayerControllerPet();
            PetAssetReference dog = PetManager.Instance.All[0];
            Pick(pets, "Pet Dog Golden");
            // Adopting costs 600, so 1000 becomes 400; the dog goes in slot 0, which becomes
            // active.
            Assert.Equal(400, Money);
            Assert.True(mine.IsPetUnlocked(dog));
            Assert.Equal(dog.GetGuid(), mine.GetPetInSlot(0).Value.guid);
            Assert.Equal(0, mine.ActiveSlot);
            Assert.Contains("Say hi to your Pet Dog Golden!", Screen);
            Assert.Equal("CALL", pets.Rows[0].Detail);
            // A pet already adopted shows CALL and is called at no cost.
            Pick(pets, "Pet Dog Golden");
            Assert.Equal(400, Money);
        }

        [Fact]
        public void A_pet_goes_to_its_own_slot_or_the_first_free_one_or_else_the_first_and_a_refused_unlock_costs_nothing()
        {
            Start();
            World.Player.GetPlayerControllerEmployment().UpdateMoney(5000);
            PlayerControllerPet mine = World.Player.GetPlayerControllerPet();
            PetAssetReference dog = PetManager.Instance.All[0], cat = PetManager.Instance.All[1];
            // Slot 0 is taken by another pet, so the cat goes to the first free slot, 1.
            mine.Slots[0] = new PetData { guid = "someone else" };
            Plus.AdoptPet(cat, 600);
            Assert.Equal(cat.GetGuid(), mine.Slots[1].Value.guid);
            mine.Slots[1] = new PetData { guid = "another" };
            // The dog already sits in slot 2, so adopting it makes slot 2 active rather than
            // filling another slot.
            mine.Slots[2] = new PetData { guid = dog.GetGuid() };
            Plus.AdoptPet(dog, 600);
            Assert.Equal(2, mine.ActiveSlot);
            // With all three slots taken by other pets, the cat replaces slot 0 and slot 0 becomes
            // active.
            mine.Slots[2] = new PetData { guid = "a third" };
            Plus.AdoptPet(cat, 600);
            Assert.Equal(cat.GetGuid(), mine.Slots[0].Value.guid);
            Assert.Equal(0, mine.ActiveSlot);
            int before = Money;
            Plus.AdoptPet(new PetAssetReference { petName = "Pet Ghost" }, 600);   // no prefab to unlock
            Assert.Equal(before, Money);
        }
    }

    public sealed class SummonTests : GameTest
    {
        /// <summary>
        /// Count matches names exactly among the active objects Unity can find.
        /// </summary>
        static int Count(string name) => Object.FindObjectsOfType<GameObject>().Count(g => g.name == name);

        [Fact]
        public void People_toys_and_shop_things_appear_in_front_of_the_player()
        {
            Start();
            // Standing at (100, 0, -100) facing +x, things appear 2.5 units ahead: a person at
            // height 1.2, a shop thing at 1.5.
            Do("goto 100 0 -100 90");
            var summon = OpenApp<SummonApp>(PhoneMod.Tablet);
            Pick(summon, "A person");
            GameObject npc = GameObject.Find("NPC_Townsperson");
            Assert.Equal(new Vector3(102.5f, 1.2f, -100), npc.transform.position);
            string hat = npc.GetComponent<CharacterCustomize>().GetClothesData().ClothingHat.clothingPrefabGUID;
            // The summoned person wears one of the hat-kind clothes.
            Assert.Contains(ClothingManager.Instance.All.Where(c => c.selectionType == ClothingSelectionType.Hat), c => c.clothingGuid == hat);
            Pick(summon, "A crowd of people");
            // With the first person and the crowd there are six people in all.
            Assert.Equal(6, Count("NPC_Townsperson"));
            Assert.Contains("Party time!", Screen);
            foreach (string toy in PlusBuild.Toys) Pick(summon, toy);
            // Each toy is one root object named after it, and the bouncy balls hold 12 balls.
            Assert.Equal(PlusBuild.Toys.Length, Object.FindObjectsOfType<GameObject>().Count(g => g.name.StartsWith("PLUS toy ")));
            Assert.Equal(12, GameObject.Find("PLUS toy Bouncy balls").transform.childCount);

            // Props are reset before the shop-things list is opened; its two rows are sorted
            // before comparing.
            Plus.ResetProps();
            Pick(summon, "Wobbly shop things");
            Wait(0.1f);
            Assert.Equal(new[] { "Beach Umbrella", "Traffic Cone" }, summon.Rows.Select(r => r.Label).OrderBy(n => n));
            Pick(summon, "Traffic Cone");
            Assert.Equal(new Vector3(102.5f, 1.5f, -100), GameObject.Find("TrafficCone").transform.position);
        }

        [Fact]
        public void Only_the_host_summons_and_the_Vehicles_and_My_pet_rows_open_Garage_and_Pets()
        {
            Start();
            // As a client the tablet says only the host summons, and no person appears, yet the
            // Vehicles and My pet rows still open Garage and Pets.
            HawkNetworkManager.DefaultInstance.Server = false;
            var summon = OpenApp<SummonApp>(PhoneMod.Tablet);
            Assert.Contains("Only the host can summon. Ask them!", Screen);
            Pick(summon, "A person");
            Assert.Contains("Only the host can summon people.", Screen);
            Assert.Equal(0, Count("NPC_Townsperson"));
            Pick(summon, "Vehicles");
            Assert.IsType<GarageApp>(Mod.Current);
            Mod.GoBack();
            Pick(OpenApp<SummonApp>(PhoneMod.Tablet), "My pet");
            Assert.IsType<PetsApp>(Mod.Current);
        }
    }
}
