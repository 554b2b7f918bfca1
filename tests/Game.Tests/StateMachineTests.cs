/*
 * Drives a HierarchicalStateMachine over three top-level states, one a composite with two
 * children, and checks the exact order of enter and exit calls through one log that every state
 * reaches via the owner. Init registers the states and enters the named start state, and
 * ChangeState switches by name, where "Parent::Child" picks a child of a composite.
 */
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    public class StateMachineTests
    {
        private class Owner
        {
            /// <summary>
            /// Every state of one machine appends here, and the tests compare it whole, so each
            /// enter or exit must add exactly one entry.
            /// </summary>
            public List<string> log = new List<string>();
        }

        private abstract class LoggedState : State<Owner>
        {
            protected LoggedState(Owner owner, HierarchicalStateMachine hsm) : base(owner, hsm) { }
            public override void OnEnter() { owner.log.Add(Name + " enter"); }
            public override void OnExit() { owner.log.Add(Name + " exit"); }
        }

        private class A : LoggedState { public A(Owner owner, HierarchicalStateMachine hsm) : base(owner, hsm) { } }
        private class B : LoggedState { public B(Owner owner, HierarchicalStateMachine hsm) : base(owner, hsm) { } }
        private class C1 : LoggedState { public C1(Owner owner, HierarchicalStateMachine hsm) : base(owner, hsm) { } }
        private class C2 : LoggedState { public C2(Owner owner, HierarchicalStateMachine hsm) : base(owner, hsm) { } }

        private class P : CompositeState<Owner>
        {
            public P(Owner owner, HierarchicalStateMachine hsm) : base(owner, hsm)
            {
                Init(new List<IState> { new C1(owner, hsm), new C2(owner, hsm) }, "C1");
            }

            /// <summary>
            /// Logging before the base call puts the parent's entry ahead of its child's, as in "P
            /// enter", "C2 enter".
            /// </summary>
            public override void OnEnter()
            {
                owner.log.Add("P enter");
                base.OnEnter();
            }

            /// <summary>
            /// Base call first, so the active child exits before "P exit" is logged.
            /// </summary>
            public override void OnExit()
            {
                base.OnExit();
                owner.log.Add("P exit");
            }
        }

        private static HierarchicalStateMachine Start(Owner owner)
        {
            var hsm = new HierarchicalStateMachine(false, null);
            hsm.Init(new List<IState> { new A(owner, hsm), new B(owner, hsm), new P(owner, hsm) }, "A");
            return hsm;
        }

        [Fact]
        public void ChangeStateExitsThenEntersAndReentersTheCurrentState()
        {
            var owner = new Owner();
            var hsm = Start(owner);
            hsm.ChangeState("B");
            hsm.ChangeState("B", true);
            // Even without the flag, changing to the current state exits and re-enters it, adding
            // a third "B exit", "B enter" pair.
            hsm.ChangeState("B");
            Assert.Equal(new[] { "A enter", "A exit", "B enter", "B exit", "B enter", "B exit", "B enter" }, owner.log);
            Assert.True(hsm.In("A", "B"));
            Assert.False(hsm.In("A"));
        }

        [Fact]
        public void ParentChildNamesEnterAndSwitchTheChildrenOfACompositeState()
        {
            var owner = new Owner();
            var hsm = Start(owner);
            hsm.ChangeState("P::C2", true);
            Assert.Equal("P::C2", hsm.CurrentStateName);
            Assert.True(hsm.In("P"));
            // Switching between children of the active composite exits C2 and enters C1 without
            // leaving or re-entering P.
            hsm.ChangeState("P::C1", true);
            hsm.ChangeState("A");
            // Plain "P" enters the default child C1 named in P's Init.
            hsm.ChangeState("P");
            Assert.Equal(new[] { "A enter", "A exit", "P enter", "C2 enter", "C2 exit", "C1 enter",
                "C1 exit", "P exit", "A enter", "A exit", "P enter", "C1 enter" }, owner.log);
        }
    }
}
