// Stand-in for the application server: the net.tcp framing and binary session encoding that the
// WCF client speaks with NetTcpBinding(SecurityMode.None), one Sesion per connection.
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
using System.Threading.Tasks;
using System.Xml;
using KNmCtresBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace KNmCtresServer
{
    /// <summary>
    /// Listens on 127.0.0.1 and answers each IKNmCtresWCF operation; a connection idle for more than
    /// the given seconds is closed, as the real server ends an inactive session.
    /// </summary>
    public class Servidor : IDisposable
    {
        private static readonly string Ns = typeof(IKNmCtresWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        private static readonly Dictionary<string, MethodInfo> Operaciones = typeof(IKNmCtresWCF).GetMethods().ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);
        private readonly TcpListener escucha;
        private readonly SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
        private readonly string usuario, clave;
        private readonly int inactividad;

        /// <summary>
        /// The port it listens on; the one the system gave when 0 was asked.
        /// </summary>
        public int Puerto => ((IPEndPoint)escucha.LocalEndpoint).Port;

        public Servidor(int puerto, string usuario, string clave, int inactividad)
        {
            this.usuario = usuario;
            this.clave = clave;
            this.inactividad = inactividad;
            conexion.Open();
            using (var comando = conexion.CreateCommand())
            {
                comando.CommandText = "CREATE TABLE PROGRAMAS(CODIGO TEXT PRIMARY KEY, RUTA TEXT);" +
                    "CREATE TABLE SALIDAS(PROGRAMA, USUARIO, EMPRESA, FECHA);" +
                    "CREATE TABLE RMT(ID INTEGER PRIMARY KEY, DATOS TEXT);";
                comando.ExecuteNonQuery();
            }
            escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var cliente = await escucha.AcceptTcpClientAsync();
                    _ = Task.Run(() => Atender(cliente));
                }
            });
        }

        /// <summary>
        /// Reads the framing records of one connection until End, or until it stays idle too long.
        /// </summary>
        private void Atender(TcpClient cliente)
        {
            var sesion = new Sesion(conexion, usuario, clave);
            var codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            var buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            cliente.ReceiveTimeout = inactividad * 1000;
            using (cliente)
            using (var flujo = cliente.GetStream())
            {
                try
                {
                    while (true)
                    {
                        switch (Leer(flujo, 1)[0])
                        {
                            case 0x00: Leer(flujo, 2); break;
                            case 0x01: case 0x03: Leer(flujo, 1); break;
                            case 0x02: Leer(flujo, LeerTamano(flujo)); break;
                            case 0x0C: flujo.WriteByte(0x0B); break;
                            case 0x06:
                                var pedido = codificador.ReadMessage(new ArraySegment<byte>(Leer(flujo, LeerTamano(flujo))), buffers);
                                var respuesta = codificador.WriteMessage(Responder(sesion, pedido), int.MaxValue, buffers);
                                flujo.WriteByte(0x06);
                                for (uint n = (uint)respuesta.Count; ; n >>= 7)
                                {
                                    flujo.WriteByte((byte)(n < 0x80 ? n : (n & 0x7F) | 0x80));
                                    if (n < 0x80) break;
                                }
                                flujo.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                                break;
                            case 0x07: flujo.WriteByte(0x07); return;
                            default: return;
                        }
                    }
                }
                catch (IOException)
                {
                    // Idle too long, or the client went away: the connection is closed.
                }
            }
        }

        private static byte[] Leer(Stream flujo, int cantidad)
        {
            var datos = new byte[cantidad];
            flujo.ReadExactly(datos);
            return datos;
        }

        /// <summary>
        /// A record size: 7 bits a byte, low bits first.
        /// </summary>
        private static int LeerTamano(Stream flujo)
        {
            int tamano = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int b = Leer(flujo, 1)[0];
                tamano |= (b & 0x7F) << desplazamiento;
                if (b < 0x80) return tamano;
            }
        }

        /// <summary>
        /// Calls the operation whose Action the request names and builds its reply, or a fault with
        /// the exception's message.
        /// </summary>
        private static Message Responder(Sesion sesion, Message pedido)
        {
            var version = pedido.Version;
            Message respuesta;
            try
            {
                var metodo = Operaciones[pedido.Headers.Action];
                if (sesion.Usuario == null && metodo.Name != nameof(IKNmCtresWCF.ProgramLogin) && metodo.Name != nameof(IKNmCtresWCF.BuscarFechaServidor))
                    throw new InvalidOperationException("Sesion no iniciada");
                var parametros = metodo.GetParameters();
                var valores = new object[parametros.Length];
                var lector = pedido.GetReaderAtBodyContents();
                lector.ReadStartElement(metodo.Name, Ns);
                foreach (var p in parametros.Where(p => !p.IsOut))
                {
                    lector.MoveToContent();
                    if (lector.IsStartElement(p.Name, Ns))
                        valores[p.Position] = Serializador(Tipo(p), p.Name).ReadObject(lector);
                }
                object resultado = metodo.Invoke(sesion, BindingFlags.DoNotWrapExceptions, null, valores, null);
                respuesta = Message.CreateMessage(version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Cuerpo(escritor =>
                {
                    escritor.WriteStartElement(metodo.Name + "Response", Ns);
                    if (metodo.ReturnType != typeof(void))
                        Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                    foreach (var p in parametros.Where(p => p.ParameterType.IsByRef))
                        Serializador(Tipo(p), p.Name).WriteObject(escritor, valores[p.Position]);
                    escritor.WriteEndElement();
                }));
            }
            catch (Exception ex)
            {
                respuesta = Message.CreateMessage(version, new FaultCode("Receiver"), ex.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        private static Type Tipo(ParameterInfo p) => p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;

        private static DataContractSerializer Serializador(Type tipo, string nombre) => new DataContractSerializer(tipo, nombre, Ns, new[] { typeof(object[]) });

        /// <summary>
        /// A reply body written by the given action.
        /// </summary>
        private class Cuerpo : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> escribir;

            public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true) => this.escribir = escribir;

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor) => escribir(escritor);
        }

        public void Dispose()
        {
            escucha.Stop();
        }
    }
}
