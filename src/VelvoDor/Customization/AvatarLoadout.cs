using System;

namespace VelvoDor.Customization {
    /// <summary>
    /// A player's look: the skin and one variant per part (the head first).
    /// </summary>
    [Serializable]
    public class AvatarLoadout {
        public int skin;
        public int[] variants;

        /// <summary>
        /// Skin in bits 0-7, the head variant in bits 8-15, the next variant in bits 16-23.
        /// </summary>
        public static AvatarLoadout Unpack(int packed) {
            return new AvatarLoadout {
                skin = packed & 0xFF,
                variants = new[] { (packed >> 8) & 0xFF, (packed >> 16) & 0xFF },
            };
        }
    }
}
