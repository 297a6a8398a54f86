namespace NorsaVex.CVM.Common.Core
{
	using System;
	using System.Runtime.Serialization;

	using NorsaVex.CVM.Common.Core.Enumerations;

	/// <summary>
	/// Class containing the error code, the error text and the index of a call.
	/// </summary>
	[DataContract]
	public class ReturnInfo
	{
		#region Properties

		/// <summary>
		/// Gets or sets the error code.
		/// </summary>
		/// <value>
		/// The error code.
		/// </value>
		[DataMember]
		public int ErrorCode { get; set; }

		/// <summary>
		/// Gets or sets the type of the error code.
		/// </summary>
		/// <value>
		/// The type of the error code.
		/// </value>
		[DataMember]
		public ErrorCodeType ErrorCodeType { get; set; }

		/// <summary>
		/// Gets or sets the error text.
		/// </summary>
		/// <value>
		/// The error text.
		/// </value>
		[DataMember]
		public string ErrorText { get; set; }

		/// <summary>
		/// Gets or sets the index of a call.
		/// </summary>
		/// <value>
		/// The index.
		/// </value>
		[DataMember]
		public int Index { get; set; }

		#endregion
	}
}
