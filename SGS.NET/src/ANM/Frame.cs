using System;
using System.Drawing;

namespace Norvelio.SGS.ANM
{
    /// <summary>
    /// Represents a frame of an SGS animation: a palette-indexed bitmap and its position.
    /// </summary>
    public sealed class Frame
    {
        #region Fields

        /// <summary>
        /// Guards reads of _bitmap. Because the field is internal, other code in the assembly can
        /// take the same lock. Left and Top read _position without it.
        /// </summary>
        internal Object _lockingObject = new Object();
        internal Bitmap _bitmap;
        internal Point _position;
        internal Animation _animation;

        #endregion

        #region Constructor

        /// <summary>
        /// Frames are created only inside the assembly, and each one is tied to the animation
        /// passed in.
        /// </summary>
        internal Frame(Animation animation, Bitmap bitmap, Point position)
        {
            _animation = animation;
            _bitmap = bitmap;
            _position = position;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the bitmap of the frame.
        /// </summary>
        public Bitmap Bitmap
        {
            get
            {
                // The lock orders this read against other holders of _lockingObject. The caller
                // receives the shared Bitmap instance, not a copy.
                lock (_lockingObject)
                {
                    return _bitmap;
                }
            }
        }

        /// <summary>
        /// Gets the horizontal position of the frame within the animation.
        /// </summary>
        public Int32 Left
        {
            get
            {
                return _position.X;
            }
        }

        /// <summary>
        /// Gets the vertical position of the frame within the animation.
        /// </summary>
        public Int32 Top
        {
            get
            {
                return _position.Y;
            }
        }

        #endregion
    }
}
