/*
 * Checks D2Animation key-frame playback: interpolation between keys, looping, starting from
 * current values, per-channel target overrides, key editing, playing and stopping through a
 * D2Component, and the D2AnimationFactory presets. The tests that play through a scene reset
 * TestGame and then step whole frames. The others drive an animation directly through Play, which
 * restarts it and advances it by one time step, so each check there starts from time zero.
 */
using System;
using Microsoft.Xna.Framework;
using IndieEngine.Components;
using IndieEngine.Components.D2;
using Xunit;

namespace IndieEngine.Tests
{
    /// <summary>
    /// Key-frame animations of D2 elements, played by their D2Component in the frame.
    /// </summary>
    public class D2AnimationTests
    {
        /// <summary>
        /// Restarting first makes the given seconds count from the start every time, instead of
        /// adding to where an earlier call left off.
        /// </summary>
        static void Play(D2Animation animation, float seconds)
        {
            animation.Restart();
            animation.Update(TimeSpan.FromSeconds(seconds));
        }

        [Fact]
        public void APlayedSetMovesItsTargetsThroughTheirKeysAndEnds()
        {
            TestGame.Reset();
            D2Component scene = new D2Component(new GameObject(), false);
            D2Group moved = new D2Group(scene.Root);
            D2Group faded = new D2Group(scene.Root);
            // The animation is named intro and tied to scene, so PlayAnimationSet("intro") below
            // starts it; moved is its main target.
            D2Animation animation = new D2Animation(scene, "intro", moved);
            animation.AddKey(new D2Key(0, Vector2.Zero));
            animation.AddKey(new D2Key(1, new Vector2(120, 60)));
            // Alpha keys run from 1 at time 0 to 0 at time 1, which the assertions read back on
            // the 0 to 255 AlphaModifier.
            animation.AddKey(new D2Key(0, 1, D2Key.KeyType.Alpha));
            animation.AddKey(new D2Key(1, 0, D2Key.KeyType.Alpha));
            // The override is indexed by the key type cast to int. Alpha keys now drive faded,
            // while the position keys still drive moved, whose alpha therefore stays at 255.
            animation.TargetOverrides[(int)D2Key.KeyType.Alpha] = faded;

            scene.PlayAnimationSet("intro");
            Assert.True(scene.IsPlayingAnimation);
            // Thirty frames are expected to land halfway between the keys. Position (60, 30) is
            // half of (120, 60), and faded's alpha should be near half of 255, with a range left
            // for rounding.
            TestGame.Frames(30);
            Assert.Equal(60, moved.PositionModifier.X, 0);
            Assert.Equal(30, moved.PositionModifier.Y, 0);
            Assert.InRange(faded.AlphaModifier, 124, 131);
            Assert.Equal(255, moved.AlphaModifier);

            // Seventy frames in all pass the last key, so the animation is finished and the scene
            // has nothing left to play. The target holds the last key's position.
            TestGame.Frames(40);
            Assert.True(animation.IsFinished);
            Assert.False(scene.IsPlayingAnimation);
            Assert.Equal(new Vector2(120, 60), moved.PositionModifier);
        }

        [Fact]
        public void InterpolationTypesShapeTheWayBetweenKeys()
        {
            TestGame.Reset();
            D2Animation animation = new D2Animation();
            animation.Target = new D2Group(null);
            animation.AddKey(new D2Key(0, 0, D2Key.KeyType.Scale));
            animation.AddKey(new D2Key(1, 1, D2Key.KeyType.Scale));

            // With the default interpolation, half the time gives half the way: 0.5.
            Play(animation, 0.5f);
            Assert.Equal(0.5f, animation.Target.ScaleModifier, 4);
            // sin(0.5 × π/2) = sin(π/4) ≈ 0.7071; the call without a channel still reaches the
            // Scale keys.
            animation.SetInterpolationType(D2Animation.InterpolationType.SinusoidHalfPI);
            Play(animation, 0.5f);
            Assert.Equal(0.7071f, animation.Target.ScaleModifier, 3);
            // (1 − cos(0.25 × π)) / 2 ≈ (1 − 0.7071) / 2 ≈ 0.1464, set on the Scale channel by
            // name.
            animation.SetInterpolationType(D2Animation.InterpolationType.SinusoidPI, D2Key.KeyType.Scale);
            Play(animation, 0.25f);
            Assert.Equal(0.1464f, animation.Target.ScaleModifier, 3);
        }

        [Fact]
        public void ALoopWrapsAndFirstKeyIsCurrentValueStartsFromTheTarget()
        {
            TestGame.Reset();
            D2Animation animation = new D2Animation();
            animation.Target = new D2Group(null);
            animation.AddKey(new D2Key(0, 0, D2Key.KeyType.Rotation));
            animation.AddKey(new D2Key(1, 1, D2Key.KeyType.Rotation));
            animation.IsLooped = true;
            // Playing 1.25 s on a 1 s loop wraps to 0.25 s, so rotation is 0.25 and the animation
            // is not finished.
            Play(animation, 1.25f);
            Assert.Equal(0.25f, animation.Target.RotationModifier, 3);
            Assert.False(animation.IsFinished);

            animation.IsLooped = false;
            // The first key's 0 is replaced by the target's current 3, so halfway towards 1 gives
            // 2.
            animation.FirstKeyIsCurrentValue = true;
            animation.Target.RotationModifier = 3;
            Play(animation, 0.5f);
            Assert.Equal(2f, animation.Target.RotationModifier, 3);
            // A channel with a target override starts from the override's value.
            D2Group other = new D2Group(null);
            other.RotationModifier = 5;
            animation.TargetOverrides[(int)D2Key.KeyType.Rotation] = other;
            // Halfway from other's 5 towards 1 is 3, and the result is written to other.
            Play(animation, 0.5f);
            Assert.Equal(3f, other.RotationModifier, 3);
        }

        [Fact]
        public void KeysAreFoundReplacedAndDeleted()
        {
            D2Animation animation = new D2Animation();
            animation.Target = new D2Group(null);
            animation.AddKey(new D2Key(0, 0, D2Key.KeyType.Scale));
            animation.AddKey(new D2Key(2, 4, D2Key.KeyType.Scale));
            bool found;

            // This replaces the Scale key at time 2, turning its value 4 into 8; a one-number key
            // keeps its value in data.X.
            animation.ReplaceKey(new D2Key(2, 8, D2Key.KeyType.Scale));
            Assert.Equal(8, animation.FindKey(D2Key.KeyType.Scale, 2, out found).data.X);
            Assert.True(found);
            // Only Scale keys exist, so the Alpha channel at time 2 is not found.
            animation.FindKey(D2Key.KeyType.Alpha, 2, out found);
            Assert.False(found);

            // Once the key at time 2 is gone, only the key at 0 is left, so playing for no time
            // already finishes.
            animation.DeleteKeys(2);
            animation.FindKey(D2Key.KeyType.Scale, 2, out found);
            Assert.False(found);
            Play(animation, 0);
            Assert.True(animation.IsFinished);
        }

        [Fact]
        public void StopAllAnimationsEndsTheRunningOnes()
        {
            TestGame.Reset();
            D2Component scene = new D2Component(new GameObject(), false);
            D2Animation animation = D2AnimationFactory.CreateShowMessageAnimation();
            animation.Target = new D2Group(scene.Root);
            scene.PlayAnimation(animation);
            // After two frames the show-message preset is still running.
            TestGame.Frames(2);
            Assert.True(scene.IsPlayingAnimation);

            // This ends the running animations at once, with no frame stepped.
            scene.StopAllAnimations();
            Assert.False(scene.IsPlayingAnimation);
        }

        [Fact]
        public void FactoryPresetsKeyTheirChannels()
        {
            D2Group target = new D2Group(null);
            D2Animation show = D2AnimationFactory.CreateShowMessageAnimation();
            show.Target = target;
            // At time zero the preset is at half scale and fully transparent; by 0.5 s it reaches
            // scale 1 and full alpha.
            Play(show, 0);
            Assert.Equal(0.5f, target.ScaleModifier);
            Assert.Equal(0, target.AlphaModifier);
            Play(show, 0.5f);
            Assert.Equal(1f, target.ScaleModifier);
            Assert.Equal(255, target.AlphaModifier);

            D2Animation late = D2AnimationFactory.CreateLateFadeInAnimation(1);
            late.Target = target;
            // With 1 passed in, alpha is still 0 at 0.9 s.
            Play(late, 0.9f);
            Assert.Equal(0, target.AlphaModifier);

            D2Animation bounce = D2AnimationFactory.CreateBouncingSelectedAnimation();
            bounce.Target = target;
            // This adds colour keys to the bounce animation, so one play drives both scale and
            // colour.
            D2AnimationFactory.AddColorChangeSelectedAnimation(bounce);
            Play(bounce, 1);
            Assert.Equal(1.3f, target.ScaleModifier, 4);
            // ToVector3 gives channels from 0 to 1; multiplying by 255 compares them as byte
            // values.
            Assert.Equal(new Vector3(255, 203, 109), target.ColorModifier.ToVector3() * 255);
        }
    }
}
