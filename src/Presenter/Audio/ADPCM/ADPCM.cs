namespace Presenter.Audio.ADPCM
{
    internal class ADPCM
    {
        private short gAdpcmStat_valprev;
        private sbyte gAdpcmStat_index;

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

        public void adpcm_Decoder(byte[] BufferIn, byte head_offset, int len, ref byte[] BufferOut)
        {
            ushort num = (ushort)BufferIn[(int)head_offset];
            num <<= 8;
            num |= (ushort)BufferIn[(int)(head_offset + 1)];
            this.gAdpcmStat_valprev = (short)num;
            this.gAdpcmStat_index = (sbyte)BufferIn[(int)(head_offset + 2)];
            this.adpcm_decoder(BufferIn, (byte)(head_offset + 3), len, ref BufferOut);
        }

        public void adpcm_decoder(byte[] pIndata, byte offset, int len, ref byte[] BufferOut)
        {
            int b = 0;
            int b2 = offset;
            byte b4 = 0;
            int num = (int)this.gAdpcmStat_valprev;
            sbyte newValue = this.gAdpcmStat_index;
            ushort num2 = this.stepsizeTable[(int)this.gAdpcmStat_index];
            bool flag = false;
            while (len > 0)
            {
                byte b3;
                if (flag)
                {
                    b3 = (byte)(b4 & 15);
                }
                else
                {
                    b4 = pIndata[(int)(b2++)];
                    b3 = (byte)(b4 >> 4 & 15);
                }
                flag = !flag;
                newValue += (sbyte)this.indexTable[(int)b3];
                if ((int)newValue < 0)
                {
                    newValue = 0;
                }
                if ((int)newValue > 88)
                {
                    newValue = 88;
                }
                byte b5 = (byte)(b3 & 8);
                b3 = (byte)(b3 & 7);
                int num3 = (int)(num2 >> 3);
                if (((int)b3 & 4) != 0)
                {
                    num3 += (int)num2;
                }
                if (((int)b3 & 2) != 0)
                {
                    num3 += (int)(num2 >> 1);
                }
                if (((int)b3 & 1) != 0)
                {
                    num3 += (int)(num2 >> 2);
                }
                if (b5 != 0)
                {
                    num -= num3;
                }
                else
                {
                    num += num3;
                }
                if (num > 32767)
                {
                    num = 32767;
                }
                else
                {
                    if (num < -32768)
                    {
                        num = -32768;
                    }
                }
                num2 = this.stepsizeTable[(int)newValue];
                BufferOut[(int)(b++)] = (byte)(num & 255);
                BufferOut[(int)(b++)] = (byte)(num >> 8);
                len--;
            }
            this.gAdpcmStat_valprev = (short)num;
            this.gAdpcmStat_index = newValue;
        }
    }
}
