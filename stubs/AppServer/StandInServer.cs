// Stand-in for the application server: speaks net.tcp (the .NET Message Framing records over a
// TcpListener, messages in the WCF client package's binary session encoding) and dispatches each
// message onto a GatewayService, one per session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Xml;
using Kactus.Gateway.ServiceReference;

namespace AppServer
{
    public class StandInServer
    {
        private const string Ns = "http://kactus";
        private static readonly BufferManager Buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
        private readonly List<TcpClient> sessions = new List<TcpClient>();
        private TcpListener listener;

        /// <summary>Open sessions.</summary>
        public int Sessions
        {
            get { lock (sessions) return sessions.Count; }
        }

        /// <summary>Listens on the loopback address at port (0 for a free one) and returns the port.</summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            TcpListener current = listener;
            new Thread(() => Accept(current)) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>Stops listening and drops every open session.</summary>
        public void Stop()
        {
            listener.Stop();
            lock (sessions)
            {
                sessions.ForEach(client => client.Close());
                sessions.Clear();
            }
        }

        private void Accept(TcpListener current)
        {
            try
            {
                while (true)
                {
                    TcpClient client = current.AcceptTcpClient();
                    lock (sessions) sessions.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            Stream stream = client.GetStream();
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            GatewayService service = new GatewayService();
            try
            {
                while (true)
                {
                    switch (stream.ReadByte())
                    {
                        // The version, mode, encoding and via values are read and ignored here. A
                        // WCF net.tcp listener checks them and answers an unsupported one with a
                        // fault record.
                        case 0x00: stream.ReadExactly(new byte[2]); break; // version
                        case 0x01: case 0x03: stream.ReadByte(); break; // mode, known encoding
                        case 0x02: stream.ReadExactly(new byte[ReadSize(stream)]); break; // via
                        case 0x0C: stream.WriteByte(0x0B); break; // preamble end: acknowledged
                        case 0x06: // sized envelope
                            byte[] payload = new byte[ReadSize(stream)];
                            stream.ReadExactly(payload);
                            Message request = encoder.ReadMessage(new ArraySegment<byte>(payload), Buffers);
                            ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(service, request), int.MaxValue, Buffers);
                            stream.WriteByte(0x06);
                            WriteSize(stream, reply.Count);
                            stream.Write(reply.Array, reply.Offset, reply.Count);
                            break;
                        case 0x07: // end
                            lock (sessions) sessions.Remove(client);
                            stream.WriteByte(0x07);
                            return;
                        default: // closed, or a record this stand-in does not speak
                            return;
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                lock (sessions) sessions.Remove(client);
                client.Close();
            }
        }

        private static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                size |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    return size;
            }
        }

        private static void WriteSize(Stream stream, int size)
        {
            for (; size > 0x7F; size >>= 7)
                stream.WriteByte((byte)(size & 0x7F | 0x80));
            stream.WriteByte((byte)size);
        }

        private static Message Dispatch(GatewayService service, Message request)
        {
            Message reply;
            try
            {
                // If no operation matches the action, First throws and the reply is this stub's
                // own fault. A WCF service answers with an ActionNotSupported fault instead.
                MethodInfo method = typeof(IGatewayService).GetMethods()
                    .First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == request.Headers.Action);
                Type[] known = method.GetCustomAttributes<ServiceKnownTypeAttribute>().Select(a => a.Type).ToArray();
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = new object[parameters.Length];

                XmlDictionaryReader body = request.GetReaderAtBodyContents();
                body.ReadStartElement(method.Name, Ns);
                while (body.MoveToContent() == XmlNodeType.Element)
                {
                    ParameterInfo parameter = parameters.First(p => p.Name == body.LocalName);
                    args[parameter.Position] = Serializer(parameter.ParameterType, parameter.Name, known).ReadObject(body);
                }
                Console.WriteLine(method.Name + " " + Show(parameters.Where(p => !p.IsOut).Select(p => args[p.Position]).ToArray()));
                if (!service.LoggedIn && method.Name != nameof(IGatewayService.ProgramLogin))
                    throw new InvalidOperationException("La sesión no ha iniciado: ingrese primero con ProgramLogin");
                object result = method.Invoke(service, BindingFlags.DoNotWrapExceptions, null, args, null);

                MemoryStream buffer = new MemoryStream();
                using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateTextWriter(buffer, Encoding.UTF8, false))
                {
                    writer.WriteStartElement(method.Name + "Response", Ns);
                    if (method.ReturnType != typeof(void))
                        Serializer(method.ReturnType, method.Name + "Result", known).WriteObject(writer, result);
                    foreach (ParameterInfo parameter in parameters.Where(p => p.ParameterType.IsByRef))
                        Serializer(parameter.ParameterType, parameter.Name, known).WriteObject(writer, args[parameter.Position]);
                    writer.WriteEndElement();
                }
                buffer.Position = 0;
                string replyAction = method.GetCustomAttribute<OperationContractAttribute>().ReplyAction;
                reply = Message.CreateMessage(request.Version, replyAction, XmlDictionaryReader.CreateTextReader(buffer, XmlDictionaryReaderQuotas.Max));
            }
            catch (Exception ex)
            {
                // The fault carries the exception's own message. A WCF service sends that text
                // only when IncludeExceptionDetailInFaults is on; by default it sends a generic
                // fault message.
                reply = Message.CreateMessage(request.Version, new FaultCode("Receiver"), ex.Message, request.Headers.Action + "Fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        private static DataContractSerializer Serializer(Type type, string name, Type[] known)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, known);
        }

        private static string Show(object value)
        {
            if (value is object[] items)
                return "[" + string.Join(", ", items.Select(Show)) + "]";
            return value == null ? "null" : value.ToString();
        }
    }
}
