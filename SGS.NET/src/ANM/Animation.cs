#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Norvelio.SGS.ANM
{
    /// <summary>
    /// Represents an SGS animation that can be loaded or saved from/to an .ANM file.
    /// </summary>
    public sealed class Animation
    {
        #region Fields

        /// <summary>
        /// Single-entry cache for GetClosestMatchingPaletteIndex: the last RGB looked up and the
        /// index it resolved to. It is valid only while _hasLastResolvedColor is true and _palette
        /// is unchanged.
        /// </summary>
        private bool _hasLastResolvedColor;
        private int _lastResolvedColorValue;
        private byte _lastResolvedColorPaletteIndex;

        private List<Frame> _frames = new List<Frame>();
        private Size _size = new Size(0, 0);
        /// <summary>
        /// Always 256 entries; the file stores exactly 256.
        /// </summary>
        private ColorPalette _palette = CreateDefaultPalette();
        /// <summary>
        /// Palette entries with this RGB are transparent (alpha 0), and pixels with alpha 0 are
        /// mapped to it.
        /// </summary>
        private Color _transparentColor = Color.Blue;
        private bool _isTransparent = true;
        /// <summary>
        /// Number of leading palette slots kept for fixed colors.
        /// </summary>
        private int _reservedColors = 12;
        private bool _rle = true;
        private Object _lockingObject = new Object();

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Animation"/> class from the specified file.
        /// </summary>
        /// <param name="path">The path or name of the file to load.</param>
        public Animation(String path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            if (!File.Exists(path))
            {
                throw new ArgumentException("File not found.", "path");
            }

            DecodeAnimationData(File.ReadAllBytes(path));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Animation"/> class from the specified bytes.
        /// </summary>
        /// <param name="bytes">An array of bytes that represents an ANM file.</param>
        [SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters")]
        public Animation(Byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            DecodeAnimationData(bytes);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Animation"/> class from the specified stream.
        /// </summary>
        /// <param name="stream">A stream that provides the source bytes.</param>
        /// <param name="byteCount">The number of bytes to read from the stream.</param>
        [SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters")]
        public Animation(Stream stream, Int32 byteCount)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (!stream.CanRead)
            {
                throw new ArgumentException("Can not read from stream.", "stream");
            }
            if (byteCount <= 0)
            {
                throw new ArgumentOutOfRangeException("byteCount", "byteCount must be greater than zero.");
            }

            // Stream.Read may return fewer bytes than asked, so keep reading until byteCount bytes
            // arrive or the stream ends. A short stream leaves the rest of the buffer zero, and
            // decoding works on that.
            Byte[] bytes = new Byte[byteCount];
            Int32 offset = 0, count;
            while (offset < byteCount && (count = stream.Read(bytes, offset, byteCount - offset)) > 0)
                offset += count;
            DecodeAnimationData(bytes);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Animation"/> class from the specified animation.
        /// </summary>
        /// <param name="animation">The source animation.</param>
        public Animation(Animation animation)
        {
            if (animation == null)
            {
                throw new ArgumentNullException("animation");
            }

            // The palette and settings are copied before any frame is imported, so the frames are
            // matched against the source's own palette. Frame positions are kept, and each frame
            // gets its own bitmap.
            lock (animation._lockingObject)
            {
                _rle = animation._rle;

                CopyPaletteFromAnimation(animation);

                for (Int32 i = 0; i < animation._frames.Count; i++)
                {
                    lock (animation._frames[i]._lockingObject)
                    {
                        InsertFramesInternal(i, animation._frames[i]._bitmap, animation._frames[i]._position, PaletteApplicationMethod.ClosestMatch);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Animation"/> class from the specified animation frame.
        /// </summary>
        /// <param name="frame">The source animation frame.</param>
        public Animation(Frame frame)
        {
            if (frame == null)
            {
                throw new ArgumentNullException("frame");
            }

            lock (frame._lockingObject)
            {
                // A frame still attached to an animation takes that animation's palette. A
                // detached frame gets a palette built from its own pixels.
                if (frame._animation == null)
                {
                    CreatePaletteFromImage(frame._bitmap);
                }
                else
                {
                    lock (frame._animation._lockingObject)
                    {
                        CopyPaletteFromAnimation(frame._animation);
                    }
                }

                // The frame's position is not kept; it is placed at the origin.
                InsertFramesInternal(0, frame._bitmap, new Point(0, 0), PaletteApplicationMethod.ClosestMatch);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Animation"/> class from the specified image.
        /// </summary>
        /// <param name="image"><see cref="T:System.Drawing.Image"/> from which to initialize.</param>
        public Animation(Image image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            // The palette is built first, so ClosestMatch maps the pixels onto colors drawn from
            // this same image.
            CreatePaletteFromImage(image);
            InsertFramesInternal(0, image, new Point(0, 0), PaletteApplicationMethod.ClosestMatch);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the individual frames of the animation.
        /// </summary>
        public ReadOnlyCollection<Frame> Frames
        {
            get
            {
                lock (_lockingObject)
                {
                    // AsReadOnly wraps the live list rather than copying it. Later inserts, moves
                    // and removals show through it, and the lock covers only creating the wrapper.
                    return _frames.AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Gets the height of the animation's bounding frame.
        /// </summary>
        public Int32 Height
        {
            get
            {
                return _size.Height;
            }
        }

        /// <summary>
        /// Gets the color palette of the animation.
        /// </summary>
        public ColorPalette Palette
        {
            get
            {
                lock (_lockingObject)
                {
                    // Return a copy so callers cannot change _palette except through ApplyPalette.
                    ColorPalette result = CreateDefaultPalette();
                    for (Int32 i = 0; i < _palette.Entries.Length; i++)
                    {
                        result.Entries[i] = _palette.Entries[i];
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether run-length encoding (RLE) is used on the frames of the animation.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly")]
        public Boolean RLE
        {
            get
            {
                return _rle;
            }
            // This only affects how GetBytes encodes frames. The decoded bitmaps are the same
            // either way.
            set
            {
                lock (_lockingObject)
                {
                    _rle = value;
                }
            }
        }

        /// <summary>
        /// Gets the dimensions of the animation's bounding frame.
        /// </summary>
        public Size Size
        {
            // The bounding box only grows as frames are added. Removing or moving frames leaves it
            // unchanged.
            get
            {
                return _size;
            }
        }

        /// <summary>
        /// Gets the width of the animation's bounding frame.
        /// </summary>
        public Int32 Width
        {
            get
            {
                return _size.Width;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds frames of the specified animation to the end of the caller instance.
        /// </summary>
        /// <param name="animation">The source animation of the new frames.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the first of the new frames.</returns>
        public Frame AddFrames(Animation animation)
        {
            if (animation == null)
            {
                throw new ArgumentNullException("animation");
            }

            Frame result = null;

            lock (_lockingObject)
            {
                // Captured before the loop, so self-add copies only the original frames and
                // appends them after them.
                Int32 count = _frames.Count;

                // Self-add needs its own loop. In the other branch the bound
                // animation._frames.Count would grow with every append and never be reached.
                if (Object.ReferenceEquals(this, animation))
                {
                    for (Int32 i = 0; i < count; i++)
                    {
                        lock (_frames[i]._lockingObject)
                        {
                            var frame = InsertFramesInternal(count + i, _frames[i]._bitmap, _frames[i]._position, PaletteApplicationMethod.ClosestMatch);
                            if (result == null)
                            {
                                result = frame;
                            }
                        }
                    }
                }
                else
                {
                    lock (animation._lockingObject)
                    {
                        for (Int32 i = 0; i < animation._frames.Count; i++)
                        {
                            lock (animation._frames[i]._lockingObject)
                            {
                                var frame = InsertFramesInternal(count + i, animation._frames[i]._bitmap, animation._frames[i]._position, PaletteApplicationMethod.ClosestMatch);
                                if (result == null)
                                {
                                    result = frame;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds frames of the specified animation to the end of the caller instance and applies the specified palette application method.
        /// </summary>
        /// <param name="animation">The source animation of the new frames.</param>
        /// <param name="method">The method that is used when applying the new frames to the palette of the caller.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the first of the new frames.</returns>
        public Frame AddFrames(Animation animation, PaletteApplicationMethod method)
        {
            if (animation == null)
            {
                throw new ArgumentNullException("animation");
            }

            Frame result = null;

            lock (_lockingObject)
            {
                Int32 count = _frames.Count;

                if (Object.ReferenceEquals(this, animation))
                {
                    for (Int32 i = 0; i < count; i++)
                    {
                        lock (_frames[i]._lockingObject)
                        {
                            var frame = InsertFramesInternal(count + i, _frames[i]._bitmap, _frames[i]._position, method);
                            if (result == null)
                            {
                                result = frame;
                            }
                        }
                    }
                }
                else
                {
                    lock (animation._lockingObject)
                    {
                        for (Int32 i = 0; i < animation._frames.Count; i++)
                        {
                            lock (animation._frames[i]._lockingObject)
                            {
                                var frame = InsertFramesInternal(count + i, animation._frames[i]._bitmap, animation._frames[i]._position, method);
                                if (result == null)
                                {
                                    result = frame;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds a new animation frame to the end of the caller instance.
        /// </summary>
        /// <param name="frame">A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the animation frame to add.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the new frame.</returns>
        public Frame AddFrames(Frame frame)
        {
            if (frame == null)
            {
                throw new ArgumentNullException("frame");
            }

            lock (_lockingObject)
            {
                lock (frame._lockingObject)
                {
                    return InsertFramesInternal(_frames.Count, frame._bitmap, frame._position, PaletteApplicationMethod.ClosestMatch);
                }
            }
        }

        /// <summary>
        /// Adds a new animation frame to the end of the caller instance and applies the specified palette application method.
        /// </summary>
        /// <param name="frame">A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the animation frame to add.</param>
        /// <param name="method">The method that is used when applying the new frame to the palette of the caller.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the new frame.</returns>
        public Frame AddFrames(Frame frame, PaletteApplicationMethod method)
        {
            if (frame == null)
            {
                throw new ArgumentNullException("frame");
            }

            lock (_lockingObject)
            {
                lock (frame._lockingObject)
                {
                    return InsertFramesInternal(_frames.Count, frame._bitmap, frame._position, method);
                }
            }
        }

        /// <summary>
        /// Adds a new animation frame to the end of the caller instance.
        /// </summary>
        /// <param name="image">The <see cref="T:System.Drawing.Image"/> that represents the animation frame to add.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the new frame.</returns>
        public Frame AddFrames(Image image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            lock (_lockingObject)
            {
                return InsertFramesInternal(_frames.Count, image, new Point(0, 0), PaletteApplicationMethod.ClosestMatch);
            }
        }

        /// <summary>
        /// Adds a new animation frame to the end of the caller instance and applies the specified palette application method.
        /// </summary>
        /// <param name="image">The <see cref="T:System.Drawing.Image"/> that represents the animation frame to add.</param>
        /// <param name="method">The method that is used when applying the new frame to the palette of the caller.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the new frame.</returns>
        public Frame AddFrames(Image image, PaletteApplicationMethod method)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            lock (_lockingObject)
            {
                return InsertFramesInternal(_frames.Count, image, new Point(0, 0), method);
            }
        }

        /// <summary>
        /// Adds a new animation frame to the end of the caller instance.
        /// </summary>
        /// <param name="image">The <see cref="T:System.Drawing.Image"/> that represents the animation frame to add.</param>
        /// <param name="left">The X-coordinate of the new animation frame (0&ndash;65,535).</param>
        /// <param name="top">The Y-coordinate of the new animation frame (0&ndash;65,535).</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the new frame.</returns>
        public Frame AddFrames(Image image, Int32 left, Int32 top)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            // Positions are stored as 16-bit values in the file.
            if (left < 0 || left > 65535)
            {
                throw new ArgumentOutOfRangeException("left", "Invalid position.");
            }
            if (top < 0 || top > 65535)
            {
                throw new ArgumentOutOfRangeException("top", "Invalid position.");
            }

            lock (_lockingObject)
            {
                return InsertFramesInternal(_frames.Count, image, new Point(left, top), PaletteApplicationMethod.ClosestMatch);
            }
        }

        /// <summary>
        /// Adds a new animation frame to the end of the caller instance and applies the specified palette application method.
        /// </summary>
        /// <param name="image">The <see cref="T:System.Drawing.Image"/> that represents the animation frame to add.</param>
        /// <param name="left">The X-coordinate of the new animation frame (0&ndash;65,535).</param>
        /// <param name="top">The Y-coordinate of the new animation frame (0&ndash;65,535).</param>
        /// <param name="method">The method that is used when applying the new frame to the palette of the caller.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the new frame.</returns>
        public Frame AddFrames(Image image, Int32 left, Int32 top, PaletteApplicationMethod method)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            if (left < 0 || left > 65535)
            {
                throw new ArgumentOutOfRangeException("left", "Invalid position.");
            }
            if (top < 0 || top > 65535)
            {
                throw new ArgumentOutOfRangeException("top", "Invalid position.");
            }

            lock (_lockingObject)
            {
                return InsertFramesInternal(_frames.Count, image, new Point(left, top), method);
            }
        }

        /// <summary>
        /// Adds a new animation frame to the end of the caller instance.
        /// </summary>
        /// <param name="image">The <see cref="T:System.Drawing.Image"/> that represents the animation frame to add.</param>
        /// <param name="position">The position of the new animation frame.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the new frame.</returns>
        public Frame AddFrames(Image image, Point position)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            if (position.X < 0 || position.X > 65535 || position.Y < 0 || position.Y > 65535)
            {
                throw new ArgumentException("Invalid position.", "position");
            }

            lock (_lockingObject)
            {
                return InsertFramesInternal(_frames.Count, image, position, PaletteApplicationMethod.ClosestMatch);
            }
        }

        /// <summary>
        /// Adds a new animation frame to the end of the caller instance and applies the specified palette application method.
        /// </summary>
        /// <param name="image">The <see cref="T:System.Drawing.Image"/> that represents the animation frame to add.</param>
        /// <param name="position">The position of the new animation frame.</param>
        /// <param name="method">The method that is used when applying the new frame to the palette of the caller.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the new frame.</returns>
        public Frame AddFrames(Image image, Point position, PaletteApplicationMethod method)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            if (position.X < 0 || position.X > 65535 || position.Y < 0 || position.Y > 65535)
            {
                throw new ArgumentException("Invalid position.", "position");
            }

            lock (_lockingObject)
            {
                return InsertFramesInternal(_frames.Count, image, position, method);
            }
        }

        /// <summary>
        /// Applies the specified palette to the caller instance.
        /// </summary>
        /// <param name="palette">The <see cref="T:System.Drawing.Imaging.ColorPalette"/> to apply to the caller instance.</param>
        public void ApplyPalette(ColorPalette palette)
        {
            if (palette == null)
            {
                throw new ArgumentNullException("palette");
            }

            lock (_lockingObject)
            {
                ApplyPaletteInternal(palette, PaletteApplicationMethod.ClosestMatch);
            }
        }

        /// <summary>
        /// Applies the specified palette to the caller instance.
        /// </summary>
        /// <param name="palette">The <see cref="T:System.Drawing.Imaging.ColorPalette"/> to apply to the caller instance.</param>
        /// <param name="method">The <see cref="T:Norvelio.SGS.ANM.PaletteApplicationMethod"/> that is used when applying the new palette to the caller instance.</param>
        public void ApplyPalette(ColorPalette palette, PaletteApplicationMethod method)
        {
            if (palette == null)
            {
                throw new ArgumentNullException("palette");
            }

            lock (_lockingObject)
            {
                ApplyPaletteInternal(palette, method);
            }
        }

        /// <summary>
        /// Returns the serialized bytes for the caller instance.
        /// </summary>
        /// <returns>An array of <see cref="T:System.Byte"/> that representations the serialized caller instance.</returns>
        public Byte[] GetBytes()
        {
            lock (_lockingObject)
            {
                return EncodeAnimationData();
            }
        }

        /// <summary>
        /// Inserts frames of the specified animation into the caller instance at the specified index.
        /// </summary>
        /// <param name="before">The index at which to insert the new frames.</param>
        /// <param name="animation">The source animation containing the new frames to insert.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the first of the new frames.</returns>
        public Frame InsertFrames(Int32 before, Animation animation)
        {
            if (animation == null)
            {
                throw new ArgumentNullException("animation");
            }

            Frame result = null;

            lock (_lockingObject)
            {
                // A before equal to Count appends.
                if (before < 0 || before > _frames.Count)
                {
                    throw new ArgumentOutOfRangeException("before", "Invalid insertion index.");
                }

                if (Object.ReferenceEquals(this, animation))
                {
                    // Take a snapshot first. Each insertion shifts later frames, so reading
                    // _frames[i] live would copy frames that were just inserted. Example: [A, B]
                    // inserted before 1 gives [A, A, B, B].
                    Frame[] frames = _frames.ToArray();
                    for (Int32 i = 0; i < frames.Length; i++)
                    {
                        lock (frames[i]._lockingObject)
                        {
                            var frame = InsertFramesInternal(before + i, frames[i]._bitmap, frames[i]._position, PaletteApplicationMethod.ClosestMatch);
                            if (result == null)
                            {
                                result = frame;
                            }
                        }
                    }
                }
                else
                {
                    lock (animation._lockingObject)
                    {
                        for (Int32 i = 0; i < animation._frames.Count; i++)
                        {
                            lock (animation._frames[i]._lockingObject)
                            {
                                var frame = InsertFramesInternal(before + i, animation._frames[i]._bitmap, animation._frames[i]._position, PaletteApplicationMethod.ClosestMatch);
                                if (result == null)
                                {
                                    result = frame;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts frames of the specified animation into the caller instance at the specified index and applies the palette application method.
        /// </summary>
        /// <param name="before">The index at which to insert the new frames.</param>
        /// <param name="animation">The source animation containing the new frames to insert.</param>
        /// <param name="method">The method that is used when applying the new frame to the palette of the caller.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the first of the new frames.</returns>
        public Frame InsertFrames(Int32 before, Animation animation, PaletteApplicationMethod method)
        {
            if (animation == null)
            {
                throw new ArgumentNullException("animation");
            }

            Frame result = null;

            lock (_lockingObject)
            {
                if (before < 0 || before > _frames.Count)
                {
                    throw new ArgumentOutOfRangeException("before", "Invalid insertion index.");
                }

                if (Object.ReferenceEquals(this, animation))
                {
                    Frame[] frames = _frames.ToArray();
                    for (Int32 i = 0; i < frames.Length; i++)
                    {
                        lock (frames[i]._lockingObject)
                        {
                            var frame = InsertFramesInternal(before + i, frames[i]._bitmap, frames[i]._position, method);
                            if (result == null)
                            {
                                result = frame;
                            }
                        }
                    }
                }
                else
                {
                    lock (animation._lockingObject)
                    {
                        for (Int32 i = 0; i < animation._frames.Count; i++)
                        {
                            lock (animation._frames[i]._lockingObject)
                            {
                                var frame = InsertFramesInternal(before + i, animation._frames[i]._bitmap, animation._frames[i]._position, method);
                                if (result == null)
                                {
                                    result = frame;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts a new animation frame into the caller instance at the specified index.
        /// </summary>
        /// <param name="before">The index at which to insert the new animation frame.</param>
        /// <param name="frame">A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the animation frame to insert.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the new frame.</returns>
        public Frame InsertFrames(Int32 before, Frame frame)
        {
            if (frame == null)
            {
                throw new ArgumentNullException("frame");
            }

            lock (_lockingObject)
            {
                if (before < 0 || before > _frames.Count)
                {
                    throw new ArgumentOutOfRangeException("before", "Invalid insertion index.");
                }

                lock (frame._lockingObject)
                {
                    return InsertFramesInternal(before, frame._bitmap, frame._position, PaletteApplicationMethod.ClosestMatch);
                }
            }
        }

        /// <summary>
        /// Inserts a new animation frame into the caller instance at the specified index and applies the specified palette application method.
        /// </summary>
        /// <param name="before">The index at which to insert the new animation frame.</param>
        /// <param name="frame">A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the animation frame to insert.</param>
        /// <param name="method">The method that is used when applying the new frame to the palette of the caller.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the new frame.</returns>
        public Frame InsertFrames(Int32 before, Frame frame, PaletteApplicationMethod method)
        {
            if (frame == null)
            {
                throw new ArgumentNullException("frame");
            }

            lock (_lockingObject)
            {
                if (before < 0 || before > _frames.Count)
                {
                    throw new ArgumentOutOfRangeException("before", "Invalid insertion index.");
                }

                lock (frame._lockingObject)
                {
                    return InsertFramesInternal(before, frame._bitmap, frame._position, method);
                }
            }
        }

        /// <summary>
        /// Inserts a new animation frame into the caller instance at the specified index.
        /// </summary>
        /// <param name="before">The index at which to insert the new animation frame.</param>
        /// <param name="image">The <see cref="T:System.Drawing.Image"/> that represents the animation frame to insert.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the new frame.</returns>
        public Frame InsertFrames(Int32 before, Image image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            lock (_lockingObject)
            {
                if (before < 0 || before > _frames.Count)
                {
                    throw new ArgumentOutOfRangeException("before", "Invalid insertion index.");
                }

                return InsertFramesInternal(before, image, new Point(0, 0), PaletteApplicationMethod.ClosestMatch);
            }
        }

        /// <summary>
        /// Inserts a new animation frame into the caller instance at the specified index and applies the specified palette application method.
        /// </summary>
        /// <param name="before">The index at which to insert the new animation frame.</param>
        /// <param name="image">The <see cref="T:System.Drawing.Image"/> that represents the animation frame to insert.</param>
        /// <param name="method">The method that is used when applying the new frame to the palette of the caller.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the new frame.</returns>
        public Frame InsertFrames(Int32 before, Image image, PaletteApplicationMethod method)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            lock (_lockingObject)
            {
                if (before < 0 || before > _frames.Count)
                {
                    throw new ArgumentOutOfRangeException("before", "Invalid insertion index.");
                }

                return InsertFramesInternal(before, image, new Point(0, 0), method);
            }
        }

        /// <summary>
        /// Inserts a new animation frame into the caller instance at the specified index.
        /// </summary>
        /// <param name="before">The index at which to insert the new animation frame.</param>
        /// <param name="image">The <see cref="T:System.Drawing.Image"/> that represents the animation frame to insert.</param>
        /// <param name="left">The X-coordinate of the new animation frame (0&ndash;65,535).</param>
        /// <param name="top">The Y-coordinate of the new animation frame (0&ndash;65,535).</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the new frame.</returns>
        public Frame InsertFrames(Int32 before, Image image, Int32 left, Int32 top)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            if (left < 0 || left > 65535)
            {
                throw new ArgumentOutOfRangeException("left", "Invalid position.");
            }
            if (top < 0 || top > 65535)
            {
                throw new ArgumentOutOfRangeException("top", "Invalid position.");
            }

            lock (_lockingObject)
            {
                if (before < 0 || before > _frames.Count)
                {
                    throw new ArgumentOutOfRangeException("before", "Invalid insertion index.");
                }

                return InsertFramesInternal(before, image, new Point(left, top), PaletteApplicationMethod.ClosestMatch);
            }
        }

        /// <summary>
        /// Inserts a new animation frame into the caller instance at the specified index and applies the specified palette application method.
        /// </summary>
        /// <param name="before">The index at which to insert the new animation frame.</param>
        /// <param name="image">The <see cref="T:System.Drawing.Image"/> that represents the animation frame to insert.</param>
        /// <param name="left">The X-coordinate of the new animation frame (0&ndash;65,535).</param>
        /// <param name="top">The Y-coordinate of the new animation frame (0&ndash;65,535).</param>
        /// <param name="method">The method that is used when applying the new frame to the palette of the caller.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the new frame.</returns>
        public Frame InsertFrames(Int32 before, Image image, Int32 left, Int32 top, PaletteApplicationMethod method)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            if (left < 0 || left > 65535)
            {
                throw new ArgumentOutOfRangeException("left", "Invalid position.");
            }
            if (top < 0 || top > 65535)
            {
                throw new ArgumentOutOfRangeException("top", "Invalid position.");
            }

            lock (_lockingObject)
            {
                if (before < 0 || before > _frames.Count)
                {
                    throw new ArgumentOutOfRangeException("before", "Invalid insertion index.");
                }

                return InsertFramesInternal(before, image, new Point(left, top), method);
            }
        }

        /// <summary>
        /// Inserts a new animation frame into the caller instance at the specified index.
        /// </summary>
        /// <param name="before">The index at which to insert the new animation frame.</param>
        /// <param name="image">The <see cref="T:System.Drawing.Image"/> that represents the animation frame to insert.</param>
        /// <param name="position">The position of the new animation frame.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the new frame.</returns>
        public Frame InsertFrames(Int32 before, Image image, Point position)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            if (position.X < 0 || position.X > 65535 || position.Y < 0 || position.Y > 65535)
            {
                throw new ArgumentException("Invalid position.", "position");
            }

            lock (_lockingObject)
            {
                if (before < 0 || before > _frames.Count)
                {
                    throw new ArgumentOutOfRangeException("before", "Invalid insertion index.");
                }

                return InsertFramesInternal(before, image, position, PaletteApplicationMethod.ClosestMatch);
            }
        }

        /// <summary>
        /// Inserts a new animation frame into the caller instance at the specified index and applies the specified palette application method.
        /// </summary>
        /// <param name="before">The index at which to insert the new animation frame.</param>
        /// <param name="image">The <see cref="T:System.Drawing.Image"/> that represents the animation frame to insert.</param>
        /// <param name="position">The position of the new animation frame.</param>
        /// <param name="method">The method that is used when applying the new frame to the palette of the caller.</param>
        /// <returns>A <see cref="T:Norvelio.SGS.ANM.Frame"/> instance that represents the new frame.</returns>
        public Frame InsertFrames(Int32 before, Image image, Point position, PaletteApplicationMethod method)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            if (position.X < 0 || position.X > 65535 || position.Y < 0 || position.Y > 65535)
            {
                throw new ArgumentException("Invalid position.", "position");
            }

            lock (_lockingObject)
            {
                if (before < 0 || before > _frames.Count)
                {
                    throw new ArgumentOutOfRangeException("before", "Invalid insertion index.");
                }

                return InsertFramesInternal(before, image, position, method);
            }
        }

        /// <summary>
        /// Moves the specified animation frame to the specified index.
        /// </summary>
        /// <param name="index">The index of the animation frame to move.</param>
        /// <param name="before">The index to which to move the animation frame.</param>
        public void MoveFrame(Int32 index, Int32 before)
        {
            Frame frame;

            lock (_lockingObject)
            {
                if (index < 0 || index >= _frames.Count)
                {
                    throw new ArgumentOutOfRangeException("index", "Invalid frame index.");
                }
                if (before < 0 || before > _frames.Count)
                {
                    throw new ArgumentOutOfRangeException("before", "Invalid insertion index.");
                }
                // before counts positions as they were before removal, and taking the frame out
                // shifts every later position down by one. Example: index 1 with before 4 inserts
                // at 3, still ahead of the frame that was at 4. Index 1 with before 1 or 2 changes
                // nothing.
                if (before > index)
                {
                    before--;
                }
                if (before != index)
                {
                    frame = _frames[index];

                    // Lock the frame so that the caller has no chance to add it to another animation after this method has detached the frame from its current animation.
                    lock (frame._lockingObject)
                    {
                        _frames.RemoveAt(index);

                        // A before equal to Count means append.
                        if (before >= _frames.Count)
                        {
                            _frames.Add(frame);
                        }
                        else
                        {
                            _frames.Insert(before, frame);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remove the specified frame from the caller instance.
        /// </summary>
        /// <param name="index">The index of the animation frame to remove.</param>
        public void RemoveFrame(Int32 index)
        {
            lock (_lockingObject)
            {
                // An animation must keep at least one frame, since the decoder rejects a zero
                // frame count. This is checked before the index, so any index on a one-frame
                // animation gets InvalidOperationException.
                if (_frames.Count == 1)
                {
                    throw new InvalidOperationException("Can not remove a frame if it is the only frame in the animation.");
                }
                if (index < 0 || index >= _frames.Count)
                {
                    throw new ArgumentOutOfRangeException("index", "Invalid frame index.");
                }

                // Lock the frame so that the caller has no chance to add it to another animation after this method has detached the frame from the animation.
                lock (_frames[index]._lockingObject)
                {
                    // Clearing _animation detaches the frame. Animation(Frame), for example, then
                    // builds its palette from the frame's own bitmap.
                    _frames[index]._animation = null;
                }
                _frames.RemoveAt(index);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Replaces palette entries, then rebinds every frame to the new palette. ClosestMatch
        /// moves each pixel from its old color to the nearest new index. Any other method keeps the
        /// pixel bytes, so pixels take whatever color the new palette has at their index.
        /// </summary>
        private void ApplyPaletteInternal(ColorPalette palette, PaletteApplicationMethod method)
        {
            // _palette is about to change, so the cached lookup must not survive.
            _hasLastResolvedColor = false;

            // Copy the new palette values into the current palette, but keep the reserved colors at their original value and mapped to 0xFF or 0x00.
            Int32 index = (palette.Entries.Length >= 0x100) ? 0 : _reservedColors % 0x100;
            // A palette of 256 or more entries is written from slot 0, and a shorter one from slot
            // _reservedColors onward. Example: 20 colors fill slots 12 to 31.
            foreach (Color color in palette.Entries)
            {
                Byte alpha = 0xFF;
                // Entries matching the transparent RGB get alpha 0 and the rest are opaque.
                // Incoming alpha is ignored.
                if (color.R == _transparentColor.R && color.G == _transparentColor.G && color.B == _transparentColor.B)
                {
                    alpha = 0x00;
                }
                _palette.Entries[index] = Color.FromArgb(alpha, color.R, color.G, color.B);
                index = (index + 1) % 0x100;
            }

            foreach (Frame frame in _frames)
            {
                lock (frame._lockingObject)
                {
                    Int32 width = frame._bitmap.Width;
                    Int32 height = frame._bitmap.Height;
                    // The bitmap still holds the colors it had before _palette was overwritten
                    // above, so each old index can be turned back into its color.
                    ColorPalette oldPalette = frame._bitmap.Palette;
                    BitmapData data = frame._bitmap.LockBits(new Rectangle(0, 0, width, height),
                        ImageLockMode.ReadWrite,
                        PixelFormat.Format8bppIndexed);

                    if (method == PaletteApplicationMethod.ClosestMatch)
                    {
                        // Get bytes of the bitmap the way they are stored on the surface.
                        Byte[] bits = new Byte[data.Stride * height];
                        Marshal.Copy(data.Scan0, bits, 0, bits.Length);

                        for (Int32 i = 0; i < bits.Length; i++)
                        {
                            bits[i] = GetClosestMatchingPaletteIndex(oldPalette.Entries[bits[i]]);
                        }

                        // Copy new bits back to the bitmap's surface.
                        Marshal.Copy(bits, 0, data.Scan0, bits.Length);
                    }

                    frame._bitmap.Palette = _palette;
                    frame._bitmap.UnlockBits(data);
                }
            }
        }

        /// <summary>
        /// Converts an image into a new 8bpp bitmap indexed into _palette. The source is only read,
        /// and the result never shares its pixels.
        /// </summary>
        private Bitmap ApplyPaletteToBitmap(Bitmap originalBitmap, PaletteApplicationMethod method)
        {
            PaletteApplicationMethod actualMethod = method;
            if (actualMethod == PaletteApplicationMethod.KeepIndexes)
            {
                // KeepIndexes needs an indexed source. Other formats have no indexes to keep, so
                // they fall back to ClosestMatch.
                if (originalBitmap.PixelFormat != PixelFormat.Format8bppIndexed &&
                    originalBitmap.PixelFormat != PixelFormat.Format4bppIndexed &&
                    originalBitmap.PixelFormat != PixelFormat.Format1bppIndexed)
                {
                    actualMethod = PaletteApplicationMethod.ClosestMatch;
                }
            }

            Int32 width = originalBitmap.Width;
            Int32 height = originalBitmap.Height;
            Bitmap result = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            BitmapData data = result.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format8bppIndexed);
            result.Palette = _palette;
            Byte[] bits = new Byte[data.Stride * height];
            Marshal.Copy(data.Scan0, bits, 0, bits.Length);
            Int32 index = 0;

            if (actualMethod == PaletteApplicationMethod.ClosestMatch)
            {
                for (Int32 y = 0; y < height; y++)
                {
                    // Rows start at multiples of Stride, not of width.
                    index = y * data.Stride;
                    for (Int32 x = 0; x < width; x++)
                    {
                        bits[index++] = GetClosestMatchingPaletteIndex(originalBitmap.GetPixel(x, y));
                    }
                }
            }
            else
            {
                if (originalBitmap.PixelFormat == PixelFormat.Format8bppIndexed)
                {
                    BitmapData originalData = originalBitmap.LockBits(new Rectangle(0, 0, width, height),
                        ImageLockMode.ReadWrite,
                        PixelFormat.Format8bppIndexed);
                    // Same pixel format and width give both bitmaps the same Stride, so one block
                    // copy keeps every pixel in place.
                    Marshal.Copy(originalData.Scan0, bits, 0, bits.Length);
                    originalBitmap.UnlockBits(originalData);
                }
                else
                {
                    // For 1bpp and 4bpp sources, the index is recovered by looking up the pixel's
                    // color in the source palette. If the palette repeats a color, the first equal
                    // entry wins.
                    ColorPalette originalPalette = originalBitmap.Palette;
                    Int32 count = originalPalette.Entries.Length;

                    for (Int32 y = 0; y < height; y++)
                    {
                        index = y * data.Stride;
                        for (Int32 x = 0; x < width; x++)
                        {
                            Color color = originalBitmap.GetPixel(x, y);
                            for (Int32 i = 0; i < count; i++)
                            {
                                if (color.ToArgb() == originalPalette.Entries[i].ToArgb())
                                {
                                    bits[index++] = (Byte)i;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            Marshal.Copy(bits, 0, data.Scan0, bits.Length);
            result.UnlockBits(data);

            return result;
        }

        /// <summary>
        /// Copies the palette together with the settings tied to it. The lookup cache is copied
        /// too, and it stays valid because the palette is identical afterwards. _rle is not copied
        /// here.
        /// </summary>
        private void CopyPaletteFromAnimation(Animation animation)
        {
            for (Int32 i = 0; i < 0x100; i++)
            {
                _palette.Entries[i] = animation._palette.Entries[i];
            }

            _hasLastResolvedColor = animation._hasLastResolvedColor;
            _isTransparent = animation._isTransparent;
            _lastResolvedColorPaletteIndex = animation._lastResolvedColorPaletteIndex;
            _lastResolvedColorValue = animation._lastResolvedColorValue;
            _reservedColors = animation._reservedColors;
            _transparentColor = animation._transparentColor;
        }

        /// <summary>
        /// An 8bpp bitmap's palette has 256 entries. Bitmap.Palette returns a copy, so the result
        /// stays usable after the bitmap is disposed.
        /// </summary>
        private static ColorPalette CreateDefaultPalette()
        {
            using (Bitmap bitmap = new Bitmap(1, 1, PixelFormat.Format8bppIndexed))
            {
                return bitmap.Palette;
            }
        }

        /// <summary>
        /// Builds the palette from how often each color occurs across all frames of the image. The
        /// first _reservedColors slots are fixed: black, with white and blue in the last two. With
        /// 12 that is slots 0 to 9 black, 10 white and 11 blue. The remaining slots come from the
        /// image's colors.
        /// </summary>
        private void CreatePaletteFromImage(Image image)
        {
            Int32 frameCount = 1;

            // CanAnimate is true for multi-frame, time-based images such as animated GIFs. Only
            // then are frames selected one by one.
            if (ImageAnimator.CanAnimate(image))
            {
                frameCount = image.GetFrameCount(FrameDimension.Time);
            }

            Dictionary<Int32, Int32> colorDictionary = new Dictionary<Int32, Int32>();

            // Loop through all the frames so that colors in the other frames are handled when creating the palette from the first frame.
            for (Int32 frame = 0; frame < frameCount; frame++)
            {
                if (frameCount > 1)
                {
                    // This leaves the caller's image on its last frame.
                    image.SelectActiveFrame(FrameDimension.Time, frame);
                }
                using (Bitmap bitmap = new Bitmap(image))
                {
                    for (Int32 y = 0; y < bitmap.Height; y++)
                    {
                        for (Int32 x = 0; x < bitmap.Width; x++)
                        {
                            Color color = bitmap.GetPixel(x, y);

                            // In the palette, alpha channel of zero means transparency.
                            if (color.A == 0)
                            {
                                _isTransparent = true;
                                // The pixel is counted as the transparent color.
                                color = _transparentColor;
                            }

                            // Alpha is dropped, so colors are counted by RGB only.
                            Int32 argb = color.ToArgb() & 0x00FFFFFF;

                            Int32 entryCount;
                            colorDictionary.TryGetValue(argb, out entryCount);
                            colorDictionary[argb] = entryCount + 1;
                        }
                    }
                }
            }

            // Black, white and blue already have reserved slots, so they must not also take an
            // image-derived slot. Each is dropped only when enough slots are reserved to hold it.
            if (_reservedColors > 2)
            {
                colorDictionary.Remove((Color.Black.ToArgb() & 0x00FFFFFF));
            }
            if (_reservedColors > 1)
            {
                colorDictionary.Remove((Color.White.ToArgb() & 0x00FFFFFF));
            }
            if (_reservedColors > 0)
            {
                colorDictionary.Remove((Color.Blue.ToArgb() & 0x00FFFFFF));
            }

            // The arrays hold at least 256 - _reservedColors items so the loop below can fill
            // every free slot. Unused items stay 0, which becomes black. Example: 10 distinct
            // colors with 12 reserved leave 234 black entries.
            Int32 dictionaryCount = Math.Max(colorDictionary.Count, 0x100 - _reservedColors);

            Int32[] colorKeys = new Int32[dictionaryCount];
            Int32[] colorFrequencies = new Int32[dictionaryCount];

            Int32 colorCount = 0;
            // Move the dictionary contents to the two arrays.
            foreach (Int32 key in colorDictionary.Keys)
            {
                colorKeys[colorCount] = key;
                colorFrequencies[colorCount] = colorDictionary[key];
                colorCount++;
            }

            Int32[] quantizedColors = new Int32[0x100 - _reservedColors];

            // Quantize color array.
            // Colors that are not "rare" are considered significative enough to be used in the final palette.
            colorCount = 0;
            for (; colorCount < quantizedColors.Length; colorCount++)
            {
                Int32 colorKey = colorKeys[colorCount];
                Int32 colorFrequency = colorFrequencies[colorCount];

                // The loop is bounded by the real color count, so the zero padding is never
                // compared.
                for (Int32 dictionaryIndex = colorCount + 1; dictionaryIndex < colorDictionary.Count; dictionaryIndex++)
                {
                    if (colorFrequency < colorFrequencies[dictionaryIndex])
                    {
                        Int32 key = colorKey;
                        colorKey = colorKeys[dictionaryIndex];
                        colorKeys[dictionaryIndex] = key;

                        Int32 frequency = colorFrequency;
                        colorFrequency = colorFrequencies[dictionaryIndex];
                        colorFrequencies[dictionaryIndex] = frequency;
                    }
                }

                quantizedColors[colorCount] = colorKey;
            }

            for (colorCount = 0; colorCount < 0x100; colorCount++)
            {
                if (colorCount < _reservedColors)
                {
                    _palette.Entries[colorCount] = Color.Black;
                }
                else
                {
                    _palette.Entries[colorCount] = Color.FromArgb(0xff, Color.FromArgb(quantizedColors[colorCount - _reservedColors]));
                }
            }

            if (_reservedColors > 1)
            {
                _palette.Entries[_reservedColors - 2] = Color.White;
            }
            if (_reservedColors > 0)
            {
                _palette.Entries[_reservedColors - 1] = Color.Blue;
            }

            // The palette changed, so the cached lookup is no longer valid.
            _hasLastResolvedColor = false;
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters")]
        private void DecodeAnimationData(Byte[] bytes)
        {
            Int32 index = 0;

            try
            {
                for (Int32 i = 0; i < 0x100; i++)
                {
                    Byte blue = bytes[index++];
                    Byte green = bytes[index++];
                    Byte red = bytes[index++];

                    Byte alpha = 0xFF;
                    // Alpha is not stored in the file. Entries with the transparent RGB are marked
                    // with alpha 0 on load and all others are opaque.
                    if (red == _transparentColor.R && green == _transparentColor.G && blue == _transparentColor.B)
                    {
                        alpha = 0x00;
                    }
                    
                    _palette.Entries[i] = Color.FromArgb(alpha, red, green, blue);
                }

                // The frame count is 16-bit little-endian and sits right after the 0x300-byte
                // palette of 256 blue, green, red triples.
                Int32 framesCount = bytes[index++];
                framesCount += bytes[index++] << 8;
                if (framesCount == 0)
                {
                    throw new ArgumentException("Invalid number of frames in animation stream.", "bytes");
                }

                UInt32 flags = bytes[index++];
                flags += (UInt32)(bytes[index++] << 8);
                // Bit 0x8000 of the flags word switches RLE off. The encoder writes it as 0x80 in
                // the high byte.
                _rle = (flags & 0x8000U) == 0;

                Int32[] offsets = new Int32[framesCount];
                Int32[] dataLengths = new Int32[framesCount];

                for (Int32 i = 0; i < framesCount; i++)
                {
                    Int32 offset = bytes[index++];
                    offset += bytes[index++] << 8;
                    offset += bytes[index++] << 16;
                    offset += bytes[index++] << 24;

                    try
                    {
                        checked
                        {
                            // Stored offsets are relative to 0x30C, which is the offset table
                            // start 0x304 plus one 8-byte frame header, so this gives the absolute
                            // position of the frame's pixel data. Checked arithmetic turns a
                            // stored value near Int32.MaxValue into an OverflowException instead
                            // of a wrapped position.
                            offset += 0x30C;
                        }
                        // Lower bound for frame i: every earlier frame needs at least a 4-byte
                        // offset entry and an 8-byte header. A high top byte makes the shifted sum
                        // negative, which also fails this test.
                        if (offset < 0x30C + 0xC * i)
                        {
                            throw new ArgumentException("Invalid frame offset in animation stream.", "bytes");
                        }

                        offsets[i] = offset;
                    }
                    catch (OverflowException errorException)
                    {
                        throw new ArgumentException("Invalid frame offset in animation stream.", "bytes", errorException);
                    }

                    if (i > 0)
                    {
                        // A frame's data runs up to the next frame's 8-byte header. Example:
                        // offsets 0x310 and 0x350 give the first frame 0x350 - 0x310 - 8 = 0x38
                        // bytes.
                        dataLengths[i - 1] = offset - offsets[i - 1] - 0x08;
                    }
                }
                // The last frame's data runs to the end of the buffer, so any trailing bytes count
                // as frame data and must decode too.
                dataLengths[framesCount - 1] = bytes.Length - offsets[framesCount - 1];

                Int32 width = 0;
                Int32 height = 0;

                for (Int32 i = 0; i < framesCount; i++)
                {
                    Int32 x = bytes[index++];
                    x += bytes[index++] << 8;

                    Int32 y = bytes[index++];
                    y += bytes[index++] << 8;

                    Int32 frameWidth = bytes[index++];
                    frameWidth += bytes[index++] << 8;
                    if (frameWidth == 0)
                    {
                        throw new ArgumentException("Invalid frame width in animation stream.", "bytes");
                    }

                    Int32 frameHeight = bytes[index++];
                    frameHeight += bytes[index++] << 8;
                    if (frameHeight == 0)
                    {
                        throw new ArgumentException("Invalid frame height in animation stream.", "bytes");
                    }

                    // Each frame is read as a header followed by its data, so the stored offset
                    // must land exactly after this header. For frame 0 that is 0x304 + 4 *
                    // framesCount + 8. A mismatch means the offset table does not describe the
                    // actual layout.
                    if (index != offsets[i])
                    {
                        throw new ArgumentException("Invalid frame offset in animation stream.", "bytes");
                    }

                    Byte[] bitmapBytes = new Byte[dataLengths[i]];
                    for (Int32 j = 0; j < dataLengths[i]; j++)
                    {
                        bitmapBytes[j] = bytes[index++];
                    }

                    Bitmap bitmap = DecodeBitmapData(bitmapBytes, frameWidth, frameHeight);
                    if (bitmap == null)
                    {
                        throw new ArgumentException("Invalid frame data in animation stream.", "bytes");
                    }

                    // Decoded bitmaps already use _palette, so frames are added without applying a
                    // palette.
                    _frames.Add(new Frame(this, bitmap, new Point(x, y)));

                    if (width < x + frameWidth) width = x + frameWidth;
                    if (height < y + frameHeight) height = y + frameHeight;
                }

                // The bounding size covers every frame's position plus its dimensions.
                _size = new Size(width, height);
            }
            catch (IndexOutOfRangeException errorException)
            {
                // Any read past the end of a truncated buffer ends up here and is reported with
                // the position reached.
                throw new ArgumentException("Unexpected end of animation stream at position " + index.ToString(System.Globalization.CultureInfo.CurrentCulture) + ".", "bytes", errorException);
            }
        }

        /// <summary>
        /// Decodes one frame into an 8bpp bitmap that uses the current palette. RLE data is laid
        /// out as vertical strips 4 pixels wide, from left to right, and each strip runs top to
        /// bottom one 4-byte row at a time. That is why the width must be a multiple of 4.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters")]
        private Bitmap DecodeBitmapData(Byte[] bytes, Int32 width, Int32 height)
        {
            Int32 totalSize = width * height;
            Byte[] data;

            if (_rle)
            {
                if (width % 4 != 0)
                {
                    throw new ArgumentException("Invalid frame width in animation stream.", "bytes");
                }

                Boolean matched = false;
                Byte[] current = new Byte[4];
                Byte[] previous = new Byte[4];

                data = new Byte[totalSize];
                Int32 index = 0;
                Int32 position = 0;
                Int32 column = 0;
                Int32 lineCount = 0;

                try
                {
                    while (position < bytes.Length)
                    {
                        // A group can start a run only if the group before it was a literal,
                        // because matched is true only right after one. The run then repeats that
                        // literal.
                        Boolean matches = matched;
                        for (Int32 i = 0; i < 4; i++)
                        {
                            current[i] = bytes[position++];
                            matches = matches && (current[i] == previous[i]);
                        }

                        if (matches)
                        {
                            // The run length follows the repeated group. It is a byte from 1 to
                            // 255, or 0 followed by n for 256 + n rows. Example: 00 05 means 261
                            // rows.
                            Int32 count = bytes[position++];
                            if (count == 0)
                            {
                                count = 256 + bytes[position++];
                            }
                            // A run may not reach past the bottom of the current strip.
                            if (count == 0 || lineCount + count > height)
                            {
                                throw new ArgumentException("Invalid frame data in animation stream.", "bytes");
                            }
                            for (Int32 i = 0; i < count; i++)
                            {
                                for (Int32 j = 0; j < 4; j++)
                                {
                                    data[index++] = current[j];
                                }
                                lineCount++;
                                // Skip the rest of the row so the next group lands in the same
                                // strip one row down. Example: width 12 advances index by 8 after
                                // each 4 bytes.
                                index += width - 4;
                            }
                            // Right after a run, the next group is always a literal, even when it
                            // equals the previous one.
                            matched = false;
                        }
                        else
                        {
                            for (Int32 i = 0; i < 4; i++)
                            {
                                data[index++] = current[i];
                                previous[i] = current[i];
                            }
                            lineCount++;
                            index += width - 4;
                            matched = true;
                        }

                        // When a strip is finished, move to the top of the next one. After the
                        // last strip, lineCount stays at height so the check below can tell a
                        // complete frame from a short one. Clearing matched keeps a run from
                        // carrying over into the next strip.
                        if (lineCount == height)
                        {
                            column += 4;
                            index = column;
                            if (column < width)
                            {
                                lineCount = 0;
                            }
                            matched = false;
                        }
                    }
                }
                catch (IndexOutOfRangeException errorException)
                {
                    throw new ArgumentException("Invalid frame data in animation stream.", "bytes", errorException);
                }
                // The data must fill every strip exactly. Too few groups leave column or lineCount
                // short.
                if (column != width || lineCount != height)
                {
                    throw new ArgumentException("Invalid frame data in animation stream.", "bytes");
                }
            }
            else
            {
                // Uncompressed data is exactly width * height palette indexes, row after row, with
                // no padding.
                if (bytes.Length != totalSize)
                {
                    throw new ArgumentException("Invalid frame data in animation stream.", "bytes");
                }
                data = bytes;
            }

            Bitmap result = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            result.Palette = _palette;
            BitmapData bitmapData = result.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.WriteOnly,
                PixelFormat.Format8bppIndexed);
            for (Int32 y = 0; y < height; y++)
            {
                // Copy row by row because the bitmap's Stride is padded to a 4-byte boundary and
                // can exceed width.
                Marshal.Copy(data, y * width, bitmapData.Scan0 + y * bitmapData.Stride, width);
            }
            result.UnlockBits(bitmapData);

            return result;
        }

        /// <summary>
        /// Writes the layout DecodeAnimationData reads. It starts with 256 palette entries of blue,
        /// green, red (0x300 bytes), then a 2-byte frame count, a 2-byte flags word and one 4-byte
        /// data offset per frame. Then comes, for each frame, an 8-byte header (left, top, width,
        /// height, each 16-bit little-endian) followed by its pixel data.
        /// </summary>
        private Byte[] EncodeAnimationData()
        {
            List<Byte> result = new List<Byte>();

            // Add palette.
            for (Int32 i = 0; i < 0x100; i++)
            {
                Color color = _palette.Entries[i];
                // Only blue, green and red are written. Alpha is rebuilt from the transparent
                // color on load.
                result.Add(color.B);
                result.Add(color.G);
                result.Add(color.R);
            }

            // Add frame count.
            result.Add((Byte)(_frames.Count & 0xff));
            // Only the low 16 bits of the frame count fit the format.
            result.Add((Byte)((_frames.Count >> 8) & 0xff));

            // This is the low byte of the flags word. Only the high byte carries the RLE switch.
            result.Add(0x00);

            // Add RLE flag.
            if (_rle)
            {
                result.Add(0x00);
            }
            else
            {
                // This sets flag bit 0x8000, which the decoder reads as "no RLE".
                result.Add(0x80);
            }

            // Add placeholders for the frame data offsets.
            for (Int32 i = 0; i < 4 * _frames.Count; i++)
            {
                result.Add(0x00);
            }

            for (Int32 i = 0; i < _frames.Count; i++)
            {
                lock (_frames[i]._lockingObject)
                {
                    // Add image position.
                    Bitmap sourceBitmap = _frames[i]._bitmap;
                    result.Add((Byte)(_frames[i].Left & 0xff));
                    result.Add((Byte)((_frames[i].Left >> 8) & 0xff));
                    result.Add((Byte)(_frames[i].Top & 0xff));
                    result.Add((Byte)((_frames[i].Top >> 8) & 0xff));

                    Int32 width = sourceBitmap.Width;
                    Int32 widthMod4 = width % 4;
                    // RLE needs a width that is a multiple of 4, so the header stores the padded
                    // width. Example: 10 becomes 12. The bitmap keeps its own width, and
                    // EncodeBitmapData pads the last strip.
                    if (_rle && widthMod4 != 0)
                    {
                        width += 4 - widthMod4;
                    }

                    // Add image dimensions.
                    result.Add((Byte)(width & 0xff));
                    result.Add((Byte)((width >> 8) & 0xff));
                    result.Add((Byte)(sourceBitmap.Height & 0xff));
                    result.Add((Byte)((sourceBitmap.Height >> 8) & 0xff));

                    // Update data offset.
                    Int32 dataOffset = result.Count - 0x30C;
                    Int32 propertyIndex = 0x304 + 4 * i;
                    for (Int32 j = 0; j < 4; j++)
                    {
                        result[propertyIndex++] = (Byte)(dataOffset & 0xff);
                        dataOffset >>= 8;
                    }

                    // Add image data.
                    result.AddRange(EncodeBitmapData(sourceBitmap));
                }
            }

            return result.ToArray();
        }

        private Byte[] EncodeBitmapData(Bitmap bitmap)
        {
            Byte[] bitmapBytes = new Byte[bitmap.Width * bitmap.Height];

            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format8bppIndexed);
            for (Int32 y = 0; y < bitmap.Height; y++)
            {
                // The row-by-row copy drops the Stride padding, so bitmapBytes holds exactly width
                // * height indexes.
                Marshal.Copy(data.Scan0 + y * data.Stride, bitmapBytes, y * bitmap.Width, bitmap.Width);
            }
            bitmap.UnlockBits(data);

            if (_rle)
            {
                List<Byte> result = new List<Byte>(bitmapBytes.Length);

                Byte transparentPaletteIndex = GetTransparentPaletteIndex();
                Byte[] current = new Byte[4], previous = new Byte[4];
                Int32 index = 0;
                Int32 repeatCount = 0;

                // This mirrors the decoder: strips 4 pixels wide, each processed top to bottom.
                // The first row of a strip, and any row that differs from the last literal, is
                // written as a 4-byte literal. Identical rows that follow are counted and written
                // as the literal's 4 bytes again plus a count. Example: rows A A A B become A, A
                // 02, B.
                for (Int32 x = 0; x < bitmap.Width; x += 4)
                {
                    index = x;
                    for (Int32 y = 0; y < bitmap.Height; y++)
                    {
                        // The y > 0 test keeps runs inside one strip. The 0x1FF limit caps a run
                        // at 511 rows, the largest count the two-byte form 00 nn (256 + nn) can
                        // hold. The row that would go past it starts a new literal instead.
                        Boolean match = (y > 0 && repeatCount < 0x1FF);
                        for (Int32 i = 0; i < 4; i++)
                        {
                            if (x + i < bitmap.Width)
                            {
                                current[i] = bitmapBytes[index++];
                            }
                            else
                            {
                                // Columns beyond the bitmap width in the last strip are padded
                                // with the transparent index. Example: width 10 makes the third
                                // strip 2 real pixels and 2 padding pixels.
                                current[i] = transparentPaletteIndex;
                            }
                            match = match && (current[i] == previous[i]);
                        }

                        if (match)
                        {
                            repeatCount++;
                        }
                        // The last row of a strip always flushes a pending run, so repeatCount is
                        // zero when the next strip begins.
                        if (!match || y == bitmap.Height - 1)
                        {
                            if (repeatCount > 0)
                            {
                                for (Int32 i = 0; i < 4; i++)
                                {
                                    result.Add(previous[i]);
                                }
                                // Counts of 256 and above use the two-byte form: 0x00, then count
                                // - 256.
                                if (repeatCount >= 0x100)
                                {
                                    result.Add(0x00);
                                    repeatCount -= 0x100;
                                }
                                result.Add((Byte)repeatCount);
                                repeatCount = 0;
                            }

                            if (!match)
                            {
                                for (Int32 i = 0; i < 4; i++)
                                {
                                    result.Add(current[i]);
                                    previous[i] = current[i];
                                }
                            }
                        }

                        Int32 stripWidth = Math.Min(bitmap.Width - x, 4);
                        // Advance to the same column in the next row. Example: with width 10 and x
                        // = 8, 2 bytes are read and 8 are skipped.
                        index += bitmap.Width - stripWidth;
                    }
                }

                return result.ToArray();
            }

            return bitmapBytes;
        }

        /// <summary>
        /// Returns the image itself, with no copy, when it is already a Bitmap.
        /// </summary>
        private static Bitmap GetBitmap(Image image)
        {
            Bitmap result = image as Bitmap;

            if (result != null)
            {
                return result;
            }

            return new Bitmap(image);
        }

        /// <summary>
        /// Finds the palette entry nearest to the color, using RGB distance weighted 0.299, 0.587
        /// and 0.114. A single-entry cache holds the last result, so every change to _palette must
        /// clear _hasLastResolvedColor or stale indexes come back.
        /// </summary>
        private Byte GetClosestMatchingPaletteIndex(Color color)
        {
            if (_isTransparent && color.A == 0x00)
            {
                // Fully transparent pixels of any RGB collapse to the transparent color before the
                // cache key is taken, so they all share its index.
                color = _transparentColor;
            }

            Int32 rgb = color.ToArgb() & 0x00FFFFFF;

            if (_hasLastResolvedColor && rgb == _lastResolvedColorValue)
            {
                return _lastResolvedColorPaletteIndex;
            }

            // Get RGB components of the input.
            Double red = color.R;
            Double green = color.G;
            Double blue = color.B;

            Double smallestVariation = Double.MaxValue;
            // The scan starts at _reservedColors - 3 and wraps through all 256 entries. Only a
            // strictly smaller distance replaces the best, so ties keep the first index seen. With
            // a palette built by CreatePaletteFromImage and 12 reserved colors, black resolves to
            // slot 9, white to 10 and blue to 11, and slots 0 to 8 are reached last.
            Int32 smallestIndex = Math.Max(_reservedColors - 3, 0);
            Int32 currentIndex = smallestIndex;
            for (Int32 i = 0; i < 0x100; i++)
            {
                Color paletteValue = _palette.Entries[currentIndex];
                Double variation = Math.Sqrt(Square((red - paletteValue.R) * 0.299) + Square((green - paletteValue.G) * 0.587) + Square((blue - paletteValue.B) * 0.114));
                if (variation < smallestVariation)
                {
                    smallestIndex = currentIndex;
                    // An exact match cannot be beaten, so stop searching.
                    if (variation == 0.0)
                    {
                        break;
                    }
                    smallestVariation = variation;
                }
                currentIndex = (currentIndex + 1) % 0x100;
            }

            _hasLastResolvedColor = true;
            _lastResolvedColorValue = rgb;
            _lastResolvedColorPaletteIndex = (Byte)smallestIndex;

            return (Byte)smallestIndex;
        }

        /// <summary>
        /// Finds the slot holding the transparent RGB. The scan starts at the first non-reserved
        /// slot and wraps, so a matching image-derived entry wins over the reserved one, and with
        /// 12 reserved slot 11 is checked last. It falls back to slot _reservedColors when the
        /// animation is not transparent or no slot matches. The result pads partial RLE strips.
        /// </summary>
        private Byte GetTransparentPaletteIndex()
        {
            if (_isTransparent)
            {
                for (Int32 i = 0; i < 0x100; i++)
                {
                    Int32 index = (i + _reservedColors) % 0x100;
                    Color color = _palette.Entries[index];
                    if (color.R == _transparentColor.R && color.G == _transparentColor.G && color.B == _transparentColor.B)
                    {
                        return (Byte)index;
                    }
                }
            }

            return (Byte)_reservedColors;
        }

        /// <summary>
        /// Inserts one frame per image frame, consecutively from before, and returns the first. The
        /// caller must hold _lockingObject and must already have checked before. Each new frame can
        /// enlarge _size.
        /// </summary>
        private Frame InsertFramesInternal(Int32 before, Image image, Point position, PaletteApplicationMethod method)
        {
            Frame result = null;

            //  Check for multiple frames.
            Int32 frameCount = 1;
            if (ImageAnimator.CanAnimate(image))
            {
                frameCount = image.GetFrameCount(FrameDimension.Time);
            }

            for (Int32 frame = 0; frame < frameCount; frame++)
            {
                if (frameCount > 1)
                {
                    // Selecting frames changes the caller's image, which is left on its last
                    // frame.
                    image.SelectActiveFrame(FrameDimension.Time, frame);
                }

                // ApplyPaletteToBitmap always builds a new bitmap, so the frame owns its pixels
                // and later changes to the caller's image do not reach it.
                Frame newFrame = new Frame(this, ApplyPaletteToBitmap(GetBitmap(image), method), position);

                if (before == _frames.Count)
                {
                    _frames.Add(newFrame);
                }
                else
                {
                    _frames.Insert(before, newFrame);
                }

                RecalculateSizeNoLock(newFrame);

                before++;
                if (result == null)
                {
                    result = newFrame;
                }
            }

            return result;
        }

        /// <summary>
        /// Same as RecalculateSizeNoLock, but takes _lockingObject itself.
        /// </summary>
        internal void RecalculateSize(Frame frame)
        {
            lock (_lockingObject)
            {
                Boolean changed = false;

                Int32 width = _size.Width;
                if (width < frame._position.X + frame._bitmap.Width)
                {
                    width = frame._position.X + frame._bitmap.Width;
                    changed = true;
                }

                Int32 height = _size.Height;
                if (height < frame._position.Y + frame._bitmap.Height)
                {
                    height = frame._position.Y + frame._bitmap.Height;
                    changed = true;
                }

                if (changed)
                {
                    _size = new Size(width, height);
                }
            }
        }

        /// <summary>
        /// Grows _size to cover the frame's right and bottom edges and never shrinks it. The caller
        /// must hold _lockingObject. Example: a 32 x 16 frame at (10, 20) makes the size at least
        /// 42 x 36.
        /// </summary>
        private void RecalculateSizeNoLock(Frame frame)
        {
            Boolean changed = false;

            Int32 width = _size.Width;
            if (width < frame._position.X + frame._bitmap.Width)
            {
                width = frame._position.X + frame._bitmap.Width;
                changed = true;
            }

            Int32 height = _size.Height;
            if (height < frame._position.Y + frame._bitmap.Height)
            {
                height = frame._position.Y + frame._bitmap.Height;
                changed = true;
            }

            if (changed)
            {
                _size = new Size(width, height);
            }
        }

        private static Double Square(Double value)
        {
            return value * value;
        }

        #endregion
    }
}
