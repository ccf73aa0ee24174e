/*
 * Builds the stock UI animations as preset key lists: scale bounces for selection and deselection,
 * alpha fades, a show-then-fade message and a delayed fade-in. Two helpers append color keys to an
 * animation the caller already has. Each Create method makes a new D2Animation, sets its
 * interpolation type and FirstKeyIsCurrentValue, and then adds D2Key entries of time and target
 * value. Nothing is shared between calls, so every call returns a separate instance.
 */
using Microsoft.Xna.Framework;

namespace IndieEngine.Components.D2
{
    public static class D2AnimationFactory
    {
        public static D2Animation CreateBouncingSelectedAnimation()
        {
            D2Animation d2anim = new D2Animation();
            d2anim.SetInterpolationType(D2Animation.InterpolationType.SinusoidPI);
            d2anim.FirstKeyIsCurrentValue = true;
            // Scale overshoots to 1.35 at 0.1, then swings 1.25, 1.33 and 1.28 with shrinking
            // amplitude, and ends at 1.3 at 0.5.
            d2anim.AddKey(new D2Key(0.0f, 1f, D2Key.KeyType.Scale));
            d2anim.AddKey(new D2Key(0.1f, 1.35f, D2Key.KeyType.Scale));
            d2anim.AddKey(new D2Key(0.2f, 1.25f, D2Key.KeyType.Scale));
            d2anim.AddKey(new D2Key(0.3f, 1.33f, D2Key.KeyType.Scale));
            d2anim.AddKey(new D2Key(0.4f, 1.28f, D2Key.KeyType.Scale));
            d2anim.AddKey(new D2Key(0.5f, 1.3f, D2Key.KeyType.Scale));
            return d2anim;
        }

        public static D2Animation CreateBouncingDeselectedAnimation()
        {
            D2Animation d2anim = new D2Animation();
            d2anim.SetInterpolationType(D2Animation.InterpolationType.SinusoidHalfPI);
            d2anim.FirstKeyIsCurrentValue = true;
            d2anim.AddKey(new D2Key(0.0f, 1f, D2Key.KeyType.Scale));
            d2anim.AddKey(new D2Key(0.2f, 1f, D2Key.KeyType.Scale));
            return d2anim;
        }

        /// <summary>
        /// Appends two color keys to the given animation instead of creating one, so the caller
        /// supplies the interpolation and the keys they go with. A null animation throws
        /// NullReferenceException on the first AddKey. Components use the 0–255 range, not the 0–1
        /// range of Color.ToVector3.
        /// </summary>
        public static void AddColorChangeSelectedAnimation(D2Animation animation)
        {
            animation.AddKey(new D2Key(0.0f, Vector3.Zero));
            animation.AddKey(new D2Key(0.1f, new Vector3(255, 203, 109)));
        }

        public static void AddColorChangeDeselectedAnimation(D2Animation animation)
        {
            animation.AddKey(new D2Key(0.0f, Vector3.Zero));
            // Color.White.ToVector3() is (1, 1, 1), and multiplying by 255 gives (255, 255, 255),
            // which matches the 0–255 scale of the selected color key.
            animation.AddKey(new D2Key(0.2f, Color.White.ToVector3() * 255));
        }

        public static D2Animation CreateFadingMessageAnimation()
        {
            D2Animation d2anim = new D2Animation();
            d2anim.FirstKeyIsCurrentValue = false;
            d2anim.SetInterpolationType(D2Animation.InterpolationType.SinusoidPI);
            // Scale and alpha keys share the times 0, 0.5 and 2. The message grows from 0.5 to 1
            // while alpha goes from 0 to 1, and both then hold until 2.
            d2anim.AddKey(new D2Key(0.0f, 0.5f, D2Key.KeyType.Scale));
            d2anim.AddKey(new D2Key(0.0f, 0, D2Key.KeyType.Alpha));
            d2anim.AddKey(new D2Key(0.5f, 1f, D2Key.KeyType.Scale));
            d2anim.AddKey(new D2Key(0.5f, 1, D2Key.KeyType.Alpha));
            d2anim.AddKey(new D2Key(2f, 1f, D2Key.KeyType.Scale));
            d2anim.AddKey(new D2Key(2f, 1, D2Key.KeyType.Alpha));
            // After 2 the two tracks part: alpha falls back to 0 by time 3, while scale keeps
            // growing to 1.6 until time 4.
            d2anim.AddKey(new D2Key(4f, 1.6f, D2Key.KeyType.Scale));
            d2anim.AddKey(new D2Key(3f, 0, D2Key.KeyType.Alpha));
            return d2anim;
        }

        public static D2Animation CreateShowMessageAnimation()
        {
            D2Animation d2anim = new D2Animation();
            d2anim.FirstKeyIsCurrentValue = false;
            d2anim.SetInterpolationType(D2Animation.InterpolationType.SinusoidPI);
            // Same opening as CreateFadingMessageAnimation, but it ends at 0.5 with scale 1 and
            // alpha 1 and has no fade-out keys.
            d2anim.AddKey(new D2Key(0.0f, 0.5f, D2Key.KeyType.Scale));
            d2anim.AddKey(new D2Key(0.0f, 0, D2Key.KeyType.Alpha));
            d2anim.AddKey(new D2Key(0.5f, 1f, D2Key.KeyType.Scale));
            d2anim.AddKey(new D2Key(0.5f, 1, D2Key.KeyType.Alpha));
            return d2anim;
        }

        public static D2Animation CreateFadeInAnimation()
        {
            D2Animation d2anim = new D2Animation();
            d2anim.FirstKeyIsCurrentValue = true;
            d2anim.SetInterpolationType(D2Animation.InterpolationType.SinusoidPI);
            // Alpha goes from 0 to 1 over 0.3. CreateFadeOutAnimation below mirrors it, from 1 to
            // 0 over the same span.
            d2anim.AddKey(new D2Key(0.0f, 0, D2Key.KeyType.Alpha));
            d2anim.AddKey(new D2Key(0.3f, 1, D2Key.KeyType.Alpha));
            return d2anim;
        }

        public static D2Animation CreateFadeOutAnimation()
        {
            D2Animation d2anim = new D2Animation();
            d2anim.FirstKeyIsCurrentValue = true;
            d2anim.SetInterpolationType(D2Animation.InterpolationType.SinusoidPI);
            d2anim.AddKey(new D2Key(0.0f, 1, D2Key.KeyType.Alpha));
            d2anim.AddKey(new D2Key(0.3f, 0, D2Key.KeyType.Alpha));
            return d2anim;
        }

        public static D2Animation CreateLateFadeInAnimation(float delay)
        {
            D2Animation d2anim = new D2Animation();
            d2anim.SetInterpolationType(D2Animation.InterpolationType.Linear);
            d2anim.FirstKeyIsCurrentValue = false;
            // The first two keys hold alpha at 0 from time 0 until delay, and the ramp to 1 then
            // takes 0.3. Example: a delay of 1.5 keeps alpha at 0 until 1.5 and reaches 1 at 1.8.
            // A delay of 0 puts two keys at time 0.
            d2anim.AddKey(new D2Key(0.0f, 0, D2Key.KeyType.Alpha));
            d2anim.AddKey(new D2Key(delay, 0, D2Key.KeyType.Alpha));
            d2anim.AddKey(new D2Key(delay + 0.3f, 1, D2Key.KeyType.Alpha));
            return d2anim;
        }
    }
}
