/*
 * Changes an ImageCropView's rotation, zoom and manual offsets in place when crop-screen buttons
 * are pressed, and keeps no state of its own. The two rotate handlers and CropViewReset set
 * Rotation together with its integer copy ImageRotation, and they put zoom back to 1 and both
 * offsets to 0. The four move handlers read Rotation to pick which offset to change and with which
 * sign. The zoom handlers touch only ManualZoom. Each handler starts from the view's current
 * values, so its result depends on what earlier clicks left there.
 */
using System;
using giftcardbal.Control;
using Xamarin.Forms;

namespace giftcardbal.Controller
{
    /// <summary>
    /// Button handlers for the crop view. Moves are in steps of 10, zoom in steps of 0.5, and
    /// offsets are clamped to plus or minus MoveMaxLength.
    /// </summary>
    public static class ImageController
    {
        public static void btnRotateLeft_Clicked(ImageCropView img)
        {
            // Rotation stays within 0 to 270, the quarter turns the move handlers know.
            double r = (img.Rotation + 90) % 360;
            img.Rotation = r;
            // ImageRotation gets the same quarter-turn value as an int, so the two rotation
            // properties stay equal after every rotate.
            img.ImageRotation = (int)r;

            // Rotating resets zoom and offsets, because the old offsets were measured in the
            // previous orientation.
            img.ManualZoom = 1;
            img.ManualOffsetX = 0;
            img.ManualOffsetY = 0;
        }

        public static void btnRotateRight_Clicked(ImageCropView img)
        {
            // Adding 270 is a quarter turn the other way, modulo 360: 0 becomes 270, 90 becomes 0,
            // and 270 becomes 180.
            double r = (img.Rotation + 270) % 360;
            img.Rotation = r;
            img.ImageRotation = (int)r;

            // As in btnRotateLeft_Clicked, the old zoom and offsets are dropped on each turn.
            img.ManualZoom = 1;
            img.ManualOffsetX = 0;
            img.ManualOffsetY = 0;
        }


        public static void btnUp_Clicked(ImageCropView img)
        {
            // This double is compared exactly to choose the branch. A rotation outside the listed
            // quarter turns matches no branch, and the offsets stay as they were. Negative values
            // such as -90 are accepted alongside their positive equivalents.
            var rotation = img.Rotation;

            var ox = img.ManualOffsetX;
            var oy = img.ManualOffsetY;

            // Offsets are in unrotated image coordinates, so each screen direction maps to a
            // different axis and sign for every quarter turn. At 90 degrees, pressing up lowers X
            // by 10.
            if (rotation == 0)
            {
                oy += 10;
                // Clamp example: with MoveMaxLengthY 25 and an offset of 20, one press gives 30,
                // which is cut back to 25, and further presses stay at 25.
                if (oy >= img.MoveMaxLengthY)
                {
                    oy = img.MoveMaxLengthY;
                }
                img.ManualOffsetY = oy;
            }
            else if (rotation == 90 || rotation == -270)
            {
                ox -= 10;
                if (ox <= -img.MoveMaxLengthX)
                {
                    ox = -img.MoveMaxLengthX;
                }
                img.ManualOffsetX = ox;
            }
            else if (rotation == 180 || rotation == -180)
            {
                oy -= 10;
                if (oy <= -img.MoveMaxLengthY)
                {
                    oy = -img.MoveMaxLengthY;
                }
                img.ManualOffsetY = oy;
            }
            else if (rotation == 270 || rotation == -90)
            {
                ox += 10;
                if (ox >= img.MoveMaxLengthX)
                {
                    ox = img.MoveMaxLengthX;
                }
                img.ManualOffsetX = ox;
            }
        }

        public static void btnDown_Clicked(ImageCropView img)
        {
            var rotation = img.Rotation;

            var ox = img.ManualOffsetX;
            var oy = img.ManualOffsetY;

            // Every branch here applies the opposite sign of the matching branch in btnUp_Clicked.
            // One up press followed by one down press returns to the start, unless a clamp cut the
            // first step short.
            if (rotation == 0)
            {
                oy -= 10;
                if (oy <= -img.MoveMaxLengthY)
                {
                    oy = -img.MoveMaxLengthY;
                }
                img.ManualOffsetY = oy;
            }
            else if (rotation == 90 || rotation == -270)
            {
                ox += 10;
                if (ox >= img.MoveMaxLengthX)
                {
                    ox = img.MoveMaxLengthX;
                }
                img.ManualOffsetX = ox;
            }
            else if (rotation == 180 || rotation == -180)
            {
                oy += 10;
                if (oy >= img.MoveMaxLengthY)
                {
                    oy = img.MoveMaxLengthY;
                }
                img.ManualOffsetY = oy;
            }
            else if (rotation == 270 || rotation == -90)
            {
                ox -= 10;
                if (ox <= -img.MoveMaxLengthX)
                {
                    ox = -img.MoveMaxLengthX;
                }
                img.ManualOffsetX = ox;
            }
        }

        public static void btnLeft_Clicked(ImageCropView img)
        {
            var rotation = img.Rotation;

            var ox = img.ManualOffsetX;
            var oy = img.ManualOffsetY;

            // At rotation 0, left raises X. At 90 it raises Y, at 180 it lowers X, and at 270 it
            // lowers Y.
            if (rotation == 0)
            {
                ox += 10;
                if (ox >= img.MoveMaxLengthX)
                {
                    ox = img.MoveMaxLengthX;
                }
                img.ManualOffsetX = ox;
            }
            else if (rotation == 90 || rotation == -270)
            {
                oy += 10;
                if (oy >= img.MoveMaxLengthY)
                {
                    oy = img.MoveMaxLengthY;
                }
                img.ManualOffsetY = oy;
            }
            else if (rotation == 180 || rotation == -180)
            {
                ox -= 10;
                if (ox <= -img.MoveMaxLengthX)
                {
                    ox = -img.MoveMaxLengthX;
                }
                img.ManualOffsetX = ox;
            }
            else if (rotation == 270 || rotation == -90)
            {
                oy -= 10;
                if (oy <= -img.MoveMaxLengthY)
                {
                    oy = -img.MoveMaxLengthY;
                }
                img.ManualOffsetY = oy;
            }
        }

        public static void btnRight_Clicked(ImageCropView img)
        {
            var rotation = img.Rotation;

            var ox = img.ManualOffsetX;
            var oy = img.ManualOffsetY;

            // This mirrors btnLeft_Clicked: each branch moves the same axis as its left
            // counterpart, but by the opposite sign.
            if (rotation == 0)
            {
                ox -= 10;
                if (ox <= -img.MoveMaxLengthX)
                {
                    ox = -img.MoveMaxLengthX;
                }
                img.ManualOffsetX = ox;
            }
            else if (rotation == 90 || rotation == -270)
            {
                oy -= 10;
                if (oy <= -img.MoveMaxLengthY)
                {
                    oy = -img.MoveMaxLengthY;
                }
                img.ManualOffsetY = oy;
            }
            else if (rotation == 180 || rotation == -180)
            {
                ox += 10;
                if (ox >= img.MoveMaxLengthX)
                {
                    ox = img.MoveMaxLengthX;
                }
                img.ManualOffsetX = ox;
            }
            else if (rotation == 270 || rotation == -90)
            {
                oy += 10;
                if (oy >= img.MoveMaxLengthY)
                {
                    oy = img.MoveMaxLengthY;
                }
                img.ManualOffsetY = oy;
            }
        }

        public static void btnZoomIn_Clicked(ImageCropView img)
        {
            var zoom = img.ManualZoom;
            // Adds 0.5 while below MaxZoom, and never passes MaxZoom. For example, with MaxZoom
            // 2.2, a zoom of 2.0 goes to 2.2.
            if (zoom >= img.MaxZoom)
            {
                // A zoom that was set above MaxZoom elsewhere is pulled down to MaxZoom by this
                // press rather than raised.
                zoom = img.MaxZoom;
            }
            else
            {
                zoom = Math.Min(zoom + 0.5, img.MaxZoom);
            }
            img.ManualZoom = zoom;
        }

        public static void btnZoomOut_Clicked(ImageCropView img)
        {
            var zoom = img.ManualZoom;
            // Zoom never drops below 1, so the image is never shown smaller than its fitted size.
            if (zoom <= 1)
            {
                zoom = 1;
            }
            else
            {
                // Each press removes exactly 0.5. For example, 2.0 becomes 1.5 and then 1.0, and
                // after that further presses keep it at 1.
                zoom = zoom - 0.5;
            }
            img.ManualZoom = zoom;
        }

        public static void CropViewReset(ImageCropView img)
        {
            //--------------裁剪技术
            img.Rotation = 0;
            // Rotation 0 puts the move handlers on their first branch, and ImageRotation is zeroed
            // with it so both rotation values agree.
            img.ImageRotation = 0;
            img.ManualZoom = 1;
            img.ManualOffsetX = 0;
            img.ManualOffsetY = 0;
        }
    }
}
