/*
 * Decodes a 4-bit ADPCM stream into 16-bit little-endian PCM samples. adpcm_Decoder reads a
 * three-byte header (a big-endian starting sample, then a step index) into the shared state and
 * calls adpcm_decoder. That method turns each nibble into one sample by adding or subtracting
 * parts of the current step, then moves the step index by indexTable. The predictor and index are
 * written back at the end, so a later adpcm_decoder call on the next block continues where the
 * last one stopped.
 */
namespace Presenter.Audio.ADPCM
{
    internal class ADPCM
    {
        /// <summary>
        /// Predicted sample and step-table index carried between calls; the constructor starts both
        /// at zero.
        /// </summary>
        private short gAdpcmStat_valprev;
        private sbyte gAdpcmStat_index;

        /// <summary>
        /// Index change per 4-bit code. Both halves are equal, so the sign bit has no effect:
        /// magnitudes 0-3 lower the index by 1, and 4-7 raise it by 2, 4, 6 or 8.
        /// </summary>
        private sbyte[] indexTable = new sbyte[]
        {
            -1,
            -1,
            -1,
            -1,
            2,
            4,
            6,
            8,
            -1,
            -1,
            -1,
            -1,
            2,
            4,
            6,
            8
        };

        private ushort[] stepsizeTable = new ushort[]
        {
            7,
            8,
            9,
            10,
            11,
            12,
            13,
            14,
            16,
            17,
            19,
            21,
            23,
            25,
            28,
            31,
            34,
            37,
            41,
            45,
            50,
            55,
            60,
            66,
            73,
            80,
            88,
            97,
            107,
            118,
            130,
            143,
            157,
            173,
            190,
            209,
            230,
            253,
            279,
            307,
            337,
            371,
            408,
            449,
            494,
            544,
            598,
            658,
            724,
            796,
            876,
            963,
            1060,
            1166,
            1282,
            1411,
            1552,
            1707,
            1878,
            2066,
            2272,
            2499,
            2749,
            3024,
            3327,
            3660,
            4026,
            4428,
            4871,
            5358,
            5894,
            6484,
            7132,
            7845,
            8630,
            9493,
            10442,
            11487,
            12635,
            13899,
            15289,
            16818,
            18500,
            20350,
            22385,
            24623,
            27086,
            29794,
            32767
        };

        public ADPCM()
        {
            this.gAdpcmStat_valprev = 0;
            this.gAdpcmStat_index = 0;
        }

        /// <summary>
        /// The header index byte must be 0 to 88, because adpcm_decoder looks it up before any
        /// clamping. Example: header 01 00 05 gives predictor 256 and index 5, which is step 12.
        /// </summary>
        public void adpcm_Decoder(byte[] BufferIn, byte head_offset, int len, ref byte[] BufferOut)
        {
            ushort valprev = BufferIn[head_offset];
            valprev <<= 8;
            valprev |= BufferIn[head_offset + 1];
            this.gAdpcmStat_valprev = (short)valprev;
            this.gAdpcmStat_index = (sbyte)BufferIn[head_offset + 2];
            this.adpcm_decoder(BufferIn, (byte)(head_offset + 3), len, ref BufferOut);
        }

        /// <summary>
        /// len counts samples, not bytes. It reads ceil(len/2) bytes from offset, high nibble
        /// first, and writes 2*len bytes from BufferOut[0], which must be that long. bufferstep
        /// restarts on each call, so an odd len leaves the last byte's low nibble unused.
        /// </summary>
        public void adpcm_decoder(byte[] pIndata, byte offset, int len, ref byte[] BufferOut)
        {
            int outPos = 0;
            int inPos = offset;
            byte inputbuffer = 0;
            int valpred = this.gAdpcmStat_valprev;
            sbyte index = this.gAdpcmStat_index;
            ushort step = this.stepsizeTable[this.gAdpcmStat_index];
            bool bufferstep = false;
            while (len > 0)
            {
                byte delta;
                if (bufferstep)
                {
                    delta = (byte)(inputbuffer & 15);
                }
                else
                {
                    inputbuffer = pIndata[inPos++];
                    delta = (byte)(inputbuffer >> 4 & 15);
                }
                bufferstep = !bufferstep;
                index += this.indexTable[delta];
                if (index < 0)
                {
                    index = 0;
                }
                if (index > 88)
                {
                    index = 88;
                }
                byte sign = (byte)(delta & 8);
                delta = (byte)(delta & 7);
                // Uses the step from before this code's index change. Example with step 12 and
                // code 5: 12>>3 gives 1, bit 4 adds 12 and bit 1 adds 3, for 16. A predictor of
                // 256 becomes 272, written as bytes 0x10, 0x01, and the index goes 5+4=9, so the
                // next step is 17.
                int vpdiff = step >> 3;
                if ((delta & 4) != 0)
                {
                    vpdiff += step;
                }
                if ((delta & 2) != 0)
                {
                    vpdiff += step >> 1;
                }
                if ((delta & 1) != 0)
                {
                    vpdiff += step >> 2;
                }
                if (sign != 0)
                {
                    valpred -= vpdiff;
                }
                else
                {
                    valpred += vpdiff;
                }
                if (valpred > 32767)
                {
                    valpred = 32767;
                }
                else
                {
                    if (valpred < -32768)
                    {
                        valpred = -32768;
                    }
                }
                step = this.stepsizeTable[index];
                BufferOut[outPos++] = (byte)(valpred & 255);
                BufferOut[outPos++] = (byte)(valpred >> 8);
                len--;
            }
            this.gAdpcmStat_valprev = (short)valpred;
            this.gAdpcmStat_index = index;
        }
    }
}
