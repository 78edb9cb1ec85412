// Messages, Chat and the Ollama stand-in (issue: Messages app, Chat, stand-in for Ollama).
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Host;
using UnityEngine;
using Xunit;

namespace WobblyLifePlus.Tests
{
    public sealed class FriendHelloTests : GameTest
    {
        [Fact]
        public void The_hello_arrives_once_after_40_s_with_a_badge()
        {
            Start();
            App messages = Mod.DevApps[PhoneMod.Phone].Find(a => a is MessagesApp);
            // The unscaled clock already holds the time spent so far, so this wait brings it to 39
            // s, one second short of the hello; 1.5 s more brings it to 40.5 s and the badge to 1.
            Wait(39f - Time.unscaledTime);
            Assert.Equal(0, messages.Badge);
            Wait(1.5f);
            Assert.Equal(1, messages.Badge);
            Assert.Contains("Hi! It's Forge. Open Messages to chat with me!", Screen);
            // Five more seconds leave the badge at 1, so the hello comes only once; opening
            // Messages clears it.
            Wait(5f);
            Assert.Equal(1, messages.Badge);
            OpenApp<MessagesApp>(PhoneMod.Phone);
            Assert.Equal(0, messages.Badge);
        }
    }

    public sealed class MessagesTests : GameTest
    {
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static bool WaitFor(string text)
        {
            var clock = Stopwatch.StartNew();
            // Frames are run and real time is slept in turns, for at most 10 s of real time, so a
            // reply that arrives outside the frames can reach the screen.
            while (!Screen.Contains(text) && clock.ElapsedMilliseconds < 10000) { Wait(0.05f); Thread.Sleep(10); }
            return Screen.Contains(text);
        }

        [Fact]
        public void A_sent_message_gets_the_stand_ins_reply()
        {
            int port = FreePort();
            HttpListener ollama = OllamaStandIn.Server.Start(port);
            try
            {
                Start("[Messages]\nOllamaUrl = http://127.0.0.1:" + port + "\nFriendName = Robo\n");
                var app = OpenApp<MessagesApp>(PhoneMod.Phone);
                Do("press Return");
                Assert.True(app.Typing);
                Do("type hello \"there\"x", "press Backspace", "press Return");
                Assert.Contains("hello \"there\"", Screen);
                Assert.Contains("Robo is typing...", Screen);
                Assert.True(WaitFor("This is forge-gemma. You said \"hello \"there\"\" (2 words). Tell me more!"), Screen);
                // Escape leaves the text box but keeps the phone open.
                Do("press Escape");
                Assert.False(app.Typing);
                Assert.True(Mod.IsOpen);
            }
            finally { ollama.Stop(); }
        }

        [Fact]
        public void With_no_server_the_friend_cannot_think_and_a_warning_is_logged()
        {
            // Nothing listens on the freshly freed port, so the request fails, the friend answers
            // that it cannot think and the plug-in logs a warning.
            Start("[Messages]\nOllamaUrl = http://127.0.0.1:" + FreePort() + "\n");
            OpenApp<MessagesApp>(PhoneMod.Phone);
            Do("press Return", "type hi", "press Return");
            Assert.True(WaitFor("I can't think right now"), Screen);
            Assert.Contains("[Warning:Wobbly Life PLUS] Ollama at http://127.0.0.1:", Log);
        }

        [Fact]
        public void Back_leaves_the_text_box_before_it_leaves_the_app()
        {
            Start();
            var app = OpenApp<MessagesApp>(PhoneMod.Phone);
            Do("press Return", "type p");
            Assert.True(Mod.IsOpen);
            // A right click acts as back: the first one only leaves the text box, and Messages
            // stays the current app.
            Do("click 5 5 right");
            Assert.False(app.Typing);
            Assert.Same(app, Mod.Current);
        }
    }
}
