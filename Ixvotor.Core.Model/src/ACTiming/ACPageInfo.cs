/*
 * Holds one page's AC timing parameters as plain settable properties, with no checks on any value.
 */
namespace Ixvotor.Core.Model.ACTiming {
    public class ACPageInfo {
        public string PatName { get; set; }
        public double PeriodNum { get; set; }
        public int Coefficient { get; set; }
        public int SubCoefficient { get; set; }
        public string[] SignalNames { get; set; }
        public FmtMode FmtType { get; set; }
        public int Input_Delay { get; set; }
        public int Output_Delay { get; set; }
        public int Input_Vol { get; set; }
        public int Input_Voh { get; set; }
        public int Return_taps { get; set; }
        public int Change_taps { get; set; }

        /// <summary>
        /// Leaves the strings and SignalNames null and every number zero until the properties are
        /// set.
        /// </summary>
        public ACPageInfo() { }

        /// <summary>
        /// Assigns each argument to its matching property. The signalnames array is stored as the
        /// same reference, not copied, so later changes to that array show through SignalNames.
        /// </summary>
        public ACPageInfo(string patname, double periodNum, int coefficient, int subCoefficient, string[] signalnames,
            FmtMode fmttype, int input_delay, int output_delay, int input_vol, int input_voh, int return_taps, 
            int change_taps) {
                PatName = patname;
                PeriodNum = periodNum;
                Coefficient = coefficient;
                SubCoefficient = subCoefficient;
                SignalNames = signalnames;
                FmtType = fmttype;
                Input_Delay = input_delay;
                Output_Delay = output_delay;
                Input_Vol = input_vol;
                Input_Voh = input_voh;
                Return_taps = return_taps;
                Change_taps = change_taps;
        }
    }
}
