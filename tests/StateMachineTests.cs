/*
 * Builds a small state machine whose two states log their enter and leave calls into the machine's
 * list, then drives it with game frames or with direct SynchronousUpdate calls. States are created
 * against the machine, and the first one built becomes current on the first frame. An action asks
 * for a shift that takes effect on the next PreUpdate, not at once.
 */
using System;
using System.Collections.Generic;
using IndieEngine.Components;
using Xunit;

namespace IndieEngine.Tests
{
    /// <summary>
    /// A state machine run by the game's frame.
    /// </summary>
    public class StateMachineTests
    {
        class Machine : StateMachineComponent
        {
            /// <summary>
            /// States write here through MachineAs&lt;Machine&gt;(), so the test can check the
            /// order of transitions.
            /// </summary>
            public List<string> Log = new List<string>();

            public Machine(GameObject owner)
                : base(owner)
            {
            }
        }

        class Idle : StateMachineComponent.State
        {
            public Idle(Machine machine) : base(machine) { }

            public override void OnEnter(StateMachineComponent.State previousState)
            {
                // previousState is null on the first entry, logged as none.
                MachineAs<Machine>().Log.Add("enter idle from " + (previousState == null ? "none" : previousState.GetType().Name));
            }

            public override void OnLeave(StateMachineComponent.State nextState)
            {
                MachineAs<Machine>().Log.Add("leave idle for " + nextState.GetType().Name);
            }

            public override void ProcessAction(string action)
            {
                if (action == "run")
                {
                    // The target is named by type; the machine finds the state of that type built
                    // against it.
                    Shift(typeof(Running));
                }
            }
        }

        class Running : StateMachineComponent.State
        {
            public int Once;
            public bool LongEnough;

            public Running(Machine machine) : base(machine) { }

            public override void OnEnter(StateMachineComponent.State previousState)
            {
                MachineAs<Machine>().Log.Add("enter running from " + previousState.GetType().Name);
            }

            /// <summary>
            /// AfterOnce is true on just one update after the stay passes 0.1 s, while After stays
            /// true on every update past it.
            /// </summary>
            public override void Update(TimeSpan timeSpan)
            {
                if (AfterOnce(0.1f))
                {
                    Once++;
                }

                LongEnough = After(0.1f);
            }
        }

        [Fact]
        public void StatesShiftAtTheNextPreUpdateAndTimeTheirStay()
        {
            TestGame.Reset();
            Machine machine = new Machine(new GameObject());
            new Idle(machine);
            Running running = new Running(machine);
            TestGame.Frames(1);
            Assert.Equal(new[] { "enter idle from none" }, machine.Log);

            // The shift is only requested here; the state stays Idle until the next frame.
            machine.ProcessAction("run");
            Assert.IsType<Idle>(machine.CurrentState);
            TestGame.Frames(1);
            Assert.Same(running, machine.CurrentState);
            Assert.Equal(new[] { "enter idle from none", "leave idle for Running", "enter running from Idle" }, machine.Log);

            // Three frames are not yet long enough and six are; by nine frames AfterOnce has fired
            // exactly once.
            TestGame.Frames(3);
            Assert.False(running.LongEnough);
            Assert.Equal(0, running.Once);
            TestGame.Frames(3);
            Assert.True(running.LongEnough);
            TestGame.Frames(3);
            Assert.Equal(1, running.Once);
            Assert.Same(running, machine.FindStateByType<Running>());
        }

        [Fact]
        public void SynchronousUpdateShiftsAtOnceAndBadMachinesThrow()
        {
            TestGame.Reset();
            Machine machine = new Machine(new GameObject());
            new Idle(machine);
            new Running(machine);
            // SynchronousUpdate with zero time does the frame's work at once, so the shift happens
            // without a game frame.
            machine.SynchronousUpdate(TimeSpan.Zero);
            machine.ProcessAction("run");
            machine.SynchronousUpdate(TimeSpan.Zero);
            Assert.IsType<Running>(machine.CurrentState);

            // Shifting to a type with no state, or updating a machine with no owner, throws a
            // plain Exception.
            Assert.Throws<Exception>(() => machine.Shift(typeof(string)));
            Assert.Throws<Exception>(() => new Machine(null).PreUpdate());
        }
    }
}
