// The six games and their pay (issue: the six games play and pay). Where a game deals at random,
// the test sets the next coin, gate, colour, car or Wobbly in its state and lets it play.
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace WobblyLifePlus.Tests
{
    public sealed class GamesTests : GameTest
    {
        /// <summary>
        /// Set and Score reach private fields of the running game through Harmony's Traverse, so a
        /// test can place the next coin, gate or score directly instead of waiting on chance.
        /// </summary>
        static void Set(GamesApp g, string field, object value) { Traverse.Create(g).Field(field).SetValue(value); }
        static int Score(GamesApp g) => Traverse.Create(g).Field("score").GetValue<int>();

        /// <summary>
        /// Game numbers count from the top of the Games list: Play(4) presses DownArrow four times,
        /// with a short wait after each press, and then Enter starts that game.
        /// </summary>
        GamesApp Play(int game)
        {
            var games = OpenApp<GamesApp>(PhoneMod.Phone);
            for (int i = 0; i < game; i++) Do("press DownArrow", "wait 0.05");
            Do("press Return");
            return games;
        }

        [Fact]
        public void A_run_pays_score_times_rate_at_most_250_and_only_once_however_it_ends()
        {
            Start();
            GamesApp g = Play(1);
            // Wobble Hop, game 1, pays 5 per point: 60 points would make 300, but the pay stops at
            // 250, so 1000 becomes 1250.
            Set(g, "score", 60);
            Do("press Backspace");
            Assert.Equal(1250, Money);
            Assert.Contains("Wobble Hop: 60 points = +$250!", Screen);

            g = Play(0);
            Set(g, "score", 7);
            // With the next spawn 100 s away nothing new comes, and an end time of now lets the
            // run end on its own in the next frames: 7 points at 3 each pay 21, and the Backspace
            // after it adds nothing.
            Set(g, "spawnAt", Time.unscaledTime + 100f);
            Set(g, "endAt", Time.unscaledTime);
            Do("wait 0.1");
            Assert.Equal(1250 + 21, Money);
            Do("press Backspace");
            Assert.Equal(1250 + 21, Money);

            g = Play(4);
            Set(g, "score", 5);
            Set(g, "spawnAt", Time.unscaledTime + 100f);
            // A thing set by hand decides this run; its 5 points at 3 each pay 15 once, and the
            // Return after it starts a fresh run whose score is back at 0.
            Set(g, "things", new List<Vector3> { new Vector3(1, 0.8f, 0) });
            Do("wait 0.1", "press Backspace");
            Assert.Equal(1271 + 15, Money);
            Do("press Return");
            Assert.Equal(0, Score(g));
        }

        [Fact]
        public void Each_game_scores_by_its_own_rule_and_pays_its_rate()
        {
            Start();
            var setups = new Action<GamesApp>[]
            {
                g => Set(g, "things", new List<Vector3> { new Vector3(2, 0.85f, 0) }),      // a coin falls into the catcher
                g => Set(g, "things", new List<Vector3> { new Vector3(0.21f, 0.5f, 0) }),   // a gate reaches the bird
                g => { Set(g, "target", 2); Set(g, "shown", 2); Set(g, "switchAt", Time.unscaledTime + 100f); Do("press Return"); },
                g => { },                                                                   // the snake heads for the apple
                g => Set(g, "things", new List<Vector3> { new Vector3(0, 0.95f, 0) }),      // a car leaves the road
                g => { Set(g, "pop", 4); Set(g, "popAt", Time.unscaledTime + 100f); Do("press Return"); },
            };
            // Each setup gives exactly one point, so the pay is that game's rate, taken by game
            // index; the snake, with no setup, needs the longer 0.6 s wait to reach its apple.
            int[] rates = { 3, 5, 4, 4, 3, 4 };
            for (int game = 0; game < 6; game++)
            {
                GamesApp g = Play(game);
                Set(g, "spawnAt", Time.unscaledTime + 100f);
                setups[game](g);
                Do(game == 3 ? "wait 0.6" : "wait 0.3");
                Assert.Equal(1, Score(g));
                int before = Money;
                Do("press Backspace", "press Backspace");
                Assert.Equal(before + rates[game], Money);
            }
        }

        [Fact]
        public void A_click_on_a_game_starts_it_and_two_snake_turns_between_steps_never_reverse_it()
        {
            Start();
            GamesApp g = OpenApp<GamesApp>(PhoneMod.Phone);
            Click("Snake");
            Do("wait 0.1");
            Assert.Contains("Snake   score 0", Screen);
            Vector2 head = Traverse.Create(g).Field("snake").GetValue<List<Vector2>>()[0];
            // Pushing the next step 100 s away lets both turns land before one step; setting it to
            // 0 then forces that step, and the head moves by (0, -1) for Up, not by the later
            // Left, while the run goes on.
            Set(g, "stepAt", Time.unscaledTime + 100f);
            Do("press UpArrow", "press LeftArrow");
            Set(g, "stepAt", 0f);
            Do("wait 0.05");
            Assert.Equal(head + new Vector2(0, -1), Traverse.Create(g).Field("snake").GetValue<List<Vector2>>()[0]);
            Assert.DoesNotContain("Score 0!", Screen);
        }
    }
}
