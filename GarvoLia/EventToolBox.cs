using System;

namespace GarvoLia
{
    /// <summary>
    /// Bit helpers for event and address bytes.
    /// </summary>
    public class EventToolBox
    {
        // High four bits of a byte, so 0x9A gives 0x9
        public static byte HINIBBLE(byte b) { return (byte)(b >> 4); }
    }
}
