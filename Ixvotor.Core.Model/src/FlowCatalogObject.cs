/*
 * Holds string keys for the flow catalog. Each key's value equals its constant's name, except
 * IXVOTOR_CODE_PREFIX, whose value is IXVOTOR_CODE_INSTANCE.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model {
    [DocBrowsable(DocBrowsableState.Never)]
    public static class FlowCatalogObject {
        public const string STIL_FILE_PATH = "STIL_FILE_PATH";
        public const string WORKING_FOLDER = "WORKING_FOLDER";
        public const string SAVING_FOLDER = "SAVING_FOLDER";
        
        public const string VariableMap = "VariableMap";

        public const string IXVOTOR_CODE_PREFIX = "IXVOTOR_CODE_INSTANCE";

        #region Shared Variables
        /// <summary>
        /// Keys in this region are listed as shared variables.
        /// </summary>
        public const string LATEST_SITE_TEST_RESULT = "LATEST_SITE_TEST_RESULT";
        public const string WAFER_INFORMATION = "WAFER_INFORMATION";
        public const string DATALOG_OUTPUT_FOLDER = "DATALOG_OUTPUT_FOLDER";

        #endregion
    }
}
