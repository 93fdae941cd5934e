using System;
using Microsoft.Xna.Framework;

namespace XNAKeyboard
{
    /// <summary>
    /// One on-screen key, holding its type, its grid index, its pixel position and the text shown
    /// on it.
    /// </summary>
    public class KeyboardButton
    {
        /// <summary>
        /// Type of button
        /// </summary>
        public KeyboardButtonType buttonType;
        /// <summary>
        /// Index of the key on the matrix map (eg 5,2)
        /// </summary>
        public Vector2 keyIndex;
        /// <summary>
        /// Position of the key on the matrix map (eg 134, 145)
        /// </summary>
        public Vector2 keyPosition;
        /// <summary>
        /// Tag for the onscreen key
        /// </summary>
        public string tag;

        public KeyboardButton(KeyboardButtonType buttonType, Vector2 keyIndex, Vector2 keyPosition, string tag)
        {
            this.buttonType = buttonType;
            this.keyIndex = keyIndex;
            this.keyPosition = keyPosition;
            this.tag = tag;
        }
    }
}
