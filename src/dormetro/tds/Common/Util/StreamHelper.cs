/*
 * Copies a stream's content as text, decoding it with one encoding and re-encoding it with the
 * same one. It can rewind a seekable source before the copy and restore the source's position
 * afterward.
 */
using System.Text;
using System.IO;

namespace dormetro.tds.Common.Util
{
    public static class StreamHelper
    {
        public enum  StreamPositionState{
            Reset = 0,
            NoReset=1
        }

        public static void Copy(Stream from, Stream to)
        {
            Copy(from, to, Encoding.Default);
        }

        public static void Copy(Stream from, Stream to, Encoding streamEnCode)
        {
            // Seekable sources are read from the start and left where they were; others are read
            // from their current position.
            if (!from.CanSeek)
            {
                Copy(from, to, streamEnCode, StreamPositionState.NoReset);
            }
            else
            {
                Copy(from, to, streamEnCode, StreamPositionState.Reset);
            }
        }

        public static void Copy(Stream from, Stream to, StreamPositionState resetFlag)
        {
            Copy(from, to, Encoding.Default, resetFlag);
        }

        public static void Copy(Stream from, Stream to, Encoding streamEnCode, StreamPositionState resetFlag)
        {
            long lngOldFromPosition = 0;
            // Reset requires a seekable source, since it reads and sets Position.
            if (resetFlag == StreamPositionState.Reset)
            {
                lngOldFromPosition = from.Position;
                from.Position = 0;
            }
            // Neither reader nor writer is disposed, so both streams stay open, and the whole
            // content is held in memory as one string.
            TextReader tr = new StreamReader(from, streamEnCode);
            TextWriter tw = new StreamWriter(to, streamEnCode);

            tw.Write(tr.ReadToEnd());
            tw.Flush();

            if (resetFlag == StreamPositionState.Reset)
            {
                from.Position = lngOldFromPosition;
            }
        }

    }


}
