using System;

namespace TelvaRa {
    /// <summary>
    /// SNS kinds as GALRALIO_SNS_Data.Type holds them (the order of GALRALIO_SNS_Mgr.SNS_Type).
    /// </summary>
    public class GALRALIO_SNS_Type {
        /// <summary>
        /// These values are positions in the GALRALIO_SNS_Mgr.SNS_Type order, so keep the two in
        /// step.
        /// </summary>
        public const int Facebook = 0;
        public const int Twitter = 1;
    }
}
