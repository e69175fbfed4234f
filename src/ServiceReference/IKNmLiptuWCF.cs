namespace KNmLiptuBD.ServiceReference {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmLiptuWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmLiptuWCF {
        
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmLiptuWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmLiptuWCF/AS_ApplyUpdatesResponse")]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmLiptuWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmLiptuWCF/AS_GetRecordsResponse")]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmLiptuWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmLiptuWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmLiptuWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmLiptuWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmLiptuWCF/AS_GetParams", ReplyAction="http://kactus/IKNmLiptuWCF/AS_GetParamsResponse")]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmLiptuWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmLiptuWCF/AS_RowRequestResponse")]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmLiptuWCF/AS_Execute", ReplyAction="http://kactus/IKNmLiptuWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmLiptuWCF/ProgramLogin", ReplyAction="http://kactus/IKNmLiptuWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmLiptuWCF/Generic", ReplyAction="http://kactus/IKNmLiptuWCF/GenericResponse")]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmLiptuWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmLiptuWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmLiptuWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmLiptuWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmLiptuWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmLiptuWCF/BuscarPathProgramaArregloResponse")]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmLiptuWCF/GenerarRMT", ReplyAction="http://kactus/IKNmLiptuWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmLiptuWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmLiptuWCF/AsignaEmpresaResponse")]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmLiptuWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmLiptuWCF/EjecutarSQLResponse")]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
