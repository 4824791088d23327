using System;
using System.Collections;
using System.Text;

namespace Newtonsoft.Utilities.Miscellaneous
{
  /// <summary>
  /// Converts between bit strings, BitArray and bytes.
  /// </summary>
  public static class BitUtils
  {
    /// <summary>
    /// Converts a binary string to a signed integer.
    /// </summary>
    /// <param name="input">A binary number as a string. e.g. "1010" translates to decimal value 10. Any character other than '1' counts as a 0 bit.</param>
    /// <returns>The value it represents.</returns>
    public static int ConvertToInt32(string input)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      int len_input = input.Length; // binary string contains 0's and 1's only, so length also equals no. of bits, if string conatins chars  other than 0's & 1's, then it will fall for some inappropriate value
      int result = 0;
      int j = 0;
      for (int i = (len_input - 1); i >= 0; --i) // process each of character/bit in string from lest significant bit
      {
        if (input[i] == '1') // if current bit contains a 1, we need to raise power of 2 at that place and add
        {
          // Strings longer than 32 characters shift past bit 31, because the shift count wraps
          // modulo 32.
          result += (1 << j);
        }
        j++;
      }
      return result;
    }

    /// <summary>
    /// Highest index first, so bits {1,0,0} (index 0 set) give "001".
    /// </summary>
    public static string BitArrayToString(BitArray bits)
    {
      var sb = new StringBuilder(bits.Length);

      for (int i = bits.Length - 1; i >= 0; i--)
      {
        var b = bits[i];

        sb.Append(Convert.ToInt32(b));
      }

      return sb.ToString();
    }

    public const int ByteLength = 8;

    public static byte[] BitArrayToByteArray(this BitArray bits)
    {
      return BitArrayToByteArray(bits, 0, bits.Length);
    }

    public static byte[] BitArrayToByteArray(this BitArray bits, int startIndex, int count)
    {
      // Rounds up to whole bytes, e.g. 10 bits need 2 bytes.
      int bytesRequired = count / ByteLength;

      if (count % ByteLength > 0)
      {
        bytesRequired++;
      }

      var bytes = new byte[bytesRequired];

      byte byteValue = 0;
      byte powerIndex = 1;
      int currentByte = 0;

      int i = startIndex;
      while (i - startIndex < count)
      {
        // Bits fill each byte from the least significant bit: bits 1,0,1 give 0b101 = 5.
        if (bits[i])
        {
          byteValue += powerIndex;
        }

        i++;

        if ((i - startIndex) % ByteLength == 0)
        {
          bytes[currentByte] = byteValue;
          currentByte++;

          byteValue = 0;
          powerIndex = 1;
        }
        else
        {
          powerIndex *= 2;
        }
      }

      // Stores a trailing partial byte; it stays zero-padded in its high bits.
      if (currentByte < bytes.Length)
      {
        bytes[currentByte] = byteValue;
      }

      return bytes;
    }
  }
}
