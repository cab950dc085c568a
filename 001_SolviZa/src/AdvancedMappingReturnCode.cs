namespace SolviZa
{
	/// <summary>
	/// Result of a MapSet operation (copy, server access, native data access); NoError when it worked.
	/// </summary>
	public enum AdvancedMappingReturnCode
	{
		NoError = 0,
		InvalidInputParameters,
		NoCopyInitiated,
		CopyInProgress,
		CopySuccessful,
		CopyFailed,
		CopyStopped,
		CopyNotAllowed,
		CopyOutOfMemory,
		NoServerAccessInitiated,
		ServerAccessInProgress,
		ServerAccessSuccessful,
		ServerAccessFailed,
		UnableToConnectToServer,
		NativeDataAccessInProgress,
		NativeDataAccessSuccessful,
		NativeDataAccessFailed
	}
}
