/*
 * Tests the dialog framework built on the CCR port library. Dialogs declare handlers for message
 * types in Define, exchange replies through a DialogHost, and report what their handlers throw to
 * the exception port of the causality the message was posted under. Server and Client play a ball
 * exchange, TimedServer waits for answers with a timeout, and ContextDialog and Lamp check that a
 * handler can run in the synchronization context the dialog was created in, with Lamp adding
 * states and conditions. The tests poll shared queues and flags because handlers run on dispatcher
 * threads.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Management.Instrumentation;
using System.Threading;
using DalviNor.Dialogs;
using Microsoft.Ccr.Core;
using Xunit;

namespace Tests.Dialogs
{
    public class Ping { }
    public class Ball { public int Hits; }
    public class Probe { }

    /// <summary>
    /// Answers a Ping with a Ball of 1 hit, and each Ball with one more hit.
    /// </summary>
    public class Server : Dialog
    {
        protected override void Define()
        {
            Handler<Ping>(p => Reply(new Ball { Hits = 1 }));
            Handler<Ball>(b => Reply(new Ball { Hits = b.Hits + 1 }));
        }
    }

    /// <summary>
    /// Received is filled from dispatcher threads, hence a concurrent queue. The client stops
    /// answering once the hits reach 5; against Server it records start, 1, 3, 5, because Server
    /// makes the even counts.
    /// </summary>
    public class Client : Dialog
    {
        public readonly ConcurrentQueue<object> Received = new ConcurrentQueue<object>();

        protected override void Define()
        {
            Handler<Ping>(p => Received.Enqueue("start"));
            Handler<Ball>(b =>
            {
                Received.Enqueue(b.Hits);
                if (b.Hits < 5)
                    Reply(new Ball { Hits = b.Hits + 1 });
            });
        }
    }

    /// <summary>
    /// Handles both message types and replies to neither, so a peer waiting for an answer never
    /// gets one.
    /// </summary>
    public class SilentClient : Dialog
    {
        protected override void Define()
        {
            Handler<Ping>(p => { });
            Handler<Ball>(b => { });
        }
    }

    public class TimedServer : Dialog
    {
        public int Timeouts;
        public volatile bool Answered;

        protected override void Define()
        {
            // Replies with a timeout whose callback counts how often it ran, using Interlocked
            // because the callback runs on another thread. A Ball coming back marks the reply as
            // answered.
            Handler<Ping>(p => Reply(new Ball { Hits = 1 }, 300, t => Interlocked.Increment(ref Timeouts)));
            Handler<Ball>(b => Answered = true);
        }
    }

    public class ContextDialog : Dialog
    {
        public readonly ConcurrentQueue<SynchronizationContext> Contexts = new ConcurrentQueue<SynchronizationContext>();

        protected override void Define()
        {
            // The true argument asks for this handler to run in the dialog's synchronization
            // context; the Ball handler runs without it.
            Handler<Ping>(p => Contexts.Enqueue(SynchronizationContext.Current), true);
            Handler<Ball>(b => Contexts.Enqueue(SynchronizationContext.Current));
        }
    }

    public enum Light { Off, On }

    public class Lamp : StatemachineDialog<Light>
    {
        public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();

        protected override void Define()
        {
            // Ping is handled only in state Off. Ball moves Off to On only when it has hits, and
            // that transition runs in the sync context. From On, the transition back to Off
            // throws, and Probe is handled in any state.
            Transition<Ping>(Light.Off, p => Log.Enqueue("ping while off"));
            Transition<Ball>().FromState(Light.Off).ToState(Light.On).When(b => b.Hits > 0).InSyncContext()
                .By(b => Log.Enqueue("switched on in " + SynchronizationContext.Current.GetType().Name));
            Transition<Ball>().FromState(Light.On).ToState(Light.Off).By(b => { throw new InvalidOperationException("stuck"); });
            Handler<Probe>(p => Log.Enqueue("probe"));
        }
    }

    /// <summary>
    /// Runs what is sent to it on the calling thread, with itself as the current context.
    /// </summary>
    public class RecordingContext : SynchronizationContext
    {
        /// <summary>
        /// Makes itself Current for the call and restores the previous context even if the call
        /// throws, so a handler can tell which context ran it.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                d(state);
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }
    }

    public class DialogTests
    {
        /// <summary>
        /// Handlers finish on other threads, so the tests poll for up to 10 seconds instead of
        /// asserting at once.
        /// </summary>
        private static void Wait(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10)), "timed out");
        }

        /// <summary>
        /// Sets the context only while the dialog is constructed, so the dialog captures it but the
        /// test thread goes on with none.
        /// </summary>
        private static T MadeIn<T>(SynchronizationContext context) where T : new()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                return new T();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(null);
            }
        }

        /// <summary>
        /// Posts the payloads as start messages within a causality whose exception port collects
        /// what the dialog's handlers throw.
        /// </summary>
        private static ConcurrentQueue<Exception> PostObserved(Dialog dialog, params object[] payloads)
        {
            // The persistent receiver keeps adding every exception posted to the port, not just
            // the first.
            var errors = new ConcurrentQueue<Exception>();
            var exceptionPort = new Port<Exception>();
            Arbiter.Activate(new DispatcherQueue(), Arbiter.Receive(true, exceptionPort, errors.Enqueue));
            var causality = new Causality("test", exceptionPort, null);
            // Posts made while the causality is added carry it. Removing it afterwards keeps later
            // posts from this thread out of the queue.
            Dispatcher.AddCausality(causality);
            foreach (var payload in payloads)
                dialog.Post(new DialogMessage(payload, null));
            Dispatcher.RemoveCausality(causality);
            return errors;
        }

        [Fact]
        public void Dialogs_started_in_every_form_converse_with_the_remote_hosts_dialog()
        {
            var remote = new DialogHost();
            remote.Register<Ping, Server>();
            var local = new DialogHost();
            local.Register<Ping>(t => new Client());

            // Starts the same dialog four ways: by generic type, by Type, by an instance, and by
            // the local registration for Ping, whose factory makes a Client. Each way returns a
            // Client.
            var dialogs = new[]
            {
                local.StartDialog<Client>(new Ping(), remote),
                local.StartDialog(new Ping(), typeof(Client), remote),
                local.StartDialog(new Ping(), new Client(), remote),
                local.StartDialog(new Ping(), remote),
            };

            foreach (Client client in dialogs)
            {
                Wait(() => client.Received.Count == 4);
                Assert.Equal(new object[] { "start", 1, 3, 5 }, client.Received);
            }
            // A second registration for the same start message type is refused.
            Assert.Throws<ArgumentException>(() => remote.Register<Ping, Server>());
        }

        [Fact]
        public void A_message_no_handler_matches_throws_inside_the_dialog_which_goes_on_receiving()
        {
            var client = new Client();
            client.Start();

            // Probe has no Client handler; the Ping after it shows that the dialog keeps receiving
            // after that failure.
            var errors = PostObserved(client, new Probe(), new Ping());

            Wait(() => errors.Count == 1 && client.Received.Count == 1);
            Assert.IsType<InstanceNotFoundException>(errors.Single());
            Assert.Equal("start", client.Received.Single());
        }

        [Fact]
        public void A_reply_timeout_runs_once_without_an_answer_and_not_at_all_with_one()
        {
            var unanswered = new TimedServer();
            var silentHost = new DialogHost();
            silentHost.Register<Ping>(t => unanswered);
            new DialogHost().StartDialog(new Ping(), new SilentClient(), silentHost);

            var answered = new TimedServer();
            var answeringHost = new DialogHost();
            answeringHost.Register<Ping>(t => answered);
            new DialogHost().StartDialog(new Ping(), new Client(), answeringHost);

            Wait(() => unanswered.Timeouts == 1 && answered.Answered);
            // 900 is three times the 300 passed to Reply, long enough for a repeated or late
            // timeout to show in the counts.
            Thread.Sleep(900);
            Assert.Equal(1, unanswered.Timeouts);
            Assert.Equal(0, answered.Timeouts);
        }

        [Fact]
        public void A_handler_can_run_in_the_context_the_dialog_was_made_in()
        {
            var context = new RecordingContext();
            var dialog = MadeIn<ContextDialog>(context);
            dialog.Start();

            PostObserved(dialog, new Ping(), new Ball());

            Wait(() => dialog.Contexts.Count == 2);
            // Ping ran through the context the dialog was made in, and Ball ran with no context.
            Assert.Equal(new SynchronizationContext[] { context, null }, dialog.Contexts);
        }

        [Fact]
        public void A_statemachine_handles_by_state_and_condition_and_keeps_its_state_when_a_handler_throws()
        {
            var lamp = MadeIn<Lamp>(new RecordingContext());
            lamp.Start();

            var errors = PostObserved(lamp,
                new Ping(),             // handled in Off
                new Ball { Hits = 0 },  // the condition does not hold: no handler
                new Ball { Hits = 1 },  // Off -> On, in the sync context
                new Ping(),             // not handled in On
                new Ball { Hits = 1 },  // On -> Off throws: stays On
                new Probe());

            // Three handlers run: the first Ping, the switch to On, and Probe. Three messages
            // fail: the Ball with no hits and the Ping in On find no handler, and the On-to-Off
            // transition throws.
            Wait(() => lamp.Log.Count == 3 && errors.Count == 3);
            Assert.Equal(new[] { "ping while off", "switched on in RecordingContext", "probe" }, lamp.Log);
            // The throwing transition leaves the state at On.
            Assert.Equal(Light.On, lamp.State);
            Assert.Equal(2, errors.OfType<InstanceNotFoundException>().Count());
            Assert.Equal("stuck", errors.OfType<InvalidOperationException>().Single().Message);

            // int is refused as a state type while the closed generic type initializes, so the
            // ArgumentException arrives wrapped in a TypeInitializationException.
            var refused = Assert.Throws<TypeInitializationException>(() => new StatemachineDialog<int>());
            Assert.IsType<ArgumentException>(refused.InnerException);
        }
    }
}
