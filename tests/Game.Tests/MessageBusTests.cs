using System;
using System.Collections.Generic;
using _Rainier.Scripts.MessageBus;
using Xunit;

namespace Game.Tests
{
    public class MessageBusTests
    {
        [Fact]
        public void CallReachesSubscribersOfTheKeyUntilTheyUnsubscribe()
        {
            var bus = new PubSubMessageBus<string, int>();
            var got = new List<string>();
            // Subscribe returns the id that Unsubscribe needs.
            int a = bus.Subscribe("message/restartMessage", x => got.Add("a" + x));
            bus.Subscribe("message/restartMessage", x => got.Add("b" + x));
            bus.Subscribe("other", x => got.Add("other" + x));

            bus.Call("message/restartMessage", 1);
            bus.Unsubscribe("message/restartMessage", a);
            bus.Call("message/restartMessage", 2);

            // Subscribers run in subscription order, and only those of the called key.
            Assert.Equal(new[] { "a1", "b1", "b2" }, got);
        }

        [Fact]
        public void CallOnAKeyNobodySubscribedDeliversToNobody()
        {
            var bus = new PubSubMessageBus<string, int>();
            var got = new List<int>();
            bus.Subscribe("other", got.Add);
            // A key with no subscribers delivers nothing and does not throw.
            bus.Call("nobody", 0);
            Assert.Empty(got);
        }
    }
}
