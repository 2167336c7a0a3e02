[assembly: System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[assembly: System.Runtime.Serialization.ContractNamespaceAttribute("Torritix/ServiceOS/V1", ClrNamespace="Torritix.ServiceOS")]

namespace Torritix.ServiceOS
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SnapshotCreationStatusResultData", Namespace="Torritix/ServiceOS/V1")]
    public class SnapshotCreationStatusResultData : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string DetailsField;
        
        private SnapshotCreationStatusData StatusField;
        
        /// <remarks/>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Details
        {
            get
            {
                return this.DetailsField;
            }
            set
            {
                this.DetailsField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SnapshotCreationStatusData Status
        {
            get
            {
                return this.StatusField;
            }
            set
            {
                this.StatusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SnapshotData", Namespace="Torritix/ServiceOS/V1")]
    public class SnapshotData : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string AttributeField;
        
        private System.DateTime CreationTimeField;
        
        private string DescriptionField;
        
        private SnapshotEventData[] EventsField;
        
        private int IDField;
        
        private int TypeField;
        
        /// <remarks/>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Attribute
        {
            get
            {
                return this.AttributeField;
            }
            set
            {
                this.AttributeField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime CreationTime
        {
            get
            {
                return this.CreationTimeField;
            }
            set
            {
                this.CreationTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Description
        {
            get
            {
                return this.DescriptionField;
            }
            set
            {
                this.DescriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SnapshotEventData[] Events
        {
            get
            {
                return this.EventsField;
            }
            set
            {
                this.EventsField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ID
        {
            get
            {
                return this.IDField;
            }
            set
            {
                this.IDField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Type
        {
            get
            {
                return this.TypeField;
            }
            set
            {
                this.TypeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SnapshotEventData", Namespace="Torritix/ServiceOS/V1")]
    public class SnapshotEventData : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.DateTime CreationTimeField;
        
        private string DescriptionField;
        
        private int IDField;
        
        private int ProtectionStatusField;
        
        private int TypeField;
        
        private string VersionField;
        
        /// <remarks/>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime CreationTime
        {
            get
            {
                return this.CreationTimeField;
            }
            set
            {
                this.CreationTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Description
        {
            get
            {
                return this.DescriptionField;
            }
            set
            {
                this.DescriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ID
        {
            get
            {
                return this.IDField;
            }
            set
            {
                this.IDField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ProtectionStatus
        {
            get
            {
                return this.ProtectionStatusField;
            }
            set
            {
                this.ProtectionStatusField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Type
        {
            get
            {
                return this.TypeField;
            }
            set
            {
                this.TypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Version
        {
            get
            {
                return this.VersionField;
            }
            set
            {
                this.VersionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ApplySnapshotResultData", Namespace="Torritix/ServiceOS/V1")]
    public class ApplySnapshotResultData : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private SnapshotData AppliedSnapshotField;
        
        private System.DateTime AppliedTimeField;
        
        private string ResultField;
        
        private SnapshotEventData[] RolledBackEventsField;
        
        /// <remarks/>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SnapshotData AppliedSnapshot
        {
            get
            {
                return this.AppliedSnapshotField;
            }
            set
            {
                this.AppliedSnapshotField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime AppliedTime
        {
            get
            {
                return this.AppliedTimeField;
            }
            set
            {
                this.AppliedTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Result
        {
            get
            {
                return this.ResultField;
            }
            set
            {
                this.ResultField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SnapshotEventData[] RolledBackEvents
        {
            get
            {
                return this.RolledBackEventsField;
            }
            set
            {
                this.RolledBackEventsField = value;
            }
        }
    }
}

namespace Torritix.ServiceOS
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceException", Namespace="Torritix/ServiceOS/V1")]
    public class ServiceException : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string MessageField;
        
        /// <remarks/>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message
        {
            get
            {
                return this.MessageField;
            }
            set
            {
                this.MessageField = value;
            }
        }
    }
}
