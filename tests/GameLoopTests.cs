using System;
using System.Collections.Generic;
using Xunit;

namespace IndieEngine.Tests
{
    public class GameLoopTests
    {
        [Fact]
        public void AnAddedObjectIsUpdatedFromTheNextFrame()
        {
            IndieGame game = TestGame.Reset();
            int updates = 0;
            GameObject gameObject = new Counting(() => updates++);
            Assert.Equal(0, updates);
            TestGame.Frames(2);
            Assert.Equal(2, updates);
        }

        class Counting : GameObject
        {
            private Action onUpdate;

            public Counting(Action onUpdate)
            {
                this.onUpdate = onUpdate;
            }

            public override void Update(TimeSpan timeSpan)
            {
                onUpdate();
            }
        }
    }
}
