/*
 * Frames messages for the socket transport and reads them back. The frame begins with five ints in
 * the machine's byte order: the total length, then the lengths of the address, worker type,
 * causality context and content. The four payloads follow in the same order, so both sides must
 * keep this order. Instead of throwing, the writer logs and returns null on bad input, and the
 * reader returns null on any malformed or short frame.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using DalviNor.Contracts.Logging;
using DalviNor.Contracts.Security;
using DalviNor.Contracts.Transport;
using CausalityContext=DalviNor.Contracts.Messaging.CausalityContext;
using MessagingAlvaliaMessage=DalviNor.Contracts.Transport.AlvaliaMessage;

namespace DalviNor.Transport.Sockets
{
    class TransferHelper
    {

        /// <summary>
        /// Size of an int in bytes, that is 4, used for every length header.
        /// </summary>
        private static readonly int IntByteLength = BitConverter.GetBytes(1).Length;
        /// <summary>
        /// Caps the buffer used for each read, however large the payload.
        /// </summary>
        private const int ReadChunkSize = 64 * 1024;
        private readonly IAlvaliaLogger log;

        public TransferHelper()
        {
            log = AlvaliaLoggerFactory.CreateInstance(GetType());
        }

        public byte[] Convert(MessagingAlvaliaMessage msg, string localAddress)
        {
            try
            {
                // Both the address and the content are required; the worker type and causality
                // context may be missing and are then written with length 0.
                if (String.IsNullOrEmpty(localAddress))
                {
                    log.Error("Error converting AlvaliaMessage to byte[]: Address is empty!");
                    return null;
                }
                byte[] adrBytes = Encoding.UTF8.GetBytes(localAddress);
                if (msg.Content == null || msg.Content.Length == 0)
                {
                    log.Error("Error converting AlvaliaMessage to byte[]: Content is null!");
                    return null;
                }
                int xamlLength = msg.Content.Length;
                int msgContextLength = msg.CausalityContext != null ? msg.CausalityContext.Length : 0;
                byte[] workerTypeBytes = null;
                int workerTypeLength = 0;
                if (!String.IsNullOrEmpty(msg.ContentInfo))
                {
                    workerTypeBytes = Encoding.UTF8.GetBytes(msg.ContentInfo);
                    workerTypeLength = workerTypeBytes.Length;
                }
                MemoryStream transferStream = new MemoryStream();
                // The total counts the four payloads plus the four headers after it, not itself.
                // Example: a 3-byte address and 10-byte content with no worker type or context
                // give 3+10+16 = 29, and a 33-byte frame.
                byte[] tempLength = BitConverter.GetBytes(adrBytes.Length + msgContextLength + xamlLength +
                                                              workerTypeLength + 4 * IntByteLength);
                transferStream.Write(tempLength, 0, tempLength.Length); //4 byte msg length

                tempLength = BitConverter.GetBytes(adrBytes.Length);  //4 byte address length
                transferStream.Write(tempLength, 0, tempLength.Length); //(without other headers)

                tempLength = BitConverter.GetBytes(workerTypeLength); //4 byte workertype length
                transferStream.Write(tempLength, 0, tempLength.Length);

                tempLength = BitConverter.GetBytes(msgContextLength);  //4 byte messageContext length
                transferStream.Write(tempLength, 0, tempLength.Length);

                tempLength = BitConverter.GetBytes(xamlLength);    //4 byte xaml length
                transferStream.Write(tempLength, 0, tempLength.Length);

                transferStream.Write(adrBytes, 0, adrBytes.Length); //4+xx byte receiver address

                if (workerTypeBytes != null && workerTypeBytes.Length > 0)
                {
                    transferStream.Write(workerTypeBytes, 0, workerTypeBytes.Length); //4+xx byte workertype
                }

                if (msg.CausalityContext != null && msg.CausalityContext.Length > 0)
                {
                    transferStream.Write(msg.CausalityContext, 0, msg.CausalityContext.Length); //5+xx byte msgContext
                }
                transferStream.Write(msg.Content, 0, msg.Content.Length); //6+xx byte xaml
                return transferStream.ToArray();
            }
            catch (Exception e)
            {
                log.Error("Error converting AlvaliaMessage to byte[]", e);
                return null;
            }
        }

        public MessagingAlvaliaMessage Convert(BinaryReader stream, out string remoteAddress,
                                           Action handleEmptyData, Action<Exception> handleError)
        {
            remoteAddress = null;
            try
            {
                byte[] data;
                // A read of zero bytes means the peer has closed the connection. Each length is read
                // whole, even when the network delivers it in pieces.
                int gesamtLen = ReadData(stream, IntByteLength, out data);
                if (gesamtLen == 0)
                {
                    handleEmptyData();
                    return null;
                }
                // The stream ended partway through the total length; the frame is dropped without
                // calling either handler.
                if (gesamtLen != IntByteLength) return null;
                int dataLen = BitConverter.ToInt32(data, 0);

                //read addressLength
                if (ReadData(stream, IntByteLength, out data) != IntByteLength) return null;
                int adrLen = BitConverter.ToInt32(data, 0);
                //read workerTypeLength
                if (ReadData(stream, IntByteLength, out data) != IntByteLength) return null;
                int workerTypeLen = BitConverter.ToInt32(data, 0);
                //read messageContextLength
                if (ReadData(stream, IntByteLength, out data) != IntByteLength) return null;
                int msgContextLen = BitConverter.ToInt32(data, 0);
                //read messageLength
                if (ReadData(stream, IntByteLength, out data) != IntByteLength) return null;
                int xamlLen = BitConverter.ToInt32(data, 0);

                // Rejects negative lengths and any frame whose parts do not add up to the total;
                // long arithmetic keeps large lengths from overflowing. Example: lengths 3, 0, 0
                // and 10 must match a total of 29.
                if (adrLen < 0 || workerTypeLen < 0 || msgContextLen < 0 || xamlLen < 0 ||
                    (long)adrLen + workerTypeLen + msgContextLen + xamlLen + 4L * IntByteLength != dataLen)
                {
                    return null;
                }

                string adr = null;
                string workerType = null;

                //read address
                byte[] adrBytes;
                int readLen = ReadData(stream, adrLen, out adrBytes);
                if (readLen != adrLen) return null;
                // An empty address leaves adr null, and so remoteAddress as well.
                if (readLen > 0)
                {
                    adr = Encoding.UTF8.GetString(adrBytes, 0, adrBytes.Length);
                }

                //read workerType
                byte[] workerTypeBytes;
                readLen = ReadData(stream, workerTypeLen, out workerTypeBytes);
                if (readLen != workerTypeLen) return null;
                if (readLen > 0)
                {
                    workerType = Encoding.UTF8.GetString(workerTypeBytes, 0, workerTypeBytes.Length);
                }

                //read messageContext
                byte[] msgContextBytes;
                // A zero context length yields null bytes, so CausalityContext is null on the
                // returned message.
                readLen = ReadData(stream, msgContextLen, out msgContextBytes);
                if (readLen != msgContextLen) return null;

                //read actual message
                byte[] messageBytes;
                readLen = ReadData(stream, xamlLen, out messageBytes);
                if (readLen != xamlLen) return null;

                // remoteAddress is set only once the whole frame has been read.
                remoteAddress = adr;

                return new MessagingAlvaliaMessage
                    {
                        ContentInfo = workerType,
                        CausalityContext = msgContextBytes,
                        Content = messageBytes
                    };
            }
            catch (Exception e)
            {
                // Exceptions from reading go to handleError, and the method then returns null.
                handleError(e);
            }
            
            return null;
        }

        /// <summary>
        /// Reads until gesamtLen bytes arrive or Read returns 0, and returns the count actually
        /// read; content holds exactly those bytes. Example: 100000 bytes are read as up to 65536
        /// and then the remaining 34464. A zero or negative length gives 0 and null content.
        /// </summary>
        private static int ReadData(BinaryReader stream, int gesamtLen, out byte[] content)
        {
            if (gesamtLen <= 0)
            {
                content = null;
                return 0;
            }
            using (MemoryStream buffer = new MemoryStream())
            {
                byte[] chunk = new byte[Math.Min(gesamtLen, ReadChunkSize)];
                int len = 0;
                while (len < gesamtLen)
                {
                    int gelesen = stream.Read(chunk, 0, Math.Min(chunk.Length, gesamtLen - len));
                    if (gelesen <= 0)
                    {
                        break;
                    }
                    buffer.Write(chunk, 0, gelesen);
                    len += gelesen;
                }
                content = buffer.ToArray();
                return len;
            }
        }

    }
}
