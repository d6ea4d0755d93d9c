// Plain stand-in for the application server that KNmFirre talks to; it is not that server. It
// hosts IBridgeContract on net.tcp://localhost:PORT/KNmFirreWCF, knows the users it is started
// with, and answers each session from what it receives and from what that session stored.
// Usage: mono KNmFirreWCF.exe PORT USER=PASSWORD [USER=PASSWORD ...]
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KNmFirreBD.ServiceReference;

namespace KNmFirreWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KNmFirreWCF : IBridgeContract
    {
        static Dictionary<string, string> usuarios = new Dictionary<string, string>();
        string usuario;
        string empresa = "";
        Dictionary<string, List<object>> proveedores = new Dictionary<string, List<object>>();

        static void Main(string[] args)
        {
            foreach (string par in args.Skip(1))
            {
                string[] partes = par.Split(new[] { '=' }, 2);
                usuarios[partes[0]] = partes[1];
            }
            string direccion = "net.tcp://localhost:" + args[0] + "/KNmFirreWCF";
            ServiceHost host = new ServiceHost(typeof(KNmFirreWCF));
            ServiceEndpoint punto = host.AddServiceEndpoint(typeof(IBridgeContract), new NetTcpBinding(SecurityMode.None), direccion);
            // Mono ignores [ServiceKnownType] on synchronous operations: object[] is given here.
            foreach (OperationDescription operacion in punto.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConArreglos(operacion));
            }
            host.Description.Behaviors.Add(new ManejadorDeFallas());
            host.Open();
            Console.WriteLine("KNmFirreWCF escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }

        string Usuario()
        {
            if (usuario == null)
                throw new FaultException("La sesion no ha ingresado");
            return usuario;
        }

        List<object> Filas(string ProviderName)
        {
            Usuario();
            List<object> filas;
            if (!proveedores.TryGetValue(ProviderName, out filas))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            return filas;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string clave;
            string nombre = pDataIN[0] as string;
            if (nombre != null && usuarios.TryGetValue(nombre, out clave) && clave == pDataIN[1] as string)
            {
                usuario = nombre;
                pDataOUT = new object[] { nombre };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave incorrectos: " + nombre;
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Usuario();
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Console.WriteLine("Salida de " + Usuario() + ": " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Usuario();
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "\\" + p + ".exe " + pStParams + " " + pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Usuario();
            return pDataIN.Sum(v => Convert.ToInt32(v));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Usuario();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[] { Usuario(), empresa, string.Join(" ", pDataIN) };
            pStError = "";
            return pDataIN.Length;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Usuario();
            if (!proveedores.ContainsKey(ProviderName))
                proveedores[ProviderName] = new List<object>();
            proveedores[ProviderName].AddRange((object[])Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object> filas = Filas(ProviderName);
            object[] leidas = filas.Take(Count < 0 ? filas.Count : Count).ToArray();
            RecsOut = leidas.Length;
            return leidas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return new object[] { Filas(ProviderName).Count }.Concat(Data).ToArray();
        }

        public object AS_GetProviderNames()
        {
            Usuario();
            return string.Join(",", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return new object[] { ProviderName, Filas(ProviderName).Count };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Filas(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = new object[] { CommandText, Filas(ProviderName).Count };
        }
    }

    /// <summary>
    /// Gives the serializer object[] as a known type, for values inside object parameters.
    /// </summary>
    class SerializadorConArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorConArreglos(OperationDescription operacion) : base(operacion) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    /// <summary>
    /// Builds the fault reply with RelatesTo set to the request's MessageId, without which the
    /// client never matches it to its request.
    /// </summary>
    class ManejadorDeFallas : IServiceBehavior, IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher despachador in host.ChannelDispatchers)
                despachador.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }
    }
}
