/*
 * Draws a texture as a 2D element, either whole with rotation, flip and depth, or cropped to a
 * sub-rectangle given as 0..1 texture fractions. Setting Image resets the crop and sizes the
 * element to the texture's pixels, and SetTextureCoords narrows the crop and resizes to match.
 * PreUpdate copies the current texture into imageDrawValue, and Draw reads that copy with the
 * other draw-time values before handing on to the base Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace IndieEngine.Components.D2
{
    public class D2Image : D2Group
    {

        public Texture2D Image
        {
            get 
            {
                return image;
            }
            set 
            {
                // Assigning a texture drops any earlier crop, so the element shows the whole new
                // image at its native pixel size.
                leftTop = Vector2.Zero;
                rightBottom = Vector2.One;
                image = value;
                if (image == null)
                {
                    throw new Exception("Image can't be null");
                }
                this.Size = new Vector2(image.Width, image.Height);
            }
        }

        public String TexturePath
        {
            get;
            set;
        }

        private Texture2D image;
        private Texture2D imageDrawValue;

        /// <summary>
        /// Crop corners as texture fractions, (0,0) and (1,1) when uncropped; Draw picks its path
        /// by comparing against exactly those two values.
        /// </summary>
        private Vector2 leftTop;
        private Vector2 rightBottom;

        public D2Image(D2Group parent) : base(parent) { }

        public D2Image(D2Group parent, Texture2D image) : base(parent)
        {
            this.Image = image;
        }

        public void SetTextureCoords(Vector2 leftTop, Vector2 rightBottom)
        {
            this.leftTop = leftTop;
            this.rightBottom = rightBottom;
            // The size is the cropped part in pixels: a 256x128 texture with corners (0.25,0) and
            // (0.75,0.5) gives (128,64), and Draw's source rectangle becomes x 64, y 0, width 128,
            // height 64.
            Size = new Vector2(image.Width, image.Height) * (rightBottom-leftTop);
        }

        public override void PreUpdate()
        {
            base.PreUpdate();
            imageDrawValue = image;
        }

        public override void Draw(Vector2 screenOffset)
        {
            if (isHiddenDrawValue || colorDrawValue.A == 0 || scaleDrawValue == 0)
            {
                return;
            }
            if (imageDrawValue == null)
            {
                throw new Exception("imageDrawValue == null");
            }
            Rectangle? textureRect = null;
            // With a null Tag the element wraps its draw in its own Begin and End; with any other
            // Tag it issues the draw without either call.
            if (GraphicsModule.Get.SpriteBatch.Tag == null)
                GraphicsModule.Get.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            if (leftTop != Vector2.Zero || rightBottom != Vector2.One)
            {
                // The cropped path draws into a rectangle at the element's position and passes no
                // rotation, origin, flip or depth.
                Rectangle d = new Rectangle(
                    (int)(positionDrawValue.X - screenOffset.X),
                    (int)(positionDrawValue.Y - screenOffset.Y),
                    (int)(sizeDrawValue.X * scaleDrawValue),
                    (int)(sizeDrawValue.Y * scaleDrawValue));
                // The source rectangle is the cropped part of the texture, whatever the element's
                // size.
                textureRect = new Rectangle((int)(imageDrawValue.Width * leftTop.X), (int)(imageDrawValue.Height * leftTop.Y), (int)(imageDrawValue.Width * (rightBottom.X - leftTop.X)), (int)(imageDrawValue.Height * (rightBottom.Y - leftTop.Y)));
                GraphicsModule.Get.SpriteBatch.Draw(imageDrawValue, d, textureRect, colorDrawValue);
            }
            else
            {
                // The destination is shifted by the scaled pivot because the origin given below is
                // placed at the rectangle's corner, which puts the unrotated image's top-left back
                // at the element's position.
                Rectangle d = new Rectangle(
                    (int)(positionDrawValue.X - screenOffset.X + RotationPivot.X*scaleDrawValue),
                    (int)(positionDrawValue.Y - screenOffset.Y + RotationPivot.Y*scaleDrawValue),
                    (int)(sizeDrawValue.X * scaleDrawValue),
                    (int)(sizeDrawValue.Y * scaleDrawValue));
                 
                // The origin is in texture pixels, so the screen-space pivot is scaled by texture
                // size over destination size: pivot X 10 at scale 0.5 gives 5 screen pixels, and a
                // 64-wide texture drawn 32 wide turns that into origin X 10.
                GraphicsModule.Get.SpriteBatch.Draw(imageDrawValue, d, textureRect, colorDrawValue, rotationDrawValue, RotationPivot*scaleDrawValue*new Vector2(imageDrawValue.Width/(float)d.Width, imageDrawValue.Height / (float)d.Height), isFlippedDrawValue ? SpriteEffects.FlipHorizontally : SpriteEffects.None, depthDrawValue);
            }
            if (GraphicsModule.Get.SpriteBatch.Tag == null)
                GraphicsModule.Get.SpriteBatch.End();

            base.Draw(screenOffset);
        }
    }
}
