/*
 * XORs all input bytes and returns the result as unpadded lowercase hex, e.g. 72 20 00 gives "52".
 */
namespace EC2726
{
    public static class CRC2726
    {
        public static string MakeCRC(byte[] inByteData)
        {
            int tempCRC = inByteData[0];
            for (int i = 1; i < inByteData.Length; i++)
            {
                tempCRC = tempCRC ^ inByteData[i];
            }
            return tempCRC.ToString("x");
        }
    }    
}
