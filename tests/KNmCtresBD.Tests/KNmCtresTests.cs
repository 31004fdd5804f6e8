using System.Net;
using System.Net.Sockets;
using KNmCtresBD;
using Xunit;

namespace KNmCtresBD.Tests
{
    public class KNmCtresTests
    {
        [Fact]
        public void ProgramLogin_SinServidor_DevuelveCeroConElError()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string puerto = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            IKNmCtres cliente = new KNmCtres();
            cliente.Set_Appserver("127.0.0.1", puerto);

            int codigo = cliente.ProgramLogin(new object[] { "ana", "clave" }, out _, out string error);

            Assert.Equal(0, codigo);
            Assert.Contains(puerto, error);
        }
    }
}
