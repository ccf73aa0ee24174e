/*
 * Runs a finite state machine as a component. Each State registers itself with its machine when
 * constructed, and the machine forwards PreUpdate, Update and PostUpdate to the active state.
 * Shift only records a target. The switch, with its OnLeave and OnEnter calls, happens at the
 * start of the next PreUpdate, so a state never changes partway through a frame's updates. The
 * machine counts seconds spent in the active state for After and AfterOnce.
 */
using System;
using System.Collections.Generic;

namespace IndieEngine.Components
{
    public class StateMachineComponent : GameObjectComponent
    {
        public class State
        {
            protected StateMachineComponent machine;

            protected T MachineAs<T>() where T : StateMachineComponent
            {
                return machine as T;
            }

            public State(StateMachineComponent machine)
            {
                this.machine = machine;
                // Registering here makes construction order the state order, so the first State
                // built for a machine is the one entered when no shift was requested.
                machine.AddState(this);
            }
            public virtual void OnEnter(State previousState) { }
            public virtual void OnLeave(State nextState) { }
            public virtual void PreUpdate() { }
            public virtual void Update(TimeSpan timeSpan) { }
            public virtual void PostUpdate() { }

            protected void Shift(Type targetStateType)
            {
                machine.Shift(targetStateType);
            }

            public virtual void ProcessAction(string action) { }

            /// <summary>
            /// Fires once per threshold per stay in a state, because the threshold is stored as a
            /// key and the keys are cleared on every transition. For example AfterOnce(2) returns
            /// false at 1.9 seconds and true at 2.05. It then returns false on every later frame
            /// until the state is left and entered again.
            /// </summary>
            protected bool AfterOnce(float time)
            {
                if (machine.TimeInActiveState >= time && machine.WasAfterTriggered.ContainsKey(time) == false)
                {
                    machine.WasAfterTriggered[time] = true;
                    return true;
                }

                return false;
            }


            public bool After(float time)
            {
                return machine.TimeInActiveState >= time;
            }
        }

        float timeInActiveState;
        public float TimeInActiveState
        {
            get { return timeInActiveState; }
        }

        int activeStateIndex = -1;
        int targetStateIndex = -1;
        List<State> states = new List<State>();
        Dictionary<float, bool> WasAfterTriggered = new Dictionary<float, bool>(10);

        public StateMachineComponent(GameObject owner)
            : base(owner)
        {
            // Priority components get each update phase before the owner's other components, so
            // the active state runs first in every phase.
            hasPriority = true;
        }


        public StateMachineComponent()
        {
            hasPriority = true;
        }


        public override void PreUpdate()
        {
            if (states.Count == 0)
                throw new Exception("State machine has no states");

            if (targetStateIndex != -1)
            {
                if (activeStateIndex != -1)
                    states[activeStateIndex].OnLeave(states[targetStateIndex]);

                int tempPreviousStateIndex = activeStateIndex;
                activeStateIndex = targetStateIndex;
                int tempTargetStateIndex = targetStateIndex;
                // The target is cleared before OnEnter runs, so a Shift called inside OnEnter
                // queues a further transition for the next PreUpdate instead of being overwritten.
                targetStateIndex = -1;

                if(tempPreviousStateIndex != -1)
                    states[tempTargetStateIndex].OnEnter(states[tempPreviousStateIndex]);
                else
                    states[tempTargetStateIndex].OnEnter(null);

                timeInActiveState = 0;
                WasAfterTriggered.Clear();
            }

            // Reached only when no state has been entered yet and no shift was requested; the
            // first registered state is then entered with no previous state.
            if (activeStateIndex == -1)
            {
                activeStateIndex = 0;
                states[activeStateIndex].OnEnter(null);
                timeInActiveState = 0;
            }

            states[activeStateIndex].PreUpdate();
        }


        public override void Update(TimeSpan timeSpan)
        {
            if (activeStateIndex == -1)
                return;

            timeInActiveState += timeSpan.TotalSecondsF();

            states[activeStateIndex].Update(timeSpan);
        }


        public override void PostUpdate()
        {
            if (activeStateIndex == -1)
                return;

            states[activeStateIndex].PostUpdate();
        }


        public void AddState(State state)
        {
            states.Add(state);
        }


        /// <summary>
        /// Matches the exact runtime type only, not subclasses as FindStateByType does, and picks
        /// the first registered state of that type; an unknown type throws.
        /// </summary>
        public void Shift(Type targetStateType)
        {
            for (int i = 0; i < states.Count; i++)
            {
                if (states[i].GetType() == targetStateType)
                {
                    targetStateIndex = i;
                    return;
                }
            }

            throw new Exception("Target state " + targetStateType.Name + " not found in machine " + this.GetType().Name);
        }


        /// <summary>
        /// Indexes with activeStateIndex directly, so it must not be called before the first
        /// PreUpdate has entered a state.
        /// </summary>
        public void ProcessAction(string action)
        {
            states[activeStateIndex].ProcessAction(action);
        }


        public T FindStateByType<T>() where T : State
        {
            Type type = typeof(T);

            for (int i = 0; i < states.Count; i++)
            {
                if (states[i].GetType() == type || states[i].GetType().IsSubclassOf(type))
                    return (T)states[i];
            }

            return null;
        }


        public State CurrentState
        {
            get
            {
                if (activeStateIndex != -1)
                    return states[activeStateIndex];
                else
                    return null;
            }
        }


        // Useful in cases where you want to immediately update an object's state without waiting.
        // Usually don't use this as it's doing a lot of extra work.
        public void SynchronousUpdate(TimeSpan timeSpan)
        {
            // Any pending Shift is applied at once here, and the state timer advances by timeSpan
            // just as in a normal frame.
            PreUpdate();
            Update(timeSpan);
            PostUpdate();
        }
    }
}
