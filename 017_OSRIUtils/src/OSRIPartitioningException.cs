using System;

namespace OSRIUtils
{
    /// <summary>
    /// Exception class for OSRI partitioning, occurs when there is no partition found for the partition schema passed to Osri partitioning operation.
    /// </summary>
    public class OSRIBlankSchemaException: Exception
    {
        private string m_parameterName;
        private string m_kindName;

        /// <summary>
        /// Initializes an instance of the OSRIBlankSchemaException class with parameter name and expected partition kind name.
        /// </summary>
        /// <param name="argParameterName">Name of the parameter which cannot find any partition.</param>
        /// <param name="argKindName">Name of the expected partition kind.</param>
        public OSRIBlankSchemaException(string argParameterName, string argKindName) {
            // No message goes to the base here. ParameterName and KindName stay available to
            // handlers whatever Message returns.
            m_parameterName = argParameterName;
            m_kindName = argKindName;
        }

        /// <summary>
        /// Initializes an instance of the OSRIBlankSchemaException class with parameter name and expected partition kind name.
        /// </summary>
        /// <param name="argMessage">Customized message shows when catching this exception.</param>
        /// <param name="argParameterName">Name of the parameter which cannot find any partition.</param>
        /// <param name="argKindName">Name of the expected partition kind.</param>
        public OSRIBlankSchemaException(string argMessage, string argParameterName, string argKindName) : base(argMessage) {
            // A non-empty custom message takes precedence over the generated text.
            m_parameterName = argParameterName;
            m_kindName = argKindName;
        }

        /// <summary>
        /// Gets the Name of the parameter which cannot find any partition.
        /// </summary>
        public string ParameterName {
            get { return m_parameterName; }
        }

        /// <summary>
        /// Gets the Name of the expected partition kind.
        /// </summary>
        public string KindName {
            get { return m_kindName; }
        }

        /// <summary>
        /// Gets the message shows when catching this exception.
        /// </summary>
        public override string Message {
            get {
                if (string.IsNullOrEmpty(base.Message)) {
                    // With an empty kind name the text leaves out the schema-kind clause.
                    if (string.IsNullOrEmpty(m_kindName)) {
                        return string.Format("System cannot translate the schema. The {0} doesn't have a value.", m_parameterName);
                    }
                    return string.Format("System cannot translate the schema. The {0} doesn't have a value in schema with the kind of {1}.", m_parameterName, m_kindName);
                }
                return base.Message;
            }
        }
    }

    /// <summary>
    /// OSRIApplySchemaException is the exception which throws when there is something wrong during applying the schema.
    /// </summary>
    public class OSRIApplySchemaException: Exception
    {
        /// <summary>
        /// Initializes an instance of the OSRIApplySchemaException class.
        /// </summary>
        public OSRIApplySchemaException() {
        }

        /// <summary>
        /// Initializes an instance of the OSRIApplySchemaException class which contains the customize message.
        /// </summary>
        /// <param name="argMessage">Customize message which describe the reason that causes the exception.</param>
        public OSRIApplySchemaException(string argMessage): base(argMessage) { }
    }
}
