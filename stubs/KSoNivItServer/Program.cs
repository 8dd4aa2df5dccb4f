// Stand-in for the application server that implements IKSoNivItWCF, which can't be had here.
// Hosted by Mono on this machine's loopback: KSoNivItServer.exe PORT NAME. Its answers are worked
// out from each call's input; providers live in memory, shared by all sessions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using KSoNivItBD.ServiceReference;

namespace KSoNivItServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KSoNivItService : IKSoNivItWCF
    {
        static readonly Dictionary<string, List<object>> Rows = new Dictionary<string, List<object>>();
        static readonly Dictionary<string, object> Params = new Dictionary<string, object>();
        string user;

        /// <summary>Prints the call and refuses it while the session has not logged in.</summary>
        void Call(string name)
        {
            Console.WriteLine(name);
            if (user == null)
                throw new FaultException("Sesión no iniciada: " + name);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates " + ProviderName);
            lock (Rows)
            {
                if (!Rows.ContainsKey(ProviderName))
                    Rows[ProviderName] = new List<object>();
                Rows[ProviderName].Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords " + ProviderName);
            lock (Rows)
            {
                if (!Rows.ContainsKey(ProviderName))
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                object[] records = Rows[ProviderName].Take(Count >= 0 ? Count : int.MaxValue).ToArray();
                KSoNivItService.Params[ProviderName] = Params;
                RecsOut = records.Length;
                return records;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest " + ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (Rows)
                return Rows.Keys.Cast<object>().ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams " + ProviderName);
            lock (Rows)
                return Params.TryGetValue(ProviderName, out object kept) ? kept : null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest " + ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute " + ProviderName + " " + CommandText);
            lock (Rows)
                KSoNivItService.Params[ProviderName] = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin");
            string name = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            string password = pDataIN.Length > 1 ? pDataIN[1] as string : null;
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            user = name;
            string session = OperationContext.Current.SessionId;
            OperationContext.Current.InstanceContext.Closed += (sender, e) => Console.WriteLine("Sesión cerrada " + session);
            pDataOUT = new object[] { user, session };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic");
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Console.WriteLine("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo " + pStParams + " " + pStTipUsua + " " + pStCodUsua);
            pDataOUT = pArrPrograma.Select(program => (object)(program + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa " + string.Join(" ", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL");
            if (pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = new object[0];
                pStError = "Texto SQL vacío";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }

    /// <summary>Mono's formatter ignores [ServiceKnownType]: object[] is made a known type here.</summary>
    class ObjectArraySerializerBehavior : DataContractSerializerOperationBehavior
    {
        public ObjectArraySerializerBehavior(OperationDescription operation) : base(operation) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    /// <summary>Mono sends a fault without RelatesTo; this sets it so the client matches the reply.</summary>
    class FaultRelatesTo : IDispatchMessageInspector, IEndpointBehavior
    {
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return request.Headers.MessageId;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply.IsFault && reply.Headers.RelatesTo == null)
            {
                reply.Headers.RelatesTo = (UniqueId)correlationState;
                reply.Headers.Action = "http://www.w3.org/2005/08/addressing/soap/fault";
            }
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(typeof(KSoNivItService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKSoNivItWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + args[0] + "/" + args[1]);
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ObjectArraySerializerBehavior(operation));
            }
            endpoint.Behaviors.Add(new FaultRelatesTo());
            // Without this, Mono replaces a FaultException's text with a generic one.
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            Console.WriteLine("Listening on " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
