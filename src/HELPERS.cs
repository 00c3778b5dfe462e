/// <summary>
/// Unpacks a uint into 32 booleans, least significant bit first, so index 0 holds bit 0.
/// </summary>
internal static class Helpers {
    public static bool[] DeserializeUint(uint value) {
        bool[] array = new bool[32];
        for (int i = 0; i < 32; i++) {
            array[i] = (value & 1) == 1;
            value >>= 1;
        }
        return array;
    }
}
