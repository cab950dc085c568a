using System;

namespace ObvoNo.Model.Geo {
    public static class TextUtility {
        /// <summary>
        /// Letters swap case; anything that is not a letter is returned unchanged.
        /// </summary>
        public static char FlipCharCase(this char c) {
            // Check if the character is uppercase and convert to lowercase
            if (char.IsUpper(c))
                return char.ToLower(c);
            // Otherwise, convert to uppercase
            return char.ToUpper(c);
        }
    }
}
