namespace NorsaVex.CVM.Common.Core.Enumerations
{
	/// <summary>
	/// All measurement types. Keep always in sync with SMM and ENUM.h in sample processor.
	/// </summary>
	public enum MeasurementKindType : int
	{
		/// <summary>
		/// None, -1, stands for no measurement kind and lies outside the range shared with the
		/// sample processor.
		/// </summary>
		None = -1,			//Keep always in sync with SMM and ENUM.h in sample processor.
		/// <summary>
		/// The none monitoring
		/// </summary>
		NoMon=0,			    /* No monitoring (phase read) 	*/
		/// <summary>
		/// The dc
		/// </summary>
		DC=1,				/* Direct monitoring 				*/
		/// <summary>
		/// Low pass monitoring.
		/// </summary>
		LP=2,				/* low pass monitoring */
		/// <summary>
		/// Band pass monitoring.
		/// </summary>
		BP=3,				/* Band pass monitoring */
		/// <summary>
		/// X1-2Times Amplitude.
		/// </summary>
		XH2MA=4,				/* X1-2Times Amplitude */
		/// <summary>
		/// From X1 to X10 the amplitude and phase alternate, so Xn amplitude is 2n+3 and Xn phase
		/// is 2n+4; for example X3 gives 9 and 10.
		/// </summary>
		X1MA=5,				/* X1 amplitude */
		X1PH=6,				/* X1 Phase */
		X2MA=7,				/* X2 amplitude */
		X2PH=8,				/* X2 Phase */

		X3MA=9,				/* X3 amplitude */
		X3PH=10,				/* X3 Phase */
		X4MA=11,				/* X4 amplitude */
		X4PH=12,				/* X4 Phase */
		X5MA=13,				/* X5 amplitude */
		X5PH=14,				/* X5 Phase */
		X6MA=15,				/* X6 amplitude */
		X6PH=16,				/* X6 Phase */
		X7MA=17,				/* X7 amplitude */
		X7PH=18,				/* X7 Phase */
		X8MA=19,				/* X8 amplitude */
		X8PH=20,				/* X8 Phase */

		X9MA=21,				/* X9 amplitude */
		X9PH=22,				/* X9 Phase */
		X10MA=23,			/* X10 amplitude */
		X10PH=24,			/* X10 Phase */
		AP=25,				/* Axial position */
		RPM=26,				/* Speed in RPM */
		DI=27,				/* Status Bit input */
		RO=28,				/* Status bit output */
		SP=29,				/* Statisitic Process Variables */
		AS=30,				/* Anti Synchronous */
		CEP=31,				/* X1 Circulare Ellipse Paramenters */
		ES=32,				/* X1 Elliptical Shaft trajectories */
		OCT1=33,				/* Level in octaves 1/1 */
		OCT3=34,				/* Octave in octaves 1/3 */
		OCT12=35,			/* Octave in octaves 1/12 */
		/// <summary>
		/// alarm output.
		/// </summary>
		BCU=36,				/* Statisitic Process Variables */
		/// <summary>
		/// Cylic Direct Combination.
		/// </summary>
		CYDC=37,				/* Cylic Direct Combination */
		CS=38,				/* Combined Sensors XY-Position */
		/// <summary>
		/// Cylic Combination.
		/// </summary>
		CYBP=39,				/* Cylic Combination */
		CYAS=40,			/* Cyclic Current X/Y-Sum/ Diff		*/
		RUAS=41,				/* Run out a Sum				*/
		CDAS=42,				/* Cyclic Data Acquisition Sum		*/
		LPT=43,				/* Long Term Process Variables		*/
		DUT=44,				/* Debug Unbalanced Test			*/
		BCS=45,				/* Bently Compensation Signal		*/
		MS=46,				/* Manual Current Sum				*/
		KI=47,				/* K-Index							*/
		MC=48,				/* Manual Current EndClear			*/
		SV=49,				/* Share Vibration					*/
		LV=50,				/* Long term Vibration				*/
		SMAX=51,				/* Long term Maximum Vibration		*/
		CV=52,				/* Cyclic Vibration					*/
		IV=53,				/* Integrated Vibration				*/
		/// <summary>
		/// 54 counts the original kinds 0 to 53; the values above it were added later and keep
		/// their numbers fixed.
		/// </summary>
		OldNoOf=54,			/* No of original measurement types	*/
		AllMeasName=55,		/* Meas types with an extra mantissa*/
		MaxMeas=56,			/* Max value above measurement name	*/
		MaxXY=57,			/* Max value above X/Y				*/
		RDA=58,				/* Run out difference amplitude     */
		MinMeas=59,			/* Min value above measurement name */
		Residual=60,			/* Residual unbalanc XX+YY		    */
		XXMA=61,				/* XX Amplitude						*/
		XXPH=62,				/* XX Phase							*/
		XYMA=63,				/* XY Amplitude						*/
		XYPH=64,				/* XY Phase							*/
		AUX=65,				/* Auxillary input for compass		*/
		SVS=66,				/* Share Vibration with skf scaling	*/
		RMSMeas=67,			/* Rms value above measurement name	*/
		CYPP =68,            /* Peak to peak value of a measurement */
        /// <summary>
        /// XP measurement type, number of the measurement types.
        /// </summary>
        XPNOOFMEASENUM = 69,
        /// <summary>
        /// The alarm color entries 70 to 72 lie between the count and the XP values 73 to 77.
        /// </summary>
        RedAlarm = 70,
        YellowAlarm = 71,
        BlueAlarm = 72,
        /// <summary>
        /// XP measurement type, AG value
        /// </summary>
        XPAG = 73,
        /// <summary>
        /// XP measurement type, MF value
        /// </summary>
        XPMF = 74,
        /// <summary>
        /// XP measurement type, RT value
        /// </summary>
        XPRT = 75,
        /// <summary>
        /// XP measurement type, RG value
        /// </summary>
        XPRG = 76,
        /// <summary>
        /// XP measurement type, CM value
        /// </summary>
        XPCM = 77,
    }
}
