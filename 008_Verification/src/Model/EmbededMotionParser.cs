/*
 * Decodes one frame of motion data in which each uint carries one byte in its low 8 bits.
 * DataParse reads a flag and a count, and when the flag is nonzero it unpacks a bit mask into the
 * packed words, one byte per cell and a four-byte-per-cell overlay. It then reads the box records
 * that follow. GetData hands out the results, and ExecuteString turns the packed words of the last
 * parse into a log, so DataParse must run before either.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Verification.Common;
using static Verification.Common.CommonDrawFunc;

namespace Verification.Model
{
    public class EmbededMotionParser : ICommand
    {
        /// <summary>
        /// Boxes from the most recent DataParse; each call replaces the list.
        /// </summary>
        public List<FrameItem> obj;

        private ConfigParser _configParser;
        /// <summary>
        /// Overlay with four bytes per mask cell, or null when the last frame's flag was zero.
        /// </summary>
        public byte[] map;

        /// <summary>
        /// Packed mask words, 16 cells per word, least significant bit first. A frame with a zero
        /// flag does not clear this, so it keeps the words of the last frame that carried a map.
        /// </summary>
        ushort[] tempmap;

        /// <summary>
        /// Written as the first log line and used as the stem of the log file name.
        /// </summary>
        public string prefix = "";
        /// <summary>
        /// Map size in cells; changed to 160x90 by DataParse when the frame size does not fit the
        /// 80x60 ratio, and set back to 80x60 when it does.
        /// </summary>
        private int mapwidth = 80;

        private int mapheight = 60;

        public EmbededMotionParser(ConfigParser configParser)
        {
            this._configParser = configParser;
        }



        /// <summary>
        /// Passes the packed words, not the expanded cells, to LogFormatter along with the current
        /// map width. It relies on DataParse having filled tempmap at least once.
        /// </summary>
        public override int ExecuteString(ref string log, ref string fileName)
        {
            log = prefix + "\n";
            LogFormatter converter = new LogFormatter();
            log += converter.FormatLog<UInt16>(tempmap, mapwidth);
            log += "\n";
            fileName = prefix + "_log.csv";
            return 0;
        }

        public override int ExecuteStringAttribute(ref string _logheader)
        {
            _logheader = "";
            return 0;
        }

        /// <summary>
        /// Frame layout, counted in uint entries: a 2-byte flag, a 2-byte count, the packed mask
        /// when the flag is nonzero, then a box count and 10-byte box records. The width and height
        /// are used only to choose the mask size.
        /// </summary>
        public int DataParse(uint[] dataIn,int width, int height)
        {
            int i = 0;
            int offset = 0;

            int flag = 0;
            int cnt = 0;
            // The count read here is overwritten by the box count read after the fixed skip.
            flag = DataConvert(dataIn, ref i, 2);
            cnt = DataConvert(dataIn, ref i, 2);

            System.Diagnostics.Trace.TraceInformation("flag = {0}, cnt = {1}, len = {2}", flag.ToString(), cnt.ToString(), dataIn.Length.ToString());
            
            if (flag != 0)
            {
                // The mask is read through its own cursor, so i stays just past the header.
                offset = i;

                mapwidth = 80;
                mapheight = 60;
                // Integer arithmetic: 320x240 gives 320/80*60 = 240, so the map stays 80x60.
                // 640x360 gives 480, which is not 360, so it becomes 160x90.
                if ((width / mapwidth * mapheight) != height)
                {
                    mapwidth = 160;
                    mapheight = 90;
                }
                // 80x60 gives 4800/16 = 300 words, and 160x90 gives 900 words. Each word is read
                // as two bytes.
                tempmap = new UInt16[mapwidth * mapheight / 8 / 2];
                for (int itr = 0 ; itr < tempmap.Length; itr ++)
                    tempmap[itr]=(ushort)DataConvert(dataIn, ref offset, 2);
                // Each word expands into 16 cells, bit 0 first, with 255 for a set bit and 0
                // otherwise.
                byte[] bordergen = new byte[tempmap.Length * 8 * 2];
                int orin = 0;
                for (int x = 0; x < tempmap.Length; x ++)
                {
                    bordergen[orin++] = (byte)(((tempmap[x] >> (0)) & (1)) != 0 ? 255 : 0);
                    bordergen[orin++] = (byte)(((tempmap[x] >> (1)) & (1)) != 0 ? 255 : 0);
                    bordergen[orin++] = (byte)(((tempmap[x] >> (2)) & (1)) != 0 ? 255 : 0);
                    bordergen[orin++] = (byte)(((tempmap[x] >> (3)) & (1)) != 0 ? 255 : 0);
                    bordergen[orin++] = (byte)(((tempmap[x] >> (4)) & (1)) != 0 ? 255 : 0);
                    bordergen[orin++] = (byte)(((tempmap[x] >> (5)) & (1)) != 0 ? 255 : 0);
                    bordergen[orin++] = (byte)(((tempmap[x] >> (6)) & (1)) != 0 ? 255 : 0);
                    bordergen[orin++] = (byte)(((tempmap[x] >> (7)) & (1)) != 0 ? 255 : 0);
                    bordergen[orin++] = (byte)(((tempmap[x] >> (8)) & (1)) != 0 ? 255 : 0);
                    bordergen[orin++] = (byte)(((tempmap[x] >> (9)) & (1)) != 0 ? 255 : 0);
                    bordergen[orin++] = (byte)(((tempmap[x] >> (10)) & (1)) != 0 ? 255 : 0);
                    bordergen[orin++] = (byte)(((tempmap[x] >> (11)) & (1)) != 0 ? 255 : 0);
                    bordergen[orin++] = (byte)(((tempmap[x] >> (12)) & (1)) != 0 ? 255 : 0);
                    bordergen[orin++] = (byte)(((tempmap[x] >> (13)) & (1)) != 0 ? 255 : 0);
                    bordergen[orin++] = (byte)(((tempmap[x] >> (14)) & (1)) != 0 ? 255 : 0);
                    bordergen[orin++] = (byte)(((tempmap[x] >> (15)) & (1)) != 0 ? 255 : 0);

                }
                orin = 0;
                // Cells that are zero keep the array's default zeros. Only set cells get the bytes
                // 255, 0, 255, 255.
                map = new byte[bordergen.Length * 4];
                for (int i_ter =0; i_ter < map.Length ; i_ter += 4)
                {
                    byte bg = bordergen[orin++];
                    if (bg != 0)
                    {
                        map[i_ter] = 255;
                        map[i_ter+1] = 0;
                        map[i_ter+2] = 255;
                        map[i_ter+3] = 255;
                    }
                }
            }
            else
            {
                map = null;
            }

            // The box section starts at a fixed 1800 entries past the header, whichever map size
            // was chosen. That is 900 two-byte words, the 160x90 mask size.
            i += 1800;
            cnt = DataConvert(dataIn, ref i, 2);
            obj = new List<FrameItem>();
            for (int i_ter =0 ; i_ter < cnt; i_ter ++)
            {
                FrameItem tempcoord = new FrameItem();
                tempcoord.X = DataConvert(dataIn, ref i, 2);
                tempcoord.Y = DataConvert(dataIn, ref i, 2);
                tempcoord.Width = DataConvert(dataIn, ref i, 2);
                tempcoord.Height = DataConvert(dataIn, ref i, 2);
                tempcoord.classtype = DataConvert(dataIn, ref i, 1);
                tempcoord.conf = DataConvert(dataIn, ref i, 1);

                // The class byte indexes _mlinfo directly, so every class value in the data needs
                // an entry there.
                tempcoord.Colorbgr = _configParser._mlinfo[tempcoord.classtype].colorbgr;
                tempcoord.type = _configParser._mlinfo[tempcoord.classtype].strname;
                tempcoord.showconf = _configParser._mlinfo[tempcoord.classtype].showconf;
                tempcoord.fontsize = _configParser._miscsetting._mlfont;

                obj.Add(tempcoord);
            }

            // Nonzero when the frame carried a map: the caller logs the frame, whose log is the map.
            return flag;
        }

        /// <summary>
        /// Little-endian read from the low byte of each entry: {0x34, 0x12} with numbyte 2 gives
        /// 0x1234. It then moves offset past the bytes it consumed.
        /// </summary>
        private int DataConvert(uint[] dataIn, ref int offset, int numbyte)
        {
            int shift = 0;
            int i = 0;

            for (i = 0; i < numbyte; i++)
            {
                shift += (byte)(dataIn[offset + i]) << (byte)(8 * i);
            }
            offset += numbyte;

            return shift;
        }


        /// <summary>
        /// The flag argument is not used; this always returns the list from the last DataParse.
        /// </summary>
        public List<FrameItem> GetData(int flag)
        {
            return obj;
        }

        public byte[] GetData()
        {
            return map;
        }
    }
}
