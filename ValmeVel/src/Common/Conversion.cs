/*
 * Turns byte arrays into text made only of letter codes, and back. Each encoder picks a random
 * starting rotation and writes it as a header code. It then maps groups of bits (5 per symbol for
 * Base32, 7 for Base128) to codes from a fixed table, advancing the rotation by one per symbol,
 * and ends with a padding code that tells the decoder how many fill bytes to drop. The framing
 * methods wrap strings as header char, encoded length, separator, payload and footer char, and the
 * parsers recover the well-formed frames; the lexical methods add and strip spaces and line
 * breaks. ConversionWrapper chains these to turn a data and signature pair into one line-wrapped
 * string and back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace ValmeVel.Common
{
    /// <summary>
    /// Pairs a payload with its signature bytes; ConversionWrapper turns the pair into framed
    /// Base128 text and back.
    /// </summary>
    public class SignedFrame
    {
        public byte[] Data
        {
            get;
            set;
        }
        public byte[] Signature
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Combines Conversion's Base128 and framing methods into one text format for a SignedFrame.
    /// </summary>
    public class ConversionWrapper
    {
        /// <summary>
        /// Puts a CRLF before character 0 and before every 80th character after it, so non-empty
        /// output always starts with a line break. Example: 170 characters get breaks before
        /// indices 0, 80 and 160, giving 176 characters; empty input gives an empty string.
        /// </summary>
        private string AddCRLF( string stringToAddCRLF )
        {
            StringBuilder stringBuilder = new StringBuilder();
            int lineLength = 80;
            int charCount = 0;

            foreach ( char c in stringToAddCRLF )
            {
                if ( charCount % lineLength == 0 )
                {
                    stringBuilder.Append( "\r\n" );
                }
                stringBuilder.Append( c );
                charCount++;
            }

            return stringBuilder.ToString();
        }

        public string SignedFrameToString( SignedFrame frame )
        {
            return SignedFrameToString( frame.Data, frame.Signature );
        }
        /// <summary>
        /// Each array becomes a Base128 string, and the two are framed in order, data first and
        /// signature second, before the whole string is wrapped at 80 characters.
        /// </summary>
        public string SignedFrameToString( byte[] data, byte[] signature )
        {
            List<string> stringList = new List<string>();

            stringList.Add( Conversion.ToBase128String( data ) );
            stringList.Add( Conversion.ToBase128String( signature ) );
            return AddCRLF( Conversion.Base128StringListToFrames( stringList ) );
        }
        public SignedFrame StringToSignedFrame( string framedString )
        {
            List<string> stringList;

            // FromBase128LexicalString first strips the CRLFs added by AddCRLF, since they are not
            // in the Base128 character set; the frames are then parsed back into strings.
            Conversion.Base128FramesToStringList( Conversion.FromBase128LexicalString( framedString ), out stringList );

            // Only the first two frames are used, in the order written. Fewer than two valid
            // frames makes the list index throw ArgumentOutOfRangeException, and a bad code inside
            // a payload makes FromBase128String throw FormatException.
            return new SignedFrame
            {
                Data = Conversion.FromBase128String( stringList[0] ),
                Signature = Conversion.FromBase128String( stringList[1] )
            };
        }
    }

    /// <summary>
    /// All members are static; an instance carries no state.
    /// </summary>
    public class Conversion
    {
        public Conversion()
        {
        }

        /// <summary>
        /// The table index is the 5-bit symbol value. A code is either one of the single letters i,
        /// o, u or two letters starting with a or e; FromBase32String relies on this to find where
        /// each code ends, reading a second character only after a or e.
        /// </summary>
        static private readonly string[] Base32CodeToStringArray =
        {
			"as", "el", "ac", "ad", "ee", "eb", "ep", "am", "i", "es", "et", "al", "em", "en", "o", "ap", "eo", "ar", "aa", "at", "eu", "ed", "eh", "u", "ec", "ah", "ef", "ay", "er", "ea", "ei", "an"
        };

        /// <summary>
        /// Indexed by the number of zero fill bytes in the last 5-byte group, 0 to 4. Each padding
        /// code starts with e, but none of them appears in the symbol table.
        /// </summary>
        static private readonly string[] Base32CodePaddingArray =
        {
            "ez", "eg", "ev", "ek", "eq"
        };

        /// <summary>
        /// Frame markers. None of these three letters occurs in any Base32 symbol or padding code,
        /// so neither a length field nor a Base32 payload can be mistaken for a marker.
        /// </summary>
        static private readonly char Base32FrameHeaderChar = 'x';
        static private readonly char Base32FrameHeaderSeparatorChar = 'j';
        static private readonly char Base32FrameFooterChar = 'w';

        /// <summary>
        /// The index is the 7-bit symbol value. Every code is exactly two characters, so
        /// FromBase128String reads fixed pairs.
        /// </summary>
        static private readonly string[] Base128CodeToStringArray =
        {
		"ae", "ao", "ad", "af", "al", "am", "an", "ar", "as", "at", "ba", "be", "bo", "bA", "bE", "bO", "ca", "ce", "co", "cA", "cE", "cO", "da", "de", "do", "dA", "dE", "dO", "ea", "eo", "ed", "ef", "el", "em", "en", "er", "es", "et", "fa", "fe", "fo", "fA", "fE", "fO", "ga", "ge", "go", "gA", "gE", "gO", "ha", "he", "ho", "hA", "hE", "hO", "Ia", "Ie", "Io", "Id", "If", "Il", "Im", "In", "Ir", "Is", "It", "ja", "je", "jo", "jA", "jE", "jO", "ka", "ke", "ko", "kA", "kE", "kO", "la", "le", "lo", "lA", "lE", "lO", "ma", "me", "mo", "mA", "mE", "mO", "na", "ne", "no", "nA", "nE", "nO", "oa", "oe", "od", "of", "ol", "om", "on", "or", "os", "ot", "pa", "pe", "po", "pA", "pE", "pO", "ra", "re", "ro", "rA", "rE", "rO", "sa", "se", "so", "sA", "sE", "sO", "ta", "te", "to"
        };

        /// <summary>
        /// Indexed by the number of zero fill bytes in the last 7-byte group, 0 to 6.
        /// </summary>
        static private readonly string[] Base128CodePaddingArray =
        {
            "eB", "eC", "eD", "eE", "eF", "eG", "eH"
        };

        /// <summary>
        /// Lowercase i occurs in no Base128 code, so a length field cannot contain the separator.
        /// </summary>
        static private readonly char Base128FrameHeaderChar = 'B';
        static private readonly char Base128FrameHeaderSeparatorChar = 'i';
        static private readonly char Base128FrameFooterChar = 'P';

        //----------------------------------------------------------------------
        //	Base32
        //----------------------------------------------------------------------

        //----------------------------------------------------------------------
        static public string ToBase32String( byte[] inArray )
        {
            // The starting rotation is a random value from 0 to 31, from a generator seeded with
            // the current millisecond. Its own code becomes the header, so the decoder can undo
            // the rotation without any shared value.
            Random random = new Random( DateTime.Now.Millisecond );
            int offset = random.Next( 32 );
            string headerString = Base32CodeToStringArray[offset];

            int _arraySize = inArray.Length;
            // Input is handled in 5-byte groups: the length is rounded up to a multiple of 5, and
            // the last group is filled with zeros. Example: 7 bytes round up to 10, as groups of 5
            // and 2 real bytes.
            int copyArraySize = (int)( Math.Ceiling( (double)_arraySize / 5 ) * 5 );
            // Each 5-byte group yields 8 codes of at most 2 characters, so 16 characters, which is
            // 5 × 3.2. Two more are added for the padding code, plus the header length.
            int outArraySize = (int)( copyArraySize * 3.2 ) + 2 + headerString.Length;
            byte[] outArray = new byte[outArraySize];

            int outIndex = 0;
            int j;
            for ( j = 0; j < headerString.Length; j++ )
            {
                outArray[outIndex++] = (byte)headerString[j];
            }

            int copyLength = 5;
            for ( int i = 0; i < copyArraySize; i += 5 )
            {
                // After the loop, copyLength holds the real byte count of the last group, which
                // later picks the padding code.
                copyLength = ( _arraySize - i < 5 ) ? _arraySize - i : 5;

                long bank = 0;

                // Packs up to five bytes big-endian into the low 40 bits of bank; absent bytes
                // still shift, so they count as zeros.
                for ( j = 0; j < 5; j++ )
                {
                    bank <<= 8;
                    if ( j < copyLength )
                    {
                        bank += inArray[i + j];
                    }
                }

                for ( j = 0; j < 8; j++ )
                {
                    // The mask keeps bits 35 to 39, the top 5 of the 40-bit group, and the shift
                    // below moves the next 5 bits up.
                    byte bits5 = (byte)( ( bank & 0xF800000000 ) >> 35 );
                    // The symbol is shifted by the running offset, which advances by one per
                    // symbol across all groups. Example: offset 30 and three symbols of value 1
                    // give 31, 0 and 1.
                    bits5 = (byte)( ( bits5 + offset ) % 32 );
                    offset = ( offset + 1 ) % 32;
                    bank <<= 5;

                    // Single-letter codes write one byte and the rest write two, so the output
                    // length depends on the data.
                    outArray[outIndex++] = (byte)( Base32CodeToStringArray[bits5][0] );
                    if ( Base32CodeToStringArray[bits5].Length > 1 )
                    {
                        outArray[outIndex++] = (byte)( Base32CodeToStringArray[bits5][1] );
                    }
                }
            }

            // With 7 input bytes the last group holds 2, so index 3 selects ek. Empty input leaves
            // copyLength at 5 and writes only the header and ez.
            int paddingIndex = 5 - copyLength;
            outArray[outIndex++] = (byte)( Base32CodePaddingArray[paddingIndex][0] );
            outArray[outIndex++] = (byte)( Base32CodePaddingArray[paddingIndex][1] );

            return Encoding.ASCII.GetString( outArray, 0, outIndex );
        }
        //----------------------------------------------------------------------
        static public byte[] FromBase32String( string inString )
        {
            int inArraySize = inString.Length;

            // Sized by the input length: every 5 decoded bytes take at least 8 input characters,
            // so the buffer cannot fill.
            byte[] outBuffer = new byte[inArraySize];
            int outIndex = 0;

            // Reverse lookup from code text to symbol value. An unknown code gives null, and the
            // int cast on null throws, which the catch turns into FormatException.
            Hashtable codeToValueMap = new Hashtable();

            for ( int i = 0; i < Base32CodeToStringArray.Length; i++ )
            {
                codeToValueMap[Base32CodeToStringArray[i]] = i;
            }

            try
            {
                int inIndex = 0;
                // The header is the first code, read with the same one-or-two-character rule, and
                // its value is the starting rotation. An empty string fails here.
                string temp = inString.Substring( inIndex++, 1 );

                if ( inString[0] == 'e' || inString[0] == 'a' )
                {
                    temp += inString[inIndex++];
                }

                int unrotateAmount = (int)codeToValueMap[temp];

                for ( int i = inIndex; i < inArraySize; )
                {
                    int remainingCount = inArraySize - i;
                    // Eight characters is the least a group can take (eight single-letter codes);
                    // a group of two-letter codes reads up to 16.
                    if ( remainingCount >= 8 )
                    {
                        long bank = 0;
                        for ( int j = 0; j < 8; j++ )
                        {
                            temp = inString[i++].ToString();
                            if ( temp[0] == 'e' || temp[0] == 'a' )
                            {
                                temp += inString[i++];
                            }
                            int bits5 = (int)codeToValueMap[temp];
                            // Adding 32 before the modulo keeps the value non-negative. The
                            // rotation advances exactly as in ToBase32String, so each symbol is
                            // undone with the same offset it was given.
                            bits5 = ( bits5 + 32 - unrotateAmount ) % 32;
                            unrotateAmount = ( unrotateAmount + 1 ) % 32;
                            bank <<= 5;
                            bank += bits5;
                        }

                        // Unpacks the 40-bit bank into 5 bytes, most significant first, reversing
                        // the packing in ToBase32String.
                        for ( int j = 0; j < 5; j++ )
                        {
                            outBuffer[outIndex++] = (byte)( ( bank & 0xFF00000000 ) >> 32 );
                            bank <<= 8;
                        }
                    }
                    else if ( remainingCount == 2 )
                    {
                        // Exactly two remaining characters are the padding code; any other short
                        // tail reaches the catch.
                        break;
                    }
                    else
                    {
                        throw new Exception();
                    }
                }

                // The last two characters are the padding code, and its index is the number of
                // fill bytes to drop. Example: 2 real bytes in the last group give ek, index 3, so
                // 10 decoded bytes shrink to 7.
                string paddingCode = inString.Substring( inArraySize - 2 );

                Hashtable paddingMap = new Hashtable();

                for ( int i = 0; i < Base32CodePaddingArray.Length; i++ )
                {
                    paddingMap[Base32CodePaddingArray[i]] = i;
                }

                int paddingOffset = (int)paddingMap[paddingCode];

                int outArraySize = outIndex - paddingOffset;
                byte[] outArray = new byte[outArraySize];
                Array.Copy( outBuffer, outArray, outArraySize );

                return outArray;
            }
            catch ( Exception )
            {
                // Every failure, whether an unknown code, an index past the end or a bad padding
                // code, is reported as this one FormatException.
                throw new FormatException( "Error: the string provided is not a valid Base32 string." );
            }
        }
        //----------------------------------------------------------------------
        static public string ToBase32LexicalString( string inString )
        {
            // Breaks a string into words separated by spaces and line breaks, with word lengths
            // drawn at random; whitespace already in the input is copied through.
            // FromBase32LexicalString drops all of it again, since spaces, CR and LF are not in
            // the Base32 character set.
            int encodedSpaceLength = 2;
            int intLineLength = 8;
            // Indexed by random.Next(8), so words are 2 to 8 characters long, with 2, 3 and 4
            // twice as likely as 5 and 8.
            int[] wordLengths = { 2, 2, 3, 3, 4, 4, 5, 8 };

            int inStringLength = inString.Length;
            int minWordLength = 64;
            int minLinesLength = 2;
            int maxLinesLength = 16;
            string wordSeperator = " ";
            string lineSeparator = "\r\n";
            string section_Separator = "\r\n";

            Random random = new Random( DateTime.Now.Millisecond );

            int outStringLength = inStringLength;
            // The buffer estimate allows one space per two characters, then one CRLF per 64
            // characters. Example: 100 input characters give 100 × 3 / 2 + 1 = 151, then 151 × 66
            // / 64 + 1 = 156.
            outStringLength = outStringLength * ( encodedSpaceLength + wordSeperator.Length ) / encodedSpaceLength + 1;
            outStringLength = outStringLength * ( minWordLength + lineSeparator.Length ) / minWordLength + 1;

            byte[] outArray = new byte[outStringLength];

            int outIndex = 0;
            int curInIndex = 0;
            int curIntLine = 0;
            int linesOnSection = 0;
            int curWordLength = 0;
            int intCurWordLengths = wordLengths[random.Next( intLineLength )];
            // Random.Next(14) + 2 gives 2 to 15. Once the line count passes this value, an extra
            // CRLF starts a new section.
            int linesPerSection = random.Next( maxLinesLength - minLinesLength ) + minLinesLength;

            for ( ;
            ; )
            {
                for ( ;
                ; )
                {
                    // Copies input whitespace through unchanged, stopping at the first non-space
                    // character or once the line holds 64 characters.
                    if ( curInIndex >= inStringLength || curIntLine >= minWordLength || !Char.IsWhiteSpace( inString[curInIndex] ) )
                    {
                        break;
                    }

                    outArray[outIndex++] = (byte)( inString[curInIndex++] );
                    curIntLine++;
                }

                // The line length is only checked between words, so a word can carry a line past
                // 64 characters.
                if ( curIntLine >= minWordLength )
                {
                    for ( int i = 0; i < lineSeparator.Length; i++ )
                    {
                        outArray[outIndex++] = (byte)( lineSeparator[i] );
                    }

                    curIntLine = 0;
                    linesOnSection++;
                }

                if ( linesOnSection > linesPerSection )
                {
                    for ( int i = 0; i < section_Separator.Length; i++ )
                    {
                        outArray[outIndex++] = (byte)( section_Separator[i] );
                    }

                    curIntLine = 0;
                    linesOnSection = 0;
                    linesPerSection = random.Next( maxLinesLength - minLinesLength ) + minLinesLength;
                }

                for ( ;
                ; )
                {
                    // Copies non-whitespace up to the current word length; whitespace in the input
                    // also ends the word early.
                    if ( curInIndex >= inStringLength || curWordLength >= intCurWordLengths || Char.IsWhiteSpace( inString[curInIndex] ) )
                    {
                        break;
                    }

                    outArray[outIndex++] = (byte)( inString[curInIndex++] );
                    curIntLine++;
                    curWordLength++;
                }
                // A space follows only a word that reached its full length, and a new random
                // length is drawn only then. A word cut short by input whitespace or by the end of
                // the input gets no space.
                if ( curWordLength >= intCurWordLengths )
                {
                    for ( int i = 0; i < wordSeperator.Length; i++ )
                    {
                        outArray[outIndex++] = (byte)( wordSeperator[i] );
                    }
                    curIntLine++;
                    intCurWordLengths = wordLengths[random.Next( intLineLength )];
                }
                // Reset here so that each word starts counting from zero.
                curWordLength = 0;

                // Stops once all input is consumed; an empty input gives an empty string.
                if ( curInIndex >= inStringLength )
                    break;
            }

            return Encoding.ASCII.GetString( outArray, 0, outIndex );
        }
        //----------------------------------------------------------------------
        static public string FromBase32LexicalString( string inString )
        {
            int inArraySize = inString.Length;

            byte[] outBuffer = new byte[inArraySize];
            int outIndex = 0;

            // Collects every character used by symbol codes, padding codes and the three frame
            // markers; every other character is dropped.
            Hashtable codeMap = new Hashtable();

            for ( int i = 0; i < Base32CodeToStringArray.Length; i++ )
            {
                for ( int j = 0; j < Base32CodeToStringArray[i].Length; j++ )
                {
                    codeMap[Base32CodeToStringArray[i][j]] = 1;
                }
            }

            for ( int i = 0; i < Base32CodePaddingArray.Length; i++ )
            {
                for ( int j = 0; j < Base32CodePaddingArray[i].Length; j++ )
                {
                    codeMap[Base32CodePaddingArray[i][j]] = 1;
                }
            }

            codeMap[Base32FrameHeaderChar] = 1;
            codeMap[Base32FrameHeaderSeparatorChar] = 1;
            codeMap[Base32FrameFooterChar] = 1;

            // Character order is kept, so the result is the encoded text without the spaces and
            // line breaks added for layout.
            for ( int inIndex = 0; inIndex < inArraySize; inIndex++ )
            {
                if ( codeMap.ContainsKey( inString[inIndex] ) )
                {
                    outBuffer[outIndex++] = (byte)inString[inIndex];
                }
            }

            return Encoding.ASCII.GetString( outBuffer, 0, outIndex );
        }
        //----------------------------------------------------------------------
        static public string Base32ByteArrayListToFrames( List<byte[]> ByteArrayList )
        {
            // Each array is read as ASCII text; Encoding.ASCII turns each byte above 127 into '?',
            // so only bytes up to 127 come back unchanged.
            List<string> stringList = new List<string>();
            foreach ( byte[] array in ByteArrayList )
            {
                stringList.Add( Encoding.ASCII.GetString( array ) );
            }
            return Base32StringListToFrames( stringList );
        }
        //----------------------------------------------------------------------
        static public int Base32FramesToByteArrayList( string Frames, out List<byte[]> ByteArrayList )
        {
            List<string> stringList;
            int count = Base32FramesToStringList( Frames, out stringList );
            ByteArrayList = new List<byte[]>();
            foreach ( string s in stringList )
            {
                ByteArrayList.Add( Encoding.ASCII.GetBytes( s ) );
            }
            return count;
        }
        //----------------------------------------------------------------------
        static public string Base32StringListToFrames( List<string> StringList )
        {
            // Each frame is the header char, the Base32 encoding of the decimal length, the
            // separator, the string as given, and the footer char. Example: "abc" yields x, the
            // code for "3", j, abc, w. The payload is not encoded, so it must not contain w for
            // the frame to parse.
            string returnString = "";
            foreach ( string stringIter in StringList )
            {
                int length = stringIter.Length;
                string lenString = string.Format( "{0}", length );
                string base32LenString = ToBase32String( Encoding.ASCII.GetBytes( lenString ) );
                returnString += Base32FrameHeaderChar + base32LenString + Base32FrameHeaderSeparatorChar + stringIter + Base32FrameFooterChar;
            }
            return returnString;
        }
        //----------------------------------------------------------------------
        static public int Base32FramesToStringList( string Frames, out List<string> StringList )
        {
            int count = 0;
            StringList = new List<string>();

            int inArraySize = Frames.Length;

            int inIndex = 0;

            // Each pass looks for the next header, then the first separator after it, then the
            // first footer after that.
            while ( inIndex < inArraySize )
            {
                int frameHeaderIndex;
                for ( frameHeaderIndex = inIndex;
                        frameHeaderIndex < inArraySize && Frames[frameHeaderIndex] != Base32FrameHeaderChar; frameHeaderIndex++ )
                {
                }

                int frameHeaderSeparatorIndex;
                for ( frameHeaderSeparatorIndex = frameHeaderIndex;
                        frameHeaderSeparatorIndex < inArraySize && Frames[frameHeaderSeparatorIndex] != Base32FrameHeaderSeparatorChar; frameHeaderSeparatorIndex++ )
                {
                }

                int frameFooterIndex;
                for ( frameFooterIndex = frameHeaderSeparatorIndex;
                        frameFooterIndex < inArraySize && Frames[frameFooterIndex] != Base32FrameFooterChar; frameFooterIndex++ )
                {
                }

                // If the header or separator is absent, scanning resumes one character after the
                // header, so a stray x does not hide a later frame. A header search that ran to
                // the end pushes inIndex past the end and ends the loop.
                if ( frameHeaderIndex >= frameHeaderSeparatorIndex
                        || frameHeaderSeparatorIndex >= frameFooterIndex || frameHeaderIndex >= inArraySize
                        || frameHeaderSeparatorIndex >= inArraySize )
                {
                    inIndex = frameHeaderIndex + 1;
                    continue;
                }

                string base32LenString = Frames.Substring( frameHeaderIndex + 1, frameHeaderSeparatorIndex - frameHeaderIndex - 1 );
                string stringBlock = Frames.Substring( frameHeaderSeparatorIndex + 1, frameFooterIndex - frameHeaderSeparatorIndex - 1 );

                try
                {
                    // The length field must decode to decimal digits; a decode or parse error
                    // lands in the catch.
                    string lenString = Encoding.ASCII.GetString( FromBase32String( base32LenString ) );
                    
                    int len = int.Parse( lenString );

                    // A length that does not match the payload means the markers were misread, so
                    // scanning resumes just after this header.
                    if ( stringBlock.Length != len )
                    {
                        inIndex = frameHeaderIndex + 1;
                        continue;
                    }

                    StringList.Add( stringBlock );
                    count++;

                    // On success, scanning continues after the footer, so count always equals
                    // StringList.Count.
                    inIndex = frameFooterIndex + 1;
                }
                catch ( Exception )
                {
                    // A bad length field costs only one character of scanning, not the rest of the
                    // input.
                    inIndex = frameHeaderIndex + 1;
                    continue;
                }
            }

            return count;
        }

        //----------------------------------------------------------------------
        //	Base128
        //----------------------------------------------------------------------

        //----------------------------------------------------------------------
        static public string ToBase128String( byte[] inArray )
        {
            // Follows the same scheme as ToBase32String, but with 7-bit symbols, a rotation from 0
            // to 127, and codes of exactly two characters.
            Random random = new Random( DateTime.Now.Millisecond );
            int offset = random.Next( 128 );
            string headerString = Base128CodeToStringArray[offset];

            int _arraySize = inArray.Length;
            // Groups are 7 bytes (56 bits), each giving 8 symbols of 7 bits. Example: 10 bytes
            // round up to 14, as groups of 7 and 3.
            int copyArraySize = (int)( Math.Ceiling( (double)_arraySize / 7 ) * 7 );
            // 7 bytes become 16 characters, so about 2 × 1.142858 characters per byte (16/7), plus
            // 2 for the padding code and 2 for the header.
            int outArraySize = (int)( copyArraySize * 2.0 * 1.142858 ) + 2 + headerString.Length;
            byte[] outArray = new byte[outArraySize];

            int outIndex = 0;
            int j;
            for ( j = 0; j < headerString.Length; j++ )
            {
                outArray[outIndex++] = (byte)headerString[j];
            }

            int copyLength = 7;
            for ( int i = 0; i < copyArraySize; i += 7 )
            {
                copyLength = ( _arraySize - i < 7 ) ? _arraySize - i : 7;

                long bank = 0;

                for ( j = 0; j < 7; j++ )
                {
                    bank <<= 8;
                    if ( j < copyLength )
                    {
                        bank += inArray[i + j];
                    }
                }

                for ( j = 0; j < 8; j++ )
                {
                    // The mask keeps bits 49 to 55, the top 7 of the 56-bit group.
                    byte bits7 = (byte)( ( bank & 0xFE000000000000 ) >> 49 );
                    bits7 = (byte)( ( bits7 + offset ) % 128 );
                    offset = ( offset + 1 ) % 128;
                    bank <<= 7;

                    outArray[outIndex++] = (byte)( Base128CodeToStringArray[bits7][0] );
                    outArray[outIndex++] = (byte)( Base128CodeToStringArray[bits7][1] );
                }
            }

            // Example: 10 bytes leave 3 in the last group, index 4, so eF is written; empty input
            // writes only the header and eB.
            int paddingIndex = 7 - copyLength;
            outArray[outIndex++] = (byte)( Base128CodePaddingArray[paddingIndex][0] );
            outArray[outIndex++] = (byte)( Base128CodePaddingArray[paddingIndex][1] );

            return Encoding.ASCII.GetString( outArray, 0, outIndex );
        }
        //----------------------------------------------------------------------
        static public byte[] FromBase128String( string inString )
        {
            int inArraySize = inString.Length;

            byte[] outBuffer = new byte[inArraySize];
            int outIndex = 0;

            Hashtable codeToValueMap = new Hashtable();

            for ( int i = 0; i < Base128CodeToStringArray.Length; i++ )
            {
                codeToValueMap[Base128CodeToStringArray[i]] = i;
            }

            try
            {
                // The first two characters are the header code, whose value is the starting
                // rotation.
                string temp = inString.Substring( 0, 2 );

                int unrotateAmount = (int)codeToValueMap[temp];

                for ( int inIndex = 2; inIndex < inArraySize; )
                {
                    int remainingCount = inArraySize - inIndex;
                    // A group reads 16 characters. A tail of 8 to 15 characters makes Substring
                    // throw, which the catch reports as FormatException.
                    if ( remainingCount >= 8 )
                    {
                        long bank = 0;
                        for ( int j = 0; j < 8; j++ )
                        {
                            temp = inString.Substring( inIndex, 2 );
                            inIndex += 2;
                            int bits7 = (int)codeToValueMap[temp];
                            bits7 = ( bits7 + 128 - unrotateAmount ) % 128;
                            unrotateAmount = ( unrotateAmount + 1 ) % 128;
                            bank <<= 7;
                            bank += bits7;
                        }

                        // Unpacks the 56-bit bank into 7 bytes, most significant first, mirroring
                        // ToBase128String.
                        for ( int j = 0; j < 7; j++ )
                        {
                            outBuffer[outIndex++] = (byte)( ( bank & 0xFF000000000000 ) >> 48 );
                            bank <<= 8;
                        }
                    }
                    else if ( remainingCount == 2 )
                    {
                        break;
                    }
                    else
                    {
                        throw new Exception();
                    }
                }

                string paddingCode = inString.Substring( inArraySize - 2 );

                Hashtable paddingMap = new Hashtable();
                for ( int i = 0; i < Base128CodePaddingArray.Length; i++ )
                {
                    paddingMap[Base128CodePaddingArray[i]] = i;
                }
                // Example: 10 input bytes decode to 14, and the padding code eF, index 4, trims
                // them back to 10.
                int paddingOffset = (int)paddingMap[paddingCode];

                int outArraySize = outIndex - paddingOffset;
                byte[] outArray = new byte[outArraySize];
                Array.Copy( outBuffer, outArray, outArraySize );

                return outArray;
            }
            catch ( Exception )
            {
                throw new FormatException( "Error: the string provided is not a valid Base128 string." );
            }
        }
        //----------------------------------------------------------------------
        static public string Base128ByteArrayListToFrames( List<byte[]> ByteArrayList )
        {
            List<string> stringList = new List<string>();
            foreach ( byte[] array in ByteArrayList )
            {
                // As with Base32, only bytes up to 127 survive the ASCII round trip.
                stringList.Add( Encoding.ASCII.GetString( array ) );
            }
            return Base128StringListToFrames( stringList );
        }
        //----------------------------------------------------------------------
        static public int Base128FramesToByteArrayList( string Frames, out List<byte[]> ByteArrayList )
        {
            List<string> stringList;
            int count = Base128FramesToStringList( Frames, out stringList );
            ByteArrayList = new List<byte[]>();
            foreach ( string s in stringList )
            {
                ByteArrayList.Add( Encoding.ASCII.GetBytes( s ) );
            }
            return count;
        }
        //----------------------------------------------------------------------
        static public string Base128StringListToFrames( List<string> StringList )
        {
            string returnString = "";
            foreach ( string stringIter in StringList )
            {
                int length = stringIter.Length;
                string lenString = string.Format( "{0}", length );
                string base128LenString = ToBase128String( Encoding.ASCII.GetBytes( lenString ) );
                // A frame is B, the Base128 length, i, the payload and P. A payload made of
                // Base128 codes contains neither i nor P, so it cannot end a frame early.
                returnString += Base128FrameHeaderChar + base128LenString + Base128FrameHeaderSeparatorChar + stringIter + Base128FrameFooterChar;
            }
            return returnString;
        }
        //----------------------------------------------------------------------
        static public int Base128FramesToStringList( string Frames, out List<string> StringList )
        {
            int count = 0;
            StringList = new List<string>();

            int inArraySize = Frames.Length;

            int inIndex = 0;

            // Uses the same recovery rules as Base32FramesToStringList: a broken frame costs one
            // character of scanning, and count matches the list.
            while ( inIndex < inArraySize )
            {
                int frameHeaderIndex;
                for ( frameHeaderIndex = inIndex;
                        frameHeaderIndex < inArraySize && Frames[frameHeaderIndex] != Base128FrameHeaderChar; frameHeaderIndex++ )
                {
                }

                int frameHeaderSeparatorIndex;
                for ( frameHeaderSeparatorIndex = frameHeaderIndex;
                        frameHeaderSeparatorIndex < inArraySize && Frames[frameHeaderSeparatorIndex] != Base128FrameHeaderSeparatorChar; frameHeaderSeparatorIndex++ )
                {
                }

                int frameFooterIndex;
                for ( frameFooterIndex = frameHeaderSeparatorIndex;
                        frameFooterIndex < inArraySize && Frames[frameFooterIndex] != Base128FrameFooterChar; frameFooterIndex++ )
                {
                }

                if ( frameHeaderIndex >= frameHeaderSeparatorIndex
                        || frameHeaderSeparatorIndex >= frameFooterIndex || frameHeaderIndex >= inArraySize
                        || frameHeaderSeparatorIndex >= inArraySize )
                {
                    inIndex = frameHeaderIndex + 1;
                    continue;
                }

                string base128LenString = Frames.Substring( frameHeaderIndex + 1, frameHeaderSeparatorIndex - frameHeaderIndex - 1 );
                string stringBlock = Frames.Substring( frameHeaderSeparatorIndex + 1, frameFooterIndex - frameHeaderSeparatorIndex - 1 );

                try
                {
                    // The length field is decoded with FromBase128String; any failure leads to the
                    // catch and a rescan after this header.
                    string lenString = Encoding.ASCII.GetString( FromBase128String( base128LenString ) );

                    int len = int.Parse( lenString );

                    if ( stringBlock.Length != len )
                    {
                        inIndex = frameHeaderIndex + 1;
                        continue;
                    }

                    StringList.Add( stringBlock );
                    count++;

                    inIndex = frameFooterIndex + 1;
                }
                catch ( Exception )
                {
                    inIndex = frameHeaderIndex + 1;
                    continue;
                }
            }

            return count;
        }
        //----------------------------------------------------------------------
        static public string ToBase128LexicalString( string inString )
        {
            // Uses the same layout as ToBase32LexicalString but with its own word-length table.
            int encodedSpaceLength = 2;
            int intLineLength = 8;
            // Indexed by random.Next(8), so words are 3 to 5 characters, and 4 in six cases out of
            // eight.
            int[] wordLengths = { 3, 4, 4, 4, 4, 4, 4, 5 };

            int inStringLength = inString.Length;
            int minWordLength = 64;
            int minLinesLength = 2;
            int maxLinesLength = 16;
            string wordSeperator = " ";
            string lineSeparator = "\r\n";
            string section_Separator = "\r\n";

            Random random = new Random( DateTime.Now.Millisecond );

            // Same size estimate as the Base32 version: 100 characters give 156.
            int outStringLength = inStringLength;
            outStringLength = outStringLength * ( encodedSpaceLength + wordSeperator.Length ) / encodedSpaceLength + 1;
            outStringLength = outStringLength * ( minWordLength + lineSeparator.Length ) / minWordLength + 1;

            byte[] outArray = new byte[outStringLength];

            int outIndex = 0;
            int curInIndex = 0;
            int curIntLine = 0;
            int linesOnSection = 0;
            int curWordLength = 0;
            int intCurWordLengths = wordLengths[random.Next( intLineLength )];
            int linesPerSection = random.Next( maxLinesLength - minLinesLength ) + minLinesLength;

            for ( ;
            ; )
            {
                for ( ;
                ; )
                {
                    if ( curInIndex >= inStringLength || curIntLine >= minWordLength || !Char.IsWhiteSpace( inString[curInIndex] ) )
                    {
                        break;
                    }

                    outArray[outIndex++] = (byte)( inString[curInIndex++] );
                    curIntLine++;
                }

                if ( curIntLine >= minWordLength )
                {
                    for ( int i = 0; i < lineSeparator.Length; i++ )
                    {
                        outArray[outIndex++] = (byte)( lineSeparator[i] );
                    }

                    curIntLine = 0;
                    linesOnSection++;
                }

                if ( linesOnSection > linesPerSection )
                {
                    for ( int i = 0; i < section_Separator.Length; i++ )
                    {
                        outArray[outIndex++] = (byte)( section_Separator[i] );
                    }

                    curIntLine = 0;
                    linesOnSection = 0;
                    linesPerSection = random.Next( maxLinesLength - minLinesLength ) + minLinesLength;
                }

                for ( ;
                ; )
                {
                    if ( curInIndex >= inStringLength || curWordLength >= intCurWordLengths || Char.IsWhiteSpace( inString[curInIndex] ) )
                    {
                        break;
                    }

                    outArray[outIndex++] = (byte)( inString[curInIndex++] );
                    curIntLine++;
                    curWordLength++;
                }
                if ( curWordLength >= intCurWordLengths )
                {
                    for ( int i = 0; i < wordSeperator.Length; i++ )
                    {
                        outArray[outIndex++] = (byte)( wordSeperator[i] );
                    }
                    curIntLine++;
                    intCurWordLengths = wordLengths[random.Next( intLineLength )];
                }
                curWordLength = 0;

                if ( curInIndex >= inStringLength )
                    break;
            }

            return Encoding.ASCII.GetString( outArray, 0, outIndex );
        }
        //----------------------------------------------------------------------
        static public string FromBase128LexicalString( string inString )
        {
            // Drops every character that is not part of a Base128 code, padding code or frame
            // marker, so the CR, LF and spaces from ToBase128LexicalString or AddCRLF disappear.
            int inArraySize = inString.Length;

            byte[] outBuffer = new byte[inArraySize];
            int outIndex = 0;

            Hashtable codeMap = new Hashtable();

            for ( int i = 0; i < Base128CodeToStringArray.Length; i++ )
            {
                for ( int j = 0; j < Base128CodeToStringArray[i].Length; j++ )
                {
                    codeMap[Base128CodeToStringArray[i][j]] = 1;
                }
            }

            for ( int i = 0; i < Base128CodePaddingArray.Length; i++ )
            {
                for ( int j = 0; j < Base128CodePaddingArray[i].Length; j++ )
                {
                    codeMap[Base128CodePaddingArray[i][j]] = 1;
                }
            }

            codeMap[Base128FrameHeaderChar] = 1;
            codeMap[Base128FrameHeaderSeparatorChar] = 1;
            codeMap[Base128FrameFooterChar] = 1;

            for ( int inIndex = 0; inIndex < inArraySize; inIndex++ )
            {
                if ( codeMap.ContainsKey( inString[inIndex] ) )
                {
                    outBuffer[outIndex++] = (byte)inString[inIndex];
                }
            }

            return Encoding.ASCII.GetString( outBuffer, 0, outIndex );
        }
    }
}
