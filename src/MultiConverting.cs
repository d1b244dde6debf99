using System;

namespace EC2726
{
    public static class MultiConverting
    {
        /// <summary>
        /// Hex text such as "5A015B" or "72 75 00" to bytes; text that is not whole hex bytes
        /// throws.
        /// </summary>
        public static byte[] HexToByte(string msg)
        {
            msg = msg.Replace(" ", "");
            byte[] comBuffer = new byte[msg.Length / 2];
            for (int i = 0; i < msg.Length; i += 2)
            {
                comBuffer[i / 2] = Convert.ToByte(msg.Substring(i, 2), 16);
            }
            return comBuffer;
        }

        /// <summary>
        /// Bytes to hex text in the form of the command constants: { 0x5A, 0x01, 0x5B } gives "5A015B".
        /// </summary>
        public static string ByteToHex(byte[] comByte)
        {
            return BitConverter.ToString(comByte).Replace("-", "");
        }
    }
}
