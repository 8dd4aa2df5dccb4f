using System;
using System.ServiceModel;

namespace KSoNivItBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKSoNivItWCF", SessionMode = SessionMode.Required)]
    public interface IKSoNivItWCF
    {
        //Métodos impuestos para implementar para OLE
        [OperationContract(Action = "http://kactus/IKSoNivItWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKSoNivItWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKSoNivItWCF/AS_GetRecords", ReplyAction = "http://kactus/IKSoNivItWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKSoNivItWCF/AS_DataRequest", ReplyAction = "http://kactus/IKSoNivItWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKSoNivItWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKSoNivItWCF/AS_GetProviderNamesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKSoNivItWCF/AS_GetParams", ReplyAction = "http://kactus/IKSoNivItWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKSoNivItWCF/AS_RowRequest", ReplyAction = "http://kactus/IKSoNivItWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContract(Action = "http://kactus/IKSoNivItWCF/AS_Execute", ReplyAction = "http://kactus/IKSoNivItWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);


        /*MÉTODOS ADICIONALES PARA MANDAR LA INFORMACIÓN RESPECTIVA EN CADA PROGRAMA*/

        //*** METODOS OBLIGATORIOS ***//
        [OperationContract(Action = "http://kactus/IKSoNivItWCF/ProgramLogin", ReplyAction = "http://kactus/IKSoNivItWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKSoNivItWCF/Generic", ReplyAction = "http://kactus/IKSoNivItWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        //****************************//

        //*** METODOS ADICIONALES ***//
        [OperationContract(Action = "http://kactus/IKSoNivItWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKSoNivItWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKSoNivItWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKSoNivItWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKSoNivItWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKSoNivItWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKSoNivItWCF/GenerarRMT", ReplyAction = "http://kactus/IKSoNivItWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKSoNivItWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKSoNivItWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKSoNivItWCF/EjecutarSQL", ReplyAction = "http://kactus/IKSoNivItWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
