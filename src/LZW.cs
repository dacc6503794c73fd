using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;


/// <summary>
/// LZW compression with variable-width codes that start at 8 bits and are packed most-significant
/// bit first.
/// </summary>
public static class LZW {
	// Latin-1 maps each byte to one char and back.
	private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
	
    public static byte[] Encode(string inputStr, Encoding encoding=null) {
        if (encoding == null) encoding = Encoding.UTF8;

        byte[] input = encoding.GetBytes(inputStr);

        var dict = new Dictionary<string, int>();
 
        for (int i = 0; i < 256; i++) {
            // Each byte is mapped to a one-char string, so dictionary keys are byte sequences, not
            // text.
            dict.Add(((char)i).ToString(), i);
		}

        int numBits = 8;
        List<byte> compressedBytes = new List<byte>();
        string s = string.Empty;
 
        int shifter = 0;
        int position = 0;

        for (int i = 0; i < input.Length; i++) // append each character sequence...
        {
            s = ((char)input[i]).ToString();
 
            // Grows s for as long as it is known. Note that ++i advances even when the loop ends
            // on an unknown string.
            while (dict.ContainsKey(s) && ++i < input.Length) // ...as long as they are found in the dictionary...
            {
                s += (char)input[i]; // ...by appending another character
            }
 
            if (!dict.ContainsKey(s)) {
				// ...dissallow a longer sequence
                shifter = (shifter << numBits) + dict[s.Substring(0, s.Length-1)];
                dict.Add(s, dict.Count);
                // The last byte was not encoded yet, so i is stepped back for the next pass to
                // start from it.
                i--;
            }else {
                shifter = (shifter << numBits) + dict[s];
            }
			position += numBits;

            // The code width grows once the dictionary size needs one more bit. Example: 256
            // entries need 9 bits.
            if ((dict.Count >> numBits) > 0)
                numBits++;
 
            // Emits full bytes and keeps fewer than 8 pending bits in shifter.
            while (position>7){ // add bytes to the output for byte(s) that can be formed <= maximum word length
                position -= 8;
                compressedBytes.Add((byte)(shifter >> position));
                shifter &= (1 << position) - 1; // remove stored bits
            }
        }

        if (position > 0) // if we have bits left over append them plus filling bits
            compressedBytes.Add((byte)(shifter << (8 - position)));
 
        return compressedBytes.ToArray();
    }



	public static string StringEncode(string inputStr, Encoding encoding=null) {
		byte[] compressedBytes = LZW.Encode(inputStr, encoding);		
		// One char a byte, so Decode(string) gets the same bytes.
		return Latin1.GetString(compressedBytes, 0, compressedBytes.Length);
	}


    
	public static string Decode(byte[] bytes)
    {
        var dict = new Dictionary<int, string>();

        for (int i = 0; i < 256; i++)
            dict.Add(i, ((char)i).ToString());
 
        string s = string.Empty;
        string s2 = string.Empty;
 
        int numBits = 8;
        int shifter = 0;
        int position = 0;

        for (int i = 0; i < bytes.Length; i++)
        {
            shifter = (shifter<<8) + bytes[i]; // shift up number to read this block
            position += 8; // new block

            while (position >= numBits) { // as long as we have enough blocks to read a value...
                position -= numBits; // consume required blocks
                // An unknown code is the case where the code was just created: the previous word
                // plus its own first char.
                string word = dict.ContainsKey(shifter >> position)? dict[shifter >> position] : s2 + s2[0];
                        
                shifter &= (1<<position) - 1; // remove stored bits

                if (s2 != string.Empty)
                    dict.Add(dict.Count, s2 + word[0]); // increase dict
 
                // The +1 matches the encoder, whose dictionary is one entry ahead when it widens.
                if ((dict.Count + 1 >> numBits) > 0)
                    numBits++;
 
                s += word;
                s2 = word;
            }
        }
        return Encoding.UTF8.GetString(Latin1.GetBytes(s));
    }

	

	public static string Decode(string toDecode) {
		byte[] bytes = Latin1.GetBytes(toDecode);
		return LZW.Decode(bytes);
	}
}
