// Stand-in for the Kactus application server: serves ServiceReference.IKNmCalacWCF over net.tcp,
// answering from each request and from what earlier requests stored in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmCalacBD.ServiceReference;
namespace KactusServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KNmCalacWCF : IKNmCalacWCF
    {
        private static readonly Dictionary<string, List<object[]>> filas = new Dictionary<string, List<object[]>>();
        private static readonly Dictionary<string, object> parametros = new Dictionary<string, object>();
        private string usuario;
        private string empresa;

        private void ValidarSesion()
        {
            if (usuario == null)
            {
                throw new FaultException("Debe ingresar al sistema antes de usar el servidor de aplicaciones");
            }
        }
        private List<object[]> Filas(string ProviderName)
        {
            ValidarSesion();
            if (!filas.ContainsKey(ProviderName))
            {
                throw new FaultException("El proveedor " + ProviderName + " no existe");
            }
            return filas[ProviderName];
        }
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave no validos";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            return 0;
        }
        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = Convert.ToString(pDataIN[0]);
        }
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            if (!filas.ContainsKey(ProviderName))
            {
                filas[ProviderName] = new List<object[]>();
            }
            filas[ProviderName].AddRange(((object[])Delta).Cast<object[]>());
            ErrorCount = 0;
            return null;
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] registros = Filas(ProviderName).Take(Count == -1 ? int.MaxValue : Count).ToArray<object>();
            parametros[ProviderName] = Params;
            RecsOut = registros.Length;
            return registros;
        }
        public object AS_GetProviderNames()
        {
            ValidarSesion();
            return filas.Keys.ToArray<object>();
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            object valor;
            parametros.TryGetValue(ProviderName, out valor);
            return valor;
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Filas(ProviderName).FirstOrDefault(fila => Equals(fila[0], ((object[])Row)[0]));
        }
        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Filas(ProviderName).Where(fila => Data.Contains(fila[0])).ToArray<object>();
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            parametros[ProviderName] = Params;
        }
        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }
        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            Console.WriteLine("Salida del usuario " + usuario + " del programa " + pStCodProg);
        }
        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            string carpeta = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Programas");
            pDataOUT = pArrPrograma.Select(programa => (object)(System.IO.Path.Combine(carpeta, (string)programa) + " " + pStParams)).ToArray();
        }
        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Length;
        }
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0], usuario };
            return 0;
        }
    }

    // Mono's WCF ignores ServiceKnownType on synchronous operations: its serializers get object[] here.
    public class SerializadorConArreglos : System.ServiceModel.Description.DataContractSerializerOperationBehavior
    {
        public SerializadorConArreglos(System.ServiceModel.Description.OperationDescription operacion) : base(operacion)
        {
        }
        public override System.Runtime.Serialization.XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }).ToList());
        }
    }

    // Mono's WCF sends faults without RelatesTo, so the client never matches them to its request: they are built here.
    public class FallosConRelatesTo : System.ServiceModel.Dispatcher.IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return false;
        }
        public void ProvideFault(Exception error, System.ServiceModel.Channels.MessageVersion version, ref System.ServiceModel.Channels.Message fault)
        {
            if (OperationContext.Current != null)
            {
                fault = System.ServiceModel.Channels.Message.CreateMessage(version, System.ServiceModel.Channels.MessageFault.CreateFault(new FaultCode("Sender"), error.Message), null);
                fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
            }
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string direccion = "net.tcp://" + args[0] + "/" + args[1];
            ServiceHost host = new ServiceHost(typeof(KNmCalacWCF));
            System.ServiceModel.Description.ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmCalacWCF), new NetTcpBinding(SecurityMode.None), direccion);
            foreach (System.ServiceModel.Description.OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<System.ServiceModel.Description.DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConArreglos(operacion));
            }
            host.Open();
            foreach (System.ServiceModel.Dispatcher.ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(new FallosConRelatesTo());
            }
            Console.WriteLine("Servidor Kactus escuchando en " + direccion);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
