/*
 * SOAP extension that zips each outgoing message and unzips each incoming one. ChainStream swaps
 * the network stream for an in-memory buffer, so the serializer writes into _workStream and the
 * deserializer reads from it. ProcessMessage then moves data between that buffer and the real
 * stream at AfterSerialize (compress) and BeforeDeserialize (decompress). Both ends of a call must
 * use it, since the wire format is a zip archive.
 */
using System;
using System.IO;
using System.Web.Services;
using System.Web.Services.Protocols;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.Core;

namespace dormetro.tds.WS.Extension
{
    public class CompressExtension : SoapExtension
    {
        private Stream _workStream;
        private Stream _oldStream;
        private int _compressLevel;
        private static readonly int _DEFAULTLEVEL = 9;

        public override Stream ChainStream(Stream stream)
        {
            // The real stream is kept in _oldStream; the returned buffer is what the SOAP layer
            // uses from here on.
            this._oldStream = stream;
            this._workStream = new MemoryStream();
            return _workStream;
        }

        /// <summary>
        /// Used when the extension is configured for a whole service rather than by attribute, so
        /// the level is 9, the highest zip level.
        /// </summary>
        public override object GetInitializer(Type serviceType)
        {
            //if compresslevel is not specifed, the default level is used.
            return _DEFAULTLEVEL;
        }

        public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
        {
            //compress level specified is set.
            return ((CompressExtensionAttribute)attribute).CompressLevel;
        }

        public override void Initialize(object initializer)
        {
            // The initializer is one of the two boxed ints returned above, so the cast holds.
            this._compressLevel = (int)initializer;
        }

        /// <summary>
        ///if stream is to send out,compress the stream,if stream is to be received, decompress the stream.
        /// </summary>
        public override void ProcessMessage(SoapMessage message)
        {
            switch (message.Stage)
            {
                case SoapMessageStage.AfterSerialize:
                    //if stream is to be sent, compress it.
                    this.CompressStream();
                    break;

                case SoapMessageStage.BeforeDeserialize:
                    //if stream is to be read , decompress it.
                    this.DeCompressStream();
                    break;
            }
        }

        private void CompressStream()
        {
            // Rewinds the buffer the serializer just filled, so the whole message is copied into a
            // single entry named "compress".
            this._workStream.Position = 0;
            ZipOutputStream zipOS = new ZipOutputStream(this._oldStream);
            zipOS.SetLevel(this._compressLevel);
            byte[] bufferBys = new byte[0x1000];
            ZipEntry entry = new ZipEntry("compress");
            zipOS.PutNextEntry(entry);
            StreamUtils.Copy(this._workStream, zipOS, bufferBys);
            // Finish writes the zip trailer without closing _oldStream, which the SOAP layer still
            // owns.
            zipOS.Finish();
        }

        private void DeCompressStream()
        {
            ZipInputStream zipIS = new ZipInputStream(this._oldStream);
            ZipEntry zipEntry = null;
            byte[] arrBytes = new byte[0x1000];
            // Every entry is appended to the buffer in turn, so an archive with several entries
            // deserializes as their concatenation.
            while ((zipEntry = zipIS.GetNextEntry()) != null)
            {
                int readSize = 0;
                do
                {
                    readSize = zipIS.Read(arrBytes, 0, arrBytes.Length);
                    this._workStream.Write(arrBytes, 0, readSize);
                }
                while (readSize > 0);
            }
            // Rewound so the deserializer reads the unzipped message from its start.
            this._workStream.Position = 0;
        }
    }

}
