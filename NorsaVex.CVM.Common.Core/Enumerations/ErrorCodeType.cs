/*
 * Error codes with explicit values that are not contiguous, so an integer between them casts to an
 * unnamed member.
 */
namespace NorsaVex.CVM.Common.Core.Enumerations
{
    /// <summary>
    /// All error codes for the LORVOTRO.CVM.Common.DataAccess.Layer
    /// </summary>
    public enum ErrorCodeType:int
    {
        /// <summary>
        /// AllOk is 0, so an unset ErrorCodeType reads as AllOk.
        /// </summary>
        AllOk = 0,		
        DbNotAlive		= 2,	
        Enabled			= 5,	
        InternalError	= 9,	
        DbDemo			= 14,	
        DbIllegalDb		= 15,	
        DbIllegalId		= 16,	
        DbIllegalTimeStamp	= 17,	
        KeyProblem		= 24,	
        InvalidNode		= 25,	
        SetupWrong		= 26,	
        WrongTimeStamp	= 29,	
        FutureTimeStamp	= 30,	
        LicenseMissing	= 31,	
        Unknown			= 33,	
        LicenseInsufficient = 35, 	
        NoSuchCmm		= 37,	
        Overload		= 46	
    }
}
