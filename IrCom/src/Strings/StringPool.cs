/*
 * Serves 53 fixed strings from one packed byte array, each through its own parameterless accessor.
 * The static constructor runs before any member is used: it sizes the cache and rewrites every
 * stored byte in place by XOR with its index and 0xAA. On first call, each StringN passes its slot
 * number, start offset and byte length to Decode, which converts that UTF-8 slice and fills the
 * slot. Later calls return the cached slot. Slices are laid back to back, each starting where the
 * previous one ends, so moving or resizing one shifts every later offset.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace IrCom.Strings
{
    /// <summary>
    /// The layout attribute only shapes instance fields, and the class has none; every member is
    /// static.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class StringPool
    {
        /// <summary>
        /// Holds the packed text, which after the constructor's pass is the UTF-8 bytes of all
        /// slices in order. Because the field is internal and writable, later changes to it are not
        /// reflected in strings already cached.
        /// </summary>
        internal static byte[] data;
        /// <summary>
        /// One slot per accessor; null marks a slot not yet decoded.
        /// </summary>
        internal static string[] cache;

        /// <summary>
        /// Decodes bytes offset through offset + length - 1 and records the result under index.
        /// Each caller passes its own slot number, so index must match the accessor or another
        /// accessor's cached value gets overwritten.
        /// </summary>
        private static string Decode(int index, int offset, int length)
        {
            // Encoding.UTF8 throws if the range runs past data.Length, and it turns invalid byte
            // sequences into replacement characters rather than failing.
            string value = Encoding.UTF8.GetString(data, offset, length);
            // No lock guards this write: two threads may both decode one slot, each storing a
            // string built from the same bytes.
            cache[index] = value;
            return value;
        }

        public static string String0()
        {
            // Slot 0 spans bytes 0 to 28; String1 picks up at 29, which is 0 + 29.
            return cache[0] ?? Decode(0, 0, 29);
        }

        public static string String1()
        {
            return cache[1] ?? Decode(1, 29, 5);
        }

        public static string String2()
        {
            return cache[2] ?? Decode(2, 34, 14);
        }

        public static string String3()
        {
            return cache[3] ?? Decode(3, 48, 3);
        }

        public static string String4()
        {
            return cache[4] ?? Decode(4, 51, 11);
        }

        public static string String5()
        {
            return cache[5] ?? Decode(5, 62, 7);
        }

        public static string String6()
        {
            return cache[6] ?? Decode(6, 69, 8);
        }

        public static string String7()
        {
            return cache[7] ?? Decode(7, 77, 22);
        }

        public static string String8()
        {
            // A one-byte slice covering byte 99 only, so it yields exactly one character.
            return cache[8] ?? Decode(8, 99, 1);
        }

        public static string String9()
        {
            return cache[9] ?? Decode(9, 100, 16);
        }

        public static string String10()
        {
            return cache[10] ?? Decode(10, 116, 10);
        }

        public static string String11()
        {
            // Length 0 reads no bytes, so offset 126 is shared with String12, which starts there
            // too.
            return cache[11] ?? Decode(11, 126, 0);
        }

        public static string String12()
        {
            // Starts at 126 because String10 ended there: 116 + 10.
            return cache[12] ?? Decode(12, 126, 30);
        }

        public static string String13()
        {
            return cache[13] ?? Decode(13, 156, 1);
        }

        public static string String14()
        {
            return cache[14] ?? Decode(14, 157, 1);
        }

        public static string String15()
        {
            // A two-byte slice, bytes 158 and 159; UTF-8 may yield one or two characters from it.
            return cache[15] ?? Decode(15, 158, 2);
        }

        public static string String16()
        {
            return cache[16] ?? Decode(16, 160, 1);
        }

        public static string String17()
        {
            return cache[17] ?? Decode(17, 161, 1);
        }

        public static string String18()
        {
            return cache[18] ?? Decode(18, 162, 3);
        }

        public static string String19()
        {
            return cache[19] ?? Decode(19, 165, 3);
        }

        public static string String20()
        {
            return cache[20] ?? Decode(20, 168, 3);
        }

        public static string String21()
        {
            // Begins at 171, since String20 took bytes 168 to 170.
            return cache[21] ?? Decode(21, 171, 28);
        }

        public static string String22()
        {
            return cache[22] ?? Decode(22, 199, 23);
        }

        public static string String23()
        {
            return cache[23] ?? Decode(23, 222, 12);
        }

        public static string String24()
        {
            return cache[24] ?? Decode(24, 234, 4);
        }

        public static string String25()
        {
            return cache[25] ?? Decode(25, 238, 29);
        }

        public static string String26()
        {
            return cache[26] ?? Decode(26, 267, 4);
        }

        public static string String27()
        {
            return cache[27] ?? Decode(27, 271, 32);
        }

        public static string String28()
        {
            return cache[28] ?? Decode(28, 303, 41);
        }

        public static string String29()
        {
            // The longest slice, 53 bytes from 344 to 396; String30 begins at 397.
            return cache[29] ?? Decode(29, 344, 53);
        }

        public static string String30()
        {
            return cache[30] ?? Decode(30, 397, 36);
        }

        public static string String31()
        {
            return cache[31] ?? Decode(31, 433, 37);
        }

        public static string String32()
        {
            return cache[32] ?? Decode(32, 470, 40);
        }

        public static string String33()
        {
            return cache[33] ?? Decode(33, 510, 42);
        }

        public static string String34()
        {
            // Starts at 552, right after String33's 42 bytes from 510.
            return cache[34] ?? Decode(34, 552, 15);
        }

        public static string String35()
        {
            return cache[35] ?? Decode(35, 567, 9);
        }

        public static string String36()
        {
            return cache[36] ?? Decode(36, 576, 10);
        }

        public static string String37()
        {
            return cache[37] ?? Decode(37, 586, 12);
        }

        public static string String38()
        {
            return cache[38] ?? Decode(38, 598, 12);
        }

        public static string String39()
        {
            return cache[39] ?? Decode(39, 610, 10);
        }

        public static string String40()
        {
            return cache[40] ?? Decode(40, 620, 19);
        }

        public static string String41()
        {
            return cache[41] ?? Decode(41, 639, 13);
        }

        public static string String42()
        {
            return cache[42] ?? Decode(42, 652, 3);
        }

        public static string String43()
        {
            return cache[43] ?? Decode(43, 655, 6);
        }

        public static string String44()
        {
            return cache[44] ?? Decode(44, 661, 5);
        }

        public static string String45()
        {
            return cache[45] ?? Decode(45, 666, 8);
        }

        public static string String46()
        {
            return cache[46] ?? Decode(46, 674, 2);
        }

        public static string String47()
        {
            return cache[47] ?? Decode(47, 676, 5);
        }

        public static string String48()
        {
            return cache[48] ?? Decode(48, 681, 7);
        }

        public static string String49()
        {
            return cache[49] ?? Decode(49, 688, 7);
        }

        public static string String50()
        {
            return cache[50] ?? Decode(50, 695, 5);
        }

        public static string String51()
        {
            // Single byte 700, between String50 ending at 699 and String52 starting at 701.
            return cache[51] ?? Decode(51, 700, 1);
        }

        public static string String52()
        {
            // The final slice covers bytes 701 to 703, the last range any accessor reads.
            return cache[52] ?? Decode(52, 701, 3);
        }

        /// <summary>
        /// Runs once, before the first access to any StringN or field, so the cache exists and the
        /// bytes are restored before Decode reads them.
        /// </summary>
        static StringPool()
        {
            // 53 slots, matching indices 0 to 52 used by the accessors.
            cache = new string[53];
            // The literal holds transformed bytes, not readable text; the loop below converts them
            // in place.
            data = new byte[] {
                239, 216, 220, 200, 204, 195, 197, 222, 202, 202, 206, 198, 134, 196, 203, 200, 215, 206, 214, 208,
                221, 222, 200, 212, 221, 221, 158, 159, 152, 243, 219, 219, 239, 170, 197, 252, 226, 251, 229, 173,
                197, 226, 243, 161, 197, 235, 237, 245, 215, 220, 219, 226, 174, 226, 178, 230, 163, 238, 190, 234,
                164, 234, 239, 165, 151, 197, 147, 216, 147, 148, 220, 144, 194, 149, 155, 208, 155, 174, 138, 147,
                155, 151, 145, 157, 222, 185, 149, 143, 159, 132, 145, 131, 147, 215, 189, 152, 171, 172, 173, 195,
                138, 160, 187, 163, 174, 172, 161, 165, 175, 169, 163, 229, 150, 180, 191, 249, 240, 255, 144, 178,
                181, 128, 185, 171, 179, 234, 181, 239, 5, 66, 70, 95, 79, 67, 69, 73, 100, 74, 76, 68, 104, 70, 73,
                64, 111, 72, 90, 122, 86, 90, 95, 86, 28, 71, 72, 69, 22, 26, 4, 77, 38, 6, 80, 57, 60, 91, 84, 45,
                80, 91, 32, 66, 105, 114, 104, 97, 58, 117, 119, 109, 62, 124, 115, 115, 124, 118, 115, 101, 54, 99,
                123, 53, 35, 57, 72, 37, 7, 1, 7, 46, 13, 22, 12, 5, 70, 9, 11, 17, 90, 29, 17, 23, 26, 95, 53, 47,
                82, 63, 25, 31, 29, 86, 39, 28, 38, 34, 43, 38, 32, 111, 0, 44, 32, 48, 104, 2, 9, 10, 23, 0, 22, 30,
                27, 13, 126, 117, 124, 27, 0, 28, 29, 113, 1, 62, 58, 102, 152, 244, 248, 199, 254, 234, 194, 217,
                203, 215, 217, 239, 199, 202, 193, 246, 206, 212, 200, 206, 223, 203, 223, 213, 146, 195, 209, 194,
                197, 210, 208, 149, 233, 234, 230, 231, 225, 251, 172, 239, 231, 163, 238, 244, 234, 235, 165, 204,
                232, 221, 239, 208, 243, 254, 251, 248, 205, 199, 255, 194, 226, 229, 253, 251, 141, 180, 161, 135,
                152, 142, 128, 132, 134, 188, 166, 136, 148, 138, 147, 132, 136, 158, 167, 176, 147, 158, 155, 152,
                187, 129, 184, 158, 133, 131, 171, 176, 185, 191, 169, 171, 162, 166, 191, 165, 129, 172, 174, 175,
                163, 164, 176, 172, 181, 181, 135, 144, 176, 188, 179, 175, 160, 182, 179, 165, 137, 158, 134, 138,
                73, 71, 65, 76, 64, 91, 115, 73, 71, 85, 73, 66, 67, 110, 86, 109, 85, 72, 76, 102, 119, 77, 116, 82,
                65, 71, 115, 94, 91, 90, 85, 91, 110, 84, 65, 103, 120, 110, 96, 100, 102, 92, 67, 110, 107, 106,
                101, 107, 126, 82, 106, 81, 113, 108, 104, 66, 91, 97, 88, 126, 101, 99, 87, 122, 7, 6, 9, 7, 10, 48,
                37, 63, 61, 32, 15, 12, 11, 6, 10, 1, 37, 62, 10, 11, 17, 13, 53, 15, 58, 28, 3, 5, 41, 62, 6, 56,
                37, 47, 45, 12, 32, 59, 62, 52, 29, 0, 40, 36, 37, 44, 27, 60, 53, 46, 42, 6, 61, 48, 50, 51, 55, 48,
                36, 56, 57, 57, 29, 39, 226, 196, 219, 221, 241, 230, 222, 224, 205, 199, 197, 228, 200, 211, 214,
                220, 229, 245, 215, 230, 247, 237, 227, 207, 215, 192, 192, 222, 216, 196, 209, 234, 248, 238, 235,
                236, 231, 249, 233, 233, 209, 234, 238, 230, 234, 226, 164, 194, 251, 232, 184, 218, 242, 246, 236,
                222, 254, 250, 224, 177, 210, 248, 247, 254, 186, 153, 135, 157, 139, 136, 137, 205, 184, 174, 180,
                132, 149, 147, 196, 182, 142, 154, 140, 144, 145, 145, 191, 143, 157, 132, 147, 158, 152, 215, 183,
                153, 163, 187, 133, 142, 141, 239, 159, 164, 175, 179, 172, 164, 139, 178, 168, 177, 179, 251, 159,
                184, 173, 255, 159, 177, 187, 163, 240, 129, 163, 186, 164, 144, 82, 95, 77, 91, 64, 78, 64, 13, 114,
                86, 77, 81, 117, 96, 103, 113, 105, 22, 107, 126, 125, 111, 78, 82, 104, 126, 100, 98, 27, 103, 70,
                90, 80, 70, 75, 74, 90, 92, 33, 78, 65, 78, 103, 98, 86, 114, 105, 117, 95, 99, 108, 73, 107, 114,
                108, 120, 124, 62, 69, 66, 56, 57, 36, 59
            };
            // Visits every byte once; running the loop again would undo it, since XOR with the
            // same key reverses itself.
            for (int i = 0; i < data.Length; i++)
            {
                // The key is the index XOR 0xAA, and the byte cast keeps only the low 8 bits, so
                // index 300 uses the same key as index 44: 44 ^ 0xAA.
                data[i] = (byte) (data[i] ^ i ^ 0xAA);
            }
        }
    }
}
