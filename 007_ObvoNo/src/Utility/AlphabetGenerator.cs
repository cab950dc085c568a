/*
 * Hands out single uppercase letters from A to Z in turn, wrapping back to A after Z. The position
 * is static, so every caller advances the same sequence, and Reset starts it again at A.
 */
namespace ObvoNo.Utility
{
    public static class AlphabetGenerator
    {
        public static void Reset()
        {
            _currCharIndex = CharacterIndex.A;
        }
        
        /// <summary>
        /// Generates alphabet in sequence. After Z, restart at A.
        /// </summary>
        public static string GetNextCharacter()
        {
            // The enum's byte values start at 0x41, the character code of 'A', so the cast yields
            // the letter itself.
            char c = (char)_currCharIndex;
            _currCharIndex += 1;
            // After "Z" is returned, the index moves past Z and wraps back to A.
            if (_currCharIndex > CharacterIndex.Z)
            {
                _currCharIndex = CharacterIndex.A;
            }
            return $"{c}";
        }

        enum CharacterIndex : byte
        { 
            A=0x41, B, C, D, E, F, G, H,  I, J, K, L, M, N, O, P, Q ,R, S, T, U, V, W, X, Y, Z
        }

        private static CharacterIndex _currCharIndex = CharacterIndex.A;
    }
}
