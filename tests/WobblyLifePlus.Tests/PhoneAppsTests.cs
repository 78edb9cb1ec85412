// The phone's own apps: Taxi, Garage, Bank, Weather, Selfie, Music and Settings (one issue each).
using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace WobblyLifePlus.Tests
{
    public sealed class TaxiTests : GameTest
    {
        [Fact]
        public void A_ride_takes_the_player_to_the_place_and_closes_the_phone()
        {
            Start();
            var taxi = OpenApp<TaxiApp>(PhoneMod.Phone);
            // The Fire Station is listed at 130 m, and the ride sets the feet on (0, 1.3, 130).
            Assert.Contains("130 m", Screen);
            Pick(taxi, "Fire Station");
            Assert.Equal(new Vector3(0, 1.3f, 130), Feet);
            Assert.False(Mod.IsOpen);
            Assert.Contains("Here you are: Fire Station!", Screen);
        }

        [Fact]
        public void A_job_delivered_after_a_taxi_ride_pays_half()
        {
            Start();
            // Jobs sits on the Pc, not the phone; this job's reward is 210.
            var jobs = OpenApp<JobsApp>(PhoneMod.Pc);
            Pick(jobs, "Package to Lighthouse");
            Assert.Equal(210, JobsApp.Reward);
            // After 9 s the taxi to the Lighthouse delivers the job within 0.2 s: the target
            // clears and the pay is half of 210, so 1000 becomes 1105.
            Wait(9f);
            Pick(OpenApp<TaxiApp>(PhoneMod.Phone), "Lighthouse");
            Wait(0.2f);
            Assert.Null(JobsApp.Target);
            Assert.Equal(1000 + 105, Money);
        }
    }

    public sealed class GarageTests : GameTest
    {
        [Fact]
        public void A_ride_spawns_six_units_ahead_and_the_next_one_removes_it()
        {
            Start();
            // Standing at (20, 0, 20) and turned to 90, the player faces +x, so the car six units
            // ahead stands at (26, 1.2, 20).
            Do("goto 20 0 20 90");
            var garage = OpenApp<GarageApp>(PhoneMod.Phone);
            Assert.Equal(new[] { "Ice Cream Van", "Monster Truck", "Sports Car Red" }, garage.Rows.Select(r => r.Label));
            Pick(garage, "Sports Car Red");
            Assert.False(Mod.IsOpen);
            Assert.Contains("Your Sports Car Red is here!", Screen);
            GameObject car = GameObject.Find("SportsCarPlayerVehicle_Red");
            Assert.Equal(new Vector3(26, 1.2f, 20), car.transform.position);
            Pick(OpenApp<GarageApp>(PhoneMod.Phone), "Monster Truck");
            // Unity's bool check on a destroyed object is false, so this proves the second ride
            // removed the first car.
            Assert.False(car);
            Assert.NotNull(GameObject.Find("MonsterTruckVehicle"));
        }
    }

    public sealed class BankTests : GameTest
    {
        [Fact]
        public void The_daily_bonus_pays_once_a_day_and_the_day_is_saved()
        {
            Start();
            var bank = OpenApp<BankApp>(PhoneMod.Phone);
            // The starting $1,000 is shown with a thousands separator.
            Assert.Contains("$1,000", Screen);
            Pick(bank, "Daily bonus");
            Assert.Equal(1250, Money);
            Assert.Contains("Daily bonus: +$250!", Screen);
            // A second pick on the same day pays nothing, and the row's detail then tells the
            // wait.
            Pick(bank, "Daily bonus");
            Assert.Equal(1250, Money);
            Assert.Contains("You took today's bonus. Come back again in ", Screen);
            Assert.StartsWith("again in ", bank.Rows[0].Detail);
            // The bonus day is saved in the config as the local date, year-month-day.
            Assert.Contains("LastBonusDay = " + DateTime.Now.ToString("yyyy-MM-dd"), File.ReadAllText(ConfigFile));
        }
    }

    public sealed class WeatherTests : GameTest
    {
        [Fact]
        public void Evening_sets_the_clock_and_a_weather_becomes_the_current_one()
        {
            Start();
            var weather = OpenApp<WeatherApp>(PhoneMod.Phone);
            Pick(weather, "Evening");
            Assert.StartsWith("6:00 PM", DayNightCycle.Instance.GetTimeString());
            Assert.Contains("It is 6:00 PM", Screen);
            Pick(weather, "Rainy");
            Assert.Equal("Rainy", WeatherSystem.Instance.GetCurrentWeatherData().data.title);
            // The picked weather's row reads "now".
            Assert.Equal("now", weather.Rows.Find(r => r.Label == "Rainy").Detail);
        }
    }

    public sealed class SelfieTests : GameTest
    {
        /// <summary>
        /// HOME is kept when the test is made and put back after the base Dispose, because the test
        /// points HOME at the game folder so photos land in its Pictures folder.
        /// </summary>
        readonly string home = Environment.GetEnvironmentVariable("HOME");

        [Fact]
        public void A_selfie_is_saved_as_a_png_in_the_photos_folder_once_however_often_it_is_asked()
        {
            Environment.SetEnvironmentVariable("HOME", Folder);
            Start();
            OpenApp<SelfieApp>(PhoneMod.Phone);
            Do("press Return");
            Assert.Equal(3, Mod.SelfieCountdown);
            Assert.Contains("3", Screen);
            Wait(1.5f);
            // The click on the countdown's 2, 1.5 s in, does not start a new countdown: 3.1 s
            // after Return the count is 0, and only one photo is made.
            Click("2");
            Wait(1.6f);
            Assert.Equal(0, Mod.SelfieCountdown);
            Wait(0.5f);
            Assert.StartsWith(Path.Combine(Folder, "Pictures", "Wobbly Life PLUS Photos", "Wobbly_"), Mod.LastPhoto);
            Assert.True(new FileInfo(Mod.LastPhoto).Length > 0);
            Assert.Contains("Saved! Look in Pictures > Wobbly Life PLUS Photos.", Screen);
            Assert.Contains("Saved: " + Path.GetFileName(Mod.LastPhoto), Screen);
        }

        public override void Dispose()
        {
            base.Dispose();
            Environment.SetEnvironmentVariable("HOME", home);
        }
    }

    public sealed class MusicAndSettingsTests : GameTest
    {
        // The newest synth's music source: each load of the plug-in makes its own kept audio object.
        static AudioSource Music => Resources.FindObjectsOfTypeAll<GameObject>().Last(g => g.name == "WobblyPhoneAudio").GetComponents<AudioSource>()[0];

        [Fact]
        public void A_tap_plays_a_looping_tune_a_second_stops_it_and_the_volume_is_saved()
        {
            Start();
            var music = OpenApp<MusicApp>(PhoneMod.Phone);
            Pick(music, "Robot Disco");
            // Robot Disco is row 2, so Playing holds 2; its clip has more than 22050 samples and
            // plays looped at the first volume of 0.6.
            Assert.Equal(2, Mod.Synth.Playing);
            Assert.True(Music.isPlaying && Music.loop && Music.clip.samples > 22050);
            Assert.Equal(0.6f, Music.volume);
            Assert.Equal("playing", music.Rows[2].Detail);
            Pick(music, "Robot Disco");
            // Playing is -1 when no tune plays.
            Assert.Equal(-1, Mod.Synth.Playing);
            Assert.False(Music.isPlaying);
            Pick(music, "Volume");
            // RightArrow on the volume row raises 60% to 80%, which the config saves as 0.8.
            Do("press RightArrow");
            Assert.Equal("80%   < >", music.Rows[4].Detail);
            Assert.Contains("MusicVolume = 0.8", File.ReadAllText(ConfigFile));
        }

        [Fact]
        public void The_wallpaper_cycles_left_to_the_last_and_sounds_off_stops_the_tune_and_the_keys_are_the_settings()
        {
            // The Y from the [Keys] section comes back as the Settings row "Tablet key: Y".
            Start("[Keys]\nTabletKey = Y\n");
            Pick(OpenApp<MusicApp>(PhoneMod.Phone), "Sunny Skip");
            Assert.True(Music.isPlaying);
            Mod.GoBack();
            var settings = OpenApp<SettingsApp>(PhoneMod.Phone);
            Assert.Contains(settings.Rows, r => r.Label == "Tablet key: Y");
            // LeftArrow from the first wallpaper wraps to the last, Lava, saved as Wallpaper = 5,
            // so there are six themes.
            Do("press LeftArrow");
            Assert.Equal(Gfx.Themes.Length - 1, Mod.ThemeIndex);
            Assert.Equal("Lava   < >", settings.Rows[0].Detail);
            Assert.Contains("Wallpaper = 5", File.ReadAllText(ConfigFile));
            // Turning sounds off also stops the playing tune, and a later pick in Music plays
            // nothing and says why.
            Pick(settings, "Sounds");
            Assert.False(Mod.SoundOn);
            Assert.False(Music.isPlaying);
            Mod.GoBack();
            Pick(OpenApp<MusicApp>(PhoneMod.Phone), "Sunny Skip");
            Assert.False(Music.isPlaying);
            Assert.Contains("Sounds are off. Turn them on in Settings!", Screen);
        }
    }
}
