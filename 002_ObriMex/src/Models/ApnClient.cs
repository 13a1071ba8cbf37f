/*
 * Sends one fixed push notification over the binary Apple push gateway protocol and prints the
 * gateway's reply to the console. Send picks the sandbox or live host and certificate,
 * authenticates a TLS 1.2 client connection with that certificate, starts ReadThread on a
 * background task, writes one framed notification and closes the socket. ReadThread appends
 * whatever the gateway returns to _responseBytes under _locker until the stream ends.
 * PrintResponse, called from Send's finally block after a one-second wait, reads the same buffer
 * under the same lock to report the status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;

namespace ObriMex.Models
{
    public class ApnClient
    {
        /// <summary>
        /// Reply bytes are shared between the reader task and PrintResponse, which run on different
        /// threads, so every access goes through _locker.
        /// </summary>
        private readonly List<byte> _responseBytes = new List<byte>();
        private readonly object _locker = new object();

        // NEEDS CREDENTIALS SEPERATELY
        public void Send(bool isDevelopment)
        {
            int port = 2195;
            string host = string.Empty;
            string certificate = string.Empty;
            string certificatePassword = string.Empty;
            
            // isDevelopment selects the sandbox gateway with its certificate file; otherwise the
            // live gateway is used. Both use the same port.
            if (isDevelopment)
            {
                host = "gateway.sandbox.push.apple.com"; // Development or Test
                certificate = "SEp12Dev.p12";
                certificatePassword = "<DEV_CERTIFICATE_PASSWORD>";
            }
            else
            {
                host = "gateway.push.apple.com"; // Live
                certificate = "apple.p12";
                certificatePassword = "<CERTIFICATE_PASSWORD>";
            }

            // The certificate file is loaded by relative path. A missing file or wrong password
            // throws here, before any connection opens.
            var certificates = new X509Certificate2Collection(new X509Certificate2(certificate, certificatePassword));

            TcpClient client = new TcpClient(host, port);
            // The callback decides whether the gateway's certificate is accepted. The 5000 ms read
            // timeout applies until Send sets it to -1 (infinite) after authentication.
            SslStream sslStream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null)
            {
                ReadTimeout = 5000
            };

            try
            {
                // Presents the client certificate, allows only TLS 1.2 and checks revocation. An
                // authentication failure is printed, the socket is closed and nothing is sent;
                // other exceptions propagate to the caller.
                sslStream.AuthenticateAsClient(host, certificates, SslProtocols.Tls12, true);
            }
            catch (AuthenticationException ex)
            {
                Console.WriteLine(ex);
                client.Close();
                return;
            }

            // An infinite timeout lets the reader task block until the gateway replies or closes
            // the connection.
            sslStream.ReadTimeout = -1;

            // The reader starts before the write so that a reply sent right after the notification
            // is captured. The task is not awaited; Send relies on the sleeps below to give it
            // time.
            Task.Factory.StartNew(() => ReadThread(sslStream, client));

            try
            {
                var memoryStream = new MemoryStream();
                var writer = new BinaryWriter(memoryStream);

                // Frame layout is command 0, then a two-byte big-endian token length written as a
                // zero byte followed by the length byte, then the token bytes at two hex digits
                // per byte. BinaryWriter would write a short little-endian, which is why the bytes
                // are written separately.
                var deviceToken = ToByteArray("2CA9D80C8B9C85B6E3A62B0D1512853B055A57189EF14B3F29D506CDFD4817D7".ToUpper());
                writer.Write((byte)0); //command
                writer.Write((byte)0); //first byte of deviceId length
                writer.Write((byte)deviceToken.Length); //second byte of deviceId length
                writer.Write(deviceToken);

                //convert apns into json format
                var payload = "{\r\n\"aps\":\r\n" +
                              "{\r\n\"alert\":\"Password Reset\",\r\n\"badge\":0,\r\n\"sound\":\"default\",\r\n\"category\":\"" + "LorviLinActionCategorySecure" +
                              "\"" + "        \r\n},\r\n\"" +
                              "lorvilin" + "\":\"" + "UBMZVTYEAF" + "\"" + ",\r\n" +
                              "\"" + "bioauth" + "\" :\"" + "True" + "\"" + ",\r\n" +
                              "\"" + "location" + "\":\"" + "False" + "\"" + ",\r\n" +
                              "\"" + "passwordreset" + "\": \"" + "True" + "\"" +
                              "\r\n}";

                // The payload length is likewise two big-endian bytes with the high byte fixed at
                // zero. The (byte) cast keeps only the low eight bits of the UTF-8 count, so the
                // field matches the payload only while the payload stays at or under 255 bytes.
                writer.Write((byte)0); //payload byte length
                var payloadBytes = Encoding.UTF8.GetBytes(payload);
                writer.Write((byte)payloadBytes.Length);

                Encoding.UTF8.GetBytes(payload);
                writer.Write(payloadBytes);

                writer.Flush();

                var array = memoryStream.ToArray();
                // The whole frame goes out in one write. The one-second pause before closing
                // leaves the gateway time to answer on the still-open socket.
                sslStream.Write(array);
                sslStream.Flush();
                Thread.Sleep(1000);
                Console.WriteLine("Close");
                client.Close();
            }
            finally
            {
                // This runs even when writing throws, and the extra second gives ReadThread time
                // to store any reply before PrintResponse reads it.
                Thread.Sleep(1000);
                PrintResponse();
            }
        }

        /// <summary>
        /// A first reply byte of 8 is reported as failure, and the second byte is mapped to a
        /// status text; codes without a text, including 9, print an empty text. An empty buffer
        /// prints nothing, and any exception is written to the console instead.
        /// </summary>
        private void PrintResponse()
        {
            try
            {
                lock (_locker)
                {
                    if (_responseBytes.Count > 0)
                    {
                        Console.WriteLine(_responseBytes[0] == 8 ? "APN Failed" : "APN Success");
                        var error = string.Empty;
                        switch (_responseBytes[1])
                        {
                            case 0:
                                error = "No error";
                                break;
                            case 1:
                                error = "DROP|Processing error";
                                break;
                            case 2:
                                error = "DROP|Missing device token";
                                break;
                            case 3:
                                error = "DROP|Missing topic";
                                break;
                            case 4:
                                error = "DROP|Missing payload";
                                break;
                            case 5:
                                error = "DROP|Invalid token size";
                                break;
                            case 6:
                                error = "DROP|Invalid topic size";
                                break;
                            case 7:
                                error = "DROP|Invalid payload size";
                                break;
                            case 8:
                                error = "DROP_DELETE_PUSH_USER_DATA|Invalid token";
                                break;
                            case 9:
                                break;
                            case 10:
                                error = "Shutdown";
                                break;
                            case 255:
                                error = "Unknown";
                                break;
                        }

                        Console.WriteLine("Response: " + error);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        // String Token to Byte Token
        private static byte[] ToByteArray(string hexString)
        {
            // Converts two hex digits per byte, padding an odd-length string with a leading zero,
            // so "ABC" becomes "0ABC" and yields 0x0A, 0xBC. Null gives null, and a non-hex
            // character throws FormatException from Convert.ToByte.
            if (hexString == null)
            {
                return null;
            }

            if (hexString.Length % 2 == 1)
            {
                hexString = '0' + hexString;
            }

            var returnBytes = new byte[hexString.Length / 2];
            for (var i = 0; i < returnBytes.Length; i++)
            {
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }

            return returnBytes;
        }

        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslpolicyerrors)
        {
            // Accepts the gateway's certificate only when the default platform validation reported
            // no policy errors.
            return sslpolicyerrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Runs on the task started by Send. It reads up to 1024 bytes at a time and appends them
        /// under _locker, pausing a second between reads. A zero-byte read or any read exception is
        /// treated as the connection closing: the loop ends and the stream and client are disposed.
        /// </summary>
        private void ReadThread(SslStream sslStream, TcpClient client)
        {
            var buffer = new byte[1024];
            try
            {
                sslStream.ReadTimeout = -1;
                while (true)
                {
                    int numberOfBytesRead;
                    try
                    {
                        numberOfBytesRead = sslStream.Read(buffer, 0, buffer.Length);
                    }
                    catch (Exception ex)
                    {
                        numberOfBytesRead = 0;
                        Console.WriteLine($"connection closed: {ex}");
                    }

                    if (numberOfBytesRead == 0)
                    {
                        Console.WriteLine("connection closed");
                        try
                        {
                            client.Close();
                            sslStream.Dispose();
                            client.Dispose();
                            break;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"error closing tcp: {ex}");
                            break;
                        }
                    }

                    lock (_locker)
                    {
                        _responseBytes.AddRange(buffer.Take(numberOfBytesRead));
                    }

                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Unlike ToByteArray, this rejects odd-length input instead of padding it. Null, empty or
        /// odd-length input, or a non-hex pair, all return null: "0aFF" gives 0x0A, 0xFF, but "ABC"
        /// gives null.
        /// </summary>
        public static byte[] HexStringToByteArray(string hexString)
        {
            try
            {
                if (InappropiateLength(hexString))
                {
                    return null;
                }
                var numOfBytes = hexString.Length / 2;
                var bytes = new byte[numOfBytes];
                for (var i = 0; i < numOfBytes; i++)
                {
                    bytes[i] = byte.Parse(hexString.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
                }
                return bytes;
            }
            catch (Exception)
            {
                Console.WriteLine("Failure in HexStringToByteArray");
                return null;
            }
        }

        private static bool InappropiateLength(string hexString)
        {
            // True for empty or odd length. A null string throws here, and the caller's catch
            // turns that into a null result.
            return hexString.Length == 0 || hexString.Length % 2 != 0;
        }
    }
}
