/*
 * Exercises the process-wide Messenger.Default through register, send and unregister calls. It
 * checks delivery by target type and by token, delivery after unregistering, a handler that
 * unregisters another during a send, and a receiver that has been garbage collected. Each test
 * registers instance or static handlers that count their calls, sends NotificationMessage
 * instances, and asserts the counters. Two tests check message types directly: Complete on a
 * two-argument NotificationMessage, and the argument checks of PropertyChangedMessage. The last
 * test checks that sending a message fixes its TargetType.
 */
using System;
using System.Threading;

using Quadalin.Common;
using Xunit;

namespace Quadalin.Tests
{
    /// <summary>
    /// The messenger is shared by the whole process, so each test sends a payload type of its own.
    /// </summary>
    public class MessengerTests
    {
        /// <summary>
        /// One id reused for every message; it is a fresh Guid each run, and no test reads it back.
        /// </summary>
        private static readonly Guid Notification = Guid.NewGuid();

        /// <summary>
        /// Marker types with no members; only the type argument they give NotificationMessage keeps
        /// one test's handlers from seeing another test's sends.
        /// </summary>
        private sealed class TargetedPayload { }
        private sealed class TokenPayload { }
        private sealed class UnregisterPayload { }
        private sealed class CollectedPayload { }
        private sealed class SentPayload { }
        private sealed class ShiftPayload { }
        private sealed class KeepPayload { }

        private sealed class Receiver
        {
            /// <summary>
            /// Each handler bumps its own counter once per delivery, and the asserts read these
            /// counters.
            /// </summary>
            public int Targeted, Tokened, Untokened, Unregistered, Shifted, Kept;
            /// <summary>
            /// When set, OnShifted unregisters this receiver from inside a delivery.
            /// </summary>
            public Receiver Unregisters;

            public void OnTargeted(NotificationMessage<TargetedPayload> message) { Targeted++; }
            public void OnTokened(NotificationMessage<TokenPayload> message) { Tokened++; }
            public void OnUntokened(NotificationMessage<TokenPayload> message) { Untokened++; }
            public void OnUnregistered(NotificationMessage<UnregisterPayload> message) { Unregistered++; }
            public void OnKept(NotificationMessage<KeepPayload> message) { Kept++; }
            public void OnShifted(NotificationMessage<ShiftPayload> message)
            {
                Shifted++;
                if (Unregisters != null)
                    Messenger.Default.Unregister(Unregisters);
            }
        }

        private sealed class OtherReceiver
        {
            public int Targeted;

            public void OnTargeted(NotificationMessage<TargetedPayload> message) { Targeted++; }
            public void OnSent(NotificationMessage<SentPayload> message) { }
        }

        private sealed class CollectedReceiver
        {
            /// <summary>
            /// These counters are static so they can still be read after the instance is collected.
            /// </summary>
            public static int Calls, StaticCalls;

            public void OnCollected(NotificationMessage<CollectedPayload> message) { Calls++; }
            public static void OnStatic(NotificationMessage<CollectedPayload> message) { StaticCalls++; }
        }

        [Fact]
        public void TargetedNotificationReachesOnlyHandlersOfItsTargetType()
        {
            var receiver = new Receiver();
            var other = new OtherReceiver();
            // Both handlers take the same payload type, so only TargetType can tell them apart.
            Messenger.Default.Register<NotificationMessage<TargetedPayload>>(receiver.OnTargeted);
            Messenger.Default.Register<NotificationMessage<TargetedPayload>>(other.OnTargeted);

            // The first send targets Receiver, so only receiver counts it; the second has no
            // target and reaches both, giving 2 and 1.
            Messenger.Default.Send(new NotificationMessage<TargetedPayload>(this, Notification, new TargetedPayload()) { TargetType = typeof(Receiver) });
            Messenger.Default.Send(new NotificationMessage<TargetedPayload>(this, Notification, new TargetedPayload()));

            Assert.Equal(2, receiver.Targeted);
            Assert.Equal(1, other.Targeted);
            // Registering the same bound method a second time is expected to be refused with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Messenger.Default.Register<NotificationMessage<TargetedPayload>>(receiver.OnTargeted));
        }

        [Fact]
        public void TokensKeepChannelsApart()
        {
            var receiver = new Receiver();
            var token = new object();
            // One handler listens on a token channel and the other on the plain channel.
            Messenger.Default.Register<NotificationMessage<TokenPayload>>(token, receiver.OnTokened);
            Messenger.Default.Register<NotificationMessage<TokenPayload>>(receiver.OnUntokened);

            // The matching token reaches OnTokened only, a new object token matches neither
            // handler, and no token reaches OnUntokened only, so each counter ends at 1.
            Messenger.Default.Send(new NotificationMessage<TokenPayload>(this, Notification, null), token);
            Messenger.Default.Send(new NotificationMessage<TokenPayload>(this, Notification, null), new object());
            Messenger.Default.Send(new NotificationMessage<TokenPayload>(this, Notification, null));

            Assert.Equal(1, receiver.Tokened);
            Assert.Equal(1, receiver.Untokened);
        }

        [Fact]
        public void UnregisterStopsDelivery()
        {
            var receiver = new Receiver();
            Messenger.Default.Register<NotificationMessage<UnregisterPayload>>(receiver.OnUnregistered);
            Messenger.Default.Send(new NotificationMessage<UnregisterPayload>(this, Notification, null));

            // Unregistering by receiver removes every handler it owns, so the second send is not
            // counted.
            Messenger.Default.Unregister(receiver);
            Messenger.Default.Send(new NotificationMessage<UnregisterPayload>(this, Notification, null));

            Assert.Equal(1, receiver.Unregistered);
        }

        [Fact]
        public void UnregisteringAHandlerKeepsTheSameMethodOfAnotherReceiver()
        {
            var first = new Receiver();
            var second = new Receiver();
            Messenger.Default.Register<NotificationMessage<KeepPayload>>(first.OnKept);
            Messenger.Default.Register<NotificationMessage<KeepPayload>>(second.OnKept);

            // The test expects removal to match the delegate's target as well as its method;
            // otherwise first would lose its handler too and count 0.
            Messenger.Default.Unregister<NotificationMessage<KeepPayload>>(second.OnKept);
            Messenger.Default.Send(new NotificationMessage<KeepPayload>(this, Notification, null));

            Assert.Equal(1, first.Kept);
            Assert.Equal(0, second.Kept);
        }

        [Fact]
        public void HandlerThatUnregistersAnotherLeavesEachCalledOnce()
        {
            var first = new Receiver();
            var second = new Receiver();
            // last removes first from within its own handler while the send is under way.
            var last = new Receiver { Unregisters = first };
            Messenger.Default.Register<NotificationMessage<ShiftPayload>>(first.OnShifted);
            Messenger.Default.Register<NotificationMessage<ShiftPayload>>(second.OnShifted);
            Messenger.Default.Register<NotificationMessage<ShiftPayload>>(last.OnShifted);

            Messenger.Default.Send(new NotificationMessage<ShiftPayload>(this, Notification, null));

            // Only last and second are checked, because whether first ran depends on whether it
            // was called before last removed it.
            Assert.Equal(1, last.Shifted);
            Assert.Equal(1, second.Shifted);
        }

        [Fact]
        public void SweepDropsCollectedReceiversAndKeepsStaticHandlers()
        {
            // A static handler has no instance that can be collected, so the sweep is expected to
            // keep it.
            Messenger.Default.Register<NotificationMessage<CollectedPayload>>(CollectedReceiver.OnStatic);
            // Registered from a thread that ends, so no stack still holds the receiver.
            WeakReference collected = null;
            var thread = new Thread(() =>
            {
                var receiver = new CollectedReceiver();
                collected = new WeakReference(receiver);
                Messenger.Default.Register<NotificationMessage<CollectedPayload>>(receiver.OnCollected);
            });
            thread.Start();
            thread.Join();
            // Runs up to ten collect-and-finalize rounds until the weak reference shows the
            // receiver gone; the test continues even if it is still alive.
            for (var i = 0; i < 10 && collected.IsAlive; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            // Send skips the dead entry, then sweeps it at once, since this thread has no dispatcher.
            Messenger.Default.Send(new NotificationMessage<CollectedPayload>(this, Notification, null));
            // The second send checks that the sweep removed only the dead entry: the static
            // handler reaches 2 in total and the collected one stays at 0.
            Messenger.Default.Send(new NotificationMessage<CollectedPayload>(this, Notification, null));

            Assert.Equal(0, CollectedReceiver.Calls);
            Assert.Equal(2, CollectedReceiver.StaticCalls);
        }

        [Fact]
        public void CompleteCallsBackOnlyForTheTargetType()
        {
            object answeredBy = null;
            var answer = 0;
            // The callback records who answered and with what value; TargetType limits Complete to
            // a Receiver.
            var message = new NotificationMessage<string, int>(this, Notification, "data", (sender, value) => { answeredBy = sender; answer = value; })
            { TargetType = typeof(Receiver) };
            var receiver = new Receiver();

            // A sender of another type throws before the callback runs, so answeredBy stays null.
            Assert.Throws<InvalidOperationException>(() => message.Complete(new OtherReceiver(), 1));
            Assert.Null(answeredBy);

            // With the right sender type, the sender and 42 pass straight through to the callback.
            message.Complete(receiver, 42);
            Assert.Same(receiver, answeredBy);
            Assert.Equal(42, answer);
        }

        [Fact]
        public void PropertyChangedMessageRefusesBlankNamesAndUnchangedValues()
        {
            // A whitespace-only name is refused with ArgumentNullException, and equal old and new
            // values with ArgumentException.
            Assert.Throws<ArgumentNullException>(() => new PropertyChangedMessage<int>(this, " ", 1, 2));
            Assert.Throws<ArgumentException>(() => new PropertyChangedMessage<string>(this, "Name", "same", "same"));

            // Two null values are accepted, unlike two equal strings.
            var message = new PropertyChangedMessage<string>(this, "Name", null, null);
            Assert.Equal("Name", message.PropertyName);
        }

        [Fact]
        public void SentMessageKeepsItsTargetType()
        {
            var receiver = new OtherReceiver();
            Messenger.Default.Register<NotificationMessage<SentPayload>>(receiver.OnSent);
            var message = new NotificationMessage<SentPayload>(this, Notification, null) { TargetType = typeof(OtherReceiver) };
            Messenger.Default.Send(message);

            // Once the message is sent, setting TargetType throws, and the failed set leaves the
            // earlier value in place.
            Assert.Throws<InvalidOperationException>(() => message.TargetType = typeof(Receiver));
            Assert.Equal(typeof(OtherReceiver), message.TargetType);
        }
    }
}
