/*
 * Exposes a WCF session service to COM clients through both IKSoNivIt and Midas.IAppServer. Each
 * method turns COM variants into the object[] shapes the WCF contract expects, calls the channel
 * in com, and turns failures into COMException. Set_Appserver has to run first, because com is
 * null until then. ProgramLogin runs next, because it records the login data that InicializaServer
 * reuses. When a non-fault CommunicationException reaches AS_ApplyUpdates, AS_GetRecords,
 * AS_DataRequest, AS_GetProviderNames, AS_GetParams or AS_RowRequest, the channel is rebuilt, the
 * login is replayed and the call is made once more; the other methods only report the failure.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using KSoNivItBD.ServiceReference;
using KactusDiscovery;

namespace KSoNivItBD
{
    /// <summary>
    /// AutoDual builds a dual interface from the class's own public members, so COM callers also
    /// reach the IAppServer methods and Dispose. The ProgId lets scripts create the object by name.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KSoNivItBD.KSoNivIt")]
    [Guid("E80948A8-C2CE-46F5-9051-857540891ED2")]
    public class KSoNivIt : IKSoNivIt, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel built by Set_Appserver. Set_Appserver releases it before it builds the next one,
        /// as when InicializaServer reconnects.
        /// </summary>
        IKSoNivItWCF com;
        /// <summary>
        /// Login input from the latest ProgramLogin call. It stays null until that call, and
        /// InicializaServer sends it again after a reconnect.
        /// </summary>
        object g_data_in;
        object g_data_out;
		/// <summary>
		/// Holds the error text of the replayed login; it becomes the COMException message when
		/// that login returns nonzero.
		/// </summary>
		string g_Txterror;
		/// <summary>
		/// Kept with g_serviceName so InicializaServer can rebuild the channel with the
		/// same arguments Set_Appserver last got.
		/// </summary>
		string g_serverAddress;
		string g_serviceName;

        //Fetures
        public KSoNivIt()
        {
		}
		/// <summary>
		/// Recovery step for the retrying AS_ methods: it builds a fresh channel with the stored
		/// address and replays the stored login. It runs inside a catch block, so anything it
		/// throws leaves the caller directly, without passing through the caller's later catch
		/// clauses.
		/// </summary>
		private void InicializaServer()
		{
			this.Set_Appserver(g_serverAddress, g_serviceName);
			// ProgramLogin overwrites g_data_in with the same value; a timed-out relogin throws.
			if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
				throw new COMException(g_Txterror);
		}
        /// <summary>
        /// The address and name are stored before the old channel is released, so a later
        /// InicializaServer reconnects to this endpoint even if building the new channel fails.
        /// </summary>
        public void Set_Appserver(string serverAddress, string serviceName)
        {
			g_serverAddress = serverAddress;
			g_serviceName = serviceName;
            // Every call after this goes to the new channel. The earlier one is released first, so
            // its connection does not stay open.
            this.Dispose();
            // Dispose and ProgramLogin cast this value to IClientChannel, so the object that
            // Channel returns must implement that interface.
            this.com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKSoNivItWCF>(serverAddress, serviceName).Channel;
        }
        //INTERFACES
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Catch order matters here and in every wrapper below. FaultException derives from
        /// CommunicationException, so it must be caught first; otherwise a fault sent by the
        /// service would trigger a reconnect. TimeoutException is not a CommunicationException, so
        /// it needs its own clause.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
			{
				object temp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				// A null result is returned as DBNull.Value, which COM interop marshals as a Null
				// variant rather than an Empty one.
				if (temp == null) //92724
					return DBNull.Value;
				else
					return temp;
            }
            catch (FaultException fx)
            {
                throw new COMException(fx.Message);
            }
            catch (CommunicationException)
            {
				// The call is retried only once. The second call sits outside any try, so if it
				// also fails, its exception reaches the COM caller as thrown, not wrapped in a
				// COMException.
				InicializaServer();
				object temp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (temp == null) //92724
					return DBNull.Value;
				else
					return temp;
			}
            catch (TimeoutException tx)
            {
                throw new COMException(tx.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments into what the contract expects: a null CommandText becomes
        /// empty, and Params always reaches the server as an object[].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";

            object[] pDataIN;
            // DBNull has already become an empty string, so it ends up in a one-element array. For
            // example, DBNull gives {""}, 5 gives {5}, and an existing array is passed on
            // unchanged.
            if (Params is object[] && !(Params is DBNull))
                pDataIN = (object[])Params;
            else
            {
                pDataIN = new object[1];
                pDataIN[0] = Params;
            }

            try
            {
                // pDataIN goes by ref, but whatever the server writes back is not copied to
                // Params; after a successful call the caller always finds an empty string in
                // Params.
                object tmp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIN, ref OwnerData);
                Params = "";
                return tmp;
            }
            catch (FaultException fx)
            {
                throw new COMException(fx.Message);
            }
            catch (CommunicationException)
            {
				InicializaServer();
				object tmp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIN, ref OwnerData);
				Params = "";
				return tmp;
			}
            catch(TimeoutException tx)
            {
                throw new COMException(tx.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Any Data that is not DBNull is cast to object[] before the try. A value of another type
        /// throws InvalidCastException straight to the caller, and null passes through as a null
        /// array; DBNull becomes {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pDataIN;
            if (!(Data is System.DBNull))
                pDataIN = (object[])Data;
            else
            {
                pDataIN = new object[1];
                pDataIN[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, pDataIN);
            }
            catch (FaultException fx)
            {
                throw new COMException(fx.Message);
            }
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_DataRequest(ProviderName, pDataIN);
			}
			catch (TimeoutException tx)
			{
				throw new COMException(tx.GetType().FullName + this.Message);
			}
			catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fx)
            {
                throw new COMException(fx.Message);
            }
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetProviderNames();
			}
			catch (TimeoutException tx)
			{
				throw new COMException(tx.GetType().FullName + this.Message);
			}
			catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by ref to the channel, so the value the server returns replaces the
        /// caller's variant.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fx)
            {
                throw new COMException(fx.Message);
            }
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException tx)
			{
				throw new COMException(tx.GetType().FullName + this.Message);
			}
			catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fx)
            {
                throw new COMException(fx.Message);
            }
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException tx)
			{
				throw new COMException(tx.GetType().FullName + this.Message);
			}
			catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Does not reconnect: a communication failure is reported at once and carries only that
        /// exception's message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref  OwnerData);
            }
            catch (FaultException fx)
            {
                throw new COMException(fx.Message);
            }
            catch (CommunicationException cx)
            {
                throw new COMException(cx.Message);
            }
            catch (TimeoutException tx)
            {
                throw new COMException(tx.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// g_data_in is replaced before the call, so even a login that fails or throws changes what
        /// InicializaServer will replay. The server's result code is returned as is;
        /// InicializaServer treats any nonzero value as a failure, with p_txtError as the reason.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
				g_data_in = p_data_in;
                object[] pDataOUT;
                // The cast sits inside the try, so input that is not an object[] surfaces as a
                // COMException carrying the InvalidCastException message.
                int tmp = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return tmp;
            }
            catch (FaultException fx)
            {
                throw new COMException(fx.Message);
            }
            catch (CommunicationException cx)
            {
                if (((IClientChannel)com).State != CommunicationState.Opened)
                    throw new COMException(cx.Message);
                else
                    throw new COMException(cx.Message);
            }
            catch (TimeoutException tx)
            {
                // Unlike the other methods, errors here carry only the original message, with no
                // type name and no inactivity text.
                throw new COMException(tx.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
        /// <summary>
        /// DBNull becomes {""}; any other value is cast before the try, so a non-array argument
        /// throws an unwrapped InvalidCastException. A communication failure is not retried and is
        /// reported with the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIN2;
            if (pDataIN is System.DBNull)
            {
                pDataIN2 = new object[1];
                pDataIN2[0] = "";
            }
            else
                pDataIN2 = (object[])pDataIN;

            try
            {
                object[] pDataOUT2;
                int tmp = com.Generic(pDataIN2, out pDataOUT2);
                pDataOUT = pDataOUT2;

                return tmp;
            }
            catch (FaultException fx)
            {
                throw new COMException(fx.Message);
            }
            catch (CommunicationException cx)
            {
                throw new COMException(cx.GetType().FullName + this.Message);
            }
            catch (TimeoutException tx)
            {
                throw new COMException(tx.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This method and the ones after it do not reconnect. Each failure becomes a COMException
        /// whose text is the type name, two spaces, and then either the inactivity text (for
        /// communication and timeout failures) or the exception's own message. Faults keep only the
        /// service's message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fx)
            {
                throw new COMException(fx.Message);
            }
            catch (CommunicationException cx)
            {
                throw new COMException(cx.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException tx)
            {
                throw new COMException(tx.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException fx)
            {
                throw new COMException(fx.Message);
            }
            catch (CommunicationException cx)
            {
                throw new COMException(cx.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException tx)
            {
                throw new COMException(tx.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast of pArrPrograma sits inside the try, so a non-array argument is reported as a
        /// COMException that names InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUT2;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT2);
                pDataOUT = pDataOUT2;
            }
            catch (FaultException fx)
            {
                throw new COMException(fx.Message);
            }
            catch (CommunicationException cx)
            {
                throw new COMException(cx.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException tx)
            {
                throw new COMException(tx.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pDataIN must be an object[]; the cast happens inside the try, so a wrong type is wrapped
        /// like any other failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException fx)
            {
                throw new COMException(fx.Message);
            }
            catch (CommunicationException cx)
            {
                throw new COMException(cx.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException tx)
            {
                throw new COMException(tx.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException fx)
            {
                throw new COMException(fx.Message);
            }
            catch (CommunicationException cx)
            {
                throw new COMException(cx.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException tx)
            {
                throw new COMException(tx.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The error text comes from the server through pStError, and the result code is returned
        /// untouched; neither is checked here.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUT2;
                int pintResultado = com.EjecutarSQL((object[])pDataIN, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return pintResultado;
            }
            catch (FaultException fx)
            {
                throw new COMException(fx.Message);
            }
            catch (CommunicationException cx)
            {
                throw new COMException(cx.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException tx)
            {
                throw new COMException(tx.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel is aborted, because Close would throw on it; any other state gets a
        /// normal Close. com keeps its reference afterwards, so later calls reach the closed
        /// channel until Set_Appserver builds a new one.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                    ((IClientChannel)this.com).Abort();
                else
                    ((IClientChannel)this.com).Close();
            }
        }
    }
}
