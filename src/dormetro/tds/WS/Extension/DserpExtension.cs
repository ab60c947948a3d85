/*
 * Hooks an ASMX SOAP extension into the message stream. ChainStream swaps the transport stream for
 * a memory buffer, and ProcessMessage moves data between the two at the right stage. Outgoing XML
 * is copied from the buffer to the transport after serialization. Incoming XML is copied from the
 * transport into the buffer before deserialization.
 */
using System;
using System.Web.Services.Protocols;
using System.Web.Services.Configuration;
using System.IO;

namespace dormetro.tds.WS.Extension
{
    public class DserpExtension : SoapExtension
    {
        /// <summary>
        /// The stream handed in by the framework; newStream is the buffer that the serializer
        /// writes to and the deserializer reads from instead.
        /// </summary>
        private Stream oldStream;
        private Stream newStream;

        public override Stream ChainStream(Stream stream)
        {
            oldStream = stream;
            newStream = new MemoryStream();
            return newStream;
        }

        public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
        {
            return null;
        }

        public override object GetInitializer(Type WebServiceType)
        {
            return null;
        }

        public override void Initialize(object initializer)
        {

        }

        public override void ProcessMessage(SoapMessage message)
        {
            // Only these two stages carry data; the other two do nothing, and any other stage
            // value throws.
            switch (message.Stage)
            {
                case SoapMessageStage.BeforeSerialize:
                    break;
                case SoapMessageStage.AfterSerialize:
                    this.WriteOutput(message);
                    break;
                case SoapMessageStage.BeforeDeserialize:
                    WriteInput(message);
                    break;
                case SoapMessageStage.AfterDeserialize:
                    break;
                default:
                    throw new Exception("invalid stage");
            }
        }

        /// <summary>
        /// The serializer leaves the buffer positioned at its end, so it is rewound before the
        /// copy; otherwise nothing would reach the transport.
        /// </summary>
        public void ChangeXMLToDserp(SoapMessage message)
        {
            // No DSERP format is defined, so the hooks pass the XML on unchanged.
            newStream.Position = 0;
            newStream.CopyTo(oldStream);
        }

        public void ChangeXMLToSoap(SoapMessage message)
        {
            oldStream.CopyTo(newStream);
            // Rewinding lets the deserializer read the copied message from its start.
            newStream.Position = 0;
        }
 
        public void WriteOutput(SoapMessage message)
        {
            //将XML转换为DSERP

            ChangeXMLToDserp(message);
        }

        public void WriteInput(SoapMessage message)
        {
            ChangeXMLToSoap(message);
        }

    }
}
