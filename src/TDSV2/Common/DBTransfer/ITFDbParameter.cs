/*
 * Holds the name, value and CLR type of one SQL parameter for CreateSqlParaList. That method maps
 * the type to a DbType and may rewrite both the value and the type before binding.
 */
using System;

namespace TDSV2.Common.DBTransfer
{
    public class ITFDbParameter
    {

        #region Members

        private string parameterName;
        private object  parameterValue;
        private Type parameterType;

        #endregion

        #region Properties

        public ITFDbParameter(string vParameterName, object  parameterValue, Type typeParameter)
        {
            this.parameterName = vParameterName;
            this.parameterValue = parameterValue;
            this.parameterType = typeParameter;
        }
        public string ParameterName
        {
            get
            {
                return this.parameterName;
            }
            set
            {
                this.parameterName = value;
            }
        }
        public object  ParameterValue
        {
            get
            {
                return this.parameterValue;
            }
            set
            {
                this.parameterValue = value;
            }
        }
        /// <summary>
        /// Matched by exact type, so for example int? does not count as int and ends up as
        /// DbType.Object.
        /// </summary>
        public Type ParameterType
        {
            get
            {
                return this.parameterType;
            }
            set
            {
                this.parameterType = value;
            }
        }
        #endregion
    }
}
